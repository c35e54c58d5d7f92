/*
 * Drives the plugin through ExampleHost's Game and static World helpers: attuning trophies,
 * resting at a given comfort, advancing time and respawning from saved profiles. It then checks
 * the Rested effect's name, duration, regen and skill fields, the comfort tiers kept per player
 * and the stat modifiers owned by RestedRites. Tiers persist as a semicolon-separated custom data
 * string with one comfort:remaining:original entry each, which the save and respawn tests read
 * back. Other tests cover the HUD rows, the disabled mod and the log line written when resting is
 * lost.
 */
using System.Collections.Generic;
using System.Linq;
using ExampleHost;
using HarmonyLib;
using RestedRites.Services;
using TMPro;
using UnityEngine;
using VikingLib.StatusEffects;
using VikingLib.Stats;
using Xunit;

namespace RestedRites.Tests
{
    public class RestedTests
    {
        /// <summary>
        /// Only modifiers whose Owner equals "RestedRites" count, so modifiers from other sources
        /// on the same character don't disturb the assertions.
        /// </summary>
        private static List<StatModifier> OwnModifiers(Character character) =>
            CharacterStatManager.GetModifiers(character).Where(m => Equals(m.Owner, "RestedRites")).ToList();

        /// <summary>A saved profile holding one custom data entry.</summary>
        private static ZPackage Profile(string key, string value)
        {
            // Written in the order the profile is read on respawn: an entry count, then one key
            // and one value.
            var profile = new ZPackage();
            profile.Write(1);
            profile.Write(key);
            profile.Write(value);
            return profile;
        }

        [Fact]
        public void RestingAtComfortFiveGivesTheCustomDurationAndNamesTheActiveRites()
        {
            using var game = new Game();
            game.Attune("TrophyDeer", "TrophyBoar");
            World.Rest(5);
            World.Advance(2f);

            var rested = (SE_Rested)game.Rested;
            // The name lists Boar before Deer even though Deer is attuned first.
            Assert.Equal("Rested 5 (Boar, Deer)", rested.m_name);
            // With the defaults of 10 minutes base and 20 s per comfort, comfort 5 gives 600 + (5
            // − 1) × 20 = 680 s, the 11m 20s of the tooltip, and comfort 1 gives 600 s.
            Assert.Equal(680f, rested.m_ttl);
            Assert.Equal("Remaining: 11m 20s (Total: 11m 20s)", rested.GetTooltipString());
            // With default settings the regen multiplier stays at 1 and no skill is raised.
            Assert.Equal(1f, rested.m_healthRegenMultiplier);
            Assert.Equal(Skills.SkillType.None, rested.m_raiseSkill);
        }

        [Fact]
        public void WithoutRitesTheNameIsTheComfortAndTheVanillaFormulaGivesTheDuration()
        {
            using var game = new Game("[2 - Rested Duration]\nEnableCustomDuration = false\n");
            World.Rest(5);
            World.Advance(1f);

            Assert.Equal("Rested 5", game.Rested.m_name);
            // With the custom duration turned off, comfort 5 lasts 720 s instead of 680.
            Assert.Equal(720f, game.Rested.m_ttl);
        }

        [Fact]
        public void BaselineSettingsSetRegenAndSkillGainUnlessADvergrRiteIsActive()
        {
            using var game = new Game("[4 - Baseline Rested]\nEnableBaselineRestedBuff = true\n");
            World.Rest(1);
            World.Advance(1f);
            var rested = (SE_Rested)game.Rested;
            // A multiplier of 1.5 shows as +50% and 2 as +100% in the tooltip lines checked below.
            Assert.Equal((1.5f, 2f, 2f), (rested.m_healthRegenMultiplier, rested.m_staminaRegenMultiplier, rested.m_eitrRegenMultiplier));
            Assert.Equal((Skills.SkillType.All, 0.5f), (rested.m_raiseSkill, rested.m_raiseSkillModifier));
            Assert.StartsWith("Health regen: +50%\nStamina regen: +100%\nEitr regen: +100%\nSkill improvement: +50%\nRemaining:", rested.GetTooltipString());

            // Attuning after the effect is already running leaves the skill fields as they were
            // set when resting began. The Dvergr value shows only when the rite is active before
            // resting, as in the second game.
            game.Attune("TrophyDvergr");
            Assert.Equal((Skills.SkillType.All, 0.5f), (rested.m_raiseSkill, rested.m_raiseSkillModifier));
            // The first Game is disposed before the second is built, since both work through the
            // static World.
            game.Dispose();

            using var dvergrOnly = new Game("[11 - Trophy Rites (Mistlands)]\nDvergr_SkillExperienceGain = 20\n");
            dvergrOnly.Attune("TrophyDvergr");
            World.Rest(1);
            World.Advance(1f);
            // The percent setting 20 becomes a modifier of 0.2.
            Assert.Equal(0.2f, ((SE_Rested)dvergrOnly.Rested).m_raiseSkillModifier, 5);
        }

