/*
 * Replaces CharacterDrop.GenerateDropList for eligible characters with a drop roll that scales by
 * stars. Each star adds DropAmountPerStarPercent to a multiplier, which golden characters multiply
 * further. The multiplier raises drop chance for level-scaled drops and raises amount only for
 * those scaled by amount. Returning false skips the game's own list; ineligible characters or any
 * exception fall through to it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Loot
{
    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
    internal static class EliteLootPatch
    {
        /// <summary>
        /// The owning character is read through reflection. If the field is missing, c is null.
        /// </summary>
        private static readonly FieldInfo s_characterField =
            AccessTools.Field(typeof(CharacterDrop), "m_character");

        [HarmonyPrefix]
        public static bool Prefix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
        {
            try
            {
                var c = s_characterField?.GetValue(__instance) as Character;
                if (!EliteEligibility.IsEligible(c)) return true;

                int stars = c.GetLevel() - 1;
                // Example: level 3 means 2 stars. At 50 percent per star the multiplier is 1 + 2 ×
                // 0.5 = 2.
                var multiplier = 1f + stars * (EliteLevelsConfig.DropAmountPerStarPercent.Value / 100f);
                // 황금 변이는 별도 배율을 추가로 곱한다.
                if (MutationHelper.GetMutation(c) == MutationType.Golden)
                    multiplier *= EliteLevelsConfig.GoldenLootMultiplier.Value;

                var result = new List<KeyValuePair<GameObject, int>>();
                foreach (CharacterDrop.Drop drop in __instance.m_drops)
                {
                    if (drop.m_prefab == null) continue;

                    float chance = drop.m_chance;
                    if (drop.m_levelMultiplier || drop.m_levelMultiplierNotAmount) chance *= multiplier;
                    // A chance raised to 1 or more always passes.
                    if (UnityEngine.Random.value > chance) continue;

                    int amount = drop.m_dontScale
                        ? UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax)
                        : Game.instance.ScaleDrops(drop.m_prefab, drop.m_amountMin, drop.m_amountMax);
                    // The amount is scaled only when the not-amount flag is off. It is at least 1
                    // afterward.
                    if (drop.m_levelMultiplier && !drop.m_levelMultiplierNotAmount)
                        amount = Mathf.Max(1, Mathf.RoundToInt(amount * multiplier));

                    // One-per-player drops replace the amount with the player count, after any
                    // scaling.
                    if (drop.m_onePerPlayer) amount = ZNet.instance.GetNrOfPlayers();
                    // Amounts above 100 are capped, and zero or less are left out of the list.
                    if (amount > 100) amount = 100;
                    if (amount <= 0) continue;

                    result.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
                }

                if (EliteLevelsConfig.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo($"[EliteLevels:드롭] prefab={Utils.GetPrefabName(c.gameObject)} 별={stars} "
                        + $"배율={multiplier:F2} 드롭종류={result.Count}개");
                }

                __result = result;
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:드롭배율 실패] {ex}");
                return true;
            }
        }
    }
}
