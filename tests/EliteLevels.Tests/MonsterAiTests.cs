using System;
using System.Linq;
using EliteLevels.AI;
using EliteLevels.Config;
using EliteLevels.Example;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace EliteLevels.Tests
{
    public class MonsterAiTests
    {
        /// <summary>
        /// Harmony field reference to Character's private m_staggerDamage, so the stagger tests can
        /// read the accumulated value directly after Damage and UpdateStagger.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, float> s_stagger = AccessTools.FieldRefAccess<Character, float>("m_staggerDamage");
        /// <summary>
        /// Shared across all tests and built only once by Extras; later tests reuse the same
        /// GameObjects and item data.
        /// </summary>
        private static GameObject s_trollFrost, s_abomination, s_serpent, s_greydwarfElite, s_kick, s_greylingThrow;

        // Prefabs the example's world lacks, made once with the host's builders.
        private static void Extras()
        {
            // s_trollFrost acts as the built-once flag, so the other extras are never rebuilt on
            // later calls either.
            if (s_trollFrost) return;
            var frost = GameHost.Creature<Humanoid>("TrollFrost", "Gammeltroll", 800f);
            frost.m_defaultItems = new[]
            {
                GameHost.Weapon("gammel_swing", "swing", 3f, 4f, 0f),
                GameHost.Weapon("gammel_throw", "throw", 4f, 30f, 8f, GameHost.Prefab("TrollTree", typeof(Projectile))),
            };
            s_trollFrost = frost.gameObject;
            var abomination = GameHost.Creature<Humanoid>("Abomination", "Abomination", 800f);
            abomination.m_defaultItems = new[]
            {
                GameHost.Weapon("abomination_crush", "attack3", 4f, 5f, 0f),
                GameHost.Weapon("abomination_sweep", "attack", 2f, 4f, 0f),
                GameHost.Weapon("abomination_odd", "attack4", 2f, 4f, 0f),
            };
            s_abomination = abomination.gameObject;
            s_serpent = GameHost.Creature<Humanoid>("Serpent", "Serpent", 200f).gameObject;
            var elite = GameHost.Creature<Humanoid>("Greydwarf_Elite", "Greydwarf Brute", 60f);
            // The elite gets the very same item prefab array as Greydwarf, so any shared-data
            // change on the Greydwarf prefab's items would show on the elite too; the range test
            // relies on this.
            elite.m_defaultItems = Scene("Greydwarf").GetComponent<Humanoid>().m_defaultItems;
            s_greydwarfElite = elite.gameObject;
            // Loose weapon prefabs that no creature carries; tests equip them directly to exercise
            // an animation with no matching entry (kick) or a change of animation (throw).
            s_kick = GameHost.Weapon("troll_kick", "kick", 2f, 3f, 0f);
            s_greylingThrow = GameHost.Weapon("greyling_throw", "throw", 2f, 8f, 0f);
        }

        /// <summary>
        /// Default seed 1; a test can pass its own seed to get a different but repeatable roll
        /// sequence.
        /// </summary>
        private static void Begin(int seed = 1)
        {
            TestHost.ClearCreatures();
            Extras();
            // Moves the clock forward before each test, so timestamps such as m_lastAttackTime
            // left by an earlier test lie in the past.
            Time.time += 10f;
            // Seeding UnityEngine.Random makes the rolled speeds and waits repeat between runs.
            Random.InitState(seed);
        }

        private static GameObject Scene(string name) => ZNetScene.instance.GetPrefab(name);
        /// <summary>
        /// Throws if no runtime entry exists for the group, because First has no fallback.
        /// </summary>
        private static BigGroupRuntime Big(BigMonsterGroup g) => BigMonsterGroups.All().First(r => r.Group == g);
        /// <summary>
        /// Looks the group up from the prefab's Character component, not from a spawned instance.
        /// </summary>
        private static SmallGroupRuntime Small(string prefab) => SmallMonsterGroups.FindGroupFor(Scene(prefab).GetComponent<Character>());
        /// <summary>
        /// Finds an inventory item by its shared name; throws if the creature does not carry it.
        /// </summary>
        private static ItemDrop.ItemData Item(Humanoid h, string name) => h.GetInventory().GetAllItems().First(i => i.m_shared.m_name == name);
        private static ItemDrop.ItemData Item(GameObject weapon) => weapon.GetComponent<ItemDrop>().m_itemData;
        private static float Speed(Character c) => c.GetComponent<Animator>().speed;
        /// <summary>
        /// Tuple order is distance, duration, interval, circulate-while-charging,
        /// circulate-while-charging-flying; the circling tests compare against literals in this
        /// order.
        /// </summary>
        private static (float, float, float, bool, bool) Circle(MonsterAI a) =>
            (a.m_circleTargetDistance, a.m_circleTargetDuration, a.m_circleTargetInterval, a.m_circulateWhileCharging, a.m_circulateWhileChargingFlying);

        // As elitelevels_spawn does: stars and no mutation on a fresh instance's ZDO, then SetLevel.
        private static T Make<T>(GameObject prefab, Vector3 pos, int stars = 0) where T : Character
        {
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            ZDO zdo = go.GetComponent<ZNetView>().GetZDO();
            EliteZdo.SetStars(zdo, stars);
            EliteZdo.SetMutation(zdo, 0);
            var c = go.GetComponent<T>();
            // Level is stars plus one, so a two-star creature is level 3.
            c.SetLevel(stars + 1);
            return c;
        }

        private static Attack Attack(Humanoid h, ItemDrop.ItemData item, Character target = null)
        {
            h.EquipItem(item);
            // Fails the test at once if the game refuses the attack, so later reads never come
            // from a stale attack.
            Assert.True(h.StartAttack(target, false));
            return h.GetCurrentAttack();
        }

        // How close the arc from the projectile's launch velocity, under its gravity, comes to a point.
        private static float Miss(Projectile p, Vector3 point)
        {
            Vector3 p0 = p.transform.position, v = p.GetVelocity();
            float best = float.MaxValue;
            // Samples 6 seconds of flight at 0.5 ms steps (12000 points) along p0 + v·t − ½·g·t²
            // on the y axis, keeping the smallest distance to the point.
            for (float t = 0f; t < 6f; t += 0.0005f)
                best = Math.Min(best, Vector3.Distance(p0 + v * t + new Vector3(0f, -0.5f * p.m_gravity * t * t, 0f), point));
            return best;
        }

        // Job 1

        [Fact]
        public void TwoStarTrollPunchAndSlamRollSpeedAndWaitFromTheirEntries()
        {
            // Seed 7 fixes which speed and wait the punch and the slam roll.
            Begin(7);
            var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 10f), 2);
            ItemDrop.ItemData punch = troll.m_unarmedWeapon.m_itemData;
            Attack attack = Attack(troll, punch);
            float start = Time.time, speed = Speed(troll);
            // The rolled speed only needs to fall inside the entry's default range.
            Assert.InRange(speed, 0.3f, 1.7f);
            // The punch keeps the game's timing, less the plain rewind: for this two-star troll
            // the last-attack time sits 2 × 0.1 / 1.1 ≈ 0.182 s before now.
            Assert.Equal(start - 2f * 0.1f / 1.1f, punch.m_lastAttackTime, 3);
            // The speed override lasts 0.8 / speed seconds. Stepping to 0.02 s before that point
            // must leave the speed in place, and 0.04 s more must reset it to 1.
            Time.time += 0.8f / speed - 0.02f;
            attack.Update(0.02f);
            Assert.Equal(speed, Speed(troll));
            Time.time += 0.04f;
            attack.Update(0.04f);
            Assert.Equal(1f, Speed(troll));
            attack.Stop();

            // The extra 5 s moves past the punch before the slam starts.
            Time.time += 5f;
            ItemDrop.ItemData slam = Item(troll, "troll_groundslam");
            attack = Attack(troll, slam);
            // The slam's wait is rolled from its own entry: the last-attack time is placed at now
            // − 3 + roll / 1.1. The range allows any roll from 0 to 5 s, with 1 ms of slack at
            // each end.
            Assert.InRange(slam.m_lastAttackTime - (Time.time - 3f), -1e-3f, 5f / 1.1f + 1e-3f);
            Assert.InRange(Speed(troll), 0.3f, 1.7f);
            attack.Stop();
            Assert.Equal(1f, Speed(troll));
        }

        [Fact]
        public void AThrowUsesTheThrowBucketHeldUntilStopAndItsWaitSkipsThePlainRewind()
        {
            Begin();
            BigGroupRuntime g = Big(BigMonsterGroup.Troll);
            // Pinning min and max to one value makes the throw bucket's speed and interval exact,
            // so the assertions can use exact numbers.
            using (TestHost.Set(g.ThrowEntry.SpeedMin, 1.4f))
            using (TestHost.Set(g.ThrowEntry.SpeedMax, 1.4f))
            using (TestHost.Set(g.ThrowEntry.IntervalMin, 6f))
            using (TestHost.Set(g.ThrowEntry.IntervalMax, 6f))
            {
                var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 10f), 2);
                ItemDrop.ItemData rock = Item(troll, "troll_throw");
                Attack attack = Attack(troll, rock);
                // The throw's wait replaces the plain rewind: now − 4 + 6 / 1.1 ≈ now + 1.455,
                // with no 0.1-per-star term subtracted.
                Assert.Equal(Time.time - 4f + 6f / 1.1f, rock.m_lastAttackTime, 3);
                // After 30 s and an Update, the throw's 1.4 speed still holds, because a throw
                // keeps its speed until Stop and not for a timed window.
                Time.time += 30f;
                attack.Update(0.1f);
                Assert.Equal(1.4f, Speed(troll));
                attack.Stop();
                Assert.Equal(1f, Speed(troll));
            }
        }

        [Fact]
        public void AThrowBucketOnlyGroupSendsItsMeleeToTheMeleeBucket()
        {
            Begin();
            BigGroupRuntime g = Big(BigMonsterGroup.TrollFrost);
            // TrollFrost's swing has no entry of its own, so it is expected to read the melee
            // bucket's values.
            using (TestHost.Set(g.MeleeBucketEntry.SpeedMin, 0.6f))
            using (TestHost.Set(g.MeleeBucketEntry.SpeedMax, 0.6f))
            using (TestHost.Set(g.MeleeBucketEntry.IntervalMin, 2f))
            using (TestHost.Set(g.MeleeBucketEntry.IntervalMax, 2f))
            {
                var frost = Make<Humanoid>(s_trollFrost, new Vector3(0f, 0f, 10f));
                ItemDrop.ItemData swing = Item(frost, "gammel_swing");
                Attack(frost, swing);
                Assert.Equal(0.6f, Speed(frost));
                // The creature has no stars and the divisor is 1, so the last-attack time is
                // exactly now − 3 + 2 = now − 1.
                Assert.Equal(Time.time - 3f + 2f, swing.m_lastAttackTime, 3);
            }
        }

        [Fact]
        public void AnUnmatchedAttackWarnsOnceAndKeepsTheGamesTiming()
        {
            Begin();
            // The kick is not one of the Troll group's attacks, so nothing should be rolled for
            // it.
            var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 10f));
            ItemDrop.ItemData kick = Item(s_kick);
            int mark = TestHost.LogMark();
            // The first kick is stopped and the second starts 1 s later, so the warning count
            // covers two attempts with the same animation.
            Attack(troll, kick).Stop();
            Time.time += 1f;
            Attack(troll, kick);
            // The last-attack time stays exactly now and the speed stays 1: the game's own timing
            // is untouched.
            Assert.Equal(Time.time, kick.m_lastAttackTime);
            Assert.Equal(1f, Speed(troll));
            // Single proves the warning for the Troll group's 'kick' is printed once, not on every
            // attack.
            Assert.Single(TestHost.Log(mark), l => l.Contains("[EliteLevels:패턴] Troll 그룹") && l.Contains("'kick'"));
        }

        [Fact]
        public void AbominationAttack3TakesTheAoeCrushRangeAsItsRayWidth()
        {
            Begin();
            using (TestHost.Set(Big(BigMonsterGroup.Abomination).AbominationAoeRange, 7f))
            {
                var abomination = Make<Humanoid>(s_abomination, new Vector3(0f, 0f, 10f));
                // Only attack3 takes AbominationAoeRange as its ray width; the sweep under another
                // animation keeps 0.
                Assert.Equal(7f, Attack(abomination, Item(abomination, "abomination_crush")).m_attackRayWidth);
                Assert.Equal(0f, Attack(abomination, Item(abomination, "abomination_sweep")).m_attackRayWidth);
            }
        }

        [Fact]
        public void ADisabledGroupOrACreatureOwnedElsewhereIsLeftToTheGame()
        {
            Begin();
            BigGroupRuntime g = Big(BigMonsterGroup.Troll);
            BigAttackEntry slamEntry = g.Attacks["attack"];
            using (TestHost.Set(slamEntry.SpeedMin, 1.5f))
            using (TestHost.Set(slamEntry.SpeedMax, 1.5f))
            using (TestHost.Set(slamEntry.IntervalMin, 4f))
            using (TestHost.Set(slamEntry.IntervalMax, 4f))
            {
                var foreign = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 10f), 2);
                // Owner 42 differs from the local peer, so the mod treats this troll as owned
                // elsewhere and must not touch it.
                foreign.GetComponent<ZNetView>().GetZDO().SetOwner(42L);
                ItemDrop.ItemData slam = Item(foreign, "troll_groundslam");
                Attack(foreign, slam);
                Assert.Equal(1f, Speed(foreign));
                // A foreign-owned creature gets neither the speed change nor any rewind: the
                // last-attack time equals now exactly.
                Assert.Equal(Time.time, slam.m_lastAttackTime);

                // With the group disabled, the pinned 1.5 speed and 4 s wait must be ignored.
                using (TestHost.Set(g.Enabled, false))
                {
                    var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 12f), 2);
                    slam = Item(troll, "troll_groundslam");
                    Attack(troll, slam);
                    Assert.Equal(1f, Speed(troll));
                    // The plain star rewind still applies to a disabled group: now − 3 × 0.1 / 1.1
                    // ≈ now − 0.273 for this two-star troll.
                    Assert.Equal(Time.time - 3f * 0.1f / 1.1f, slam.m_lastAttackTime, 3);
                }
            }
        }

        [Fact]
        public void ZNetSceneAwakeLogsEachGroupsWeaponsWithTheirBucket()
        {
            Begin();
            ZNetScene original = ZNetScene.instance;
            var go = new GameObject("s");
            int mark = TestHost.LogMark();
            try
            {
                using (TestHost.Set(EliteLevelsConfig.DebugLogging, true))
                {
                    // A component added to an inactive GameObject runs its Awake only on
                    // activation, so m_prefabs can be filled first and Awake sees the full list.
                    go.SetActive(false);
                    var scene = go.AddComponent<ZNetScene>();
                    scene.m_prefabs.AddRange(original.m_prefabs);
                    scene.m_prefabs.AddRange(new[] { s_trollFrost, s_abomination, s_serpent });
                    // The debug flag must still be on when SetActive(true) triggers Awake, which
                    // is why the activation sits inside the using block.
                    go.SetActive(true);
                }
            }
            finally
            {
                // Restoring the instance in finally keeps later tests on the shared scene even if
                // Awake throws.
                ZNetScene.instance = original;
                Object.Destroy(go);
            }
            string log = string.Join("\n", TestHost.Log(mark));
            // One expected line per case: a matched melee, a projectile throw with its bucket, a
            // swing sent to the melee bucket, an unmatched animation, and the Bear group's line.
            foreach (string line in new[]
            {
                "Troll prefab=Troll anim='attack' → GroundSlam", "Troll prefab=Troll anim='punch' → Punch",
                "Troll prefab=Troll anim='throw'(Projectile) → Throw(Throw)", "TrollFrost prefab=TrollFrost anim='swing' → Melee(Melee 버킷)",
                "Abomination prefab=Abomination anim='attack3' → AOECrush", "Abomination prefab=Abomination anim='attack4' → 없음",
                "Bear prefab=Bjorn — 프리팹을 찾지 못함",
            })
                Assert.Contains("[EliteLevels:패턴매칭] " + line, log);
        }

        // Job 2

        [Fact]
        public void TrollStaggerUsesItsGroupFactorAndDrainWhileSerpentKeepsTheGames()
        {
            Begin();
            var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 10f));
            var serpent = Make<Humanoid>(s_serpent, new Vector3(0f, 0f, 14f));
            // The troll gets its group's 0.15 stagger factor while the serpent keeps 0.3.
            Assert.Equal(0.15f, troll.m_staggerDamageFactor);
            Assert.Equal(0.3f, serpent.m_staggerDamageFactor);
            foreach (Character c in new Character[] { troll, serpent })
                c.Damage(new HitData { m_damage = new HitData.DamageTypes { m_blunt = 100f } });
            float t0 = s_stagger(troll), s0 = s_stagger(serpent);
            // 100 blunt must build up more than 50 stagger on both, so a whole second of drain
            // shows clearly.
            Assert.True(t0 > 50f && s0 > 50f);

            troll.UpdateStagger(1f);
            serpent.UpdateStagger(1f);
            // One second drains max health × factor / 5. For the troll that is halved again: max
            // health × 0.15 / 5 × 0.5. The serpent's drain has no halving.
            Assert.Equal(t0 - troll.GetMaxHealth() * 0.15f / 5f * 0.5f, s_stagger(troll), 3);
            Assert.Equal(s0 - serpent.GetMaxHealth() * 0.3f / 5f, s_stagger(serpent), 3);
            // A 100 s drain would go far below zero, so the value must clamp at 0.
            troll.UpdateStagger(100f);
            Assert.Equal(0f, s_stagger(troll));
        }

        // Job 3

        [Fact]
        public void AGreylingsCirclingIsOverriddenWhileABoarKeepsThePrefabs()
        {
            Begin();
            var greyling = Make<Humanoid>(Scene("Greyling"), new Vector3(0f, 0f, 10f)).GetComponent<MonsterAI>();
            var boar = Make<Character>(Scene("Boar"), new Vector3(0f, 0f, 14f)).GetComponent<MonsterAI>();
            // A greyling with default config has circling zeroed and both circulate flags off.
            Assert.Equal((0f, 0f, 0f, false, false), Circle(greyling));
            // The boar is in no overridden group and keeps the prefab's values of 8, 3, 6 and
            // charging-only circulation.
            Assert.Equal((8f, 3f, 6f, true, false), Circle(boar));

            SmallGroupRuntime g = Small("Greyling");
            using (TestHost.Set(g.CircleDistance, 5f))
            using (TestHost.Set(g.CircleDuration, 2f))
            using (TestHost.Set(g.CircleInterval, 4f))
            {
                var ai = Make<Humanoid>(Scene("Greyling"), new Vector3(0f, 0f, 18f)).GetComponent<MonsterAI>();
                // The configured 5, 2 and 4 are copied on spawn, and both circulate flags are
                // switched on.
                Assert.Equal((5f, 2f, 4f, true, true), Circle(ai));
            }
        }

        [Fact]
        public void ASmallMonstersWaitIsRolledOnlyWhenTheAttackAnimationChanges()
        {
            Begin();
            SmallGroupRuntime g = Small("Greyling");
            var greyling = Make<Humanoid>(Scene("Greyling"), new Vector3(0f, 0f, 10f), 2);
            ItemDrop.ItemData bite = Item(greyling, "Greyling_attack");
            using (TestHost.Set(g.AttackIntervalMin, 2f))
            using (TestHost.Set(g.AttackIntervalMax, 2f))
            {
                // The first bite rolls with interval 2: last-attack time = now − 2 + 2 × 0.3 / 1.1
                // ≈ now − 1.455.
                Attack(greyling, bite).Stop();
                Assert.Equal(Time.time - 2f + 2f * 0.3f / 1.1f, bite.m_lastAttackTime, 3);
            }
            // Changing the interval to 3 must not affect another bite with the same animation; the
            // earlier roll is reused.
            using (TestHost.Set(g.AttackIntervalMin, 3f))
            using (TestHost.Set(g.AttackIntervalMax, 3f))
            {
                Time.time += 5f;
                Attack(greyling, bite).Stop();
                // The expected value still uses 2, which proves no new roll happened.
                Assert.Equal(Time.time - 2f + 2f * 0.3f / 1.1f, bite.m_lastAttackTime, 3);
                Time.time += 5f;
                ItemDrop.ItemData thrown = Item(s_greylingThrow);
                Attack(greyling, thrown);
                // The throw has a different animation, so a new wait is rolled with interval 3:
                // now − 2 + 3 × 0.3 / 1.1 ≈ now − 1.182.
                Assert.Equal(Time.time - 2f + 3f * 0.3f / 1.1f, thrown.m_lastAttackTime, 3);
            }
        }

        [Fact]
        public void ZeroAttackIntervalsKeepTheGamesTimingLessThePerStarRewind()
        {
            Begin();
            SmallGroupRuntime g = Small("Greyling");
            using (TestHost.Set(g.AttackIntervalMin, 0f))
            using (TestHost.Set(g.AttackIntervalMax, 0f))
            {
                var greyling = Make<Humanoid>(Scene("Greyling"), new Vector3(0f, 0f, 10f), 2);
                ItemDrop.ItemData bite = Item(greyling, "Greyling_attack");
                Attack(greyling, bite);
                // With both intervals at 0, nothing is added and only the rewind is left: now − 2
                // × 0.1 / 1.1 ≈ now − 0.182.
                Assert.Equal(Time.time - 2f * 0.1f / 1.1f, bite.m_lastAttackTime, 3);
            }
        }

        [Fact]
        public void CirclingIsLoggedOnceThreeSecondsAfterAwake()
        {
            Begin();
            using (TestHost.Set(EliteLevelsConfig.DebugLogging, true))
            {
                var greyling = Make<Humanoid>(Scene("Greyling"), new Vector3(0f, 0f, 10f));
                var ai = greyling.GetComponent<MonsterAI>();
                string label = MutationActionLog.Label(greyling);
                int mark = TestHost.LogMark();
                // At 1 s after spawn the three-second point has not passed, so no circling line
                // may appear yet.
                Time.time += 1f;
                ai.UpdateAI(1f);
                Assert.DoesNotContain(TestHost.Log(mark), l => l.Contains(label) && l.Contains("3초 후 재확인"));
                // Three 2 s steps reach 7 s; Single then proves the line is printed once and not
                // again on later updates.
                for (int i = 0; i < 3; i++)
                {
                    Time.time += 2f;
                    ai.UpdateAI(2f);
                }
                // At 0 stars this greyling reads zero distance, duration and interval, matching
                // the defaults in the circling test.
                Assert.Single(TestHost.Log(mark), l => l.Contains(label + " 돌기 값 3초 후 재확인 — distance=0, duration=0, interval=0"));
            }
        }

        // Job 4

        [Fact]
        public void AGreydwarfsClubReachesTheMeleeRangeAndItsStoneKeepsAwayUntilIt()
        {
            Begin();
            var greydwarf = Make<Humanoid>(Scene("Greydwarf"), new Vector3(0f, 0f, 10f));
            var second = Make<Humanoid>(Scene("Greydwarf"), new Vector3(0f, 0f, 12f));
            var elite = Make<Humanoid>(s_greydwarfElite, new Vector3(0f, 0f, 14f));
            // The club's range is raised to 2, and the stone is kept between 2 and 10 m.
            Assert.Equal(2f, Item(greydwarf, "Greydwarf_attack").m_shared.m_aiAttackRange);
            Assert.Equal(2f, Item(greydwarf, "Greydwarf_throw").m_shared.m_aiAttackRangeMin);
            Assert.Equal(10f, Item(greydwarf, "Greydwarf_throw").m_shared.m_aiAttackRange);
            // Two Greydwarfs hold the same shared item data object, so the ranges are set on one
            // shared instance and not copied per creature.
            Assert.Same(Item(greydwarf, "Greydwarf_attack").m_shared, Item(second, "Greydwarf_attack").m_shared);

            GameObject[] prefabItems = Scene("Greydwarf").GetComponent<Humanoid>().m_defaultItems;
            // The prefab's own items keep 1.5 and 5, so the changed values never reach the
            // prefab's shared data.
            Assert.Equal((1.5f, 5f), (Item(prefabItems[0]).m_shared.m_aiAttackRange, Item(prefabItems[1]).m_shared.m_aiAttackRangeMin));
            // The elite holds the prefab's shared data, so it keeps the unchanged ranges.
            Assert.Same(Item(prefabItems[0]).m_shared, Item(elite, "Greydwarf_attack").m_shared);
            Assert.Equal((1.5f, 5f), (Item(elite, "Greydwarf_attack").m_shared.m_aiAttackRange, Item(elite, "Greydwarf_throw").m_shared.m_aiAttackRangeMin));

            using (TestHost.Set(Small("Greydwarf").Enabled, false))
            {
                var ungrouped = Make<Humanoid>(Scene("Greydwarf"), new Vector3(0f, 0f, 16f));
                // A Greydwarf spawned while the group is disabled still reads 2 for the club's
                // range.
                Assert.Equal(2f, Item(ungrouped, "Greydwarf_attack").m_shared.m_aiAttackRange);
            }
        }

        [Fact]
        public void AGreydwarfsFirstMeleeAndFirstThrowAreLoggedOnce()
        {
            Begin();
            using (TestHost.Set(EliteLevelsConfig.DebugLogging, true))
            {
                var greydwarf = Make<Humanoid>(Scene("Greydwarf"), new Vector3(0f, 0f, 10f));
                string label = MutationActionLog.Label(greydwarf);
                int mark = TestHost.LogMark();
                // Two rounds, 5 s apart, each with a melee and a throw; Single below proves each
                // switch is logged only on its first occurrence.
                for (int i = 0; i < 2; i++)
                {
                    Time.time += 5f;
                    Attack(greydwarf, Item(greydwarf, "Greydwarf_attack")).Stop();
                    Attack(greydwarf, Item(greydwarf, "Greydwarf_throw")).Stop();
                }
                var log = TestHost.Log(mark);
                Assert.Single(log, l => l.Contains(label + " 근접→근접공격 처음 전환"));
                Assert.Single(log, l => l.Contains(label + " 원거리→돌던지기 처음 전환"));
            }
        }

        // Job 5

        [Fact]
        public void ATrollsRockThrownAtAPlayer20mAwayPassesThroughItsCentre()
        {
            Begin();
            Player player = TestHost.Player;
            var troll = Make<Humanoid>(Scene("Troll"), player.transform.position + new Vector3(0f, 0f, 20f), 2);
            Attack attack = Attack(troll, Item(troll, "troll_throw"), player);
            Projectile rock = attack.OnAttackTrigger();
            // A 1.5× launch speed goes with gravity scaled by 1.5² = 2.25, which keeps the path's
            // shape while covering it faster.
            Assert.Equal(9.81f * 2.25f, rock.m_gravity, 3);
            Assert.Equal(3.5f, rock.m_aoe);
            // The aimed arc must pass within 1 m of the player's centre point 20 m away.
            Assert.InRange(Miss(rock, player.GetCenterPoint()), 0f, 1f);
        }

        [Fact]
        public void TheRockAimsAtTheAisTargetAndStopsAtMaxAimRange()
        {
            Begin();
            var troll = Make<Humanoid>(Scene("Troll"), new Vector3(50f, 0f, 50f));
            var near = Make<Humanoid>(Scene("Greyling"), new Vector3(62f, 2f, 41f));
            // The rock aims at the AI's target even though Attack is given no target here.
            troll.GetComponent<MonsterAI>().SetTarget(near);
            Projectile rock = Attack(troll, Item(troll, "troll_throw")).OnAttackTrigger();
            Assert.InRange(Miss(rock, near.GetCenterPoint()), 0f, 0.05f);

            var far = Make<Humanoid>(Scene("Greyling"), new Vector3(50f, 0f, 80f));
            troll.GetComponent<MonsterAI>().SetTarget(far);
            // The far greyling is 30 m away; with a 10 m aim limit the rock aims at the point 10 m
            // ahead along +z instead.
            using (TestHost.Set(EliteLevelsConfig.TrollRockMaxAimRange, 10f))
            {
                Time.time += 5f;
                rock = Attack(troll, Item(troll, "troll_throw")).OnAttackTrigger();
                Assert.InRange(Miss(rock, rock.transform.position + new Vector3(0f, 0f, 10f)), 0f, 0.05f);
            }

            // A target straight below the troll, 10 m down.
            troll.GetComponent<MonsterAI>().SetTarget(Make<Humanoid>(Scene("Greyling"), new Vector3(50f, -10f, 50f)));
            Time.time += 5f;
            rock = Attack(troll, Item(troll, "troll_throw")).OnAttackTrigger();
            // Here the rock leaves at the unaimed base speed of 20 m/s times 1.5, which is 30 m/s.
            Assert.Equal(20f * 1.5f, rock.GetVelocity().magnitude, 3);
        }

        [Fact]
        public void WithAimOffTrollsScaleTheirThrowFrostTrollsByTheirOwnSettingsOthersUntouched()
        {
            Begin();
            using (TestHost.Set(EliteLevelsConfig.TrollRockAimAtTarget, false))
            using (TestHost.Set(EliteLevelsConfig.GammeltrollTreeAimAtTarget, false))
            using (TestHost.Set(EliteLevelsConfig.GammeltrollTreeSpeedPercent, 100f))
            using (TestHost.Set(EliteLevelsConfig.GammeltrollTreeAoeRadius, 6f))
            {
                var greydwarf = Make<Humanoid>(Scene("Greydwarf"), new Vector3(0f, 0f, 10f));
                var troll = Make<Humanoid>(Scene("Troll"), new Vector3(0f, 0f, 20f));
                var frost = Make<Humanoid>(s_trollFrost, new Vector3(0f, 0f, 30f));
                Projectile stone = Attack(greydwarf, Item(greydwarf, "Greydwarf_throw")).OnAttackTrigger();
                Projectile rock = Attack(troll, Item(troll, "troll_throw")).OnAttackTrigger();
                Projectile tree = Attack(frost, Item(frost, "gammel_throw")).OnAttackTrigger();
                Vector3 v = stone.GetVelocity();
                // The Greydwarf stone is untouched: 20 m/s, plain 9.81 gravity and no area effect.
                Assert.Equal(20f, v.magnitude, 3);
                Assert.Equal((9.81f, 0f), (stone.m_gravity, stone.m_aoe));
                // With aim off, the troll rock is the stone's velocity scaled by 1.5, with gravity
                // × 2.25 to match.
                Assert.InRange(Vector3.Distance(v * 1.5f, rock.GetVelocity()), 0f, 1e-3f);
                Assert.Equal(9.81f * 2.25f, rock.m_gravity, 3);
                Assert.InRange(Vector3.Distance(v * 2f, tree.GetVelocity()), 0f, 1e-3f);
                // The tree uses its own settings: 100% extra speed doubles the velocity, gravity ×
                // 2² = 4 keeps the arc, and the area radius is the configured 6.
                Assert.Equal((9.81f * 4f, 6f), (tree.m_gravity, tree.m_aoe));
            }
        }
    }
}