        [Fact]
        public void AHigherTierRunsOutFirstThenStepsDownAndTheLastEndsTheEffect()
        {
            using var game = new Game();
            game.Attune("TrophyBoar");
            // Timeline: comfort 8 is rested from 0 to 100 s, so it ends at 100 + 740 = 840.
            // Comfort 3 is rested until 300 s, so it ends at 300 + 640 = 940.
            World.Rest(8);
            World.Advance(100f);
            World.Rest(3);
            World.Advance(200f);
            World.StopResting();
            Assert.Equal(new[] { 3, 8 }, RestedBuffManager.GetTiers(game.Player).Keys.OrderBy(k => k));

            // At 840 s the comfort 8 tier runs out and comfort 3 takes over, with 100 s (1m 40s)
            // left.
            World.Advance(600f);
            Assert.Contains("[Message Center] Rested comfort stepped down to Comfort 3 (1m 40s remaining)", game.Output);
            Assert.Equal("Rested 3 (Boar)", game.Rested.m_name);
            Assert.Equal(3, RestedBuffManager.GetActiveComfort(game.Player));
            Assert.NotEmpty(OwnModifiers(game.Player));

            // The clock is now at 941 s, one second past comfort 3's end, so Rested, every owned
            // modifier and the saved tier string all go.
            World.Advance(41f);
            Assert.Null(game.Rested);
            Assert.Equal(0, RestedBuffManager.GetActiveComfort(game.Player));
            Assert.Empty(OwnModifiers(game.Player));
            Assert.Equal("", game.Player.m_customData["RestedRites_ComfortTiers"]);
        }

        [Fact]
        public void AnActiveAbominationRiteMakesTheTiersRunOutLater()
        {
            using var game = new Game();
            // Comfort 1 alone would end at 600 s. With the Abomination rite the effect is still
            // there at 1100 s and gone by 1250 s.
            game.Attune("TrophyAbomination");
            World.Rest(1);
            World.StopResting();
            World.Advance(1100f);
            Assert.NotNull(game.Rested);
            World.Advance(150f);
            Assert.Null(game.Rested);
        }

        [Fact]
        public void SavedTiersBringRestedBackWithTheTimeThatWasLeft()
        {
            using var game = new Game();
            // Resting ends at 10 s, so the comfort 5 tier expires at 690 s. At 190 s it has 500 of
            // its 680 s left, which is the string saved below.
            World.Rest(5);
            World.Advance(10f);
            World.StopResting();
            World.Advance(180f);
            var profile = new ZPackage();
            game.Player.Save(profile);
            Assert.Equal("5:500.0:680.0", game.Player.m_customData["RestedRites_ComfortTiers"]);

            // Respawning from that profile restores comfort 5 with the 500 s that were left.
            game.Respawn(profile);
            Assert.Equal(5, RestedBuffManager.GetActiveComfort(game.Player));
            Assert.Equal(500f, game.Rested.GetRemaningTime(), 3);

            // An entry with no time left brings no Rested effect back.
            game.Respawn(Profile("RestedRites_ComfortTiers", "5:0.0:680.0"));
            Assert.Null(game.Rested);
        }

        [Fact]
        public void TheSaveStringParsesBackSkippingMalformedAndSpentTiers()
        {
            using var game = new Game();
            // "5:300" keeps comfort 5 with 300 s and its default 680 s total. "x:1" and "bad" are
            // malformed, "4:-5:100" has no time left, and "8:100.5:900.0" keeps both saved
            // numbers.
            game.Respawn(Profile("RestedRites_ComfortTiers", "5:300;x:1;4:-5:100;8:100.5:900.0;bad"));

            var tiers = RestedBuffManager.GetTiers(game.Player);
            Assert.Equal(new[] { 1, 5, 8 }, tiers.Keys.OrderBy(k => k));
            Assert.Equal((680f, 300d), (tiers[5].OriginalDuration, tiers[5].ExpiresAt));
            Assert.Equal((900f, 100.5d), (tiers[8].OriginalDuration, tiers[8].ExpiresAt));
        }

