/*
 * Prefix that replaces Character.SetupMaxHealth for eligible characters. Max health becomes base
 * max health times the base percent times a per-star bonus, and the original method is skipped. On
 * an exception the original runs instead.
 */
using HarmonyLib;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Shared;

namespace EliteLevels.Stats
{
    [HarmonyPatch(typeof(Character), "SetupMaxHealth")]
    internal static class EliteHealthPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Character __instance)
        {
            try
            {
                if (!EliteEligibility.IsEligible(__instance))
                {
                    return true;
                }

                int stars = __instance.GetLevel() - 1;
                float foundation = EliteLevelsConfig.BaseHealthPercent.Value / 100f;
                float starBonus = 1f + (stars * (EliteLevelsConfig.HealthPerStarPercent.Value / 100f));
                // Example: a base of 100% and 100% per star with 2 stars give 1 × 3, triple
                // health.
                float healthFactor = foundation * starBonus;

                __instance.SetMaxHealth(__instance.GetMaxHealthBase() * healthFactor);

                return false;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:체력배율 실패] '{__instance?.name}' — {e}");
                return true;
            }
        }
    }
}
