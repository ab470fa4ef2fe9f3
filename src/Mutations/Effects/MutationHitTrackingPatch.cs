/*
 * Feeds MutationTimers with combat timing. A postfix on Character.ApplyDamage marks a hit on every
 * call. Postfixes on both Character.StartAttack and Humanoid.StartAttack mark activity only when
 * the attack start returned true. Each hook logs and swallows its own exceptions, so the game call
 * is unaffected.
 */
using System;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Mutations.Effects
{
    // 받은 모든 피해 경로(무기·투사체·화염·AoE·Damage After Attack·DoT)가 합류하는 ApplyDamage에서 피격을 마킹한다.
    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class MutationHitTrackingPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            try
            {
                // Marks every damaged character, mutated or not. The regeneration tick uses the
                // time since this mark to pause healing.
                MutationTimers.MarkHit(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:피격기록 실패] {ex}");
            }
        }
    }

    // 공격이 시작되는 진입점(StartAttack)에서 공격을 마킹한다.
    [HarmonyPatch(typeof(Character), nameof(Character.StartAttack))]
    internal static class MutationAttackTrackingPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance, bool __result)
        {
            try
            {
                // An attack start that returned false leaves the timer unchanged.
                if (__result) MutationTimers.MarkActive(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:공격기록 실패] {ex}");
            }
        }
    }

    /// <summary>
    /// Humanoid.StartAttack is patched as well, so humanoid attack starts also mark activity.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    internal static class MutationAttackTrackingHumanoidPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Character __instance, bool __result)
        {
            try
            {
                if (__result) MutationTimers.MarkActive(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:공격기록(Humanoid) 실패] {ex}");
            }
        }
    }
}
