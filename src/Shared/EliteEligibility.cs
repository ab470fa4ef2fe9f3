using EliteLevels.Config;
using EliteLevels.Stats;

namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>[Target eligibility check]</b>
/// <br/><br/>
/// Decides whether a character is a valid target for elite monsters. Reads the
/// creature's ZNetView on every call; the result is not cached.
/// <br/><br/>
/// <b>Ordered checks:</b>
/// <list type="number">
/// <item>null → invalid ZDO; mod disabled; player; no <c>BaseAI</c>; missing/invalid ZNetView.</item>
/// <item>Summon origin: the <c>EliteLevels_IsSummon</c> ZDO marker, a <c>SpawnAbility</c>
/// frame on the call stack, or a <c>_Summoned</c> prefab-name suffix.</item>
/// <item>Boss (unless <c>IncludeBosses</c>).</item>
/// <item>NPC (when <c>ExcludeNpcs</c>): known NPC component name or configured NPC prefab list.</item>
/// <item>Configured excluded prefab list.</item>
/// </list>
/// </summary>
internal static class EliteEligibility
{
    /// <summary>
    /// <b>Component names of NPC mods whose creatures are treated as NPCs.</b>
    /// </summary>
    private static readonly string[] KnownNpcComponentNames = { "RoleplayNpc" };

    /// <summary>
    /// <br/><br/>
    /// <b>Single boolean vote on whether this character is eligible to roll/apply.</b>
    /// <br/><br/>
    /// <b>Thin wrapper over <see cref="Classify"/>, which gives the detailed reason.</b>
    /// </summary>
    internal static bool IsEligible(Character c) => Classify(c) == EliteTargetVerdict.Eligible;

    /// <summary>
    /// <br/><br/>
    /// <b>Decides, in order, which of 'eligible/disabled/player/not a wild</b>
    /// <b>creature/invalid ZDO/summon/boss/NPC/prefab-list' this target falls into.</b>
    /// <br/><br/>
    /// <b>May write the summon marker onto the ZDO when the summon check matches</b>
    /// <b>and this client owns the creature.</b>
    /// </summary>
    internal static EliteTargetVerdict Classify(Character c)
    {
        // A null character is reported as InvalidZdo.
        if (c == null) return EliteTargetVerdict.InvalidZdo;

        // The checks are ordered. The first match decides the verdict, so a disabled mod reports
        // Disabled even for players.
        if (!Config.EliteLevelsConfig.Enabled.Value) return EliteTargetVerdict.Disabled;
        if (c.IsPlayer()) return EliteTargetVerdict.Player;
        if (c.GetComponent<BaseAI>() == null) return EliteTargetVerdict.NotWildCreature;
        var nview = c.GetComponent<ZNetView>();
        // Every later check needs a valid ZDO, so a missing or invalid ZNetView stops the check
        // here.
        if (nview == null || !nview.IsValid()) return EliteTargetVerdict.InvalidZdo;

        // The summon check runs before the boss, NPC and prefab-list checks. Any creature that
        // reaches it can get the persistent marker written, even if a later check would have
        // excluded it.
        if (IsPlayerSummon(c, nview)) return EliteTargetVerdict.SummonExcluded;

        if (c.m_boss && !Config.EliteLevelsConfig.IncludeBosses.Value) return EliteTargetVerdict.BossExcluded;

        if (IsNpc(c)) return EliteTargetVerdict.NpcExcluded;

        if (IsExcludedPrefab(c)) return EliteTargetVerdict.ExcludedPrefabList;

        return EliteTargetVerdict.Eligible;
    }

    /// <summary>
    /// <br/>
    /// <b>Summon-origin filter. Three checks, OR-combined:</b>
    /// <br/>
    /// <list type="number">
    /// <item><b>ZDO marker</b>: the persistent <c>EliteLevels_IsSummon</c> marker already on the ZDO.</item>
    /// <item><b>SpawnAbility call stack</b>: the creature is being created under a <c>SpawnAbility</c> frame.</item>
    /// <item><b>Name suffix</b>: the prefab name ends with <c>_Summoned</c>.</item>
    /// </list>
    /// When one of the last two matches and this client owns the creature, the marker is written.
    /// </summary>
    private static bool IsPlayerSummon(Character c, ZNetView nview)
    {
        // ZDO-backed source of truth — short-circuits everything first.
        var zdo = nview.GetZDO();
        // Once the marker is set, the stack walk and the name check are skipped for good.
        if (EliteZdo.IsMarkedSummon(zdo)) return true;

        // Stack-walk / name-suffix fallback; the owner persists the result as a marker.
        var excluded = IsInsideSpawnAbilityCallStack() || HasSummonNameSuffix(c);
        // Only the owner writes the marker. A non-owner still gets the exclusion for this call but
        // re-detects it on every later call.
        if (excluded && nview.IsOwner())
        {
            EliteZdo.SetSummonMarker(zdo);
        }
        return excluded;
    }

