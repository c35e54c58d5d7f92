/*
 * Runs after the HUD refreshes its status effect icons and adds hover tooltips to the rows this
 * mod cares about. The effect list and the icon row list are walked in parallel by index, so entry
 * i of one is taken to match row i of the other. For Rested, when the player has comfort, custom
 * modifiers are applied first so the name and tooltip built afterwards reflect them. VikingLib
 * effects only get a tooltip from their own text.
 */
using System.Collections.Generic;
using HarmonyLib;
using RestedRites.Configuration;
using RestedRites.Services;
using UnityEngine;
using UnityEngine.UI;
using VikingLib.StatusEffects;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(Hud))]
    public static class HudPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("UpdateStatusEffects")]
        public static void UpdateStatusEffects_Postfix(Hud __instance, List<StatusEffect> statusEffects, List<RectTransform> ___m_statusEffects)
        {
            if (!ModConfig.ModEnabled.Value || statusEffects == null || ___m_statusEffects == null)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            for (int i = 0; i < statusEffects.Count; i++)
            {
                // Stops once the HUD has fewer rows than effects, which keeps the index in range.
                if (i >= ___m_statusEffects.Count)
                {
                    break;
                }

                RectTransform rect = ___m_statusEffects[i];
                if (rect == null)
                {
                    continue;
                }

                if (statusEffects[i] is SE_Rested seRested)
                {
                    // While comfort is zero, Rested keeps the game's own display.
                    if (RestedBuffManager.GetActiveComfort(player) > 0)
                    {
                        // Has to run before FormatRestedTooltip below, so the tooltip text sees
                        // the updated modifiers.
                        SERestedPatch.ApplyCustomModifiers(seRested, player);

                        TMPro.TMP_Text? nameText = rect.Find("Name")?.GetComponent<TMPro.TMP_Text>();
                        if (nameText != null && !string.IsNullOrEmpty(seRested.m_name))
                        {
                            nameText.text = Localization.instance != null ? Localization.instance.Localize(seRested.m_name) : seRested.m_name;
                        }

                        Image? icon = rect.Find("Icon")?.GetComponent<Image>();
                        if (icon != null)
                        {
                            // Lets the icon image receive pointer raycasts, so hovering it can
                            // reach the tooltip.
                            icon.raycastTarget = true;
                        }

                        UITooltip? tooltip = rect.GetComponent<UITooltip>();
                        // This check keeps a row from gaining a second tooltip component on later
                        // refreshes.
                        if (tooltip == null)
                        {
                            tooltip = rect.gameObject.AddComponent<UITooltip>();
                        }

                        tooltip.m_topic = Localization.instance != null ? Localization.instance.Localize(seRested.m_name) : seRested.m_name;
                        tooltip.m_text = SERestedPatch.FormatRestedTooltip(seRested);
                    }
                }
                else if (statusEffects[i] is VikingStatusEffect viking)
                {
                    Image? icon = rect.Find("Icon")?.GetComponent<Image>();
                    if (icon != null)
                    {
                        icon.raycastTarget = true;
                    }

                    UITooltip? tooltip = rect.GetComponent<UITooltip>();
                    if (tooltip == null)
                    {
                        tooltip = rect.gameObject.AddComponent<UITooltip>();
                    }

                    tooltip.m_topic = Localization.instance != null ? Localization.instance.Localize(viking.m_name) : viking.m_name;
                    tooltip.m_text = viking.GetTooltipString();
                }
            }
        }
    }
}
