/*
 * Defines every EliteLevels setting on a BepInEx ConfigFile and exposes each one as a static
 * ConfigEntry that other code reads through .Value when it needs it, so edits made to the file
 * while the game runs are seen on the next read. Bind must run once, before anything reads these
 * fields or helpers; until then every entry is null. Bind calls ten section binders in a fixed
 * order, and the monster-AI binder also passes the same file to two group binders. Biome star
 * ranges are not fields: they are kept in a dictionary keyed by Heightmap.Biome and read through
 * GetBiomeRange and GetBiomeClearedKey, which fall back to defaults for biomes that were never
 * registered. Every description is given as a Korean and an English string through Shared.Lang.T.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace EliteLevels.Config
{
    internal static class EliteLevelsConfig
    {
        /// <summary>
        /// Section names become the bracketed headings in the config file. BepInEx matches saved
        /// values by section plus key, so renaming one of these strings makes every setting under
        /// it reappear with its default.
        /// </summary>
        private const string Sec1General = "1. 일반";
        private const string Sec2Level = "2. 레벨 결정";
        private const string Sec3Biome = "3. 바이옴별 범위";
        private const string Sec4Stats = "4. 능력치";
        private const string Sec5Loot = "5. 전리품";
        private const string Sec6Display = "6. 표시";
        private const string Sec7Mutation = "7. 변이";
        private const string Sec8MonsterAI = "8. 몬스터 AI";
        private const string Sec9Debug = "9. 디버그";
        private const string Sec10Multiplayer = "10. 멀티 인원 보정";

        // ----- 1. 일반 -----
        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Read-only switches for the general section. Each is null until BindGeneral runs.
        /// </summary>
        internal static ConfigEntry<bool> IncludeBosses;
        internal static ConfigEntry<bool> IncludeTamed;
        /// <summary>
        /// Holds the raw comma-separated text exactly as the user typed it. This class does not
        /// split or trim it.
        /// </summary>
        internal static ConfigEntry<string> ExcludedPrefabs;
        internal static ConfigEntry<bool> ExcludeNpcs;
        /// <summary>
        /// Also raw comma-separated text. It only matters together with ExcludeNpcs, according to
        /// its description.
        /// </summary>
        internal static ConfigEntry<string> NpcPrefabs;

        // ----- 2. 레벨 결정 -----
        internal static ConfigEntry<int> MaxStars;
        /// <summary>
        /// The config file stores and reads this enum by its member names (Fluid, BossesKilled,
        /// Distance, Fixed).
        /// </summary>
        internal static ConfigEntry<Leveling.EliteWorldLevelMode> WorldLevelMode;
        internal static ConfigEntry<int> FixedWorldLevel;
        /// <summary>
        /// Sized to MaxWorldLevel, so there is no entry for world level 0. Level 0 is what applies
        /// before the first threshold is reached.
        /// </summary>
        internal static ConfigEntry<float>[] DistanceForWorldLevel;   // index 0~7 = World Level 1~8
        /// <summary>
        /// Sized to MaxWorldLevel + 1 so that every clamped world level, including 0, has a table.
        /// </summary>
        internal static ConfigEntry<string>[] StarChancesByWorldLevel; // index 0~8 = World Level 0~8

        /// <summary>목표 World Level에 해당하는 별 확률표.</summary>
        internal static float[] GetStarChanceTable(int worldLevel)
        {
            // The clamp keeps the array index valid for any input. For example, -1 becomes 0, and
            // a value above MaxWorldLevel becomes the last entry. The string is parsed again on
            // every call, with no caching, so a changed config value takes effect immediately. The
            // label names the level whose string is being parsed.
            int index = Mathf.Clamp(worldLevel, 0, Leveling.EliteWorldLevel.MaxWorldLevel);
            return Leveling.EliteStarChanceTable.Parse(StarChancesByWorldLevel[index].Value, $"World Level {index}");
        }

        // ----- 3. 바이옴별 범위 -----
        // "Cleared Global Key"는 그 바이옴 클리어 판정에 쓰는 바닐라 글로벌 키 이름 — 비우면 그 바이옴 클리어 보너스를 끈다.
        internal static ConfigEntry<float> BaseHealthPercent;   // 별 0개여도 적용되는 전체 기본 체력 배율(%) — CLLC의 Base health와 같은 용도
        internal static ConfigEntry<float> BaseDamagePercent; // 별 0개여도 적용되는 전체 기본 데미지 배율(%) — CLLC의 Base damage와 같은 용도

        /// <summary>
        /// Groups the three per-biome entries so that one dictionary lookup returns all of them.
        /// </summary>
        private struct BiomeEntry
        {
            internal ConfigEntry<int> Min;
            internal ConfigEntry<int> Max;
            internal ConfigEntry<string> ClearedKey;
        }

        /// <summary>
        /// Filled only by BindBiome. BindBiomeRanges registers nine biomes, and any other Biome
        /// value misses the lookup and takes the getters' fallbacks.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, BiomeEntry> s_biomeEntries = new Dictionary<Heightmap.Biome, BiomeEntry>();

        /// <summary>
        /// Each key is prefixed with the biome name in parentheses, so all three keys for a biome
        /// sort together in the shared biome section. The cleared key is kept as a string, and
        /// empty disables that biome's cleared bonus.
        /// </summary>
        private static void BindBiome(ConfigFile cfg, Heightmap.Biome biome, string keyName, int defaultMin, int defaultMax, string defaultClearedKey)
        {
            ConfigEntry<int> min = cfg.Bind(Sec3Biome, $"({keyName}) Min Stars", defaultMin, Shared.Lang.T($"{keyName} 바이옴 최소 별 수.", $"{keyName} biome minimum stars."));
            ConfigEntry<int> max = cfg.Bind(Sec3Biome, $"({keyName}) Max Stars", defaultMax, Shared.Lang.T($"{keyName} 바이옴 기본 최대 별 수(월드 진행도 보정 전).", $"{keyName} biome base maximum stars (before world-progression bonus)."));
            ConfigEntry<string> cleared = cfg.Bind(Sec3Biome, $"({keyName}) Cleared Global Key", defaultClearedKey,
                Shared.Lang.T($"{keyName} 바이옴 클리어 판정에 쓸 바닐라 글로벌 키 이름. 비우면 이 바이옴은 클리어 보너스 없음.", $"Vanilla global key used to detect that {keyName} has been cleared. Leave empty to disable the cleared-bonus for this biome."));
            // Assigning through the indexer replaces an existing slot instead of throwing. Binding
            // the same biome twice keeps only the latest entries.
            s_biomeEntries[biome] = new BiomeEntry { Min = min, Max = max, ClearedKey = cleared };
        }

        /// <summary>
        /// For an unregistered biome this returns 0 as the minimum and the global Max Stars value
        /// as the maximum. For example, with the default cap of 5 the result is (0, 5). Registered
        /// biomes return their two values as stored, with no clamp against Max Stars applied here.
        /// </summary>
        internal static (int min, int max) GetBiomeRange(Heightmap.Biome biome)
        {
            return s_biomeEntries.TryGetValue(biome, out BiomeEntry entry) ? (entry.Min.Value, entry.Max.Value) : (0, MaxStars.Value);
        }

        /// <summary>
        /// Returns an empty string both for unregistered biomes and for biomes whose key was left
        /// empty, which by default are Ocean and DeepNorth. Callers therefore cannot tell these two
        /// cases apart.
        /// </summary>
        internal static string GetBiomeClearedKey(Heightmap.Biome biome)
        {
            return s_biomeEntries.TryGetValue(biome, out BiomeEntry entry) ? entry.ClearedKey.Value : "";
        }

        // ----- 4. 능력치 -----
        internal static ConfigEntry<float> HealthPerStarPercent;
        /// <summary>
        /// Per-star percentages for health and damage. The health and damage descriptions say these
        /// multiply with the base percentages above.
        /// </summary>
        internal static ConfigEntry<float> DamagePerStarPercent;
        /// <summary>
        /// Bounded to 0–25 per star by its AcceptableValueRange in BindStats.
        /// </summary>
        internal static ConfigEntry<float> ScalePerStarPercent;

        internal static ConfigEntry<float> MoveSpeedBasePercent;     // 별 0개여도 기본 적용되는 이동속도 보너스(%)
        internal static ConfigEntry<float> MoveSpeedPerStarPercent;  // 별 1개당 이동속도 보너스(%) — 신속 변이 배율과는 곱으로 합쳐짐
        internal static ConfigEntry<float> MoveSpeedMaxPercent;      // 이동속도 보너스 상한(%) — 신속 변이 보너스는 이 상한과 별개로 곱해짐
        internal static ConfigEntry<float> AttackFrequencyBasePercent;   // 별 0개여도 기본 적용되는 공격 빈도 보너스(공격 간 대기시간 축소 비율, %)
        internal static ConfigEntry<float> AttackFrequencyPerStarPercent; // 별 1개당 공격 빈도 보너스(%)
        internal static ConfigEntry<float> AttackFrequencyMaxPercent;     // 공격 빈도 보너스 상한(%) — 공격 동작(애니메이션) 재생 시간보다 대기시간이 짧아질 수는 없음

        // ----- 5. 전리품 -----
        internal static ConfigEntry<float> DropAmountPerStarPercent;

        // ----- 6. 표시 -----
        internal static ConfigEntry<string> ColorTier1;
        /// <summary>
        /// Tier colours are stored as text such as "#FF8C00". Nothing in this class checks that the
        /// text is valid hex. Tiers cover star counts 1–2, 3–4, 5–6 and 7 or more.
        /// </summary>
        internal static ConfigEntry<string> ColorTier2;
        internal static ConfigEntry<string> ColorTier3;
        internal static ConfigEntry<string> ColorTier4;

        // ----- 7. 변이 -----
        internal static ConfigEntry<bool> MutationsEnabled;
        /// <summary>
        /// Per-mutation toggles. MutationsEnabled is the master switch described as covering the
        /// whole system.
        /// </summary>
        internal static ConfigEntry<bool> BerserkEnabled;
        internal static ConfigEntry<bool> PiercingEnabled;
        internal static ConfigEntry<bool> SmashEnabled;
        internal static ConfigEntry<bool> ArmoredEnabled;
        internal static ConfigEntry<bool> UndyingEnabled;
        internal static ConfigEntry<bool> RegenerationEnabled;
        internal static ConfigEntry<bool> StealthEnabled;
        internal static ConfigEntry<bool> SwiftEnabled;
        internal static ConfigEntry<bool> GoldenEnabled;

        /// <summary>
        /// Regular-mutation chance inputs, in percent. The descriptions define them as a base value
        /// plus a per-star step, limited by a maximum. GoldenChance is rolled separately and
        /// ignores star count.
        /// </summary>
        internal static ConfigEntry<float> MutationBaseChance;
        internal static ConfigEntry<float> MutationChancePerStar;
        internal static ConfigEntry<float> MutationChanceMax;
        internal static ConfigEntry<float> GoldenChance;

        /// <summary>
        /// Berserk settings: a health threshold in percent of max health, plus damage and
        /// animator-speed bonuses that apply while it is active.
        /// </summary>
        internal static ConfigEntry<float> BerserkHpThresholdPercent;
        internal static ConfigEntry<float> BerserkDamageBonusPercent;
        internal static ConfigEntry<float> BerserkAttackSpeedBonusPercent;

        /// <summary>
        /// Share of armor and block power that a Piercing monster's attacks ignore, in percent.
        /// </summary>
        internal static ConfigEntry<float> PiercingIgnorePercent;

        /// <summary>
        /// Knockback is a plain multiplier, while stagger is a percent bonus. The two use different
        /// units even though both belong to Smash.
        /// </summary>
        internal static ConfigEntry<float> SmashKnockbackMultiplier;
        internal static ConfigEntry<float> SmashStaggerBonusPercent;

        /// <summary>
        /// Reduction of slash, pierce and blunt damage taken, in percent.
        /// </summary>
        internal static ConfigEntry<float> ArmoredPhysicalReductionPercent;

        /// <summary>
        /// Length of the invincibility window in seconds, counted from the moment Undying triggers.
        /// </summary>
        internal static ConfigEntry<float> UndyingInvincibleSeconds;

        /// <summary>
        /// Regeneration is a percent of max health per second. It pauses for the given number of
        /// seconds after a hit.
        /// </summary>
        internal static ConfigEntry<float> RegenPercentPerSecond;
        internal static ConfigEntry<float> RegenPauseAfterHitSeconds;

        /// <summary>
        /// Stealth timing: the delay without damage before it starts, how long it lasts, and the
        /// player distance in metres that ends it early.
        /// </summary>
        internal static ConfigEntry<float> StealthDelaySeconds;
        internal static ConfigEntry<float> StealthDurationSeconds;
        internal static ConfigEntry<float> StealthBreakDistance;

        /// <summary>
        /// Walk, run and swim bonus in percent. Its description says it multiplies on top of the
        /// capped star-based speed.
        /// </summary>
        internal static ConfigEntry<float> SwiftSpeedBonusPercent;

        /// <summary>
        /// Golden multiplies loot together with the star-based drop bonus. Its flee-speed bonus
        /// defaults to 0.
        /// </summary>
        internal static ConfigEntry<float> GoldenLootMultiplier;
        internal static ConfigEntry<float> GoldenFleeSpeedBonusPercent;

        /// <summary>
        /// Icon display settings are bound in the mutation section, not the display section. Scale
        /// and gap are multipliers of the rendered glyph height.
        /// </summary>
        internal static ConfigEntry<bool> ShowMutationIcons;
        internal static ConfigEntry<float> MutationIconScale;
        internal static ConfigEntry<float> MutationIconGap;
        /// <summary>
        /// Category colours for icons are stored as hex text, the same way as the tier colours.
        /// </summary>
        internal static ConfigEntry<string> ColorOffensive;
        internal static ConfigEntry<string> ColorDefensive;
        internal static ConfigEntry<string> ColorMovement;
        internal static ConfigEntry<string> ColorSpecial;

        // ----- 9. 디버그 -----
        internal static ConfigEntry<bool> DebugLogging;

        // ----- 10. 멀티 인원 보정 -----
        // 켜면 바닐라의 플레이어 수 기반 몬스터 체력/데미지 보정을 대신해 아래 값으로 계산한다.
        // 기본값은 바닐라와 같은 값(30%/4%)이다.
        internal static ConfigEntry<bool> MultiplayerScalingEnabled;
        /// <summary>
        /// Per-player bonuses in percent. According to their descriptions, they replace the
        /// engine's own player-count scaling only while MultiplayerScalingEnabled is on.
        /// </summary>
        internal static ConfigEntry<float> HealthIncreasePerPlayerPercent;
        internal static ConfigEntry<float> DamageIncreasePerPlayerPercent;
        /// <summary>
        /// The range is in metres, and 0 means every player in the world is counted. The player
        /// count is limited to the Min and Max values below after ExtraPlayerCount has been added.
        /// </summary>
        internal static ConfigEntry<float> PlayerCountRange;
        internal static ConfigEntry<int> MinPlayerCount;
        internal static ConfigEntry<int> MaxPlayerCount;
        internal static ConfigEntry<int> ExtraPlayerCount;

        // ----- 8. 몬스터 AI -----
        internal static ConfigEntry<string> GreydwarfRangePrefabs;
        /// <summary>
        /// Distance in metres that separates melee attacks from rock throws for the listed prefabs.
        /// </summary>
        internal static ConfigEntry<float> GreydwarfMeleeRange;
        internal static ConfigEntry<float> SmallAttackIntervalMultiplier; // 소형몹 그룹 공통 공격 대기시간 배율
        /// <summary>
        /// Troll rock throw settings: a speed percent, aiming on or off, a maximum aim distance,
        /// and a blast radius, all in metres where a distance is involved.
        /// </summary>
        internal static ConfigEntry<float> TrollRockSpeedPercent;
        internal static ConfigEntry<bool> TrollRockAimAtTarget;
        internal static ConfigEntry<float> TrollRockMaxAimRange;
        internal static ConfigEntry<float> TrollRockAoeRadius;
        /// <summary>
        /// Same set of four settings for the Gammeltroll tree throw, with defaults equal to the
        /// troll rock values.
        /// </summary>
        internal static ConfigEntry<float> GammeltrollTreeSpeedPercent;
        internal static ConfigEntry<bool> GammeltrollTreeAimAtTarget;
        internal static ConfigEntry<float> GammeltrollTreeMaxAimRange;
        internal static ConfigEntry<float> GammeltrollTreeAoeRadius;

        /// <summary>기본 WorldLevel 0~8 별 확률표.</summary>
        private static readonly string[] DefaultStarChances =
        {
            "10,2,0,0,0",   // 월드레벨 0
            "15,5,1,0,0",   // 월드레벨 1
            "18,8,2,0.3,0", // 월드레벨 2
            "22,10,3,0.5,0.3", // 월드레벨 3
            "25,12,5,1,0.5", // 월드레벨 4
            "30,15,8,3,1",  // 월드레벨 5
            "30,15,8,3,1",  // 월드레벨 6
            "30,15,8,3,1",  // 월드레벨 7
            "30,15,8,3,1",  // 월드레벨 8
        };

        /// <summary>
        /// Entry point. The order of calls decides the order of first binding only; values are
        /// still matched by section and key. Any reader that runs before this call sees null
        /// entries.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            BindGeneral(cfg);
            BindLevelDecision(cfg);
            BindBiomeRanges(cfg);
            BindStats(cfg);
            BindLoot(cfg);
            BindDisplay(cfg);
            BindMutations(cfg);
            BindMonsterAI(cfg);
            BindDebug(cfg);
            BindMultiplayerScaling(cfg);
        }

        /// <summary>
        /// Defaults: the mod is on, bosses and tamed creatures are left alone, nothing is excluded,
        /// and NPC exclusion is on.
        /// </summary>
        private static void BindGeneral(ConfigFile cfg)
        {
            Enabled = cfg.Bind(Sec1General, "Enabled", true, Shared.Lang.T("EliteLevels 전체 켜기/끄기.", "Master on/off switch for EliteLevels."));
            IncludeBosses = cfg.Bind(Sec1General, "Include Bosses", false, Shared.Lang.T("켜면 보스에게도 별을 부여한다(기본: 보스는 제외 — 보스 기믹은 BossAdd가 담당).", "If enabled, bosses can also receive stars (default: excluded — boss gimmicks are handled by BossAdd)."));
            IncludeTamed = cfg.Bind(Sec1General, "Include Tamed Creatures", false, Shared.Lang.T("켜면 길들인 몬스터에게도 별을 부여한다(기본: 항상 기존 레벨 유지).", "If enabled, tamed creatures can also receive stars (default: always keep their existing level)."));
            ExcludedPrefabs = cfg.Bind(Sec1General, "Excluded Prefabs", "", Shared.Lang.T("쉼표로 구분한 제외 프리팹 이름 목록(예: Boar,Neck). 비우면 제외 없음.", "Comma-separated list of excluded prefab names (e.g. Boar,Neck). Empty = no exclusions."));
            ExcludeNpcs = cfg.Bind(Sec1General, "Exclude NPCs", true, Shared.Lang.T("켜면 NPC(마을 주민 등)에게는 별을 부여하지 않는다. 알려진 NPC 모드의 마커를 자동 인식하고, 자동 인식에 안 걸리는 NPC는 NPC Prefabs에 직접 추가할 수 있다. 바닐라 중립 몬스터(안개지대 드베르그 등)는 NPC가 아니라 몬스터이므로 이 설정과 무관하게 계속 대상이다.", "If enabled, NPCs (village residents, etc.) never receive stars. Known NPC-mod markers are detected automatically; NPCs that aren't auto-detected can be added to NPC Prefabs. Vanilla neutral monsters (e.g. Mistlands Dvergers) are monsters, not NPCs, and remain targets regardless."));
            NpcPrefabs = cfg.Bind(Sec1General, "NPC Prefabs", "", Shared.Lang.T("쉼표로 구분한 NPC 프리팹 이름 목록 — 자동 인식에 안 걸리는 NPC를 직접 추가하는 용도.", "Comma-separated list of NPC prefab names — for NPCs that the automatic detection misses."));
        }

        private static void BindLevelDecision(ConfigFile cfg)
        {
            // BepInEx keeps this value within 0–10 through the AcceptableValueRange. It is also
            // the fallback maximum returned by GetBiomeRange.
            MaxStars = cfg.Bind(Sec2Level, "Max Stars", 5, new ConfigDescription(Shared.Lang.T("몬스터가 가질 수 있는 최대 별 수(전체 상한).", "Maximum number of stars a monster can have (global cap)."), new AcceptableValueRange<int>(0, 10)));
            // The default mode is Distance. In that mode the DistanceForWorldLevel thresholds
            // bound below are the ones that matter.
            WorldLevelMode = cfg.Bind(Sec2Level, "World Level Mode", Leveling.EliteWorldLevelMode.Distance, Shared.Lang.T("별 확률표를 고르는 기준(월드 레벨 0~8)을 무엇으로 정할지 — Fluid(바이옴 진행도)/BossesKilled(처치 보스 수)/Distance(월드 중심 거리)/Fixed(고정값).", "How to determine the world level (0-8) used to pick the star-chance table — Fluid (biome progress) / BossesKilled (bosses defeated) / Distance (from world center) / Fixed (constant)."));
            // The range ties this value to the same 0..MaxWorldLevel span that GetStarChanceTable
            // clamps to.
            FixedWorldLevel = cfg.Bind(Sec2Level, "Fixed World Level", 3, new ConfigDescription(Shared.Lang.T("(World Level Mode=Fixed일 때) 항상 사용할 월드 레벨.", "(When World Level Mode=Fixed) the world level always used."), new AcceptableValueRange<int>(0, Leveling.EliteWorldLevel.MaxWorldLevel)));

            // One threshold for each world level from 1 up to MaxWorldLevel.
            DistanceForWorldLevel = new ConfigEntry<float>[Leveling.EliteWorldLevel.MaxWorldLevel];
            for (int i = 0; i < DistanceForWorldLevel.Length; i++)
            {
                int level = i + 1;
                // Defaults grow by 1000 m per level. For example, i = 2 gives world level 3 at
                // 3000 m. These thresholds have no range, so users can set them out of order.
                float defaultValue = (i + 1) * 1000f; // Level 1=1000m ... Level 8=8000m
                DistanceForWorldLevel[i] = cfg.Bind(Sec2Level, $"Distance For World Level {level}", defaultValue, Shared.Lang.T($"(World Level Mode=Distance일 때) 월드 중심에서 이 거리(m) 이상이면 월드 레벨 {level} 이상.", $"(When World Level Mode=Distance) at or beyond this distance (m) from the world center, world level becomes {level} or higher."));
            }

            // One chance string for each world level from 0 up to MaxWorldLevel.
            StarChancesByWorldLevel = new ConfigEntry<string>[Leveling.EliteWorldLevel.MaxWorldLevel + 1];
            for (int i = 0; i <= Leveling.EliteWorldLevel.MaxWorldLevel; i++)
            {
                // If MaxWorldLevel ever exceeds the eight levels that the nine defaults cover,
                // each extra level takes a copy of the last default row. With nine defaults for
                // levels 0–8, this fallback is not used.
                string defaultValue = i < DefaultStarChances.Length ? DefaultStarChances[i] : DefaultStarChances[DefaultStarChances.Length - 1];
                // Worked example from the default for level 3, "22,10,3,0.5,0.3": the stars sum to
                // 35.8%, which leaves 64.2% for 0 stars, according to the description.
                StarChancesByWorldLevel[i] = cfg.Bind(Sec2Level, $"Star Chances World Level {i}", defaultValue, Shared.Lang.T("쉼표로 구분한 1성,2성,3성... 확률(%) — 0성은 100에서 이 합계를 뺀 나머지. 합이 100을 넘으면 비율대로 줄어듦.", "Comma-separated 1-star,2-star,3-star,... chances (%) — 0-star is the remainder after subtracting this sum from 100. If the sum exceeds 100 it's scaled down proportionally."));
            }
        }

        private static void BindBiomeRanges(ConfigFile cfg)
        {
            // Defaults give higher biomes higher minimum and maximum stars. Each cleared key is a
            // boss-defeat global key. Ocean and DeepNorth get an empty key, so they have no
            // cleared bonus unless the user sets one.
            BindBiome(cfg, Heightmap.Biome.Meadows, "Meadows", 0, 1, "defeated_eikthyr");
            BindBiome(cfg, Heightmap.Biome.BlackForest, "BlackForest", 0, 2, "defeated_gdking");
            BindBiome(cfg, Heightmap.Biome.Swamp, "Swamp", 1, 2, "defeated_bonemass");
            BindBiome(cfg, Heightmap.Biome.Mountain, "Mountain", 1, 3, "defeated_dragon");
            BindBiome(cfg, Heightmap.Biome.Plains, "Plains", 2, 3, "defeated_goblinking");
            BindBiome(cfg, Heightmap.Biome.Ocean, "Ocean", 1, 3, "");
            BindBiome(cfg, Heightmap.Biome.Mistlands, "Mistlands", 2, 4, "defeated_queen");
            BindBiome(cfg, Heightmap.Biome.AshLands, "AshLands", 3, 5, "defeated_fader");
            BindBiome(cfg, Heightmap.Biome.DeepNorth, "DeepNorth", 3, 5, "");
        }

        private static void BindStats(ConfigFile cfg)
        {
            // Base health and damage are limited to 1–2000 percent, where 100 means unchanged. The
            // lower bound of 1 stops either value from reaching zero.
            BaseHealthPercent = cfg.Bind(Sec4Stats, "Base Health Percent", 100f, new ConfigDescription(Shared.Lang.T("몬스터 전체 기본 체력 배율(%) — 별 0개 몬스터에도 적용됨. 100=바닐라 그대로, 500=5배. CLLC의 Base health와 같은 의미. 별당 체력 증가율과 곱으로 함께 적용된다.", "Global base health multiplier (%) applied even to 0-star monsters. 100 = vanilla, 500 = 5x. Equivalent to CLLC's Base health. Multiplies together with the per-star health increase."), new AcceptableValueRange<float>(1f, 2000f)));
            BaseDamagePercent = cfg.Bind(Sec4Stats, "Base Damage Percent", 100f, new ConfigDescription(Shared.Lang.T("몬스터 전체 기본 데미지 배율(%) — 별 0개 몬스터에도 적용됨. 100=바닐라 그대로, 270=2.7배. CLLC의 Base damage와 같은 의미. 별당 데미지 증가율과 곱으로 함께 적용된다.", "Global base damage multiplier (%) applied even to 0-star monsters. 100 = vanilla, 270 = 2.7x. Equivalent to CLLC's Base damage. Multiplies together with the per-star damage increase."), new AcceptableValueRange<float>(1f, 2000f)));

            // Per-star health and damage have no AcceptableValueRange, so any float, including a
            // negative one, is kept as entered.
            HealthPerStarPercent = cfg.Bind(Sec4Stats, "Health Increase Per Star Percent", 100f, Shared.Lang.T("별 1개당 체력 증가율(%). 바닐라 월드 난이도 배율은 그대로 함께 곱해진다.", "Health increase percent per star. The vanilla world-difficulty modifier is still multiplied on top."));
            DamagePerStarPercent = cfg.Bind(Sec4Stats, "Damage Increase Per Star Percent", 50f, Shared.Lang.T("별 1개당 공격 데미지 증가율(%).", "Attack damage increase percent per star."));
            // The range limits the per-star value itself to 0–25. The 25% cap on the total
            // increase mentioned in the description is not applied in this class.
            ScalePerStarPercent = cfg.Bind(Sec4Stats, "Scale Increase Per Star Percent", 3f, new ConfigDescription(Shared.Lang.T("별 1개당 크기 증가율(%). 0이면 크기 변화 없음. 전체 증가분은 최대 25%로 제한.", "Scale increase percent per star. 0 = no size change. Total increase is capped at 25%."), new AcceptableValueRange<float>(0f, 25f)));
            MoveSpeedBasePercent = cfg.Bind(Sec4Stats, "Move Speed Base Percent", 0f, Shared.Lang.T("별 0개 몬스터의 이동속도 증가율(%) 기본값.", "Base move-speed increase percent for a 0-star monster."));
            MoveSpeedPerStarPercent = cfg.Bind(Sec4Stats, "Move Speed Per Star Percent", 3f, Shared.Lang.T("별 1개당 추가되는 이동속도 증가율(%). 신속 변이와는 곱으로 함께 적용된다.", "Extra move-speed increase percent per star. Multiplies together with the Swift mutation bonus."));
            // Move-speed base, per-star and cap values are plain percents with no bounds set here.
            MoveSpeedMaxPercent = cfg.Bind(Sec4Stats, "Move Speed Max Percent", 20f, Shared.Lang.T("별로 인한 이동속도 증가율 상한(%, 신속 변이 보너스는 이 상한과 별개로 곱해짐).", "Upper cap (%) on the star-based move-speed increase (the Swift mutation bonus multiplies on top, independent of this cap)."));
            AttackFrequencyBasePercent = cfg.Bind(Sec4Stats, "Attack Frequency Base Percent", 0f, Shared.Lang.T("별 0개 몬스터의 공격 빈도 증가율(%) 기본값(공격 간 대기시간이 줄어드는 비율).", "Base attack-frequency increase percent for a 0-star monster (how much the wait time between attacks shrinks)."));
            AttackFrequencyPerStarPercent = cfg.Bind(Sec4Stats, "Attack Frequency Per Star Percent", 5f, Shared.Lang.T("별 1개당 추가되는 공격 빈도 증가율(%).", "Extra attack-frequency increase percent per star."));
            // The attack-frequency settings are also unbounded. The description explains that the
            // attack animation length sets a floor that this cap cannot lower.
            AttackFrequencyMaxPercent = cfg.Bind(Sec4Stats, "Attack Frequency Max Percent", 40f, Shared.Lang.T("공격 빈도 증가율 상한(%). 대기시간은 공격 동작(애니메이션) 길이보다 짧아질 수 없음 — 다음 공격은 바닐라 자체의 '공격 중' 판정이 끝나야 시작되므로, 이 값을 아무리 올려도 애니메이션 재생 시간 자체가 줄지 않는 한 실제 대기시간은 그보다 짧아지지 않는다.", "Upper cap (%) on attack-frequency increase. The wait time can never be shorter than the attack animation itself — a new attack can only start once vanilla's own 'is attacking' check clears, so raising this value has no further effect once the animation length becomes the limiting factor."));
        }

        private static void BindLoot(ConfigFile cfg)
        {
            // Default is +50% drops per star. Drops that have level scaling turned off are
            // excluded, according to the description.
            DropAmountPerStarPercent = cfg.Bind(Sec5Loot, "Drop Amount Increase Per Star Percent", 50f, Shared.Lang.T("별 1개당 드롭 개수 증가율(%). 레벨 배율이 꺼진 드롭(트로피 등)에는 적용되지 않음.", "Drop amount increase percent per star. Does not apply to drops with level-scaling disabled (e.g. trophies)."));
        }

        private static void BindDisplay(ConfigFile cfg)
        {
            // Defaults run from gold, through orange and red, to purple as the star count rises.
            ColorTier1 = cfg.Bind(Sec6Display, "Color Tier 1-2 Stars", "#FFD700", Shared.Lang.T("별 1~2개일 때 색(16진수).", "Color (hex) for 1-2 stars."));
            ColorTier2 = cfg.Bind(Sec6Display, "Color Tier 3-4 Stars", "#FF8C00", Shared.Lang.T("별 3~4개일 때 색(16진수).", "Color (hex) for 3-4 stars."));
            ColorTier3 = cfg.Bind(Sec6Display, "Color Tier 5-6 Stars", "#FF3030", Shared.Lang.T("별 5~6개일 때 색(16진수).", "Color (hex) for 5-6 stars."));
            ColorTier4 = cfg.Bind(Sec6Display, "Color Tier 7Plus Stars", "#B266FF", Shared.Lang.T("별 7개 이상일 때 색(16진수).", "Color (hex) for 7+ stars."));
        }

        private static void BindMutations(ConfigFile cfg)
        {
            // The key "Enabled" is also used in the general section. Because BepInEx keys entries
            // by section plus key, the two remain separate settings.
            MutationsEnabled = cfg.Bind(Sec7Mutation, "Enabled", true, Shared.Lang.T("변이 시스템 전체 켜기/끄기.", "Master on/off switch for the mutation system."));

            // Every individual mutation defaults to on.
            BerserkEnabled = cfg.Bind(Sec7Mutation, "(Berserk) Enabled", true, Shared.Lang.T("광폭 변이 켜기/끄기.", "Enable the Berserk mutation."));
            PiercingEnabled = cfg.Bind(Sec7Mutation, "(Piercing) Enabled", true, Shared.Lang.T("관통 변이 켜기/끄기.", "Enable the Piercing mutation."));
            SmashEnabled = cfg.Bind(Sec7Mutation, "(Smash) Enabled", true, Shared.Lang.T("강타 변이 켜기/끄기.", "Enable the Smash mutation."));
            ArmoredEnabled = cfg.Bind(Sec7Mutation, "(Armored) Enabled", true, Shared.Lang.T("장갑 변이 켜기/끄기.", "Enable the Armored mutation."));
            UndyingEnabled = cfg.Bind(Sec7Mutation, "(Undying) Enabled", true, Shared.Lang.T("불굴 변이 켜기/끄기.", "Enable the Undying mutation."));
            RegenerationEnabled = cfg.Bind(Sec7Mutation, "(Regeneration) Enabled", true, Shared.Lang.T("재생 변이 켜기/끄기.", "Enable the Regeneration mutation."));
            StealthEnabled = cfg.Bind(Sec7Mutation, "(Stealth) Enabled", true, Shared.Lang.T("은신 변이 켜기/끄기.", "Enable the Stealth mutation."));
            SwiftEnabled = cfg.Bind(Sec7Mutation, "(Swift) Enabled", true, Shared.Lang.T("신속 변이 켜기/끄기.", "Enable the Swift mutation."));
            GoldenEnabled = cfg.Bind(Sec7Mutation, "(Golden) Enabled", true, Shared.Lang.T("황금 변이 켜기/끄기.", "Enable the Golden mutation."));

            // With the defaults (5 base, 5 per star, 40 cap), the chance from the descriptions
            // grows in 5-point steps until it reaches 40.
            MutationBaseChance = cfg.Bind(Sec7Mutation, "Mutation Base Chance Percent", 5f, Shared.Lang.T("별 1개 이상 몬스터가 일반 변이를 받을 기본 확률(%, 황금 판정에는 적용 안 됨).", "Base percent chance for a starred monster to get a regular mutation (does not apply to the Golden roll)."));
            MutationChancePerStar = cfg.Bind(Sec7Mutation, "Mutation Chance Per Star Percent", 5f, Shared.Lang.T("별 1개당 추가되는 일반 변이 확률(%).", "Extra regular-mutation chance percent per star."));
            MutationChanceMax = cfg.Bind(Sec7Mutation, "Mutation Chance Max Percent", 40f, Shared.Lang.T("일반 변이 확률 상한(%).", "Upper cap on the regular-mutation chance (%)."));
            // Golden is rolled before the regular mutation, according to the description, and
            // defaults to 1%.
            GoldenChance = cfg.Bind(Sec7Mutation, "Golden Chance Percent", 1f, Shared.Lang.T("황금 변이 확률(%) — 일반 변이보다 먼저 판정하며, 별 수와 무관하게 고정값.", "Golden mutation chance percent — rolled before the regular mutation, fixed regardless of star count."));

            BerserkHpThresholdPercent = cfg.Bind(Sec7Mutation, "(Berserk) HP Threshold Percent", 50f, Shared.Lang.T("광폭 발동 체력 비율(%) 이하일 때 효과 발동.", "Berserk activates when health percentage is at or below this value."));
            BerserkDamageBonusPercent = cfg.Bind(Sec7Mutation, "(Berserk) Damage Bonus Percent", 40f, Shared.Lang.T("광폭 발동 중 데미지 증가율(%).", "Damage increase percent while Berserk is active."));
            // The description warns that this speeds up the whole Animator, so movement animations
            // speed up along with attacks.
            BerserkAttackSpeedBonusPercent = cfg.Bind(Sec7Mutation, "(Berserk) Attack Speed Bonus Percent", 25f, Shared.Lang.T("광폭 발동 중 공격 속도 증가율(%, Animator 재생 속도 전체에 적용됨 — 이동 애니메이션도 함께 빨라짐).", "Attack speed increase percent while Berserk is active (applied to overall Animator playback speed — movement animation speeds up too)."));

            PiercingIgnorePercent = cfg.Bind(Sec7Mutation, "(Piercing) Ignore Percent", 30f, Shared.Lang.T("관통 변이 몬스터의 공격이 무시하는 방어력/막기 수치 비율(%).", "Percent of armor/block power ignored by this monster's attacks when Piercing is active."));

            SmashKnockbackMultiplier = cfg.Bind(Sec7Mutation, "(Smash) Knockback Multiplier", 2.5f, Shared.Lang.T("강타 변이 공격의 넉백 배율.", "Knockback multiplier for Smash attacks."));
            SmashStaggerBonusPercent = cfg.Bind(Sec7Mutation, "(Smash) Stagger Bonus Percent", 100f, Shared.Lang.T("강타 변이 공격의 경직 피해 증가율(%).", "Stagger damage increase percent for Smash attacks."));

            ArmoredPhysicalReductionPercent = cfg.Bind(Sec7Mutation, "(Armored) Physical Damage Reduction Percent", 35f, Shared.Lang.T("장갑 변이가 받는 물리 피해(베기/관통/타격) 감소율(%).", "Physical damage (slash/pierce/blunt) reduction percent for Armored."));

            UndyingInvincibleSeconds = cfg.Bind(Sec7Mutation, "(Undying) Invincible Seconds", 2f, Shared.Lang.T("불굴 발동 후 무적 지속시간(초).", "Invincibility duration (seconds) after Undying triggers."));

            RegenPercentPerSecond = cfg.Bind(Sec7Mutation, "(Regeneration) Percent Per Second", 1f, Shared.Lang.T("재생 변이의 초당 체력 회복량(최대 체력 대비 %).", "Health regenerated per second as a percent of max health."));
            RegenPauseAfterHitSeconds = cfg.Bind(Sec7Mutation, "(Regeneration) Pause After Hit Seconds", 3f, Shared.Lang.T("피격 후 재생이 멈추는 시간(초).", "Seconds regeneration pauses after being hit."));

            StealthDelaySeconds = cfg.Bind(Sec7Mutation, "(Stealth) Delay Seconds", 5f, Shared.Lang.T("피해 없이 이 시간(초)이 지나면 은신을 시작한다.", "If no damage is taken for this many seconds, Stealth begins."));
            StealthDurationSeconds = cfg.Bind(Sec7Mutation, "(Stealth) Duration Seconds", 5f, Shared.Lang.T("은신이 유지되는 시간(초) — 지나면 자동으로 풀린다.", "How long (seconds) Stealth lasts before automatically ending."));
            StealthBreakDistance = cfg.Bind(Sec7Mutation, "(Stealth) Break Distance", 5f, Shared.Lang.T("은신 중 플레이어가 이 거리(m) 안으로 들어오면 즉시 해제된다.", "If a player comes within this distance (m) while Stealth is active, it ends immediately."));

            SwiftSpeedBonusPercent = cfg.Bind(Sec7Mutation, "(Swift) Speed Bonus Percent", 40f, Shared.Lang.T("신속 변이의 이동 속도(걷기/달리기/수영) 증가율(%).", "Movement speed (walk/run/swim) increase percent for Swift."));

            GoldenLootMultiplier = cfg.Bind(Sec7Mutation, "(Golden) Loot Multiplier", 3f, Shared.Lang.T("황금 변이의 추가 전리품 배율(별 배율과 곱해짐).", "Extra loot multiplier for Golden (multiplies with the star-based multiplier)."));
            // Defaults to 0, which means a fleeing Golden monster keeps its normal speed unless
            // the user raises this value.
            GoldenFleeSpeedBonusPercent = cfg.Bind(Sec7Mutation, "(Golden) Flee Speed Bonus Percent", 0f, Shared.Lang.T("황금 변이가 도망칠 때 이동 속도(걷기/달리기/수영) 증가율(%). 기본값 0 — 너무 빠르면 직접 조절.", "Movement speed (walk/run/swim) increase percent while Golden is fleeing. Default 0 — raise if it feels too fast/slow."));

            ShowMutationIcons = cfg.Bind(Sec7Mutation, "Show Mutation Icons", true, Shared.Lang.T("이름 앞에 변이 아이콘 표시 여부.", "Whether to show the mutation icon before the monster's name."));
            // Scale is limited to 0.3–3 times glyph height. The gap below is limited to 0–3 times
            // a base gap of 25% of glyph height.
            MutationIconScale = cfg.Bind(Sec7Mutation, "Mutation Icon Scale", 1f, new ConfigDescription(Shared.Lang.T("변이 아이콘 크기 — 이름 글자 높이 대비 배율(1.0 = 글자 높이와 동일).", "Mutation icon size — multiplier relative to the name text's rendered glyph height (1.0 = same as glyph height)."), new AcceptableValueRange<float>(0.3f, 3f)));
            MutationIconGap = cfg.Bind(Sec7Mutation, "Mutation Icon Gap", 1f, new ConfigDescription(Shared.Lang.T("아이콘과 이름 사이 간격 — 기준값(글자 높이의 25%, 띄어쓰기 한 칸 정도) 대비 배율.", "Gap between the icon and the name — multiplier relative to the base gap (25% of glyph height, roughly one space character)."), new AcceptableValueRange<float>(0f, 3f)));
            // Category colours: red for offensive, blue for defensive, green for movement, and
            // gold for special. Golden shares its gold with the first star tier.
            ColorOffensive = cfg.Bind(Sec7Mutation, "Color Offensive", "#FF3B30", Shared.Lang.T("공격형 변이(광폭/관통/강타) 아이콘 색.", "Icon color for offensive mutations (Berserk/Piercing/Smash)."));
            ColorDefensive = cfg.Bind(Sec7Mutation, "Color Defensive", "#3B82F6", Shared.Lang.T("방어형 변이(장갑/불굴/재생) 아이콘 색.", "Icon color for defensive mutations (Armored/Undying/Regeneration)."));
            ColorMovement = cfg.Bind(Sec7Mutation, "Color Movement", "#22C55E", Shared.Lang.T("이동형 변이(신속/은신) 아이콘 색.", "Icon color for movement mutations (Swift/Stealth)."));
            ColorSpecial = cfg.Bind(Sec7Mutation, "Color Special", "#FFD700", Shared.Lang.T("특수 변이(황금) 아이콘 색.", "Icon color for special mutations (Golden)."));
        }

        private static void BindDebug(ConfigFile cfg)
        {
            // Off by default. The description says it adds detailed logs of level decisions and
            // drop results.
            DebugLogging = cfg.Bind(Sec9Debug, "Debug Logging", false, Shared.Lang.T("켜면 레벨 결정·드롭 결과를 로그로 자세히 남긴다.", "If enabled, logs detailed level-decision and drop results."));
        }

        private static void BindMultiplayerScaling(ConfigFile cfg)
        {
            // On by default. The description says that turning it off leaves the engine's
            // player-count scaling completely untouched.
            MultiplayerScalingEnabled = cfg.Bind(Sec10Multiplayer, "Multiplayer Scaling Enabled", true,
                Shared.Lang.T("켜면 바닐라의 플레이어 수 기반 몬스터 체력/데미지 보정을 끄고 아래 설정으로 대신 계산한다. 끄면 이 모드는 전혀 관여하지 않고 바닐라 보정이 그대로 적용된다.", "If enabled, vanilla's player-count-based monster health/damage scaling is disabled and replaced by the settings below. If disabled, this mod does not interfere and vanilla scaling applies as-is."));
            // Defaults of 30% health and 4% damage per extra player. Health is described as
            // reduced incoming damage, not as a change to max health.
            HealthIncreasePerPlayerPercent = cfg.Bind(Sec10Multiplayer, "HP Increase Per Player Percent", 30f,
                Shared.Lang.T("추가 인원 1명당 몬스터 실질 체력 증가율(%) — 바닐라 기본값과 동일. 체력을 직접 바꾸지 않고 받는 피해를 줄이는 방식(바닐라와 동일)이라 인원이 바뀌어도 체력바가 튀지 않는다.", "Effective monster health increase percent per extra player — same as vanilla's default. Implemented as reduced incoming damage rather than an actual max-health change (same as vanilla), so the health bar doesn't jump when player count changes."));
            DamageIncreasePerPlayerPercent = cfg.Bind(Sec10Multiplayer, "Damage Increase Per Player Percent", 4f,
                Shared.Lang.T("추가 인원 1명당 몬스터가 플레이어에게 주는 데미지 증가율(%) — 바닐라 기본값과 동일.", "Monster-to-player damage increase percent per extra player — same as vanilla's default."));
            // Limited to 0–10000 m, where 0 counts players at any distance.
            PlayerCountRange = cfg.Bind(Sec10Multiplayer, "Player Count Range", 100f,
                new ConfigDescription(Shared.Lang.T("인원을 셀 범위(m) — 0이면 거리 무제한(월드 전체 인원).", "Range (m) within which players are counted — 0 means unlimited distance (all players in the world)."), new AcceptableValueRange<float>(0f, 10000f)));
            // Min and Max are each limited to 1–20 on their own. This class does not compare the
            // two values with each other.
            MinPlayerCount = cfg.Bind(Sec10Multiplayer, "Min Player Count", 1,
                new ConfigDescription(Shared.Lang.T("계산에 쓰이는 인원 수 하한.", "Lower bound on the player count used in the calculation."), new AcceptableValueRange<int>(1, 20)));
            MaxPlayerCount = cfg.Bind(Sec10Multiplayer, "Max Player Count", 5,
                new ConfigDescription(Shared.Lang.T("계산에 쓰이는 인원 수 상한.", "Upper bound on the player count used in the calculation."), new AcceptableValueRange<int>(1, 20)));
            // This value has no range, so it can be negative. Its description places the addition
            // before the min/max limits, so for example 1 real player plus 2 extra counts as 3
            // players, within the default 1–5.
            ExtraPlayerCount = cfg.Bind(Sec10Multiplayer, "Extra Player Count", 0,
                Shared.Lang.T("실제 인원에 더할 가상 인원(상한/하한 적용 전에 더해짐).", "Virtual player count added to the real count (added before the min/max clamp)."));
        }

        /// <summary>
        /// Also delegates to the two monster-group binders, so their settings end up in the same
        /// config file.
        /// </summary>
        private static void BindMonsterAI(ConfigFile cfg)
        {
            // The default lists only the plain Greydwarf. According to the description, the Elite
            // and Shaman variants are left out because they may share weapon data.
            GreydwarfRangePrefabs = cfg.Bind(Sec8MonsterAI, "Greydwarf Prefabs", "Greydwarf",
                Shared.Lang.T("근접/돌던지기 거리 기반 선택 대상 프리팹 이름(쉼표 구분). Greydwarf_Elite/Greydwarf_Shaman은 같은 무기를 공유할 가능성이 있어 기본값에서 제외.", "Comma-separated prefab names for distance-based melee/throw selection. Greydwarf_Elite/Greydwarf_Shaman excluded by default — they may share the same weapon data."));
            GreydwarfMeleeRange = cfg.Bind(Sec8MonsterAI, "Greydwarf Melee Range", 2f,
                Shared.Lang.T("근접 공격 사거리(m) — 이 거리 안이면 근접만, 밖이면 돌던지기만 사용(바닐라 SharedData 기본값 2m 추정).", "Melee attack range (m) — within this range only melee is used, beyond it only the throw attack (vanilla SharedData default assumed 2m)."));
            // Default 0.3 cuts the rolled wait time to 30% for small-monster groups. The per-star
            // attack-frequency bonus is applied after this multiplier, according to the
            // description.
            SmallAttackIntervalMultiplier = cfg.Bind(Sec8MonsterAI, "Small Attack Interval Multiplier", 0.3f,
                Shared.Lang.T("소형몹 그룹의 공격 후 대기시간(Attack Interval Min/Max)에 공통으로 곱하는 배율. 0.3=지금 굴린 대기시간의 30%만 기다림. 별당 공격 빈도 보정은 이 배율이 적용된 뒤에 추가로 적용됨.", "Multiplier applied to all small-monster-group Attack Interval Min/Max rolls. 0.3 = wait only 30% of the rolled time. The per-star attack-frequency bonus is applied on top of this."));
            TrollRockSpeedPercent = cfg.Bind(Sec8MonsterAI, "Troll Rock Speed Percent", 50f,
                Shared.Lang.T("트롤 돌던지기의 수평 속도 배율(%) — 거리 기반 조준 공식의 기준 수평속도에 곱해짐.", "Horizontal speed multiplier (%) for the troll rock throw — multiplies the base horizontal speed in the distance-based aiming formula."));
            // When aiming is off, only the projectile speed changes and the original arc is kept,
            // as described.
            TrollRockAimAtTarget = cfg.Bind(Sec8MonsterAI, "Troll Rock Aim At Target", true,
                Shared.Lang.T("켜면 타겟까지의 거리를 계산해 항상 정확히 맞도록 조준(꺼지면 기존 방식처럼 속도만 올리고 궤적은 그대로 유지).", "If enabled, aims precisely at the target using distance-based calculation (if disabled, only speeds up the projectile while keeping the original trajectory shape)."));
            TrollRockMaxAimRange = cfg.Bind(Sec8MonsterAI, "Troll Rock Max Aim Range", 40f,
                Shared.Lang.T("이 거리(m)보다 멀면 최대 거리까지만 조준해서 던짐.", "If the target is farther than this (m), aim only up to this maximum distance."));
            TrollRockAoeRadius = cfg.Bind(Sec8MonsterAI, "Troll Rock AOE Radius", 3.5f,
                Shared.Lang.T("트롤 돌 투사체의 폭발 판정 범위(m).", "Explosion hit radius (m) for the troll rock projectile."));
            GammeltrollTreeSpeedPercent = cfg.Bind(Sec8MonsterAI, "Gammeltroll Tree Speed Percent", 50f,
                Shared.Lang.T("감멜트롤 나무던지기의 수평 속도 배율(%).", "Horizontal speed multiplier (%) for the gammeltroll tree throw."));
            GammeltrollTreeAimAtTarget = cfg.Bind(Sec8MonsterAI, "Gammeltroll Tree Aim At Target", true,
                Shared.Lang.T("켜면 거리 기반으로 정확히 조준(꺼지면 속도만 변경).", "If enabled, aims precisely using distance-based calculation (if disabled, only changes speed)."));
            GammeltrollTreeMaxAimRange = cfg.Bind(Sec8MonsterAI, "Gammeltroll Tree Max Aim Range", 40f,
                Shared.Lang.T("이 거리(m)보다 멀면 최대 거리까지만 조준.", "If farther than this (m), aim only up to this maximum distance."));
            GammeltrollTreeAoeRadius = cfg.Bind(Sec8MonsterAI, "Gammeltroll Tree AOE Radius", 3.5f,
                Shared.Lang.T("감멜트롤 나무 투사체의 폭발 판정 범위(m) — 바닐라 값 미확인, Troll Rock과 동일값으로 기본 설정.", "Explosion hit radius (m) for the gammeltroll tree projectile — vanilla value unconfirmed, defaults to the same as Troll Rock."));

            // These run last inside BindMonsterAI, so every setting they bind exists only after
            // Bind has completed.
            BigMonsterGroupsConfigBinder.Bind(cfg);
            SmallMonsterGroupsConfigBinder.Bind(cfg);
        }
    }
}
