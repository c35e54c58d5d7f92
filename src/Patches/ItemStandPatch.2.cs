/*
 * Harmony patches that let an item stand holding a rite trophy act as an attunement altar, plus a
 * scene-load patch that changes two stand recipes. Both stand patches resolve the attached trophy
 * the same way: the stand's item hash goes through ObjectDB to a prefab, and the "(Clone)" suffix
 * is stripped before the name is looked up in RiteDatabase. The hover postfix replaces the stand's
 * text with the item, the take binding, the attune state, the rite and set progress. The Interact
 * prefix sends Shift or alt presses to AttunementManager and FeedbackManager instead of the
 * default interaction. ItemStandRecipePatch runs after ZNetScene.Awake and replaces the piece
 * requirements of the two stand prefabs.
 */
using System;
using System.Linq;
using System.Text;
using HarmonyLib;
using UnityEngine;
using RestedRites.Configuration;
using RestedRites.Rites;
using RestedRites.Services;
using static ItemDrop.ItemData;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(ItemStand))]
    public static class ItemStandPatch
    {
        /// <summary>
        /// Returns null when the stand is null, when its attached hash is 0 (nothing attached) or
        /// when ObjectDB has not been created yet.
        /// </summary>
        public static GameObject GetAttachedItemPrefabObject(ItemStand stand)
        {
            if (stand == null) return null;
            int itemHash = stand.GetAttachedItem();
            if (itemHash != 0 && ObjectDB.instance != null)
            {
                return ObjectDB.instance.GetItemPrefab(itemHash);
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null when nothing resolves, so callers can test with
        /// string.IsNullOrEmpty.
        /// </summary>
        public static string GetAttachedItemPrefab(ItemStand stand)
        {
            GameObject prefab = GetAttachedItemPrefabObject(stand);
            if (prefab != null)
            {
                return CleanPrefabName(prefab.name);
            }
            return string.Empty;
        }

        /// <summary>
        /// Strips the instance suffix so a name like "Name(Clone)" becomes "Name" before the rite
        /// lookup.
        /// </summary>
        private static string CleanPrefabName(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            return raw.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// Overwrites __result entirely instead of appending. Vanilla text is kept only when the
        /// mod is off, nothing is attached, the trophy has no rite or there is no local player.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("GetHoverText")]
        public static void GetHoverText_Postfix(ItemStand __instance, ref string __result)
        {
            if (!ModConfig.ModEnabled.Value || __instance == null || !__instance.HaveAttachment()) return;

            GameObject prefab = GetAttachedItemPrefabObject(__instance);
            if (prefab == null) return;

            string prefabName = CleanPrefabName(prefab.name);
            if (string.IsNullOrEmpty(prefabName) || !RiteDatabase.TryGetRite(prefabName, out TrophyRite rite)) return;

            Player player = Player.m_localPlayer;
            if (player == null) return;

            StringBuilder sb = new StringBuilder();
            
            // 1. Display attached item info (Name + creature type)
            string standName = Localization.instance != null ? Localization.instance.Localize(__instance.m_name) : "Item stand";
            // When the prefab has no ItemDrop with a shared name, or localization is unavailable,
            // the label falls back to the rite's creature name followed by " trophy".
            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            string itemName;
            if (itemDrop != null && itemDrop.m_itemData?.m_shared?.m_name != null && Localization.instance != null)
            {
                itemName = Localization.instance.Localize(itemDrop.m_itemData.m_shared.m_name);
            }
            else
            {
                itemName = rite.CreatureName + " trophy";
            }

            sb.Append(standName + " (" + itemName + ")");

            // 2. Display ItemStand interaction bindings
            sb.Append("\n[<color=yellow><b>$ui_hold $KEY_Use</b></color>] $piece_itemstand_take");

            // 3. Display attunement action
            string actionStr = AttunementManager.GetAttunedEntries(player).Any(e => string.Equals(e.PrefabName, rite.PrefabName, StringComparison.OrdinalIgnoreCase)) ? "Attuned" : "Attune";
            // actionStr reads "Attuned" when any of the player's attuned entries has the same
            // prefab name, compared case-insensitively. Otherwise it reads "Attune".
            sb.Append("\n[<color=yellow><b>Shift + E</b></color>] " + actionStr + ": <color=#00FFFF>" + rite.DisplayName + "</color>");

            // 4. Display active power description
            sb.Append("\nRite: <color=#80FF80>" + rite.GetBaseDescription() + "</color>");

            // 5. Display set collective bonus progress
            if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
            {
                // TryGetValue leaves count at 0 when the set has no active members, so a
                // three-member set with none attuned shows "(0/3 Active)".
                AttunementManager.GetActiveSetCounts(player).TryGetValue(set.Id, out int count);
                sb.Append($"\nSet: <color=#00FFFF>{set.Name}</color> ({count}/{set.Members.Length} Active)");
            }

            // The whole string is localized once so the $ tokens in the binding line are resolved.
            // Without localization they are shown raw.
            __result = Localization.instance != null ? Localization.instance.Localize(sb.ToString()) : sb.ToString();
        }

        /// <summary>
        /// Returning true lets vanilla Interact run. The prefix returns false only after an
        /// attunement is performed.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("Interact")]
        public static bool Interact_Prefix(ItemStand __instance, Humanoid user, bool hold, bool alt)
        {
            // Hold presses always pass through, so the hold-to-take binding shown in the hover
            // text keeps working.
            if (!ModConfig.ModEnabled.Value || __instance == null || hold) return true;
            
            // Check if player is holding Shift (for PC) or if alt flag is set (for gamepad)
            bool altKey = alt || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // The alt flag, left Shift or right Shift each count as the attune modifier. Without
            // one of them the press is an ordinary interaction.
            if (!altKey) return true;

            // Non-player users and empty stands fall through to vanilla behaviour.
            if (!(user is Player player) || !__instance.HaveAttachment()) return true;

            string prefabName = GetAttachedItemPrefab(__instance);
            if (string.IsNullOrEmpty(prefabName) || !RiteDatabase.TryGetRite(prefabName, out TrophyRite rite)) return true;

            // Perform Attunement
            AttunementManager.AttuneTrophy(player, rite.PrefabName, out string message);

            // Trigger attunement feedback
            FeedbackManager.TriggerAttunement(__instance, rite.DisplayName);

            // message is whatever AttuneTrophy wrote to its out parameter. The log line is written
            // whether or not attunement changed anything.
            RestedRitesPlugin.Log.LogInfo($"[RestedRites] Player attuned rite '{rite.DisplayName}' ({rite.PrefabName}): {message}");

            // Suppress default RemovePrefab behaviour so the trophy stays on the stand
            return false;
        }
    }

    /// <summary>
    /// Patches ZNetScene.Awake to set the recipe of the weapon and shield item stands
    /// to 4 Wood and 1 Leather Scraps.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ItemStandRecipePatch
    {
        /// <summary>
        /// Runs after ZNetScene.Awake so the prefabs can be looked up. It needs both the mod switch
        /// and the EarlyGameItemStands option.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.EarlyGameItemStands.Value || ZNetScene.instance == null) return;

            ItemDrop wood = ZNetScene.instance.GetPrefab("Wood")?.GetComponent<ItemDrop>();
            ItemDrop leatherScraps = ZNetScene.instance.GetPrefab("LeatherScraps")?.GetComponent<ItemDrop>();

            // If either material prefab is missing, neither stand is changed.
            if (wood == null || leatherScraps == null)
            {
                RestedRitesPlugin.Log.LogWarning("[ItemStandRecipePatch] Could not find Wood or LeatherScraps prefabs to update item stand recipes.");
                return;
            }

            UpdateStandRecipe("itemstand", wood, leatherScraps);   // Weapon Rack
            UpdateStandRecipe("itemstandh", wood, leatherScraps);  // Shield Rack
        }

        /// <summary>
        /// Replaces the Piece's whole requirement array, so any earlier requirements are dropped.
        /// It does nothing when the prefab or its Piece component is missing.
        /// </summary>
        private static void UpdateStandRecipe(string prefabName, ItemDrop wood, ItemDrop leather)
        {
            GameObject standPrefab = ZNetScene.instance.GetPrefab(prefabName);
            if (standPrefab == null) return;

            Piece piece = standPrefab.GetComponent<Piece>();
            if (piece == null) return;

            piece.m_resources = new Piece.Requirement[]
            {
                new Piece.Requirement { m_resItem = wood, m_amount = 4, m_recover = true },
                new Piece.Requirement { m_resItem = leather, m_amount = 1, m_recover = true }
            };
            RestedRitesPlugin.Log.LogInfo($"[ItemStandRecipePatch] Updated {prefabName} recipe to 4 Wood + 1 Leather Scraps.");
        }
    }
}
