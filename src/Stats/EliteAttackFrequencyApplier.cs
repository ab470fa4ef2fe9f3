using HarmonyLib;
using UnityEngine;
using EliteLevels.AI;
using EliteLevels.Config;
using EliteLevels.Shared;

namespace EliteLevels.Stats
{
    /// <summary>
    /// 엘리트 몬스터 공격 자체의 빈도를 별 개수 비례로 빠르게 한다.
    /// 실제 무기 쿨다운을 당기는 처리는 EliteAttackIntervalPatch(Attack.Start)가 담당.
    /// </summary>
    internal static class EliteAttackFrequencyApplier
    {
        // 원래 최소 공격 간격은 몬스터 종류(prefab)마다 상수라 한 번 기억해두고 재사용한다.
        private static readonly System.Collections.Generic.Dictionary<string, float> s_originalMinAttackInterval =
            new System.Collections.Generic.Dictionary<string, float>();

        /// <summary>
        /// MonsterAI의 최소 공격 간격(m_minAttackInterval)에도 같은 "빈도 보너스"가 반영되도록,
        /// 원본 값을 기준으로 다시 계산해 덮어쓴다.
        /// </summary>
        internal static void ApplyMinAttackInterval(Character c, int stars)
        {
            MonsterAI ai = c.GetComponent<MonsterAI>();
            if (ai == null)
            {
                return;
            }

            string prefabName = Utils.GetPrefabName(c.gameObject);
            // The first value seen for a prefab is treated as its original. Later calls recompute
            // from it, so applying again never compounds the reduction.
            if (!s_originalMinAttackInterval.TryGetValue(prefabName, out float original))
            {
                original = ai.m_minAttackInterval;
                s_originalMinAttackInterval[prefabName] = original;
            }

            float pct = ComputePercent(stars) / 100f;
            // Dividing by (1 + pct) raises attack frequency by pct: a 50% bonus turns 3s into 2s.
            // A zero or negative bonus restores the original.
            float newValue = pct <= 0f ? original : original / (1f + pct);
            ai.m_minAttackInterval = newValue;

            if (EliteLevelsConfig.DebugLogging.Value && pct > 0f && MutationActionLog.TryMarkOnce(c, "AttackFreqMinIntervalApplied"))
            {
                Plugin.Log.LogInfo($"[EliteLevels:속도] {MutationActionLog.Label(c)} 공격빈도(최소간격) 적용 (별={stars}, " +
                    $"m_minAttackInterval {original:0.##}s → {newValue:0.##}s)");
            }
        }

        /// <summary>별에 따른 공격 빈도 보너스(%).</summary>
        internal static float ComputePercent(int stars)
        {
            float pct = EliteLevelsConfig.AttackFrequencyBasePercent.Value + EliteLevelsConfig.AttackFrequencyPerStarPercent.Value * stars;
            // Only an upper cap is applied. A negative config sum gives a negative percent, which
            // both callers treat as no change.
            return Mathf.Min(pct, EliteLevelsConfig.AttackFrequencyMaxPercent.Value);
        }
    }
}
