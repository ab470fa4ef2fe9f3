/*
 * Two Harmony prefixes, one on Character.StartAttack and one on Humanoid.StartAttack, stop an
 * untamed Golden-mutation character from starting an attack by returning false, which makes
 * Harmony skip the original method. On any exception a prefix logs and returns true, so the attack
 * goes ahead rather than being blocked.
 */
using System;
using HarmonyLib;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    [HarmonyPatch(typeof(Character), nameof(Character.StartAttack))]
    internal static class MutationGoldenNoAttackPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Character __instance)
        {
            try
            {
                // Taming is checked live on every call, so a Golden character can attack again as
                // soon as IsTamed turns true, with no stored state to reset.
                bool blocked = !__instance.IsTamed()
                    && MutationHelper.GetMutation(__instance) == MutationType.Golden;
                // Only blocked calls are logged, and only when TryMarkOnce accepts this character
                // and key.
                if (blocked && EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value
                    && MutationActionLog.TryMarkOnce(__instance, "GoldenAttackBlocked"))
                    Plugin.Log.LogInfo($"[EliteLevels:황금] {MutationActionLog.Label(__instance)} 공격 차단 작동");
                return !blocked;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:황금공격차단 실패] {ex}");
                return true;
            }
        }
    }

    // Humanoid overrides StartAttack, so it is patched separately.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    internal static class MutationGoldenNoAttackHumanoidPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Character __instance)
        {
            try
            {
                // Same rule as the Character patch, and it uses the same GoldenAttackBlocked log
                // key.
                bool blocked = !__instance.IsTamed()
                    && MutationHelper.GetMutation(__instance) == MutationType.Golden;
                if (blocked && EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value
                    && MutationActionLog.TryMarkOnce(__instance, "GoldenAttackBlocked"))
                    Plugin.Log.LogInfo($"[EliteLevels:황금] {MutationActionLog.Label(__instance)} 공격 차단 작동");
                return !blocked;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:황금공격차단(Humanoid) 실패] {ex}");
                return true;
            }
        }
    }
}
