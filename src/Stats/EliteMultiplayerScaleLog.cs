/*
 * Writes one debug line the first time either multiplayer scale patch runs with debug logging on,
 * and stays silent after that.
 */
using UnityEngine;
using EliteLevels.Config;
using System.Threading;

namespace EliteLevels.Stats
{
    internal static class EliteMultiplayerScaleLog
    {
        private static int s_logged;

        internal static void LogOnce(int playerCount, float scale, bool isHealthScale)
        {
            if (!EliteLevelsConfig.DebugLogging.Value)
            {
                return;
            }

            // Exchange sets the flag and returns its old value in one atomic step, so only one
            // caller ever sees 0, even across threads.
            if (Interlocked.Exchange(ref s_logged, 1) != 0)
            {
                return;
            }

            string kind = isHealthScale ? "체력(받는 피해 감소)" : "데미지";
            Plugin.Log.LogInfo($"[EliteLevels:멀티보정] 바닐라 플레이어수 보정 비활성화, 이 모드 계산으로 대체 — " +
                $"인원={playerCount} {kind}배율={scale:F3}");
        }
    }
}
