/*
 * Adds three console commands for inspecting and testing elite monsters, created inside a Harmony
 * postfix so they exist once the game terminal has initialized. Two commands read creatures. One
 * picks the nearest non-player character and prints its stars, mutation, stat and speed
 * multipliers and pattern group. The other lists the attacks of that creature or of a named
 * prefab. The third instantiates a prefab in front of the local player, writes the requested stars
 * and mutation into its ZDO through EliteZdo, and sets its level to stars plus one.
 */
using System.Linq;
using EliteLevels.AI;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Stats;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Shared;

/// <summary>
/// <b>[Debug console commands — registered by a Harmony postfix on <c>Terminal.InitTerminal</c>]</b>
/// <br/><br/>
/// <list type="bullet">
/// <item><b>'elitelevels_mutation'</b> — prints the nearest monster's prefab name, distance,
/// stars and mutation, plus its health/damage multipliers, move/attack frequency bonuses
/// and attack pattern group.</item>
/// <item><b>'elitelevels_spawn'</b> (cheat) — spawns a prefab a few meters in front of the
/// player and writes the given stars/mutation onto its ZDO. The mutation name is parsed
/// by <c>MutationHelper.TryParseName</c>.</item>
/// <item><b>'elitelevels_attacks'</b> — lists the attacks of the nearest creature (or a given
/// prefab / group label): inventory items and the unarmed weapon, with animation, type,
/// interval, range and the matched big-monster config bucket.</item>
/// </list>
/// </summary>
[HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
internal static class EliteDebugCommandsPatch
{
    [HarmonyPostfix]
    public static void Postfix()
    {
        // All three registrations share one try, so an exception in an earlier one skips the later
        // ones. Only the error is logged, and terminal setup carries on.
        try
        {
            RegisterMutationInfoCommand();
            RegisterSpawnCommand();
            RegisterAttacksCommand();
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"[EliteLevels:디버그명령등록 실패] {e}");
        }
    }

    private static void RegisterMutationInfoCommand()
    {
        // Constructing the ConsoleCommand is what registers it with the terminal, so the instance
        // is not kept. With isCheat false it can be used without cheats being enabled.
        new Terminal.ConsoleCommand(
            "elitelevels_mutation",
            "elitelevels_mutation — 가장 가까운 몬스터의 별/변이를 출력.",
            args =>
            {
                var player = Player.m_localPlayer;
                if (!player) { args.Context.AddString("[elitelevels_mutation] 플레이어를 찾을 수 없음."); return; }
                // Sorts every loaded non-player character by distance to the player and takes the
                // closest. FirstOrDefault yields null when there is none, which the next check
                // handles.
                var c = Character.GetAllCharacters()
                    .Where(c => c != null && !c.IsPlayer())
                    .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position))
                    .FirstOrDefault();
                if (c == null) { args.Context.AddString("[elitelevels_mutation] 주변에 몬스터가 없음."); return; }

                // Level 1 is an unstarred creature, so stars are the level minus one. The spawn
                // command sets the level to stars + 1 to keep the two values in line.
                var stars = c.GetLevel() - 1;
                var mutation = MutationHelper.GetMutation(c);
                var distance = Vector3.Distance(c.transform.position, player.transform.position);
                var line = $"[EliteLevels] 대상={Utils.GetPrefabName(c.gameObject)} 거리={distance:F1}m " +
                           $"별={stars} 변이={MutationHelper.GetDisplayName(mutation)}";
                args.Context.AddString(line);
                Plugin.Log.LogInfo(line);

                // 스탯 배율 — 이름표만으로는 '실제로 센지' 체감이 안 되므로
                // 별 개수 기준 최종 배율을 함께 출력한다.
                var baseHp = EliteLevelsConfig.BaseHealthPercent.Value / 100f;
                // Example: BaseHealthPercent 100 and HealthPerStarPercent 50 at 2 stars give
                // baseHp 1.00 and starHp 1 + 2 × 0.5 = 2.00, so 2.00x is printed. These values
                // come from config and the star count, not from the creature's live stats.
                var starHp = 1f + stars * (EliteLevelsConfig.HealthPerStarPercent.Value / 100f);
                var baseDmg = EliteLevelsConfig.BaseDamagePercent.Value / 100f;
                var starDmg = 1f + stars * (EliteLevelsConfig.DamagePerStarPercent.Value / 100f);
                var statLine = $"[EliteLevels] 기본체력배율={baseHp:F2}x 기본데미지배율={baseDmg:F2}x " +
                               $"최종체력배율={baseHp * starHp:F2}x 최종데미지배율={baseDmg * starDmg:F2}x";
                args.Context.AddString(statLine);
                Plugin.Log.LogInfo(statLine);

                // 이동/공격 배율 — EliteSpeedApplier/EliteAttackFrequencyApplier의
                // 별별 수치와 소속 패턴 그룹을 함께 출력한다.
                var movePercent = EliteSpeedApplier.ComputeStarPercent(stars);
                var attackPercent = EliteAttackFrequencyApplier.ComputePercent(stars);
                // Big groups are checked first, so a creature found in both a big and a small
                // group is reported as big only.
                var bigGroup = BigMonsterGroups.FindGroupFor(c);
                var smallGroup = SmallMonsterGroups.FindGroupFor(c);
                var groupText = bigGroup != null ? $"대형/{bigGroup.Group}"
                                : smallGroup != null ? $"소형/{smallGroup.Group}"
                                : "없음";
                var speedLine = $"[EliteLevels] 이동속도배율=+{movePercent:F1}% 공격빈도배율=+{attackPercent:F1}% " +
                                $"공격패턴그룹={groupText}";
                args.Context.AddString(speedLine);
                Plugin.Log.LogInfo(speedLine);
            },
            isCheat: false);
    }

    private static void RegisterSpawnCommand()
    {
        new Terminal.ConsoleCommand(
            "elitelevels_spawn",
            "elitelevels_spawn [프리팹] [별] [변이] — 지정한 별/변이를 가진 몬스터를 앞에 소환(테스트용).",
            args =>
            {
                var player = Player.m_localPlayer;
                if (!player) { args.Context.AddString("[elitelevels_spawn] 플레이어를 찾을 수 없음."); return; }
                // Args[0] is the command name itself, so at least two entries are needed before a
                // prefab name is present.
                if (args.Args.Length < 2)
                {
                    args.Context.AddString("[elitelevels_spawn] 사용법: elitelevels_spawn <프리팹> [별] [변이]");
                    return;
                }

                string prefabName = args.Args[1];
                // Stars default to 1 when omitted or not a number, and negative numbers are
                // clamped to 0.
                int stars = 1;
                if (args.Args.Length >= 3 && int.TryParse(args.Args[2], out var parsedStars))
                    stars = Mathf.Max(0, parsedStars);
                MutationType mutation = MutationType.None;
                // With no fourth argument the mutation stays None. An unknown name stops the
                // command before anything is spawned.
                if (args.Args.Length >= 4 && !MutationHelper.TryParseName(args.Args[3], out mutation))
                {
                    args.Context.AddString($"[elitelevels_spawn] 알 수 없는 변이 이름: '{args.Args[3]}'");
                    return;
                }

                // The prefab is looked up before instantiation, so an unknown name spawns nothing.
                var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
                if (prefab == null)
                {
                    args.Context.AddString($"[elitelevels_spawn] 프리팹을 찾을 수 없음: '{prefabName}'");
                    return;
                }

                // Places the creature three meters along the player's facing and half a meter up.
                var spawnPos = player.transform.position + player.transform.forward * 3f + Vector3.up * 0.5f;
                var go = Object.Instantiate(prefab, spawnPos, Quaternion.identity);
                var character = go.GetComponent<Character>();
                var nview = go.GetComponent<ZNetView>();
                // The object has already been instantiated here. A prefab lacking Character or a
                // valid ZNetView therefore stays in the world without stars or mutation, as the
                // message says.
                if (character == null || nview == null || !nview.IsValid())
                {
                    args.Context.AddString($"[elitelevels_spawn] '{prefabName}'은(는) Character/ZNetView가 없어 별·변이를 적용할 수 없음(소환만 됨).");
                    return;
                }

                // 별/변이 ZDO 부여.
                var zdo = nview.GetZDO();
                // Writes stars and mutation directly, without the eligibility checks or rolls, so
                // any spawned creature can be given any combination.
                EliteZdo.SetStars(zdo, stars);
                EliteZdo.SetMutation(zdo, (int)mutation);

                // 레벨 쪽도 맞춰둔다.
                character.SetLevel(stars + 1);

                var line = $"[EliteLevels] 소환 완료 — {prefabName}, 별={stars}, 변이={MutationHelper.GetDisplayName(mutation)}";
                args.Context.AddString(line);
                Plugin.Log.LogInfo(line);
            },
            isCheat: true);
    }

    /// <summary>
    /// <b>'elitelevels_attacks' — dumps a creature's attack list (inventory</b>
    /// <b>items plus the unarmed weapon) with each attack's animation, type,</b>
    /// <b>interval and range, and reports which configured big-monster bucket</b>
    /// <b>(throw / melee / a specific animation name) it matches.</b>
    /// </summary>
    private static void RegisterAttacksCommand()
    {
        new Terminal.ConsoleCommand(
            "elitelevels_attacks",
            "elitelevels_attacks [프리팹] — 공격 아이템/애니메이션/대기시간/사거리와 매칭된 설정 그룹을 출력.",
            args =>
            {
                var player = Player.m_localPlayer;
                if (!player) { args.Context.AddString("[elitelevels_attacks] 플레이어를 찾을 수 없음."); return; }

                Character target;
                Humanoid humanoid;
                // With an argument, the prefab asset from ZNetScene is inspected instead of a live
                // creature, so the player's position plays no part.
                if (args.Args.Length >= 2)
                {
                    // 인자로 프리팹·그룹명을 지정하면 그 몬스터의 설정만 출력.
                    var prefabInput = ResolvePrefabName(args.Args[1]);
                    var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabInput) : null;
                    if (prefab == null)
                    {
                        args.Context.AddString($"[elitelevels_attacks] 프리팹을 찾을 수 없음: '{args.Args[1]}' (해석된 이름: '{prefabInput}')");
                        return;
                    }
                    target = prefab.GetComponent<Character>();
                    humanoid = prefab.GetComponent<Humanoid>();
                }
                else
                {
                    target = Character.GetAllCharacters()
                        .Where(c => c != null && !c.IsPlayer())
                        .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position))
                        .FirstOrDefault();
                    // The nearest character may itself be a Humanoid or carry one as a separate
                    // component. If neither is found, the check below ends the command.
                    humanoid = target as Humanoid ?? target?.GetComponent<Humanoid>();
                }

                if (target == null || humanoid == null)
                {
                    args.Context.AddString("[elitelevels_attacks] 대상(또는 Humanoid 컴포넌트)을 찾을 수 없음.");
                    return;
                }

                var prefabName = Utils.GetPrefabName(target.gameObject);
                var bigGroup = AI.BigMonsterGroups.FindGroupFor(target);
                var smallGroup = AI.SmallMonsterGroups.FindGroupFor(target);
                args.Context.AddString($"[elitelevels_attacks] 대상={prefabName} " +
                                    $"그룹={(bigGroup != null ? "대형/" + bigGroup.Group : smallGroup != null ? "소형/" + smallGroup.Group : "없음")}");

                // The unarmed weapon is appended after the inventory items, so it is always listed
                // last.
                var candidates = new System.Collections.Generic.List<ItemDrop.ItemData>();
                var inventory = humanoid.GetInventory();
                if (inventory != null) candidates.AddRange(inventory.GetAllItems());
                if (humanoid.m_unarmedWeapon != null) candidates.Add(humanoid.m_unarmedWeapon.m_itemData);

                foreach (var item in candidates)
                {
                    // Items with no shared data or no attack are skipped without output.
                    var attack = item?.m_shared?.m_attack;
                    if (attack == null) continue;
                    var anim = attack.m_attackAnimation ?? "";
                    var matched = "매칭안됨";
                    // Bucket matching applies only to big groups, so small-group and ungrouped
                    // creatures always show 매칭안됨. A projectile attack goes to the throw bucket
                    // only when the group has a ThrowEntry. Otherwise a ThrowBucketOnly group puts
                    // every attack in the melee bucket. Only after both checks is the animation
                    // name, empty string if null, looked up in the group's Attacks table.
                    if (bigGroup != null)
                    {
                        if (attack.m_attackType == Attack.AttackType.Projectile && bigGroup.ThrowEntry != null)
                            matched = "Throw(발사체버킷)";
                        else if (bigGroup.ThrowBucketOnly)
                            matched = "Melee(근접버킷)";
                        else if (bigGroup.Attacks.ContainsKey(anim))
                            matched = anim;
                    }
                    var line = $"  아이템={item.m_shared.m_name} 애니메이션={anim} " +
                               $"타입={attack.m_attackType} 간격={item.m_shared.m_aiAttackInterval:0.##}s " +
                               $"사거리={item.m_shared.m_aiAttackRange:0.##}/{item.m_shared.m_aiAttackRangeMin:0.##} " +
                               $"매칭={matched}";
                    args.Context.AddString(line);
                    Plugin.Log.LogInfo($"[EliteLevels:attacks] {line}");
                }
            },
            isCheat: false);
    }

    /// <summary>
    /// <b>섹션 라벨, 설정 라벨, 프리팹 이름을 모두 허용해 실제 GetPrefab</b>
    /// <b>조회에는 항상 프리팹 이름만 쓰도록 대형 몬스터 기본값 테이블에서</b>
    /// <b>역조회한다(첫 번째 기본 프리팹).</b>
    /// </summary>
    private static string ResolvePrefabName(string input)
    {
        // Compares the input case-insensitively with each default's section and config label, and
        // the first matching default wins. Example: a DefaultPrefabs value of "X, Y" resolves to
        // "X". With no match, the input is returned unchanged and used as a prefab name.
        foreach (var def in AI.BigMonsterGroups.Defaults)
        {
            if (string.Equals(input, def.SectionLabel, System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(input, def.ConfigLabel, System.StringComparison.OrdinalIgnoreCase))
            {
                return def.DefaultPrefabs.Split(',')[0].Trim();
            }
        }
        return input;
    }
}
