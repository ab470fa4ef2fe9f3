/*
 * Builds and samples star chance tables. Parse turns a comma-separated list of percentages into a
 * table. Its first slot holds the leftover chance for offset 0, and later slots hold the listed
 * chances for offsets 1, 2 and so on. Roll picks an index with one draw compared against the
 * running total.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace EliteLevels.Leveling
{
    internal static class EliteStarChanceTable
    {
        private static readonly HashSet<string> s_warnedOnce = new HashSet<string>();

        internal static float[] Parse(string raw, string logLabel)
        {
            var extras = new List<float>();
            if (!string.IsNullOrWhiteSpace(raw))
            {
                foreach (string token in raw.Split(','))
                {
                    // Unparsable tokens count as 0 and negatives are raised to 0. The slot is kept
                    // either way, so later positions don't shift.
                    float value = float.TryParse(token.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed)
                        ? Mathf.Max(0f, parsed)
                        : 0f;
                    extras.Add(value);
                }
            }

            float sum = 0f;
            foreach (float v in extras) sum += v;

            // 초과 시 비율을 유지한 채 100으로 정규화 — 앞선 항목이 조용히 잘려 드롭률이 바뀌는 일을 막는다.
            if (sum > 100f)
            {
                // The warning is printed only once per label.
                if (s_warnedOnce.Add(logLabel))
                {
                    Plugin.Log.LogWarning($"[EliteLevels:확률표] '{logLabel}' 합계={sum:F1}%가 100%를 넘어 비율대로 정규화함.");
                }
                // Example: 60,60 sums to 120. Scaling by 100/120 gives 50,50 and a leftover of 0
                // for offset 0.
                float scale = 100f / sum;
                for (int i = 0; i < extras.Count; i++) extras[i] *= scale;
                sum = 100f;
            }

            var table = new float[extras.Count + 1];
            table[0] = Mathf.Max(0f, 100f - sum);
            for (int i = 0; i < extras.Count; i++) table[i + 1] = extras[i];
            return table;
        }

        internal static int Roll(float[] table)
        {
            float roll = UnityEngine.Random.Range(0f, 100f);
            float cumulative = 0f;
            for (int i = 0; i < table.Length; i++)
            {
                cumulative += table[i];
                if (roll < cumulative) return i;
            }
            // Reached when the draw is not below the final total, such as a draw of exactly 100.
            // The last slot is then returned.
            return table.Length - 1;
        }
    }
}
