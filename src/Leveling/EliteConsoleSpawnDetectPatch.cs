/*
 * Marks whether the console command being run starts with the word spawn, in any letter case. The
 * prefix sets the flag and the postfix resets it, so IsActive is true only while that command
 * runs.
 */
using System;
using HarmonyLib;

namespace EliteLevels.Leveling
{
    // 콘솔 명령 실행 중 spawn 명령인지 표시한다.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
    internal static class EliteConsoleSpawnDetectPatch
    {
        private static bool s_isSpawnCommand;

        internal static bool IsActive => s_isSpawnCommand;

        [HarmonyPrefix]
        public static void Prefix(string text)
        {
            try
            {
                // A null text yields an empty token, so the flag ends up false.
                var firstToken = text?.Split(' ')[0] ?? "";
                s_isSpawnCommand = string.Equals(firstToken, "spawn", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                s_isSpawnCommand = false;
            }
        }

        [HarmonyPostfix]
        public static void Postfix()
        {
            s_isSpawnCommand = false;
        }
    }
}
