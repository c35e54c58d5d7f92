/*
 * Each test plays a fresh game through the example host: the plug-in loaded as BepInEx loads it
 * (with an optional settings file), a loaded world and a spawned local player. Console output,
 * where the plug-in logs and the game shows messages, is captured. Tests run one at a time because
 * the game, the loader and the libraries are process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using ExampleHost;
using RestedRites;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestedRites.Tests
{
    public sealed class Game : IDisposable
    {
        public static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, RestedRitesPlugin.ModGuid + ".cfg");

        private readonly TextWriter m_console = Console.Out;
        private readonly StringWriter m_output = new StringWriter();
        private readonly List<GameObject> m_creatures = new List<GameObject>();

        public Game(string settings = null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.Delete(ConfigFile);
            if (settings != null)
            {
                File.WriteAllText(ConfigFile, settings);
            }
            Console.SetOut(m_output);
            World.LoadPlugin();
            World.LoadWorld();
            Player = World.SpawnPlayer();
        }

        public Player Player { get; private set; }

        public string Output => m_output.ToString();

        /// <summary>The player leaves the world with the saved profile and spawns again.</summary>
        public void Respawn(ZPackage profile)
        {
            World.UnloadWorld();
            Player = World.SpawnPlayer(profile);
        }

        /// <summary>Mounts the trophy on a new item stand beside the player.</summary>
        public ItemStand Mount(string trophy)
        {
            ItemStand stand = World.PlaceItemStand(new Vector3(2f, 0f, 0f));
            stand.UseItem(Player, World.Item(trophy));
            return stand;
        }

        /// <summary>Mounts each trophy on a stand of its own and attunes it with Shift+E, in the order given.</summary>
        public void Attune(params string[] trophies)
        {
            foreach (string trophy in trophies)
            {
                World.ShiftUse(Mount(trophy));
            }
        }

        /// <summary>A creature of the game at that position, found by physics queries.</summary>
        public Character Creature(Vector3 position)
        {
            var creature = new GameObject("Wolf");
            m_creatures.Add(creature);
            creature.transform.position = position;
            creature.AddComponent<Collider>();
            return creature.AddComponent<Character>();
        }

        public StatusEffect Rested => Player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);

        public void Dispose()
        {
            World.UnloadPlugin();
            World.UnloadWorld();
            m_creatures.ForEach(c => UnityEngine.Object.Destroy(c));
            Console.SetOut(m_console);
            File.Delete(ConfigFile);
        }
    }
}
