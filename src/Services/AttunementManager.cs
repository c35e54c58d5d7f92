/*
 * Keeps an ordered list of up to four attuned trophy entries for each player, saved as one
 * comma-joined string in the player's custom data and parsed back on every read. Only the first
 * entries up to the slot count for the current comfort level are active, and their position
 * decides how strong each one is. Power and set queries read comfort from the player's live Rested
 * status effect. Attuning and swapping rewrite the saved list and then ask SERestedPatch to
 * reapply its modifiers. The tooltip is built from a comfort value passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestedRites.Patches;
using RestedRites.Rites;

namespace RestedRites.Services;

/// <summary>
/// Service for tracking and managing attuned trophy rites (stores up to 4 ordered entries,
/// with active slots based on Rested comfort); persists via player custom data and coordinates re-evaluation.
/// </summary>
public static class AttunementManager
{
    /// <summary>
    /// Saved attunements are read and written only under this key, so renaming it leaves lists
    /// saved under the old key unread.
    /// </summary>
    public const string CustomDataKey = "RestedRites_AttunedTrophies";

    /// <summary>
    /// Maximum number of storage slots (4: Anchor, +1, +2, +3).
    /// </summary>
    public const int MaxStoredTrophies = 4;

    /// <summary>
    /// Gets the number of active trophy slots based on the player's current Rested comfort level.
    /// </summary>
    public static int GetMaxSlots(int comfortLevel)
    {
        // The result is not clamped to MaxStoredTrophies; GetActiveEntries uses Take, so a larger
        // count simply makes every stored entry active.
        return PowerCalculator.GetActiveSlots(comfortLevel);
    }

    /// <summary>
    /// Gets the minimum Rested comfort level required to unlock the specified slot index (0-3).
    /// </summary>
    public static int GetRequiredComfortForSlot(int slotIndex)
    {
        if (slotIndex <= 0) return 1; // Anchor always unlocked at comfort 1
        // Scans comfort levels 1 to 24 and returns the first one where the slot gets a real share,
        // using 0.001 so that float noise does not count as a share. If no level qualifies, it
        // falls back to 24.
        for (int c = 1; c <= PowerCalculator.MaxComfortLevels; c++)
        {
            if (PowerCalculator.GetSlotPercent(slotIndex, c) > 0.001f)
            {
                return c;
            }
        }
        return PowerCalculator.MaxComfortLevels;
    }

    /// <summary>
    /// Retrieves the parsed, ordered attuned trophy entries from the player's custom data.
    /// </summary>
    public static List<AttunedEntry> GetAttunedEntries(Player player)
    {
        var list = new List<AttunedEntry>();
        // A null player or dictionary gives an empty list, so callers can always iterate the
        // result.
        if (player == null || player.m_customData == null) return list;

        if (player.m_customData.TryGetValue(CustomDataKey, out var data) && !string.IsNullOrWhiteSpace(data))
        {
            // RemoveEmptyEntries drops empty pieces, so "a,,b" yields two parts.
            var parts = data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in parts)
            {
                var entry = AttunedEntry.Parse(p);
                // Pieces that fail to parse are skipped, and duplicate prefab names, compared
                // ignoring case, keep only their first and earliest position.
                if (entry != null && !list.Any(e => string.Equals(e.PrefabName, entry.PrefabName, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Add(entry);
                    // Stops at four unique entries, so any further pieces in the saved string are
                    // ignored.
                    if (list.Count >= MaxStoredTrophies) break;
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Gets the subset of stored trophy rites whose slots are currently active based on player comfort.
    /// </summary>
    public static List<AttunedEntry> GetActiveEntries(Player player, int playerComfort)
    {
        int maxSlots = GetMaxSlots(playerComfort);
        // The active entries are the prefix of the stored order, so moving entries around changes
        // which trophies count; a slot count of zero or less yields an empty list.
        return GetAttunedEntries(player).Take(maxSlots).ToList();
    }

    /// <summary>
    /// Retrieves the list of attuned trophy prefab names from the player's custom data.
    /// </summary>
    public static List<string> GetAttunedTrophies(Player player)
    {
        return GetAttunedEntries(player).Select(e => e.PrefabName).ToList();
    }

    /// <summary>
    /// Saves the list of attuned trophy entries to the player's custom data.
    /// </summary>
    public static void SetAttunedEntries(Player player, List<AttunedEntry> entries)
    {
        if (player == null || player.m_customData == null) return;

        // An empty list removes the key instead of saving an empty string.
        if (entries == null || entries.Count == 0)
        {
            player.m_customData.Remove(CustomDataKey);
        }
        else
        {
            // Caps storage at four; uniqueness is not checked here, but duplicates are collapsed
            // the next time the list is read.
            var storageList = entries.Take(MaxStoredTrophies).ToList();
            player.m_customData[CustomDataKey] = string.Join(",", storageList.Select(e => e.ToString()));
        }
    }

    /// <summary>
    /// Checks if a specific trophy rite prefab is attuned to the player.
    /// </summary>
    public static bool IsAttuned(Player player, string trophyPrefab)
    {
        if (string.IsNullOrEmpty(trophyPrefab)) return false;
        // Reparses the custom data on every call, so the answer always matches what is saved.
        return GetAttunedEntries(player).Any(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Checks if a specific trophy rite prefab is attuned and in an active slot based on player comfort.
    /// </summary>
    public static bool IsActive(Player player, string trophyPrefab, int playerComfort)
    {
        if (string.IsNullOrEmpty(trophyPrefab)) return false;
        return GetActiveEntries(player, playerComfort).Any(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets the currently effective Rested Rite power for the specified trophy id, if an active Rested status
    /// exists and the rite is attuned and in an active storage slot.
    /// </summary>
    public static bool TryGetActivePower(Player player, TrophyId id, out float power)
    {
        power = 0f;
        if (player == null) return false;

        // Comfort comes only from an active Rested effect, so without Rested no rite has power.
        SE_Rested? rested = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        if (rested == null) return false;

        int comfortLevel = SERestedPatch.GetComfortLevel(rested);
        if (PowerCalculator.GetActiveSlots(comfortLevel) <= 0) return false;

        var activeEntries = GetActiveEntries(player, comfortLevel);
        if (activeEntries.Count == 0) return false;

        // The loop index is the slot position passed to CalculatePower, so the same rite can yield
        // different power in the Anchor than in a later slot. If two active prefabs map to the
        // same id, the earlier slot wins.
        for (int i = 0; i < activeEntries.Count; i++)
        {
            if (RiteDatabase.TryGetRite(activeEntries[i].PrefabName, out var rite) && rite.Id == id)
            {
                power = PowerCalculator.CalculatePower(rite.BaseMagnitude, comfortLevel, i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gets a dictionary of set IDs and the number of currently active trophies belonging to each set.
    /// </summary>
    public static Dictionary<SetId, int> GetActiveSetCounts(Player player)
    {
        var counts = new Dictionary<SetId, int>();
        if (player == null) return counts;

        // Without an active Rested effect the counts dictionary stays empty.
        SE_Rested? rested = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        if (rested == null) return counts;

        int comfortLevel = SERestedPatch.GetComfortLevel(rested);
        var activeEntries = GetActiveEntries(player, comfortLevel);

        foreach (var entry in activeEntries)
        {
            // Entries with an unknown prefab, or whose rite belongs to no set, are left out of the
            // counts.
            if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite) && SetDatabase.TryGetSetForTrophy(rite.Id, out var set))
            {
                // Two active entries from the same set give that set a count of 2.
                counts[set.Id] = counts.TryGetValue(set.Id, out int c) ? c + 1 : 1;
            }
        }

        return counts;
    }

    /// <summary>
    /// Gets whether the player has at least the specified number of active trophies from the requested set.
    /// </summary>
    public static bool HasActiveSetBonus(Player player, SetId setId, int piecesRequired)
    {
        if (player == null) return false;

        SE_Rested? rested = player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        if (rested == null) return false;

        int comfortLevel = SERestedPatch.GetComfortLevel(rested);
        var activeEntries = GetActiveEntries(player, comfortLevel);

        // Returns true as soon as the count reaches piecesRequired. With no matching entry it
        // returns false even when piecesRequired is zero.
        int count = 0;
        foreach (var entry in activeEntries)
        {
            if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite) && SetDatabase.TryGetSetForTrophy(rite.Id, out var set))
            {
                if (set.Id == setId)
                {
                    count++;
                    if (count >= piecesRequired) return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Attunes a trophy into the slot system. If already attuned, moves it to Slot 1 (front).
    /// If new, inserts it at Slot 1 and pushes existing slots back.
    /// </summary>
    public static bool AttuneTrophy(Player player, string trophyPrefab, out string message)
    {
        if (player == null)
        {
            message = "Player not found.";
            return false;
        }

        // Unknown prefabs are rejected before the stored list is read or changed.
        if (!RiteDatabase.TryGetRite(trophyPrefab, out var rite))
        {
            message = $"'{trophyPrefab}' is not a recognized trophy rite.";
            return false;
        }

        var entries = GetAttunedEntries(player);
        int existingIdx = entries.FindIndex(e => string.Equals(e.PrefabName, trophyPrefab, StringComparison.OrdinalIgnoreCase));

        // A re-attuned trophy moves to the front and the others keep their relative order:
        // attuning C in [A,B,C] gives [C,A,B].
        if (existingIdx >= 0)
        {
            var item = entries[existingIdx];
            entries.RemoveAt(existingIdx);
            entries.Insert(0, item);
            SetAttunedEntries(player, entries);
            // Modifiers are reapplied only after the new order is saved.
            SERestedPatch.ReapplyCustomModifiers(player);
            message = $"Attuned: {rite.DisplayName} ({rite.CreatureName})";
        }
        else
        {
            // New attunement goes to Slot 1
            entries.Insert(0, new AttunedEntry(trophyPrefab));

            // Enforce max storage capacity
            if (entries.Count > MaxStoredTrophies)
            {
                // Trims whatever was pushed past the fourth entry: attuning E onto [A,B,C,D] gives
                // [E,A,B,C,D], then D is dropped.
                entries.RemoveRange(MaxStoredTrophies, entries.Count - MaxStoredTrophies);
            }

            SetAttunedEntries(player, entries);

            // Reapplied after the save, as in the re-attune branch.
            SERestedPatch.ReapplyCustomModifiers(player);
            message = $"Attuned: {rite.DisplayName} ({rite.CreatureName})";
        }

        return true;
    }

    /// <summary>
    /// Swaps the storage positions of two attuned trophies in the internal list.
    /// </summary>
    public static bool SwapSlots(Player player, int indexA, int indexB)
    {
        // Swapping an index with itself returns false without saving.
        if (player == null || indexA == indexB) return false;

        var entries = GetAttunedEntries(player);
        // Both indices must point at stored entries, so an entry cannot be swapped into an empty
        // slot.
        if (indexA < 0 || indexA >= entries.Count || indexB < 0 || indexB >= entries.Count) return false;

        var temp = entries[indexA];
        entries[indexA] = entries[indexB];
        entries[indexB] = temp;
        SetAttunedEntries(player, entries);

        SERestedPatch.ReapplyCustomModifiers(player);
        return true;
    }

    /// <summary>
    /// Formats the attuned rite list, empty slots, stored trophies and set synergies as tooltip text.
    /// </summary>
    public static string FormatTooltip(Player player, int playerComfort)
    {
        var entries = GetAttunedEntries(player);
        int maxSlots = GetMaxSlots(playerComfort);
        // With 3 entries and 2 slots, two are listed as active and one as stored; with 1 entry and
        // 3 slots, two slots are shown as empty.
        int activeCount = Math.Min(entries.Count, maxSlots);

        var sb = new System.Text.StringBuilder();
        // The header shows active over available slots, then stored entries over the four-entry
        // capacity.
        sb.Append($"\n\n<color=#FFD700><b>Attuned Rites ({activeCount}/{maxSlots} Active • Comfort {playerComfort}, {entries.Count}/{MaxStoredTrophies} Stored):</b></color>");

        if (entries.Count == 0)
        {
            sb.Append("\n<color=#A0A0A0>• None active. Mount trophies on Item Stands and press Shift+E to attune.</color>");
            return sb.ToString();
        }

        for (int i = 0; i < activeCount; i++)
        {
            var entry = entries[i];

            // The 0.# format shows at most one decimal place of the slot's share.
            float slotPercent = PowerCalculator.GetSlotPercent(i, playerComfort);
            // Slot 0 is called Anchor and later slots are numbered from 1, so index 1 is shown as
            // "Slot 2".
            string slotName = i == 0 ? "Anchor" : $"Slot {i + 1}";

            if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite))
            {
                string effectDesc = rite.GetFormattedDescription(playerComfort, i);
                sb.Append($"\n• <color=#00FFFF>{rite.DisplayName}</color> ({rite.CreatureName}) <color=#FFD700>[{slotName}: {slotPercent:0.#}%]</color>: <color=#80FF80>{effectDesc}</color>");
            }
            else
            {
                // Entries whose prefab is unknown still occupy their slot and appear under the raw
                // prefab name.
                sb.Append($"\n• <color=#00FFFF>{entry.PrefabName}</color> <color=#FFD700>[{slotName}: {slotPercent:0.#}%]</color>: <color=#80FF80>Active</color>");
            }
        }

        // Empty active slots
        for (int i = activeCount; i < maxSlots; i++)
        {
            // This loop runs only when there are fewer stored entries than open slots.
            float slotPercent = PowerCalculator.GetSlotPercent(i, playerComfort);
            string slotName = i == 0 ? "Anchor" : $"Slot {i + 1}";
            sb.Append($"\n<color=#80FF80>• {slotName} ({slotPercent:0.#}% Power): Empty (Mount trophy & Shift+E to attune)</color>");
        }

        // Display Stored Trophies (overflow entries)
        for (int i = activeCount; i < entries.Count; i++)
        {
            var entry = entries[i];
            // The entry's list index is also the slot it would fill, so the required comfort is
            // the level at which that slot opens.
            int requiredComfort = GetRequiredComfortForSlot(i);

            if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite))
            {
                sb.Append($"\n<color=#A0A0A0>• {rite.DisplayName} ({rite.CreatureName}): Stored (Requires Comfort {requiredComfort}+)</color>");
            }
            else
            {
                sb.Append($"\n<color=#A0A0A0>• {entry.PrefabName}: Stored (Requires Comfort {requiredComfort}+)</color>");
            }
        }

        // Recounts sets from the comfort passed in, instead of reading Rested as
        // GetActiveSetCounts does, so the tooltip follows the caller's comfort value.
        var activeSetCounts = new Dictionary<SetId, int>();
        for (int i = 0; i < activeCount; i++)
        {
            if (RiteDatabase.TryGetRite(entries[i].PrefabName, out var rite) &&
                SetDatabase.TryGetSetForTrophy(rite.Id, out var set))
            {
                activeSetCounts[set.Id] = activeSetCounts.TryGetValue(set.Id, out int c) ? c + 1 : 1;
            }
        }

        if (activeSetCounts.Count > 0)
        {
            sb.Append("\n\n<color=#FFD700><b>Set Synergies:</b></color>");
            foreach (var kvp in activeSetCounts)
            {
                // Set ids that TryGetSet does not return are skipped without a heading.
                if (SetDatabase.TryGetSet(kvp.Key, out var set))
                {
                    int count = kvp.Value;
                    // The denominator is the set's full member count, not the number of slots.
                    int total = set.Members.Length;

                    sb.Append($"\n• <color=#00FFFF>{set.Name}</color> ({count}/{total} Pieces):");

                    // Each tier is shown only when its bonus is defined. With a count of 2, the
                    // two-piece line is active while the three- and four-piece lines show their
                    // requirement in grey.
                    if (set.TwoPieceBonus != null)
                    {
                        string status = count >= 2 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 2]</color>";
                        string hexColor = count >= 2 ? "#80FF80" : "#A0A0A0";
                        sb.Append($"\n   <color={hexColor}>(2) {set.TwoPieceBonus} {status}</color>");
                    }

                    if (set.ThreePieceBonus != null)
                    {
                        string status = count >= 3 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 3]</color>";
                        string hexColor = count >= 3 ? "#80FF80" : "#A0A0A0";
                        sb.Append($"\n   <color={hexColor}>(3) {set.ThreePieceBonus} {status}</color>");
                    }

                    if (set.FourPieceBonus != null)
                    {
                        string status = count >= 4 ? "<color=#80FF80>[ACTIVE]</color>" : "<color=#A0A0A0>[Requires 4]</color>";
                        string hexColor = count >= 4 ? "#80FF80" : "#A0A0A0";
                        sb.Append($"\n   <color={hexColor}>(4) {set.FourPieceBonus} {status}</color>");
                    }
                }
            }
        }

        return sb.ToString();
    }
}
