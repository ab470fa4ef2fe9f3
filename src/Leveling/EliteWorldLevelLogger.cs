/*
 * Writes debug lines describing the current world level. LogIfChanged logs only when debug logging
 * is on and the defeated-boss count differs from the last logged one. LogNow always builds the
 * line, listing each biome's level in Fluid mode or one shared value otherwise.
 */
using EliteLevels.Config;
using UnityEngine;

namespace EliteLevels.Leveling
{
    internal static class EliteWorldLevelLogger
    {
        /// <summary>
        /// Starts at -1, which no count can equal, so the first check with debug logging on always
        /// logs.
        /// </summary>
        private static int s_lastLoggedBossCount = -1;

        internal static readonly Heightmap.Biome[] FluidDisplayBiomes =
        {
            Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
            Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth
        };

        // 처치한 보스 수가 변할 때만 찍는다.
        internal static void LogIfChanged()
        {
            if (!EliteLevelsConfig.DebugLogging.Value) return;

            int count = EliteLevelDecider.CountDefeatedBosses();
            if (count == s_lastLoggedBossCount) return;
            s_lastLoggedBossCount = count;

            LogNow();
        }

        // 설정 변경 시점처럼 "모드가 바뀌었음"을 알릴 땐 변화 감지 없이 그대로 찍어야 한다.
        internal static void LogNow()
        {
            EliteWorldLevelMode mode = EliteLevelsConfig.WorldLevelMode.Value;
            var sb = new System.Text.StringBuilder();
            sb.Append($"[EliteLevels:월드레벨] 모드={mode}");
            if (mode == EliteWorldLevelMode.Fluid)
            {
                foreach (Heightmap.Biome biome in FluidDisplayBiomes)
                    sb.Append($" {biome}={EliteWorldLevel.Compute(biome, UnityEngine.Vector3.zero)}");
            }
            else
            {
                // Meadows at the origin is a sample input. Fixed and BossesKilled ignore both,
                // while Distance here measures from the origin.
                sb.Append($" 레벨={EliteWorldLevel.Compute(Heightmap.Biome.Meadows, UnityEngine.Vector3.zero)}(모든 바이옴 동일)");
            }
            Plugin.Log.LogInfo(sb.ToString());
        }
    }
}
