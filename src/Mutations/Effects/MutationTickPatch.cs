/*
 * Runs mutation effects on each BaseAI.UpdateAI call by reading the AI's character through
 * reflection and branching on its mutation. Berserk recomputes an attack-speed multiplier from
 * current health and hands it to the animator speed combiner. Regeneration heals the owner by a
 * share of max health scaled by the frame time passed as the first argument, paused after a recent
 * hit. Stealth advances its state and refreshes its visual.
 */
using System;
using System.Reflection;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Mutations.Effects;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Mutations.Effects
{
    [HarmonyPatch(typeof(BaseAI), "UpdateAI")]
    internal static class MutationTickPatch
    {
        private static readonly FieldInfo s_baseAiCharacterField =
            AccessTools.Field(typeof(BaseAI), "m_character");

        [HarmonyPostfix]
        public static void Postfix(BaseAI __instance, float __0)
        {
            try
            {
                // If the private field was not found, every tick does nothing.
                if (s_baseAiCharacterField == null) return;
                var c = s_baseAiCharacterField.GetValue(__instance) as Character;
                if (c == null) return;

                MutationType m = MutationHelper.GetMutation(c);
                switch (m)
                {
                    case MutationType.Berserk:
                        TickBerserk(c);
                        break;
                    case MutationType.Regeneration:
                        TickRegeneration(c, __0);
                        break;
                }

                // Stealth is handled outside the switch, after it.
                if (m == MutationType.Stealth)
                {
                    MutationStealthState.Tick(c);
                    MutationStealthState.ApplyVisual(c);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:변이틱 실패] {ex}");
            }
        }

        private static void TickBerserk(Character c)
        {
            // 체력 임계값 이하면 공격 속도 보너스 적용, 위면 1.0배(원상 복귀). 매 방문마다 목표치 재계산 후 합성기에 맡긴다.
            float hpPercent = c.GetHealthPercentage() * 100f;
            // Example: a threshold of 30 means active at 30 percent health or less. At 25 percent
            // with a 50 percent bonus, the multiplier is 1.5.
            bool berserkActive =
                c.GetHealthPercentage() <= EliteLevelsConfig.BerserkHpThresholdPercent.Value / 100f;
            float multiplier = berserkActive
                ? 1f + (EliteLevelsConfig.BerserkAttackSpeedBonusPercent.Value / 100f)
                : 1f;
            // Passing 1.0 above the threshold removes the bonus again if health climbs back after
            // healing.
            EliteAnimatorSpeedCombiner.SetBerserk(c, multiplier);
            // 임계값에 걸린 첫 순간에만—매 프레임 호출이라 반복하면 로그가 도배됨.
            if (berserkActive
                && EliteLevelsConfig.DebugLogging.Value
                && MutationActionLog.TryMarkOnce(c, "BerserkActivated"))
            {
                Plugin.Log.LogInfo(
                    $"[EliteLevels:광폭] {MutationActionLog.Label(c)} 발동 "
                    + $"(체력 {hpPercent:0}% <= 임계값 {EliteLevelsConfig.BerserkHpThresholdPercent.Value:0}%)");
            }
        }

        private static void TickRegeneration(Character c, float dt)
        {
            // Only the owning client heals, and dead characters are skipped.
            if (!c.IsOwner() || c.IsDead()) return;
            // 마지막 피격 후 쿨다운 안에는 회복을 멈춘다(쿨다운이 0초면 사실상 항상 회복).
            if (MutationTimers.TimeSinceLastHit(c) < EliteLevelsConfig.RegenPauseAfterHitSeconds.Value) return;
            // Stops at full health, which also keeps the start log from firing on undamaged
            // characters.
            if (c.GetHealth() >= c.GetMaxHealth()) return;

            if (EliteLevelsConfig.DebugLogging.Value
                && MutationActionLog.TryMarkOnce(c, "RegenStarted"))
            {
                Plugin.Log.LogInfo(
                    $"[EliteLevels:재생] {MutationActionLog.Label(c)} 회복 시작 "
                    + $"(초당 {EliteLevelsConfig.RegenPercentPerSecond.Value:0.##}% of 최대체력)");
            }

            // 초당 최대 체력 비율을 프레임 시간만큼 나눠 회복한다.
            float healAmount = c.GetMaxHealth()
                * (EliteLevelsConfig.RegenPercentPerSecond.Value / 100f) * dt;
            // Example: max 1000, 2 percent per second and dt 0.02 give 0.4 health this tick.
            // showText false suppresses the floating number.
            c.Heal(healAmount, showText: false);
        }
    }
}
