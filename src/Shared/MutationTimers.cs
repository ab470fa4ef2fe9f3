/*
 * Keeps per-character timestamps taken from Time.time: when the character was last hit, when it
 * was last active, and until when it is invincible. The Mark methods record the current time, the
 * getters turn those records into ages or raw times with fixed defaults for characters never
 * recorded, and Clear drops all three.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EliteLevels.Shared
{
    internal static class MutationTimers
    {
        private static readonly Dictionary<Character, float> s_lastHit = new Dictionary<Character, float>();
        private static readonly Dictionary<Character, float> s_lastActive = new Dictionary<Character, float>();
        private static readonly Dictionary<Character, float> s_invincibleUntil = new Dictionary<Character, float>();

        internal static void MarkHit(Character c)
        {
            if (c == null) return;
            s_lastHit[c] = Time.time;
            // A hit also counts as activity, so whenever both are recorded, the last-active time
            // is never earlier than the last-hit time.
            s_lastActive[c] = Time.time;
        }

        internal static void MarkActive(Character c)
        {
            if (c != null) s_lastActive[c] = Time.time;
        }

        internal static float TimeSinceLastHit(Character c)
        {
            // A character never recorded reports float.MaxValue, so any "at least N seconds since"
            // test passes.
            return s_lastHit.TryGetValue(c, out var t) ? Time.time - t : float.MaxValue;
        }

        internal static float TimeSinceLastActive(Character c)
        {
            return s_lastActive.TryGetValue(c, out var t) ? Time.time - t : float.MaxValue;
        }

        internal static float GetLastHitTime(Character c)
        {
            // NegativeInfinity for no record makes every "hit after time T" comparison false,
            // which the stealth Tick's comparisons depend on.
            return s_lastHit.TryGetValue(c, out var t) ? t : float.NegativeInfinity;
        }

        internal static float GetLastActiveTime(Character c)
        {
            return s_lastActive.TryGetValue(c, out var t) ? t : float.NegativeInfinity;
        }

        internal static void SetInvincible(Character c, float seconds)
        {
            // Example: called at time 50 with 3 seconds, IsInvincible is true before 53 and false
            // from 53 on, because the test is strictly less than.
            if (c != null) s_invincibleUntil[c] = Time.time + seconds;
        }

        internal static bool IsInvincible(Character c)
        {
            return c != null && s_invincibleUntil.TryGetValue(c, out var t) && Time.time < t;
        }

        internal static void Clear(Character c)
        {
            if (c == null) return;
            s_lastHit.Remove(c);
            s_lastActive.Remove(c);
            s_invincibleUntil.Remove(c);
        }
    }
}
