/*
 * Harmony prefix on Character.ApplyDamage that, for a character whose mutation is Armored, scales
 * the blunt, slash and pierce parts of the incoming hit before the game applies them, leaving
 * every other damage type unchanged. Exceptions are logged and swallowed, so ApplyDamage still
 * runs.
 */
using System;
using HarmonyLib;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class MutationArmoredPatch
    {
        [HarmonyPrefix]
        public static void Prefix(Character __instance, HitData hit)
        {
            try
            {
                if (MutationHelper.GetMutation(__instance) != MutationType.Armored) return;
                if (hit == null) return;

                float before = hit.m_damage.m_blunt + hit.m_damage.m_slash + hit.m_damage.m_pierce;
                // Example: a reduction of 30 gives 0.7, so 50 slash becomes 35, while 100 gives 0
                // and removes all physical damage.
                float multiplier = 1f - (EliteLevels.Config.EliteLevelsConfig.ArmoredPhysicalReductionPercent.Value / 100f);

                hit.m_damage.m_blunt *= multiplier;
                hit.m_damage.m_slash *= multiplier;
                hit.m_damage.m_pierce *= multiplier;

                // The totals are only compared for the log, which is written only when TryMarkOnce
                // accepts this character and key.
                if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value
                    && MutationActionLog.TryMarkOnce(__instance, "ArmoredApplied"))
                {
                    float after = hit.m_damage.m_blunt + hit.m_damage.m_slash + hit.m_damage.m_pierce;
                    Plugin.Log.LogInfo(
                        $"[EliteLevels:장갑] {MutationActionLog.Label(__instance)} 물리 피해 감소 {before:0.##} → {after:0.##}");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:장갑적용 실패] {ex}");
            }
        }
    }
}
