using UnityEngine;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    /// <summary>
    /// Makes Golden creatures flee and move faster, and remembers the flee values it changed so
    /// taming can put them back.
    /// </summary>
    internal static class MutationGoldenFleeSetup
    {
        /// <summary>
        /// Guards Apply so the flee fields change only once per character until Clear.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<Character> s_applied
            = new System.Collections.Generic.HashSet<Character>();

        private static readonly System.Collections.Generic.Dictionary<Character, (float fleeHealth, float fleeHurtGate)> s_originalFleeFields
            = new System.Collections.Generic.Dictionary<Character, (float, float)>();

        // High enough that flee activates at any health level
        private const float AlwaysFleeHealthThreshold = 2f;

        // Used only for MonsterAI Golden elites; AnimalAI keeps its own native flee logic.
        private const float AlwaysFleeHurtGateSeconds = 1000000f;

        internal static void Apply(Character c)
        {
            // A percent bonus of 50 gives 1.5, so a run speed of 6 becomes 9.
            float fleeSpeedBonus = 1f + (EliteLevels.Config.EliteLevelsConfig.GoldenFleeSpeedBonusPercent.Value / 100f);
            // Runs on every call: the callers have just set this creature's speeds with
            // EliteSpeedApplier, so the bonus multiplies those and never compounds.
            if (!Mathf.Approximately(fleeSpeedBonus, 1f))
            {
                c.m_walkSpeed *= fleeSpeedBonus;
                c.m_runSpeed *= fleeSpeedBonus;
                c.m_swimSpeed *= fleeSpeedBonus;
            }

            if (!s_applied.Add(c)) return;

            var monsterAI = c.GetComponent<MonsterAI>();
            if (monsterAI != null)
            {
                float oldFleeHealth = monsterAI.m_fleeIfLowHealth;
                float oldFleeHurtGate = monsterAI.m_fleeTimeSinceHurt;

                // Saved before overwriting so RestoreOnTame can put back the creature's own
                // values.
                s_originalFleeFields[c] = (oldFleeHealth, oldFleeHurtGate);

                monsterAI.m_fleeIfLowHealth = AlwaysFleeHealthThreshold;
                monsterAI.m_fleeTimeSinceHurt = AlwaysFleeHurtGateSeconds;

                if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value)
                    Plugin.Log.LogInfo($"[EliteLevels:황금] {Shared.MutationActionLog.Label(c)} 도망 설정 적용 (AI=MonsterAI, "
                        + $"m_fleeIfLowHealth {oldFleeHealth:0.##} → {AlwaysFleeHealthThreshold:0.##})");
            }
            else
            {
                // Creatures without MonsterAI keep their fields. The AI type name is only used for
                // the log.
                string aiType = c.GetComponent<AnimalAI>() != null
                    ? "AnimalAI(바닐라 기본 도주 사용)"
                    : c.GetComponent<BaseAI>()?.GetType().Name ?? "없음";

                if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value)
                    Plugin.Log.LogInfo($"[EliteLevels:황금] {MutationActionLog.Label(c)} 도망 설정 적용 (AI={aiType}, 필드 변경 없음)");
            }
        }

        /// <summary>
        /// Only the flee fields are restored, and the raised speeds stay. Does nothing without
        /// MonsterAI or saved values.
        /// </summary>
        internal static void RestoreOnTame(Character c)
        {
            // MonsterAI path: the flee fields were overridden, so they are reverted on tame
            var monsterAI = c.GetComponent<MonsterAI>();
            if (monsterAI == null || !s_originalFleeFields.TryGetValue(c, out var fleeOriginal)) return;

            monsterAI.m_fleeIfLowHealth = fleeOriginal.fleeHealth;
            monsterAI.m_fleeTimeSinceHurt = fleeOriginal.fleeHurtGate;

            if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value)
                Plugin.Log.LogInfo($"[EliteLevels:황금] {MutationActionLog.Label(c)} 길들여져 도망 설정 원복 "
                    + $"(m_fleeIfLowHealth → {fleeOriginal.fleeHealth:0.##})");
        }

        internal static void Clear(Character c)
        {
            // After Clear, Apply can run again for the same character.
            s_applied.Remove(c);
            s_originalFleeFields.Remove(c);
        }
    }
}
