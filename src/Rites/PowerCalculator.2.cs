/*
 * Turns a comfort level and a slot index into a power percentage or multiplier, using a 24-row
 * table chosen by the progression setting. ReloadTable picks a built-in text table or the custom
 * text, and ParseTable fills the shared static array row by row. The query methods load the table
 * on first use through the s_initialized flag. GetSlotMultiplier applies the global scaling
 * factor, and CalculatePower and CalculatePowerMultiplier are built on it.
 */
using System;
using System.Globalization;
using RestedRites.Configuration;
using UnityEngine;

namespace RestedRites.Rites;

public static class PowerCalculator
{
    // Comfort levels range from 1 to 24
    public const int MaxComfortLevels = 24;
    public const int MaxSlots = 4;

    // Table layout: [ComfortLevel, SlotIndex] storing % value from 0 to 100 (e.g. 100.0f)
    private static readonly float[,] s_table = new float[MaxComfortLevels + 1, MaxSlots];
    /// <summary>
    /// Stays false until the first ReloadTable, so the getters can load the table on demand; it is
    /// never reset, so a later config change needs an explicit ReloadTable.
    /// </summary>
    private static bool s_initialized = false;

    public static void Initialize()
    {
        ReloadTable();
    }

    /// <summary>
    /// Rebuilds the table from the progression setting as it stands at call time; the table keeps
    /// those values until this runs again.
    /// </summary>
    public static void ReloadTable()
    {
        string raw;
        switch (ModConfig.ProgressionType.Value)
        {
            case ProgressionModel.Reservoir:
                raw = 
@"1: 100.0, 0.0, 0.0, 0.0
2: 100.0, 7.5, 0.0, 0.0
3: 100.0, 15.0, 0.0, 0.0
4: 100.0, 22.5, 0.0, 0.0
5: 100.0, 30.0, 0.0, 0.0
6: 100.0, 37.5, 0.0, 0.0
7: 100.0, 45.0, 0.0, 0.0
8: 100.0, 50.0, 2.5, 0.0
9: 100.0, 50.0, 10.0, 0.0
10: 100.0, 50.0, 17.5, 0.0
11: 100.0, 50.0, 25.0, 0.0
12: 100.0, 50.0, 32.5, 0.0
13: 100.0, 52.5, 37.5, 0.0
14: 100.0, 55.0, 42.5, 0.0
15: 100.0, 55.0, 42.5, 7.5
16: 100.0, 55.0, 42.5, 15.0
17: 100.0, 55.0, 42.5, 22.5
18: 100.0, 55.0, 42.5, 30.0
19: 100.0, 57.5, 45.0, 32.5
20: 100.0, 60.0, 47.5, 35.0
21: 100.0, 62.5, 50.0, 37.5
22: 100.0, 65.0, 52.5, 40.0
23: 100.0, 67.5, 55.0, 42.5
24: 100.0, 70.0, 57.5, 45.0";
                break;

            case ProgressionModel.Uniform:
                raw =
@"1: 100.0, 0.0, 0.0, 0.0
2: 53.8, 53.8, 0.0, 0.0
3: 57.5, 57.5, 0.0, 0.0
4: 61.3, 61.3, 0.0, 0.0
5: 65.0, 65.0, 0.0, 0.0
6: 68.8, 68.8, 0.0, 0.0
7: 72.5, 72.5, 0.0, 0.0
8: 50.8, 50.8, 50.8, 0.0
9: 53.3, 53.3, 53.3, 0.0
10: 55.8, 55.8, 55.8, 0.0
11: 58.3, 58.3, 58.3, 0.0
12: 60.8, 60.8, 60.8, 0.0
13: 63.3, 63.3, 63.3, 0.0
14: 65.8, 65.8, 65.8, 0.0
15: 51.3, 51.3, 51.3, 51.3
16: 53.1, 53.1, 53.1, 53.1
17: 55.0, 55.0, 55.0, 55.0
18: 56.9, 56.9, 56.9, 56.9
19: 58.8, 58.8, 58.8, 58.8
20: 60.6, 60.6, 60.6, 60.6
21: 62.5, 62.5, 62.5, 62.5
22: 64.4, 64.4, 64.4, 64.4
23: 66.3, 66.3, 66.3, 66.3
24: 68.1, 68.1, 68.1, 68.1";
                break;

            case ProgressionModel.Custom:
                // The custom text counts as empty only when it is null, empty or whitespace; any
                // other text is parsed as it is, and values that fail to parse stay at 0.
                raw = string.IsNullOrWhiteSpace(ModConfig.CustomProgressionTable.Value) 
                    ? // fallback to Reservoir if custom is empty
@"1: 100.0, 0.0, 0.0, 0.0
2: 100.0, 7.5, 0.0, 0.0
3: 100.0, 15.0, 0.0, 0.0
4: 100.0, 22.5, 0.0, 0.0
5: 100.0, 30.0, 0.0, 0.0
6: 100.0, 37.5, 0.0, 0.0
7: 100.0, 45.0, 0.0, 0.0
8: 100.0, 50.0, 2.5, 0.0
9: 100.0, 50.0, 10.0, 0.0
10: 100.0, 50.0, 17.5, 0.0
11: 100.0, 50.0, 25.0, 0.0
12: 100.0, 50.0, 32.5, 0.0
13: 100.0, 52.5, 37.5, 0.0
14: 100.0, 55.0, 42.5, 0.0
15: 100.0, 55.0, 42.5, 7.5
16: 100.0, 55.0, 42.5, 15.0
17: 100.0, 55.0, 42.5, 22.5
18: 100.0, 55.0, 42.5, 30.0
19: 100.0, 57.5, 45.0, 32.5
20: 100.0, 60.0, 47.5, 35.0
21: 100.0, 62.5, 50.0, 37.5
22: 100.0, 65.0, 52.5, 40.0
23: 100.0, 67.5, 55.0, 42.5
24: 100.0, 70.0, 57.5, 45.0" 
                    : ModConfig.CustomProgressionTable.Value;
                break;

            // Any progression value not listed above also gets the Reservoir table.
            default:
                raw = 
@"1: 100.0, 0.0, 0.0, 0.0
2: 100.0, 7.5, 0.0, 0.0
3: 100.0, 15.0, 0.0, 0.0
4: 100.0, 22.5, 0.0, 0.0
5: 100.0, 30.0, 0.0, 0.0
6: 100.0, 37.5, 0.0, 0.0
7: 100.0, 45.0, 0.0, 0.0
8: 100.0, 50.0, 2.5, 0.0
9: 100.0, 50.0, 10.0, 0.0
10: 100.0, 50.0, 17.5, 0.0
11: 100.0, 50.0, 25.0, 0.0
12: 100.0, 50.0, 32.5, 0.0
13: 100.0, 52.5, 37.5, 0.0
14: 100.0, 55.0, 42.5, 0.0
15: 100.0, 55.0, 42.5, 7.5
16: 100.0, 55.0, 42.5, 15.0
17: 100.0, 55.0, 42.5, 22.5
18: 100.0, 55.0, 42.5, 30.0
19: 100.0, 57.5, 45.0, 32.5
20: 100.0, 60.0, 47.5, 35.0
21: 100.0, 62.5, 50.0, 37.5
22: 100.0, 65.0, 52.5, 40.0
23: 100.0, 67.5, 55.0, 42.5
24: 100.0, 70.0, 57.5, 45.0";
                break;
        }

        ParseTable(raw);
        s_initialized = true;
    }

