/*
 * Builds a cached table of bonus percentages, indexed by comfort level and slot, and answers
 * lookups from it. ReloadTable picks the source from the progression setting: custom rows from the
 * config, a linear formula driven by checkpoint levels, or one of the built-in text tables parsed
 * line by line. The query methods build the table lazily on first use and clamp comfort into 1 to
 * 24. The multiplier methods turn a stored percent into a fraction and scale it by the common
 * factor. The table is only rebuilt when ReloadTable is called again, so changed settings take
 * effect only after another call.
 */
using System;
using System.Globalization;
using RestedRites.Configuration;
using RestedRites.Models;

namespace RestedRites.Rites
{
    public static class PowerCalculator
    {
        /// <summary>
        /// Row 0 of the table is never filled, so a comfort level can index the table directly.
        /// </summary>
        public const int MaxComfortLevels = 24;
        public const int MaxSlots = 4;

        // Cached power table: [ComfortIndex, SlotIndex]
        private static readonly float[,] s_table = new float[MaxComfortLevels + 1, MaxSlots];
        /// <summary>
        /// Set only at the end of ReloadTable; while it is false, every query rebuilds the table
        /// first.
        /// </summary>
        private static bool s_initialized = false;

        public static void Initialize()
        {
            ReloadTable();
        }

        public static void ReloadTable()
        {
            if (ModConfig.ProgressionType.Value == ProgressionModel.Custom)
            {
                // The clear is needed because ParseRow leaves a slot untouched when its row is
                // short or a value fails to parse, so values from an earlier model would otherwise
                // remain.
                Array.Clear(s_table, 0, s_table.Length);
                for (int i = 1; i <= MaxComfortLevels; i++)
                {
                    // The custom rows are indexed by level from 1, and the default rows from 0. A
                    // missing custom entry falls back to the matching default row.
                    string row = ModConfig.CustomComfortRows[i]?.Value ?? ModConfig.DefaultReservoirRows[i - 1];
                    ParseRow(i, row);
                }
                s_initialized = true;
                return;
            }

            if (ModConfig.ProgressionType.Value == ProgressionModel.LinearFormula)
            {
                Array.Clear(s_table, 0, s_table.Length);
                CalculateLinearFormulaTable();
                s_initialized = true;
                return;
            }

            // Reservoir and the default branch hold the same text. Uniform spreads one value
            // across all of the active slots.
            string raw;
            switch (ModConfig.ProgressionType.Value)
            {
                case ProgressionModel.Reservoir:
                    raw = ModConfig.DefaultReservoirTable;
                    break;
                case ProgressionModel.Uniform:
                    raw = ModConfig.DefaultUniformTable;
                    break;
                default:
                    raw = ModConfig.DefaultReservoirTable;
                    break;
            }

            // ParseTable assigns rows by their order in the text, not by the number before the
            // colon.
            ParseTable(raw);
            s_initialized = true;
        }

        private static void CalculateLinearFormulaTable()
        {
            int c1 = ModConfig.Checkpoint1.Value;
            int c2 = ModConfig.Checkpoint2.Value;
            int c3 = ModConfig.Checkpoint3.Value;
            int c4 = ModConfig.Checkpoint4.Value;
            // For example, an increment of 0.075 becomes 7.5 points per level.
            float increment = ModConfig.PowerIncrement.Value * 100f; // convert fraction to percent

            for (int c = 1; c <= MaxComfortLevels; c++)
            {
                // Level 1 always gives p = 0, so only slot 0 can be set there. Slot 0 is either 0
                // or 100 and never draws from p.
                float p = Math.Max(0, c - 1) * increment;

                // Slot 0: from Checkpoint1 to 100%
                if (c >= c1)
                    s_table[c, 0] = 100f;

                // Slot 1: from Checkpoint2 to 50%
                float remaining = p;
                // If a slot's checkpoint has not been reached, remaining is not reduced, so the
                // whole amount passes on to the next slot. Trace: with an increment of 7.5 at c =
                // 9, p is 60. When both checkpoints are reached, slot 1 gets 50 and slot 2 gets
                // 10.
                if (c >= c2 && remaining > 0f)
                {
                    float slot1 = Math.Min(50f, remaining);
                    s_table[c, 1] = slot1;
                    remaining -= slot1;
                }

                // Slot 2: from Checkpoint3 to 50%
                if (c >= c3 && remaining > 0f)
                {
                    float slot2 = Math.Min(50f, remaining);
                    s_table[c, 2] = slot2;
                    remaining -= slot2;
                }

                // Slot 3: from Checkpoint4 to remaining%
                if (c >= c4 && remaining > 0f)
                {
                    // The last slot takes everything that is left, with no cap. For example, p =
                    // 172.5 leaves 72.5 for slot 3.
                    s_table[c, 3] = remaining;
                }
            }
        }

