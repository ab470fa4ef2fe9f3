/*
 * Settles a character's mutation once and shares it through the character's ZDO. A stored value is
 * reused; otherwise the owner rolls a mutation if the character is eligible, or records None, then
 * writes it to the ZDO and caches it in MutationHelper.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using EliteLevels.Shared;

namespace EliteLevels.Mutations
{
    using Config = EliteLevels.Config.EliteLevelsConfig;

    internal static class MutationAssigner
    {
        internal static void EnsureAssigned(ZDO zdo, Character c, int stars)
        {
            if (EliteZdo.TryGetMutation(zdo, out int stored))
            {
                MutationHelper.SetCached(c, (MutationType)stored);
                return;
            }
            // Non-owners with nothing stored neither roll nor cache, so only the owner decides.
            if (!c.IsOwner()) return;

            var m = MutationEligibility.IsEligible(c, stars)
                ? MutationDecider.Roll(stars)
                : MutationType.None;

            // None is stored too, so later calls find a value and never roll again.
            EliteZdo.SetMutation(zdo, (int)m);
            MutationHelper.SetCached(c, m);

            if (Config.DebugLogging.Value)
            {
                var prefab = Utils.GetPrefabName(c.gameObject);
                Plugin.Log.LogInfo($"[EliteLevels:변이결정] prefab={prefab} 별={stars} " +
                    $"변이={m}");
            }
        }
    }
}
