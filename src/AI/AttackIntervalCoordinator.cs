using UnityEngine;

namespace EliteLevels.AI
{
    /// <summary>
    /// 이번 공격의 대기시간을 이미 다른 패턴 조정이 정했으면 그 몬스터와 시점(Time.time)을 표시해두고,
    /// 같은 프레임에 같은 몬스터에 대해 다른 곳이 나중에 덮어쓰지 않도록 확인하는 신호만 제공한다.
    /// </summary>
    internal static class AttackIntervalCoordinator
    {
        private static Character s_lastHandledChar;
        private static float s_lastHandledTime = -1f;

        internal static void MarkHandled(Character c)
        {
            s_lastHandledChar = c;
            s_lastHandledTime = Time.time;
        }

        internal static bool WasJustHandled(Character c)
        {
            // Time.time is fixed within a frame, so this is true only in the same frame as
            // MarkHandled. Only the last marked character is kept, and marking another one clears
            // the earlier mark.
            return c != null && c == s_lastHandledChar && Time.time == s_lastHandledTime;
        }
    }
}
