/*
 * Two Character patches change stagger behaviour for characters that belong to a big group. The
 * Awake postfix replaces the character's stagger damage factor with the group's configured value.
 * The UpdateStagger prefix replaces the original method with a drain scaled by the group
 * multiplier, and it skips the original whenever it handles the tick. If the group is missing or
 * its entry is null, the original code runs.
 */
using System;
using System.Collections.Generic;
using EliteLevels.Config;
using EliteLevels.Shared;
using HarmonyLib;

namespace EliteLevels.AI
{
    /// <summary>
    /// 대형 그룹별 경직 피해 계수/경직 드레인 배율. Awake에서 경직 피해 계수를 그룹 값으로 바꾸고,
    /// UpdateStagger에서 매 틱 경직 누적값을 그룹 배율로 줄인다. 그룹 설정이 없으면 바닐라를 그대로 유지한다.
    /// </summary>
    internal static class BigMonsterStagger
    {
        /// <summary>
        /// A by-reference accessor for the private stagger damage field, used both to read and to
        /// write the accumulated value.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, float> s_staggerDamageRef =
            AccessTools.FieldRefAccess<Character, float>("m_staggerDamage");

        /// <summary>
        /// Makes sure the factor change is logged only once per group.
        /// </summary>
        private static readonly HashSet<BigMonsterGroup> s_factorLogged = new HashSet<BigMonsterGroup>();

        [HarmonyPatch(typeof(Character), "Awake")]
        private static class AwakePatch
        {
            [HarmonyPostfix]
            public static void Postfix(Character __instance)
            {
                try
                {
                    BigGroupRuntime group = BigMonsterGroups.FindGroupFor(__instance);
                    if (group?.StaggerDamageFactor == null) return;
                    float original = __instance.m_staggerDamageFactor;
                    __instance.m_staggerDamageFactor = group.StaggerDamageFactor.Value;
                    // 그룹 기준 1회만, Debug 전용.
                    if (EliteLevelsConfig.DebugLogging.Value && s_factorLogged.Add(group.Group))
                        Plugin.Log.LogInfo($"[EliteLevels:경직] {group.Group} 그룹 Stagger Damage Factor 적용 {original:0.###} → {__instance.m_staggerDamageFactor:0.###}");
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[EliteLevels:경직 실패] {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateStagger")]
        private static class UpdateStaggerPatch
        {
            [HarmonyPrefix]
            public static bool Prefix(Character __instance, float dt)
            {
                try
                {
                    BigGroupRuntime group = BigMonsterGroups.FindGroupFor(__instance);
                    if (group?.StaggerDrainMultiplier == null) return true; // 바닐라 1배
                    // A non-player with a factor of 0 or less gets no drain, and the original
                    // method is skipped too.
                    if (__instance.m_staggerDamageFactor <= 0f && !__instance.IsPlayer()) return false;

                    float maxHealth = __instance.GetMaxHealth();
                    float maxStagger = maxHealth * __instance.m_staggerDamageFactor;
                    float sd = s_staggerDamageRef.Invoke(__instance);
                    // Drain per second is max stagger / 5 × multiplier. For example, health 1000
                    // and factor 0.15 give 150, so at multiplier 0.5 the drain is 15 per second,
                    // or 0.3 in a 0.02 s tick. The result is clamped at 0.
                    sd -= maxStagger / 5f * group.StaggerDrainMultiplier.Value * dt;
                    if (sd < 0f) sd = 0f;
                    s_staggerDamageRef.Invoke(__instance) = sd;
                    return false;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"[EliteLevels:경직드레인 실패] {e}");
                    // On an exception the original method runs, so stagger still drains.
                    return true;
                }
            }
        }
    }
}
