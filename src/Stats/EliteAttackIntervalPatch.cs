/*
 * Postfix on Attack.Start that shortens an eligible, owned, non-player monster's next AI attack
 * wait in proportion to its stars. It reads stars from the ZDO, turns them into a frequency bonus
 * through EliteAttackFrequencyApplier.ComputePercent, and moves the weapon's m_lastAttackTime
 * back. Attacks that AttackIntervalCoordinator has just handled are skipped.
 */
using HarmonyLib;
using EliteLevels.AI;
using EliteLevels.Config;
using EliteLevels.Shared;

namespace EliteLevels.Stats
{
    /// <summary>
    /// 엘리트 몬스터가 공격을 시작한 직후 무기의 m_lastAttackTime을 되감아,
    /// AI 공격 간격(m_aiAttackInterval)이 별 개수에 비례해 짧아지게 한다.
    /// </summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
    internal static class EliteAttackIntervalPatch
    {
        [HarmonyPostfix]
        public static void Postfix(bool __result, Humanoid character, ItemDrop.ItemData weapon)
        {
            try
            {
                // A false __result means the attack did not start, so the cooldown is left
                // untouched.
                if (!__result ||
                    weapon?.m_shared == null)
                {
                    return;
                }

                Character c = character;
                // Only the instance that owns the character adjusts it, and players are never
                // affected.
                if (c == null || c.IsPlayer() || !c.IsOwner() || !EliteEligibility.IsEligible(c))
                {
                    return;
                }

                // 이 공격 시작 바로 전에 이미 AttackIntervalCoordinator가 처리했다면
                // 여기서 같은 값을 또 당기면 공격 빈도 보너스가 이중으로 적용된다.
                if (AttackIntervalCoordinator.WasJustHandled(c))
                {
                    return;
                }

                ZNetView nview = c.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid() || !EliteZdo.TryGetStars(nview.GetZDO(), out int stars))
                {
                    return;
                }

                float pct = EliteAttackFrequencyApplier.ComputePercent(stars) / 100f;
                // A zero or negative bonus leaves the timing alone.
                if (pct <= 0f)
                {
                    return;
                }

                float originalInterval = weapon.m_shared.m_aiAttackInterval;
                // Rewinding by interval*pct/(1+pct) leaves interval/(1+pct) of wait; for example,
                // a 2s interval with pct 0.5 gives reduceBy 0.67s, so about 1.33s remains.
                float reduceBy = originalInterval * pct / (1f + pct);
                weapon.m_lastAttackTime -= reduceBy;

                if (EliteLevelsConfig.DebugLogging.Value && MutationActionLog.TryMarkOnce(c, "AttackFreqIntervalApplied"))
                {
                    Plugin.Log.LogInfo($"[EliteLevels:속도] {MutationActionLog.Label(c)} 공격빈도(쿨다운) 적용 (별={stars}, " +
                        $"대기시간 {originalInterval:0.##}s → 약 {originalInterval / (1f + pct):0.##}s)");
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:공격빈도 실패] {e}");
            }
        }
    }
}
