/*
 * Exercises the star, mutation and scaling rules the mod applies when a creature's level is set.
 * The tests cover which creatures qualify, how the world level is found in each mode, and how
 * stars and mutations are stored in the creature's ZDO. Those stored values survive later SetLevel
 * calls and reloads, and they feed health, damage, size, speed, attack timing, drops and the
 * multiplayer difficulty scale. Most tests wrap their body in Roll, which fixes world level 0 and
 * its star table so every roll lands a known number of stars above the biome minimum. Results are
 * read back through EliteZdo, the creature's fields or the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EliteLevels.AI;
using EliteLevels.Example;
using EliteLevels.Leveling;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Cfg = EliteLevels.Config.EliteLevelsConfig;
using Object = UnityEngine.Object;

namespace EliteLevels.Tests
{
    public class LevelingTests
    {
        /// <summary>An NPC mod's marker component, found by its type name.</summary>
        public class RoleplayNpc : MonoBehaviour { }

        /// <summary>
        /// Points along +Z that fall in biomes with the star ranges noted beside them; a test picks
        /// a biome by picking one of these points.
        /// </summary>
        private static readonly Vector3 Meadows = Z(500f);   // range [0~1]
        private static readonly Vector3 Swamp = Z(2500f);    // range [1~2]
        private static readonly Vector3 AshLands = Z(6500f); // range [3~5]

        private static Vector3 Z(float z) => new Vector3(0f, 0f, z);

        [Fact]
        public void TenGreydwarfsInARangeOneToTwoBiomeGetOneOrTwoStoredStarsKeptOnTheNextSetLevel()
        {
            TestHost.ClearCreatures();
            // A fixed seed makes the ten rolls repeatable under the default star table; each Swamp
            // Greydwarf gets one or two stars.
            UnityEngine.Random.InitState(11);
            for (int i = 0; i < 10; i++)
            {
                var gd = Gd(Swamp + new Vector3(i, 0f, 0f));
                int stars = Stars(gd);
                Assert.InRange(stars, 1, 2);
                // The level is stars plus one, and a later SetLevel(1) does not reroll: the stored
                // stars win and the level is restored to stars plus one.
                Assert.Equal(stars + 1, gd.GetLevel());
                gd.SetLevel(1);
                Assert.Equal(stars, Stars(gd));
                Assert.Equal(stars + 1, gd.GetLevel());
            }
        }

        [Fact]
        public void DisabledModBossesExcludedPrefabsAndCreaturesWithoutAiKeepTheRequestedLevel()
        {
            TestHost.ClearCreatures();
            // Roll(1) would give one star to any creature that qualifies, so a creature that keeps
            // level 3 with nothing stored proves it was skipped.
            using (Roll(1))
            {
                using (TestHost.Set(Cfg.Enabled, false))
                    AssertNoStars(Gd(Meadows, 3), 3);

                // Bosses are skipped by default and roll stars only while IncludeBosses is on.
                AssertNoStars(TestHost.Spawn<Character>("Eikthyr", Meadows, 3), 3);
                using (TestHost.Set(Cfg.IncludeBosses, true))
                    Assert.Equal(1, Stars(TestHost.Spawn<Character>("Eikthyr", Meadows, 3)));

                // The excluded list is matched after trimming spaces and ignoring case, so both
                // prefabs are skipped while a Greydwarf still rolls.
                using (TestHost.Set(Cfg.ExcludedPrefabs, " troll ,GREYLING"))
                {
                    AssertNoStars(TestHost.Spawn<Humanoid>("Troll", Meadows, 3), 3);
                    AssertNoStars(TestHost.Spawn<Humanoid>("Greyling", Meadows, 3), 3);
                    Assert.Equal(1, Stars(Gd(Meadows, 3)));
                }

                // A bare prefab with ZNetView and Character but no AI component is skipped.
                GameObject noAi = GameHost.Prefab("Deer", typeof(ZNetView), typeof(Character));
                AssertNoStars(Make<Character>(noAi, Meadows, 3), 3);
            }
        }

        [Fact]
        public void NpcsTamedCreaturesAndPeersThatDoNotOwnTheCreatureRollNoStars()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            {
                // A component whose type is named RoleplayNpc marks an NPC. Listing a prefab in
                // NpcPrefabs does the same, again ignoring case and spaces.
                AssertNoStars(At3("Greydwarf", go => go.AddComponent<RoleplayNpc>()), 3);
                using (TestHost.Set(Cfg.NpcPrefabs, "Troll, greyling"))
                    AssertNoStars(At3("Greyling"), 3);
                // With ExcludeNpcs off, the marked Greydwarf rolls normally.
                using (TestHost.Set(Cfg.ExcludeNpcs, false))
                    Assert.Equal(1, Stars(At3("Greydwarf", go => go.AddComponent<RoleplayNpc>())));

                // A creature that is already tamed, or set to start tamed, is skipped unless
                // IncludeTamed is on.
                AssertNoStars(At3("Boar", go => go.GetComponent<Character>().SetTamed(true)), 3);
                AssertNoStars(At3("Boar", go => go.GetComponent<Tameable>().m_startsTamed = true), 3);
                using (TestHost.Set(Cfg.IncludeTamed, true))
                    Assert.Equal(1, Stars(At3("Boar", go => go.GetComponent<Tameable>().m_startsTamed = true)));

                // The callback runs before SetLevel, so the ZDO is already owned by another peer
                // id when the roll is decided, and this peer skips it.
                long otherPeer = ZNet.instance.GetUID() + 1;
                AssertNoStars(At3("Greydwarf", go => go.GetComponent<ZNetView>().GetZDO().SetOwner(otherPeer)), 3);
            }
        }

        [Fact]
        public void WorldLevelFollowsEachModeAndPicksTheStarChanceTable()
        {
            TestHost.ClearCreatures();
            // Debug logging is on because WorldLevelAt reads the world level from the decision log
            // line.
            using (TestHost.Set(Cfg.DebugLogging, true))
            {
                // Fixed mode ignores position. With a 0,100 table at level 4 the roll lands two
                // stars above the minimum, giving 3 stars at z 3500.
                using (TestHost.Set(Cfg.WorldLevelMode, EliteWorldLevelMode.Fixed))
                using (TestHost.Set(Cfg.FixedWorldLevel, 4))
                using (TestHost.Set(Cfg.StarChancesByWorldLevel[4], "0,100"))
                {
                    Assert.Equal(4, WorldLevelAt(Meadows));
                    Assert.Equal(3, Stars(Gd(Z(3500f))));
                }

                using (TestHost.Set(Cfg.WorldLevelMode, EliteWorldLevelMode.Distance))
                {
                    // In Distance mode 999 m is level 0, 2999 m is level 2 and 8500 m is level 8.
                    // Lowering the first threshold to 500 m moves 999 m up to level 1.
                    Assert.Equal(0, WorldLevelAt(Z(999f)));
                    Assert.Equal(2, WorldLevelAt(Z(2999f)));
                    Assert.Equal(8, WorldLevelAt(Z(8500f)));
                    using (TestHost.Set(Cfg.DistanceForWorldLevel[0], 500f))
                        Assert.Equal(1, WorldLevelAt(Z(999f)));
                }

                // Boss keys are matched ignoring case, so defeated_eikthyr and Defeated_GDKing
                // make 2, while eikthyr_done is not counted.
                using (TestHost.Set(Cfg.WorldLevelMode, EliteWorldLevelMode.BossesKilled))
                using (GlobalKeys("defeated_eikthyr", "Defeated_GDKing", "eikthyr_done"))
                    Assert.Equal(2, WorldLevelAt(Meadows));

                using (TestHost.Set(Cfg.WorldLevelMode, EliteWorldLevelMode.Fluid))
                {
                    // With the same three boss keys, Fluid mode gives a different level at each
                    // position: 0 in Meadows, 2 in Swamp, 1 at z 3500 and 3 at z 4500.
                    using (GlobalKeys("defeated_eikthyr", "defeated_gdking", "defeated_bonemass"))
                    {
                        Assert.Equal(0, WorldLevelAt(Meadows));
                        Assert.Equal(2, WorldLevelAt(Swamp));
                        Assert.Equal(1, WorldLevelAt(Z(3500f)));
                        Assert.Equal(3, WorldLevelAt(Z(4500f)));
                        // A world generator that reports Ocean everywhere changes the Meadows
                        // result to 1; the normal generator is set back in finally.
                        new WorldGenerator(p => Heightmap.Biome.Ocean);
                        try { Assert.Equal(1, WorldLevelAt(Meadows)); }
                        finally { new WorldGenerator(GameHost.BiomeAt); }
                    }
                    // Without Eikthyr's key the Swamp level is 3 instead of 2.
                    using (GlobalKeys("defeated_gdking", "defeated_bonemass"))
                        Assert.Equal(3, WorldLevelAt(Swamp));
                }
            }
        }

        [Fact]
        public void ConsoleSpawnGivesLevelMinusOneStarsUpToTenAndLeavesLaterSpawnsToTheRoll()
        {
            TestHost.ClearCreatures();
            // Roll(0) makes every ordinary roll give the biome minimum, so any stars above it can
            // only come from the console level.
            using (Roll(0))
            using (TestHost.Cheats(true))
            {
                // Spawning at level 4 stores 3 stars; level 15 is capped at 10 stars and level 11.
                Assert.Contains("Spawning object Greydwarf at level 4", TestHost.Run("spawn Greydwarf 4"));
                Character four = Newest();
                Assert.Equal(3, Stars(four));
                Assert.Equal(4, four.GetLevel());

                TestHost.Run("spawn Greydwarf 15");
                Assert.Equal(10, Stars(Newest()));
                Assert.Equal(11, Newest().GetLevel());

                // A boss spawned from the console keeps its requested level and gets no stars.
                TestHost.Run("spawn Eikthyr 3");
                AssertNoStars(Newest(), 3);

                // A later ordinary spawn at level 5 rolls normally to 0 stars in Meadows, so the
                // console value does not carry over.
                Assert.Equal(0, Stars(Gd(Meadows, 5)));
            }
        }

        [Fact]
        public void MutationIsGoldenFirstThenTheCappedGeneralChanceOverEnabledTypesAndIsStoredOnce()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            {
                Character golden;
                // With a 100% golden chance, a one-star Greydwarf becomes Golden.
                using (TestHost.Set(Cfg.GoldenChance, 100f))
                {
                    golden = Gd(Meadows);
                    Assert.Equal(MutationType.Golden, Mutation(golden));
                    // Roll(0) leaves the Meadows Greydwarf at zero stars, and it gets no mutation
                    // even at a 100% golden chance. The mutation master switch blocks it as well.
                    using (Roll(0))
                    using (TestHost.Set(Cfg.GoldenChance, 100f))
                        Assert.Equal(MutationType.None, Mutation(Gd(Meadows)));
                    using (TestHost.Set(Cfg.MutationsEnabled, false))
                        Assert.Equal(MutationType.None, Mutation(Gd(Meadows)));
                }
                // The mutation is stored once, so a later SetLevel keeps Golden even though the
                // golden chance is now 0.
                golden.SetLevel(1);
                Assert.Equal(MutationType.Golden, Mutation(golden));

                // With Golden disabled the general chance decides, and Swift is the only enabled
                // type, so Swift is chosen. A MutationChanceMax of 0 caps the chance so that
                // nothing is chosen.
                using (OnlySwift())
                using (TestHost.Set(Cfg.GoldenEnabled, false))
                using (TestHost.Set(Cfg.GoldenChance, 100f))
                using (TestHost.Set(Cfg.MutationChancePerStar, 100f))
                using (TestHost.Set(Cfg.MutationChanceMax, 100f))
                {
                    Assert.Equal(MutationType.Swift, Mutation(Gd(Meadows)));
                    using (TestHost.Set(Cfg.MutationChanceMax, 0f))
                        Assert.Equal(MutationType.None, Mutation(Gd(Meadows)));
                }
            }
        }

        [Fact]
        public void AnEliteGetsHealthDamageScaleSpeedsAndAttackIntervalFromItsStars()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            using (TestHost.Set(Cfg.BaseHealthPercent, 200f))
            using (TestHost.Set(Cfg.HealthPerStarPercent, 50f))
            using (TestHost.Set(Cfg.BaseDamagePercent, 150f))
            using (TestHost.Set(Cfg.DamagePerStarPercent, 20f))
            {
                // Two stars in Swamp. Health is 40 × 200% × (1 + 2 × 50%) = 160 and the damage
                // factor is 150% × (1 + 2 × 20%) = 2.1. Size, walk and swim speed are ×1.06 and
                // run speed is 2 × 1.06. The attack interval is 2 ÷ 1.1.
                var gd = Gd(Swamp);
                Assert.Equal(2, Stars(gd));
                Assert.Equal(40f * 2f * 2f, gd.GetMaxHealth(), 3);
                Assert.Equal(1.5f * 1.4f, AttackFactor(gd), 3);
                Assert.Equal(1.06f, gd.transform.localScale.x, 3);
                Assert.Equal(1.06f, gd.m_walkSpeed, 3);
                Assert.Equal(2.12f, gd.m_runSpeed, 3);
                Assert.Equal(1.06f, gd.m_swimSpeed, 3);
                Assert.Equal(2f / 1.1f, gd.GetComponent<MonsterAI>().m_minAttackInterval, 3);
            }
        }

        [Fact]
        public void SpeedAndAttackFrequencyBonusesAreCappedAndSwiftMultipliesOnTop()
        {
            TestHost.ClearCreatures();
            // Roll(2) in AshLands, range 3 to 5, gives 5 stars. At 10% per star, move speed would
            // rise by 50%, yet walk speed is 1.2 × 1.4 with Swift's 1.4 on top. At 20% per star,
            // attack frequency would double, yet the interval is only 2 ÷ 1.4.
            using (Roll(2))
            using (OnlySwift())
            using (AlwaysMutate())
            using (TestHost.Set(Cfg.MoveSpeedPerStarPercent, 10f))
            using (TestHost.Set(Cfg.AttackFrequencyPerStarPercent, 20f))
            {
                var gd = Gd(AshLands);
                Assert.Equal(5, Stars(gd));
                Assert.Equal(MutationType.Swift, Mutation(gd));
                Assert.Equal(1.2f * 1.4f, gd.m_walkSpeed, 3);
                Assert.Equal(2f * 1.2f * 1.4f, gd.m_runSpeed, 3);
                Assert.Equal(2f / 1.4f, gd.GetComponent<MonsterAI>().m_minAttackInterval, 3);
            }
        }

        [Fact]
        public void BerserkRaisesTheDamageFactorOnlyAtOrBelowItsHealthThreshold()
        {
            TestHost.ClearCreatures();
            // Every general type except Berserk is disabled and Roll sets the golden chance to 0,
            // so the forced mutation is Berserk.
            using (Roll(1))
            using (AlwaysMutate())
            using (Disable(Cfg.PiercingEnabled, Cfg.SmashEnabled, Cfg.ArmoredEnabled, Cfg.UndyingEnabled,
                       Cfg.RegenerationEnabled, Cfg.StealthEnabled, Cfg.SwiftEnabled))
            {
                var gd = Gd(Swamp);
                Assert.Equal(MutationType.Berserk, Mutation(gd));
                // At full health the factor is the two-star value 2. 70 blunt damage leaves 50 of
                // 120 health, about 42%, which is at or below the threshold and multiplies the
                // factor by 1.4.
                Assert.Equal(2f, AttackFactor(gd), 3);
                gd.Damage(new HitData { m_damage = new HitData.DamageTypes { m_blunt = 70f } });
                Assert.Equal(50f, gd.GetHealth(), 3);
                Assert.Equal(2f * 1.4f, AttackFactor(gd), 3);
            }
        }

        [Fact]
        public void AttackStartRewindsTheWeaponTimerByStarsUnlessAGroupPatternSetItThisFrame()
        {
            TestHost.ClearCreatures();
            UnityEngine.Time.time += 10f;
            // A wolf built here has a single bite weapon with a 4 s interval.
            Humanoid wolf = GameHost.Creature<Humanoid>("Wolf", "Wolf", 30f);
            wolf.m_defaultItems = new[] { GameHost.Weapon("Wolf_bite", "bite", 4f, 2f, 0f) };
            using (Roll(1))
            {
                var elite = Make<Humanoid>(wolf.gameObject, Swamp);
                Assert.Equal(2, Stars(elite));
                // Starting an attack with a two-star wolf sets the weapon's last attack time back
                // by 4 × 0.1 ÷ 1.1 ≈ 0.36 s.
                Assert.Equal(Time.time - 4f * 0.1f / 1.1f, LastAttackTimeAfterStart(elite), 3);

                var gd = Gd(Swamp);
                // For a Greydwarf, its small-group pattern with a fixed 3 s interval sets the
                // timer in the same frame. The expected value is Time.time − 2 + 3 × 0.3 ÷ 1.1
                // instead of the star rewind.
                SmallGroupRuntime group = SmallMonsterGroups.FindGroupFor(gd);
                using (TestHost.Set(group.AttackIntervalMin, 3f))
                using (TestHost.Set(group.AttackIntervalMax, 3f))
                    Assert.Equal(Time.time - 2f + 3f * 0.3f / 1.1f, LastAttackTimeAfterStart(gd), 3);
            }
            // At zero stars there is no rewind: the last attack time equals the current time.
            using (Roll(0))
                Assert.Equal(Time.time, LastAttackTimeAfterStart(Make<Humanoid>(wolf.gameObject, Meadows)), 3);
        }

        [Fact]
        public void MultiplayerScaleCountsPlayersInRangeOnXzAddsExtraAndClamps()
        {
            TestHost.ClearCreatures();
            // Extra players stand at 30 m, at 60 m horizontally but 500 m up, and at 150 m. Only
            // distance on the XZ plane is compared with the range.
            var extra = ExtraPlayers(new Vector3(30f, 0f, 0f), new Vector3(0f, 500f, 60f), new Vector3(150f, 0f, 0f));
            try
            {
                // With default settings the damage scale is 1.08 and the health scale is 1 ÷ 1.6.
                Assert.Equal(1.08f, DamageScale(), 4);
                Assert.Equal(1f / 1.6f, HealthScale(), 4);
                using (TestHost.Set(Cfg.DamageIncreasePerPlayerPercent, 10f))
                using (TestHost.Set(Cfg.HealthIncreasePerPlayerPercent, 50f))
                {
                    // At 10% and 50% per extra player, 1.2 and 1 ÷ (1 + 2 × 0.5) = 0.5 mean three
                    // players count. Those are the local player and the ones at 30 m and 60 m; the
                    // one at 150 m is out of range.
                    Assert.Equal(1.2f, DamageScale(), 4);
                    Assert.Equal(0.5f, HealthScale(), 4);
                    // A range of 0 counts all four players, giving 1 + 3 × 10% = 1.3.
                    using (TestHost.Set(Cfg.PlayerCountRange, 0f))
                        Assert.Equal(1.3f, DamageScale(), 4);
                    // Three extra players give 1.4 instead of 1.5, so the total is clamped.
                    using (TestHost.Set(Cfg.ExtraPlayerCount, 3))
                        Assert.Equal(1.4f, DamageScale(), 4);
                    // A minimum of 4 raises the counted three to four, giving 1.3.
                    using (TestHost.Set(Cfg.MinPlayerCount, 4))
                        Assert.Equal(1.3f, DamageScale(), 4);
                }
            }
            finally { foreach (Player p in extra) Object.Destroy(p.gameObject); }
        }

        [Fact]
        public void TheGamesForcedPlayerCountWinsAndScalingOffLeavesTheGamesOwnValue()
        {
            TestHost.ClearCreatures();
            // m_forcePlayers is private, so it is set through reflection and reset to 0 in
            // finally.
            var forced = AccessTools.Field(typeof(Game), "m_forcePlayers");
            var extra = ExtraPlayers(new Vector3(30f, 0f, 0f), new Vector3(150f, 0f, 0f));
            try
            {
                using (TestHost.Set(Cfg.DamageIncreasePerPlayerPercent, 10f))
                {
                    forced.SetValue(Game.instance, 7);
                    // A forced count of 7 replaces counting and gives 1 + 6 × 10% = 1.6.
                    Assert.Equal(1.6f, DamageScale(), 4);
                    forced.SetValue(Game.instance, 0);
                    // With the mod's scaling off, both scales equal the default values seen
                    // before, even at 10% per player.
                    using (TestHost.Set(Cfg.MultiplayerScalingEnabled, false))
                    {
                        Assert.Equal(1.08f, DamageScale(), 4);
                        Assert.Equal(1f / 1.6f, HealthScale(), 4);
                    }
                }
            }
            finally
            {
                forced.SetValue(Game.instance, 0);
                foreach (Player p in extra) Object.Destroy(p.gameObject);
            }
        }

        [Fact]
        public void AnEliteBoarsDropsScaleWithItsStarsAndTheGoldenMultiplier()
        {
            TestHost.ClearCreatures();
            // Seeded so the ten drop rolls are repeatable.
            UnityEngine.Random.InitState(7);
            using (Roll(1))
            {
                var boar = TestHost.Spawn<Character>("Boar", Swamp);
                Assert.Equal(2, Stars(boar));
                // With two stars, raw meat is 2 or 4 and leather scraps are 2 on every roll.
                // Golden triples these to 6 or 12 and 6, and any trophy stays at one.
                AssertDrops(boar, meat: new[] { 2, 4 }, leather: 2);
                using (TestHost.Set(Cfg.GoldenChance, 100f))
                    AssertDrops(TestHost.Spawn<Character>("Boar", Swamp), meat: new[] { 6, 12 }, leather: 6);
            }
        }

        [Fact]
        public void DropFlagsAndTheCapAreHonouredAndNonElitesKeepTheGamesList()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            {
                var boar = TestHost.Spawn<Character>("Boar", Swamp);
                // Each drop covers one flag. Bone is not scaled, Coin with one-per-player gives 1,
                // and Hide with the level-multiplier flag keeps 3. Resin's 80 ends at the cap of
                // 100.
                boar.GetComponent<CharacterDrop>().m_drops = new List<CharacterDrop.Drop>
                {
                    new CharacterDrop.Drop { m_prefab = GameHost.Prefab("Bone"), m_amountMin = 1, m_amountMax = 2, m_dontScale = true },
                    new CharacterDrop.Drop { m_prefab = GameHost.Prefab("Coin"), m_amountMin = 3, m_amountMax = 3, m_onePerPlayer = true },
                    new CharacterDrop.Drop { m_prefab = GameHost.Prefab("Hide"), m_amountMin = 3, m_amountMax = 3, m_chance = 0.5f, m_levelMultiplierNotAmount = true },
                    new CharacterDrop.Drop { m_prefab = GameHost.Prefab("Resin"), m_amountMin = 80, m_amountMax = 80 },
                };
                var drops = boar.GetComponent<CharacterDrop>().GenerateDropList().ToDictionary(kv => kv.Key.name, kv => kv.Value);
                Assert.Equal(new Dictionary<string, int> { ["Bone"] = 2, ["Coin"] = 1, ["Hide"] = 3, ["Resin"] = 100 }, drops);

                // For an excluded boar even a 1000% per-star setting has no effect: meat stays
                // within 1 to 2 across ten rolls.
                using (TestHost.Set(Cfg.ExcludedPrefabs, "Boar"))
                using (TestHost.Set(Cfg.DropAmountPerStarPercent, 1000f))
                {
                    var plain = TestHost.Spawn<Character>("Boar", Swamp, 3);
                    for (int i = 0; i < 10; i++)
                        Assert.InRange(plain.GetComponent<CharacterDrop>().GenerateDropList().Single(kv => kv.Key.name == "RawMeat").Value, 1, 2);
                }
            }
        }

        [Fact]
        public void ASavedGoldenEliteComesBackWithItsScaleSpeedsIntervalTintAndFlee()
        {
            TestHost.ClearCreatures();
            // The golden elite is destroyed and rebuilt from its ZDO. Level, size, run speed,
            // attack interval, flee value 2 and tint must all come back from the stored stars and
            // mutation.
            using (Roll(1))
            using (TestHost.Set(Cfg.GoldenChance, 100f))
            {
                var elite = Gd(Swamp);
                ZDO zdo = elite.GetComponent<ZNetView>().GetZDO();
                Object.Destroy(elite.gameObject);

                var back = ZNetScene.instance.CreateObject(zdo).GetComponent<Humanoid>();
                Assert.Equal(3, back.GetLevel());
                Assert.Equal(1.06f, back.transform.localScale.x, 3);
                Assert.Equal(2.12f, back.m_runSpeed, 3);
                var ai = back.GetComponent<MonsterAI>();
                Assert.Equal(2f / 1.1f, ai.m_minAttackInterval, 3);
                Assert.Equal(2f, ai.m_fleeIfLowHealth);
                Assert.Equal(0.9175f, back.GetComponent<Renderer>().materials[0].GetColor("_Color").g, 3);
            }
        }

        [Fact]
        public void SummonsGetNoStarsAreMarkedAndLoseStoredStarsWhenTheyComeBack()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            {
                // A SpawnAbility's spawn comes back marked as a summon, with no stars, at level 1.
                var ability = new GameObject("Shaman", typeof(SpawnAbility)).GetComponent<SpawnAbility>();
                ability.transform.position = Meadows;
                ability.m_spawnPrefab = new[] { Prefab("Greydwarf") };
                try { AssertSummon(ability.Spawn().Single().GetComponent<Character>()); }
                finally { Object.Destroy(ability.gameObject); }

                // A prefab named Greydwarf_Summoned is also recognised as a summon.
                Humanoid summoned = GameHost.Creature<Humanoid>("Greydwarf_Summoned", "Greydwarf", 40f);
                AssertSummon(Make<Humanoid>(summoned.gameObject, Meadows));

                var elite = Gd(Meadows);
                ZDO zdo = elite.GetComponent<ZNetView>().GetZDO();
                Assert.Equal(1, Stars(elite));
                // Marking a one-star elite's ZDO as a summon and reloading it removes the stored
                // stars and mutation, and its size returns to 1.
                EliteZdo.SetSummonMarker(zdo);
                Object.Destroy(elite.gameObject);
                var back = ZNetScene.instance.CreateObject(zdo).GetComponent<Character>();
                Assert.False(EliteZdo.TryGetStars(zdo, out _));
                Assert.False(EliteZdo.TryGetMutation(zdo, out _));
                Assert.Equal(1f, back.transform.localScale.x);
            }
        }

        [Fact]
        public void TamingAGoldenEliteKeepsItsStarsAndGivesBackItsFleeValues()
        {
            TestHost.ClearCreatures();
            using (Roll(1))
            using (TestHost.Set(Cfg.GoldenChance, 100f))
            {
                // The golden boar flees at low health with value 2. Taming sets that to 0 and the
                // flee time to 20, and SetLevel keeps its two stars. After a reload it keeps flee
                // 0 and its tint.
                var boar = TestHost.Spawn<Character>("Boar", Swamp);
                var ai = boar.GetComponent<MonsterAI>();
                Assert.Equal(2f, ai.m_fleeIfLowHealth);

                boar.GetComponent<Tameable>().Tame();
                Assert.Equal(0f, ai.m_fleeIfLowHealth);
                Assert.Equal(20f, ai.m_fleeTimeSinceHurt);
                boar.SetLevel(1);
                Assert.Equal(2, Stars(boar));
                Assert.Equal(3, boar.GetLevel());

                ZDO zdo = boar.GetComponent<ZNetView>().GetZDO();
                Object.Destroy(boar.gameObject);
                var back = ZNetScene.instance.CreateObject(zdo).GetComponent<Character>();
                Assert.Equal(0f, back.GetComponent<MonsterAI>().m_fleeIfLowHealth);
                Assert.Equal(0.9175f, back.GetComponent<Renderer>().materials[0].GetColor("_Color").g, 3);
            }
        }

        [Fact]
        public void DebugLoggingWritesEachDecisionLineAndTheOnceLinesOnlyOnce()
        {
            TestHost.ClearCreatures();
            // A fresh LogProbe prefab makes its lines easy to find; with logging off, spawning it
            // writes no EliteLevels line.
            GameObject probe = GameHost.Creature<Humanoid>("LogProbe", "LogProbe", 10f).gameObject;
            using (Roll(1))
            {
                int quiet = TestHost.LogMark();
                Make<Humanoid>(probe, Meadows);
                Assert.DoesNotContain(TestHost.Log(quiet), l => l.Contains("[EliteLevels:"));

                using (TestHost.Set(Cfg.DebugLogging, true))
                using (TestHost.Cheats(true))
                {
                    // Two probes write the decision and mutation lines twice but the target line
                    // once. The multiplayer line appears a single time in the whole log.
                    int mark = TestHost.LogMark();
                    Make<Humanoid>(probe, Meadows);
                    Make<Humanoid>(probe, Meadows);
                    TestHost.Run("spawn Greyling 3");
                    TestHost.Spawn<Character>("Boar", Meadows).GetComponent<CharacterDrop>().GenerateDropList();
                    DamageScale();
                    HealthScale();

                    var log = TestHost.Log(mark);
                    Assert.Single(log, l => l.Contains("[EliteLevels:대상] prefab=LogProbe 판정=적용, 받은 별=1"));
                    Assert.Equal(2, log.Count(l => l.Contains("[EliteLevels:결정] prefab=LogProbe biome=Meadows 월드레벨=0 굴림=1 범위=[0~1] 결정별=1")));
                    Assert.Equal(2, log.Count(l => l.Contains("[EliteLevels:변이결정] prefab=LogProbe 별=1 변이=None")));
                    Assert.Contains(log, l => l.Contains("[EliteLevels:콘솔소환] prefab=Greyling 입력레벨=3 적용별=2"));
                    Assert.Contains(log, l => l.Contains("[EliteLevels:드롭] prefab=Boar 별=1 배율=1.50"));
                    Assert.Single(TestHost.Log(), l => l.Contains("[EliteLevels:멀티보정]"));
                }
            }
        }

        /// <summary>Every fresh roll lands `offset` stars above the biome minimum, with no mutation.</summary>
        private static IDisposable Roll(int offset) => All(
            TestHost.Set(Cfg.WorldLevelMode, EliteWorldLevelMode.Fixed),
            TestHost.Set(Cfg.FixedWorldLevel, 0),
            TestHost.Set(Cfg.StarChancesByWorldLevel[0], offset == 0 ? "" : string.Join(",", Enumerable.Repeat("0", offset - 1).Append("100"))),
            TestHost.Set(Cfg.GoldenChance, 0f),
            TestHost.Set(Cfg.MutationBaseChance, 0f),
            TestHost.Set(Cfg.MutationChancePerStar, 0f));

        /// <summary>
        /// Sets the base mutation chance and its cap to 100%, so the general roll picks one of the
        /// enabled types.
        /// </summary>
        private static IDisposable AlwaysMutate() =>
            All(TestHost.Set(Cfg.MutationBaseChance, 100f), TestHost.Set(Cfg.MutationChanceMax, 100f));

        /// <summary>
        /// Disables every general type except Swift; Golden has its own switch and chance and is
        /// left unchanged.
        /// </summary>
        private static IDisposable OnlySwift() => Disable(Cfg.BerserkEnabled, Cfg.PiercingEnabled, Cfg.SmashEnabled,
            Cfg.ArmoredEnabled, Cfg.UndyingEnabled, Cfg.RegenerationEnabled, Cfg.StealthEnabled);

        /// <summary>
        /// Turns each given switch off and restores all of them together.
        /// </summary>
        private static IDisposable Disable(params BepInEx.Configuration.ConfigEntry<bool>[] entries) =>
            All(entries.Select(e => TestHost.Set(e, false)).ToArray());

        /// <summary>
        /// Sets the keys at once and removes them when disposed.
        /// </summary>
        private static IDisposable GlobalKeys(params string[] keys)
        {
            foreach (string k in keys) ZoneSystem.instance.SetGlobalKey(k);
            return new TestHost.Restore(() => { foreach (string k in keys) ZoneSystem.instance.RemoveGlobalKey(k); });
        }

        /// <summary>
        /// Disposes the parts in reverse order, so a setting changed twice ends at the value saved
        /// first.
        /// </summary>
        private static IDisposable All(params IDisposable[] parts) => new TestHost.Restore(() => { foreach (var d in parts.Reverse()) d.Dispose(); });

        private static Humanoid Gd(Vector3 pos, int level = 1) => TestHost.Spawn<Humanoid>("Greydwarf", pos, level);

        private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

        /// <summary>
        /// Spawns a prefab in Meadows at level 3. The callback runs before the level is set, so the
        /// roll sees its change.
        /// </summary>
        private static Character At3(string prefab, Action<GameObject> before = null) => Make<Character>(Prefab(prefab), Meadows, 3, before);

        /// <summary>
        /// Instantiates the prefab, lets the callback change it, then calls SetLevel, which is
        /// where these tests expect the roll to happen.
        /// </summary>
        private static T Make<T>(GameObject prefab, Vector3 pos, int level = 1, Action<GameObject> before = null) where T : Character
        {
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            before?.Invoke(go);
            var c = go.GetComponent<T>();
            c.SetLevel(level);
            return c;
        }

        /// <summary>
        /// Takes the last entry of GetAllCharacters as the latest spawn.
        /// </summary>
        private static Character Newest() => Character.GetAllCharacters().Last();

        /// <summary>
        /// -1 stands for no stored stars, which AssertNoStars compares against.
        /// </summary>
        private static int Stars(Character c) => EliteZdo.TryGetStars(c.GetComponent<ZNetView>().GetZDO(), out int s) ? s : -1;

        /// <summary>
        /// -1 likewise means no stored mutation, distinct from a stored None.
        /// </summary>
        private static MutationType Mutation(Character c) =>
            EliteZdo.TryGetMutation(c.GetComponent<ZNetView>().GetZDO(), out int m) ? (MutationType)m : (MutationType)(-1);

        private static void AssertNoStars(Character c, int level)
        {
            Assert.Equal(-1, Stars(c));
            Assert.Equal(level, c.GetLevel());
        }

        private static void AssertSummon(Character c)
        {
            Assert.True(EliteZdo.IsMarkedSummon(c.GetComponent<ZNetView>().GetZDO()));
            AssertNoStars(c, 1);
        }

        /// <summary>
        /// Spawns a Greydwarf and parses the world level from the last decision line logged after
        /// the mark, so debug logging must be on.
        /// </summary>
        private static int WorldLevelAt(Vector3 pos)
        {
            int mark = TestHost.LogMark();
            Gd(pos);
            string line = TestHost.Log(mark).Last(l => l.Contains("[EliteLevels:결정]"));
            return int.Parse(Regex.Match(line, "월드레벨=(\\d+)").Groups[1].Value);
        }

        /// <summary>
        /// If no attack is running, equips the first inventory item and starts an attack on the
        /// test player. It then reads the attack's level damage factor, which carries the star and
        /// Berserk multipliers.
        /// </summary>
        private static float AttackFactor(Humanoid h)
        {
            if (h.GetCurrentAttack() == null)
            {
                h.EquipItem(h.GetInventory().GetAllItems()[0]);
                Assert.True(h.StartAttack(TestHost.Player, false));
            }
            return h.GetCurrentAttack().GetLevelDamageFactor();
        }

        /// <summary>
        /// The timer rewind happens when the attack starts, so the weapon's last attack time is
        /// read right after.
        /// </summary>
        private static float LastAttackTimeAfterStart(Humanoid h)
        {
            ItemDrop.ItemData weapon = h.GetInventory().GetAllItems()[0];
            h.EquipItem(weapon);
            Assert.True(h.StartAttack(TestHost.Player, false));
            return weapon.m_lastAttackTime;
        }

        /// <summary>
        /// Both scales are read at the origin, which is the point extra players are measured from.
        /// </summary>
        private static float DamageScale() => Game.instance.GetDifficultyDamageScalePlayer(Vector3.zero);
        private static float HealthScale() => Game.instance.GetDifficultyDamageScaleEnemy(Vector3.zero);

        /// <summary>
        /// Instantiates Player prefabs at the given points; callers destroy them in finally.
        /// </summary>
        private static List<Player> ExtraPlayers(params Vector3[] positions) =>
            positions.Select(p => Object.Instantiate(Prefab("Player"), p, Quaternion.identity).GetComponent<Player>()).ToList();

        /// <summary>
        /// Ten draws: meat must be one of the allowed values, leather must match exactly, and any
        /// trophy must be exactly one.
        /// </summary>
        private static void AssertDrops(Character boar, int[] meat, int leather)
        {
            for (int i = 0; i < 10; i++)
            {
                var drops = boar.GetComponent<CharacterDrop>().GenerateDropList();
                Assert.Contains(drops.Single(kv => kv.Key.name == "RawMeat").Value, meat);
                Assert.Equal(leather, drops.Single(kv => kv.Key.name == "LeatherScraps").Value);
                Assert.All(drops.Where(kv => kv.Key.name == "TrophyBoar"), kv => Assert.Equal(1, kv.Value));
            }
        }
    }
}
