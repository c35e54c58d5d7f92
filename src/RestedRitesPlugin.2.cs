/*
 * Entry point of the plugin. On load it keeps the logger in a static field, then runs a fixed
 * sequence: config binding, power table setup, stat adapter registration and applying every
 * Harmony patch in the assembly. It then subscribes to Jotunn's configuration sync event, which
 * reloads the power table and reapplies Rested modifiers for the local player. On destroy it
 * removes its own patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;
using Jotunn.Managers;
using RestedRites.Configuration;
using RestedRites.Rites;
using RestedRites.Services;
using System.Runtime.CompilerServices;

namespace RestedRites
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class RestedRitesPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.vallerex.restedrites";
        public const string ModName = "RestedRites";
        public const string ModVersion = "0.2.1";

        /// <summary>
        /// Static so other classes can log through the plugin; it stays null until Awake runs.
        /// </summary>
        internal static ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Log.LogInfo($"RestedRites v{ModVersion} initializing...");

            // 1. Initialize Config & Binds
            ModConfig.Init(Config);

            // 2. Initialize Power Calculator
            PowerCalculator.Initialize();

            // 3. Register Status Adapter
            RestedRitesStatAdapter.Init();

            // 4. Apply Harmony Patches
            _harmony = new Harmony(ModGuid);
            // PatchAll applies every Harmony-attributed patch class in this assembly under the
            // mod's GUID.
            _harmony.PatchAll();

            // 5. Register Sync Handler
            HookJotunnSync();

            Log.LogInfo($"RestedRites v{ModVersion} loaded successfully.");
        }

        /// <summary>
        /// NoInlining keeps this method as its own JIT unit, so Jotunn's SynchronizationManager
        /// type is resolved only when this method is first called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HookJotunnSync()
        {
            SynchronizationManager.OnConfigurationSynchronized += (sender, args) =>
            {
                // Runs whenever Jotunn applies a configuration received from the server. The power
                // table is reloaded before the modifiers are reapplied, so the reapplied values
                // come from the new table.
                Log.LogInfo("Server configuration synchronized successfully. Reloading power table and reapplying active Rested Rites modifiers...");
                PowerCalculator.ReloadTable();
                Patches.SERestedPatch.ReapplyCustomModifiers(Player.m_localPlayer);
            };
        }

        private void OnDestroy()
        {
            // The null check covers the case where Awake stopped before the Harmony instance was
            // created.
            _harmony?.UnpatchSelf();
        }
    }
}
