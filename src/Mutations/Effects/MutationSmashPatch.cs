/*
 * Harmony prefix on Character.Damage that strengthens hits whose attacker has the Smash mutation
 * before the game processes them. Push force is multiplied by a configured factor and stagger by
 * one plus a configured percentage. Exceptions are logged and swallowed, so Damage still runs.
 */
using System;
using HarmonyLib;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class MutationSmashPatch
    {
        [HarmonyPrefix]
        public static void Prefix(HitData hit)
        {
            try
            {
                // A null hit or a hit with no attacker is left alone.
                Character attacker = hit?.GetAttacker();
                if (attacker == null || MutationHelper.GetMutation(attacker) != MutationType.Smash) return;

                hit.m_pushForce *= EliteLevels.Config.EliteLevelsConfig.SmashKnockbackMultiplier.Value;
                // Example: a bonus of 50 turns a stagger multiplier of 1 into 1.5.
                hit.m_staggerMultiplier *= 1f + (EliteLevels.Config.EliteLevelsConfig.SmashStaggerBonusPercent.Value / 100f);

                if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value
                    && MutationActionLog.TryMarkOnce(attacker, "SmashApplied"))
                    Plugin.Log.LogInfo($"[EliteLevels:강타] {MutationActionLog.Label(attacker)} 적용 "
                        + $"(넉백×{EliteLevels.Config.EliteLevelsConfig.SmashKnockbackMultiplier.Value:0.##}, "
                        + $"경직+{EliteLevels.Config.EliteLevelsConfig.SmashStaggerBonusPercent.Value:0}%)");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:강타적용 실패] {ex}");
            }
        }
    }
}
