/*
 * Exercises the combat rites and set bonuses end to end. Each test builds a rested player through
 * Rested, whose attuned trophies decide which effects are live, and spawns sturdy creatures with
 * Tough. It then drives damage through Hit, which sends every blow through the game's own Damage
 * call in either direction. Health, status-effect timers and captured console output are compared
 * with exact figures, so a changed default shows up as a changed number. World.Advance moves the
 * shared clock, which is how cooldown tests step past a window or stay inside it.
 */
using System.Linq;
using ExampleHost;
using UnityEngine;
using VikingLib.Stats;
using Xunit;

namespace RestedRites.Tests
{
    public class CombatTests
    {
        /// <summary>A hit the game deals: slash and fire damage from the attacker at the target's centre.</summary>
        private static void Hit(Character attacker, Character target, float slash, float fire = 0f, bool ranged = false)
        {
            // The hit lands at the target's centre point, so area effects such as Brenna's burst
            // measure distances from the victim, not from the attacker.
            var hit = new HitData { m_point = target.GetCenterPoint(), m_ranged = ranged };
            hit.m_damage.m_slash = slash;
            hit.m_damage.m_fire = fire;
            // The attacker is recorded on the hit before Damage runs; several tests assert effects
            // on the attacker, such as reflected damage or a chill.
            hit.SetAttacker(attacker);
            target.Damage(hit);
        }

        /// <summary>A rested local player with these trophies attuned, the last one in the anchor.</summary>
        private static Game Rested(int comfort, string settings, params string[] trophies)
        {
            var game = new Game(settings);
            game.Attune(trophies);
            // Resting at the given comfort and then advancing one second puts the Rested effect in
            // place before any hit; the set tests pass comfort 8 for three pieces and 15 for four.
            World.Rest(comfort);
            World.Advance(1f);
            // Health is raised only after resting, so every asserted figure counts down from 1000
            // rather than from the default.
            game.Player.m_maxHealth = game.Player.m_health = 1000f;
            return game;
        }

        /// <summary>The player's next hit is certain to be critical, and the ones after it are not.</summary>
        private static void CritOnce(Player player)
        {
            int rolls = 0;
            // The condition counts its own evaluations and is true only the first time it is
            // asked, so the 100% critical chance covers exactly one check.
            CharacterStatManager.ReplaceModifiersByOwner(player, "Test", new[] { StatModifier.Flat(CharacterStats.CriticalStrikeChance, 1f, "Test", c => rolls++ == 0, "Test") });
        }

        /// <summary>
        /// Spawns a creature with 1000 health, so no test hit kills it and each loss can be read
        /// straight off 1000.
        /// </summary>
        private static Character Tough(Game game, Vector3 position)
        {
            Character creature = game.Creature(position);
            creature.m_maxHealth = creature.m_health = 1000f;
            return creature;
        }

        [Fact]
        public void CarapaceWardAbsorbsTheFirstHitThenWaitsForItsCooldown()
        {
            using var game = Rested(1, null, "TrophySeekerBrute");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(wolf, game.Player, 100f);
            // The ward takes 80% of the 100 slash, so 20 gets through: 1000 − 20 = 980.
            Assert.Equal(980f, game.Player.GetHealth(), 3);
            Assert.Contains("[Message TopLeft] Carapace Ward absorbed 80% damage! (75s CD)", game.Output);
            Assert.Contains("[DamageText Blocked] CARAPACE WARD (-80%)", game.Output);
            // The attacker is untouched; reflection needs the three-piece set tested next.
            Assert.Equal(1000f, wolf.GetHealth());

            // The ward is on cooldown, so the second hit lands in full: 980 − 100 = 880.
            Hit(wolf, game.Player, 100f);
            Assert.Equal(880f, game.Player.GetHealth(), 3);
            // After the 75 seconds named in the message the ward absorbs 80 again: 880 − 20 = 860.
            World.Advance(75f);
            Hit(wolf, game.Player, 100f);
            Assert.Equal(860f, game.Player.GetHealth(), 3);
        }