    /// <summary>
    /// The number before the colon is ignored: rows fill comfort 1, 2, 3 in the order they appear,
    /// so a text starting with "5: ..." still sets comfort 1. Rows past the 24th are dropped, and
    /// comfort levels without a row stay at 0.
    /// </summary>
    private static void ParseTable(string raw)
    {
        // Clearing first means missing rows, missing columns and values that fail to parse all
        // read as 0, rather than keeping values from the previous table.
        Array.Clear(s_table, 0, s_table.Length);
        var rows = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        int currentComfort = 1;
        foreach (var row in rows)
        {
            var line = row.Trim();
            // Lines starting with # or // are comments and do not use up a comfort level;
            // whitespace-only lines trim to empty and are skipped too.
            if (string.IsNullOrEmpty(line) || line.StartsWith("#") || line.StartsWith("//"))
                continue;

            int colonIndex = line.IndexOf(':');
            string valuesPart = colonIndex >= 0 ? line.Substring(colonIndex + 1) : line;
            // Commas, semicolons and spaces all separate values, so "100 50 2.5" and "100;50;2.5"
            // parse the same, and invariant culture keeps '.' as the decimal point. Only the first
            // four values are read.
            var valueStrings = valuesPart.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int slot = 0; slot < MaxSlots && slot < valueStrings.Length; slot++)
            {
                if (float.TryParse(valueStrings[slot], NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
                {
                    // Out-of-range values are clamped, e.g. 120 becomes 100 and -5 becomes 0.
                    s_table[currentComfort, slot] = Mathf.Clamp(val, 0f, 100f);
                }
            }

            // A row advances the comfort level even when none of its values parse.
            currentComfort++;
            if (currentComfort > MaxComfortLevels) break;
        }
    }

    public static int ClampComfort(int comfort)
    {
        if (comfort < 1) return 1;
        if (comfort > MaxComfortLevels) return MaxComfortLevels;
        return comfort;
    }

    /// <summary>
    /// Counts every slot above 0.001%, wherever it sits in the row. Reservoir comfort 8 (100, 50,
    /// 2.5, 0) gives 3; Uniform comfort 15 gives 4.
    /// </summary>
    public static int GetActiveSlots(int comfort)
    {
        if (!s_initialized) ReloadTable();
        int c = ClampComfort(comfort);
        int count = 0;
        for (int i = 0; i < MaxSlots; i++)
        {
            if (s_table[c, i] > 0.001f) count++;
        }
        return count;
    }

    /// <summary>
    /// Gets slot percentage value (e.g. 100.0 for 100%).
    /// </summary>
    public static float GetSlotPercent(int slotIndex, int comfort)
    {
        if (!s_initialized) ReloadTable();
        // A slot index out of range gives 0 instead of throwing, while comfort outside 1 to 24 is
        // clamped to the nearest level.
        if (slotIndex < 0 || slotIndex >= MaxSlots) return 0f;
        int c = ClampComfort(comfort);
        return s_table[c, slotIndex];
    }

    /// <summary>
    /// Gets the scaled power multiplier for a slot, applying global scaling factor.
    /// </summary>
    public static float GetSlotMultiplier(int slotIndex, int comfort)
    {
        // Example: Reservoir comfort 13, slot 1 is 52.5, so the multiplier is 0.525 times the
        // scaling factor, or 1.05 with a factor of 2.
        float pct = GetSlotPercent(slotIndex, comfort);
        return (pct * 0.01f) * ModConfig.CommonScalingFactor.Value;
    }

    /// <summary>
    /// Generic calculation helper: returns basePower scaled.
    /// </summary>
    public static float CalculatePower(float basePower, int comfort, int slotIndex = 0)
    {
        // Example: basePower 20 at comfort 8, slot 2 (2.5% in Reservoir) gives 0.5 times the
        // scaling factor.
        return basePower * GetSlotMultiplier(slotIndex, comfort);
    }

    /// <summary>
    /// Alias for GetSlotMultiplier.
    /// </summary>
    public static float CalculatePowerMultiplier(int comfort, int slotIndex = 0)
    {
        // Takes comfort before the slot index, the reverse of GetSlotMultiplier, and swaps them on
        // the way through.
        return GetSlotMultiplier(slotIndex, comfort);
    }
}