        [Fact]
        public void WhileRestedTheLocalPlayerHoldsTheActiveRitesAndSetsModifiers()
        {
            using var game = new Game();
            game.Attune("TrophyBoar");
            Assert.Empty(OwnModifiers(game.Player));
            World.Rest(1);
            World.Advance(1f);
            // At comfort 1 with only Boar attuned, a single modifier is expected: food duration
            // increased by 0.5.
            var food = Assert.Single(OwnModifiers(game.Player));
            Assert.Equal((CharacterStats.FoodDurationMultiplier, ModifierKind.Increased, 0.5f), (food.Stat, food.Kind, food.Value));

            game.Attune("TrophyDeer");
            World.Rest(5);
            World.Advance(1f);
            var modifiers = OwnModifiers(game.Player);
            // With Deer added and comfort 5, stamina regen is 0.6 and Boar's food bonus falls to
            // 0.15. A sprint efficiency modifier labelled for the 2pc bonus also appears.
            Assert.Equal(0.6f, modifiers.Single(m => m.Stat == CharacterStats.StaminaRegen).Value, 5);
            Assert.Equal(0.15f, modifiers.Single(m => m.Stat == CharacterStats.FoodDurationMultiplier).Value, 5);
            Assert.Contains(modifiers, m => m.Stat == CharacterStats.SprintEfficiency && m.Label == "Pioneers of the Wilds (2pc)");

            // A player other than the local one gets no modifiers from SyncPlayer.
            var other = new GameObject("Other").AddComponent<Player>();
            RestedRitesStatAdapter.SyncPlayer(other);
            Assert.Empty(OwnModifiers(other));
        }

        [Fact]
        public void WithTheModDisabledNoBonusesAreHeld()
        {
            // With Enabled false the Rested effect still appears, but no modifier is held.
            using var game = new Game("[1 - General]\nEnabled = false\n");
            game.Player.m_customData["RestedRites_AttunedTrophies"] = "TrophyBoar";
            World.Rest(1);
            World.Advance(1f);
            Assert.NotNull(game.Rested);
            Assert.Empty(OwnModifiers(game.Player));
        }

        [Fact]
        public void TheHudRowsShowTheRestedNameAndTooltipAndVikingLibTooltips()
        {
            using var game = new Game();
            game.Attune("TrophyBoar");
            game.Player.GetSEMan().AddStatusEffect(new VikingStatusEffect { name = "Stoneskin", m_name = "Stoneskin", m_tooltip = "+10 Armor" });
            World.Rest(1);
            World.Advance(1f);
            var wet = game.Player.GetSEMan().AddStatusEffect(new StatusEffect { name = "Wet", m_name = "Wet" });
            World.StopResting();
            World.Advance(1f);

            // HUD rows are matched to status effects by index, through the private m_statusEffects
            // list read with Traverse.
            var rows = Traverse.Create(Hud.instance).Field<List<RectTransform>>("m_statusEffects").Value;
            var effects = game.Player.GetSEMan().GetStatusEffects();
            var restedRow = rows[effects.IndexOf(game.Rested)];
            Assert.Equal("Rested 1 (Boar)", restedRow.Find("Name").GetComponent<TMP_Text>().text);
            var tooltip = restedRow.GetComponent<UITooltip>();
            // Resting lasted 1 s and 1 s has passed since, so 599 of the 600 s total remain.
            Assert.Equal(("Rested 1 (Boar)", "Remaining: 9m 59s (Total: 10m)"), (tooltip.m_topic, tooltip.m_text));
            // A VikingStatusEffect row takes its tooltip topic and text from m_name and m_tooltip.
            var vikingTooltip = rows[effects.FindIndex(e => e is VikingStatusEffect)].GetComponent<UITooltip>();
            Assert.Equal(("Stoneskin", "+10 Armor"), (vikingTooltip.m_topic, vikingTooltip.m_text));

            World.Advance(600f);
            Assert.Null(game.Rested);
            // Once Rested has ended, the row now showing the plain Wet effect carries no tooltip.
            Assert.Null(rows[effects.IndexOf(wet)].GetComponent<UITooltip>());
        }

        [Fact]
        public void LosingRestingLogsEachCauseFound()
        {
            using var game = new Game();
            World.Rest(1);
            World.Advance(1f);
            World.StopResting();
            // m_sensed adds the enemies cause alongside the missing fire and shelter.
            game.Player.m_sensed = true;
            World.Advance(1f);
            Assert.Contains("Player lost Resting status. Reason: No nearby fire (distance to burning fireplace exceeded or fire extinguished); "
                + "Insufficient shelter / No roof (not sheltered and not sitting); Enemies nearby (hostile creature alerted or sensing player)", game.Output);
        }

        [Fact]
        public void LosingRestingWithNoCauseFoundLogsAnUnknownCondition()
        {
            using var game = new Game();
            World.Rest(1);
            // The campfire effect and sitting rule out the fire and shelter causes. No check
            // matches, so the unknown reason is logged.
            game.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectCampFire);
            World.StopResting();
            game.Player.m_sitting = true;
            World.Advance(1f);
            Assert.Contains("Player lost Resting status. Reason: Unknown condition changed", game.Output);
        }
    }
}
