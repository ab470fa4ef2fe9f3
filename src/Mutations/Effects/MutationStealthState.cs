/*
 * Runs the Stealth mutation as a two-phase cycle per character. After a quiet delay the character
 * hides, and it reappears when its hidden time runs out, a player comes within a set distance, or
 * it is hit or acts. Tick runs only on the owner and writes the hidden flag into the character's
 * ZDO. ApplyVisual reads that flag from the ZDO and toggles renderers through EliteStealthVisual.
 * Clear forgets the phase, so the next Tick starts again from waiting.
 */
using System.Collections.Generic;
using UnityEngine;
using EliteLevels.Shared;

namespace EliteLevels.Mutations.Effects
{
    internal static class MutationStealthState
    {
        /// <summary>
        /// WaitingToHide counts the delay from the later of entering the phase and the last hit,
        /// while Hidden counts its duration from the moment hiding began.
        /// </summary>
        private enum Phase { WaitingToHide, Hidden }
        private class State
        {
            internal Phase Phase;
            internal float PhaseStartTime;
        }

        private static readonly Dictionary<Character, State> s_states = new Dictionary<Character, State>();

        internal static void Tick(Character c)
        {
            // Only the owner advances the state, and a dead character keeps whatever flag was last
            // written.
            if (!c.IsOwner() || c.IsDead()) return;

            var nview = c.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            var zdo = nview.GetZDO();

            if (!s_states.TryGetValue(c, out var state))
            {
                state = new State { Phase = Phase.WaitingToHide, PhaseStartTime = Time.time };
                s_states[c] = state;
                // A new entry starts visible and writes false, so a hidden flag left in the ZDO
                // from earlier is cleared.
                EliteZdo.SetStealthHidden(zdo, false);
            }

            if (state.Phase == Phase.WaitingToHide)
            {
                float lastHit = MutationTimers.GetLastHitTime(c);
                // A hit while waiting moves the start forward and restarts the delay. Example:
                // with a delay of 10, a phase entered at 100 and a hit at 106, hiding starts at
                // 116, not 110.
                if (lastHit > state.PhaseStartTime) state.PhaseStartTime = lastHit;

                if (Time.time - state.PhaseStartTime >= EliteLevels.Config.EliteLevelsConfig.StealthDelaySeconds.Value)
                {
                    state.Phase = Phase.Hidden;
                    state.PhaseStartTime = Time.time;
                    EliteZdo.SetStealthHidden(zdo, true);
                    if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value)
                        Plugin.Log.LogInfo($"[EliteLevels:은신] {MutationActionLog.Label(c)} 은신 시작");
                }
            }
            else
            {
                string reason = null;

                // The checks run in order, and the first reason found is the one logged, because
                // each later check is skipped once a reason is set.
                if (Time.time - state.PhaseStartTime >= EliteLevels.Config.EliteLevelsConfig.StealthDurationSeconds.Value)
                    reason = "시간 종료";

                if (reason == null)
                {
                    // 9999 is only the search range given to GetClosestPlayer, and the configured
                    // break distance is the real threshold.
                    var closest = Player.GetClosestPlayer(c.transform.position, 9999f);
                    if (closest != null && Vector3.Distance(closest.transform.position, c.transform.position) < EliteLevels.Config.EliteLevelsConfig.StealthBreakDistance.Value)
                        reason = $"{EliteLevels.Config.EliteLevelsConfig.StealthBreakDistance.Value:0}m 접근";
                }

                // MarkHit also updates the activity time, so a hit would pass the next check as
                // well. Testing hits first gives a hit its own reason.
                if (reason == null && MutationTimers.GetLastHitTime(c) > state.PhaseStartTime)
                    reason = "피격";

                if (reason == null && MutationTimers.GetLastActiveTime(c) > state.PhaseStartTime)
                    reason = "공격";

                if (reason != null)
                {
                    // Going back to waiting with a fresh start time means the full delay must pass
                    // again before the character hides again.
                    state.Phase = Phase.WaitingToHide;
                    state.PhaseStartTime = Time.time;
                    EliteZdo.SetStealthHidden(zdo, false);
                    if (EliteLevels.Config.EliteLevelsConfig.DebugLogging.Value)
                        Plugin.Log.LogInfo($"[EliteLevels:은신] {MutationActionLog.Label(c)} 해제 — {reason}");
                }
            }
        }

        internal static void ApplyVisual(Character c)
        {
            var nview = c.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            // Reads the ZDO rather than s_states, so this works on instances that never run Tick.
            bool hidden = Shared.EliteZdo.IsStealthHidden(nview.GetZDO());
            EliteStealthVisual.SetVisible(c, !hidden);
        }

        internal static void Clear(Character c)
        {
            s_states.Remove(c);
        }
    }
}
