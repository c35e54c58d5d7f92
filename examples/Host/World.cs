/*
 * The example host's game and loader part. LoadPlugin does what BepInEx does: a GameObject with the
 * plug-in added, whose Awake the engine runs. LoadWorld sets up what the game has once a world is
 * loaded: the clock, ObjectDB with the trophy items, ZNetScene with the item stands, materials and
 * effect prefabs, floating text and the HUD. The rest plays the player: spawning, placing item
 * stands, resting by a fire, and letting game time pass frame by frame.
 */
using System;
using System.Linq;
using RestedRites;
using RestedRites.Rites;
using UnityEngine;

namespace ExampleHost
{
    /// <summary>An effect prefab of the game: a copy that wakes in the world writes its name, as it would play.</summary>
    public class PlayedEffect : MonoBehaviour
    {
        private void Awake() => Console.WriteLine($"[Effect] {name}");
    }

    public static class World
    {
        public static readonly string[] EffectPrefabs =
        {
            "sfx_lore", "vfx_StaminaUpgrade", "sfx_Potion_stamina_Start", "fx_crit", "vfx_blocked", "fx_StaffShield_Hit",
            "sfx_metal_blocked_overlay", "vfx_HealthUpgrade", "sfx_dverger_heal_finish", "vfx_blobtar_hit", "vfx_Frost",
            "sfx_frozenking_charge_whoosh", "vfx_FireballHit", "vfx_BombBlob_explode_frost"
        };

        public static GameObject PluginObject { get; private set; }
        public static Player Player { get; private set; }

        private static GameObject s_fire;
        private static Piece s_bed;

        public static void LoadPlugin()
        {
            PluginObject = new GameObject("BepInEx_Manager");
            PluginObject.AddComponent<RestedRitesPlugin>();
        }

        public static void UnloadPlugin() => UnityEngine.Object.Destroy(PluginObject);

        public static void LoadWorld()
        {
            Time.time = 0f;
            new GameObject("_ZNet").AddComponent<ZNet>();
            new GameObject("_DamageText").AddComponent<DamageText>();
            new GameObject("_Hud").AddComponent<Hud>();

            var objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
            foreach (string trophy in RiteDatabase.GetAllRites().SelectMany(r => r.AlternatePrefabs.Prepend(r.PrefabName)).Append("TrophyEikthyr").Distinct())
            {
                objectDB.m_items.Add(CreateItem(trophy, "$item_trophy_" + trophy.Substring(6).ToLowerInvariant(), trophy.Substring(6) + " trophy", ItemDrop.ItemData.ItemType.Trophy));
            }
            foreach (string material in new[] { "Wood", "LeatherScraps", "FineWood", "BronzeNails" })
            {
                objectDB.m_items.Add(CreateItem(material, "$item_" + material.ToLowerInvariant(), material, ItemDrop.ItemData.ItemType.Material));
            }

            // The scene's prefabs are in place before ZNetScene wakes, as when the game loads them.
            var sceneObject = new GameObject("_ZNetScene");
            sceneObject.SetActive(false);
            var scene = sceneObject.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(objectDB.m_items);
            scene.m_prefabs.Add(CreateStandPiece("itemstand", objectDB));
            scene.m_prefabs.Add(CreateStandPiece("itemstandh", objectDB));
            foreach (string effect in EffectPrefabs)
            {
                var prefab = new GameObject(effect);
                prefab.SetActive(false);
                prefab.AddComponent<PlayedEffect>();
                scene.m_prefabs.Add(prefab);
            }
            sceneObject.SetActive(true);
        }

        private static GameObject CreateItem(string prefabName, string sharedName, string englishName, ItemDrop.ItemData.ItemType type)
        {
            var prefab = new GameObject(prefabName);
            prefab.SetActive(false);
            var itemDrop = prefab.AddComponent<ItemDrop>();
            itemDrop.m_itemData.m_shared.m_name = sharedName;
            itemDrop.m_itemData.m_shared.m_description = sharedName + "_description";
            itemDrop.m_itemData.m_shared.m_itemType = type;
            itemDrop.m_itemData.m_shared.m_icons = new[] { new Sprite { name = prefabName } };
            itemDrop.m_itemData.m_dropPrefab = prefab;
            Localization.instance.AddWord(sharedName.Substring(1), englishName);
            return prefab;
        }

