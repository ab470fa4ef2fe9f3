/*
 * Sets a character's uniform size from its stars, replacing localScale outright; for example, 5%
 * per star and 2 stars give 1.1. At zero stars the scale is left unchanged.
 */
using UnityEngine;
using EliteLevels.Config;

namespace EliteLevels.Stats
{
    internal static class EliteScaleApplier
    {
        internal static void Apply(Character c, int stars)
        {
            float perStar = EliteLevelsConfig.ScalePerStarPercent.Value / 100f;
            if (perStar <= 0f || stars <= 0)
            {
                return;
            }

            float scaleFactor = 1f + perStar * stars;
            c.transform.localScale = Vector3.one * scaleFactor;
        }
    }
}
