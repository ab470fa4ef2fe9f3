/*
 * Sets a character's walk, run and swim speed from its stars, with an extra bonus for the Swift
 * mutation. Base speeds are remembered per prefab name on first sight, and later calls scale from
 * them, so repeated calls do not compound.
 */
using System.Collections.Generic;
using UnityEngine;
using EliteLevels.Config;
using EliteLevels.Shared;
using EliteLevels.Mutations.Effects;

namespace EliteLevels.Stats
{
    internal static class EliteSpeedApplier
    {
        private static readonly Dictionary<string, (float walk, float run, float swim)> s_originals = new Dictionary<string, (float walk, float run, float swim)>();

        internal static void Apply(Character c, int stars)
        {
            string prefabName = Utils.GetPrefabName(c.gameObject);

            // The first character seen of a prefab supplies the stored originals for all later
            // characters of that prefab.
            if (!s_originals.TryGetValue(prefabName, out var original))
            {
                original = (c.m_walkSpeed, c.m_runSpeed, c.m_swimSpeed);
                s_originals[prefabName] = original;
            }

            float starPct = 1f + (ComputeStarPercent(stars) / 100f);

            float mutPct = 1f;
            if (MutationHelper.GetMutation(c) == Mutations.MutationType.Swift)
            {
                mutPct = 1f + (EliteLevelsConfig.SwiftSpeedBonusPercent.Value / 100f);
            }

            // Example: 20% from stars and a 30% Swift bonus give 1.2 × 1.3 = 1.56.
            float combined = starPct * mutPct;

            c.m_walkSpeed = original.walk * combined;
            c.m_runSpeed = original.run * combined;
            c.m_swimSpeed = original.swim * combined;

            if (EliteLevelsConfig.DebugLogging.Value && MutationActionLog.TryMarkOnce(c, "SpeedApplied"))
            {
                Plugin.Log.LogInfo($"[EliteLevels:속도] {MutationActionLog.Label(c)} 이동속도 적용 (별={stars}, 별배율={starPct:0.##}, " +
                    $"신속배율={mutPct:0.##} — 걷기 {original.walk:0.##}→{c.m_walkSpeed:0.##}, " +
                    $"달리기 {original.run:0.##}→{c.m_runSpeed:0.##}, 수영 {original.swim:0.##}→{c.m_swimSpeed:0.##})");
            }
        }

        /// <summary>별에 따른 이동속도 보너스(%)만 계산한다. 신속 변이 배율은 이 값에 포함하지 않는다.</summary>
        internal static float ComputeStarPercent(int stars)
        {
            float pct = EliteLevelsConfig.MoveSpeedBasePercent.Value + (EliteLevelsConfig.MoveSpeedPerStarPercent.Value * stars);
            // Only an upper cap applies; for example, a base of 10 and 5 per star with 4 stars
            // give 30, reduced to MoveSpeedMaxPercent if that is lower.
            return Mathf.Min(pct, EliteLevelsConfig.MoveSpeedMaxPercent.Value);
        }
    }
}
