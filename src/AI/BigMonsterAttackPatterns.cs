/*
 * Harmony postfixes on Attack.Start, Attack.Update and Attack.Stop give each attack by a non-boss
 * big-group monster its own temporary animator speed multiplier and a newly rolled wait before the
 * next attack. Start finds the creature's group and picks an entry: projectile attacks use the
 * throw entry, melee bucket groups use the melee bucket entry, and other groups look the entry up
 * by animation name. Start then records which character owns the Attack, stores speed state and
 * rewrites the weapon's last attack time. Update keeps applying the multiplier until it expires,
 * and Stop drops the owner and state and resets speed to 1. All state lives in static dictionaries
 * keyed by Character or Attack, and Clear removes one character's entries from them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EliteLevels.Config;
using EliteLevels.Shared;
using EliteLevels.Stats;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.AI
{
    /// <summary>
    /// 대형 몬스터가 공격을 발동할 때 (1) 그 공격 하나에만 속도 배율을 일시 적용하고
    /// (2) 다음 공격까지 대기시간을 범위 안에서 새로 정한다.
    ///
    /// 매칭/기본값은 BigMonsterGroups.cs 데이터 목록으로 분리했다.
    /// </summary>
    internal static class BigMonsterAttackPatterns
    {
        /// <summary>
        /// Per-character speed state for the current attack. Mult 1 means normal speed, and
        /// ExpireTime -1 means the multiplier has no time limit and lasts until Stop. Because
        /// ApplySpeed builds a new State for every attack, VerifyLogCount restarts at 0 each time.
        /// </summary>
        private sealed class State
        {
            internal float Mult = 1f;
            internal float ExpireTime = -1f;
            internal int VerifyLogCount;
        }

        private static readonly Dictionary<Character, State> s_states = new Dictionary<Character, State>();
        /// <summary>
        /// Update and Stop receive only the Attack, so this map is their way back to the character
        /// that started it. Start adds each entry, and Stop or Clear removes it.
        /// </summary>
        private static readonly Dictionary<Attack, Character> s_attackOwner = new Dictionary<Attack, Character>();
        /// <summary>
        /// Holds "group|label" keys that have already been warned about, so each unmatched attack
        /// is warned about only once per run.
        /// </summary>
        private static readonly HashSet<string> s_unmatchedLogged = new HashSet<string>();
        /// <summary>
        /// Holds the time of the last pattern log per character. ShouldLogPattern reads and updates
        /// it.
        /// </summary>
        private static readonly Dictionary<Character, float> s_lastPatternLog = new Dictionary<Character, float>();

        /// <summary>
        /// The private animator field, found by reflection. It is read only for the debug
        /// verification log in Update.
        /// </summary>
        private static readonly FieldInfo s_characterAnimatorField = AccessTools.Field(typeof(Character), "m_animator");

        internal static void Clear(Character c)
        {
            if (c == null) return;
            s_states.Remove(c);
            s_lastPatternLog.Remove(c);
            // Matching keys are collected into a list first because removing entries from a
            // Dictionary while enumerating it throws.
            List<Attack> stale = null;
            foreach (KeyValuePair<Attack, Character> kvp in s_attackOwner)
            {
                if (kvp.Value == c)
                {
                    if (stale == null) stale = new List<Attack>();
                    stale.Add(kvp.Key);
                }
            }
            if (stale != null)
            {
                foreach (Attack a in stale) s_attackOwner.Remove(a);
            }
        }

        [HarmonyPatch(typeof(Attack), "Start")]
        private static class StartPatch
        {
            [HarmonyPostfix]
            [HarmonyPriority(Priority.High)]
            public static void Postfix(bool __result, Attack __instance, Humanoid character, ItemDrop.ItemData weapon)
            {
                try
                {
                    // If Start returned false, the attack did not begin, so nothing is recorded.
                    if (!__result) return;
                    Character c = character;
                    // Only the owning instance of a non-player creature changes speed or weapon
                    // timing.
                    if (c == null || c.IsPlayer() || !c.IsOwner()) return;

                    BigGroupRuntime group = BigMonsterGroups.FindGroupFor(c);
                    if (group == null) return;

                    // The owner is recorded even when no entry matches. That way Stop still resets
                    // speed to 1 and clears any older state for this character.
                    s_attackOwner[__instance] = c;

                    // The choice is made in order: projectile type first, whatever the animation,
                    // then the melee bucket, then the animation name, with a null name looked up
                    // as "". The match log in BigMonsterGroups repeats this same order.
                    bool isThrow = __instance.m_attackType == Attack.AttackType.Projectile;
                    BigAttackEntry entry;
                    string attackLabel;
                    if (isThrow)
                    {
                        entry = group.ThrowEntry;
                        attackLabel = "Throw";
                    }
                    else if (group.ThrowBucketOnly)
                    {
                        entry = group.MeleeBucketEntry;
                        attackLabel = "Melee";
                    }
                    else if (group.Attacks.TryGetValue(__instance.m_attackAnimation ?? "", out entry))
                    {
                        attackLabel = __instance.m_attackAnimation;
                    }
                    else
                    {
                        entry = null;
                        attackLabel = __instance.m_attackAnimation;
                    }

                    // This runs before the entry check, so the Abomination's attack3 ray width is
                    // set from config even when no entry matched. The name test ignores case.
                    if (group.Group == BigMonsterGroup.Abomination && group.AbominationAoeRange != null &&
                        string.Equals(__instance.m_attackAnimation, "attack3", StringComparison.OrdinalIgnoreCase))
                    {
                        __instance.m_attackRayWidth = group.AbominationAoeRange.Value;
                    }

                    if (entry == null)
                    {
                        string key = group.Group + "|" + attackLabel;
                        if (s_unmatchedLogged.Add(key))
                        {
                            Plugin.Log.LogWarning(
                                $"[EliteLevels:패턴] {group.Group} 그룹에서 설정과 매칭되지 않은 공격 '{attackLabel}' 발견 — " +
                                "기본 동작(바닐라 그대로)으로 처리됨. BigMonsterGroups.cs에 항목 추가를 검토할 것.");
                        }
                        // ApplyInterval returns at once for a null entry, so in this case speed
                        // and timing stay vanilla.
                        ApplyInterval(c, group, null, isThrow, attackLabel, weapon);
                        return;
                    }

                    // Speed is applied before the interval. Both call ShouldLogPattern, so if
                    // ApplySpeed logs, the time it records makes the interval log in the same call
                    // return false.
                    ApplySpeed(c, entry);
                    ApplyInterval(c, group, entry, isThrow, attackLabel, weapon);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[EliteLevels:패턴 실패] {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "Update")]
        private static class UpdatePatch
        {
            [HarmonyPostfix]
            public static void Postfix(Attack __instance)
            {
                try
                {
                    if (!s_attackOwner.TryGetValue(__instance, out Character c)) return;
                    if (!s_states.TryGetValue(c, out State st)) return;

                    // An ExpireTime of -1 never expires here. Once the time passes, the multiplier
                    // drops to 1, and later Updates keep setting 1 until Stop.
                    if (st.ExpireTime > 0f && Time.time >= st.ExpireTime)
                    {
                        st.Mult = 1f;
                        st.ExpireTime = -1f;
                        EliteAnimatorSpeedCombiner.SetFastAttack(c, 1f);
                        return;
                    }

                    EliteAnimatorSpeedCombiner.SetFastAttack(c, st.Mult);

                    // Debug only: logs the animator's actual speed next to the configured
                    // multiplier, at most three times per attack.
                    if (EliteLevelsConfig.DebugLogging.Value && st.VerifyLogCount < 3)
                    {
                        Animator anim = s_characterAnimatorField?.GetValue(c) as Animator;
                        if (anim != null)
                        {
                            st.VerifyLogCount++;
                            Plugin.Log.LogInfo(
                                $"[EliteLevels:패턴검증] {MutationActionLog.Label(c)} 실제 animator.speed={anim.speed:0.###} (설정값={st.Mult:0.###})");
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[EliteLevels:패턴검증 실패] {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "Stop")]
        private static class StopPatch
        {
            [HarmonyPostfix]
            public static void Postfix(Attack __instance)
            {
                try
                {
                    if (!s_attackOwner.TryGetValue(__instance, out Character c)) return;
                    // The owner entry is removed first, so a second Stop for the same Attack
                    // returns early.
                    s_attackOwner.Remove(__instance);

                    EliteAnimatorSpeedCombiner.SetFastAttack(c, 1f);
                    s_states.Remove(c);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[EliteLevels:패턴종료 실패] {e}");
                }
            }
        }

        /// <summary>
        /// When min and max are approximately equal, min is used as is. Otherwise the value is
        /// drawn uniformly between the smaller and larger bound, so swapped config values still
        /// work.
        /// </summary>
        private static void ApplySpeed(Character c, BigAttackEntry entry)
        {
            float sMin = entry.SpeedMin.Value;
            float sMax = entry.SpeedMax.Value;
            float mult = Mathf.Approximately(sMin, sMax)
                ? sMin
                : UnityEngine.Random.Range(Mathf.Min(sMin, sMax), Mathf.Max(sMin, sMax));

            float dur = entry.Duration.Value;
            // Duration is divided by the multiplier. For example, duration 0.8 at multiplier 1.6
            // gives 0.5 s, and at 0.4 it gives 2 s. The 0.01 floor keeps the divisor positive, and
            // a duration of 0 or less gives -1, which means "until Stop".
            float expireIn = dur > 0f ? dur / Mathf.Max(0.01f, mult) : -1f;

            // A new State replaces any older one for this character.
            s_states[c] = new State
            {
                Mult = mult,
                ExpireTime = expireIn > 0f ? Time.time + expireIn : -1f
            };
            EliteAnimatorSpeedCombiner.SetFastAttack(c, mult);

            if (EliteLevelsConfig.DebugLogging.Value && ShouldLogPattern(c))
            {
                Plugin.Log.LogInfo(
                    $"[EliteLevels:패턴] {MutationActionLog.Label(c)} 공격 발동 — 속도배율={mult:0.##}, " +
                    $"적용시간={(expireIn > 0f ? expireIn.ToString("0.##") + "s" : "공격 종료까지")}");
            }
        }

        private static void ApplyInterval(Character c, BigGroupRuntime group, BigAttackEntry entry, bool isThrow, string attackLabel, ItemDrop.ItemData weapon)
        {
            if (entry == null || weapon?.m_shared == null) return;

            float iMin = entry.IntervalMin.Value;
            float iMax = entry.IntervalMax.Value;
            // If min and max are both 0 or less, the weapon's timing is left untouched and the
            // character is not marked as handled.
            if (iMin <= 0f && iMax <= 0f) return; // 바닐라 그대로

            float chosen = Mathf.Approximately(iMin, iMax)
                ? iMin
                : UnityEngine.Random.Range(Mathf.Min(iMin, iMax), Mathf.Max(iMin, iMax));

            float starPercent = 0f;
            ZNetView nview = c.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid() && EliteZdo.TryGetStars(nview.GetZDO(), out int starCount))
            {
                starPercent = EliteAttackFrequencyApplier.ComputePercent(starCount) / 100f;
            }
            // ComputePercent returns a percentage, and it is turned into a fraction before use.
            // For example, a roll of 6 s with a 50% star bonus gives 6 / 1.5 = 4 s. With no valid
            // ZDO or no stars, the roll is used unchanged.
            float finalInterval = starPercent > 0f ? chosen / (1f + starPercent) : chosen;

            // 바닐라 m_aiAttackInterval은 그대로 두고, 다음 판정
            // `(Time.time - m_lastAttackTime > m_aiAttackInterval)`이 finalInterval 뒤에 참이 되도록
            // m_lastAttackTime을 역산해 기록한다(= m_lastAttackTime = Time.time - m_aiAttackInterval + finalInterval).
            float attackInterval = weapon.m_shared.m_aiAttackInterval;
            // Example: at time 100 with m_aiAttackInterval 2 and a final interval of 4,
            // m_lastAttackTime becomes 102. The check t - 102 > 2 first holds after t = 104, which
            // is 4 s from now.
            weapon.m_lastAttackTime = Time.time - attackInterval + finalInterval;

            // This is set only after the weapon time has been written. For the rest of this
            // Time.time, WasJustHandled returns true for this character.
            AttackIntervalCoordinator.MarkHandled(c);

            if (EliteLevelsConfig.DebugLogging.Value && ShouldLogPattern(c))
            {
                Plugin.Log.LogInfo($"[EliteLevels:패턴] {MutationActionLog.Label(c)} '{attackLabel}' 다음 대기시간={finalInterval:0.##}s(별 보정 포함)");
            }
        }

        /// <summary>
        /// Returns true at most once per 5 seconds per character, and it records the time only when
        /// it returns true.
        /// </summary>
        private static bool ShouldLogPattern(Character c)
        {
            float t = Time.time;
            if (s_lastPatternLog.TryGetValue(c, out float last) && t - last < 5f) return false;
            s_lastPatternLog[c] = t;
            return true;
        }
    }
}
