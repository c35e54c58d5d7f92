/*
 * Example host for the RestedRites plug-in: loads it as BepInEx does into a freshly loaded world,
 * spawns the local player, mounts each trophy named on the command line on an item stand and
 * attunes it with Shift+E, rests at the given comfort, lets a few seconds pass and prints what the
 * plug-in shows, then saves the player and unloads the plug-in.
 * Usage: dotnet run --project examples/Host -- [comfort] [trophy prefab ...]
 */
using System;
using System.Linq;
using UnityEngine;
using VikingLib.UI.Hub;

namespace ExampleHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int comfort = args.Length > 0 && int.TryParse(args[0], out int given) ? given : 5;
            string[] trophies = args.Skip(1).DefaultIfEmpty("TrophyBoar").ToArray();

            World.LoadPlugin();
            World.LoadWorld();
            Player player = World.SpawnPlayer();

            ItemStand stand = null;
            for (int i = 0; i < trophies.Length; i++)
            {
                stand = World.PlaceItemStand(new Vector3(2f, 0f, i));
                stand.UseItem(player, World.Item(trophies[i]));
                World.ShiftUse(stand);
            }

            World.Rest(comfort);
            World.Advance(5f);

            StatusEffect rested = player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
            Console.WriteLine("--- Item stand ---\n" + stand.GetHoverText());
            Console.WriteLine("--- Rested ---\n" + rested?.m_name + "\n" + rested?.GetTooltipString());
            Console.WriteLine("--- Rites hub ---\n" + VikingHubRegistry.Tabs.First(t => t.Id == "rites").GetPortalSummary().PrimaryText);

            var profile = new ZPackage();
            player.Save(profile);
            Console.WriteLine("--- Saved custom data ---");
            foreach (var pair in player.m_customData)
            {
                Console.WriteLine($"{pair.Key} = {pair.Value}");
            }

            World.UnloadPlugin();
        }
    }
}
