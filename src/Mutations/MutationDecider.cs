/*
 * Picks a mutation for a starred character in two stages. A separate Golden roll comes first, then
 * a star-scaled chance for a general mutation chosen evenly among the enabled kinds.
 * ComputeGeneralChance repeats the same chance formula without rolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Mutations
{
    using Config = EliteLevels.Config.EliteLevelsConfig;

    internal static class MutationDecider
    {
        internal static MutationType Roll(int stars)
        {
            if (Config.GoldenEnabled.Value)
            {
                // Golden is rolled independently of the general chance, and a Golden result skips
                // everything below.
                if (UnityEngine.Random.Range(0f, 100f) < Config.GoldenChance.Value)
                    return MutationType.Golden;
            }

            // Example, in percent: with base 5, 5 per star and a maximum of 20, two stars give 15,
            // while four stars give 25, which is capped to 20.
            float chance = Mathf.Min(
                Config.MutationBaseChance.Value + stars * Config.MutationChancePerStar.Value,
                Config.MutationChanceMax.Value);

            // A chance of 0 or below always returns None.
            if (UnityEngine.Random.Range(0f, 100f) >= chance)
                return MutationType.None;

            var options = new List<MutationType>();
            if (Config.BerserkEnabled.Value) options.Add(MutationType.Berserk);
            if (Config.PiercingEnabled.Value) options.Add(MutationType.Piercing);
            if (Config.SmashEnabled.Value) options.Add(MutationType.Smash);
            if (Config.ArmoredEnabled.Value) options.Add(MutationType.Armored);
            if (Config.UndyingEnabled.Value) options.Add(MutationType.Undying);
            if (Config.RegenerationEnabled.Value) options.Add(MutationType.Regeneration);
            if (Config.StealthEnabled.Value) options.Add(MutationType.Stealth);
            if (Config.SwiftEnabled.Value) options.Add(MutationType.Swift);

            // If every kind is disabled the result is None, even though the chance roll passed.
            if (options.Count == 0) return MutationType.None;

            // The integer Range excludes its upper bound, so each index from 0 to Count minus 1 is
            // equally likely.
            return options[UnityEngine.Random.Range(0, options.Count)];
        }

        internal static float ComputeGeneralChance(int stars)
        {
            return Mathf.Min(
                Config.MutationBaseChance.Value + stars * Config.MutationChancePerStar.Value,
                Config.MutationChanceMax.Value);
        }
    }
}
