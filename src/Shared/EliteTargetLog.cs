using System.Collections.Generic;
using EliteLevels.Config;
using EliteLevels.Stats;

namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>[Target decision log wrapper]</b>
/// <br/><br/>
/// Logs the eligibility verdict for a monster once per prefab name, only when
/// debug logging is enabled. Holds a process-wide dedup set on this class.
/// <b>Log-only, no side effects.</b>
/// </summary>
internal static class EliteTargetLog
{
    /// <summary>
    /// <b>Prefab names already logged in this session.</b>
    /// </summary>
    private static readonly HashSet<string> s_logged = new();

    /// <summary>
    /// <br/><br/>
    /// <b>Logs a target-decision line at most once per prefab. The optional</b>
    /// <b><paramref name="stars"/> is appended when given.</b>
    /// <br/><br/>
    /// <b>Example line:</b>
    /// <c>[EliteLevels:대상] prefab=Greyling 판정=적용, 받은 별=2</c>
    /// </summary>
    internal static void LogOnce(Character c, EliteTargetVerdict verdict, int? stars = null)
    {
        // While debug logging is off, nothing is recorded. A prefab first seen after logging is
        // turned on still gets its line.
        if (c == null || !EliteLevelsConfig.DebugLogging.Value) return;
        var prefab = Utils.GetPrefabName(c.gameObject);
        // Dedup is by prefab name, not by creature. Only the first verdict for a prefab is logged,
        // even if later creatures of it get a different verdict. The set is never emptied here.
        if (!s_logged.Add(prefab)) return;
        // A verdict not listed here prints its enum name.
        var label = verdict switch
        {
            EliteTargetVerdict.Eligible              => "적용",
            EliteTargetVerdict.BossExcluded          => "보스 제외",
            EliteTargetVerdict.NpcExcluded           => "NPC 제외",
            EliteTargetVerdict.TamedExcluded         => "길들임 제외",
            EliteTargetVerdict.SummonExcluded        => "소환수 제외",
            EliteTargetVerdict.ExcludedPrefabList    => "제외 목록",
            EliteTargetVerdict.Player                => "플레이어",
            EliteTargetVerdict.NotWildCreature       => "야생 몬스터 아님(BaseAI 없음)",
            EliteTargetVerdict.InvalidZdo            => "ZDO 없음/무효",
            EliteTargetVerdict.Disabled              => "모드 꺼짐",
            _                                        => verdict.ToString(),
        };
        // The stars part is omitted when no value is passed.
        var starsPart = stars.HasValue ? $", 받은 별={stars.Value}" : "";
        Plugin.Log.LogInfo($"[EliteLevels:대상] prefab={prefab} 판정={label}{starsPart}");
    }
}
