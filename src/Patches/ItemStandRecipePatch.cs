/*
 * When the scene's prefabs load and the early-stand option is on, both item stand pieces get their
 * build cost replaced with 4 Wood and 1 Leather Scraps. The two item drops are looked up once and
 * shared by both updates. If either one is missing, a warning is logged and no recipe is changed.
 */
using HarmonyLib;
using RestedRites.Configuration;
using UnityEngine;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ItemStandRecipePatch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.EarlyGameItemStands.Value || ZNetScene.instance == null)
            {
                return;
            }

            ItemDrop? wood = ZNetScene.instance.GetPrefab("Wood")?.GetComponent<ItemDrop>();
            ItemDrop? leather = ZNetScene.instance.GetPrefab("LeatherScraps")?.GetComponent<ItemDrop>();

            if (wood == null || leather == null)
            {
                RestedRitesPlugin.Log.LogWarning("[ItemStandRecipePatch] Could not find Wood or LeatherScraps prefabs to update item stand recipes.");
                return;
            }

            UpdateStandRecipe("itemstand", wood, leather);
            UpdateStandRecipe("itemstandh", wood, leather);
        }

        private static void UpdateStandRecipe(string prefabName, ItemDrop wood, ItemDrop leather)
        {
            GameObject? prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null)
            {
                return;
            }

            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                return;
            }

            // Replaces the whole requirement list rather than adding to it. Both materials are
            // marked recoverable.
            piece.m_resources = new Piece.Requirement[]
            {
                new Piece.Requirement { m_resItem = wood, m_amount = 4, m_recover = true },
                new Piece.Requirement { m_resItem = leather, m_amount = 1, m_recover = true }
            };

            RestedRitesPlugin.Log.LogInfo($"[ItemStandRecipePatch] Updated {prefabName} recipe to 4 Wood + 1 Leather Scraps.");
        }
    }
}
