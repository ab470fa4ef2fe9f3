/*
 * Tests whether a character's prefab name appears in a comma-separated list, taken either from a
 * config entry or from a raw string. Entries are trimmed and compared ignoring case, and a null
 * entry, a blank list or a null character never matches.
 */
using Config = EliteLevels.Config.EliteLevelsConfig;
using System;
using BepInEx.Configuration;

namespace EliteLevels.Shared
{
    internal static class PrefabGroupMatcher
    {
        // Nullable ConfigEntry path
        internal static bool Matches(Character c, ConfigEntry<string> prefabsConfig)
        {
            return prefabsConfig != null && Matches(c, prefabsConfig.Value);
        }

        // Raw string path
        internal static bool Matches(Character c, string commaSeparatedPrefabs)
        {
            if (c == null || string.IsNullOrWhiteSpace(commaSeparatedPrefabs))
                return false;

            string name = Utils.GetPrefabName(c.gameObject);

            // Example: "Troll, GREYDWARF" matches a prefab named Greydwarf.
            foreach (var entry in commaSeparatedPrefabs.Split(','))
            {
                if (string.Equals(entry.Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
