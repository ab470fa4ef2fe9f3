/*
 * Prefix on Character.ApplyDamage that gives Undying characters one survival. When a hit would
 * bring health to zero or below, it sets health to 1, records the use on the ZDO and starts an
 * invincibility window in MutationTimers. While that window lasts, every damage call on the
 * character is skipped.
 */
using System;
using EliteLevels.Config;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Mutations.Effects
{
    // 불굴 적용(ApplyDamage Prefix). 무적 시간 중에는 피격 처리가 통째로 차단된다.
    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class MutationUndyingPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Character __instance, HitData hit)
        {
            try
            {
                // Checked before the mutation test, so any character marked invincible ignores
                // damage.
                if (MutationTimers.IsInvincible(__instance)) return false;
                if (MutationHelper.GetMutation(__instance) != MutationType.Undying) return true;
                if (hit == null) return true;

                // 사용 여부를 ZDO에 공유해 어느 클라이언트가 대미지를 적용하든 한 번만 발동한다.
                ZNetView netView = __instance.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid()) return true;
                ZDO zdo = netView.GetZDO();
                // Once the stored flag is set, later lethal hits go through normally.
                if (EliteZdo.IsUndyingUsed(zdo)) return true;

                float dmg = hit.GetTotalDamage();
                float projectedHealth = __instance.GetHealth() - dmg;
                // Example: 40 health and a 40 damage hit project 0, which triggers the effect. At
                // 41 health, 1 is left and the hit goes through.
                if (projectedHealth > 0f) return true;

                EliteZdo.SetUndyingUsed(zdo);
                __instance.SetHealth(1f);
                MutationTimers.SetInvincible(__instance, EliteLevelsConfig.UndyingInvincibleSeconds.Value);
                if (EliteLevelsConfig.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo(
                        $"[EliteLevels:불굴] {MutationActionLog.Label(__instance)} 발동, 체력 1로 버팀, "
                        + $"{EliteLevelsConfig.UndyingInvincibleSeconds.Value}초 무적");
                }
                // Returning false skips the original ApplyDamage for this lethal hit.
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:불굴적용 실패] {ex}");
                // On error the hit is applied normally.
                return true;
            }
        }
    }
}
