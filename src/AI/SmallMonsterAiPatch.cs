/*
 * Harmony patches that apply per-group AI settings to small monsters. The MonsterAI.Awake postfix
 * applies greydwarf ranges, overwrites the circling fields when the group asks for it, and records
 * the awake time. The BaseAI.UpdateAI postfix reads that time and, three seconds later, logs once
 * whether the circling values are still in place. The Attack.Start postfix picks a wait for each
 * attack animation, shortens it by the star-based frequency percent, and rewrites the weapon's
 * last attack time. All state lives in tables keyed by Character, and Clear empties every one of
 * them for a single character.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;
using EliteLevels.Shared;
using EliteLevels.Stats;

namespace EliteLevels.AI
{
    /// <summary>
    /// 소형 몬스터 확장된 AI 설정:
    /// 그룹별 설정 항목의 프리팹 목록에 든 몬스터만
    /// m_circleTargetDistance / m_circleTargetDuration / m_circleTargetInterval 와 공격 간격을
    /// 덮어씁니다. 그 밖의 프리팹은 전혀 건드리지 않아 바닐라 값 그대로입니다.
    /// </summary>
    internal static class SmallMonsterAiPatch
    {
        /// <summary>
        /// Limits how many actual-interval log lines each character produces. After five lines,
        /// start times are still recorded but nothing more is logged.
        /// </summary>
        private const int k_actualIntervalLogLimit = 5;

        // Awake 시각. Awake 후 일정 시간이 지난 뒤 돌기 값 재확인 로그용
        private static readonly Dictionary<Character, float> s_awakeTime = new Dictionary<Character, float>();
        // 3초 후 재확인 로그는 캐릭터당 1회만
        private static readonly HashSet<Character> s_delayedLogDone = new HashSet<Character>();

        // 공격 이름별 구간의 실제 뽑은 값 유지 - 같은 구간 반복 시 재추출 안 함
        private static readonly Dictionary<Character, string> s_lastAttackName = new Dictionary<Character, string>();
        /// <summary>
        /// Holds the last rolled wait, already multiplied by SmallAttackIntervalMultiplier. It is
        /// reused for as long as the same attack animation repeats.
        /// </summary>
        private static readonly Dictionary<Character, float> s_lastRolledInterval = new Dictionary<Character, float>();

        // 실제 공격 간격 계측: 이전 공격 시작 시각
        private static readonly Dictionary<Character, float> s_lastAttackStart = new Dictionary<Character, float>();
        /// <summary>
        /// Counts the actual-interval lines logged per character, checked against
        /// k_actualIntervalLogLimit.
        /// </summary>
        private static readonly Dictionary<Character, int> s_actualIntervalLogCount = new Dictionary<Character, int>();

        /// <summary>
        /// Removes the character from all six per-character tables. Without this call, its entries
        /// stay in them.
        /// </summary>
        internal static void Clear(Character c)
        {
            if (c == null) return;
            s_awakeTime.Remove(c);
            s_delayedLogDone.Remove(c);
            s_lastAttackName.Remove(c);
            s_lastRolledInterval.Remove(c);
            s_lastAttackStart.Remove(c);
            s_actualIntervalLogCount.Remove(c);
        }

        /// <summary>
        /// The start time is stored before the limit check, so each gap is measured from the
        /// immediately preceding start. For example, starts at 10.0 and 12.5 log "2.5s". Nothing is
        /// stored while debug logging is off.
        /// </summary>
        private static void LogActualInterval(Character c, SmallGroupRuntime group)
        {
            if (!EliteLevelsConfig.DebugLogging.Value) return;
            float now = Time.time;
            bool hadPrev = s_lastAttackStart.TryGetValue(c, out float prev);

            s_lastAttackStart[c] = now;

            int count = s_actualIntervalLogCount.TryGetValue(c, out int n) ? n : 0;

            if (count >= k_actualIntervalLogLimit) return;

            s_actualIntervalLogCount[c] = count + 1;

            string intervalText = hadPrev ? $"{now - prev:0.##}s" : "(최초 공격)";

            Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 공격 시작 실제 간격={intervalText} (그룹={group.Group})");
        }

        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.Awake))]
        private static class CirclePatch
        {
            [HarmonyPostfix]
            public static void Postfix(MonsterAI __instance)
            {
                try
                {
                    Character c = __instance.GetComponent<Character>();
                    // Runs before the group lookup, so greydwarf ranges are applied even to
                    // monsters that belong to no small group.
                    GreydwarfRanges.ApplyIfGreydwarf(c, __instance);
                    SmallGroupRuntime group = SmallMonsterGroups.FindGroupFor(c);
                    // Returning here leaves no awake time, so DelayedVerifyPatch never checks
                    // ungrouped characters.
                    if (group == null) return;

                    if (group.OverrideCircling.Value)
                    {
                        __instance.m_circleTargetDistance = group.CircleDistance.Value;
                        __instance.m_circleTargetDuration = group.CircleDuration.Value;
                        __instance.m_circleTargetInterval = group.CircleInterval.Value;

                        // Circulating while charging is turned on only for a positive interval. An
                        // interval of zero or less turns both flags off.
                        __instance.m_circulateWhileCharging = group.CircleInterval.Value > 0f;
                        __instance.m_circulateWhileChargingFlying = group.CircleInterval.Value > 0f;

                        // TryMarkOnce limits this line to once per character.
                        if (EliteLevelsConfig.DebugLogging.Value && MutationActionLog.TryMarkOnce(c, "SmallAICircleApplied"))
                        {
                            Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 돌기 적용 직후 — " +
                                $"distance={__instance.m_circleTargetDistance:0.##}, duration={__instance.m_circleTargetDuration:0.##}, " +
                                $"interval={__instance.m_circleTargetInterval:0.##}");
                        }
                    }
                    else if (EliteLevelsConfig.DebugLogging.Value && MutationActionLog.TryMarkOnce(c, "SmallAICircleVanilla"))
                    {
                        Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 돌기 바닐라 유지 — " +
                            $"distance={__instance.m_circleTargetDistance:0.##}, duration={__instance.m_circleTargetDuration:0.##}, " +
                            $"interval={__instance.m_circleTargetInterval:0.##}, circulateWhileCharging={__instance.m_circulateWhileCharging}, " +
                            $"circulateWhileChargingFlying={__instance.m_circulateWhileChargingFlying}");
                    }

                    // Recorded in both the override and the vanilla branch. An exception thrown
                    // earlier leaves it unset, so the delayed check is skipped.
                    s_awakeTime[c] = Time.time;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[EliteLevels:소형AI 실패] {ex}");
                }
            }
        }

        // 스폰 시점 설정이 살아남는지 확인하려고, 충분히 시간이 지난 뒤의 실제 값을 함께 남깁니다.
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.UpdateAI))]
        private static class DelayedVerifyPatch
        {
            [HarmonyPostfix]
            public static void Postfix(BaseAI __instance)
            {
                try
                {
                    Character c = __instance.GetComponent<Character>();
                    if (c == null || s_delayedLogDone.Contains(c)) return;
                    if (!s_awakeTime.TryGetValue(c, out float awakeAt)) return;
                    // For example, with an awake time of 100.0, the check at 102.9 returns and the
                    // one at 103.0 goes on.
                    if (Time.time - awakeAt < 3f) return;

                    MonsterAI ai = __instance as MonsterAI;
                    if (ai == null) return;

                    SmallGroupRuntime group = SmallMonsterGroups.FindGroupFor(c);
                    if (group == null) return;

                    // The character is marked before the override and logging checks, so the
                    // lookup is not repeated on every UpdateAI call, even when nothing gets
                    // logged.
                    s_delayedLogDone.Add(c);

                    if (!group.OverrideCircling.Value) return;

                    if (!EliteLevelsConfig.DebugLogging.Value) return;

                    Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 돌기 값 3초 후 재확인 — " +
                        $"distance={ai.m_circleTargetDistance:0.##}, duration={ai.m_circleTargetDuration:0.##}, " +
                        $"interval={ai.m_circleTargetInterval:0.##} (설정값과 다르면 바닐라가 되돌린 것)");
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[EliteLevels:소형AI검증 실패] {ex}");
                }
            }
        }

        // 공격이 시작되면 그룹 설정 범위에서 다음 공격까지의 대기시간을 뽑아 무기의 마지막 공격 시각을 조정합니다.
        // 같은 공격이 이어지면 이전에 뽑은 값을 그대로 쓰고, 별 개수에 따른 공격 빈도 보정만큼 대기시간을 줄입니다.
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        private static class IntervalPatch
        {
            /// <summary>
            /// High priority runs this postfix before default-priority Attack.Start postfixes such
            /// as GreydwarfAttackSwitchLogPatch.
            /// </summary>
            [HarmonyPriority(Priority.High)]
            [HarmonyPostfix]
            public static void Postfix(bool __result, Attack __instance, Humanoid character, ItemDrop.ItemData weapon)
            {
                try
                {
                    if (!__result || weapon?.m_shared == null) return;

                    Character c = character;
                    // Only the non-player character's owner rewrites the timing.
                    if (c == null || c.IsPlayer() || !c.IsOwner()) return;

                    SmallGroupRuntime group = SmallMonsterGroups.FindGroupFor(c);
                    if (group?.AttackIntervalMin == null) return;

                    // Logging happens before the bounds check, so groups whose bounds are both 0
                    // are measured too.
                    LogActualInterval(c, group);

                    float min = group.AttackIntervalMin.Value;
                    float max = group.AttackIntervalMax.Value;

                    // When both bounds are zero or less, vanilla timing is kept and the attack
                    // name is not recorded.
                    if (min <= 0f && max <= 0f) return;

                    string attackName = __instance.m_attackAnimation ?? "";

                    // A new wait is rolled on the character's first attack or whenever the
                    // animation name changes.
                    bool shouldReroll = !s_lastAttackName.TryGetValue(c, out string prev) || prev != attackName;

                    if (shouldReroll)
                    {
                        s_lastAttackName[c] = attackName;

                        // Equal bounds use min directly. Min and Max keep reversed bounds valid.
                        // For example, bounds 0 and 3 give a value in [0, 3] before the multiplier
                        // is applied.
                        float newInterval = Mathf.Approximately(min, max) ? min : UnityEngine.Random.Range(Mathf.Min(min, max), Mathf.Max(min, max));

                        newInterval *= EliteLevelsConfig.SmallAttackIntervalMultiplier.Value;

                        s_lastRolledInterval[c] = newInterval;
                    }

                    // Falls back to min when no rolled value is stored.
                    float lastValue = s_lastRolledInterval.TryGetValue(c, out float rolled) ? rolled : min;

                    float freqFactor = 0f;
                    ZNetView znv = c.GetComponent<ZNetView>();
                    if (znv != null && znv.IsValid() && EliteZdo.TryGetStars(znv.GetZDO(), out int stars))
                        freqFactor = EliteAttackFrequencyApplier.ComputePercent(stars) / 100f;

                    // For example, a rolled wait of 3 with a 50 percent star bonus gives 3 / 1.5 =
                    // 2 seconds. A bonus of zero or less leaves the wait unchanged.
                    float finalInterval = freqFactor > 0f ? lastValue / (1f + freqFactor) : lastValue;

                    // The elapsed time since m_lastAttackTime reaches m_aiAttackInterval after
                    // exactly `finalInterval` seconds. For example, with an interval of 2 and a wait
                    // of 3, it becomes now + 1. A wait of 0 makes the next attack ready
                    // immediately.
                    weapon.m_lastAttackTime = Time.time - weapon.m_shared.m_aiAttackInterval + finalInterval;

                    // Reports the character to AttackIntervalCoordinator after the weapon time has
                    // been set.
                    AttackIntervalCoordinator.MarkHandled(c);

                    // Logged only when a new wait was rolled, and only once per character.
                    if (EliteLevelsConfig.DebugLogging.Value && shouldReroll && MutationActionLog.TryMarkOnce(c, "SmallAIIntervalApplied"))
                    {
                        Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 공격 '{attackName}' 다음 대기시간={finalInterval:0.##}s(별 보정 포함)");
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[EliteLevels:소형AI간격 실패] {ex}");
                }
            }
        }
    }

}
