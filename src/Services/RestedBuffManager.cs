/*
 * Keeps a per-player set of rested comfort tiers, each with an absolute expiry time and the full
 * duration it was granted with, and drives the game's Rested status effect from the highest tier
 * that is still live. Resting adds or extends a tier, and pruning drops expired tiers and lower
 * tiers that a higher one outlasts. Each Update tick can push tier expiries later when an
 * Abomination rite is attuned, then resets the effect's ttl and elapsed time, announces step-downs
 * and removes the effect once nothing is live. Two static dictionaries keyed by Player hold the
 * state in memory. Tiers are saved to the player's custom data as seconds remaining and loaded
 * lazily on the first GetTiers call for that player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RestedRites.Configuration;
using RestedRites.Patches;
using RestedRites.Rites;
using UnityEngine;

namespace RestedRites.Services
{
    public static class RestedBuffManager
    {
        /// <summary>
        /// Custom data key. Its value is a list of "comfort:remaining:original" entries joined by
        /// ';'.
        /// </summary>
        private const string CustomDataKey = "RestedRites_ComfortTiers";
        /// <summary>
        /// Gives read and write access to the status effect's private elapsed-time field, so the
        /// code can set how much of m_ttl has already passed.
        /// </summary>
        private static readonly AccessTools.FieldRef<StatusEffect, float> StatusEffectTimeRef = AccessTools.FieldRefAccess<StatusEffect, float>("m_time");

        /// <summary>
        /// Tiers keyed by comfort level. ExpiresAt is measured on the GetNow clock, and
        /// OriginalDuration is the full length used for the effect's ttl.
        /// </summary>
        private static readonly Dictionary<Player, Dictionary<int, ComfortTierData>> s_playerComfortTiers = new Dictionary<Player, Dictionary<int, ComfortTierData>>();
        /// <summary>
        /// Comfort level last applied to the player's status effect. If the player has no entry,
        /// Update treats the next level it sees as the first one rather than as a step up or down.
        /// </summary>
        private static readonly Dictionary<Player, int> s_playerActiveComfort = new Dictionary<Player, int>();

        /// <summary>
        /// Uses network time when ZNet exists and Unity time otherwise. Every ExpiresAt must come
        /// from this same clock, or remaining times come out wrong.
        /// </summary>
        public static double GetNow()
        {
            return ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.timeAsDouble;
        }

        /// <summary>
        /// Returns 0 for a null player or for a player with no applied comfort.
        /// </summary>
        public static int GetActiveComfort(Player player)
        {
            if (player == null)
            {
                return 0;
            }
            return s_playerActiveComfort.TryGetValue(player, out var comfort) ? comfort : 0;
        }

        /// <summary>
        /// Goes through GetTiers, so the first call for a player also loads that player's saved
        /// tiers.
        /// </summary>
        public static bool TryGetTierData(Player player, int comfort, out ComfortTierData data)
        {
            return GetTiers(player).TryGetValue(comfort, out data);
        }

        /// <summary>
        /// Caches the new dictionary before loading into it, so the loaded entries land in the
        /// instance that later calls get back.
        /// </summary>
        public static Dictionary<int, ComfortTierData> GetTiers(Player player)
        {
            if (!s_playerComfortTiers.TryGetValue(player, out var tiersDict))
            {
                tiersDict = new Dictionary<int, ComfortTierData>();
                s_playerComfortTiers[player] = tiersDict;
                LoadFromCustomData(player, tiersDict);
            }
            return tiersDict;
        }

        /// <summary>
        /// Resting never shortens a tier. Example: tier 5 expires at 1000, now is 900 and the
        /// duration is 300, so the target is 1200 and ExpiresAt becomes max(1000, 1200) = 1200.
        /// </summary>
        public static void RecordComfortRest(Player player, int comfortLevel)
        {
            if (player == null || comfortLevel <= 0)
            {
                return;
            }

            Dictionary<int, ComfortTierData> tiersDict = GetTiers(player);
            float duration = SERestedPatch.CalculateRestedDuration(comfortLevel);
            double now = GetNow();
            double targetExpiry = now + duration;

            if (tiersDict.TryGetValue(comfortLevel, out var existingData))
            {
                tiersDict[comfortLevel] = new ComfortTierData
                {
                    OriginalDuration = Math.Max(existingData.OriginalDuration, duration),
                    ExpiresAt = Math.Max(existingData.ExpiresAt, targetExpiry)
                };
            }
            else
            {
                tiersDict[comfortLevel] = new ComfortTierData
                {
                    OriginalDuration = duration,
                    ExpiresAt = targetExpiry
                };
            }

            // Pruning runs before saving, so the stored string holds only the tiers that survive.
            PruneDominatedTiers(tiersDict, now);
            SaveToCustomData(player, tiersDict);
        }

        /// <summary>
        /// A tier is removed when it has expired, or when a strictly higher comfort is still live
        /// and lasts at least as long. Example: now 100, tier 3 expires at 500 and tier 5 at 600,
        /// so tier 3 goes; if tier 3 expired at 700 instead, both would stay.
        /// </summary>
        private static void PruneDominatedTiers(Dictionary<int, ComfortTierData> tiers, double now)
        {
            if (tiers.Count == 0)
            {
                return;
            }

            // Keys are collected first and removed after the loops, because removing entries while
            // enumerating the dictionary would break the enumeration.
            List<int> keysToRemove = new List<int>();

            foreach (var kvp in tiers)
            {
                if (kvp.Value.ExpiresAt <= now)
                {
                    keysToRemove.Add(kvp.Key);
                    continue;
                }

                foreach (var other in tiers)
                {
                    if (other.Key > kvp.Key && other.Value.ExpiresAt >= kvp.Value.ExpiresAt && other.Value.ExpiresAt > now)
                    {
                        keysToRemove.Add(kvp.Key);
                        break;
                    }
                }
            }

            for (int i = 0; i < keysToRemove.Count; i++)
            {
                tiers.Remove(keysToRemove[i]);
            }
        }

        /// <summary>
        /// Prunes first, then picks the highest comfort whose expiry is after now. With no such
        /// tier it returns 0 and reports 0 seconds remaining.
        /// </summary>
        public static int GetHighestActiveComfort(Player player, double now, out float remainingSeconds)
        {
            Dictionary<int, ComfortTierData> tiers = GetTiers(player);
            PruneDominatedTiers(tiers, now);
            
            int bestComfort = 0;
            double bestExpiresAt = 0;

            foreach (var kvp in tiers)
            {
                if (kvp.Key > bestComfort && kvp.Value.ExpiresAt > now)
                {
                    bestComfort = kvp.Key;
                    bestExpiresAt = kvp.Value.ExpiresAt;
                }
            }

            if (bestComfort > 0)
            {
                remainingSeconds = (float)Math.Max(0, bestExpiresAt - now);
                return bestComfort;
            }

            remainingSeconds = 0f;
            return 0;
        }

        /// <summary>
        /// Returns a factor below 1 only when an attuned Abomination rite is among the player's
        /// active entries for this comfort. The entry's position i feeds the power calculation.
        /// </summary>
        public static float GetAbominationDecayMultiplier(Player player, int comfortLevel)
        {
            if (player == null || comfortLevel <= 0 || !ModConfig.ModEnabled.Value)
            {
                return 1f;
            }

            List<AttunedEntry> activeEntries = AttunementManager.GetActiveEntries(player, comfortLevel);
            for (int i = 0; i < activeEntries.Count; i++)
            {
                if (RiteDatabase.TryGetRite(activeEntries[i].PrefabName, out TrophyRite rite) && rite.Id == TrophyId.Abomination)
                {
                    float power = PowerCalculator.CalculatePower(rite.BaseMagnitude, comfortLevel, i);
                    // Power is read as a percentage, with negative values clamped to 0. Example:
                    // power 50 gives a bonus of 0.5 and a factor of 1/1.5, about 0.667.
                    float durationBonus = Math.Max(0, power * 0.01f);
                    return 1f / (1f + durationBonus);
                }
            }
            return 1f;
        }

        /// <summary>
        /// Runs once per tick with the elapsed dt. Decay is adjusted first, then the effect is
        /// synced to the highest live tier.
        /// </summary>
        public static void Update(SE_Rested rested, Player player, float dt)
        {
            if (rested == null || player == null || !ModConfig.ModEnabled.Value)
            {
                return;
            }

            double now = GetNow();
            Dictionary<int, ComfortTierData> tiers = GetTiers(player);
            
            if (dt > 0f && tiers.Count > 0)
            {
                // Uses the comfort already applied. If there is none yet, it uses the highest tier
                // that was still live at the start of the tick (now - dt).
                int activeComfortForDecay = s_playerActiveComfort.TryGetValue(player, out int c) && c > 0 ? c : 0;
                if (activeComfortForDecay <= 0)
                {
                    foreach (var kvp in tiers)
                    {
                        if (kvp.Key > activeComfortForDecay && kvp.Value.ExpiresAt > now - dt)
                        {
                            activeComfortForDecay = kvp.Key;
                        }
                    }
                }

                float decayMultiplier = GetAbominationDecayMultiplier(player, activeComfortForDecay);
                
                if (decayMultiplier < 1f)
                {
                    // Example: with dt 1 and factor 0.667, extraDecay is 0.333. Each live tier's
                    // expiry moves 0.333 s later, so the tier drains about 0.667 s per real
                    // second.
                    double extraDecay = dt * (1d - decayMultiplier);
                    if (extraDecay > 0)
                    {
                        // Loops over a copy of the keys so entries can be reassigned inside the
                        // loop.
                        List<int> tierKeys = new List<int>(tiers.Keys);
                        for (int i = 0; i < tierKeys.Count; i++)
                        {
                            int tKey = tierKeys[i];
                            ComfortTierData data = tiers[tKey];
                            if (data.ExpiresAt > now - dt)
                            {
                                // The cap stops remaining time from exceeding OriginalDuration, so
                                // the elapsed value computed below never drops under zero.
                                data.ExpiresAt = Math.Min(data.ExpiresAt + extraDecay, now + data.OriginalDuration);
                                tiers[tKey] = data;
                            }
                        }
                    }
                }
            }

            int highestComfort = GetHighestActiveComfort(player, now, out float remainingSeconds);

            // With no live tier, all state and the saved string are wiped before the effect is
            // removed.
            if (highestComfort <= 0)
            {
                // Rested expired
                s_playerActiveComfort.Remove(player);
                tiers.Clear();
                SaveToCustomData(player, tiers);

                // Sets elapsed time past the ttl, so the effect's timer is already finished when
                // it is removed.
                rested.m_ttl = 0.001f;
                StatusEffectTimeRef(rested) = 1f;
                SEMan manager = player.GetSEMan();
                if (manager != null)
                {
                    manager.RemoveStatusEffect(rested, false);
                }
                return;
            }

            if (s_playerActiveComfort.TryGetValue(player, out int currentlyActive))
            {
                // When the level drops, it notifies only the local player and reapplies modifiers
                // for the new level. When the level rises, it only reapplies them. An equal level
                // changes nothing.
                if (highestComfort < currentlyActive)
                {
                    // Step down announcement
                    int announceMin = Mathf.FloorToInt(remainingSeconds / 60f);
                    int announceSec = Mathf.FloorToInt(remainingSeconds % 60f);
                    string announceTime = announceMin > 0 ? $"{announceMin}m {announceSec:D2}s" : $"{announceSec}s";

                    if (player == Player.m_localPlayer)
                    {
                        player.Message(MessageHud.MessageType.Center, $"Rested comfort stepped down to Comfort {highestComfort} ({announceTime} remaining)");
                    }
                    s_playerActiveComfort[player] = highestComfort;
                    SERestedPatch.ApplyCustomModifiers(rested, player);
                }
                else if (highestComfort > currentlyActive)
                {
                    s_playerActiveComfort[player] = highestComfort;
                    SERestedPatch.ApplyCustomModifiers(rested, player);
                }
            }
            else
            {
                // The first level recorded for a player does not reapply modifiers here.
                s_playerActiveComfort[player] = highestComfort;
            }

            // Shows the effect as its full original length with the elapsed part already used.
            // Example: original 600 and remaining 450 give ttl 600 and elapsed 150. Without tier
            // data, it falls back to ttl = remaining and elapsed = 0.
            if (TryGetTierData(player, highestComfort, out ComfortTierData activeData) && activeData.OriginalDuration > 0f)
            {
                rested.m_ttl = activeData.OriginalDuration;
                float elapsed = Mathf.Max(0f, activeData.OriginalDuration - remainingSeconds);
                StatusEffectTimeRef(rested) = elapsed;
            }
            else
            {
                rested.m_ttl = remainingSeconds;
                StatusEffectTimeRef(rested) = 0f;
            }
        }

        /// <summary>
        /// Restores the Rested effect from saved tiers when more than 1 second remains. Otherwise
        /// it removes any Rested effect and wipes the player's state.
        /// </summary>
        public static void OnPlayerSpawned(Player player)
        {
            if (player == null)
            {
                return;
            }

            Dictionary<int, ComfortTierData> tiers = GetTiers(player);
            double now = GetNow();
            
            int highestComfort = GetHighestActiveComfort(player, now, out float remainingSeconds);

            if (highestComfort > 0 && remainingSeconds > 1f)
            {
                SEMan manager = player.GetSEMan();
                if (manager != null)
                {
                    // Finds the effect by the stable hash of its name and adds it if it is
                    // missing.
                    int stableHash = "Rested".GetStableHashCode();
                    SE_Rested rested = manager.GetStatusEffect(stableHash) as SE_Rested;
                    if (rested == null)
                    {
                        rested = manager.AddStatusEffect(stableHash, true) as SE_Rested;
                    }
                    
                    if (rested != null)
                    {
                        // Unlike Update, this sets the active comfort and applies modifiers
                        // straight away.
                        s_playerActiveComfort[player] = highestComfort;
                        if (tiers.TryGetValue(highestComfort, out ComfortTierData activeData) && activeData.OriginalDuration > 0f)
                        {
                            rested.m_ttl = activeData.OriginalDuration;
                            float elapsed = Mathf.Max(0f, activeData.OriginalDuration - remainingSeconds);
                            StatusEffectTimeRef(rested) = elapsed;
                        }
                        else
                        {
                            rested.m_ttl = remainingSeconds;
                            StatusEffectTimeRef(rested) = 0f;
                        }
                        SERestedPatch.ApplyCustomModifiers(rested, player);
                    }
                }
            }
            else
            {
                SEMan manager = player.GetSEMan();
                if (manager != null)
                {
                    int stableHash = "Rested".GetStableHashCode();
                    if (manager.HaveStatusEffect(stableHash))
                    {
                        manager.RemoveStatusEffect(stableHash, false);
                    }
                }
                Clear(player);
            }
        }

        /// <summary>
        /// Drops the cached dictionaries so the next GetTiers call reloads from custom data, which
        /// has just been set to an empty string.
        /// </summary>
        public static void Clear(Player player)
        {
            if (player == null)
            {
                return;
            }
            s_playerComfortTiers.Remove(player);
            s_playerActiveComfort.Remove(player);

            if (player.m_customData != null)
            {
                player.m_customData[CustomDataKey] = "";
            }
        }

        /// <summary>
        /// Public overload that fetches the tiers, loading them first if needed, and then saves
        /// them.
        /// </summary>
        public static void SaveToCustomData(Player player)
        {
            if (player == null)
            {
                return;
            }
            Dictionary<int, ComfortTierData> tiers = GetTiers(player);
            SaveToCustomData(player, tiers);
        }

        /// <summary>
        /// Stores seconds remaining instead of absolute expiry, and loading adds them back onto the
        /// clock at that time. Entries with 0.5 s or less left are dropped. Example: comfort 4 with
        /// 312.46 s left and original 600 becomes "4:312.5:600.0".
        /// </summary>
        private static void SaveToCustomData(Player player, Dictionary<int, ComfortTierData> tiers)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            double now = GetNow();
            List<string> parts = new List<string>();
            
            foreach (var kvp in tiers)
            {
                float remaining = (float)(kvp.Value.ExpiresAt - now);
                if (remaining > 0.5f)
                {
                    // Invariant culture keeps '.' as the decimal mark, so the ':' and ';'
                    // separators stay unambiguous whatever the locale.
                    parts.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1:F1}:{2:F1}", kvp.Key, remaining, kvp.Value.OriginalDuration));
                }
            }

            string result = string.Join(";", parts);
            if (parts.Count > 0)
            {
                player.m_customData[CustomDataKey] = result;
            }
            else
            {
                player.m_customData[CustomDataKey] = "";
            }
        }

        /// <summary>
        /// Skips malformed entries and entries with no time left. OriginalDuration is never less
        /// than the remaining time.
        /// </summary>
        private static void LoadFromCustomData(Player player, Dictionary<int, ComfortTierData> tiers)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            if (!player.m_customData.TryGetValue(CustomDataKey, out string serialized) || string.IsNullOrEmpty(serialized))
            {
                return;
            }

            double now = GetNow();
            string[] parts = serialized.Split(';');
            
            foreach (string part in parts)
            {
                string[] kv = part.Split(':');
                if (kv.Length >= 2 && int.TryParse(kv[0], out int comfort) && float.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float remaining))
                {
                    if (remaining > 0f)
                    {
                        float originalDur = remaining;
                        // When an entry has only two fields, the stored original is missing, so
                        // the duration is recalculated from the comfort level.
                        if (kv.Length >= 3 && float.TryParse(kv[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float storedOriginalDur))
                        {
                            originalDur = Math.Max(originalDur, storedOriginalDur);
                        }
                        else
                        {
                            originalDur = Math.Max(originalDur, SERestedPatch.CalculateRestedDuration(comfort));
                        }

                        tiers[comfort] = new ComfortTierData
                        {
                            OriginalDuration = originalDur,
                            ExpiresAt = now + remaining
                        };
                    }
                }
            }

            // Prunes once loading is done, so stale or dominated saved tiers are dropped before
            // first use.
            PruneDominatedTiers(tiers, now);
        }
    }
}
