/*
 * Lets a Piercing-mutation attacker ignore part of the target's armor. A prefix on
 * Character.RPC_Damage reads the hit's attacker and, if it is Piercing, puts a multiplier and the
 * attacker in static fields. A prefix on HitData.DamageTypes.ApplyArmor scales the armor argument
 * while those fields are set, and the RPC_Damage postfix resets them. The armor change therefore
 * reaches only ApplyArmor calls made between the two RPC_Damage hooks.
 */
using System;
using HarmonyLib;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class MutationPiercingContextPatch
    {
        /// <summary>
        /// 1 means no change, and any value below 1 marks an active Piercing context for the
        /// ApplyArmor prefix.
        /// </summary>
        internal static float ArmorIgnoreMultiplier = 1f;
        internal static Character CurrentAttacker;

        [HarmonyPrefix]
        public static void Prefix(HitData __1)
        {
            // Reset before the try, so a failed lookup or a non-Piercing attacker never carries
            // over the previous hit's values.
            ArmorIgnoreMultiplier = 1f;
            CurrentAttacker = null;
            try
            {
                // __1 is RPC_Damage's second argument, the HitData, under Harmony's index naming.
                Character attacker = __1?.GetAttacker();
                if (attacker != null && MutationHelper.GetMutation(attacker) == MutationType.Piercing)
                {
                    // Example: 40 percent gives 0.6, so 50 armor is applied as 30.
                    ArmorIgnoreMultiplier = 1f - (EliteLevels.Config.EliteLevelsConfig.PiercingIgnorePercent.Value / 100f);
                    CurrentAttacker = attacker;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:관통컨텍스트 실패] {ex}");
            }
        }

        [HarmonyPostfix]
        public static void Postfix()
        {
            ArmorIgnoreMultiplier = 1f;
            CurrentAttacker = null;
        }
    }

    [HarmonyPatch(typeof(HitData.DamageTypes), "ApplyArmor", new System.Type[] { typeof(float) })]
    internal static class MutationPiercingApplyArmorPatch
    {
        [HarmonyPrefix]
        public static void Prefix(ref float __0)
        {
            try
            {
                // A multiplier of 1 or more means no Piercing context, so the armor passes through
                // unchanged.
                if (MutationPiercingContextPatch.ArmorIgnoreMultiplier >= 1f) return;

                float before = __0;
                __0 = __0 * MutationPiercingContextPatch.ArmorIgnoreMultiplier;

                var attacker = MutationPiercingContextPatch.CurrentAttacker;
                if (attacker != null && EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value
                    && MutationActionLog.TryMarkOnce(attacker, "PiercingApplied"))
                {
                    Plugin.Log.LogInfo(
                        $"[EliteLevels:관통] {MutationActionLog.Label(attacker)} 방어력 적용 {before:0.##} → {__0:0.##}");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:관통적용 실패] {ex}");
            }
        }
    }
}
