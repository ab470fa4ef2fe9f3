/*
 * Holds the default table for each big monster group and the runtime objects that connect each
 * group to its config entries. AttackDefault and BigGroupDefault are plain default values.
 * BigGroupRuntime and BigAttackEntry hold the live ConfigEntry handles, which are registered by
 * group through Register. FindGroupFor picks the first enabled registered group whose prefab list
 * matches a non-boss character. The attack and stagger patches use it. A ZNetScene.Awake postfix
 * walks every weapon of each group's prefabs and logs which entry each attack would match, using
 * the same selection order as the Attack.Start patch.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using EliteLevels.Config;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.AI
{
    /// <summary>
    /// One attack's tuning. The speed values set a random animator multiplier, and the interval
    /// values set the random wait before the next attack. If min equals max the value is fixed, and
    /// if both intervals are 0 or less the wait stays vanilla. Label appears in the match log.
    /// </summary>
    internal sealed class BigAttackEntry
    {
        internal ConfigEntry<float> SpeedMin;
        internal ConfigEntry<float> SpeedMax;
        internal ConfigEntry<float> Duration;      // <=0이면 공격이 끝날 때까지 배율 유지
        internal ConfigEntry<float> IntervalMin;
        internal ConfigEntry<float> IntervalMax;
        internal string Label;
    }

    /// <summary>
    /// Live settings for one group. Attacks maps animation names to entries. When ThrowBucketOnly
    /// is true, every non-projectile attack uses MeleeBucketEntry and Attacks is skipped. If a
    /// stagger entry is null, BigMonsterStagger leaves that behaviour vanilla. AbominationAoeRange
    /// is read only for the Abomination group.
    /// </summary>
    internal sealed class BigGroupRuntime
    {
        internal BigMonsterGroup Group;
        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<string> Prefabs;

        /// <summary>
        /// When true, the animation name is never looked up for non-projectile attacks.
        /// </summary>
        internal bool ThrowBucketOnly;
        internal Dictionary<string, BigAttackEntry> Attacks;
        internal BigAttackEntry ThrowEntry;
        internal BigAttackEntry MeleeBucketEntry;

        internal ConfigEntry<float> StaggerDamageFactor;
        internal ConfigEntry<float> StaggerDrainMultiplier;

        internal ConfigEntry<float> AbominationAoeRange;
    }

    /// <summary>
    /// Default values for one attack, in order: key, label, speed min/max, duration, then interval
    /// min/max. The key is the animation name for melee attacks, or a placeholder such as __THROW__
    /// or __MELEE__ for bucket entries, which are never looked up by animation.
    /// </summary>
    internal readonly struct AttackDefault
    {
        internal readonly string Key;
        internal readonly string Label;
        internal readonly float SpeedMin;
        internal readonly float SpeedMax;
        internal readonly float Duration;
        internal readonly float IntervalMin;
        internal readonly float IntervalMax;

        internal AttackDefault(string key, string label, float speedMin, float speedMax, float duration,
            float intervalMin, float intervalMax)
        {
            Key = key;
            Label = label;
            SpeedMin = speedMin;
            SpeedMax = speedMax;
            Duration = duration;
            IntervalMin = intervalMin;
            IntervalMax = intervalMax;
        }
    }

    /// <summary>
    /// Default values for one group. SectionLabel and ConfigLabel are display names, and
    /// DefaultPrefabs is a comma-separated prefab list. A null ThrowDefault or MeleeBucketDefault
    /// means the group has no such bucket.
    /// </summary>
    internal readonly struct BigGroupDefault
    {
        internal readonly BigMonsterGroup Group;
        internal readonly string SectionLabel;
        internal readonly string ConfigLabel;
        internal readonly string DefaultPrefabs;
        internal readonly bool ThrowBucketOnly;
        internal readonly float StaggerFactorDefault;
        internal readonly float StaggerDrainDefault;
        internal readonly AttackDefault[] Attacks;
        internal readonly AttackDefault? ThrowDefault;
        internal readonly AttackDefault? MeleeBucketDefault;

        internal BigGroupDefault(BigMonsterGroup group, string sectionLabel, string configLabel, string defaultPrefabs,
            bool throwBucketOnly, float staggerFactorDefault, float staggerDrainDefault, AttackDefault[] attacks,
            AttackDefault? throwDefault, AttackDefault? meleeBucketDefault)
        {
            Group = group;
            SectionLabel = sectionLabel;
            ConfigLabel = configLabel;
            DefaultPrefabs = defaultPrefabs;
            ThrowBucketOnly = throwBucketOnly;
            StaggerFactorDefault = staggerFactorDefault;
            StaggerDrainDefault = staggerDrainDefault;
            Attacks = attacks;
            ThrowDefault = throwDefault;
            MeleeBucketDefault = meleeBucketDefault;
        }
    }

    /// <summary>
    /// 대형 그룹 기본값/애니메이션 매칭표. Config 바인딩 선언과 BigMonsterAttackPatterns/BigMonsterStagger의
    /// 실제 매칭/버킷 판정에 사용한다.
    /// </summary>
    internal static class BigMonsterGroups
    {
        /// <summary>
        /// Each row reads: group, two labels, prefabs, ThrowBucketOnly, stagger factor, stagger
        /// drain, named attacks, throw bucket, melee bucket. For example, the Troll punch entry
        /// 0.3, 1.7, 0.8, 0, 0 rolls a speed from 0.3 to 1.7, holds it for 0.8 s divided by that
        /// speed, and keeps the vanilla wait. Throw entries with 1, 1, -1 keep normal speed until
        /// Stop and only re-roll the wait, here 2–8 s. TrollFrost has no named attacks, so all its
        /// melee attacks go through its __MELEE__ entry.
        /// </summary>
        internal static readonly BigGroupDefault[] Defaults = new BigGroupDefault[]
        {
            new BigGroupDefault(
                BigMonsterGroup.Troll, "트롤", "Troll", "Troll", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("attack", "GroundSlam", 0.3f, 1.7f, 0.8f, 0f, 5f),
                    new AttackDefault("punch", "Punch", 0.3f, 1.7f, 0.8f, 0f, 0f),
                    new AttackDefault("swing_logh", "HTrunkSwing", 0.3f, 1.7f, 0.8f, 0f, 3f),
                    new AttackDefault("swing_logv", "VTrunkSwing", 0.3f, 1.7f, 0.8f, 0f, 3f)
                },
                new AttackDefault("__THROW__", "Throw", 1f, 1f, -1f, 2f, 8f), null),

            new BigGroupDefault(
                BigMonsterGroup.TrollFrost, "감멜트롤", "Gammeltroll", "TrollFrost", true, 0.15f, 0.5f,
                new AttackDefault[0], new AttackDefault("__THROW__", "Throw", 1f, 1f, -1f, 2f, 8f),
                new AttackDefault("__MELEE__", "Melee", 0.5f, 1.5f, 0.8f, 0f, 3f)),

            new BigGroupDefault(
                BigMonsterGroup.Bear, "곰", "Bear", "Bjorn,Unbjorn", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("attack_bite", "Bite", 0.6f, 1.7f, 0.6f, 0f, 2f),
                    new AttackDefault("attack_claws", "Claws", 0.5f, 1.7f, 0.6f, 0f, 6f),
                    new AttackDefault("attack_slam", "Slam", 0.3f, 1.7f, 0.6f, 3f, 8f),
                    new AttackDefault("attack_swipe_combo", "SwipeCombo", 0.7f, 1.7f, 0.5f, 4f, 8f),
                    new AttackDefault("attack_swipe_l", "SwipeL", 0.5f, 1.7f, 0.4f, 2f, 5f),
                    new AttackDefault("attack_swipe_r", "SwipeR", 0.5f, 1.7f, 0.4f, 2f, 5f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.Abomination, "어보미네이션", "Abomination", "Abomination", false, 0.15f, 0.5f,
                new[]
                {
                    // attack3 = AOECrush(범위공격): 범위는 별도 CFG(AbominationAoeRange)로 m_attackRayWidth에 적용.
                    new AttackDefault("attack3", "AOECrush", 0.5f, 1.7f, 1f, 3f, 8f),
                    new AttackDefault("attack", "HSweep", 0.5f, 1.8f, 0.5f, 0f, 2f),
                    new AttackDefault("attack2", "VSlam", 0.5f, 1.8f, 1.5f, 0f, 2f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.Golem, "돌 골렘", "Golem", "StoneGolem", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("doublesmash", "Crush", 0.5f, 1.5f, 1f, 0f, 5f),
                    new AttackDefault("attack2", "GolemSlam", 0.5f, 1.5f, 1f, 0f, 5f),
                    new AttackDefault("attack", "Poke", 0.5f, 1.7f, 0.6f, 0f, 5f),
                    new AttackDefault("attack3", "Sweep", 0.5f, 1.7f, 0.6f, 0f, 5f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.Cultist, "컬티스트", "Cultist", "Fenring_Cultist", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("attack_claw_double", "DoubleFireclaw", 0.7f, 1.7f, 1f, 0f, 5f),
                    new AttackDefault("attack_claw", "Fireclaw", 0.7f, 2f, 0.6f, 0f, 5f)
                },
                new AttackDefault("__THROW__", "AOEFire", 1f, 1.5f, 1f, 10f, 20f), null),

            new BigGroupDefault(
                BigMonsterGroup.Brute, "퓰링 브루트", "Brute", "GoblinBrute", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("rageattack", "SlamCombo", 0.7f, 1.7f, 3f, 10f, 20f),
                    new AttackDefault("attack", "Swing", 0.5f, 1.7f, 0.75f, 0f, 0f),
                    new AttackDefault("Swing2", "Swing2", 0.5f, 1.7f, 0.75f, 0f, 0f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.Lox, "록스", "Lox", "Lox", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("attack_bite", "Bite", 0.7f, 1.3f, 0.5f, 0f, 2f),
                    new AttackDefault("attack_stomp", "Stomp", 0.5f, 1.5f, 1f, 10f, 20f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.SeekerBrute, "시커 병사", "SeekerBrute", "SeekerBrute", false, 0.15f, 0.5f,
                new[]
                {
                    new AttackDefault("attack_ram", "Ram", 0.5f, 1.5f, 0.8f, 0f, 5f),
                    new AttackDefault("attack_bite", "SoldierBite", 0.5f, 1.5f, 0.5f, 0f, 5f),
                    new AttackDefault("attack_slam", "SoldierGroundSlam", 0.5f, 1.5f, 1f, 10f, 20f)
                },
                null, null),

            new BigGroupDefault(
                BigMonsterGroup.Serpent, "서펀트", "Serpent", "Serpent", false, -1f, -1f,
                new[]
                {
                    new AttackDefault("attack", "Bite", 1f, 1f, -1f, 2f, 12f)
                },
                null, null),
        };

        /// <summary>
        /// Registered runtimes, keyed by group. It is empty until Register is called, and until
        /// then FindGroupFor returns null for every character.
        /// </summary>
        private static readonly Dictionary<BigMonsterGroup, BigGroupRuntime> s_runtime = new Dictionary<BigMonsterGroup, BigGroupRuntime>();

        /// <summary>
        /// Registering the same group again replaces the earlier runtime.
        /// </summary>
        internal static void Register(BigGroupRuntime runtime) => s_runtime[runtime.Group] = runtime;

        internal static IEnumerable<BigGroupRuntime> All() => s_runtime.Values;

        /// <summary>
        /// Called from the stagger patches on every UpdateStagger tick, and on every Awake and
        /// attack start. It is a linear scan over the registered groups. If prefab lists overlap,
        /// whichever matching group comes first in enumeration wins.
        /// </summary>
        internal static BigGroupRuntime FindGroupFor(Character c)
        {
            if (c == null || c.m_boss) return null; // 보스 제외 — Player 제외는 호출자 책임
            foreach (BigGroupRuntime runtime in s_runtime.Values)
            {
                // Enabled is read live from config, so switching a group off takes effect on the
                // next lookup.
                if (!runtime.Enabled.Value) continue;
                if (PrefabGroupMatcher.Matches(c, runtime.Prefabs)) return runtime;
            }
            return null;
        }
    }

    /// <summary>
    /// 대형 그룹용 검증 로그. 각 그룹 프리팹이 가진 무기가 실제로 호출하는 Attack.m_attackAnimation/m_attackType이
    /// 설정된 어떤 항목과 매칭되는지(오타로 조용히 기본 동작이 되는 일이 있는지) 한 번 확인한다.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class BigMonsterPatternMatchLogPatch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            // Runs after ZNetScene.Awake, when prefabs can be found by name.
            try
            {
                foreach (BigGroupRuntime runtime in BigMonsterGroups.All())
                {
                    LogGroup(runtime);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:패턴매칭 실패] {e}");
            }
        }

        private static void LogGroup(BigGroupRuntime group)
        {
            // The prefab list is split on commas and each name is trimmed. Empty pieces, such as
            // from a trailing comma, are skipped. Missing prefabs and missing Humanoid components
            // are warned about even when debug logging is off.
            string raw = group.Prefabs?.Value ?? "";
            string[] parts = raw.Split(',');
            // One set covers all prefabs of the group. Each signature includes the prefab name, so
            // duplicates are removed per prefab, not across prefabs.
            HashSet<string> seenPerPrefab = new HashSet<string>();

            foreach (string part in parts)
            {
                string prefabName = part.Trim();
                if (prefabName.Length == 0) continue;

                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
                if (prefab == null)
                {
                    Plugin.Log.LogWarning($"[EliteLevels:패턴매칭] {group.Group} prefab={prefabName} — 프리팹을 찾지 못함");
                    continue;
                }

                Humanoid h = prefab.GetComponent<Humanoid>();
                if (h == null)
                {
                    Plugin.Log.LogWarning($"[EliteLevels:패턴매칭] {group.Group} prefab={prefabName} — Humanoid 컴포넌트 없음");
                    continue;
                }

                // Four weapon sources are checked: default items, random weapons, each random
                // set's items, and the unarmed weapon. Null collections and null sets are skipped.
                if (h.m_defaultItems != null)
                    foreach (GameObject w in h.m_defaultItems) Report(w, group, prefabName, seenPerPrefab);
                if (h.m_randomWeapon != null)
                    foreach (GameObject w in h.m_randomWeapon) Report(w, group, prefabName, seenPerPrefab);
                if (h.m_randomSets != null)
                    foreach (Humanoid.ItemSet set in h.m_randomSets)
                        if (set?.m_items != null)
                            foreach (GameObject w in set.m_items) Report(w, group, prefabName, seenPerPrefab);
                if (h.m_unarmedWeapon != null)
                    Report(h.m_unarmedWeapon.gameObject, group, prefabName, seenPerPrefab);
            }
        }

        private static void Report(GameObject weaponGo, BigGroupRuntime group, string prefabName, HashSet<string> seenPerPrefab)
        {
            if (weaponGo == null) return;
            ItemDrop drop = weaponGo.GetComponent<ItemDrop>();
            // Weapons without an ItemDrop, item data, shared data or attack are skipped without a
            // log.
            Attack attack = drop?.m_itemData?.m_shared?.m_attack;
            if (attack == null) return;

            string anim = attack.m_attackAnimation ?? "";
            bool isThrow = attack.m_attackType == Attack.AttackType.Projectile;
            string sig = prefabName + "|" + anim + "|" + isThrow;
            // Weapons that share the same animation and projectile flag within one prefab are
            // reported only once.
            if (!seenPerPrefab.Add(sig)) return;

            string matchedLabel;
            // This uses the same order as the Attack.Start patch: projectile first, then the melee
            // bucket, then a lookup by animation name. An empty name or a null entry falls to the
            // no-match label.
            if (isThrow)
                matchedLabel = group.ThrowEntry != null ? group.ThrowEntry.Label + "(Throw)" : "없음(Throw 미설정)";
            else if (group.ThrowBucketOnly)
                matchedLabel = group.MeleeBucketEntry != null ? group.MeleeBucketEntry.Label + "(Melee 버킷)" : "없음";
            else
                matchedLabel = !string.IsNullOrEmpty(anim) && group.Attacks.TryGetValue(anim, out BigAttackEntry e) && e != null ? e.Label : "없음";

            // Only the final match line depends on debug logging. Matching and removing duplicates
            // run either way.
            if (EliteLevelsConfig.DebugLogging.Value)
                Plugin.Log.LogInfo($"[EliteLevels:패턴매칭] {group.Group} prefab={prefabName} anim='{anim}'" + (isThrow ? "(Projectile)" : "") + $" → {matchedLabel}");
        }
    }
}
