/*
 * Computes the chance of each final star count for a biome and position. It uses the same range,
 * world level, chance table and clamping as the random roll, then formats the result as
 * space-separated star=percent pairs.
 */
using System.Collections.Generic;
using EliteLevels.Config;
using UnityEngine;

namespace EliteLevels.Leveling
{
    internal static class EliteStarDistribution
    {
        // 월드 레벨·확률표 설정에서 파생한 실효 분포. 실제 굴림은 EliteLevelDecider.ComputeStars가 같은 계산을 쓴다.
        internal static SortedDictionary<int, float> Compute(Heightmap.Biome biome, UnityEngine.Vector3 pos)
        {
            (int min, int max) = EliteLevelsConfig.GetBiomeRange(biome);
            int maxStars = EliteLevelsConfig.MaxStars.Value;
            int worldLevel = EliteWorldLevel.Compute(biome, pos);
            float[] table = EliteLevelsConfig.GetStarChanceTable(worldLevel);

            var distribution = new SortedDictionary<int, float>();
            for (int i = 0; i < table.Length; i++)
            {
                // Each table slot is treated as an offset from the biome minimum, clamped and
                // capped exactly as in ComputeStars.
                int stars = Mathf.Clamp(min + i, 0, max);
                stars = Mathf.Min(stars, maxStars);
                distribution.TryGetValue(stars, out float existing);
                // Offsets that clamp to the same star count add together. For example, with min 1
                // and max 2, offsets 1 and 2 both land on 2.
                distribution[stars] = existing + table[i];
            }
            return distribution;
        }

        internal static string Format(SortedDictionary<int, float> distribution)
        {
            var parts = new List<string>();
            foreach (var kv in distribution) parts.Add($"{kv.Key}성={kv.Value:F1}%");
            return string.Join(" ", parts);
        }
    }
}
