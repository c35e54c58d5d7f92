/*
 * Harmony patches take over the game's rested status effect. When its timer is refreshed, the
 * UpdateTTL prefix records the current comfort with RestedBuffManager and picks the highest active
 * comfort source. It then sets the effect's total and elapsed time from that source's tier data,
 * or from CalculateRestedDuration. Setup, ResetTime, both AddStatusEffect overloads and every
 * update tick lead into ApplyCustomModifiers, which syncs stats, sets regeneration and skill gain,
 * and renames the buff. IsDone and both tooltip prefixes treat the buff as finished or blank once
 * no active comfort is reported, and Stop clears the static per-instance comfort map and the
 * manager's state for that player.
 */
namespace RestedRites.Patches
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using HarmonyLib;
    using UnityEngine;
    using RestedRites.Configuration;
    using RestedRites.Rites;
    using RestedRites.Services;

    [HarmonyPatch(typeof(SE_Rested))]
    public static class SERestedPatch
    {
        /// <summary>
        /// Gives read and write access to the private elapsed-time field m_time, which
        /// UpdateTTL_Prefix assigns directly instead of relying on the game's own timer setup.
        /// </summary>
        private static readonly AccessTools.FieldRef<StatusEffect, float> StatusEffectTimeRef =
            AccessTools.FieldRefAccess<StatusEffect, float>("m_time");
        /// <summary>
        /// Comfort chosen in UpdateTTL_Prefix for each effect instance; GetComfortLevel reads it
        /// only when the effect has no Player owner and no local player exists, and OnRestedStop
        /// removes the entry.
        /// </summary>
        private static readonly Dictionary<SE_Rested, int> RestedComfortMap = new Dictionary<SE_Rested, int>();

        /// <summary>
        /// Access to the private array of start-effect objects, which Setup_Postfix empties after
        /// destroying its contents.
        /// </summary>
        private static readonly AccessTools.FieldRef<StatusEffect, GameObject[]> StatusEffectStartEffectInstancesRef =
            AccessTools.FieldRefAccess<StatusEffect, GameObject[]>("m_startEffectInstances");

        /// <summary>
        /// With the mod disabled this recomputes the game's comfort from shelter and position of
        /// the owner or local player, or returns 1 if neither exists; with it enabled, any
        /// non-positive result becomes 0, which callers read as no active rested source.
        /// </summary>
        public static int GetComfortLevel(SE_Rested rested)
        {
            if (!ModConfig.ModEnabled.Value)
            {
                Player p = rested?.m_character as Player;
                if (p != null) return SE_Rested.CalculateComfortLevel(p.InShelter(), p.transform.position);
                if (Player.m_localPlayer != null) return SE_Rested.CalculateComfortLevel(Player.m_localPlayer.InShelter(), Player.m_localPlayer.transform.position);
                return 1;
            }

            if (rested?.m_character is Player player)
            {
                int activeComfort = RestedBuffManager.GetActiveComfort(player);
                if (activeComfort > 0)
                {
                    return activeComfort;
                }

                return 0;
            }

            if (Player.m_localPlayer != null)
            {
                int localComfort = RestedBuffManager.GetActiveComfort(Player.m_localPlayer);
                if (localComfort > 0)
                {
                    return localComfort;
                }

                return 0;
            }

            // Only reached when there is no local player at all, so the last value
            // UpdateTTL_Prefix stored for this instance is used.
            if (rested != null && RestedComfortMap.TryGetValue(rested, out int comfort) && comfort > 0) return comfort;
            return 0;
        }

        /// <summary>
        /// Default path: comfort 5 gives 480 + 4 * 60 = 720 seconds; custom path with 8 base
        /// minutes and 30 seconds per comfort at comfort 3 gives 480 + 2 * 30 = 540 seconds.
        /// </summary>
        public static float CalculateRestedDuration(int comfortLevel)
        {
            // Comfort 0 or below is treated as 1, so the result is never shorter than the base
            // duration unless the per-comfort setting is negative.
            int safeComfort = Math.Max(1, comfortLevel);
            if (!ModConfig.EnableCustomDuration.Value)
            {
                return 480f + (safeComfort - 1) * 60f;
            }

            float baseSeconds = ModConfig.BaseDurationMinutes.Value * 60f;
            float perComfort = ModConfig.DurationPerComfortSeconds.Value;
            return baseSeconds + ((safeComfort - 1) * perComfort);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(SE_Rested.UpdateTTL))]
        public static bool UpdateTTL_Prefix(SE_Rested __instance)
        {
            if (!ModConfig.ModEnabled.Value || __instance == null)
            {
                return true;
            }

            Player player = (__instance.m_character as Player) ?? Player.m_localPlayer;
            if (player == null)
            {
            return true;
            }

        // Takes the larger of the player's comfort and a fresh shelter/position calculation,
        // floored at 1 so every rest is recorded with at least comfort 1.
        int comfort = Math.Max(player.GetComfortLevel(), SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position));
        if (comfort < 1)
        {
            comfort = 1;
        }

        // Recording happens before the lookup so that the highest-source query can take this rest
        // into account.
        RestedBuffManager.RecordComfortRest(player, comfort);
        int highestSourceComfort = RestedBuffManager.GetHighestActiveComfort(player, RestedBuffManager.GetNow(), out float bestRemainingSeconds);
        // When no source is reported, the current comfort is used for both the map entry and the
        // tier lookup.
        if (highestSourceComfort < 1)
        {
            highestSourceComfort = comfort;
        }

        RestedComfortMap[__instance] = highestSourceComfort;

        // With tier data, the total is the tier's original duration and m_time, the elapsed
        // time, becomes that duration minus the remaining seconds, clamped at zero; for example
        // 600 with 450 remaining gives 150.
        if (RestedBuffManager.TryGetTierData(player, highestSourceComfort, out ComfortTierData tierData) && tierData.OriginalDuration > 0f)
        {
            __instance.m_ttl = tierData.OriginalDuration;
            float elapsedTime = Mathf.Max(0f, tierData.OriginalDuration - bestRemainingSeconds);
            StatusEffectTimeRef(__instance) = elapsedTime;
        }
        else
        {
            // Without tier data, the computed duration is used and the elapsed time restarts at
            // zero.
            float duration = CalculateRestedDuration(highestSourceComfort);
            __instance.m_ttl = duration;
            StatusEffectTimeRef(__instance) = 0f;
        }

        ApplyCustomModifiers(__instance, player);

        return false; // suppress original body
    }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(SE_Rested.ResetTime))]
        public static void ResetTime_Postfix(SE_Rested __instance)
        {
            ApplyCustomModifiers(__instance, (__instance.m_character as Player) ?? Player.m_localPlayer);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(SE_Rested.Setup))]
        public static void Setup_Postfix(SE_Rested __instance, Character character)
        {
            ApplyCustomModifiers(__instance, character as Player ?? Player.m_localPlayer);

            GameObject[] instances = StatusEffectStartEffectInstancesRef(__instance);
            if (instances != null)
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    if (instances[i] != null)
                    {
                        UnityEngine.Object.Destroy(instances[i]);
                    }
                }

                // Release stale references to destroyed Unity objects so Setup can run again safely.
                StatusEffectStartEffectInstancesRef(__instance) = Array.Empty<GameObject>();
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(SE_Rested.UpdateStatusEffect), new Type[] { typeof(float) })]
        public static void UpdateStatusEffect_Postfix(SE_Rested __instance, float dt)
        {
            Player player = (__instance.m_character as Player) ?? Player.m_localPlayer;
            if (player != null)
            {
                RestedBuffManager.Update(__instance, player, dt);
                if (RestedBuffManager.GetActiveComfort(player) > 0)
                {
                    ApplyCustomModifiers(__instance, player);
                }
            }
        }

        /// <summary>
        /// Called from the Stop postfix; clears the map entry and the manager state of the owner,
        /// or of the local player when the owner is not a Player, and always resyncs the local
        /// player's stats.
        /// </summary>
        public static void OnRestedStop(SE_Rested rested)
        {
            if (rested != null)
            {
                RestedComfortMap.Remove(rested);
                if (rested.m_character is Player player)
                {
                    RestedBuffManager.Clear(player);
                }
                else if (Player.m_localPlayer != null)
                {
                    RestedBuffManager.Clear(Player.m_localPlayer);
                }
            }

            if (Player.m_localPlayer != null)
            {
                RestedRitesStatAdapter.SyncPlayer(Player.m_localPlayer);
            }
        }

        /// <summary>
        /// Returns 1 for a null player; if the player carries the Rested effect, found by the
        /// stable hash of its name, the result comes from GetComfortLevel and may be 0, otherwise
        /// from the game's shelter calculation.
        /// </summary>
        public static int GetPlayerComfort(Player player)
        {
            if (player == null) return 1;
            if (player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) is SE_Rested rested)
            {
                return GetComfortLevel(rested);
            }

            return SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position);
        }

        /// <summary>
        /// With a Rested effect present, the full modifier pass runs, which syncs stats itself;
        /// without one, only the stat sync runs.
        /// </summary>
        public static void ReapplyCustomModifiers(Player player)
        {
            if (player == null) return;
            if (player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) is SE_Rested rested)
            {
                ApplyCustomModifiers(rested, player);
            }
            else
            {
                RestedRitesStatAdapter.SyncPlayer(player);
            }
        }

        /// <summary>
        /// Stats are synced first, even when the mod is disabled or the player is null, so a
        /// disabled mod leaves no bonuses behind. At comfort 0 only the plain localized name is
        /// restored, and the multipliers keep their previous values.
        /// </summary>
        public static void ApplyCustomModifiers(SE_Rested rested, Player player)
        {
            RestedRitesStatAdapter.SyncPlayer(player);

            if (!ModConfig.ModEnabled.Value || rested == null)
            {
                return;
            }

            if (player == null)
            {
                return;
            }

            int comfort = GetComfortLevel(rested);

            if (comfort <= 0)
            {
                rested.m_name = Localization.instance != null ? Localization.instance.Localize("$se_rested_name") : "Rested";
                return;
            }

            // Attuned trophies active at this comfort level; only their creature names are used
            // below.
            List<AttunedEntry> activeAttunedTrophies = AttunementManager.GetActiveEntries(player, comfort);

            if (ModConfig.EnableBaselineRestedBuff.Value)
            {
                rested.m_healthRegenMultiplier = ModConfig.BaselineHealthRegen.Value;
                rested.m_staminaRegenMultiplier = ModConfig.BaselineStaminaRegen.Value;
                rested.m_eitrRegenMultiplier = ModConfig.BaselineEitrRegen.Value;
            }
            else
            {
                rested.m_healthRegenMultiplier = 1f;
                rested.m_staminaRegenMultiplier = 1f;
                rested.m_eitrRegenMultiplier = 1f;
            }

            // The Dvergr power overrides baseline skill gain and turns a percent into a fraction,
            // so 25 becomes 0.25. The baseline setting is a multiplier, so 1.5 becomes 0.5. With
            // neither, no skill is raised.
            if (AttunementManager.TryGetActivePower(player, TrophyId.Dvergr, out float xpPercent))
            {
                rested.m_raiseSkill = Skills.SkillType.All;
                rested.m_raiseSkillModifier = xpPercent * 0.01f;
            }
            else if (ModConfig.EnableBaselineRestedBuff.Value)
            {
                rested.m_raiseSkill = Skills.SkillType.All;
                rested.m_raiseSkillModifier = ModConfig.BaselineSkillXP.Value - 1f;
            }
            else
            {
                rested.m_raiseSkill = Skills.SkillType.None;
                rested.m_raiseSkillModifier = 0f;
            }

            List<string> names = new List<string>();
            foreach (AttunedEntry entry in activeAttunedTrophies)
            {
                // Entries with no matching rite in the database are left out of the name.
                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite trophyRite))
                {
                    names.Add(trophyRite.CreatureName);
                }
            }

            string restedName = Localization.instance != null ? Localization.instance.Localize("$se_rested_name") : "Rested";
            // For example, comfort 4 with two attuned creatures gives the name of the form "Rested
            // 4 (A, B)"; without any, just "Rested 4".
            if (names.Count > 0)
            {
                rested.m_name = $"{restedName} {comfort} ({string.Join(", ", names)})";
            }
            else
            {
                rested.m_name = $"{restedName} {comfort}";
            }
        }

        /// <summary>
        /// Baseline lines appear only when the baseline buff is enabled and a multiplier differs
        /// from 1 by more than 0.0001. For example, 1.25 shows as +25%, 0.8 as -20%, and 1.0 is
        /// omitted.
        /// </summary>
        public static string FormatRestedTooltip(SE_Rested rested)
        {
            StringBuilder sb = new StringBuilder();

            if (ModConfig.EnableBaselineRestedBuff.Value)
            {
                float hpPct = (ModConfig.BaselineHealthRegen.Value - 1f) * 100f;
                float stPct = (ModConfig.BaselineStaminaRegen.Value - 1f) * 100f;
                float eiPct = (ModConfig.BaselineEitrRegen.Value - 1f) * 100f;
                float sxpPct = (ModConfig.BaselineSkillXP.Value - 1f) * 100f;

                string hpLabel = Localization.instance != null ? Localization.instance.Localize("$se_healthregen") : "Health regen";
                string stLabel = Localization.instance != null ? Localization.instance.Localize("$se_staminaregen") : "Stamina regen";
                string eiLabel = Localization.instance != null ? Localization.instance.Localize("$se_eitrregen") : "Eitr regen";
                string sxpLabel = Localization.instance != null ? Localization.instance.Localize("$se_skillgain") : "Skill improvement";

                if (Math.Abs(hpPct) > 0.01f) sb.Append($"{hpLabel}: {hpPct:+0;-0}%\n");
                if (Math.Abs(stPct) > 0.01f) sb.Append($"{stLabel}: {stPct:+0;-0}%\n");
                if (Math.Abs(eiPct) > 0.01f) sb.Append($"{eiLabel}: {eiPct:+0;-0}%\n");
                if (Math.Abs(sxpPct) > 0.01f) sb.Append($"{sxpLabel}: {sxpPct:+0;-0}%\n");
            }

            // Remaining 125.7 seconds shows as "2m 05s" and 42 seconds as "42s". A total of 720
            // seconds shows as "12m" and 750 as "12m 30s".
            float remainingSeconds = Mathf.Max(0f, rested.GetRemaningTime());
            int rMin = Mathf.FloorToInt(remainingSeconds / 60f);
            int rSec = Mathf.FloorToInt(remainingSeconds % 60f);
            string remainingTimeStr = rMin > 0 ? $"{rMin}m {rSec:D2}s" : $"{rSec}s";

            float totalSeconds = rested.m_ttl;
            int tMin = Mathf.FloorToInt(totalSeconds / 60f);
            int tSec = Mathf.FloorToInt(totalSeconds % 60f);
            string totalTimeStr = tMin > 0 && tSec == 0 ? $"{tMin}m" : (tMin > 0 ? $"{tMin}m {tSec:D2}s" : $"{tSec}s");

            string ttlLabel = Localization.instance != null ? Localization.instance.Localize("$se_ttl") : "Remaining";
            sb.Append($"{ttlLabel}: {remainingTimeStr} (Total: {totalTimeStr})");

            return sb.ToString().TrimEnd();
        }
    }

    [HarmonyPatch(typeof(StatusEffect), "IsDone")]
    public static class StatusEffectIsDonePatch
    {
        [HarmonyPostfix]
        public static void Postfix(StatusEffect __instance, ref bool __result)
        {
            if (!__result && ModConfig.ModEnabled.Value)
            {
                if (__instance is SE_Rested rested)
                {
                    Player player = (rested.m_character as Player) ?? Player.m_localPlayer;
                    if (player != null && RestedBuffManager.GetActiveComfort(player) <= 0)
                    {
                        __result = true;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetTooltipString))]
    public static class SEStatsTooltipPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(SE_Stats __instance, ref string __result)
        {
            if (!ModConfig.ModEnabled.Value || !(__instance is SE_Rested rested)) return true;

            Player player = (rested.m_character as Player) ?? Player.m_localPlayer;
            if (player != null && RestedBuffManager.GetActiveComfort(player) <= 0)
            {
                __result = "";
                return false;
            }

            __result = SERestedPatch.FormatRestedTooltip(rested);
            return false;
        }
    }

    [HarmonyPatch(typeof(StatusEffect), nameof(StatusEffect.GetTooltipString))]
    public static class StatusEffectTooltipPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(StatusEffect __instance, ref string __result)
        {
            if (!ModConfig.ModEnabled.Value || !(__instance is SE_Rested rested)) return true;

            Player player = (rested.m_character as Player) ?? Player.m_localPlayer;
            if (player != null && RestedBuffManager.GetActiveComfort(player) <= 0)
            {
                __result = "";
                return false;
            }

            __result = SERestedPatch.FormatRestedTooltip(rested);
            return false;
        }
    }

    [HarmonyPatch(typeof(StatusEffect), nameof(StatusEffect.Stop))]
    public static class StatusEffectStopPatch
    {
        [HarmonyPostfix]
        public static void Postfix(StatusEffect __instance)
        {
            if (__instance is SE_Rested rested)
            {
                SERestedPatch.OnRestedStop(rested);
            }
        }
    }

    [HarmonyPatch(typeof(SEMan))]
    public static class SEManPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(SEMan.AddStatusEffect), new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static void AddStatusEffect_StatusEffect_Postfix(StatusEffect __result, Character ___m_character)
        {
            if (__result is SE_Rested rested)
            {
                Player player = (___m_character as Player) ?? Player.m_localPlayer;
                if ((object)player != null)
                {
                    SERestedPatch.ApplyCustomModifiers(rested, player);
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(SEMan.AddStatusEffect), new Type[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static void AddStatusEffect_Int_Postfix(StatusEffect __result, Character ___m_character)
        {
            if (__result is SE_Rested rested)
            {
                Player player = (___m_character as Player) ?? Player.m_localPlayer;
                if ((object)player != null)
                {
                    SERestedPatch.ApplyCustomModifiers(rested, player);
                }
            }
        }
    }
}
