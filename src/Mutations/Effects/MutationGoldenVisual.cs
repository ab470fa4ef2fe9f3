/*
 * Tints a character toward gold by blending one colour property of each renderer material 55
 * percent toward a fixed gold colour. A per-character set makes the tint run only once until Clear
 * removes the character, so repeated calls do not push the colour further toward gold. The return
 * value reports whether any material was changed.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Config = EliteLevels.Config.EliteLevelsConfig;

namespace EliteLevels.Mutations.Effects
{
    internal static class MutationGoldenVisual
    {
        /// <summary>
        /// Tried in this order, and the first property a material has is the only one tinted.
        /// </summary>
        private static readonly string[] ColorPropertyNames = new[] { "_Color", "_BaseColor", "_TintColor" };
        private static readonly Color GoldTint = new Color(1f, 0.85f, 0.25f, 1f);
        private static readonly System.Collections.Generic.HashSet<Character> s_tinted = new System.Collections.Generic.HashSet<Character>();

        // Runtime material tint
        internal static bool ApplyGoldTint(Character c)
        {
            // A repeat call returns true without looking at materials. The character is added
            // before the try, so it stays in the set even if the first attempt tinted nothing or
            // threw, and it is not tried again until Clear.
            if (!s_tinted.Add(c)) return true;

            try
            {
                var renderers = c.GetComponentsInChildren<UnityEngine.Renderer>(true);
                bool tinted = false;

                foreach (var r in renderers)
                {
                    foreach (var mat in r.materials) // instance — not .sharedMaterials, to avoid tinting everything sharing that material globally
                    {
                        foreach (var propName in ColorPropertyNames)
                        {
                            if (!mat.HasProperty(propName)) continue;
                            var original = mat.GetColor(propName);
                            // Example: a white colour (1, 1, 1, 1) blended 0.55 toward (1, 0.85,
                            // 0.25, 1) becomes (1, 0.9175, 0.5875, 1).
                            mat.SetColor(propName, Color.Lerp(original, GoldTint, 0.55f));
                            tinted = true;
                            break; // one property per material is enough
                        }
                    }
                }

                return tinted;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:황금톤 실패] {ex}");
                return false;
            }
        }

        internal static void Clear(Character c) => s_tinted.Remove(c);
    }
}
