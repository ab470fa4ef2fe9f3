/*
 * After Character.Awake, removes stored star and mutation values from characters classified as
 * summon-excluded. Only the owner of a valid network view writes, and it returns early when
 * neither value is stored.
 */
using System;
using EliteLevels.Config;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Leveling
{
    // 대상에서 제외된 소환수에 남아 있는 별/변이 기록을 정리한다.
    [HarmonyPatch(typeof(Character), "Awake")]
    internal static class EliteSummonCleanupPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            try
            {
                if (EliteEligibility.Classify(__instance) != EliteTargetVerdict.SummonExcluded) return;

                ZNetView netView = __instance.GetComponent<ZNetView>();
                // Only the owning client clears the values, so the ZDO change comes from one
                // writer.
                if (netView == null || !netView.IsValid() || !netView.IsOwner()) return;

                ZDO zdo = netView.GetZDO();
                // Both values are read before clearing so the debug log can report what was
                // removed.
                bool hadStars = EliteZdo.TryGetStars(zdo, out int stars);
                bool hadMutation = EliteZdo.TryGetMutation(zdo, out int mutationId);
                if (!hadStars && !hadMutation) return;

                EliteZdo.ClearStarsAndMutation(zdo);

                if (EliteLevelsConfig.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo($"[EliteLevels:대상] prefab={Utils.GetPrefabName(__instance.gameObject)} "
                        + $"소환수 정리 — 저장된 별={stars}/변이={mutationId} 제거");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:소환수정리 실패] '{__instance?.name}' — {ex}");
            }
        }
    }
}