        private static GameObject CreateStandPiece(string prefabName, ObjectDB objectDB)
        {
            var prefab = new GameObject(prefabName);
            prefab.SetActive(false);
            prefab.AddComponent<Piece>().m_resources = new[]
            {
                new Piece.Requirement { m_resItem = objectDB.GetItemPrefab("FineWood").GetComponent<ItemDrop>(), m_amount = 10 },
                new Piece.Requirement { m_resItem = objectDB.GetItemPrefab("BronzeNails").GetComponent<ItemDrop>(), m_amount = 1 }
            };
            return prefab;
        }

        /// <summary>The world closes: the player, the fire and the comfort pieces go.</summary>
        public static void UnloadWorld()
        {
            UnityEngine.Object.Destroy(Player?.gameObject);
            UnityEngine.Object.Destroy(s_fire);
            UnityEngine.Object.Destroy(s_bed?.gameObject);
            s_fire = null;
            s_bed = null;
        }

        /// <summary>The local player enters the world, with the custom data of a saved profile if given.</summary>
        public static Player SpawnPlayer(ZPackage savedProfile = null)
        {
            var playerObject = new GameObject("Player");
            playerObject.AddComponent<Collider>();
            Player = playerObject.AddComponent<Player>();
            if (savedProfile != null)
            {
                Player.Load(savedProfile);
            }
            Player.m_localPlayer = Player;
            Player.OnSpawned(false);
            return Player;
        }

        public static ItemStand PlaceItemStand(Vector3 position)
        {
            var standObject = new GameObject("itemstand");
            standObject.transform.position = position;
            var attach = new GameObject("attach");
            attach.transform.position = position;
            attach.transform.SetParent(standObject.transform);
            var stand = standObject.AddComponent<ItemStand>();
            stand.m_attachOther = attach.transform;
            stand.m_dropSpawnPoint = standObject.transform;
            return stand;
        }

        public static ItemDrop.ItemData Item(string prefabName) => ObjectDB.instance.GetItemPrefab(prefabName).GetComponent<ItemDrop>().m_itemData;

        /// <summary>Shift+E on the stand: the use key with a Shift key held.</summary>
        public static bool ShiftUse(ItemStand stand)
        {
            Input.SetKey(KeyCode.LeftShift, true);
            bool used = stand.Interact(Player, false, false);
            Input.SetKey(KeyCode.LeftShift, false);
            return used;
        }

        /// <summary>The player sits by a burning fire, with pieces around that give the comfort asked for.</summary>
        public static void Rest(int comfort)
        {
            Vector3 position = Player.transform.position;
            if (s_fire == null)
            {
                s_fire = new GameObject("fire_pit");
                s_fire.transform.position = position;
                s_fire.AddComponent<EffectArea>().m_type = EffectArea.Type.Heat;
            }
            if (s_bed == null)
            {
                var bed = new GameObject("bed");
                bed.transform.position = position;
                s_bed = bed.AddComponent<Piece>();
            }
            s_bed.m_comfort = comfort - 1;
            Player.m_sitting = true;
            Player.UpdateEnvStatusEffects(0f);
        }

        /// <summary>The player gets up and the fire goes out.</summary>
        public static void StopResting()
        {
            Player.m_sitting = false;
            UnityEngine.Object.Destroy(s_fire);
        }

        /// <summary>Game time passes in frames of the given length: the clocks, the player's surroundings, its effects and the HUD.</summary>
        public static void Advance(float seconds, float frame = 1f)
        {
            for (float passed = 0f; passed < seconds; passed += frame)
            {
                ZNet.instance.m_netTime += frame;
                Time.time += frame;
                Time.deltaTime = frame;
                Player.UpdateEnvStatusEffects(frame);
                Player.GetSEMan().Update(frame);
                Hud.instance.UpdateStatusEffects(Player.GetSEMan().GetStatusEffects());
            }
        }
    }
}
