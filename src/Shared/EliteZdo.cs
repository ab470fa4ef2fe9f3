namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>Reads/writes the custom ZDO keys this mod uses. Never writes the</b>
/// <b>engine's own ZDO keys.</b>
/// <br/><br/>
/// <b>Key inventory:</b>
/// <br/>
/// <list type="bullet">
/// <item><term><c>EliteLevels_Stars = int</c></term> <description>stored star count; -1 = not rolled.</description></item>
/// <item><term><c>EliteLevels_Mutation = int</c></term> <description><c>MutationType</c> cast to int; -1 = not rolled, 0 = none.</description></item>
/// <item><term><c>EliteLevels_UndyingUsed = bool</c></term> <description>Undying revive already used.</description></item>
/// <item><term><c>EliteLevels_StealthHidden = bool</c></term> <description>stealth audit marker (hidden = transparency on).</description></item>
/// <item><term><c>EliteLevels_IsSummon = bool</c></term> <description>summon-origin marker; such creatures are excluded from elite selection.</description></item>
/// </list>
/// </summary>
internal static class EliteZdo
{
    /// <summary>ZDO key for stored star count.</summary>
    private const string StarsKey = "EliteLevels_Stars";

    /// <summary>ZDO key for stored mutation ordinal.</summary>
    private const string MutationKey = "EliteLevels_Mutation";

    /// <summary>ZDO key for the Undying revive token.</summary>
    private const string UndyingUsedKey = "EliteLevels_UndyingUsed";

    /// <summary>
    /// <b>ZDO key for the stealth-mutation audit marker.</b>
    /// </summary>
    private const string StealthHiddenKey = "EliteLevels_StealthHidden";

    /// <summary>ZDO key for the persistent summon-origin marker.</summary>
    private const string IsSummonKey = "EliteLevels_IsSummon";

    /// <summary>
    /// <b>True when a star count has already been rolled for this creature.</b>
    /// <b>Saved-tier and new-roll paths stay distinguishable.</b>
    /// </summary>
    internal static bool TryGetStars(ZDO zdo, out int stars)
    {
        // A missing key reads as -1, and any negative stored value also counts as not rolled.
        stars = zdo.GetInt(StarsKey, -1);
        return stars >= 0;
    }

    /// <summary>
    /// <b>Stores the star count as the durable record for this creature.</b>
    /// </summary>
    internal static void SetStars(ZDO zdo, int stars) => zdo.Set(StarsKey, stars);

    /// <summary>
    /// <b>Returns the stored star count, or <paramref name="fallback"/> when</b>
    /// <b>absent (-1).</b>
    /// </summary>
    internal static int GetStarsOrFallback(ZDO zdo, int fallback)
    {
        // A stored value of 0 is a real zero-star result and is returned instead of the fallback.
        var stored = zdo.GetInt(StarsKey, -1);
        return stored >= 0 ? stored : fallback;
    }

    /// <summary>
    /// <b>True when a mutation ordinal has already been rolled for this</b>
    /// <b>creature.</b>
    /// </summary>
    internal static bool TryGetMutation(ZDO zdo, out int mutation)
    {
        // 0 (None) counts as rolled here, which separates "rolled, no mutation" from "never
        // rolled" (-1).
        mutation = zdo.GetInt(MutationKey, -1);
        return mutation >= 0;
    }

    /// <summary>
    /// <b>Stores a mutation ordinal for this creature.</b>
    /// </summary>
    internal static void SetMutation(ZDO zdo, int mutation) => zdo.Set(MutationKey, mutation);

    /// <summary>
    /// <b>Returns the stored mutation ordinal, or 0 (<c>MutationType.None</c>)</b>
    /// <b>when absent (-1).</b>
    /// </summary>
    internal static int GetMutationOrNone(ZDO zdo)
    {
        // Callers that only need the effect treat "not rolled" as None.
        var stored = zdo.GetInt(MutationKey, -1);
        return stored >= 0 ? stored : 0;
    }

    /// <summary>
    /// <b>True when this creature's Undying revive has already been used.</b>
    /// </summary>
    internal static bool IsUndyingUsed(ZDO zdo) => zdo.GetBool(UndyingUsedKey, false);

    /// <summary>
    /// <b>Marks Undying as spent for this creature.</b>
    /// </summary>
    internal static void SetUndyingUsed(ZDO zdo) => zdo.Set(UndyingUsedKey, true);

    /// <summary>
    /// <b>True when the most recent stealth audit marker for this creature</b>
    /// <b>was a <i>hidden</i> marker (transparency on).</b>
    /// </summary>
    internal static bool IsStealthHidden(ZDO zdo) => zdo.GetBool(StealthHiddenKey, false);

    /// <summary>
    /// <b>Writes the stealth audit marker (hidden = transparency on).</b>
    /// </summary>
    internal static void SetStealthHidden(ZDO zdo, bool hidden) => zdo.Set(StealthHiddenKey, hidden);

    /// <summary>
    /// <b>True when this creature was marked as originating from a summon.</b>
    /// <b>Persistent, synced and saved with the ZDO.</b>
    /// </summary>
    internal static bool IsMarkedSummon(ZDO zdo) => zdo.GetBool(IsSummonKey, false);

    /// <summary>
    /// <b>Writes the persistent summon-origin marker onto this creature's</b>
    /// <b>ZDO. Idempotent — safe to call on every classification of the</b>
    /// <b>same creature.</b>
    /// </summary>
    internal static void SetSummonMarker(ZDO zdo) => zdo.Set(IsSummonKey, true);

    /// <summary>
    /// <b>Resets the stored star count and mutation ordinal to "not rolled" (-1).</b>
    /// </summary>
    internal static void ClearStarsAndMutation(ZDO zdo)
    {
        // Both keys are written back to -1 rather than removed. TryGetStars and TryGetMutation
        // then report "not rolled", so a fresh roll can happen.
        zdo.Set(StarsKey, -1);
        zdo.Set(MutationKey, -1);
    }
}
