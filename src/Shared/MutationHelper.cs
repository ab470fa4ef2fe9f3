/*
 * Central lookup for a character's mutation and how it is shown. GetMutation answers from a
 * per-character cache, falling back to the ZDO value and caching that. SetCached lets the assigner
 * store a freshly decided value, and ClearCached drops it. The remaining methods map a mutation to
 * its category, icon key and localized display name, and parse a typed name back into a mutation.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Shared
{
    internal static class MutationHelper
    {
        /// <summary>
        /// Keyed by Character reference. Entries stay until they are replaced or removed, so a
        /// value read once is reused even if the ZDO later changes.
        /// </summary>
        private static readonly Dictionary<Character,
           EliteLevels.Mutations.MutationType> s_cache = new Dictionary<Character, EliteLevels.Mutations.MutationType>();

        internal static EliteLevels.Mutations.MutationType GetMutation(Character c)
        {
            // Null counts as None and is not cached.
            if (c == null) return EliteLevels.Mutations.MutationType.None;

            if (s_cache.TryGetValue(c, out var cached))
                return cached;

            var view = c.GetComponent<ZNetView>();

            // A missing or invalid ZNetView gives None, and that None is cached too, so it holds
            // until SetCached replaces it or ClearCached removes it.
            var result =
                view != null && view.IsValid()
                    ? (EliteLevels.Mutations.MutationType)EliteZdo.GetMutationOrNone(view.GetZDO())
                    : EliteLevels.Mutations.MutationType.None;

            s_cache[c] = result;

            return result;
        }

        internal static void SetCached(Character c,
            EliteLevels.Mutations.MutationType m)
        {
            // Null is ignored because a Dictionary key cannot be null.
            if (c != null)
                s_cache[c] = m;
        }

        internal static void ClearCached(Character c)
        {
            if (c != null)
                s_cache.Remove(c);
        }
        // MutationCategory lookup table
        internal static EliteLevels.Mutations.MutationCategory GetCategory(
            EliteLevels.Mutations.MutationType m)
        {
            switch (m)
            {
                case EliteLevels.Mutations.MutationType.Berserk:
                case EliteLevels.Mutations.MutationType.Piercing:
                case EliteLevels.Mutations.MutationType.Smash:
                    return EliteLevels.Mutations.MutationCategory.Offensive;

                case EliteLevels.Mutations.MutationType.Armored:
                case EliteLevels.Mutations.MutationType.Undying:
                case EliteLevels.Mutations.MutationType.Regeneration:
                    return EliteLevels.Mutations.MutationCategory.Defensive;

                case EliteLevels.Mutations.MutationType.Stealth:
                case EliteLevels.Mutations.MutationType.Swift:
                    return EliteLevels.Mutations.MutationCategory.Movement;

                // Golden, None and any other value land here and count as Special.
                default:
                    return EliteLevels.Mutations.MutationCategory.Special;
            }
        }

        // Icon key per mutation
        internal static string GetIconKey(EliteLevels.Mutations.MutationType m)
        {
            // Keys are the lowercase English names.
            switch (m)
            {
                case EliteLevels.Mutations.MutationType.Berserk: return "berserk";
                case EliteLevels.Mutations.MutationType.Piercing: return "piercing";
                case EliteLevels.Mutations.MutationType.Smash: return "smash";
                case EliteLevels.Mutations.MutationType.Armored: return "armored";
                case EliteLevels.Mutations.MutationType.Undying: return "undying";
                case EliteLevels.Mutations.MutationType.Regeneration: return "regeneration";
                case EliteLevels.Mutations.MutationType.Stealth: return "stealth";
                case EliteLevels.Mutations.MutationType.Swift: return "swift";
                case EliteLevels.Mutations.MutationType.Golden: return "golden";
                // None and unlisted values have no icon key, so callers get null.
                default: return null;
            }
        }
        // Display name (Korean/English via Lang)
        internal static string GetDisplayName(EliteLevels.Mutations.MutationType m)
        {
            switch (m)
            {
                case EliteLevels.Mutations.MutationType.Berserk: return Lang.T("광폭", "Berserk");
                case EliteLevels.Mutations.MutationType.Piercing: return Lang.T("관통", "Piercing");
                case EliteLevels.Mutations.MutationType.Smash: return Lang.T("강타", "Smash");
                case EliteLevels.Mutations.MutationType.Armored: return Lang.T("장갑", "Armored");
                case EliteLevels.Mutations.MutationType.Undying: return Lang.T("불굴", "Undying");
                case EliteLevels.Mutations.MutationType.Regeneration: return Lang.T("재생", "Regeneration");
                case EliteLevels.Mutations.MutationType.Stealth: return Lang.T("은신", "Stealth");
                case EliteLevels.Mutations.MutationType.Swift: return Lang.T("신속", "Swift");
                case EliteLevels.Mutations.MutationType.Golden: return Lang.T("황금", "Golden");
                // None and any unlisted value show the None text.
                default: return Lang.T("없음", "None");
            }
        }

        // Reverse lookup by name (accepts both Korean and English)
        internal static bool TryParseName(string input,
            out EliteLevels.Mutations.MutationType result)
        {
            // result is set to None up front, so every false return leaves it defined.
            result = EliteLevels.Mutations.MutationType.None;
            if (string.IsNullOrEmpty(input)) return false;
            // Input is trimmed and lowercased with the invariant culture, so " Golden " and
            // "GOLDEN" both match, while the Korean cases are unaffected by lowercasing.
            switch (input.Trim().ToLowerInvariant())
            {
                case "광폭":
                case "berserk": result = EliteLevels.Mutations.MutationType.Berserk; return true;
                case "관통":
                case "piercing": result = EliteLevels.Mutations.MutationType.Piercing; return true;
                case "강타":
                case "smash": result = EliteLevels.Mutations.MutationType.Smash; return true;
                case "장갑":
                case "armored": result = EliteLevels.Mutations.MutationType.Armored; return true;
                case "불굴":
                case "undying": result = EliteLevels.Mutations.MutationType.Undying; return true;
                case "재생":
                case "regeneration":
                // regen is an accepted short form.
                case "regen": result = EliteLevels.Mutations.MutationType.Regeneration; return true;
                case "은신":
                case "stealth": result = EliteLevels.Mutations.MutationType.Stealth; return true;
                case "신속":
                case "swift": result = EliteLevels.Mutations.MutationType.Swift; return true;
                case "황금":
                case "golden": result = EliteLevels.Mutations.MutationType.Golden; return true;
                // None parses successfully and returns true, unlike unknown text, which returns
                // false with result also None.
                case "없음":
                case "none": result = EliteLevels.Mutations.MutationType.None; return true;
                default: return false;
            }
        }
    }
}
