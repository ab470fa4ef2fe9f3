using System.Collections.Generic;
using EliteLevels.Stats;

namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>Mutation-action log dedup helper: lets a caller log a given action</b>
/// <b>once per (creature, key) pair, so high-frequency passes can't spam</b>
/// <b>the log.</b>
/// <br/><br/>
/// <b>Reset per creature by <see cref="Clear"/>.</b>
/// </summary>
internal static class MutationActionLog
{
    /// <summary>
    /// Entries are keyed by Character reference and stay until Clear is called for that creature.
    /// </summary>
    private static readonly Dictionary<Character, HashSet<string>> s_logged = new();

    /// <summary>
    /// <br/><br/>
    /// <b>True only the first time a given (creature, key) pair is seen since</b>
    /// <b>the last <see cref="Clear"/> — later calls with the same pair return</b>
    /// <b>false. Returns false for a null creature.</b>
    /// </summary>
    internal static bool TryMarkOnce(Character c, string key)
    {
        // A null creature is never marked, so callers skip logging for it.
        if (c == null) return false;
        if (!s_logged.TryGetValue(c, out var set))
        {
            set = new HashSet<string>();
            s_logged[c] = set;
        }
        // HashSet.Add returns false for a key already present, which gives the once-only
        // behaviour.
        return set.Add(key);
    }

    internal static string Label(Character c)
    {
        if (c == null) return "(null)";
        // The ZDOID tells apart creatures that share a prefab name.
        return $"{Utils.GetPrefabName(c.gameObject)}({c.GetZDOID()})";
    }

    /// <summary>Forgets all logged keys for this creature.</summary>
    internal static void Clear(Character c)
    {
        // A null creature is ignored.
        if (c != null) s_logged.Remove(c);
    }
}