        [Fact]
        public void TheHiveChitinThreePieceReflectsHalfTheRawHitWhenTheWardTriggers()
        {
            // Comfort 8 opens three slots, so all three set pieces are active.
            using var game = Rested(8, null, "TrophySeeker", "TrophyTick", "TrophySeekerBrute");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(wolf, game.Player, 100f);
            // Reflection is half of the raw 100, not of the 20 that got through: the wolf goes
            // 1000 → 950.
            Assert.Equal(950f, wolf.GetHealth(), 3);
            Assert.Contains("Carapace Counter: Reflected 50% damage!", game.Output);
        }

        [Fact]
        public void LastStandDefiesOneLethalHitPerCooldown()
        {
            using var game = Rested(1, null, "TrophyBjornUndead");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            // Dropping health to 100 makes the 150 hit lethal, which is the case the rite reacts
            // to.
            game.Player.m_health = 100f;
            Hit(wolf, game.Player, 150f);
            Assert.Equal(450f, game.Player.GetHealth(), 3);
            Assert.Contains("Last Stand: Defied Death!", game.Output);

            // 599 seconds later the rite is still cooling down, so a 500 hit kills.
            World.Advance(599f);
            Hit(wolf, game.Player, 500f);
            Assert.True(game.Player.IsDead());
        }

        [Fact]
        public void WithTheDraugrThreePieceLastStandReturnsSoonerAndRestoresStamina()
        {
            using var game = Rested(8, null, "TrophyDraugr", "TrophyDraugrElite", "TrophyBjornUndead");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            // A 2000 hit on 1000 health is lethal and spends the first Last Stand.
            Hit(wolf, game.Player, 2000f);
            // 300 seconds is far short of the 599 that were not enough without the set, yet the
            // second lethal hit is defied and stamina refills from 10 to 100.
            World.Advance(300f);
            game.Player.m_stamina = 10f;
            game.Player.m_health = 10f;
            Hit(wolf, game.Player, 2000f);
            Assert.False(game.Player.IsDead());
            Assert.Equal(100f, game.Player.m_stamina);
            Assert.Contains("Last Stand: Defied Death & Restored Stamina!", game.Output);
        }

        [Fact]
        public void ABloodboundKillEmpowersOnlyTheNextAttack()
        {
            using var game = Rested(8, null, "TrophyBat", "TrophyLeech", "TrophyCharredMelee");
            // The untoughened creature exists to be killed by the 200 hit; the tough one measures
            // the damage.
            Character weak = game.Creature(new Vector3(1f, 0f, 0f));
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            // Baseline: a plain 10 hit costs 10.
            Hit(game.Player, wolf, 10f);
            Assert.Equal(990f, wolf.GetHealth(), 3);

            Hit(game.Player, weak, 200f);
            Assert.Contains("Bloodbound: Next attack deals 2x damage!", game.Output);
            // The empowered hit doubles: 10 × 2 = 20, so 990 → 970.
            Hit(game.Player, wolf, 10f);
            Assert.Equal(970f, wolf.GetHealth(), 3);
            // One attack spends the bonus; the next 10 hit costs only 10, so 970 → 960.
            Hit(game.Player, wolf, 10f);
            Assert.Equal(960f, wolf.GetHealth(), 3);
        }

        [Fact]
        public void ThePlainsTribeFourPieceAddsFireToPhysicalHits()
        {
            using var game = Rested(15, null, "TrophyGoblin", "TrophySurtling", "TrophyWolf", "TrophyGrowth");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            // 115 is taken from a 100 slash, so the set adds 15 fire; the settings test raises
            // this to 50.
            Hit(game.Player, wolf, 100f);
            Assert.Equal(885f, wolf.GetHealth(), 3);
        }

