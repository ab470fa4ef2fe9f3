/*
 * Hooks Character.SetLevel to choose and store an elite's star count, then applies the matching
 * size, speed, attack interval and golden-mutation effects. The prefix first reuses stars already
 * stored on the ZDO, so clients and reloads agree on one value. Only the owner decides new stars,
 * either from a console spawn's typed level or from the random roll in EliteLevelDecider. It
 * writes them to the ZDO before overwriting the level argument. The postfix then reads the stored
 * stars back, so characters whose stars were never stored get no effects.
 */
using System;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using EliteLevels.Stats;
using HarmonyLib;

namespace EliteLevels.Leveling
{
    [HarmonyPatch(typeof(Character), nameof(Character.SetLevel))]
    internal static class EliteLevelAssignPatch
    {
        [HarmonyPrefix]
        public static void Prefix(Character __instance, ref int level)
        {
            try
            {
                // Ineligible characters keep the level they were given and get no stars or
                // mutation.
                EliteTargetVerdict verdict = EliteEligibility.Classify(__instance);
                if (verdict != EliteTargetVerdict.Eligible)
                {
                    EliteTargetLog.LogOnce(__instance, verdict);
                    return;
                }

                ZDO zdo = __instance.GetComponent<ZNetView>().GetZDO();

                int stars;
                // Stored stars override the passed level. For example, stored 3 forces level 4.
                if (EliteZdo.TryGetStars(zdo, out int remembered))
                {
                    stars = remembered;
                    // level 프로퍼티는 성 수 + 1, stars는 성 수.
                    level = stars + 1;
                }
                else
                {
                    // A non-owner with nothing stored never rolls or writes stars and keeps the
                    // passed level.
                    if (!__instance.IsOwner()) return;

                    // 콘솔 소환: 설정 상한 대신 입력한 레벨로 별을 확정한다(최대 10).
                    if (EliteConsoleSpawnDetectPatch.IsActive)
                    {
                        // 콘솔 소환 입력은 바닐라 레벨이며 별 = 레벨 - 1.
                        int inputLevel = level;
                        // Example: spawn at level 5 gives seedLevel 4 and stars 4. Level 20 is
                        // capped to stars 10, and level 0 or below gives stars 0.
                        int seedLevel = Math.Max(0, level - 1);
                        stars = Math.Min(seedLevel, 10);
                        EliteZdo.SetStars(zdo, stars);
                        level = stars + 1;
                        if (EliteLevelsConfig.DebugLogging.Value)
                        {
                            Plugin.Log.LogInfo($"[EliteLevels:콘솔소환] prefab={Utils.GetPrefabName(__instance.gameObject)} "
                                + $"입력레벨={inputLevel} 적용별={stars}");
                        }
                    }
                    else
                    {
                        // A fresh roll is refused for characters that fail this check. That case
                        // is logged as tamed-excluded, and the level is left as passed.
                        if (!EliteEligibility.IsEligibleForFreshRoll(__instance))
                        {
                            EliteTargetLog.LogOnce(__instance, EliteTargetVerdict.TamedExcluded);
                            return;
                        }

                        stars = EliteLevelDecider.ComputeStars(__instance);
                        // The stars are stored before the level is rewritten, so the postfix and
                        // later reloads read the same value.
                        EliteZdo.SetStars(zdo, stars);
                        level = stars + 1;
                    }
                }
                EliteTargetLog.LogOnce(__instance, EliteTargetVerdict.Eligible, stars);
                // Runs for both reused and newly decided stars and passes the star count to the
                // mutation assigner.
                MutationAssigner.EnsureAssigned(zdo, __instance, stars);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:레벨할당 실패] '{__instance?.name}' — {ex}");
            }
        }

        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            try
            {
                if (!EliteEligibility.IsEligible(__instance)) return;

                ZDO zdo = __instance.GetComponent<ZNetView>().GetZDO();
                // Effects follow the stored stars rather than the level argument, so a character
                // without stored stars is left unscaled.
                if (!EliteZdo.TryGetStars(zdo, out int stars)) return;

                EliteScaleApplier.Apply(__instance, stars);
                EliteSpeedApplier.Apply(__instance, stars);
                EliteAttackFrequencyApplier.ApplyMinAttackInterval(__instance, stars);

                MutationType mut = MutationHelper.GetMutation(__instance);
                // Golden characters get the gold tint regardless of tamed state.
                if (mut == MutationType.Golden)
                {
                    Mutations.Effects.MutationGoldenVisual.ApplyGoldTint(__instance);
                    // 도망 설정은 길들이지 않은 개체에만 건다.
                    if (!__instance.IsTamed())
                        Mutations.Effects.MutationGoldenFleeSetup.Apply(__instance);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:스케일적용 실패] '{__instance?.name}' — {ex}");
            }
        }
    }
}
