using UnityEngine;
using EliteLevels.Config;

namespace EliteLevels.Leveling
{
    /// <summary>
    /// Declares four world level modes: Fluid, BossesKilled, Distance and Fixed.
    /// </summary>
    internal enum EliteWorldLevelMode
    {
        Fluid,
        BossesKilled,
        Distance,
        Fixed
    }
}
