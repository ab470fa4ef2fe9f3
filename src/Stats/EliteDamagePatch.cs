/*
 * Prefix that replaces Attack.GetLevelDamageFactor for eligible attackers with a config-driven
 * factor from star count, plus an extra bonus for Berserk mutants at low health. Ineligible
 * attackers and any exception fall through to the original method.
 */
using HarmonyLib;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Shared;

namespace EliteLevels.Stats
{
    [HarmonyPatch(typeof(Attack), "GetLevelDamageFactor")]
    internal static class EliteDamagePatch
    {
        private static readonly System.Reflection.FieldInfo s_characterField =
            AccessTools.Field(typeof(Attack), "m_character");

        [HarmonyPrefix]
        public static bool Prefix(Attack __instance, ref float __result)
        {
            try
            {
                // m_character is private and is read by reflection; a missing field gives null.
                Character c = s_characterField?.GetValue(__instance) as Character;

                if (!EliteEligibility.IsEligible(c))
                {
                    return true;
                }

                // Level 1 counts as zero stars.
                int stars = c.GetLevel() - 1;
                float factor = EliteLevelsConfig.BaseDamagePercent.Value / 100f;
                // Example: a base of 100% and 50% per star with 2 stars give 1 × (1 + 2 × 0.5) =
                // 2.0.
                factor *= (1f + stars * (EliteLevelsConfig.DamagePerStarPercent.Value / 100f));

                if (MutationHelper.GetMutation(c) == MutationType.Berserk &&
                    c.GetHealthPercentage() <= EliteLevelsConfig.BerserkHpThresholdPercent.Value / 100f)
                {
                    factor *= (1f + EliteLevelsConfig.BerserkDamageBonusPercent.Value / 100f);
                }

                __result = factor;
                return false;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:데미지배율 실패] {e}");
                return true;
            }
        }
    }
}
