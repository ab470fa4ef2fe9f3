/*
 * Allows a mutation only when mutations are enabled in config, the character has at least one star
 * and the shared elite eligibility check passes, with the cheap checks run first.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using EliteLevels.Config;
using UnityEngine;
using EliteLevels.Shared;

namespace EliteLevels.Mutations
{
    using Config = EliteLevels.Config.EliteLevelsConfig;

    internal static class MutationEligibility
    {
        internal static bool IsEligible(Character c, int stars)
        {
            if (!Config.MutationsEnabled.Value) return false;
            if (stars < 1) return false;
            return EliteEligibility.IsEligible(c);
        }
    }
}
