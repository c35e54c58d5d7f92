/*
 * Runs after the game's Hud.UpdateStatusEffects and rewrites the HUD entry of the rested status
 * effect. It walks the effect list and the list of UI elements together by the same index. On the
 * first SE_Rested it refreshes that effect's modifiers through SERestedPatch, sets the localized
 * name, lets the icon receive pointer hits, and fills a tooltip with SERestedPatch's formatted
 * text.
 */
using System.Collections.Generic;
using RestedRites.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RestedRites.Patches;

[HarmonyPatch(typeof(Hud))]
public static class HudPatch
{
    [HarmonyPostfix]
    [HarmonyPatch("UpdateStatusEffects")]
    public static void UpdateStatusEffects_Postfix(Hud __instance, List<StatusEffect> statusEffects, List<RectTransform> ___m_statusEffects)
    {
        if (ModConfig.ModEnabled.Value == false || statusEffects == null || ___m_statusEffects == null) return;

        Player player = Player.m_localPlayer;
        if (player == null) return;

        for (int i = 0; i < statusEffects.Count; i++)
        {
            // Element i is taken to belong to effect i. The bound check skips an effect that has
            // no matching element instead of indexing past the list.
            if (statusEffects[i] is SE_Rested se && i < ___m_statusEffects.Count)
            {
                RectTransform el = ___m_statusEffects[i];
                if (el == null) continue;

                // Ensure effect stays updated with current slot comfort level
                SERestedPatch.ApplyCustomModifiers(se, player);

                // Update Title
                TMP_Text nameText = el.Find("Name")?.GetComponent<TMP_Text>();
                if (nameText != null && !string.IsNullOrEmpty(se.m_name))
                {
                    nameText.text = Localization.instance != null ? Localization.instance.Localize(se.m_name) : se.m_name;
                }

                // Ensure Icon raycastTarget is enabled so tooltips activate on mouse hover
                var icon = el.Find("Icon")?.GetComponent<Image>();
                if (icon != null)
                {
                    icon.raycastTarget = true;
                }

                // Update Tooltip
                UITooltip uit = el.GetComponent<UITooltip>();
                if (uit == null)
                {
                    // Added only when absent, so later updates reuse the component that is already
                    // on the element.
                    uit = el.gameObject.AddComponent<UITooltip>();
                }

                SERestedPatch.GetComfortLevel(se);
                string displayName = Localization.instance != null ? Localization.instance.Localize(se.m_name) : se.m_name;
                
                uit.m_topic = displayName;
                uit.m_text = SERestedPatch.FormatRestedTooltip(se);

                // Only the first rested effect is handled; any later ones keep whatever the game
                // drew.
                break;
            }
        }
    }
}
