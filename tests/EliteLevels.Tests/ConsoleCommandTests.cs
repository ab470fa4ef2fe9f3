/*
 * Drives the mod's console commands through TestHost.Run and compares the exact lines they print.
 * elitelevels_info reports the world-level mode, defeated bosses, per-biome star distributions and
 * mutation chances. elitelevels_mutation reports the nearest creature's stars and multipliers, and
 * elitelevels_spawn spawns a creature with stars and a mutation behind the cheat gate.
 * elitelevels_attacks shows how a Humanoid's weapons are matched to attack buckets. Every test
 * starts with TestHost.ClearCreatures, so the nearest creature a command picks is only what that
 * test placed. Changes to the player, global keys or config are undone in finally blocks or using
 * scopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EliteLevels.Config;
using EliteLevels.Example;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using UnityEngine;
using Xunit;

namespace EliteLevels.Tests
{
    public class ConsoleCommandTests
    {
        /// <summary>
        /// Frost troll prefab, built on first use and shared by later tests. Its slam is expected
        /// to land in the generic melee bucket and its throw in the projectile bucket, unlike the
        /// Troll's direct animation matches.
        /// </summary>
        private static readonly Lazy<GameObject> s_trollFrost = new Lazy<GameObject>(() =>
        {
            Humanoid frost = GameHost.Creature<Humanoid>("TrollFrost", "Frost Troll", 600f);
            frost.m_defaultItems = new[]
            {
                GameHost.Weapon("frost_slam", "attack", 3f, 4f, 0f),
                GameHost.Weapon("frost_throw", "throw", 4f, 30f, 8f, GameHost.Prefab("FrostRock", typeof(Projectile))),
            };
            return frost.gameObject;
        });

        /// <summary>
        /// Every character except players; tests use it to prove that a command spawned nothing or
        /// exactly one creature, in spawn order.
        /// </summary>
        private static List<Character> Creatures() => Character.GetAllCharacters().Where(c => !c.IsPlayer()).ToList();

        [Fact]
        public void InfoPrintsTheModeBossKeysEveryBiomeAndTheMutationChances()
        {
            TestHost.ClearCreatures();
            var lines = TestHost.Run("elitelevels_info");

            // Twelve lines: the mode and boss-count line, the seen-key line, one line for each of
            // the nine biomes, then the mutation line.
            Assert.Equal(12, lines.Count);
            Assert.Equal("[EliteLevels] 월드레벨모드=Distance 처치보스=0", lines[0]);
            Assert.Equal("[EliteLevels] 센 키 목록: (없음)", lines[1]);
            Assert.Equal("[EliteLevels] 바이옴=Meadows 월드레벨=0 별범위=[0~1] 분포: 0성=88.0% 1성=12.0%", lines[2]);
            Assert.Equal(new[] { "Meadows", "BlackForest", "Swamp", "Mountain", "Plains", "Ocean", "Mistlands", "AshLands", "DeepNorth" },
                lines.Skip(2).Take(9).Select(l => l.Split(' ')[1].Substring("바이옴=".Length)));
            Assert.Equal("[EliteLevels] 황금확률=1.0% 일반변이확률(별1개 기준)=10.0% " +
                         "켜진변이=[Golden, Berserk, Piercing, Smash, Armored, Undying, Regeneration, Stealth, Swift]", lines[11]);
        }

        [Fact]
        public void InfoCountsDefeatedKeysAndUsesTheCurrentBiomesMinimumAndEnabledMutations()
        {
            TestHost.ClearCreatures();
            Vector3 home = TestHost.Player.transform.position;
            // KilledTroll is a control key: it must neither raise the defeated-boss count nor
            // appear in the seen-key list, which holds only the two boss keys.
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            ZoneSystem.instance.SetGlobalKey("defeated_gdking");
            ZoneSystem.instance.SetGlobalKey("KilledTroll");
            try
            {
                TestHost.Player.transform.position = new Vector3(0f, 0f, 4500f); // Plains: [2~3]
                List<string> lines;
                // Disabling Smash for this one call drops it from the enabled-mutation list on the
                // last line and leaves the other types listed.
                using (TestHost.Set(EliteLevelsConfig.SmashEnabled, false))
                    lines = TestHost.Run("elitelevels_info");

                Assert.Equal("[EliteLevels] 월드레벨모드=Distance 처치보스=2", lines[0]);
                Assert.StartsWith("[EliteLevels] 센 키 목록: ", lines[1]);
                // The key list is joined with ", " in no fixed order, so it is split and sorted
                // before comparing.
                Assert.Equal(new[] { "defeated_eikthyr", "defeated_gdking" },
                    lines[1].Substring("[EliteLevels] 센 키 목록: ".Length).Split(", ").OrderBy(k => k));
                // At the Plains position the general mutation chance is quoted for two stars,
                // where the starting position quotes it for one.
                Assert.Equal("[EliteLevels] 황금확률=1.0% 일반변이확률(별2개 기준)=15.0% " +
                             "켜진변이=[Golden, Berserk, Piercing, Armored, Undying, Regeneration, Stealth, Swift]", lines[11]);

                // With the whole mutation system off, the last line becomes a single notice
                // instead of the chance line.
                using (TestHost.Set(EliteLevelsConfig.MutationsEnabled, false))
                    Assert.Equal("[EliteLevels] 변이 시스템 꺼짐.", TestHost.Run("elitelevels_info").Last());
            }
            finally
            {
                TestHost.Player.transform.position = home;
                // KilledTroll is removed as well, so other tests start with no global keys from
                // here.
                foreach (string key in new[] { "defeated_eikthyr", "defeated_gdking", "KilledTroll" })
                    ZoneSystem.instance.RemoveGlobalKey(key);
            }
        }

        [Fact]
        public void EveryCommandSaysSoWhenThereIsNoLocalPlayer()
        {
            TestHost.ClearCreatures();
            Player player = Player.m_localPlayer;
            // Cheats are on so elitelevels_spawn reaches its player check instead of stopping at
            // the cheat gate.
            using (TestHost.Cheats(true))
            {
                try
                {
                    // Clearing the static local player sends each command into its missing-player
                    // branch. It is restored in finally because every other test needs it.
                    Player.m_localPlayer = null;
                    Assert.Equal(new[] { "[elitelevels_info] 플레이어를 찾을 수 없음." }, TestHost.Run("elitelevels_info"));
                    Assert.Equal(new[] { "[elitelevels_mutation] 플레이어를 찾을 수 없음." }, TestHost.Run("elitelevels_mutation"));
                    Assert.Equal(new[] { "[elitelevels_spawn] 플레이어를 찾을 수 없음." }, TestHost.Run("elitelevels_spawn Troll"));
                    Assert.Equal(new[] { "[elitelevels_attacks] 플레이어를 찾을 수 없음." }, TestHost.Run("elitelevels_attacks"));
                }
                finally { Player.m_localPlayer = player; }
            }
            // The spawn command must stop before creating anything when there is no player.
            Assert.Empty(Creatures());
        }

        [Fact]
        public void MutationReportsTheNearestCreaturesStarsMutationMultipliersAndGroup()
        {
            TestHost.ClearCreatures();
            // The boar is farther away than the Greydwarf, so the report has to choose by
            // distance, not by spawn order.
            TestHost.Elite<Character>("Boar", new Vector3(0f, 0f, 8f), 0, MutationType.None);
            TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 2, MutationType.Berserk);

            // For a two-star Berserk Greydwarf the base multipliers stay at 1.00x, while the final
            // ones are 3.00x health and 2.00x damage. Speed gains +6% and attack frequency +10%.
            Assert.Equal(new[]
            {
                "[EliteLevels] 대상=Greydwarf 거리=4.0m 별=2 변이=Berserk",
                "[EliteLevels] 기본체력배율=1.00x 기본데미지배율=1.00x 최종체력배율=3.00x 최종데미지배율=2.00x",
                "[EliteLevels] 이동속도배율=+6.0% 공격빈도배율=+10.0% 공격패턴그룹=소형/Greydwarf",
            }, TestHost.Run("elitelevels_mutation"));
        }

        [Fact]
        public void MutationNamesABigGroupNoGroupOrNoCreature()
        {
            TestHost.ClearCreatures();
            Assert.Equal(new[] { "[elitelevels_mutation] 주변에 몬스터가 없음." }, TestHost.Run("elitelevels_mutation"));

            // Eikthyr belongs to no attack-pattern group, so the third line ends with the no-group
            // value.
            TestHost.Elite<Character>("Eikthyr", new Vector3(0f, 0f, 6f), 0, MutationType.None);
            Assert.EndsWith("공격패턴그룹=없음", TestHost.Run("elitelevels_mutation")[2]);

            // The troll at 5 m is nearer than Eikthyr at 6 m, so it becomes the target and reports
            // the big-creature group.
            TestHost.Elite<Humanoid>("Troll", new Vector3(0f, 0f, 5f), 1, MutationType.None);
            Assert.EndsWith("공격패턴그룹=대형/Troll", TestHost.Run("elitelevels_mutation")[2]);
        }

        [Fact]
        public void SpawnIsACheatThatPutsTheCreatureAheadWithItsStarsAndMutation()
        {
            TestHost.ClearCreatures();
            Vector3 facing = TestHost.Player.transform.forward;
            try
            {
                // Facing +X makes the spawn point predictable: the troll is expected at (3, 0.5,
                // 0).
                TestHost.Player.transform.forward = new Vector3(1f, 0f, 0f);
                // With cheats off the game's own cheat message is printed and no creature is
                // created.
                using (TestHost.Cheats(false))
                    Assert.Equal(new[] { "'elitelevels_spawn' is a cheat command: type 'devcommands' first." }, TestHost.Run("elitelevels_spawn Troll 3 golden"));
                Assert.Empty(Creatures());

                using (TestHost.Cheats(true))
                    Assert.Equal(new[] { "[EliteLevels] 소환 완료 — Troll, 별=3, 변이=Golden" }, TestHost.Run("elitelevels_spawn Troll 3 golden"));
            }
            finally { TestHost.Player.transform.forward = facing; }

            Character troll = Assert.Single(Creatures());
            Assert.Equal("Troll", Utils.GetPrefabName(troll.gameObject));
            Assert.Equal(new Vector3(3f, 0.5f, 0f), troll.transform.position);
            // The level is stars plus one, so three stars give level 4; the stars and mutation are
            // also read back from the ZDO.
            Assert.Equal(4, troll.GetLevel());
            ZDO zdo = troll.GetComponent<ZNetView>().GetZDO();
            Assert.Equal(3, EliteZdo.GetStarsOrFallback(zdo, -1));
            Assert.Equal((int)MutationType.Golden, EliteZdo.GetMutationOrNone(zdo));
            Assert.StartsWith("[EliteLevels] 대상=Troll 거리=3.0m 별=3 변이=Golden", TestHost.Run("elitelevels_mutation")[0]);
        }

        [Fact]
        public void SpawnDefaultsToOneStarClampsNegativeStarsAndReadsMutationNamesInEitherLanguage()
        {
            TestHost.ClearCreatures();
            using (TestHost.Cheats(true))
            {
                // No star argument means one star, and -2 is clamped to zero. A non-numeric star
                // argument such as many falls back to one star. Mutation names match in Korean or
                // English regardless of letter case.
                Assert.Equal("[EliteLevels] 소환 완료 — Boar, 별=1, 변이=None", TestHost.Run("elitelevels_spawn Boar").Single());
                Assert.Equal("[EliteLevels] 소환 완료 — Boar, 별=0, 변이=Armored", TestHost.Run("elitelevels_spawn Boar -2 장갑").Single());
                Assert.Equal("[EliteLevels] 소환 완료 — Boar, 별=1, 변이=Swift", TestHost.Run("elitelevels_spawn Boar many SwIfT").Single());
            }
            // Levels are stars plus one in spawn order: 1, 0 and 1 stars give 2, 1 and 2.
            Assert.Equal(new[] { 2, 1, 2 }, Creatures().Select(c => c.GetLevel()));
            Assert.Equal(new[] { MutationType.None, MutationType.Armored, MutationType.Swift }, Creatures().Select(MutationHelper.GetMutation));
        }

        [Fact]
        public void SpawnExplainsAMissingPrefabArgumentAnUnknownPrefabOrMutationAndAPrefabThatIsNoCreature()
        {
            TestHost.ClearCreatures();
            using (TestHost.Cheats(true))
            {
                // Each malformed call prints one usage or error line. The unknown mutation is
                // rejected before the troll is spawned, as the empty creature list proves.
                Assert.Equal(new[] { "[elitelevels_spawn] 사용법: elitelevels_spawn <프리팹> [별] [변이]" }, TestHost.Run("elitelevels_spawn"));
                Assert.Equal(new[] { "[elitelevels_spawn] 프리팹을 찾을 수 없음: 'Nope'" }, TestHost.Run("elitelevels_spawn Nope"));
                Assert.Equal(new[] { "[elitelevels_spawn] 알 수 없는 변이 이름: 'foo'" }, TestHost.Run("elitelevels_spawn Troll 2 foo"));
                Assert.Empty(Creatures());
                // A prefab without Character or ZNetView is still spawned, but the command reports
                // that stars and mutation could not be applied.
                Assert.Equal(new[] { "[elitelevels_spawn] 'GreydwarfStone'은(는) Character/ZNetView가 없어 별·변이를 적용할 수 없음(소환만 됨)." },
                    TestHost.Run("elitelevels_spawn GreydwarfStone 2"));
            }
        }

        [Fact]
        public void AttacksListsTheNearestCreaturesInventoryThenUnarmedWeaponWithTheirBuckets()
        {
            TestHost.ClearCreatures();
            // Entries come from the troll's inventory first, then its unarmed punch. The throw
            // matches the projectile bucket, while the other two match their animation names
            // directly.
            TestHost.Elite<Humanoid>("Troll", new Vector3(0f, 0f, 5f), 1, MutationType.None);

            Assert.Equal(new[]
            {
                "[elitelevels_attacks] 대상=Troll 그룹=대형/Troll",
                "  아이템=troll_groundslam 애니메이션=attack 타입=Horizontal 간격=3s 사거리=4/0 매칭=attack",
                "  아이템=troll_throw 애니메이션=throw 타입=Projectile 간격=4s 사거리=30/8 매칭=Throw(발사체버킷)",
                "  아이템=troll_punch 애니메이션=punch 타입=Horizontal 간격=2s 사거리=3/0 매칭=punch",
            }, TestHost.Run("elitelevels_attacks"));
        }

        [Fact]
        public void AttacksResolveGroupLabelsToAPrefabAndPutThrowOnlyAndSmallGroupsInTheirBuckets()
        {
            TestHost.ClearCreatures();
            // A Korean group label resolves to the Troll prefab, and inspecting the prefab instead
            // of a live creature lists only the unarmed punch.
            Assert.Equal(new[]
            {
                "[elitelevels_attacks] 대상=Troll 그룹=대형/Troll",
                "  아이템=troll_punch 애니메이션=punch 타입=Horizontal 간격=2s 사거리=3/0 매칭=punch",
            }, TestHost.Run("elitelevels_attacks 트롤"));
            // An unknown name is reported together with what it resolved to, here bear to Bjorn,
            // for which no prefab exists.
            Assert.Equal(new[] { "[elitelevels_attacks] 프리팹을 찾을 수 없음: 'bear' (해석된 이름: 'Bjorn')" }, TestHost.Run("elitelevels_attacks bear"));

            UnityEngine.Object.Instantiate(s_trollFrost.Value, new Vector3(0f, 0f, 5f), Quaternion.identity);
            Assert.Equal(new[]
            {
                "[elitelevels_attacks] 대상=TrollFrost 그룹=대형/TrollFrost",
                "  아이템=frost_slam 애니메이션=attack 타입=Horizontal 간격=3s 사거리=4/0 매칭=Melee(근접버킷)",
                "  아이템=frost_throw 애니메이션=throw 타입=Projectile 간격=4s 사거리=30/8 매칭=Throw(발사체버킷)",
            }, TestHost.Run("elitelevels_attacks"));

            TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 2f), 1, MutationType.None);
            var small = TestHost.Run("elitelevels_attacks");
            Assert.Equal("[elitelevels_attacks] 대상=Greydwarf 그룹=소형/Greydwarf", small[0]);
            // For a small-group creature the last field of each weapon line is the unmatched
            // marker.
            Assert.Equal(new[] { "매칭=매칭안됨", "매칭=매칭안됨" }, small.Skip(1).Select(l => l.Substring(l.LastIndexOf(' ') + 1)));
        }

        [Fact]
        public void AttacksSayWhenNoCreatureNoHumanoidOrNoPrefabIsFound()
        {
            TestHost.ClearCreatures();
            // One message covers no creature nearby, a Boar prefab without a Humanoid component,
            // and a nearby Boar, which is a Character but not a Humanoid.
            const string none = "[elitelevels_attacks] 대상(또는 Humanoid 컴포넌트)을 찾을 수 없음.";
            Assert.Equal(new[] { none }, TestHost.Run("elitelevels_attacks"));
            Assert.Equal(new[] { none }, TestHost.Run("elitelevels_attacks Boar"));
            // An unknown prefab name resolves to itself and is reported as not found.
            Assert.Equal(new[] { "[elitelevels_attacks] 프리팹을 찾을 수 없음: 'Nope' (해석된 이름: 'Nope')" }, TestHost.Run("elitelevels_attacks Nope"));

            TestHost.Elite<Character>("Boar", new Vector3(0f, 0f, 3f), 1, MutationType.None);
            Assert.Equal(new[] { none }, TestHost.Run("elitelevels_attacks"));
        }

    }
}
