/*
 * Builds a Game, which loads the plugin, and checks what loading sets up. It checks the startup
 * log line, the bound settings, the hub tab, the glossary rows and the exact list of methods
 * Harmony patched under the mod's id. It then unloads the plugin through World and checks that the
 * tab and every patch owned by that id are gone.
 */
using System.Linq;
using ExampleHost;
using HarmonyLib;
using RestedRites.Configuration;
using VikingLib.UI;
using VikingLib.UI.Hub;
using Xunit;

namespace RestedRites.Tests
{
    public class PluginLoadTests
    {
        /// <summary>
        /// Collects every Harmony-patched method whose patch owners include the mod id, as sorted
        /// Type.Method names. A method with two patched overloads appears twice, as
        /// SEMan.AddStatusEffect does below.
        /// </summary>
        private static string[] OwnPatchedMethods() => Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(RestedRitesPlugin.ModGuid))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void LoadingBindsSettingsRegistersTheTabAndPatchesTheGameThenOnDestroyUndoesIt()
        {
            using (var game = new Game())
            {
                Assert.Contains("RestedRites v0.4.0 loaded successfully.", game.Output);
                Assert.True(ModConfig.ModEnabled.Value);
                Assert.Contains(VikingHubRegistry.Tabs, t => t.Id == "rites");
                // Writing an attuned trophy into the player's custom data gives the glossary
                // something to list under the Rested Rites category.
                game.Player.m_customData["RestedRites_AttunedTrophies"] = "TrophyBoar";
                Assert.Contains(CharacterStatsGlossaryPanel.Show(game.Player), r => r.Category == "Rested Rites");
                Assert.Equal(new[]
                {
                    "Hud.UpdateStatusEffects", "ItemData.GetTooltip", "ItemStand.GetHoverText", "ItemStand.Interact",
                    "Player.OnSpawned", "Player.Save", "Player.UpdateEnvStatusEffects", "SE_Rested.ResetTime", "SE_Rested.Setup",
                    "SE_Rested.UpdateStatusEffect", "SE_Rested.UpdateTTL", "SE_Stats.GetTooltipString", "SEMan.AddStatusEffect",
                    "SEMan.AddStatusEffect", "StatusEffect.GetTooltipString", "StatusEffect.IsDone", "StatusEffect.Stop", "ZNetScene.Awake"
                }, OwnPatchedMethods());

                // Unloading goes through World, so it runs inside the using block before the Game
                // is disposed.
                World.UnloadPlugin();
                Assert.DoesNotContain(VikingHubRegistry.Tabs, t => t.Id == "rites");
                Assert.Empty(OwnPatchedMethods());
            }
        }
    }
}
