/*
 * Keeps two animator speed multipliers per character and writes their product to the character's
 * Animator, so setting one multiplier never overwrites the other. State lives in a static
 * dictionary keyed by Character until Clear removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using HarmonyLib;

namespace EliteLevels.Shared
{
    /// <summary>
    /// 광기/공격빈도 애니메이터 속도 배율을 합쳐 Animator.speed에 적용하는 중앙 처리기.
    /// </summary>
    internal static class EliteAnimatorSpeedCombiner
    {
        private class State
        {
            internal float Berserk = 1f;
            internal float FastAttack = 1f;
        }

        private static readonly FieldInfo s_characterAnimatorField = AccessTools.Field(typeof(Character), "m_animator");
        /// <summary>
        /// Entries leave this table only through Clear, which the OnDestroy cleanup patch calls.
        /// </summary>
        private static readonly Dictionary<Character, State> s_states = new Dictionary<Character, State>();

        internal static void SetBerserk(Character c, float mult) => Set(c, st => st.Berserk = mult);
        internal static void SetFastAttack(Character c, float mult) => Set(c, st => st.FastAttack = mult);

        private static void Set(Character c, System.Action<State> apply)
        {
            // If the private m_animator field was not found, nothing is stored or applied.
            if (c == null || s_characterAnimatorField == null)
            {
                return;
            }

            if (!s_states.TryGetValue(c, out var st))
            {
                st = new State();
                s_states[c] = st;
            }

            apply(st);

            if (s_characterAnimatorField.GetValue(c) is Animator anim)
            {
                // Example: Berserk 1.5 and FastAttack 1.2 give speed 1.8; a multiplier never set
                // stays at 1.
                anim.speed = st.Berserk * st.FastAttack;
            }
        }

        internal static void Clear(Character c)
        {
            if (c != null)
            {
                // Removing the state does not reset Animator.speed.
                s_states.Remove(c);
            }
        }
    }
}
