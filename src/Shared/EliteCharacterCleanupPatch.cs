/*
 * Postfix on Character.OnDestroy that drops the per-character state held by the listed helpers, so
 * their static tables stop holding the destroyed character.
 */
using HarmonyLib;
using UnityEngine;
using EliteLevels.AI;
using EliteLevels.Mutations.Effects;

namespace EliteLevels.Shared
{
    [HarmonyPatch(typeof(Character), "OnDestroy")]
    internal static class EliteCharacterCleanupPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            // All clears share one try block, so if one throws, the ones after it are skipped and
            // only the exception is logged.
            try
            {
                MutationHelper.ClearCached(__instance);
                MutationTimers.Clear(__instance);
                EliteStealthVisual.Clear(__instance);
                MutationStealthState.Clear(__instance);
                MutationGoldenVisual.Clear(__instance);
                MutationGoldenFleeSetup.Clear(__instance);
                MutationActionLog.Clear(__instance);
                EliteAnimatorSpeedCombiner.Clear(__instance);
                BigMonsterAttackPatterns.Clear(__instance);
                SmallMonsterAiPatch.Clear(__instance);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:정리실패] {e}");
            }
        }
    }
}
