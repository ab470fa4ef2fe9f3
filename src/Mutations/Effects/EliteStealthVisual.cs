/*
 * Shows or hides a character by switching every renderer under it on or off, inactive children
 * included, and remembers the last state per character so a repeated call with the same value
 * skips the renderer loop. IsHidden reads that remembered state and Clear forgets it.
 */
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Mutations.Effects
{
    internal static class EliteStealthVisual
    {
        /// <summary>
        /// A character with no entry has never been set, and IsHidden treats it as visible.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Character, bool> s_visibleState =
            new System.Collections.Generic.Dictionary<Character, bool>();

        internal static void SetVisible(Character c, bool visible)
        {
            // Skip the per-renderer loop when the state is unchanged
            if (s_visibleState.TryGetValue(c, out bool current) && current == visible) return;
            s_visibleState[c] = visible;

            var renderers = c.GetComponentsInChildren<UnityEngine.Renderer>(true);
            foreach (var r in renderers) r.enabled = visible;
        }

        internal static bool IsHidden(Character c)
        {
            return s_visibleState.TryGetValue(c, out bool visible) && !visible;
        }

        internal static void Clear(Character c)
        {
            s_visibleState.Remove(c);
        }
    }
}