    /// <summary>
    /// <b>True when any frame on the current call stack belongs to a type whose</b>
    /// <b>full name contains <c>SpawnAbility</c>.</b>
    /// </summary>
    private static bool IsInsideSpawnAbilityCallStack()
    {
        try
        {
            // fNeedFileInfo=false — we need only method name and declaring
            // type, not file/line, so the cheaper stack walk suffices.
            var trace = new System.Diagnostics.StackTrace(false);
            var frames = trace.GetFrames();
            // With no frames there is no SpawnAbility caller to find.
            if (frames == null) return false;
            foreach (var f in frames)
            {
                var method = f.GetMethod();
                var declaring = method?.DeclaringType;
                if (declaring == null) continue;
                var typeName = declaring.FullName;
                // This is a case-sensitive substring match on the full type name, so any declaring
                // type whose name contains SpawnAbility counts.
                if (typeName != null && typeName.IndexOf("SpawnAbility", System.StringComparison.Ordinal) >= 0)
                    return true;
            }
        }
        catch
        {
            // A failed stack walk is treated as "not a summon".
        }
        return false;
    }

    /// <summary>
    /// <b>Detects the <c>_Summoned</c> prefab-name suffix (case-insensitive).</b>
    /// </summary>
    private static bool HasSummonNameSuffix(Character c)
    {
        var prefabName = Utils.GetPrefabName(c.gameObject);
        // A null prefab name never counts as summoned.
        return prefabName != null && prefabName.EndsWith("_Summoned", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// <b>Eligibility for a brand-new roll. Unlike <see cref="IsEligible"/>, also</b>
    /// <b>handles tameables: prefabs that start tamed are eligible only when</b>
    /// <b><c>IncludeTamed</c> is on, and currently tamed creatures are excluded.</b>
    /// </summary>
    internal static bool IsEligibleForFreshRoll(Character c)
    {
        // The tameable rules apply only after the general checks pass.
        if (Classify(c) != EliteTargetVerdict.Eligible) return false;
        var tameable = c.GetComponent<Tameable>();
        // Creatures that cannot be tamed are eligible with no further check.
        if (tameable == null) return true;
        // Prefabs that start tamed follow the IncludeTamed setting.
        if (tameable.m_startsTamed)
            return EliteLevelsConfig.IncludeTamed.Value;
        // Any other creature that is currently tamed is excluded.
        if (c.IsTamed()) return false;
        return true;
    }

    /// <summary>
    /// <br/><br/>
    /// <b>[NPC detection, only when <c>ExcludeNpcs</c> is on]</b>
    /// <br/><br/>
    /// <b>(a) Component-name match against <see cref="KnownNpcComponentNames"/>.</b>
    /// <br/>
    /// <b>(b) Prefab-name match against the comma-separated <c>NpcPrefabs</c> config list</b>
    /// <b>(case-insensitive).</b>
    /// </summary>
    private static bool IsNpc(Character c)
    {
        // With ExcludeNpcs off, neither the component check nor the name check runs.
        if (!EliteLevelsConfig.ExcludeNpcs.Value) return false;
        foreach (var componentName in KnownNpcComponentNames)
        {
            // The component is looked up by type name, so this works without a compile-time
            // reference to the NPC mod.
            if (c.gameObject.GetComponent(componentName) != null)
                return true;
        }
        var list = EliteLevelsConfig.NpcPrefabs.Value;
        // An empty list matches nothing.
        if (string.IsNullOrEmpty(list)) return false;
        var ourPrefabName = Utils.GetPrefabName(c.gameObject);
        // Entries are trimmed before comparing, so "A, B" and "A,B" behave the same.
        foreach (var entry in list.Split(','))
        {
            if (string.Equals(entry.Trim(), ourPrefabName, System.StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// <b>Prefab-name match against the comma-separated <c>ExcludedPrefabs</c></b>
    /// <b>config list (case-insensitive).</b>
    /// </summary>
    private static bool IsExcludedPrefab(Character c)
    {
        var list = EliteLevelsConfig.ExcludedPrefabs.Value;
        // An empty list excludes nothing.
        if (string.IsNullOrEmpty(list)) return false;
        var ourPrefabName = Utils.GetPrefabName(c.gameObject);
        foreach (var entry in list.Split(','))
        {
            if (string.Equals(entry.Trim(), ourPrefabName, System.StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }
}
