/*
 * Appends a trophy's rite details to its item tooltip: the rite name and base power, then either
 * its set with the local player's count of active members and each 2, 3 and 4 piece bonus marked
 * active or required, or a standalone line. The postfix has the lowest priority, so among
 * postfixes on this method it runs late and adds to the text that the other postfixes built. Set
 * counts come from AttunementManager, so the tooltip shows the current attunement state.
 */
namespace RestedRites.Patches
{
    using System.Text;
    using HarmonyLib;
    using UnityEngine;
    using RestedRites.Configuration;
    using RestedRites.Rites;
    using RestedRites.Services;

    [HarmonyPatch]
    public static class TooltipPatch
    {
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new System.Type[] {
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)
        })]
        public static void GetTooltip_Postfix(ItemDrop.ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool appending, ref string __result)
        {
            // Nothing is added when the mod or tooltip option is off, when the item has no shared
            // data, or when there is no local player.
            if (!ModConfig.ModEnabled.Value || !ModConfig.DisplayModifiedTooltips.Value || item?.m_shared == null)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // Only trophies carry rites
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
            {
                // The drop prefab name is the lookup key, falling back to the shared name when the
                // item has no prefab.
                string prefabName = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;

                if (RiteDatabase.TryGetRite(prefabName, out TrophyRite rite))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append($"\n\n<color=#FFD700><b>Rested Rite: {rite.DisplayName}</b></color>");
                    sb.Append($"\n<color=#80FF80>Base Power: {rite.GetBaseDescription()}</color>");

                    if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
                    {
                        // A set with no active entry leaves activeMembers at 0. For example, 2 of
                        // 4 active gives "(2/4 Active)", the two-piece bonus marked active and the
                        // others greyed with their requirement.
                        AttunementManager.GetActiveSetCounts(player).TryGetValue(set.Id, out int activeMembers);
                        int totalMembers = set.Members.Length;

                        sb.Append($"\n\n<color=#00FFFF><b>Set: {set.Name} ({activeMembers}/{totalMembers} Active)</b></color>");

                        // 2-Piece Bonus
                        if (set.TwoPieceBonus != null)
                        {
                            string status = activeMembers >= 2 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 2]</color>";
                            string color = activeMembers >= 2 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (2) {set.TwoPieceBonus} {status}</color>");
                        }

                        // 3-Piece Bonus
                        if (set.ThreePieceBonus != null)
                        {
                            string status = activeMembers >= 3 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 3]</color>";
                            string color = activeMembers >= 3 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (3) {set.ThreePieceBonus} {status}</color>");
                        }

                        // 4-Piece Bonus
                        if (set.FourPieceBonus != null)
                        {
                            string status = activeMembers >= 4 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 4]</color>";
                            string color = activeMembers >= 4 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (4) {set.FourPieceBonus} {status}</color>");
                        }
                    }
                    else
                    {
                        // Standalone Wildcard
                        sb.Append($"\n<color=#E0E0E0><i>Standalone Wildcard Rite</i></color>");
                    }

                    // The rite text is added after the existing tooltip rather than replacing it.
                    __result += sb.ToString();
                }
            }
        }
    }
}
