/*
 * When multiplayer scaling is on, replaces GetDifficultyDamageScaleEnemy with the reciprocal of a
 * per-player increase, so more players make the returned scale smaller; otherwise the original
 * runs.
 */
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;

namespace EliteLevels.Stats
{
    [HarmonyPatch(typeof(Game), "GetDifficultyDamageScaleEnemy")]
    internal static class EliteMultiplayerScaleHealthPatch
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
                float increase = 1f + (playerCount - 1) * (EliteLevelsConfig.HealthIncreasePerPlayerPercent.Value / 100f);
                // Example: 3 players at 50% each give an increase of 2 and a result of 0.5; the
                // log records the increase, not the result.
                __result = 1f / increase;
                EliteMultiplayerScaleLog.LogOnce(playerCount, increase, isHealthScale: true);
                return false;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:멀티보정 실패] GetDifficultyDamageScaleEnemy — {e}");
                return true;
            }
        }
    }
}
