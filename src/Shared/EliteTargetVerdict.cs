/*
 * Enumerates ten target verdicts, with Eligible as value zero and the default.
 */
namespace EliteLevels.Shared
{
    internal enum EliteTargetVerdict
    {
        Eligible,
        Disabled,
        Player,
        NotWildCreature,
        BossExcluded,
        NpcExcluded,
        ExcludedPrefabList,
        InvalidZdo,
        TamedExcluded,
        SummonExcluded
    }
}
