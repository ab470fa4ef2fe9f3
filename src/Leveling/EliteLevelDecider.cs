/*
 * Decides a new elite's star count. It looks up the biome at the character's position, takes that
 * biome's star range and the chance table for the computed world level, rolls an offset and clamps
 * the sum. It also counts defeated bosses from global keys whose names start with defeated_.
 */
using System;
using System.Collections.Generic;
using EliteLevels.Config;
using UnityEngine;

namespace EliteLevels.Leveling
{
    internal static class EliteLevelDecider
    {
        internal static int ComputeStars(Character c)
        {
            Vector3 pos = c.transform.position;
            WorldGenerator wg = WorldGenerator.instance;
            // Without a world generator the biome defaults to Meadows.
            Heightmap.Biome biome = wg != null ? wg.GetBiome(pos) : Heightmap.Biome.Meadows;

            (int min, int max) = EliteLevelsConfig.GetBiomeRange(biome);
            int maxStars = EliteLevelsConfig.MaxStars.Value;
            int worldLevel = EliteWorldLevel.Compute(biome, pos);
            float[] table = EliteLevelsConfig.GetStarChanceTable(worldLevel);
            int offset = EliteStarChanceTable.Roll(table);
            // Example: a range of 1 to 3 with a rolled offset of 4 gives 5, clamped to 3, then
            // capped again by MaxStars.
            int result = Mathf.Clamp(min + offset, 0, max);
            result = Mathf.Min(result, maxStars);

            EliteWorldLevelLogger.LogIfChanged();

            if (EliteLevelsConfig.DebugLogging.Value)
            {
                Plugin.Log.LogInfo($"[EliteLevels:결정] prefab={Utils.GetPrefabName(c.gameObject)} biome={biome} "
                    + $"월드레벨={worldLevel} 굴림={offset} 범위=[{min}~{max}] 결정별={result}");
            }

            return result;
        }

        // 처치한 보스 수는 글로벌 키 `defeated_<보스>`의 개수로 센다.
        internal static int CountDefeatedBosses() => GetDefeatedBossKeys().Count;

        internal static List<string> GetDefeatedBossKeys()
        {
            var list = new List<string>();
            // With no zone system the list is empty, so the boss count is 0.
            if (ZoneSystem.instance == null) return list;

            foreach (string key in ZoneSystem.instance.GetGlobalKeys())
                if (key.StartsWith("defeated_", StringComparison.OrdinalIgnoreCase)) list.Add(key);
            return list;
        }
    }
}
