/*
 * Registers the read-only elitelevels_info console command in a Harmony postfix on
 * Terminal.InitTerminal. When run, it first prints the world-level mode and the defeated boss keys
 * once. Then, for each biome in DisplayBiomes, it prints the configured star range plus the world
 * level and star distribution computed with the player's position. It ends with the golden chance,
 * a general mutation chance for the player's current biome and the enabled mutations, or a single
 * line when mutations are off. Every line goes both to the console and to the plugin log.
 */
using EliteLevels.Config;
using EliteLevels.Leveling;
using EliteLevels.Mutations;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>[Diagnostic console command <c>elitelevels_info</c>, registered with isCheat=false]</b>
/// <br/><br/>
/// <b>Registered by a Harmony postfix on <c>Terminal.InitTerminal()</c>, so it</b>
/// <b>works without <c>devcommands</c>. Prints the world-level mode, defeated boss</b>
/// <b>keys, and per biome the world level, star range and star distribution, then</b>
/// <b>the mutation chances for the player's current biome and the enabled</b>
/// <b>mutations. Read-only: no writes, no ZDO changes, no RPCs.</b>
/// </summary>
[HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
internal static class EliteInfoCommandPatch
{
    private const string CommandName = "elitelevels_info";

    /// <summary>
    /// <b>Biome order used in the diagnostics output.</b>
    /// </summary>
    private static readonly Heightmap.Biome[] DisplayBiomes =
    {
        Heightmap.Biome.Meadows,
        Heightmap.Biome.BlackForest,
        Heightmap.Biome.Swamp,
        Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains,
        Heightmap.Biome.Ocean,
        Heightmap.Biome.Mistlands,
        Heightmap.Biome.AshLands,
        Heightmap.Biome.DeepNorth,
    };

    [HarmonyPostfix]
    public static void Postfix()
    {
        // Registration errors are logged instead of propagating out of the terminal's
        // initialization.
        try { RegisterCommand(); }
        catch (System.Exception e) { Plugin.Log.LogError($"[EliteLevels:명령등록 실패] {e}"); }
    }

    private static void RegisterCommand()
    {
        new Terminal.ConsoleCommand(
            CommandName,
            "elitelevels_info — 월드 레벨 모드/바이옴별 월드 레벨/실제 적용 별 확률을 출력.",
            args =>
            {
                var player = Player.m_localPlayer;
                // Every computation below needs the local player's position, so without a player
                // the command prints only this message.
                if (player == null)
                {
                    args.Context.AddString("[elitelevels_info] 플레이어를 찾을 수 없음.");
                    return;
                }
                var position = player.transform.position;
                // Fetched once and reused for both the count and the key list.
                var defeatedBossKeys = EliteLevelDecider.GetDefeatedBossKeys();

                // 주의: 월드 레벨은 *바이옴마다 다르다*.
                // 그래서 모드/처치 보스는 바이옴에 무관한 전역값으로 한 번만 찍고,
                // 별 범위·월드 레벨·분포만 바이옴별로 펼친다.
                var globalLine = $"[EliteLevels] 월드레벨모드={EliteLevelsConfig.WorldLevelMode.Value} " +
                                  $"처치보스={defeatedBossKeys.Count}";
                args.Context.AddString(globalLine);
                Plugin.Log.LogInfo(globalLine);

                var keysLine = $"[EliteLevels] 센 키 목록: " +
                               (defeatedBossKeys.Count > 0
                                    ? string.Join(", ", defeatedBossKeys)
                                    : "(없음)");
                args.Context.AddString(keysLine);
                Plugin.Log.LogInfo(keysLine);

                // The same player position is passed for every biome, and only the biome argument
                // changes between rows.
                foreach (var biome in DisplayBiomes)
                {
                    var (minStars, capStars) = EliteLevelsConfig.GetBiomeRange(biome);
                    var worldLevel = EliteWorldLevel.Compute(biome, position);
                    var dist = EliteStarDistribution.Compute(biome, position);
                    var line = $"[EliteLevels] 바이옴={biome} 월드레벨={worldLevel} " +
                                $"별범위=[{minStars}~{capStars}] " +
                               $"분포: {EliteStarDistribution.Format(dist)}";
                    args.Context.AddString(line);
                    Plugin.Log.LogInfo(line);
                }
                // 변이 확률은 현재 바이옴 범위의 최소 별 값(최소 1)으로 대표 계산.
                Heightmap.Biome currentBiome = WorldGenerator.instance != null
                    ? WorldGenerator.instance.GetBiome(position)
                    : Heightmap.Biome.Meadows;
                // currentBiome falls back to Meadows when WorldGenerator.instance is null, and
                // only the minimum of its star range is used.
                var (currentMinStars, _) = EliteLevelsConfig.GetBiomeRange(currentBiome);
                if (!EliteLevelsConfig.MutationsEnabled.Value)
                {
                    var mutDisabledLine = "[EliteLevels] 변이 시스템 꺼짐.";
                    args.Context.AddString(mutDisabledLine);
                    Plugin.Log.LogInfo(mutDisabledLine);
                }
                else
                {
                    var enabled = new System.Collections.Generic.List<string>();
                    // Mutations are added in a fixed order, each only when its own toggle is on.
                    // When none are on, the line ends with 켜진변이=[].
                    if (EliteLevelsConfig.GoldenEnabled.Value)  enabled.Add(MutationHelper.GetDisplayName(MutationType.Golden));
                    if (EliteLevelsConfig.BerserkEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Berserk));
                    if (EliteLevelsConfig.PiercingEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Piercing));
                    if (EliteLevelsConfig.SmashEnabled.Value)   enabled.Add(MutationHelper.GetDisplayName(MutationType.Smash));
                    if (EliteLevelsConfig.ArmoredEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Armored));
                    if (EliteLevelsConfig.UndyingEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Undying));
                    if (EliteLevelsConfig.RegenerationEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Regeneration));
                    if (EliteLevelsConfig.StealthEnabled.Value) enabled.Add(MutationHelper.GetDisplayName(MutationType.Stealth));
                    if (EliteLevelsConfig.SwiftEnabled.Value)   enabled.Add(MutationHelper.GetDisplayName(MutationType.Swift));
                    // Example: a current-biome range of [0~3] yields repMinStars 1, while [2~4]
                    // yields 2.
                    var repMinStars = System.Math.Max(currentMinStars, 1);
                    // The golden chance is printed straight from config, while the general chance
                    // comes from MutationDecider for the representative star count.
                    var generalProb = MutationDecider.ComputeGeneralChance(repMinStars);
                    var mutLine = $"[EliteLevels] 황금확률={EliteLevelsConfig.GoldenChance.Value:F1}% " +
                                    $"일반변이확률(별{repMinStars}개 기준)={generalProb:F1}% " +
                                    "켜진변이=[" + string.Join(", ", enabled) + "]";
                    args.Context.AddString(mutLine);
                    Plugin.Log.LogInfo(mutLine);
                }
            },
            isCheat: false);

        // Logged once per registration, after the command object has been constructed.
        Plugin.Log.LogInfo($"[EliteLevels] 콘솔 명령 등록 — 'elitelevels_info', devcommands 불필요.");
    }
}
