/*
 * Takes over the duration, modifiers, name and tooltip of the Rested status effect and adds rite
 * information to trophy tooltips. The UpdateTTL prefix replaces vanilla timing: each Rested
 * instance keeps the highest comfort it has seen in RestedComfortMap, and its duration only grows.
 * AbominationActiveMap remembers whether the Abomination rite was active, so a later change can
 * shift the remaining time by the difference. ApplyCustomModifiers is called from the Setup,
 * ResetTime, UpdateStatusEffect and AddStatusEffect hooks and from UpdateTTL, and it rewrites the
 * regen, skill and name fields each time. OnRestedStop, reached through the StatusEffect.Stop
 * postfix, clears both maps for the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using UnityEngine;
using RestedRites.Configuration;
using RestedRites.Rites;
using RestedRites.Services;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(SE_Rested))]
    public static class SERestedPatch
    {
        /// <summary>
        /// Accessor for StatusEffect's elapsed-time field. Writing it restarts or clamps the
        /// running timer without recreating the effect.
        /// </summary>
        private static readonly AccessTools.FieldRef<StatusEffect, float> StatusEffectTimeRef =
            AccessTools.FieldRefAccess<StatusEffect, float>("m_time");

        /// <summary>
        /// Highest positive comfort level recorded for each live Rested instance, keyed by the
        /// instance reference. Entries are removed in OnRestedStop.
        /// </summary>
        private static readonly Dictionary<SE_Rested, int> RestedComfortMap = new Dictionary<SE_Rested, int>();
        /// <summary>
        /// Abomination state that was last applied to each Rested instance. ApplyCustomModifiers
        /// compares against it to detect a change.
        /// </summary>
        private static readonly Dictionary<SE_Rested, bool> AbominationActiveMap = new Dictionary<SE_Rested, bool>();

        /// <summary>
        /// Accessor for the spawned start-effect objects, which Setup_Postfix destroys.
        /// </summary>
        private static readonly AccessTools.FieldRef<StatusEffect, GameObject[]> StatusEffectStartEffectInstancesRef =
            AccessTools.FieldRefAccess<StatusEffect, GameObject[]>("m_startEffectInstances");

        /// <summary>
        /// Scans only the entries AttunementManager reports as active at the given comfort level,
        /// and returns true on the first Abomination match.
        /// </summary>
        public static bool HasAbominationRite(Player player, int comfortLevel)
        {
            if (player == null) return false;
            List<AttunedEntry> entries = AttunementManager.GetActiveEntries(player, comfortLevel);
            for (int i = 0; i < entries.Count; i++)
            {
                if (RiteDatabase.TryGetRite(entries[i].PrefabName, out TrophyRite rite) &&
                    rite.Id == TrophyId.Abomination)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in order: a cached positive level, then a fresh calculation for the owning
        /// player, then one for the local player, then 1. A calculated level of 1 is not cached, so
        /// it is recomputed on the next call.
        /// </summary>
        public static int GetComfortLevel(SE_Rested rested)
        {
            if (rested != null && RestedComfortMap.TryGetValue(rested, out int storedLevel) && storedLevel > 0)
            {
                return storedLevel;
            }
            if (rested?.m_character is Player player)
            {
                int calculated = SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position);
                if (calculated > 1) RestedComfortMap[rested] = calculated;
                return calculated;
            }
            if (Player.m_localPlayer != null)
            {
                return SE_Rested.CalculateComfortLevel(Player.m_localPlayer.InShelter(), Player.m_localPlayer.transform.position);
            }
            return 1;
        }

        /// <summary>
        /// Comfort below 1 is clamped to 1. Without the custom-duration option, comfort 3 gives 480
        /// + 2×60 = 600 s. With it, a 10 minute base and 30 s per level give 600 + 2×30 = 660 s at
        /// comfort 3. Abomination fixes the per-level amount at 60 s, giving 720 s.
        /// </summary>
        public static float CalculateRestedDuration(int comfortLevel, bool hasAbomination = false)
        {
            int level = Math.Max(1, comfortLevel);
            if (!ModConfig.EnableCustomDuration.Value)
            {
                return 480f + (float)(level - 1) * 60f;
            }
            float baseSeconds = ModConfig.BaseDurationMinutes.Value * 60f;
            float perLevelSeconds = hasAbomination ? 60f : ModConfig.DurationPerComfortSeconds.Value;
            return baseSeconds + ((float)(level - 1) * perLevelSeconds);
        }

        [HarmonyPrefix]
        [HarmonyPatch("UpdateTTL")]
        public static bool UpdateTTL_Prefix(SE_Rested __instance)
        {
            // Returning true here lets vanilla UpdateTTL run when the mod is disabled.
            if (!ModConfig.ModEnabled.Value || __instance == null) return true;

            int currentComfort = 1;
            if (__instance.m_character is Player player)
            {
                // Takes the higher of the player's reported comfort and a fresh shelter-based
                // calculation.
                currentComfort = Math.Max(player.GetComfortLevel(), SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position));
            }
            else if (Player.m_localPlayer != null)
            {
                currentComfort = Math.Max(Player.m_localPlayer.GetComfortLevel(), SE_Rested.CalculateComfortLevel(Player.m_localPlayer.InShelter(), Player.m_localPlayer.transform.position));
            }

            // Strict monotonic non-decreasing rule
            int previousComfort = 1;
            // Comfort is never lowered for an instance. If 4 is stored and the current level is 2,
            // the duration is still computed for 4.
            if (RestedComfortMap.TryGetValue(__instance, out int stored) && stored > 0)
            {
                previousComfort = stored;
            }

            if (currentComfort > previousComfort)
            {
                previousComfort = currentComfort;
                RestedComfortMap[__instance] = previousComfort;
            }
            else if (stored == 0 && currentComfort > 0)
            {
                previousComfort = currentComfort;
                RestedComfortMap[__instance] = previousComfort;
            }

            Player activePlayer = __instance.m_character as Player ?? Player.m_localPlayer;
            bool hasAbomination = HasAbominationRite(activePlayer, previousComfort);
            float targetDuration = CalculateRestedDuration(previousComfort, hasAbomination);

            float remaining = __instance.GetRemaningTime();
            if (remaining < 0f) remaining = 0f;

            // Grow when new max is higher, or reset TTL to the correct duration when it has expired/is broken
            if (targetDuration > remaining || __instance.m_ttl <= 0f)
            {
                // The effect is only extended when the target exceeds the remaining time. With 300
                // s left and a 600 s target, ttl becomes 600 and the elapsed time goes back to 0,
                // leaving a full 600 s. With 700 s left, nothing changes.
                __instance.m_ttl = targetDuration;
                StatusEffectTimeRef(__instance) = 0f; // Reset elapsed timer to the beginning of the new duration
            }

            // Recording the flag here keeps ApplyCustomModifiers from applying a second duration
            // delta for a change that targetDuration already includes.
            AbominationActiveMap[__instance] = hasAbomination;
            ApplyCustomModifiers(__instance, activePlayer);
            // Returning false means vanilla UpdateTTL never runs while the mod is enabled.
            return false; // Skip original method
        }

        [HarmonyPostfix]
        [HarmonyPatch("ResetTime")]
        public static void ResetTime_Postfix(SE_Rested __instance)
        {
            // Re-evaluates the modifiers after the effect's time is reset, with the owning player
            // or the local player as a fallback.
            ApplyCustomModifiers(__instance, __instance.m_character as Player ?? Player.m_localPlayer);
        }

        [HarmonyPostfix]
        [HarmonyPatch("Setup")]
        public static void Setup_Postfix(SE_Rested __instance, Character character)
        {
            ApplyCustomModifiers(__instance, character as Player ?? Player.m_localPlayer);
            
            // Destroy original start effect instances
            GameObject[] startInstances = StatusEffectStartEffectInstancesRef(__instance);
            if (startInstances != null)
            {
                for (int i = 0; i < startInstances.Length; i++)
                {
                    if (startInstances[i] != null) UnityEngine.Object.Destroy(startInstances[i]);
                }
                StatusEffectStartEffectInstancesRef(__instance) = Array.Empty<GameObject>();
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("UpdateStatusEffect", new Type[] { typeof(float) })]
        public static void UpdateStatusEffect_Postfix(SE_Rested __instance)
        {
            // Runs on every status-effect update. Stat sync, entry lookup and the name rebuild
            // therefore happen every tick.
            ApplyCustomModifiers(__instance, __instance.m_character as Player ?? Player.m_localPlayer);
        }

        /// <summary>
        /// Clearing both maps makes the next Rested instance start from default comfort with no
        /// remembered Abomination state. Only the local player is re-synced, whichever character
        /// owned the effect.
        /// </summary>
        public static void OnRestedStop(SE_Rested rested)
        {
            if (rested != null)
            {
                RestedComfortMap.Remove(rested);
                AbominationActiveMap.Remove(rested);
            }
            
            if (Player.m_localPlayer != null)
            {
                RestedRitesStatAdapter.SyncPlayer(Player.m_localPlayer);
            }
        }

        /// <summary>
        /// Uses the cached comfort of the active Rested effect, found by the stable hash of
        /// "Rested". If there is none, it computes the level from shelter and position.
        /// </summary>
        public static int GetPlayerComfort(Player player)
        {
            if (player == null) return 1;
            StatusEffect se = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode());
            if (se is SE_Rested restedSE)
            {
                return GetComfortLevel(restedSE);
            }
            return SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position);
        }

        /// <summary>
        /// Without an active Rested effect, only the stat adapter is synced.
        /// </summary>
        public static void ReapplyCustomModifiers(Player player)
        {
            if (player == null) return;
            StatusEffect se = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode());
            if (se is SE_Rested restedSE)
            {
                ApplyCustomModifiers(restedSE, player);
            }
            else
            {
                RestedRitesStatAdapter.SyncPlayer(player);
            }
        }

        /// <summary>
        /// Stat sync runs before the player null check, so it also happens for a null player. A
        /// Dvergr power takes priority for skill gain and is a percentage: 25 becomes 0.25. The
        /// baseline XP value is a multiplier, so 1.2 becomes 0.2.
        /// </summary>
        public static void ApplyCustomModifiers(SE_Rested rested, Player player)
        {
            if (!ModConfig.ModEnabled.Value || rested == null) return;

            RestedRitesStatAdapter.SyncPlayer(player);
            if (player == null) return;

            int comfort = GetComfortLevel(rested);
            List<AttunedEntry> activeEntries = AttunementManager.GetActiveEntries(player, comfort);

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

            if (AttunementManager.TryGetActivePower(player, TrophyId.Dvergr, out float dvergrXpPct))
            {
                rested.m_raiseSkill = Skills.SkillType.All;
                rested.m_raiseSkillModifier = dvergrXpPct * 0.01f;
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

            bool hasAbomination = HasAbominationRite(player, comfort);
            // On first sight the flag is only recorded. On a change the ttl moves by the duration
            // difference. With a 10 minute base, 30 s per level and comfort 5, the duration goes
            // from 720 s to 840 s, so gaining Abomination adds 120 s and losing it subtracts 120
            // s.
            if (!AbominationActiveMap.TryGetValue(rested, out bool prevAbomination))
            {
                AbominationActiveMap[rested] = hasAbomination;
            }
            else if (prevAbomination != hasAbomination)
            {
                float prevTarget = CalculateRestedDuration(comfort, prevAbomination);
                float newTarget = CalculateRestedDuration(comfort, hasAbomination);
                float delta = newTarget - prevTarget;

                rested.m_ttl += delta;
                // The elapsed time is clamped to the shortened ttl so the remaining time cannot go
                // negative.
                if (StatusEffectTimeRef(rested) > rested.m_ttl)
                {
                    StatusEffectTimeRef(rested) = rested.m_ttl;
                }
                
                AbominationActiveMap[rested] = hasAbomination;
            }

            // Every active entry with a rite adds its creature name. This produces a name such as
            // "Rested 3 (X, Y)".
            List<string> creatureNames = new List<string>();
            foreach (var entry in activeEntries)
            {
                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite rite))
                {
                    creatureNames.Add(rite.CreatureName);
                }
            }

            int currentComfort = GetComfortLevel(rested);
            string baseName = Localization.instance != null ? Localization.instance.Localize("$se_rested_name") : "Rested";
            if (creatureNames.Count > 0)
            {
                rested.m_name = $"{baseName} {currentComfort} (" + string.Join(", ", creatureNames) + ")";
            }
            else
            {
                rested.m_name = $"{baseName} {currentComfort}";
            }
        }

        /// <summary>
        /// Each baseline multiplier is shown as a signed percentage, so 1.5 becomes "+50%". Lines
        /// within 0.01 of zero are skipped, and the remaining and total time follow.
        /// </summary>
        public static string FormatRestedTooltip(SE_Rested rested)
        {
            StringBuilder sb = new StringBuilder();

            if (ModConfig.EnableBaselineRestedBuff.Value)
            {
                float healthPct = (ModConfig.BaselineHealthRegen.Value - 1f) * 100f;
                float staminaPct = (ModConfig.BaselineStaminaRegen.Value - 1f) * 100f;
                float eitrPct = (ModConfig.BaselineEitrRegen.Value - 1f) * 100f;
                float skillPct = (ModConfig.BaselineSkillXP.Value - 1f) * 100f;

                string healthName = Localization.instance != null ? Localization.instance.Localize("$se_healthregen") : "Health regen";
                string staminaName = Localization.instance != null ? Localization.instance.Localize("$se_staminaregen") : "Stamina regen";
                string eitrName = Localization.instance != null ? Localization.instance.Localize("$se_eitrregen") : "Eitr regen";
                string skillName = Localization.instance != null ? Localization.instance.Localize("$se_skillgain") : "Skill improvement";

                if (Math.Abs(healthPct) > 0.01f) sb.Append($"{healthName}: {healthPct:+0;-0}%\n");
                if (Math.Abs(staminaPct) > 0.01f) sb.Append($"{staminaName}: {staminaPct:+0;-0}%\n");
                if (Math.Abs(eitrPct) > 0.01f) sb.Append($"{eitrName}: {eitrPct:+0;-0}%\n");
                if (Math.Abs(skillPct) > 0.01f) sb.Append($"{skillName}: {skillPct:+0;-0}%\n");
            }

            float remaining = Mathf.Max(0f, rested.GetRemaningTime());
            int minutesRemaining = Mathf.FloorToInt(remaining / 60f);
            int secondsRemaining = Mathf.FloorToInt(remaining % 60f);
            // A remaining time of 125.7 s shows "2m 05s", and 45 s shows "45s".
            string remainingStr = minutesRemaining > 0 ? $"{minutesRemaining}m {secondsRemaining:D2}s" : $"{secondsRemaining}s";

            float total = rested.m_ttl;
            int minutesTotal = Mathf.FloorToInt(total / 60f);
            int secondsTotal = Mathf.FloorToInt(total % 60f);
            string totalStr;
            // A total of 600 s shows "10m" and 630 s shows "10m 30s". Below a minute, only seconds
            // are shown.
            if (minutesTotal > 0 && secondsTotal == 0)
                totalStr = $"{minutesTotal}m";
            else if (minutesTotal > 0)
                totalStr = $"{minutesTotal}m {secondsTotal:D2}s";
            else
                totalStr = $"{secondsTotal}s";

            string ttlLabel = Localization.instance != null ? Localization.instance.Localize("$se_ttl") : "Remaining";
            sb.Append($"{ttlLabel}: {remainingStr} (Total: {totalStr})");

            return sb.ToString().TrimEnd();
        }
    }

    [HarmonyPatch(typeof(SE_Stats), "GetTooltipString")]
    public static class SEStatsTooltipPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(SE_Stats __instance, ref string __result)
        {
            // Only Rested instances get the custom tooltip. Returning false skips the vanilla
            // tooltip.
            if (!ModConfig.ModEnabled.Value || !(__instance is SE_Rested rested)) return true;
            
            __result = SERestedPatch.FormatRestedTooltip(rested);
            return false;
        }
    }

    [HarmonyPatch(typeof(StatusEffect), "GetTooltipString")]
    public static class StatusEffectTooltipPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(StatusEffect __instance, ref string __result)
        {
            // Applies the same replacement through the StatusEffect method.
            if (!ModConfig.ModEnabled.Value || !(__instance is SE_Rested rested)) return true;

            __result = SERestedPatch.FormatRestedTooltip(rested);
            return false;
        }
    }

    [HarmonyPatch(typeof(StatusEffect), "Stop")]
    public static class StatusEffectStopPatch
    {
        [HarmonyPostfix]
        public static void Postfix(StatusEffect __instance)
        {
            // No mod-enabled check is made, so per-instance state is cleared even while the mod is
            // off.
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
        [HarmonyPatch("AddStatusEffect", new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static void AddStatusEffect_StatusEffect_Postfix(StatusEffect __result, Character ___m_character)
        {
            // __result is the effect that AddStatusEffect returned, and ___m_character is SEMan's
            // injected character field. The local player is used when that field is not a player.
            if (__result is SE_Rested rested)
            {
                Player p = ___m_character as Player ?? Player.m_localPlayer;
                if (p != null)
                {
                    SERestedPatch.ApplyCustomModifiers(rested, p);
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("AddStatusEffect", new Type[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static void AddStatusEffect_Int_Postfix(StatusEffect __result, Character ___m_character)
        {
            // Same handling for the overload that adds an effect by hash.
            if (__result is SE_Rested rested)
            {
                Player p = ___m_character as Player ?? Player.m_localPlayer;
                if (p != null)
                {
                    SERestedPatch.ApplyCustomModifiers(rested, p);
                }
            }
        }
    }

    [HarmonyPatch]
    public static class TooltipPatch
    {
        /// <summary>
        /// Priority.Last makes this postfix run after other postfixes on GetTooltip, so the rite
        /// text is appended to their output.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        public static void GetTooltip_Postfix(ItemDrop.ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool appending, ref string __result)
        {
            if (!ModConfig.ModEnabled.Value || !ModConfig.DisplayModifiedTooltips.Value || item?.m_shared == null) return;

            Player player = Player.m_localPlayer;
            if (player == null) return;

            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
            {
                // Looks the rite up by drop prefab name when there is one, otherwise by the shared
                // item name.
                if (RiteDatabase.TryGetRite(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name, out TrophyRite rite))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("\n\n<color=#FFD700><b>Rested Rite: " + rite.DisplayName + "</b></color>");
                    sb.Append("\n<color=#80FF80>Base Power: " + rite.GetBaseDescription() + "</color>");

                    if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
                    {
                        AttunementManager.GetActiveSetCounts(player).TryGetValue(set.Id, out int activeCount);
                        int total = set.Members.Length;
                        sb.Append($"\n\n<color=#00FFFF><b>Set: {set.Name} ({activeCount}/{total} Active)</b></color>");

                        // Each tier line appears only when its bonus is set. It turns green and
                        // reads [ACTIVE] once activeCount reaches its threshold, and stays grey
                        // with its requirement otherwise.
                        if (set.TwoPieceBonus != null)
                        {
                            string status = activeCount >= 2 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 2]</color>";
                            string color = activeCount >= 2 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (2) {set.TwoPieceBonus} {status}</color>");
                        }

                        if (set.ThreePieceBonus != null)
                        {
                            string status = activeCount >= 3 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 3]</color>";
                            string color = activeCount >= 3 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (3) {set.ThreePieceBonus} {status}</color>");
                        }

                        if (set.FourPieceBonus != null)
                        {
                            string status = activeCount >= 4 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 4]</color>";
                            string color = activeCount >= 4 ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n<color={color}>• (4) {set.FourPieceBonus} {status}</color>");
                        }
                    }
                    else
                    {
                        // Shown for trophies that have a rite but belong to no set.
                        sb.Append("\n<color=#E0E0E0><i>Standalone Wildcard Rite</i></color>");
                    }
                    __result += sb.ToString();
                }
            }
        }
    }
}
