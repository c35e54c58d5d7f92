/*
 * Checks how the plugin's settings are bound, read and applied: the section tags on each ModConfig
 * entry, parsing of a hand-written settings file, the per-slot power shares of each progression
 * model, the common scaling factor and server sync. Slot shares come from
 * PowerCalculator.GetSlotPercent for slots 0 to 3 at a given comfort. They are rounded to three
 * decimals so the exact float comparisons hold.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using ExampleHost;
using Jotunn.Managers;
using RestedRites.Configuration;
using RestedRites.Models;
using RestedRites.Rites;
using VikingLib.Stats;
using Xunit;

namespace RestedRites.Tests
{
    public class SettingsTests
    {
        private static float[] Slots(int comfort) => Enumerable.Range(0, 4).Select(s => (float)System.Math.Round(PowerCalculator.GetSlotPercent(s, comfort), 3)).ToArray();

        [Fact]
        public void EveryEntryIsBoundUnderItsSectionWithItsOrderCategoryAndAdminFlag()
        {
            using var game = new Game();
            // Reads every public static ModConfig property. Array properties are indexed by
            // comfort, so element 0 is skipped; CustomComfortRows[8] is the Comfort_08 row.
            var entries = typeof(ModConfig).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.GetValue(null)).SelectMany(v => v is ConfigEntryBase[] rows ? rows.Skip(1) : new[] { (ConfigEntryBase)v }).ToList();
            // Adding or removing a setting changes this count.
            Assert.Equal(166, entries.Count);
            foreach (ConfigEntryBase entry in entries)
            {
                var attributes = Assert.IsType<ConfigurationManagerAttributes>(Assert.Single(entry.Description.Tags));
                Assert.Equal(entry.Section, attributes.Category);
                Assert.NotNull(attributes.Order);
                // Every section except 18 and 19 is admin-only.
                Assert.Equal(!entry.Section.StartsWith("18 - ") && !entry.Section.StartsWith("19 - "), attributes.IsAdminOnly);
            }
            Assert.Equal((ProgressionModel.Reservoir, 110), (ModConfig.ProgressionType.Value, ((ConfigurationManagerAttributes)ModConfig.ProgressionType.Description.Tags[0]).Order));
            // The default custom row for comfort 8 equals the reservoir shares at comfort 8
            // checked below.
            Assert.Equal(("3.1 - Custom Progression Table", "100.0, 50.0, 2.5, 0.0"), (ModConfig.CustomComfortRows[8].Section, ModConfig.CustomComfortRows[8].Value));
        }

        [Fact]
        public void ValuesSavedInTheFileAreTheValuesRead()
        {
            // CommonScalingFactor under General is ignored in favour of the one in its own
            // section. The commented-out line has no effect, lowercase "uniform" still parses, and
            // the key Draugr_SneakAttackMultiplier fills Draugr_SneakDamage.
            using var game = new Game("## Settings file\n[1 - General]\n\n# Setting type: Boolean\nLogRestingTransitions = false\nCommonScalingFactor = 3\n"
                + "[2 - Rested Duration]\nDurationPerComfortSeconds = twenty\n[3 - Power & Progression]\n# ProgressionType = Custom\nCommonScalingFactor = 2\nProgressionType = uniform\n"
                + "[7 - Trophy Rites (Swamp)]\nDraugr_SneakAttackMultiplier = 2.5\n");
            Assert.False(ModConfig.LogRestingTransitions.Value);
            Assert.Equal(2f, ModConfig.CommonScalingFactor.Value);
            Assert.Equal(ProgressionModel.Uniform, ModConfig.ProgressionType.Value);
            Assert.Equal(2.5f, ModConfig.Draugr_SneakDamage.Value);
            // Settings absent from the file or unparseable, like "twenty", keep their defaults of
            // 10 minutes and 20 s per comfort.
            Assert.Equal(10f, ModConfig.BaseDurationMinutes.Value);
            Assert.Equal(20f, ModConfig.DurationPerComfortSeconds.Value);
            Assert.Contains("Config value of setting \"2 - Rested Duration.DurationPerComfortSeconds\" could not be parsed and will be ignored.", game.Output);
            Assert.Contains("RestedRites v0.4.0 loaded successfully.", game.Output);
        }

        [Fact]
        public void TheReservoirAndUniformTablesGiveEachSlotsShare()
        {
            using (var game = new Game())
            {
                // Reservoir is the default model. At comfort 8 the 2.5 share still counts as an
                // active slot, so GetActiveSlots(8) is 3.
                Assert.Equal(new[] { 100f, 50f, 2.5f, 0f }, Slots(8));
                Assert.Equal(3, PowerCalculator.GetActiveSlots(8));
                Assert.Equal(new[] { 100f, 70f, 57.5f, 45f }, Slots(30));
                // At comfort 0, slot 0 still holds its full share.
                Assert.Equal(new[] { 100f, 0f, 0f, 0f }, Slots(0));
            }
            using (var game = new Game("[3 - Power & Progression]\nProgressionType = Uniform\n"))
            {
                // Uniform gives each open slot the same share: three slots at comfort 8, two at
                // comfort 7.
                Assert.Equal(new[] { 50.8f, 50.8f, 50.8f, 0f }, Slots(8));
                Assert.Equal(new[] { 72.5f, 72.5f, 0f, 0f }, Slots(7));
            }
        }

        [Fact]
        public void TheLinearFormulaFollowsTheCheckpointsAndIncrement()
        {
            using (var game = new Game("[3 - Power & Progression]\nProgressionType = LinearFormula\n"))
            {
                // With the default checkpoints, comfort 4 opens only slot 0 and comfort 10 opens
                // three slots. At comfort 24, slot 3 passes slots 1 and 2.
                Assert.Equal(new[] { 100f, 50f, 17.5f, 0f }, Slots(10));
                Assert.Equal(new[] { 100f, 0f, 0f, 0f }, Slots(4));
                Assert.Equal(new[] { 100f, 50f, 50f, 72.5f }, Slots(24));
            }
            using (var game = new Game("[3 - Power & Progression]\nProgressionType = LinearFormula\nCheckpoint2 = 2\nCheckpoint3 = 3\nPowerIncrement = 0.5\n"))
            {
                // Lowering the checkpoints to 2 and 3 opens slots 1 and 2 by comfort 3.
                Assert.Equal(new[] { 100f, 50f, 50f, 0f }, Slots(3));
            }
        }

        [Fact]
        public void TheCustomTableReadsItsRowsSkippingBadTokensAndClampingValues()
        {
            using var game = new Game("[3 - Power & Progression]\nProgressionType = Custom\n"
                + "[3.1 - Custom Progression Table]\nComfort_01 = 80\nComfort_08 = 90, abc, 120, -5\nComfort_09 = 7: 60; 40 30\n");
            Assert.Equal(new[] { 80f, 0f, 0f, 0f }, Slots(1));
            // In the Comfort_08 row, "abc" leaves slot 1 at 0, 120 is clamped to 100 and -5 to 0.
            Assert.Equal(new[] { 90f, 0f, 100f, 0f }, Slots(8));
            // The Comfort_09 row drops the text before the colon and accepts semicolons and spaces
            // as separators.
            Assert.Equal(new[] { 60f, 40f, 30f, 0f }, Slots(9));
            // Comfort 10 has no row in the file, so its default row applies.
            Assert.Equal(new[] { 100f, 50f, 17.5f, 0f }, Slots(10));
        }

        [Fact]
        public void TheCommonScalingFactorScalesEveryRitesPower()
        {
            using var game = new Game("[3 - Power & Progression]\nCommonScalingFactor = 2\n");
            game.Attune("TrophyDeer", "TrophyBoar");
            World.Rest(5);
            World.Advance(1f);
            var modifiers = CharacterStatManager.GetModifiers(game.Player);
            // Compare 0.15 and 0.6 for the same rites at comfort 5 with the default factor.
            Assert.Equal(1f, modifiers.Single(m => m.Stat == CharacterStats.FoodDurationMultiplier).Value, 5);
            Assert.Equal(0.36f, modifiers.Single(m => m.Stat == CharacterStats.StaminaRegen).Value, 5);
        }

        [Fact]
        public void AServerSyncRebuildsThePowerTableAndReappliesTheLocalPlayersBonuses()
        {
            using var game = new Game();
            game.Attune("TrophyDeer", "TrophyBoar");
            World.Rest(2);
            World.Advance(1f);
            Assert.Equal("Rested 2 (Boar, Deer)", game.Rested.m_name);

            // Switching to LinearFormula leaves only slot 0 open at comfort 2. The running effect
            // is renamed with Boar alone, and Deer's stamina regen modifier goes without resting
            // again.
            SynchronizationManager.ApplyServerConfiguration(World.PluginObject.GetComponent<RestedRitesPlugin>().Config,
                new[] { ("3 - Power & Progression", "ProgressionType", "LinearFormula") });
            Assert.Contains("Server configuration synchronized successfully.", game.Output);
            Assert.Equal(new[] { 100f, 0f, 0f, 0f }, Slots(2));
            Assert.Equal("Rested 2 (Boar)", game.Rested.m_name);
            Assert.DoesNotContain(CharacterStatManager.GetModifiers(game.Player), m => m.Stat == CharacterStats.StaminaRegen);

            // Disabling removes every RestedRites modifier. Enabling in the next sync restores
            // them, even with an unparseable CommonScalingFactor in the same batch.
            SynchronizationManager.ApplyServerConfiguration(World.PluginObject.GetComponent<RestedRitesPlugin>().Config, new[] { ("1 - General", "Enabled", "false") });
            Assert.DoesNotContain(CharacterStatManager.GetModifiers(game.Player), m => Equals(m.Owner, "RestedRites"));
            SynchronizationManager.ApplyServerConfiguration(World.PluginObject.GetComponent<RestedRitesPlugin>().Config,
                new[] { ("1 - General", "Enabled", "true"), ("3 - Power & Progression", "CommonScalingFactor", "double") });
            Assert.Contains(CharacterStatManager.GetModifiers(game.Player), m => m.Stat == CharacterStats.FoodDurationMultiplier && Equals(m.Owner, "RestedRites"));
        }
    }
}
