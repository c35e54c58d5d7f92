/*
 * Extends item stands that hold a known trophy. The hover text is rebuilt with the stand and
 * trophy names, the take and attune prompts, the rite's base description and, if the trophy is in
 * a set, how many of that set are active. The interact prefix catches a shift or alternate press
 * on such a stand and attunes the trophy instead of letting the game take it. Both paths find the
 * trophy the same way: attached item hash to prefab through ObjectDB, then the name without its
 * clone suffix, then a lookup in RiteDatabase.
 */
using System;
using System.Linq;
using System.Text;
using HarmonyLib;
using RestedRites.Configuration;
using RestedRites.Rites;
using RestedRites.Services;
using UnityEngine;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(ItemStand))]
    public static class ItemStandPatch
    {
        /// <summary>
        /// Returns null when there is no stand, the stand is empty (hash 0) or ObjectDB is not
        /// ready.
        /// </summary>
        public static GameObject? GetAttachedItemPrefabObject(ItemStand stand)
        {
            if (stand == null)
            {
                return null;
            }

            int itemHash = stand.GetAttachedItem();
            if (itemHash != 0 && ObjectDB.instance != null)
            {
                return ObjectDB.instance.GetItemPrefab(itemHash);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null when nothing is attached, so callers can test
        /// with IsNullOrEmpty.
        /// </summary>
        public static string GetAttachedItemPrefab(ItemStand stand)
        {
            GameObject? prefab = GetAttachedItemPrefabObject(stand);
            if (prefab == null)
            {
                return string.Empty;
            }

            return CleanPrefabName(prefab.name);
        }

        private static string CleanPrefabName(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return string.Empty;
            }

            // Unity appends "(Clone)" to the names of instantiated objects. Stripping it lets the
            // name match RiteDatabase keys.
            return raw.Replace("(Clone)", "").Trim();
        }

        [HarmonyPostfix]
        [HarmonyPatch("GetHoverText")]
        public static void GetHoverText_Postfix(ItemStand __instance, ref string __result)
        {
            // Empty stands, and items that aren't rites, keep the game's own text.
            if (!ModConfig.ModEnabled.Value || __instance == null || !__instance.HaveAttachment())
            {
                return;
            }

            GameObject? itemPrefabObj = GetAttachedItemPrefabObject(__instance);
            if (itemPrefabObj == null)
            {
                return;
            }

            string prefabName = CleanPrefabName(itemPrefabObj.name);
            if (string.IsNullOrEmpty(prefabName) || !RiteDatabase.TryGetRite(prefabName, out TrophyRite? rite))
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            string standName = Localization.instance != null
                ? Localization.instance.Localize(__instance.m_name)
                : "Item stand";

            ItemDrop? itemDrop = itemPrefabObj.GetComponent<ItemDrop>();
            string itemName;
            // Falls back to the rite's creature name when the item has no localizable name or
            // localization isn't loaded.
            if (itemDrop == null || itemDrop.m_itemData?.m_shared?.m_name == null || Localization.instance == null)
            {
                itemName = rite.CreatureName + " trophy";
            }
            else
            {
                itemName = Localization.instance.Localize(itemDrop.m_itemData.m_shared.m_name);
            }

            sb.Append(standName + " (" + itemName + ")");
            sb.Append("\n[<color=yellow><b>$ui_hold $KEY_Use</b></color>] $piece_itemstand_take");

            // Counts as attuned when any attuned entry has this rite's prefab name, compared
            // without regard to case.
            bool isAttuned = AttunementManager.GetAttunedEntries(player).Any(e => string.Equals(e.PrefabName, rite.PrefabName, StringComparison.OrdinalIgnoreCase));
            string attuneLabel = isAttuned ? "Attuned" : "Attune";
            sb.Append("\n[<color=yellow><b>Shift + E</b></color>] " + attuneLabel + ": <color=#00FFFF>" + rite.DisplayName + "</color>");
            sb.Append("\nRite: <color=#80FF80>" + rite.GetBaseDescription() + "</color>");

            if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet? set) && set != null)
            {
                // If TryGetValue finds no entry, activeCount stays 0, so the text shows 0/N.
                AttunementManager.GetActiveSetCounts(player).TryGetValue(set.Id, out int activeCount);
                sb.Append($"\nSet: <color=#00FFFF>{set.Name}</color> ({activeCount}/{set.Members.Length} Active)");
            }

            // Localizing the whole text resolves the $ui_hold, $KEY_Use and $piece_itemstand_take
            // tokens added above.
            __result = Localization.instance != null
                ? Localization.instance.Localize(sb.ToString())
                : sb.ToString();
        }

        [HarmonyPrefix]
        [HarmonyPatch("Interact")]
        public static bool Interact_Prefix(ItemStand __instance, Humanoid user, bool hold, bool alt)
        {
            // Hold presses pass through to the game, so holding use still takes the item.
            if (!ModConfig.ModEnabled.Value || __instance == null || hold)
            {
                return true;
            }

            // Attune when either Shift key is held or the alt interaction is used
            bool isShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if (!alt && !isShift)
            {
                return true; // Let vanilla take the item
            }

            if (user is not Player player || !__instance.HaveAttachment())
            {
                return true;
            }

            string prefabName = GetAttachedItemPrefab(__instance);
            if (string.IsNullOrEmpty(prefabName) || !RiteDatabase.TryGetRite(prefabName, out TrophyRite? rite))
            {
                return true;
            }

            // Feedback and the log entry run whatever AttuneTrophy reports. Its outcome appears
            // only in the logged message.
            AttunementManager.AttuneTrophy(player, rite.PrefabName, out string resultMsg);
            FeedbackManager.TriggerAttunement(__instance, rite.DisplayName);
            RestedRitesPlugin.Log.LogInfo($"[RestedRites] Player attuned rite '{rite.DisplayName}' ({rite.PrefabName}): {resultMsg}");

            // Returning false skips the game's Interact, so the trophy stays on the stand.
            return false;
        }
    }
}
