using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;
using EliteLevels.Shared;

namespace EliteLevels.AI
{
    /// <summary>
    /// 그레이들링 계열(GreydwarfRangePrefabs 설정 항목)의 근접/원거리 사거리 조정:
    ///
    /// 인벤토리 아이템과 맨손 무기의 SharedData를 복제본으로 바꾼 뒤,
    /// 근접 무기는 m_aiAttackRange를, 투사체를 쓰는 무기는 m_aiAttackRangeMin을
    /// 근접 사거리 설정값으로 맞춥니다.
    /// 복제본은 원본마다 하나만 만들어, 같은 원본을 쓰는 아이템끼리 공유합니다.
    /// </summary>
    internal static class GreydwarfRanges
    {
        /// <summary>
        /// MemberwiseClone is protected, so it is reached by reflection. The copy is shallow:
        /// m_attack and other reference members stay shared with the original, and only value
        /// fields such as the ranges become independent.
        /// </summary>
        private static readonly MethodInfo s_memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // 원본 SharedData → 복제본 매핑(하나의 원본은 한 번만 복제)
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, ItemDrop.ItemData.SharedData> s_clones =
            new Dictionary<ItemDrop.ItemData.SharedData, ItemDrop.ItemData.SharedData>();

        /// <summary>
        /// Called from the MonsterAI Awake postfix for every creature, whether or not it is in a
        /// small-monster group. The prefab list check here decides what is affected.
        /// </summary>
        internal static void ApplyIfGreydwarf(Character c, MonsterAI ai)
        {
            if (c == null) return;

            if (!PrefabGroupMatcher.Matches(c, EliteLevelsConfig.GreydwarfRangePrefabs)) return;

            Humanoid humanoid = ai.GetComponent<Humanoid>();
            if (humanoid == null) return;

            // 인벤토리 안의 아이템
            Inventory inv = humanoid.GetInventory();
            List<ItemDrop.ItemData> items = inv?.GetAllItems() ?? new List<ItemDrop.ItemData>();

            foreach (ItemDrop.ItemData item in items)
                ApplyRangeToItem(item);

            // 맨손 무기
            if (humanoid.m_unarmedWeapon != null)
                ApplyRangeToItem(humanoid.m_unarmedWeapon.m_itemData);

            if (EliteLevelsConfig.DebugLogging.Value && MutationActionLog.TryMarkOnce(c, "GreydwarfRangeApplied"))
            {
                Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} 근접사거리={EliteLevelsConfig.GreydwarfMeleeRange.Value:0.##}m 적용");
            }
        }

        private static void ApplyRangeToItem(ItemDrop.ItemData item)
        {
            if (item?.m_shared?.m_attack == null) return;

            // Read from the original before the swap. The clone shares the same m_attack object
            // anyway.
            bool isRanged = item.m_shared.m_attack.m_attackProjectile != null;

            // 다른 몬스터와 공유하는 원본을 건드리지 않도록 복제본을 사용합니다.
            ItemDrop.ItemData.SharedData shared = EnsureCloned(item.m_shared);
            item.m_shared = shared;

            float range = EliteLevelsConfig.GreydwarfMeleeRange.Value;

            // 원거리면 최소 사거리를, 근접이면 사거리를 근접 사거리 설정값으로 맞춥니다.
            if (isRanged) shared.m_aiAttackRangeMin = range;
            else shared.m_aiAttackRange = range;
        }

        private static ItemDrop.ItemData.SharedData EnsureCloned(ItemDrop.ItemData.SharedData original)
        {
            if (s_clones.TryGetValue(original, out ItemDrop.ItemData.SharedData cloned)) return cloned;
            if (s_memberwiseClone == null) return original; // 방어 - 복제할 수 없을 때엔 원본을 그대로 사용

            cloned = (ItemDrop.ItemData.SharedData)s_memberwiseClone.Invoke(original, null);

            // Clones live for the whole process, and the map never shrinks.
            s_clones[original] = cloned;

            return cloned;
        }
    }

    /// <summary>
    /// 그레이들링 계열이 근접 공격과 돌 던지기를 처음 사용할 때 각각 한 번씩 기록합니다.
    /// </summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
    internal static class GreydwarfAttackSwitchLogPatch
    {
        /// <summary>
        /// Fires only on a successful attack start, and logs at most once per character for melee
        /// and once for throwing.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(bool __result, Humanoid character, ItemDrop.ItemData weapon)
        {
            try
            {
                if (!__result || weapon?.m_shared == null) return;

                Character c = character;
                if (c == null) return;

                if (!PrefabGroupMatcher.Matches(c, EliteLevelsConfig.GreydwarfRangePrefabs)) return;

                bool isRanged = weapon.m_shared.m_attack?.m_attackProjectile != null;
                string key = isRanged ? "GreydwarfSwitchedThrow" : "GreydwarfSwitchedMelee";

                if (!EliteLevelsConfig.DebugLogging.Value) return;

                if (!MutationActionLog.TryMarkOnce(c, key)) return;

                string kind = isRanged ? "원거리→돌던지기" : "근접→근접공격";
                Plugin.Log.LogInfo($"[EliteLevels:소형AI] {MutationActionLog.Label(c)} {kind} 처음 전환");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:소형AI전환로그 실패] {ex}");
            }
        }
    }
}
