/*
 * Holds configuration for small monster groups. Defaults supplies each group's label, default
 * prefab list, attack interval range and circling default. A SmallGroupRuntime holds the config
 * entries for one group, and Register stores one per group, where a later call for the same group
 * replaces the earlier one. FindGroupFor walks the registered groups and returns the first enabled
 * one whose prefab list matches the character. It caches nothing, so changes to the config entries
 * apply on the next lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using BepInEx.Configuration;
using EliteLevels.Config;
using EliteLevels.Shared;

namespace EliteLevels.AI
{
    /// <summary>
    /// Values 0 to 21 are explicit, and each value appears exactly once in Defaults.
    /// </summary>
    internal enum SmallMonsterGroup
    {
        Greyling = 0,
        Greydwarf = 1,
        GreydwarfElite = 2,
        GreydwarfShaman = 3,
        Boar = 4,
        Neck = 5,
        Skeleton = 6,
        Draugr = 7,
        Hatchling = 8,
        Goblin = 9,
        GoblinShaman = 10,
        Ulv = 11,
        Wraith = 12,
        Surtling = 13,
        Blob = 14,
        BlobElite = 15,
        BlobTar = 16,
        BlobLava = 17,
        Fenring = 18,
        Lox = 19,
        Deathsquito = 20,
        Seeker = 21
    }

    /// <summary>
    /// Live config entries for one group, read by the AI patches every time they look up a group.
    /// </summary>
    internal sealed class SmallGroupRuntime
    {
        internal SmallMonsterGroup Group;
        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<string> Prefabs;
        internal ConfigEntry<bool> OverrideCircling;
        internal ConfigEntry<float> CircleDistance;
        internal ConfigEntry<float> CircleDuration;
        internal ConfigEntry<float> CircleInterval;
        /// <summary>
        /// IntervalPatch skips a group whose AttackIntervalMin is null. It also keeps vanilla
        /// timing when both bounds are zero or less.
        /// </summary>
        internal ConfigEntry<float> AttackIntervalMin;
        internal ConfigEntry<float> AttackIntervalMax;
    }

    /// <summary>
    /// 소형 몬스터 그룹의 기본값: 표시 이름, 기본 프리팹 목록, 공격 간격 범위, 돌기 덮어쓰기 기본값.
    /// 이 목록 제외 몬스터는 바닐라 값 그대로.
    /// </summary>
    internal readonly struct SmallGroupDefault
    {
        internal readonly SmallMonsterGroup Group;
        internal readonly string Label;
        internal readonly string DefaultPrefabs;
        /// <summary>
        /// False only for GoblinShaman and Lox, which carry 0/0 bounds.
        /// </summary>
        internal readonly bool HasAttackInterval;
        internal readonly float IntervalMin;
        internal readonly float IntervalMax;
        /// <summary>
        /// Defaults to true when omitted. Boar is the only entry that sets it to false.
        /// </summary>
        internal readonly bool OverrideCirclingDefault;

        internal SmallGroupDefault(SmallMonsterGroup group, string label, string defaultPrefabs, bool hasAttackInterval, float intervalMin, float intervalMax, bool overrideCirclingDefault = true)
        {
            Group = group;
            Label = label;
            DefaultPrefabs = defaultPrefabs;
            HasAttackInterval = hasAttackInterval;
            IntervalMin = intervalMin;
            IntervalMax = intervalMax;
            OverrideCirclingDefault = overrideCirclingDefault;
        }
    }

    internal static class SmallMonsterGroups
    {
        private static readonly Dictionary<SmallMonsterGroup, SmallGroupRuntime> s_runtime =
            new Dictionary<SmallMonsterGroup, SmallGroupRuntime>();

        /// <summary>
        /// Entries follow enum order. The label can differ from the prefab: Blob Elite uses the
        /// prefab BigBlob.
        /// </summary>
        internal static readonly SmallGroupDefault[] Defaults = new SmallGroupDefault[]
        {
            new SmallGroupDefault(SmallMonsterGroup.Greyling, "Greyling", "Greyling",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 3f, overrideCirclingDefault: true),
            new SmallGroupDefault(SmallMonsterGroup.Greydwarf, "Greydwarf", "Greydwarf",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 3f),
            new SmallGroupDefault(SmallMonsterGroup.GreydwarfElite, "Greydwarf Elite", "Greydwarf_Elite",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 3f),
            new SmallGroupDefault(SmallMonsterGroup.GreydwarfShaman, "Greydwarf Shaman", "Greydwarf_Shaman",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 10f),
            new SmallGroupDefault(SmallMonsterGroup.Boar, "Boar", "Boar",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 4f, overrideCirclingDefault: false),
            new SmallGroupDefault(SmallMonsterGroup.Neck, "Neck", "Neck",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 4f),
            new SmallGroupDefault(SmallMonsterGroup.Skeleton, "Skeleton", "Skeleton",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 6f),
            new SmallGroupDefault(SmallMonsterGroup.Draugr, "Draugr", "Draugr",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 6f),
            new SmallGroupDefault(SmallMonsterGroup.Hatchling, "Hatchling", "Hatchling",
                hasAttackInterval: true, intervalMin: 3f, intervalMax: 8f),
            new SmallGroupDefault(SmallMonsterGroup.Goblin, "Goblin", "Goblin",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 8f),
            new SmallGroupDefault(SmallMonsterGroup.GoblinShaman, "Goblin Shaman", "GoblinShaman",
                hasAttackInterval: false, intervalMin: 0f, intervalMax: 0f),
            new SmallGroupDefault(SmallMonsterGroup.Ulv, "Ulv", "Ulv",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 4f),
            new SmallGroupDefault(SmallMonsterGroup.Wraith, "Wraith", "Wraith",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 4f),
            new SmallGroupDefault(SmallMonsterGroup.Surtling, "Surtling", "Surtling",
                hasAttackInterval: true, intervalMin: 0f, intervalMax: 5f),
            new SmallGroupDefault(SmallMonsterGroup.Blob, "Blob", "Blob",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 6f),
            new SmallGroupDefault(SmallMonsterGroup.BlobElite, "Blob Elite", "BigBlob",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 6f),
            new SmallGroupDefault(SmallMonsterGroup.BlobTar, "Blob Tar", "BlobTar",
                hasAttackInterval: true, intervalMin: 3f, intervalMax: 10f),
            new SmallGroupDefault(SmallMonsterGroup.BlobLava, "Blob Lava", "BlobLava",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 6f),
            new SmallGroupDefault(SmallMonsterGroup.Fenring, "Fenring", "Fenring",
                hasAttackInterval: true, intervalMin: 1f, intervalMax: 5f, overrideCirclingDefault: true),
            new SmallGroupDefault(SmallMonsterGroup.Lox, "Lox", "Lox",
                hasAttackInterval: false, intervalMin: 0f, intervalMax: 0f),
            new SmallGroupDefault(SmallMonsterGroup.Deathsquito, "Deathsquito", "Deathsquito",
                hasAttackInterval: true, intervalMin: 3f, intervalMax: 10f),
            new SmallGroupDefault(SmallMonsterGroup.Seeker, "Seeker", "Seeker",
                hasAttackInterval: true, intervalMin: 2f, intervalMax: 10f),
        };

        /// <summary>
        /// Keyed by group, so registering the same group again replaces the earlier runtime.
        /// </summary>
        internal static void Register(SmallGroupRuntime runtime) => s_runtime[runtime.Group] = runtime;

        internal static SmallGroupRuntime FindGroupFor(Character c)
        {
            if (c == null) return null;

            // When a character matches more than one enabled group, the first one found in the
            // dictionary's enumeration wins, so overlapping prefab lists give an unclear result.
            foreach (var runtime in s_runtime.Values)
            {
                // Disabled groups are skipped entirely, so their monsters keep vanilla values.
                if (!runtime.Enabled.Value) continue;

                if (PrefabGroupMatcher.Matches(c, runtime.Prefabs)) return runtime;
            }

            return null;
        }
    }
}
