/*
 * Exercises each elite mutation on spawned creatures. Helpers spawn mutants directly or through
 * the spawn console command, build hits, advance the shared clock while driving MonsterAI updates,
 * and read private Character state by reflection. Most tests pair a mutant with a plain creature
 * of the same prefab and star count, so any difference between the two comes from the mutation
 * alone. Every test first calls TestHost.ClearCreatures, and the time-based tests rely on Tick
 * moving Time.time before each AI update.
 */
using System.Collections.Generic;
using System.Linq;
using EliteLevels.Config;
using EliteLevels.Mutations;
using EliteLevels.Mutations.Effects;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace EliteLevels.Tests
{
    public class MutationTests
    {
        /// <summary>
        /// Spawns an elite of the given prefab, stars and mutation at (x, 0, 0); the default x of
        /// 20 keeps it away from the origin, which the stealth test relies on when it later moves a
        /// creature to x 3.
        /// </summary>
        private static T Mutant<T>(string prefab, int stars, MutationType mutation, float x = 20f) where T : Character =>
            TestHost.Elite<T>(prefab, new Vector3(x, 0f, 0f), stars, mutation);

        /// <summary>
        /// Spawns through the console command instead of the API, with cheats on only inside the
        /// using block, and fails unless a reply line holds the confirmation text.
        /// </summary>
        private static Character SpawnByCommand(string prefab, int stars, string mutation)
        {
            List<string> reply;
            using (TestHost.Cheats(true))
                reply = TestHost.Run($"elitelevels_spawn {prefab} {stars} {mutation}");
            Assert.Contains(reply, l => l.Contains("소환 완료"));
            // Takes the newest character as the spawned one, so it assumes the command appends to
            // the end of the character list.
            return Character.GetAllCharacters().Last();
        }

        /// <summary>
        /// Builds a blunt hit with optional fire and a fixed push force of 10, which the Smash test
        /// uses as its baseline. A null attacker gives a hit with no source, as the Undying and
        /// Regeneration tests use.
        /// </summary>
        private static HitData Hit(Character attacker, float blunt, float fire = 0f)
        {
            var hit = new HitData { m_damage = new HitData.DamageTypes { m_blunt = blunt, m_fire = fire }, m_pushForce = 10f };
            hit.SetAttacker(attacker);
            return hit;
        }

        /// <summary>
        /// Moves the clock first and then runs one AI update per creature in argument order, so
        /// every effect sees the new time and the same dt.
        /// </summary>
        private static void Tick(float dt, params Character[] creatures)
        {
            Time.time += dt;
            foreach (Character c in creatures) c.GetComponent<MonsterAI>().UpdateAI(dt);
        }

        /// <summary>
        /// Both helpers read private Character fields through Harmony's AccessTools, since the
        /// tests check animator speed and accumulated stagger that are not otherwise exposed.
        /// </summary>
        private static float AnimatorSpeed(Character c) => ((Animator)AccessTools.Field(typeof(Character), "m_animator").GetValue(c)).speed;
        private static float Stagger(Character c) => (float)AccessTools.Field(typeof(Character), "m_staggerDamage").GetValue(c);
        /// <summary>
        /// Both helpers include inactive children. Neither is the negation of the other: a mix of
        /// enabled and disabled renderers makes both false.
        /// </summary>
        private static bool Visible(Character c) => c.GetComponentsInChildren<Renderer>(true).All(r => r.enabled);
        private static bool Hidden(Character c) => c.GetComponentsInChildren<Renderer>(true).All(r => !r.enabled);

        /// <summary>
        /// Equips the first inventory item so StartAttack has a weapon attack, then hands back the
        /// running Attack so callers can read its damage factor or stop it.
        /// </summary>
        private static Attack StartWeaponAttack(Humanoid h)
        {
            h.EquipItem(h.GetInventory().GetAllItems()[0]);
            Assert.True(h.StartAttack(null, false));
            return h.GetCurrentAttack();
        }

        [Fact]
        public void BerserkSpeedsUpAndHitsHarderAtOrBelowTheThreshold()
        {
            TestHost.ClearCreatures();
            var berserk = Mutant<Humanoid>("Greydwarf", 1, MutationType.Berserk);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            // Health 40 counts as low enough to trigger while 50 does not, as shown after the heal
            // below. The plain twin proves the 1.25 speed and the extra 1.4 damage come only from
            // Berserk, on top of the plain 1.5 level damage factor.
            berserk.SetHealth(40f);
            plain.SetHealth(40f);
            Tick(0.1f, berserk, plain);
            Assert.Equal(1.25f, AnimatorSpeed(berserk), 3);
            Assert.Equal(1f, AnimatorSpeed(plain), 3);
            Assert.Equal(1.5f * 1.4f, StartWeaponAttack(berserk).GetLevelDamageFactor(), 3);
            Assert.Equal(1.5f, StartWeaponAttack(plain).GetLevelDamageFactor(), 3);

            // Healing to 50 lifts it above the trigger, and one tick restores speed 1 and the
            // plain factor on the attack that is still current.
            berserk.Heal(10f);
            Tick(0.1f, berserk);
            Assert.Equal(1f, AnimatorSpeed(berserk), 3);
            Assert.Equal(1.5f, berserk.GetCurrentAttack().GetLevelDamageFactor(), 3);
        }

        [Fact]
        public void BerserkMultipliesWithARunningAttackPatternSpeed()
        {
            TestHost.ClearCreatures();
            var troll = Mutant<Humanoid>("Troll", 1, MutationType.Berserk);
            // Pinning the slam pattern's speed to exactly 1.6 with zero duration makes the
            // expected animator speed exact. The overrides last only for the using block.
            var slam = EliteLevels.AI.BigMonsterGroups.FindGroupFor(troll).Attacks["attack"];
            using (TestHost.Set(slam.SpeedMin, 1.6f))
            using (TestHost.Set(slam.SpeedMax, 1.6f))
            using (TestHost.Set(slam.Duration, 0f))
            {
                // Twenty percent of max health puts the troll in berserk, giving 1.25 before the
                // attack and 1.25 × 1.6 = 2 while it runs. The value must survive both an AI tick
                // and an Attack.Update, and it drops back to 1.25 only when the attack stops.
                troll.SetHealth(troll.GetMaxHealth() * 0.2f);
                Tick(0.1f, troll);
                Attack attack = StartWeaponAttack(troll);
                Assert.Equal(1.25f * 1.6f, AnimatorSpeed(troll), 3);
                Tick(0.1f, troll);
                attack.Update(0.1f);
                Assert.Equal(1.25f * 1.6f, AnimatorSpeed(troll), 3);
                attack.Stop();
                Assert.Equal(1.25f, AnimatorSpeed(troll), 3);
            }
        }

        [Fact]
        public void PiercingCountsArmourAtOneMinusIgnoreForItsOwnHitsOnly()
        {
            TestHost.ClearCreatures();
            var piercer = Mutant<Humanoid>("Greydwarf", 1, MutationType.Piercing);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            var a = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            var b = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            // Both targets get armour 10 and take the same 30 blunt hit. The plain attacker's hit
            // leaves 60 and the piercer's leaves 57, so piercing lets 3 more through.
            a.m_bodyArmor = b.m_bodyArmor = 10f;
            a.Damage(Hit(plain, 30f));
            b.Damage(Hit(piercer, 30f));
            Assert.Equal(60f, a.GetHealth(), 3);
            Assert.Equal(57f, b.GetHealth(), 3);
            // A later plain hit on the same target takes 20 again (57 to 37), so the piercer's
            // armour change never sticks to the target.
            b.Damage(Hit(plain, 30f));
            Assert.Equal(37f, b.GetHealth(), 3);
        }

        [Fact]
        public void SmashHitsPushHarderAndBuildStaggerFaster()
        {
            TestHost.ClearCreatures();
            var smasher = Mutant<Humanoid>("Greydwarf", 1, MutationType.Smash);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            var a = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            var b = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            // The hits are kept in variables because the mutation writes back into the HitData:
            // the push force goes from 10 to 25, and stagger built from 30 damage doubles to 60
            // while health loss stays equal.
            HitData plainHit = Hit(plain, 30f), smashHit = Hit(smasher, 30f);
            a.Damage(plainHit);
            b.Damage(smashHit);
            Assert.Equal(10f, plainHit.m_pushForce, 3);
            Assert.Equal(25f, smashHit.m_pushForce, 3);
            Assert.Equal(30f, Stagger(a), 3);
            Assert.Equal(60f, Stagger(b), 3);
            Assert.Equal(a.GetHealth(), b.GetHealth(), 3);
        }

        [Fact]
        public void ArmoredTakesLessPhysicalDamageButFullFire()
        {
            TestHost.ClearCreatures();
            var armored = SpawnByCommand("Greydwarf", 1, "armored");
            var plain = SpawnByCommand("Greydwarf", 1, "none");
            // The expected loss spells out the rule the test checks. The plain creature loses 30
            // from 80. The armored one loses 25 × 0.65 + 5 = 21.25, so the physical part is cut
            // while the fire part counts in full.
            armored.m_bodyArmor = plain.m_bodyArmor = 5f;
            armored.Damage(Hit(TestHost.Player, 30f, fire: 10f));
            plain.Damage(Hit(TestHost.Player, 30f, fire: 10f));
            Assert.Equal(80f - 30f, plain.GetHealth(), 3);
            Assert.Equal(80f - (25f * 0.65f + 5f), armored.GetHealth(), 3);
        }

        [Fact]
        public void UndyingSurvivesTheFirstLethalHitOnceThenIsInvincibleForAWhile()
        {
            TestHost.ClearCreatures();
            var undying = Mutant<Humanoid>("Greydwarf", 1, MutationType.Undying);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            // A 100 hit kills the plain twin but leaves Undying at exactly 1 health and records
            // the used flag in its ZDO.
            undying.Damage(Hit(null, 100f));
            plain.Damage(Hit(null, 100f));
            Assert.True(plain.IsDead());
            Assert.Equal(1f, undying.GetHealth(), 3);
            Assert.True(EliteZdo.IsUndyingUsed(undying.GetComponent<ZNetView>().GetZDO()));

            // One second later a second lethal hit still leaves 1 health (the invincible window).
            // By 2.5 s after the save the window has ended, and since the save is spent the hit
            // kills.
            Time.time += 1f;
            undying.Damage(Hit(null, 100f));
            Assert.Equal(1f, undying.GetHealth(), 3);
            Time.time += 1.5f;
            undying.Damage(Hit(null, 100f));
            Assert.True(undying.IsDead());
        }

        [Fact]
        public void UndyingIgnoresNonLethalHitsAndKeepsItsUsedFlagInTheZdo()
        {
            TestHost.ClearCreatures();
            var undying = Mutant<Humanoid>("Greydwarf", 1, MutationType.Undying);
            ZDO zdo = undying.GetComponent<ZNetView>().GetZDO();
            // A 30 hit only brings health from 80 to 50 and must not spend the save. Only the
            // later lethal hit does.
            undying.Damage(Hit(null, 30f));
            Assert.Equal(50f, undying.GetHealth(), 3);
            Assert.False(EliteZdo.IsUndyingUsed(zdo));
            undying.Damage(Hit(null, 100f));
            Assert.Equal(1f, undying.GetHealth(), 3);

            // Rebuilding the creature from the same ZDO checks that the used flag outlives the
            // object. Five seconds is past the invincible window, so the reloaded creature dies
            // instead of being saved again.
            Object.Destroy(undying.gameObject);
            var reloaded = ZNetScene.instance.CreateObject(zdo).GetComponent<Character>();
            Time.time += 5f;
            reloaded.Damage(Hit(null, 100f));
            Assert.True(reloaded.IsDead());
        }

        [Fact]
        public void RegenerationHealsEachAiUpdateByMaxHealthPercentTimesDt()
        {
            TestHost.ClearCreatures();
            var regen = Mutant<Humanoid>("Greydwarf", 1, MutationType.Regeneration);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            regen.SetHealth(40f);
            plain.SetHealth(40f);
            // Over 0.5 s the mutant gains 0.4, a rate of 0.8 per second, while the plain twin at
            // the same health gains nothing.
            Tick(0.5f, regen, plain);
            Assert.Equal(40.4f, regen.GetHealth(), 3);
            Assert.Equal(40f, plain.GetHealth(), 3);
        }

        [Fact]
        public void RegenerationPausesAfterAHitAndRunsOnlyOnTheOwner()
        {
            TestHost.ClearCreatures();
            var regen = Mutant<Humanoid>("Greydwarf", 1, MutationType.Regeneration);
            regen.SetHealth(40f);
            // The hit brings health to 30, and a tick 1 s later heals nothing because of the
            // pause. The next 2.5 s tick heals 2 = 0.8 × 2.5, so once the pause has passed a tick
            // is scaled by its whole dt.
            regen.Damage(Hit(null, 10f));
            Tick(1f, regen);
            Assert.Equal(30f, regen.GetHealth(), 3);
            Tick(2.5f, regen);
            Assert.Equal(32f, regen.GetHealth(), 3);

            // Handing ownership to another peer's id stops healing on this peer, even though the
            // pause has long passed.
            regen.GetComponent<ZNetView>().GetZDO().SetOwner(ZNet.instance.GetUID() + 1);
            Tick(1f, regen);
            Assert.Equal(32f, regen.GetHealth(), 3);
        }

        [Fact]
        public void StealthHidesAfterTheDelayAndShowsAgainAfterTheDuration()
        {
            TestHost.ClearCreatures();
            var stealth = Mutant<Humanoid>("Greydwarf", 1, MutationType.Stealth);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            ZDO zdo = stealth.GetComponent<ZNetView>().GetZDO();
            // The first short tick leaves it visible. After a further 5.5 s it is hidden, with the
            // flag mirrored in the ZDO, while the plain twin stays visible. Another 5.5 s ends the
            // hidden span and clears the flag.
            Tick(0.1f, stealth, plain);
            Assert.True(Visible(stealth));
            Tick(5.5f, stealth, plain);
            Assert.True(Hidden(stealth));
            Assert.True(EliteZdo.IsStealthHidden(zdo));
            Assert.True(Visible(plain));
            Tick(5.5f, stealth);
            Assert.True(Visible(stealth));
            Assert.False(EliteZdo.IsStealthHidden(zdo));
        }

        [Fact]
        public void StealthBreaksOnAHitAnAttackOrANearPlayerAndAHitRestartsTheDelay()
        {
            TestHost.ClearCreatures();
            var s = Mutant<Humanoid>("Greydwarf", 1, MutationType.Stealth);
            Tick(0.1f, s);
            Tick(5.5f, s);
            Assert.True(Hidden(s));

            // A hit while hidden reveals it on the next tick. A second hit 3 s later restarts the
            // delay, so it is still visible 3 s after that and hidden only once 5.5 s have passed
            // since the second hit.
            Tick(1f, s);
            s.Damage(Hit(null, 1f));
            Tick(0.1f, s);
            Assert.True(Visible(s));
            Tick(3f, s);
            s.Damage(Hit(null, 1f));
            Tick(3f, s);
            Assert.True(Visible(s));
            Tick(2.5f, s);
            Assert.True(Hidden(s));

            Tick(1f, s);
            // Starting an attack reveals it on the next tick.
            StartWeaponAttack(s);
            Tick(0.1f, s);
            Assert.True(Visible(s));

            Tick(5.5f, s);
            Assert.True(Hidden(s));
            // Moving from x 20 to x 3 is what this test treats as coming near a player, which
            // reveals it.
            s.transform.position = new Vector3(3f, 0f, 0f);
            Tick(0.1f, s);
            Assert.True(Visible(s));
        }

        [Fact]
        public void StealthOnAPeerThatDoesNotOwnItFollowsTheZdoFlag()
        {
            TestHost.ClearCreatures();
            var s = Mutant<Humanoid>("Greydwarf", 1, MutationType.Stealth);
            ZDO zdo = s.GetComponent<ZNetView>().GetZDO();
            // On a peer that does not own the creature, the renderers follow only the ZDO flag set
            // here and ignore its own timers, even across a 10 s tick.
            zdo.SetOwner(ZNet.instance.GetUID() + 1);
            EliteZdo.SetStealthHidden(zdo, true);
            Tick(10f, s);
            Assert.True(Hidden(s));
            EliteZdo.SetStealthHidden(zdo, false);
            Tick(0.1f, s);
            Assert.True(Visible(s));
        }

        [Fact]
        public void SwiftMultipliesMoveSpeedsOnTopOfTheStarBonus()
        {
            TestHost.ClearCreatures();
            var swift = Mutant<Humanoid>("Greydwarf", 1, MutationType.Swift);
            var plain = Mutant<Humanoid>("Greydwarf", 1, MutationType.None);
            // The run speed shows the star bonus, 1.03 at one star, applied to a base of 2. Swift
            // multiplies walk, run and swim by a further 1.4 on top of that.
            Assert.Equal(2f * 1.03f, plain.m_runSpeed, 3);
            Assert.Equal(2f * 1.03f * 1.4f, swift.m_runSpeed, 3);
            Assert.Equal(1.03f * 1.4f, swift.m_walkSpeed, 3);
            Assert.Equal(1.03f * 1.4f, swift.m_swimSpeed, 3);
        }

        [Fact]
        public void GoldenRefusesAttacksFleesTurnsGoldAndDropsMoreLoot()
        {
            TestHost.ClearCreatures();
            var golden = SpawnByCommand("Boar", 1, "golden");
            var plain = SpawnByCommand("Boar", 1, "none");
            // The golden boar refuses to start an attack, while the plain one can.
            Assert.False(golden.StartAttack(null, false));
            Assert.True(plain.StartAttack(null, false));

            var ai = golden.GetComponent<MonsterAI>();
            // Golden flee values replace the plain ones: 20 s becomes 1000000 s, and the
            // low-health flee threshold is 2.
            Assert.Equal(2f, ai.m_fleeIfLowHealth);
            Assert.Equal(1000000f, ai.m_fleeTimeSinceHurt);
            Assert.Equal(20f, plain.GetComponent<MonsterAI>().m_fleeTimeSinceHurt);

            // The tint moves each channel from white toward the gold target by 0.55. For example,
            // blue becomes 1 + (0.25 − 1) × 0.55 = 0.5875. The plain boar's blue stays 1.
            Color tint = golden.GetComponentsInChildren<Renderer>(true)[0].materials[0].GetColor("_Color");
            Assert.Equal(1f + (0.85f - 1f) * 0.55f, tint.g, 3);
            Assert.Equal(1f + (0.25f - 1f) * 0.55f, tint.b, 3);
            Assert.Equal(1f, plain.GetComponentsInChildren<Renderer>(true)[0].materials[0].GetColor("_Color").b, 3);

            // A fixed seed makes the drop rolls repeatable, and Meat reads the RawMeat count from
            // one generated drop list. The golden boar is expected to roll 4 to 9 against 2 to 3
            // for the plain one.
            Random.InitState(6);
            int Meat(Character c) => c.GetComponent<CharacterDrop>().GenerateDropList().First(d => d.Key.name == "RawMeat").Value;
            Assert.InRange(Meat(golden), 4, 9);
            Assert.InRange(Meat(plain), 2, 3);
        }

        [Fact]
        public void GoldenFleeBonusRaisesEachCreaturesOwnStarSpeedOnEverySetLevel()
        {
            TestHost.ClearCreatures();
            // The flee bonus is raised to 50% only inside this using block. Each creature keeps
            // its own star factor: 1.09 × 1.5 at three stars and 1.03 × 1.5 at one.
            using (TestHost.Set(EliteLevelsConfig.GoldenFleeSpeedBonusPercent, 50f))
            {
                var three = Mutant<Humanoid>("Troll", 3, MutationType.Golden);
                var one = Mutant<Humanoid>("Troll", 1, MutationType.Golden);
                Assert.Equal(1.09f * 1.5f, three.m_walkSpeed, 3);
                Assert.Equal(1.03f * 1.5f, one.m_walkSpeed, 3);
                // After SetLevel(2) the speeds are still 1.03 × 1.5 and 2 × 1.03 × 1.5, so
                // applying the level again does not stack the bonus a second time.
                one.SetLevel(2);
                Assert.Equal(1.03f * 1.5f, one.m_walkSpeed, 3);
                Assert.Equal(2f * 1.03f * 1.5f, one.m_runSpeed, 3);
            }
        }

        [Fact]
        public void GoldenHumanoidsAreBlockedTooAndTamedGoldensAttackAndStopFleeing()
        {
            TestHost.ClearCreatures();
            var greydwarf = Mutant<Humanoid>("Greydwarf", 1, MutationType.Golden);
            // A golden humanoid with a weapon is refused as well, until it is tamed.
            greydwarf.EquipItem(greydwarf.GetInventory().GetAllItems()[0]);
            Assert.False(greydwarf.StartAttack(null, false));
            greydwarf.SetTamed(true);
            Assert.True(greydwarf.StartAttack(null, false));

            var boar = Mutant<Character>("Boar", 1, MutationType.Golden);
            // Taming through Tameable lets the boar attack and puts the flee values back to the
            // plain 20 s and 0.
            boar.GetComponent<Tameable>().Tame();
            Assert.True(boar.StartAttack(null, false));
            Assert.Equal(20f, boar.GetComponent<MonsterAI>().m_fleeTimeSinceHurt);
            Assert.Equal(0f, boar.GetComponent<MonsterAI>().m_fleeIfLowHealth);
        }

        [Fact]
        public void DestroyingACreatureDropsItFromThePerCreatureTables()
        {
            TestHost.ClearCreatures();
            var s = Mutant<Humanoid>("Greydwarf", 1, MutationType.Stealth);
            var golden = Mutant<Character>("Boar", 1, MutationType.Golden);
            Tick(0.1f, s);
            Tick(5.5f, s);
            // The hit after hiding sets a last-hit time, and with no tick since then the stealth
            // visual is still hidden, so both tables hold entries before the destroy.
            s.Damage(Hit(null, 1f));
            Assert.True(EliteStealthVisual.IsHidden(s));

            Object.Destroy(s.gameObject);
            Object.Destroy(golden.gameObject);
            // After destruction the lookups must report no entry: not hidden, timers at negative
            // infinity, and no tint to apply. Clear must also accept a destroyed creature without
            // throwing.
            Assert.False(EliteStealthVisual.IsHidden(s));
            Assert.Equal(float.NegativeInfinity, MutationTimers.GetLastHitTime(s));
            Assert.Equal(float.NegativeInfinity, MutationTimers.GetLastActiveTime(s));
            Assert.False(MutationGoldenVisual.ApplyGoldTint(golden));
            MutationGoldenVisual.Clear(golden);
        }
    }
}
