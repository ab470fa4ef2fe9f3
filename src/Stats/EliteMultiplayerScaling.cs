/*
 * Counts players for the multiplayer scale patches. A positive forced count from the game's
 * private m_forcePlayers wins. Otherwise players are counted globally or within range, adjusted by
 * config, then bounded.
 */
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;
using System.Reflection;

namespace EliteLevels.Stats
{
    internal static class EliteMultiplayerScaling
    {
        private static readonly FieldInfo s_forcePlayersField =
            AccessTools.Field(typeof(Game), "m_forcePlayers");

        internal static int ComputePlayerCount(Vector3 pos)
        {
            int forced = GetForcedPlayerCount();
            if (forced > 0)
            {
                return forced;
            }

            float range = EliteLevelsConfig.PlayerCountRange.Value;
            // A range of 0 or less counts all players rather than only those near pos.
            int playerCount = range <= 0f
                ? Player.GetAllPlayers().Count
                : Player.GetPlayersInRangeXZ(pos, range);

            playerCount += EliteLevelsConfig.ExtraPlayerCount.Value;
            playerCount = Mathf.Max(playerCount, 1);
            // Example: 2 in range plus an extra 1 give 3, then Min/MaxPlayerCount bound it; the
            // floor of 1 runs first, so a MinPlayerCount above 1 still raises the result.
            playerCount = Mathf.Clamp(
                playerCount,
                EliteLevelsConfig.MinPlayerCount.Value,
                EliteLevelsConfig.MaxPlayerCount.Value);

            return playerCount;
        }

        private static int GetForcedPlayerCount()
        {
            if (s_forcePlayersField == null || Game.instance == null)
            {
                // 0 means no forced count, so the normal count is used.
                return 0;
            }

            return (int)s_forcePlayersField.GetValue(Game.instance);
        }
    }
}
