/*
 * Runs after Tameable.Tame on eligible characters. For golden characters it undoes the flee and
 * attack-block setup, then logs the kept star count and mutation. Stars themselves are not
 * changed.
 */
using System;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using HarmonyLib;

namespace EliteLevels.Leveling
{
    [HarmonyPatch(typeof(Tameable), nameof(Tameable.Tame))]
    internal static class EliteTamePatch
    {
        [HarmonyPostfix]
        public static void Postfix(Tameable __instance)
        {
            try
            {
                Character c = __instance.GetComponent<Character>();
                // Requires a Character on the same object; tameables without one are ignored.
                if (c == null || !EliteEligibility.IsEligible(c)) return;

                ZNetView netView = c.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid()) return;

                ZDO zdo = netView.GetZDO();
                // Falls back to 0 stars when none can be read; the value is used only for the log.
                int stars = EliteZdo.GetStarsOrFallback(zdo, 0);
                MutationType mut = MutationHelper.GetMutation(c);

                string mutSuffix = "";
                if (mut == MutationType.Golden)
                {
                    // This undoes the flee setup that the SetLevel and Awake patches add only to
                    // untamed golden characters.
                    Mutations.Effects.MutationGoldenFleeSetup.RestoreOnTame(c);
                    mutSuffix = ", 황금 도망/공격차단 해제";
                }

                if (EliteLevelsConfig.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo($"[EliteLevels:길들임] prefab={Utils.GetPrefabName(c.gameObject)} "
                        + $"유지된 별={stars} 변이={mut}{mutSuffix}");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:길들임처리 실패] {ex}");
            }
        }
    }
}
