/*
 * Runs after Character.Awake for eligible characters. When a star count is already stored on the
 * network object, it reapplies the same stat and golden-mutation effects that the SetLevel postfix
 * applies.
 */
using System;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using EliteLevels.Stats;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Leveling
{
    // 다시 로드된 엘리트에 저장된 별 기준으로 크기·속도·공격 간격과 황금 변이 효과를 다시 적용한다.
    [HarmonyPatch(typeof(Character), "Awake")]
    internal static class EliteStatsReapplyOnAwakePatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            try
            {
                if (!EliteEligibility.IsEligible(__instance)) return;
                ZNetView netView = __instance.GetComponent<ZNetView>();
                // Without a valid network view there is no ZDO to read, so it returns.
                if (netView == null || !netView.IsValid()) return;
                ZDO zdo = netView.GetZDO();
                // Characters with no stored stars are skipped, so nothing is scaled before stars
                // are assigned.
                if (!EliteZdo.TryGetStars(zdo, out int stars)) return;

                EliteScaleApplier.Apply(__instance, stars);
                EliteSpeedApplier.Apply(__instance, stars);
                EliteAttackFrequencyApplier.ApplyMinAttackInterval(__instance, stars);

                MutationType mut = MutationHelper.GetMutation(__instance);
                if (mut == MutationType.Golden)
                {
                    Mutations.Effects.MutationGoldenVisual.ApplyGoldTint(__instance);
                    // Flee setup is left off tamed golden characters, matching the SetLevel
                    // postfix.
                    if (!__instance.IsTamed()) Mutations.Effects.MutationGoldenFleeSetup.Apply(__instance);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:재로드재적용 실패] '{__instance?.name}' — {ex}");
            }
        }
    }
}
