/*
 * Logs why the local player stopped resting. The prefix records whether Resting was active before
 * the game re-evaluates environment effects and hands that to the postfix through Harmony's
 * __state. The postfix acts only when Resting was active before and is gone after. The diagnosis
 * then checks fire, shelter, threats, environment effects and player actions, and logs every
 * matching reason.
 */
using HarmonyLib;
using RestedRites.Configuration;
using System.Collections.Generic;
using UnityEngine;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(Player))]
    public static class RestingDiagnosticsPatch
    {
        /// <summary>
        /// Built once, so each diagnosis reads the private timer without repeating the reflection
        /// lookup.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, float> NearFireTimerRef =
            AccessTools.FieldRefAccess<Player, float>("m_nearFireTimer");

        [HarmonyPrefix]
        [HarmonyPatch("UpdateEnvStatusEffects")]
        public static void UpdateEnvStatusEffects_Prefix(Player __instance, out bool __state)
        {
            // Assigned before any early return because an out parameter must be set. A value of
            // false makes the postfix skip.
            __state = false;
            if (!ModConfig.ModEnabled.Value || !ModConfig.LogRestingTransitions.Value)
            {
                return;
            }

            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            SEMan seMan = __instance.GetSEMan();
            __state = seMan != null && seMan.HaveStatusEffect(SEMan.s_statusEffectResting);
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdateEnvStatusEffects")]
        public static void UpdateEnvStatusEffects_Postfix(Player __instance, bool __state)
        {
            if (!__state || !ModConfig.ModEnabled.Value || !ModConfig.LogRestingTransitions.Value)
            {
                return;
            }

            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            SEMan seMan = __instance.GetSEMan();
            // If the player is still resting there was no loss, so nothing is logged.
            if (seMan == null || seMan.HaveStatusEffect(SEMan.s_statusEffectResting))
            {
                return;
            }

            // Player just lost the Resting effect. Diagnose why!
            DiagnoseRestingLoss(__instance, seMan);
        }

        private static void DiagnoseRestingLoss(Player player, SEMan seMan)
        {
            List<string> reasons = new List<string>();

            // 1. Check fire proximity
            float fireTimer = NearFireTimerRef(player);
            // Reported only when the timer has reached 0.25 and the campfire effect is also
            // absent.
            if (fireTimer >= 0.25f && !seMan.HaveStatusEffect(SEMan.s_statusEffectCampFire))
            {
                reasons.Add("No nearby fire (distance to burning fireplace exceeded or fire extinguished)");
            }

            // 2. Check sheltering
            bool isSheltered = player.InShelter();
            bool isSitting = player.IsSitting();

            // Sitting alone counts as enough, so this reason is added only when the player is
            // neither sheltered nor sitting.
            if (!isSheltered && !isSitting)
            {
                reasons.Add("Insufficient shelter / No roof (not sheltered and not sitting)");
            }

            // 3. Check threats
            if (player.IsSensed())
            {
                reasons.Add("Enemies nearby (hostile creature alerted or sensing player)");
            }

            // 4. Check environmental SE
            bool inCozyArea = EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.WarmCozyArea, 1.0f) != null;
            // Wet counts only outside a warm cozy area, checked at the player's position with a
            // radius of 1.0.
            if (seMan.HaveStatusEffect(SEMan.s_statusEffectWet) && !inCozyArea)
            {
                reasons.Add("Environmental debuff: Wet (and outside warm cozy area)");
            }

            if (seMan.HaveStatusEffect(SEMan.s_statusEffectCold))
            {
                reasons.Add("Environmental debuff: Cold");
            }

            if (seMan.HaveStatusEffect(SEMan.s_statusEffectFreezing))
            {
                reasons.Add("Environmental debuff: Freezing");
            }

            if (seMan.HaveStatusEffect(SEMan.s_statusEffectBurning))
            {
                reasons.Add("Environmental debuff: Burning");
            }

            if (seMan.HaveStatusEffect(SEMan.s_statusEffectSmoked))
            {
                reasons.Add("Environmental debuff: Smoked / Smoke inhalation");
            }

            // 5. Check player actions
            if (player.IsSwimming())
            {
                reasons.Add("Player motion: Swimming in water");
            }

            if (player.InAttack())
            {
                reasons.Add("Player action: Attacking");
            }

            if (player.InDodge())
            {
                reasons.Add("Player action: Dodging");
            }

            if (player.IsDead())
            {
                reasons.Add("Player died");
            }

            // Several reasons can be logged together, joined by semicolons. If none match, a
            // generic message is logged instead.
            string reasonStr = reasons.Count > 0 ? string.Join("; ", reasons) : "Unknown condition changed";
            RestedRitesPlugin.Log.LogInfo($"Player lost Resting status. Reason: {reasonStr}");
        }
    }
}