        private static void ParseTable(string raw)
        {
            Array.Clear(s_table, 0, s_table.Length);
            // Splitting on both '\r' and '\n' with empty entries removed handles both Windows and
            // Unix line endings.
            string[] lines = raw.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int count = 1;

            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                // Comment lines are skipped without using up a comfort level.
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#") || trimmed.StartsWith("//"))
                    continue;

                ParseRow(count, trimmed);
                count++;

                // Parsing stops after 24 data rows, and any further rows are ignored. A shorter
                // table leaves the remaining levels at zero.
                if (count > MaxComfortLevels)
                    break;
            }
        }

        private static void ParseRow(int comfortIndex, string rowStr)
        {
            if (string.IsNullOrWhiteSpace(rowStr) || comfortIndex < 1 || comfortIndex > MaxComfortLevels)
                return;

            // Any label before the first colon is dropped. A row with no colon is read entirely as
            // data.
            int colonIdx = rowStr.IndexOf(':');
            string dataPart = colonIdx >= 0 ? rowStr.Substring(colonIdx + 1) : rowStr;

            // Commas, semicolons and spaces all count as separators. "100.0, 7.5" gives two tokens
            // because the empty piece between ',' and ' ' is removed. Only the first four tokens
            // are used.
            var parts = dataPart.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int s = 0; s < MaxSlots && s < parts.Length; s++)
            {
                // Invariant culture makes "7.5" parse the same way on any locale. A token that
                // fails to parse is skipped, and every stored value is clamped to the range 0 to
                // 100.
                if (float.TryParse(parts[s], NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
                {
                    s_table[comfortIndex, s] = UnityEngine.Mathf.Clamp(val, 0f, 100f);
                }
            }
        }

        // --- Core Query API ---

        public static int ClampComfort(int comfort)
        {
            // For example, 0 becomes 1 and 30 becomes 24.
            if (comfort < 1) return 1;
            if (comfort > MaxComfortLevels) return MaxComfortLevels;
            return comfort;
        }

        public static int GetActiveSlots(int comfort)
        {
            if (!s_initialized) ReloadTable();
            int c = ClampComfort(comfort);
            int active = 0;
            for (int s = 0; s < MaxSlots; s++)
            {
                // The count includes every slot above a small tolerance, even when the slots are
                // not contiguous. For example, level 8 of the Reservoir table counts 3 slots.
                if (s_table[c, s] > 0.001f)
                    active++;
            }
            return active;
        }

        public static float GetSlotPercent(int slotIndex, int comfort)
        {
            if (!s_initialized) ReloadTable();
            // An out-of-range slot returns 0 instead of throwing an exception.
            if (slotIndex < 0 || slotIndex >= MaxSlots)
                return 0f;
            int c = ClampComfort(comfort);
            return s_table[c, slotIndex];
        }

        public static float GetSlotMultiplier(int slotIndex, int comfort)
        {
            // For example, a stored value of 55 with a factor of 1.0 gives 0.55.
            return GetSlotPercent(slotIndex, comfort) * 0.01f * ModConfig.CommonScalingFactor.Value;
        }

        public static float CalculatePower(float basePower, int comfort, int slotIndex = 0)
        {
            // Trace: a base of 10 at comfort 14 in slot 1 of the Reservoir table is 10 × 0.55 =
            // 5.5 when the factor is 1.
            return basePower * GetSlotMultiplier(slotIndex, comfort);
        }

        // Alias for GetSlotMultiplier
        public static float CalculatePowerMultiplier(int comfort, int slotIndex = 0)
        {
            // The arguments come in the opposite order from GetSlotMultiplier, comfort first.
            return GetSlotMultiplier(slotIndex, comfort);
        }
    }
}