        [Fact]
        public void TheCharredDuoIncreasesRangedHitsThatCarryFire()
        {
            using var game = Rested(2, null, "TrophyCharredArcher", "TrophyCharredMage");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            // A ranged hit carrying fire: the raw 60 + 40 = 100 becomes 125 taken, so 1000 → 875.
            Hit(game.Player, wolf, 60f, 40f, ranged: true);
            Assert.Equal(875f, wolf.GetHealth(), 3);
            // Neither the melee fire hit nor the ranged hit without fire is raised: each costs
            // 100, so 875 → 675.
            Hit(game.Player, wolf, 60f, 40f);
            Hit(game.Player, wolf, 100f, ranged: true);
            Assert.Equal(675f, wolf.GetHealth(), 3);
        }

        [Fact]
        public void TheGelatinousHordeThreePieceChillsMeleeAttackersOnly()
        {
            using var game = Rested(8, null, "TrophyBlob", "TrophyBlob_Frost", "TrophyBlob_Lava");
            Character melee = Tough(game, new Vector3(1f, 0f, 0f));
            // The archer stands 9 away and hits at range; only the melee attacker may be chilled.
            Character archer = Tough(game, new Vector3(9f, 0f, 0f));
            Hit(melee, game.Player, 10f);
            Hit(archer, game.Player, 10f, ranged: true);
            // The chill lasts 4 seconds on the attacker by default; the settings test shows 6.
            Assert.Equal(4f, melee.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()).m_ttl);
            Assert.Null(archer.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()));
        }

        [Fact]
        public void BrennasCriticalBurstBurnsEachEnemyNearTheHitOnce()
        {
            using var game = Rested(1, null, "TrophySkeletonHildir");
            // The burst needs a critical hit, so the first player hit is forced to be one.
            CritOnce(game.Player);
            Character victim = Tough(game, new Vector3(1f, 0f, 0f));
            Character near = Tough(game, new Vector3(3f, 0f, 0f));
            Character far = Tough(game, new Vector3(6f, 0f, 0f));
            // The tamed creature is 1 from the victim, well inside the burst, so its full health
            // shows it is skipped rather than out of range.
            Character tamed = Tough(game, new Vector3(1f, 0f, 1f));
            tamed.m_tamed = true;

            Hit(game.Player, victim, 100f);
            // The victim takes 100 plus one 35 burst (865), the creature 2 from the hit takes 35
            // once (965), and the one 5 away takes nothing.
            Assert.Equal(new[] { 865f, 965f, 1000f, 1000f }, new[] { victim, near, far, tamed }.Select(c => c.GetHealth()));
            Assert.Equal(1000f, game.Player.GetHealth());
            Assert.Contains("[Effect] vfx_FireballHit(Clone)", game.Output);
        }

        [Fact]
        public void GrowthTarsTheVictimOnAProcAndEveryRangedHitProcsAtFullChance()
        {
            // Heavy 100 and light 0 separate the two kinds of hit: a melee hit uses the light
            // chance and cannot tar, while a ranged hit uses the heavy chance and always does.
            using var game = Rested(1, "[9 - Trophy Rites (Plains)]\nGrowth_TarProcChanceHeavy = 100\nGrowth_TarProcChanceLight = 0\n", "TrophyGrowth");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(game.Player, wolf, 10f);
            Assert.Null(wolf.GetSEMan().GetStatusEffect("Tarred".GetStableHashCode()));
            Hit(game.Player, wolf, 10f, ranged: true);
            // By default the tar lasts 8 seconds.
            Assert.Equal(8f, wolf.GetSEMan().GetStatusEffect("Tarred".GetStableHashCode()).m_ttl);
            Assert.Contains("[Effect] vfx_blobtar_hit(Clone)", game.Output);
        }

        [Fact]
        public void FrostBlobChillsTheVictimOnAProc()
        {
            // A light chance of 100 makes the melee hit certain to chill.
            using var game = Rested(1, "[13 - Trophy Rites (Deep North)]\nFrostBlob_ChillProcChanceLight = 100\n", "TrophyBlob_Frost");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(game.Player, wolf, 10f);
            Assert.Equal(8f, wolf.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()).m_ttl);
            Assert.Contains("[Effect] vfx_Frost(Clone)", game.Output);
        }

        [Fact]
        public void AFenringHitPlaysTheSpeedBoost()
        {
            using var game = Rested(1, null, "TrophyFenring");
            Hit(game.Player, Tough(game, new Vector3(1f, 0f, 0f)), 10f);
            Assert.Contains("[Effect] sfx_frozenking_charge_whoosh(Clone)", game.Output);
        }

        [Fact]
        public void TheWardAndItsCounterReadTheirSettings()
        {
            // The overrides are 50% mitigation, a 30 second cooldown and a 20% reflect.
            using var game = Rested(8, "[11 - Trophy Rites (Mistlands)]\nSeekerSoldier_CooldownSeconds = 30\nSeekerSoldier_DamageMitigation = 50\n"
                + "[16 - Set Bonuses (3-Piece)]\nHiveChitin_3pc_ReflectPercent = 20\n", "TrophySeeker", "TrophyTick", "TrophySeekerBrute");
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(wolf, game.Player, 100f);
            // 50% of 100 is absorbed, so 950; 20% of the raw 100 is reflected, so the wolf drops
            // to 980.
            Assert.Equal(950f, game.Player.GetHealth(), 3);
            Assert.Equal(980f, wolf.GetHealth(), 3);
            Assert.Contains("Carapace Ward absorbed 50% damage! (30s CD)", game.Output);
            Assert.Contains("Carapace Counter: Reflected 20% damage!", game.Output);
            // Exactly 30 seconds later the ward absorbs again: 950 − 50 = 900.
            World.Advance(30f);
            Hit(wolf, game.Player, 100f);
            Assert.Equal(900f, game.Player.GetHealth(), 3);
        }

        /// <summary>
        /// One config is shared by both settings tests; each override differs from the default
        /// asserted earlier, so an ignored setting shows up as the default figure.
        /// </summary>
        private const string Settings = "[9 - Trophy Rites (Plains)]\nGrowth_TarProcChanceLight = 100\nGrowth_TarDuration = 5\nVile_CooldownSeconds = 10\n"
            + "[13 - Trophy Rites (Deep North)]\nFrostBlob_ChillProcChanceHeavy = 100\nFrostBlob_ChillProcChanceLight = 0\nFrostBlob_ChillDuration = 3\n"
            + "[14 - Trophy Rites (Hildir)]\nBrenna_BlastRadius = 6\n"
            + "[15 - Set Bonuses (4-Piece)]\nPlainsTribe_4pc_FireDamagePercent = 50\n"
            + "[16 - Set Bonuses (3-Piece)]\nGelatinousHorde_3pc_ChillDuration = 6\nBloodbound_3pc_EmpoweredDamageMultiplier = 3\nDraugrRevenants_3pc_LastStandCooldownSeconds = 5\n"
            + "[17 - Set Bonuses (2-Piece)]\nCharredDuo_2pc_ElementalArrowDamage = 50\n";

        [Fact]
        public void TheRiteProcsReadTheirSettings()
        {
            using (var game = Rested(1, Settings, "TrophyBjornUndead"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                // With Vile_CooldownSeconds = 10, Last Stand is ready ten seconds after the first
                // defied death, where the default needed more than 599.
                Hit(wolf, game.Player, 2000f);
                World.Advance(10f);
                Hit(wolf, game.Player, 2000f);
                Assert.False(game.Player.IsDead());
            }
            using (var game = Rested(1, Settings, "TrophyGrowth"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(game.Player, wolf, 10f);
                // A light chance of 100 and a 5 second duration make the melee hit tar for 5
                // seconds.
                Assert.Equal(5f, wolf.GetSEMan().GetStatusEffect("Tarred".GetStableHashCode()).m_ttl);
            }
            using (var game = Rested(1, Settings, "TrophyBlob_Frost"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(game.Player, wolf, 10f);
                // With the chances swapped, a melee hit (light 0) never chills, while a ranged hit
                // (heavy 100) does, for the configured 3 seconds.
                Assert.Null(wolf.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()));
                Hit(game.Player, wolf, 10f, ranged: true);
                Assert.Equal(3f, wolf.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()).m_ttl);
            }
            using (var game = Rested(1, Settings, "TrophySkeletonHildir"))
            {
                CritOnce(game.Player);
                Character victim = Tough(game, new Vector3(1f, 0f, 0f));
                // A radius of 6 reaches the creature 5 from the hit that the default radius
                // missed, costing it the 35 burst.
                Character far = Tough(game, new Vector3(6f, 0f, 0f));
                Hit(game.Player, victim, 100f);
                Assert.Equal(965f, far.GetHealth(), 3);
            }
        }

        [Fact]
        public void TheSetProcsReadTheirSettings()
        {
            using (var game = Rested(15, Settings, "TrophyGoblin", "TrophySurtling", "TrophyWolf", "TrophyGrowth"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(game.Player, wolf, 100f);
                // Fire at 50% of the 100 slash: 150 is taken, so 1000 → 850.
                Assert.Equal(850f, wolf.GetHealth(), 3);
            }
            using (var game = Rested(2, Settings, "TrophyCharredArcher", "TrophyCharredMage"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(game.Player, wolf, 60f, 40f, ranged: true);
                // At 50% the raw 100 becomes 150 taken.
                Assert.Equal(850f, wolf.GetHealth(), 3);
            }
            using (var game = Rested(8, Settings, "TrophyBlob", "TrophyBlob_Frost", "TrophyBlob_Lava"))
            {
                Character melee = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(melee, game.Player, 10f);
                // The configured 6 second chill.
                Assert.Equal(6f, melee.GetSEMan().GetStatusEffect("Frost".GetStableHashCode()).m_ttl);
            }
            using (var game = Rested(8, Settings, "TrophyBat", "TrophyLeech", "TrophyCharredMelee"))
            {
                // The kill comes first, so the tough wolf's first hit is the empowered one: 10 × 3
                // = 30, so 1000 → 970.
                Hit(game.Player, game.Creature(new Vector3(1f, 0f, 0f)), 200f);
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(game.Player, wolf, 10f);
                Assert.Equal(970f, wolf.GetHealth(), 3);
                Assert.Contains("Bloodbound: Next attack deals 3x damage!", game.Output);
            }
            using (var game = Rested(8, Settings, "TrophyDraugr", "TrophyDraugrElite", "TrophyBjornUndead"))
            {
                Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
                Hit(wolf, game.Player, 2000f);
                // The set's 5 second cooldown lets the second lethal hit be defied 5 seconds
                // later.
                World.Advance(5f);
                Hit(wolf, game.Player, 2000f);
                Assert.False(game.Player.IsDead());
            }
        }

        [Fact]
        public void HitsByOrOnOthersThanTheLocalPlayerChangeNothing()
        {
            using var game = Rested(1, null, "TrophySeekerBrute");
            // A second player shares the local player's attunement data and is Rested, but it is
            // not the local player.
            var other = new GameObject("Other").AddComponent<Player>();
            other.m_customData = game.Player.m_customData;
            other.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
            Character wolf = Tough(game, new Vector3(1f, 0f, 0f));
            Hit(wolf, other, 50f);
            Assert.Equal(50f, other.GetHealth(), 3);
            Hit(other, wolf, 50f);
            // Hits from the other player and from the wolf on itself are both plain: 50 + 50
            // taken, so 1000 → 900.
            Hit(wolf, wolf, 50f);
            Assert.Equal(900f, wolf.GetHealth(), 3);
            Assert.DoesNotContain("Carapace Ward absorbed", game.Output);
        }
    }
}
