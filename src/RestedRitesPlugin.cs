/*
 * Grants trophy-based bonuses while the player is Rested, and this plugin is the entry point that
 * wires it up. Awake runs once: it binds config, prepares the power calculator and stat adapter,
 * registers the Rites hub tab, applies all Harmony patches in the assembly, and then subscribes to
 * Jotunn config sync. After each server sync, the handler rebuilds the power table and reapplies
 * modifiers to the local player. OnDestroy removes the tab by its id and undoes the patches.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using RestedRites.Configuration;
using RestedRites.Rites;
using RestedRites.Services;
using RestedRites.Patches;
using RestedRites.UI;
using System.Runtime.CompilerServices;
using VikingLib.UI.Hub;

namespace RestedRites
{
    /// <summary>
    /// Jotunn requires the server and every client to have this mod, with versions matching at
    /// least to the minor number.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class RestedRitesPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.vallerex.restedrites";
        public const string ModName = "RestedRites";
        public const string ModVersion = "0.4.0";

        /// <summary>
        /// Static so other classes can log through the plugin's BepInEx logger, and only valid once
        /// Awake has assigned it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;

        /// <summary>
        /// The steps run in the order shown, so config is already bound when the calculator,
        /// adapter, tab and patches are set up.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Log.LogInfo($"{ModName} v{ModVersion} initializing...");

            // 1. Load and bind configurations
            ModConfig.Init(Config);

            // 2. Initialize power calculator
            PowerCalculator.Initialize();

            // 3. Register the stat adapter
            RestedRitesStatAdapter.Init();

            // 4. Register Viking Lib unified Hub Tab
            VikingHubRegistry.RegisterTab(new RitesHubTab());

            // 5. Patch classes dynamically using standard Harmony
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();

            // 6. Register synchronization callbacks to catch live configuration changes
            HookJotunnSync();

            Log.LogInfo($"{ModName} v{ModVersion} loaded successfully.");
        }

        /// <summary>
        /// NoInlining keeps this a separate call, so its reference to Jotunn's
        /// SynchronizationManager is resolved only when this method is compiled, not as part of
        /// Awake.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HookJotunnSync()
        {
            // Runs on every sync, not just the first, so the power table and modifiers follow each
            // server change while the game is running.
            SynchronizationManager.OnConfigurationSynchronized += (sender, args) =>
            {
                Log.LogInfo("Server configuration synchronized successfully. Reloading power table and reapplying active Rested Rites modifiers...");
                PowerCalculator.ReloadTable();

                // Reapply buff modifiers for local player if they are currently rested
                SERestedPatch.ReapplyCustomModifiers(Player.m_localPlayer);
            };
        }

        private void OnDestroy()
        {
            // The id must match RitesHubTab.TabId, or the tab stays registered after the plugin is
            // destroyed.
            VikingHubRegistry.UnregisterTab("rites");
            // Null-conditional, because Awake may have stopped before the Harmony instance was
            // created.
            _harmony?.UnpatchSelf();
        }
    }
}
