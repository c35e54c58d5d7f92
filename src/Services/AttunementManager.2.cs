/*
 * Stores up to four attuned trophy prefab names in the player's m_customData as one
 * comma-separated string, most recently attuned first. Each read parses that string again,
 * dropping blanks and case-insensitive duplicates and capping the list at four. The comfort level,
 * read from the player's Rested status effect or passed in, sets how many leading entries are
 * active through PowerCalculator. Active entries are resolved through RiteDatabase and SetDatabase
 * to get per-slot power, set counts and set bonuses. AttuneTrophy moves or inserts a trophy at the
 * front, writes the list back and reapplies modifiers. FormatTooltip renders the whole state as
 * rich text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RestedRites.Rites;

namespace RestedRites.Services
{
    /// <summary>
    /// Stored attunement entry identified by its trophy prefab name.
    /// </summary>
    public class AttunedEntry
    {
        /// <summary>
        /// The only value that is persisted; attunement state holds no other per-entry data.
        /// </summary>
        public string PrefabName { get; }

        public AttunedEntry(string prefabName)
        {
            PrefabName = prefabName;
        }

        /// <summary>
        /// This is the serialized form written by SetAttunedEntries, so a name containing a comma
        /// would split into two entries on the next read.
        /// </summary>
        public override string ToString()
        {
            return PrefabName;
        }

        /// <summary>
        /// Parses a storage string into an AttunedEntry, using only the identifier up to the first colon.
        /// </summary>
        public static AttunedEntry Parse(string raw)
        {
            // Blank input yields null, and GetAttunedEntries skips null entries.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            // Anything after the first colon is discarded, so "TrophyBoar:3" becomes "TrophyBoar";
            // surrounding whitespace is trimmed.
            string prefabName = raw.Split(':')[0].Trim();
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }

            return new AttunedEntry(prefabName);
        }
    }

    /// <summary>
    /// Core manager handling attunement logic, customData serialization, and lookup.
    /// </summary>
    public static class AttunementManager
    {
        /// <summary>
        /// Key used to store active trophies in Player.m_customData.
        /// </summary>
        public const string CustomDataKey = "RestedRites_AttunedTrophies";

        /// <summary>
        /// Maximum number of stored trophies.
        /// </summary>
        public const int MaxStoredTrophies = 4;

        /// <summary>
        /// Retrieves the comfort-unlocked slot capacity for the player.
        /// </summary>
        public static int GetMaxSlots(int comfortLevel)
        {
            // Thin wrapper; the slot count comes entirely from PowerCalculator's table.
            return PowerCalculator.GetActiveSlots(comfortLevel);
        }

        /// <summary>
        /// Calculates the minimum comfort level required to unlock a specific slot index.
        /// </summary>
        public static int GetRequiredComfortForSlot(int slotIndex)
        {
            // Slot 0 reports comfort 1 without consulting the table.
            if (slotIndex <= 0)
            {
                return 1; // Slot 1 unlocks at comfort 1
            }

            // Scans comfort 1 through 24 and returns the first level at which this slot's percent
            // is above 0.001. For example, if slot index 2 first gets a nonzero percent at comfort
            // 5, the result is 5. If no level in that range gives a percent, the loop ends and 24
            // is returned.
            for (int comfort = 1; comfort <= 24; comfort++)
            {
                float pct = PowerCalculator.GetSlotPercent(slotIndex, comfort);
                if (pct > 0.001f)
                {
                    return comfort;
                }
            }

            return 24; // Fallback to max comfort
        }

        /// <summary>
        /// Parses the attuned entries from player custom data in MRU (most recently used) order.
        /// Index 0 = anchor slot (highest power, last attuned), Index 1 = slot 2, Index 2 = slot 3.
        /// </summary>
        public static List<AttunedEntry> GetAttunedEntries(Player player)
        {
            // Never returns null; a missing player, data dictionary or key gives an empty list.
            List<AttunedEntry> result = new List<AttunedEntry>();
            if (player == null || player.m_customData == null)
            {
                return result;
            }

            if (player.m_customData.TryGetValue(CustomDataKey, out string dataString) && !string.IsNullOrWhiteSpace(dataString))
            {
                // RemoveEmptyEntries drops the empty pieces in input such as "A,,B".
                string[] rawEntries = dataString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string raw in rawEntries)
                {
                    AttunedEntry entry = AttunedEntry.Parse(raw);
                    if (entry != null)
                    {
                        // Deduplicate case-insensitively
                        if (!result.Any(e => string.Equals(e.PrefabName, entry.PrefabName, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(entry);
                            // Entries beyond MaxStoredTrophies in the stored string are ignored.
                            if (result.Count >= MaxStoredTrophies)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves attuned entries that are actively unlocked given the player's comfort.
        /// MRU order: index 0 = highest power anchor, index 1 = slot 2, etc.
        /// </summary>
        public static List<AttunedEntry> GetActiveEntries(Player player, int playerComfort)
        {
            // The active set is always a prefix of the stored order, so earlier entries get the
            // lower slot indices.
            int maxSlots = GetMaxSlots(playerComfort);
            var attuned = GetAttunedEntries(player);

            // Take returns an empty list when maxSlots is zero or negative, so a comfort level
            // with no unlocked slots makes every entry inactive.
            return attuned.Take(maxSlots).ToList();
        }

        public static List<string> GetAttunedTrophies(Player player)
        {
            return GetAttunedEntries(player).Select(e => e.PrefabName).ToList();
        }

        /// <summary>
        /// Saves the given attuned prefabs into player custom data.
        /// </summary>
        public static void SetAttunedEntries(Player player, List<AttunedEntry> entries)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            // An empty list removes the key rather than storing an empty string; both cases read
            // back as an empty list.
            if (entries == null || entries.Count == 0)
            {
                player.m_customData.Remove(CustomDataKey);
                return;
            }

            // The list is only truncated here, not deduplicated; duplicates are removed on the
            // next read.
            var limited = entries.Take(MaxStoredTrophies).ToList();
            player.m_customData[CustomDataKey] = string.Join(",", limited.Select(e => e.ToString()));
        }

        public static bool IsAttuned(Player player, string trophyPrefab)
        {
            if (string.IsNullOrEmpty(trophyPrefab))
            {
                return false;
            }

            // Checks the whole stored list, including entries that are locked by comfort; IsActive
            // applies the slot limit.
            return GetAttunedEntries(player).Any(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsActive(Player player, string trophyPrefab, int playerComfort)
        {
            if (string.IsNullOrEmpty(trophyPrefab))
            {
                return false;
            }

            return GetActiveEntries(player, playerComfort).Any(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));
        }

        public static bool TryGetActivePower(Player player, TrophyId id, out float power)
        {
            // Assigned first so that every false return leaves power at 0.
            power = 0f;
            if (player == null)
            {
                return false;
            }

            // The Rested effect is looked up by the stable hash of its name. If the effect is
            // missing or is not an SE_Rested, the cast gives null and the method returns false.
            SE_Rested se = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
            if (se == null)
            {
                return false;
            }

            int comfort = Patches.SERestedPatch.GetComfortLevel(se);
            // Exits early when the current comfort unlocks no slots.
            if (PowerCalculator.GetActiveSlots(comfort) <= 0)
            {
                return false;
            }

            var active = GetActiveEntries(player, comfort);
            if (active.Count == 0)
            {
                return false;
            }

            // The loop index is the slot index, so the same rite gets different power in the
            // anchor slot and in slot 2. The first active entry whose rite has this id decides the
            // power.
            for (int i = 0; i < active.Count; i++)
            {
                if (RiteDatabase.TryGetRite(active[i].PrefabName, out TrophyRite rite) && rite.Id == id)
                {
                    power = PowerCalculator.CalculatePower(rite.BaseMagnitude, comfort, i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves an overview of how many combined active attunements the player has in each SetId.
        /// </summary>
        public static Dictionary<SetId, int> GetActiveSetCounts(Player player)
        {
            // Only sets with at least one active member appear, and entries with no rite or no set
            // are skipped. Without a Rested effect the result is empty.
            var counts = new Dictionary<SetId, int>();
            if (player == null)
            {
                return counts;
            }

            SE_Rested se = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
            if (se == null)
            {
                return counts;
            }

            int comfort = Patches.SERestedPatch.GetComfortLevel(se);
            var activeEntries = GetActiveEntries(player, comfort);

            foreach (var entry in activeEntries)
            {
                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite rite))
                {
                    if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
                    {
                        if (!counts.ContainsKey(set.Id))
                        {
                            counts[set.Id] = 0;
                        }
                        counts[set.Id]++;
                    }
                }
            }

            return counts;
        }

        /// <summary>
        /// Checks if the player meets the quantity requirement for a specific trophy set synergy bonus given active scaling slots.
        /// </summary>
        public static bool HasActiveSetBonus(Player player, SetId setId, int piecesRequired)
        {
            if (player == null)
            {
                return false;
            }

            SE_Rested se = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
            if (se == null)
            {
                return false;
            }

            int comfort = Patches.SERestedPatch.GetComfortLevel(se);
            var activeEntries = GetActiveEntries(player, comfort);

            // Returns as soon as the count reaches piecesRequired. With piecesRequired of zero or
            // less, the result is still false unless at least one active entry belongs to the set.
            int count = 0;
            foreach (var entry in activeEntries)
            {
                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite rite))
                {
                    if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
                    {
                        if (set.Id == setId)
                        {
                            count++;
                            if (count >= piecesRequired)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds or moves a trophy prefab to the front of the attunement list (MRU Stack).
        /// Returns true if successful.
        /// </summary>
        public static bool AttuneTrophy(Player player, string trophyPrefab, out string message)
        {
            // The message is set on every path so that callers can always show it.
            if (player == null)
            {
                message = "Player not found.";
                return false;
            }

            // An unrecognized prefab is rejected before anything is read or written.
            if (!RiteDatabase.TryGetRite(trophyPrefab, out TrophyRite rite))
            {
                message = $"'{trophyPrefab}' is not a recognized trophy rite.";
                return false;
            }

            var attuned = GetAttunedEntries(player);

            // An existing entry is moved to the front without changing the list length. For
            // example, [A,B,C] attuning C gives [C,A,B].
            int existingIndex = attuned.FindIndex(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));
            if (existingIndex >= 0)
            {
                var entry = attuned[existingIndex];
                attuned.RemoveAt(existingIndex);
                attuned.Insert(0, entry);

                // The list is written before modifiers are reapplied, so the reapply reads the new
                // order.
                SetAttunedEntries(player, attuned);
                Patches.SERestedPatch.ReapplyCustomModifiers(player);
                message = $"Attuned: {rite.DisplayName} ({rite.CreatureName})";
                return true;
            }

            // A new trophy goes to the front and the oldest overflow is cut. For example,
            // [A,B,C,D] attuning E gives [E,A,B,C], and D is lost. The name is stored with the
            // caller's casing.
            attuned.Insert(0, new AttunedEntry(trophyPrefab));
            if (attuned.Count > MaxStoredTrophies)
            {
                attuned.RemoveRange(MaxStoredTrophies, attuned.Count - MaxStoredTrophies);
            }

            SetAttunedEntries(player, attuned);
            Patches.SERestedPatch.ReapplyCustomModifiers(player);
            message = $"Attuned: {rite.DisplayName} ({rite.CreatureName})";
            return true;
        }

        public static string FormatTooltip(Player player, int playerComfort)
        {
            // Uses the comfort value passed in rather than the one on the Rested effect, so the
            // tooltip can describe any comfort level.
            var attuned = GetAttunedEntries(player);
            int maxSlots = GetMaxSlots(playerComfort);
            // For example, 3 stored entries with 2 unlocked slots gives 2 active and 1 shown as
            // stored.
            int activeCount = Math.Min(attuned.Count, maxSlots);

            var sb = new System.Text.StringBuilder();
            sb.Append($"\n\n<color=#FFD700><b>Attuned Rites ({activeCount}/{maxSlots} Active • Comfort {playerComfort}, {attuned.Count}/{MaxStoredTrophies} Stored):</b></color>");

            if (attuned.Count == 0)
            {
                sb.Append("\n<color=#A0A0A0>• None active. Mount trophies on Item Stands and press Shift+E to attune.</color>");
                return sb.ToString();
            }

            // Lists active entries with their slot percent formatted to at most one decimal place.
            // A prefab with no rite still gets a generic "Active" line.
            for (int i = 0; i < activeCount; i++)
            {
                var entry = attuned[i];
                float slotPct = PowerCalculator.GetSlotPercent(i, playerComfort);
                string slotName = (i == 0) ? "Anchor" : $"Slot {i + 1}";

                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite rite))
                {
                    string desc = rite.GetFormattedDescription(playerComfort, i);
                    sb.Append($"\n• <color=#00FFFF>{rite.DisplayName}</color> ({rite.CreatureName}) <color=#FFD700>[{slotName}: {slotPct:0.#}%]</color>: <color=#80FF80>{desc}</color>");
                }
                else
                {
                    sb.Append($"\n• <color=#00FFFF>{entry.PrefabName}</color> <color=#FFD700>[{slotName}: {slotPct:0.#}%]</color>: <color=#80FF80>Active</color>");
                }
            }

            // Lists unlocked slots that have no entry; this loop does nothing when there are at
            // least as many stored entries as slots.
            for (int i = activeCount; i < maxSlots; i++)
            {
                float slotPct = PowerCalculator.GetSlotPercent(i, playerComfort);
                string slotName = (i == 0) ? "Anchor" : $"Slot {i + 1}";
                sb.Append($"\n<color=#80FF80>• {slotName} ({slotPct:0.#}% Power): Empty (Mount trophy & Shift+E to attune)</color>");
            }

            // Entries past the unlocked slots are shown as stored, with the comfort needed to
            // unlock their slot index.
            for (int i = activeCount; i < attuned.Count; i++)
            {
                var entry = attuned[i];
                int unlockedComfort = GetRequiredComfortForSlot(i);

                if (RiteDatabase.TryGetRite(entry.PrefabName, out TrophyRite rite))
                {
                    sb.Append($"\n<color=#A0A0A0>• {rite.DisplayName} ({rite.CreatureName}): Stored (Requires Comfort {unlockedComfort}+)</color>");
                }
                else
                {
                    sb.Append($"\n<color=#A0A0A0>• {entry.PrefabName}: Stored (Requires Comfort {unlockedComfort}+)</color>");
                }
            }

            // Counts sets from the tooltip's own comfort-based active range, using the same rules
            // as GetActiveSetCounts but without reading the Rested effect.
            var setCounts = new Dictionary<SetId, int>();
            for (int i = 0; i < activeCount; i++)
            {
                if (RiteDatabase.TryGetRite(attuned[i].PrefabName, out TrophyRite rite))
                {
                    if (SetDatabase.TryGetSetForTrophy(rite.Id, out TrophySet set))
                    {
                        if (!setCounts.ContainsKey(set.Id))
                        {
                            setCounts[set.Id] = 0;
                        }
                        setCounts[set.Id]++;
                    }
                }
            }

            if (setCounts.Count > 0)
            {
                sb.Append("\n\n<color=#FFD700><b>Set Synergies:</b></color>");
                foreach (var kvp in setCounts)
                {
                    if (SetDatabase.TryGetSet(kvp.Key, out TrophySet set))
                    {
                        int count = kvp.Value;
                        // The piece total is the full size of the set, not the number of pieces
                        // active.
                        int totalInSet = set.Members.Length;
                        sb.Append($"\n• <color=#00FFFF>{set.Name}</color> ({count}/{totalInSet} Pieces):");

                        // Only the bonus tiers the set defines are listed. Each tier shows as
                        // active once the active count reaches its piece number.
                        if (set.TwoPieceBonus != null)
                        {
                            string statusStr = (count >= 2) ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 2]</color>";
                            string color = (count >= 2) ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n   <color={color}>(2) {set.TwoPieceBonus} {statusStr}</color>");
                        }
                        if (set.ThreePieceBonus != null)
                        {
                            string statusStr = (count >= 3) ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 3]</color>";
                            string color = (count >= 3) ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n   <color={color}>(3) {set.ThreePieceBonus} {statusStr}</color>");
                        }
                        if (set.FourPieceBonus != null)
                        {
                            string statusStr = (count >= 4) ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 4]</color>";
                            string color = (count >= 4) ? "#80FF80" : "#A0A0A0";
                            sb.Append($"\n   <color={color}>(4) {set.FourPieceBonus} {statusStr}</color>");
                        }
                    }
                }
            }

            return sb.ToString();
        }
    }
}
