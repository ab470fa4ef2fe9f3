/*
 * When multiplayer scaling is on, replaces the value GetDifficultyDamageScalePlayer returns with 1
 * plus a percent for each extra player, using this mod's player count; otherwise the original
 * runs.
 */
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;

namespace EliteLevels.Stats
{
    [HarmonyPatch(typeof(Game), "GetDifficultyDamageScalePlayer")]
    internal static class EliteMultiplayerScaleDamagePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Vector3 pos, ref float __result)
        {
            try
            {
                if (!EliteLevelsConfig.MultiplayerScalingEnabled.Value)
                {
                    return true;
                }

                int playerCount = EliteMultiplayerScaling.ComputePlayerCount(pos);
                // Example: 3 players at 10% each give 1 + 2 × 0.1 = 1.2, and a single player gives
                // 1.
                __result = 1f + (playerCount - 1) * (EliteLevelsConfig.DamageIncreasePerPlayerPercent.Value / 100f);
                EliteMultiplayerScaleLog.LogOnce(playerCount, __result, isHealthScale: false);
                return false;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:멀티보정 실패] GetDifficultyDamageScalePlayer — {e}");
                return true;
            }
        }
    }
}
