/*
 * Declares every tunable setting of the add-on as a static ConfigEntry and binds them all to a
 * BepInEx ConfigFile in one pass. Init must be called once with the plugin's ConfigFile before any
 * property is read, because until then each entry holds null despite its non-nullable type. Every
 * binding goes through Bind, which wraps the description text with a
 * ConfigurationManagerAttributes object carrying a sort order, the section name as display
 * category and an admin-only flag. The string constants and the row array hold the default
 * per-comfort slot power tables in percent, and the Reservoir rows also seed the entries of the
 * Custom table.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using RestedRites.Models;

namespace RestedRites.Configuration
{
    /// <summary>
    /// The setters are private, so only Init in this class assigns the entries. Reading Value on an
    /// entry gives its current setting, which BepInEx can change after binding without the property
    /// itself being reassigned.
    /// </summary>
    public static class ModConfig
    {
        /// <summary>
        /// Master toggle, bound first in section "1 - General" with that section's highest order.
        /// Like every other entry property here it stays null until Init runs, since null! only
        /// silences the nullable warning and allocates nothing.
        /// </summary>
        public static ConfigEntry<bool> ModEnabled { get; private set; } = null!;
        public static ConfigEntry<bool> EarlyGameItemStands { get; private set; } = null!;
        public static ConfigEntry<bool> LogRestingTransitions { get; private set; } = null!;

        /// <summary>
        /// BaseDurationMinutes is in minutes while DurationPerComfortSeconds is in seconds, so any
        /// code combining the two has to convert one of the units first.
        /// </summary>
        public static ConfigEntry<bool> EnableCustomDuration { get; private set; } = null!;
        public static ConfigEntry<float> BaseDurationMinutes { get; private set; } = null!;
        public static ConfigEntry<float> DurationPerComfortSeconds { get; private set; } = null!;

        /// <summary>
        /// ProgressionType picks which table or formula supplies the four slot percentages.
        /// CommonScalingFactor is a plain multiplier on top of that, and the default 1.0 leaves
        /// potency unchanged.
        /// </summary>
        public static ConfigEntry<ProgressionModel> ProgressionType { get; private set; } = null!;
        public static ConfigEntry<float> CommonScalingFactor { get; private set; } = null!;

        /// <summary>
        /// These are the comfort thresholds at which each of the four slots opens under
        /// LinearFormula. They are independent int entries with no acceptable-value range, so
        /// nothing in this class keeps them ascending or within 1 to 24.
        /// </summary>
        public static ConfigEntry<int> Checkpoint1 { get; private set; } = null!;
        public static ConfigEntry<int> Checkpoint2 { get; private set; } = null!;
        public static ConfigEntry<int> Checkpoint3 { get; private set; } = null!;
        public static ConfigEntry<int> Checkpoint4 { get; private set; } = null!;
        /// <summary>
        /// PowerIncrement is a fraction, not a percent. The default 0.075 adds 7.5 percentage
        /// points of total budget per level above Comfort 1, so Comfort 24 reaches 100 + 23 × 7.5 =
        /// 272.5%. That is the same total both default tables reach in their row 24.
        /// </summary>
        public static ConfigEntry<float> PowerIncrement { get; private set; } = null!;

        /// <summary>
        /// The array has 25 slots so that a comfort level can index it directly. Init fills indices
        /// 1 to 24 only, and index 0 stays null. Unlike the other properties it is allocated at
        /// type initialisation, so the array exists before Init, but its elements do not. Each
        /// bound element holds one "Slot1, Slot2, Slot3, Slot4" string.
        /// </summary>
        public static ConfigEntry<string>[] CustomComfortRows { get; private set; } = new ConfigEntry<string>[25];

        /// <summary>
        /// The baseline values are factors where 1.0 means no change, so 1.5 is +50% and 2.0 is
        /// +100%. The toggle's description ties them to EnableBaselineRestedBuff, and with the
        /// toggle off the buff is described as power-neutral.
        /// </summary>
        public static ConfigEntry<bool> EnableBaselineRestedBuff { get; private set; } = null!;
        public static ConfigEntry<float> BaselineHealthRegen { get; private set; } = null!;
        public static ConfigEntry<float> BaselineStaminaRegen { get; private set; } = null!;
        public static ConfigEntry<float> BaselineEitrRegen { get; private set; } = null!;
        public static ConfigEntry<float> BaselineSkillXP { get; private set; } = null!;

        /// <summary>
        /// Trophy rite strengths, one group per biome section. Most are the bonus percentage at
        /// 100% slot power, so 40 means +40%. Some are flat amounts (HP, stamina, eitr, armour),
        /// seconds, metres, chances, or multipliers such as Draugr_SneakDamage, and each entry's
        /// description string states which kind it is.
        /// </summary>
        public static ConfigEntry<float> Boar_FoodDuration { get; private set; } = null!;
        public static ConfigEntry<float> Deer_StaminaRegen { get; private set; } = null!;
        public static ConfigEntry<float> Neck_DoubleGather { get; private set; } = null!;

        public static ConfigEntry<float> Greydwarf_ChopDamage { get; private set; } = null!;
        public static ConfigEntry<float> GreydwarfBrute_BluntDamage { get; private set; } = null!;
        public static ConfigEntry<float> GreydwarfShaman_HealthRegen { get; private set; } = null!;
        public static ConfigEntry<float> Skeleton_RangedDamage { get; private set; } = null!;
        public static ConfigEntry<float> RancidRemains_PoisonDamage { get; private set; } = null!;
        public static ConfigEntry<float> Troll_MeleeReach { get; private set; } = null!;
        public static ConfigEntry<float> Ghost_PhysicalResistance { get; private set; } = null!;

        public static ConfigEntry<float> Abomination_DurationBonusPercent { get; private set; } = null!;
        public static ConfigEntry<float> Blob_MaxHealth { get; private set; } = null!;
        public static ConfigEntry<float> Draugr_SneakDamage { get; private set; } = null!;
        public static ConfigEntry<float> DraugrElite_SlashingDamage { get; private set; } = null!;
        public static ConfigEntry<float> Leech_HealthOnKill { get; private set; } = null!;
        public static ConfigEntry<float> Surtling_FireResistance { get; private set; } = null!;
        public static ConfigEntry<float> Wraith_FallDamageReduction { get; private set; } = null!;
        public static ConfigEntry<float> Wraith_JumpHeight { get; private set; } = null!;

        public static ConfigEntry<float> Bat_DamageAtNight { get; private set; } = null!;
        public static ConfigEntry<float> Cultist_EitrRegen { get; private set; } = null!;
        public static ConfigEntry<float> Drake_FrostResistance { get; private set; } = null!;
        public static ConfigEntry<float> Fenring_MoveSpeed { get; private set; } = null!;
        /// <summary>
        /// Fenring_Duration is a plain length in seconds paired with the speed bonus above; it is
        /// not a second percentage.
        /// </summary>
        public static ConfigEntry<float> Fenring_Duration { get; private set; } = null!;
        public static ConfigEntry<float> StoneGolem_PickaxeDamage { get; private set; } = null!;
        public static ConfigEntry<float> Ulv_AttackSpeed { get; private set; } = null!;
        public static ConfigEntry<float> Wolf_MoveSpeed { get; private set; } = null!;

        public static ConfigEntry<float> Deathsquito_PiercingDamage { get; private set; } = null!;
        public static ConfigEntry<float> Fuling_DamageVsStaggered { get; private set; } = null!;
        public static ConfigEntry<float> FulingBerserker_StaggerDamage { get; private set; } = null!;
        public static ConfigEntry<float> FulingShaman_MaxStamina { get; private set; } = null!;
        /// <summary>
        /// Growth binds a heavy-attack chance, a light-attack chance and a debuff length in
        /// seconds. The Frost Blob entries further down use the same triple with the same defaults
        /// of 75, 40 and 8.
        /// </summary>
        public static ConfigEntry<float> Growth_TarProcChanceHeavy { get; private set; } = null!;
        public static ConfigEntry<float> Growth_TarProcChanceLight { get; private set; } = null!;
        public static ConfigEntry<float> Growth_TarDuration { get; private set; } = null!;
        public static ConfigEntry<float> Lox_ToolStaminaEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Vile_HealPercent { get; private set; } = null!;
        /// <summary>
        /// This cooldown is in seconds, so 600 is 10 minutes. The Draugr Revenants set binds its
        /// own 300-second cooldown for Last Stand as a separate entry.
        /// </summary>
        public static ConfigEntry<float> Vile_CooldownSeconds { get; private set; } = null!;

        public static ConfigEntry<float> Serpent_SwimSpeed { get; private set; } = null!;

        public static ConfigEntry<float> Hare_JumpStaminaEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Gjall_ElementalMagicDamage { get; private set; } = null!;
        public static ConfigEntry<float> Seeker_CriticalStrikeChance { get; private set; } = null!;
        /// <summary>
        /// By its description the cooldown is divided by slot power. At 100% power it stays 75 s,
        /// and at 50% it becomes 75 / 0.5 = 150 s. The mitigation entry below it is described
        /// without power scaling.
        /// </summary>
        public static ConfigEntry<float> SeekerSoldier_CooldownSeconds { get; private set; } = null!;
        public static ConfigEntry<float> SeekerSoldier_DamageMitigation { get; private set; } = null!;
        public static ConfigEntry<float> Tick_BloodMagicHealthEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Dvergr_SkillXP { get; private set; } = null!;

        public static ConfigEntry<float> Asksvin_MountSpeedAndEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> BonemawSerpent_ShipSailSpeed { get; private set; } = null!;
        public static ConfigEntry<float> FallenValkyrie_MaxEitr { get; private set; } = null!;
        public static ConfigEntry<float> CharredMarksman_DrawAndReloadSpeed { get; private set; } = null!;
        public static ConfigEntry<float> Morgen_ExecuteDamage { get; private set; } = null!;
        public static ConfigEntry<float> Volture_BlockStaminaEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> CharredWarlock_ElementalResistance { get; private set; } = null!;
        public static ConfigEntry<float> CharredWarrior_TwoHandedDamage { get; private set; } = null!;

        public static ConfigEntry<float> Bear_BerserkDamage { get; private set; } = null!;
        public static ConfigEntry<float> Seal_SwimStaminaEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Moose_CartCargoEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Mole_MiningYield { get; private set; } = null!;
        public static ConfigEntry<float> Barka_BaseArmor { get; private set; } = null!;
        public static ConfigEntry<float> FrostBlob_ChillProcChanceHeavy { get; private set; } = null!;
        public static ConfigEntry<float> FrostBlob_ChillProcChanceLight { get; private set; } = null!;
        public static ConfigEntry<float> FrostBlob_ChillDuration { get; private set; } = null!;
        public static ConfigEntry<float> LavaBlob_CookingYield { get; private set; } = null!;
        public static ConfigEntry<float> JotunnWarrior_KnockbackDealt { get; private set; } = null!;
        public static ConfigEntry<float> JotunnWitch_EitrSpellEfficiency { get; private set; } = null!;

        public static ConfigEntry<float> Brenna_FireballDamagePercent { get; private set; } = null!;
        public static ConfigEntry<float> Brenna_BlastRadius { get; private set; } = null!;
        public static ConfigEntry<float> Geirrhafa_DodgeStaminaEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Zil_DamageReduction { get; private set; } = null!;
        public static ConfigEntry<float> Steil_StaggerPoise { get; private set; } = null!;

        /// <summary>
        /// Armour set bonuses, named Set_&lt;Set&gt;_&lt;pieces&gt;pc_&lt;Effect&gt;. Their
        /// descriptions give fixed values, with none of the "at 100% power" wording the rites use.
        /// The file key drops the "Set_" prefix, so the name stored on disk never equals the
        /// property name.
        /// </summary>
        public static ConfigEntry<float> Set_Pioneers_2pc_SprintEfficiency { get; private set; } = null!;
        /// <summary>
        /// This entry is the condition for the sprint bonus above, not a bonus in its own right: a
        /// percentage of carry capacity, where 50 means below half.
        /// </summary>
        public static ConfigEntry<float> Set_Pioneers_2pc_WeightThreshold { get; private set; } = null!;
        public static ConfigEntry<float> Set_Pioneers_3pc_ForagingYield { get; private set; } = null!;
        public static ConfigEntry<float> Set_Pioneers_4pc_MoveSpeed { get; private set; } = null!;

        public static ConfigEntry<float> Set_RestlessBarrow_2pc_PierceResistance { get; private set; } = null!;
        public static ConfigEntry<float> Set_RestlessBarrow_3pc_SneakMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> Set_RestlessBarrow_4pc_CrouchSpeed { get; private set; } = null!;
        public static ConfigEntry<float> Set_RestlessBarrow_4pc_SneakEfficiency { get; private set; } = null!;

        public static ConfigEntry<float> Set_Earthshakers_2pc_PickaxeDamage { get; private set; } = null!;
        public static ConfigEntry<float> Set_Earthshakers_3pc_Knockback { get; private set; } = null!;
        public static ConfigEntry<float> Set_Earthshakers_3pc_StaggerDamage { get; private set; } = null!;
        public static ConfigEntry<float> Set_Earthshakers_4pc_CleaveEfficiency { get; private set; } = null!;

        public static ConfigEntry<float> Set_PlainsTribe_2pc_DamageVsAfflicted { get; private set; } = null!;
        public static ConfigEntry<float> Set_PlainsTribe_3pc_MaxStamina { get; private set; } = null!;
        public static ConfigEntry<float> Set_PlainsTribe_3pc_DodgeEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_PlainsTribe_4pc_FireDamagePercent { get; private set; } = null!;

        public static ConfigEntry<float> Set_Beastmasters_2pc_StillStaminaRegen { get; private set; } = null!;
        public static ConfigEntry<float> Set_Beastmasters_3pc_CartEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_Beastmasters_3pc_ToolEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_Beastmasters_4pc_MountEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_Beastmasters_4pc_MountSpeed { get; private set; } = null!;

        public static ConfigEntry<float> Set_WeaversOfEitr_2pc_EitrRegen { get; private set; } = null!;
        public static ConfigEntry<float> Set_WeaversOfEitr_2pc_SpellEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_WeaversOfEitr_3pc_MaxEitr { get; private set; } = null!;
        public static ConfigEntry<float> Set_WeaversOfEitr_4pc_SpellEfficiency { get; private set; } = null!;

        public static ConfigEntry<float> Set_ChildrenOfForest_2pc_WoodYield { get; private set; } = null!;
        public static ConfigEntry<float> Set_ChildrenOfForest_3pc_HealthRegen { get; private set; } = null!;
        public static ConfigEntry<float> Set_ChildrenOfForest_3pc_TreeRadius { get; private set; } = null!;

        public static ConfigEntry<float> Set_DraugrRevenants_2pc_AttackSpeed { get; private set; } = null!;
        public static ConfigEntry<float> Set_DraugrRevenants_2pc_PhysicalReduction { get; private set; } = null!;
        public static ConfigEntry<float> Set_DraugrRevenants_2pc_Duration { get; private set; } = null!;
        /// <summary>
        /// This is a separate Last Stand cooldown for three equipped pieces, 300 s against
        /// Vile_CooldownSeconds' 600 s.
        /// </summary>
        public static ConfigEntry<float> Set_DraugrRevenants_3pc_LastStandCooldownSeconds { get; private set; } = null!;

        public static ConfigEntry<float> Set_GelatinousHorde_2pc_JumpHeight { get; private set; } = null!;
        public static ConfigEntry<float> Set_GelatinousHorde_2pc_FallResistance { get; private set; } = null!;
        public static ConfigEntry<float> Set_GelatinousHorde_3pc_ChillDuration { get; private set; } = null!;

        public static ConfigEntry<float> Set_Bloodbound_2pc_StaminaOnKill { get; private set; } = null!;
        public static ConfigEntry<float> Set_Bloodbound_3pc_DamageMultiplier { get; private set; } = null!;

        public static ConfigEntry<float> Set_HiveChitin_2pc_BaseArmor { get; private set; } = null!;
        /// <summary>
        /// The reflect share is described as applying when Carapace Ward triggers, the same ward
        /// that the SeekerSoldier entries configure.
        /// </summary>
        public static ConfigEntry<float> Set_HiveChitin_3pc_ReflectPercent { get; private set; } = null!;

        public static ConfigEntry<float> Set_UndergroundDelvers_2pc_DurabilityEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_UndergroundDelvers_3pc_MiningYield { get; private set; } = null!;
        public static ConfigEntry<float> Set_UndergroundDelvers_3pc_CryptArmor { get; private set; } = null!;

        public static ConfigEntry<float> Set_Tidecallers_2pc_SwimEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_Tidecallers_2pc_WaterDamageReduction { get; private set; } = null!;
        public static ConfigEntry<float> Set_Tidecallers_3pc_ShipSailSpeed { get; private set; } = null!;

        public static ConfigEntry<float> Set_WingsOfPrey_2pc_PiercingDamage { get; private set; } = null!;
        public static ConfigEntry<float> Set_WingsOfPrey_2pc_BlockEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_WingsOfPrey_2pc_BowDrawEfficiency { get; private set; } = null!;
        public static ConfigEntry<float> Set_WingsOfPrey_3pc_AirborneDamage { get; private set; } = null!;

        public static ConfigEntry<float> Set_GoblinChieftains_2pc_StaminaOnStagger { get; private set; } = null!;
        public static ConfigEntry<float> Set_FenrisKin_2pc_ComboFinisherDamage { get; private set; } = null!;
        public static ConfigEntry<float> Set_CharredDuo_2pc_ElementalArrowDamage { get; private set; } = null!;

        /// <summary>
        /// UI and logging toggles. Init binds them without isAdminOnly, so unlike every gameplay
        /// entry they are not flagged admin-only.
        /// </summary>
        public static ConfigEntry<bool> DisplayModifiedTooltips { get; private set; } = null!;
        public static ConfigEntry<bool> EnableSensoryFeedback { get; private set; } = null!;
        public static ConfigEntry<bool> EnableCombatFloatingText { get; private set; } = null!;
        public static ConfigEntry<bool> DebugCombatLogging { get; private set; } = null!;

        /// <summary>
        /// Reservoir defaults as one block of 24 lines of the form "comfort: slot1, slot2, slot3,
        /// slot4", joined by \n with no trailing newline. Slot 1 stays at 100 while the surplus
        /// fills slot 2 first, then slot 3, then slot 4. For example, row 8 is 100 + 50 + 2.5 =
        /// 152.5, which is the 100 + 7 × 7.5 budget. The values match DefaultReservoirRows row for
        /// row, so an edit to one must be copied to the other.
        /// </summary>
        public const string DefaultReservoirTable =
            "1: 100.0, 0.0, 0.0, 0.0\n" +
            "2: 100.0, 7.5, 0.0, 0.0\n" +
            "3: 100.0, 15.0, 0.0, 0.0\n" +
            "4: 100.0, 22.5, 0.0, 0.0\n" +
            "5: 100.0, 30.0, 0.0, 0.0\n" +
            "6: 100.0, 37.5, 0.0, 0.0\n" +
            "7: 100.0, 45.0, 0.0, 0.0\n" +
            "8: 100.0, 50.0, 2.5, 0.0\n" +
            "9: 100.0, 50.0, 10.0, 0.0\n" +
            "10: 100.0, 50.0, 17.5, 0.0\n" +
            "11: 100.0, 50.0, 25.0, 0.0\n" +
            "12: 100.0, 50.0, 32.5, 0.0\n" +
            "13: 100.0, 52.5, 37.5, 0.0\n" +
            "14: 100.0, 55.0, 42.5, 0.0\n" +
            "15: 100.0, 55.0, 42.5, 7.5\n" +
            "16: 100.0, 55.0, 42.5, 15.0\n" +
            "17: 100.0, 55.0, 42.5, 22.5\n" +
            "18: 100.0, 55.0, 42.5, 30.0\n" +
            "19: 100.0, 57.5, 45.0, 32.5\n" +
            "20: 100.0, 60.0, 47.5, 35.0\n" +
            "21: 100.0, 62.5, 50.0, 37.5\n" +
            "22: 100.0, 65.0, 52.5, 40.0\n" +
            "23: 100.0, 67.5, 55.0, 42.5\n" +
            "24: 100.0, 70.0, 57.5, 45.0";

        /// <summary>
        /// Uniform defaults in the same line format. The level's budget is split equally over the
        /// open slots, which open at Comfort 2, 8 and 15. Values are rounded to one decimal, so
        /// sums drift slightly: row 2 is 2 × 53.8 = 107.6 against a 107.5 budget, and row 15 is 4 ×
        /// 51.3 = 205.2 against 205. Each newly opened slot lowers the per-slot share, for example
        /// from 72.5 at row 7 to 50.8 at row 8.
        /// </summary>
        public const string DefaultUniformTable =
            "1: 100.0, 0.0, 0.0, 0.0\n" +
            "2: 53.8, 53.8, 0.0, 0.0\n" +
            "3: 57.5, 57.5, 0.0, 0.0\n" +
            "4: 61.3, 61.3, 0.0, 0.0\n" +
            "5: 65.0, 65.0, 0.0, 0.0\n" +
            "6: 68.8, 68.8, 0.0, 0.0\n" +
            "7: 72.5, 72.5, 0.0, 0.0\n" +
            "8: 50.8, 50.8, 50.8, 0.0\n" +
            "9: 53.3, 53.3, 53.3, 0.0\n" +
            "10: 55.8, 55.8, 55.8, 0.0\n" +
            "11: 58.3, 58.3, 58.3, 0.0\n" +
            "12: 60.8, 60.8, 60.8, 0.0\n" +
            "13: 63.3, 63.3, 63.3, 0.0\n" +
            "14: 65.8, 65.8, 65.8, 0.0\n" +
            "15: 51.3, 51.3, 51.3, 51.3\n" +
            "16: 53.1, 53.1, 53.1, 53.1\n" +
            "17: 55.0, 55.0, 55.0, 55.0\n" +
            "18: 56.9, 56.9, 56.9, 56.9\n" +
            "19: 58.8, 58.8, 58.8, 58.8\n" +
            "20: 60.6, 60.6, 60.6, 60.6\n" +
            "21: 62.5, 62.5, 62.5, 62.5\n" +
            "22: 64.4, 64.4, 64.4, 64.4\n" +
            "23: 66.3, 66.3, 66.3, 66.3\n" +
            "24: 68.1, 68.1, 68.1, 68.1";

        /// <summary>
        /// Default Reservoir progression values per comfort level (24 rows), used as defaults for the custom table.
        /// </summary>
        public static readonly string[] DefaultReservoirRows =
        {
            "100.0, 0.0, 0.0, 0.0",          // Comfort 1
            "100.0, 7.5, 0.0, 0.0",          // Comfort 2
            "100.0, 15.0, 0.0, 0.0",         // Comfort 3
            "100.0, 22.5, 0.0, 0.0",         // Comfort 4
            "100.0, 30.0, 0.0, 0.0",         // Comfort 5
            "100.0, 37.5, 0.0, 0.0",         // Comfort 6
            "100.0, 45.0, 0.0, 0.0",         // Comfort 7
            "100.0, 50.0, 2.5, 0.0",         // Comfort 8
            "100.0, 50.0, 10.0, 0.0",        // Comfort 9
            "100.0, 50.0, 17.5, 0.0",        // Comfort 10
            "100.0, 50.0, 25.0, 0.0",        // Comfort 11
            "100.0, 50.0, 32.5, 0.0",        // Comfort 12
            "100.0, 52.5, 37.5, 0.0",        // Comfort 13
            "100.0, 55.0, 42.5, 0.0",        // Comfort 14
            "100.0, 55.0, 42.5, 7.5",        // Comfort 15
            "100.0, 55.0, 42.5, 15.0",       // Comfort 16
            "100.0, 55.0, 42.5, 22.5",       // Comfort 17
            "100.0, 55.0, 42.5, 30.0",       // Comfort 18
            "100.0, 57.5, 45.0, 32.5",       // Comfort 19
            "100.0, 60.0, 47.5, 35.0",       // Comfort 20
            "100.0, 62.5, 50.0, 37.5",       // Comfort 21
            "100.0, 65.0, 52.5, 40.0",       // Comfort 22
            "100.0, 67.5, 55.0, 42.5",       // Comfort 23
            "100.0, 70.0, 57.5, 45.0"        // Comfort 24
        };

        /// <summary>
        /// Binds a configuration entry with a manual sorting order, its section as category, and admin-only metadata.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T defaultValue, string description, int order = 0, AcceptableValueBase acceptableValues = null!, bool isAdminOnly = false)
        {
            // The attributes object travels in the description's tags array. Order ranks the entry
            // within its category, Category is always the same string as the file section, and
            // IsAdminOnly carries the flag passed by the caller, which defaults to false.
            var attributes = new ConfigurationManagerAttributes
            {
                Order = order,
                Category = section,
                IsAdminOnly = isAdminOnly
            };
            // acceptableValues defaults to null and no call in Init supplies one, so no entry
            // carries a range or list constraint. T is inferred from defaultValue, so a float
            // property needs an f-suffixed default, otherwise the call returns a
            // ConfigEntry<double> that cannot be assigned to it.
            var desc = new ConfigDescription(description, acceptableValues, new object[] { attributes });
            // BepInEx identifies an entry by section plus key. Binding returns the value already
            // saved under that pair, or defaultValue if none exists. Renaming either string
            // therefore makes the setting fall back to its default instead of reading what was
            // saved under the old name.
            return config.Bind(section, key, defaultValue, desc);
        }

        /// <summary>
        /// Initializes and binds all configuration properties to the provided ConfigFile.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // Orders descend within each section, with the first entry holding the highest number.
            // Steps of 10, or 5 between related entries, leave room to insert new entries without
            // renumbering the others.
            ModEnabled = Bind(config, "1 - General", "Enabled", true, "Master switch to enable or disable all features of RestedRites.", order: 100, isAdminOnly: true);
            EarlyGameItemStands = Bind(config, "1 - General", "EarlyGameItemStands", true, "Lowers the recipe of item stands (both vertical and horizontal) from Fine Wood and Bronze Nails to 4 Wood and 1 Leather Scraps, enabling trophy mounting and rite attunement in the Meadows.", order: 90, isAdminOnly: true);
            LogRestingTransitions = Bind(config, "1 - General", "LogRestingTransitions", true, "Logs detailed diagnostic reasons whenever the player loses the Resting status effect inside or outside a base.", order: 80, isAdminOnly: true);

            EnableCustomDuration = Bind(config, "2 - Rested Duration", "EnableCustomDuration", true, "Master toggle ('vanilla killswitch') for custom Rested duration. When disabled (false), duration reverts to vanilla formula (8 min base + 1 min per comfort level above 1).", order: 100, isAdminOnly: true);
            // With the defaults, the custom formula in the descriptions gives 10 min at Comfort 1
            // and 10 min + 23 × 20 s = 17 min 40 s at Comfort 24. The vanilla formula stated in
            // the toggle gives 8 + 23 = 31 min at the same level.
            BaseDurationMinutes = Bind(config, "2 - Rested Duration", "BaseDurationMinutes", 10.0f, "Base Rested duration in minutes at Comfort 1 under the custom linear formula (default: 10.0 minutes).", order: 90, isAdminOnly: true);
            DurationPerComfortSeconds = Bind(config, "2 - Rested Duration", "DurationPerComfortSeconds", 20.0f, "Extra Rested duration added per comfort level above Comfort 1 (default: 20.0 seconds).", order: 80, isAdminOnly: true);

            // The enum default makes this a ConfigEntry<ProgressionModel>. Of the four models the
            // description lists, Custom reads the "3.1" section bound in the loop below. Its order
            // of 110 is above the section's other entries, so it lists first.
            ProgressionType = Bind(config, "3 - Power & Progression", "ProgressionType", ProgressionModel.Reservoir, "Selects the power progression model across Comfort 1-24.\nReservoir: Primary anchor starts at 100%, cascading surplus into supporting slots (never weakens the main trophy).\nUniform: Equal distribution across active slots, redistributing at Comfort 2, 8, 15.\nLinearFormula: Formulaic scaling using Checkpoint1-4 and PowerIncrement below.\nCustom: Uses individual per-comfort entries in section [3.1 - Custom Progression Table].", order: 110, isAdminOnly: true);
            // The int literals make these ConfigEntry<int>. Their defaults of 1, 5, 10 and 15
            // differ from the 2, 8 and 15 openings in the Uniform table, so the two models open
            // slots at different comfort levels.
            Checkpoint1 = Bind(config, "3 - Power & Progression", "Checkpoint1", 1, "First comfort checkpoint to unlock Slot 1 (used by LinearFormula model).", order: 100, isAdminOnly: true);
            Checkpoint2 = Bind(config, "3 - Power & Progression", "Checkpoint2", 5, "Second comfort checkpoint to unlock Slot 2 (used by LinearFormula model).", order: 90, isAdminOnly: true);
            Checkpoint3 = Bind(config, "3 - Power & Progression", "Checkpoint3", 10, "Third comfort checkpoint to unlock Slot 3 (used by LinearFormula model).", order: 80, isAdminOnly: true);
            Checkpoint4 = Bind(config, "3 - Power & Progression", "Checkpoint4", 15, "Fourth comfort checkpoint to unlock Slot 4 (used by LinearFormula model).", order: 70, isAdminOnly: true);
            PowerIncrement = Bind(config, "3 - Power & Progression", "PowerIncrement", 0.075f, "Power increment added to the total power budget per comfort level above 1 (default: 0.075 = +7.5% per level, used by LinearFormula model).", order: 60, isAdminOnly: true);
            CommonScalingFactor = Bind(config, "3 - Power & Progression", "CommonScalingFactor", 1.0f, "Global scaling factor that multiplies the potency of all attuned trophy rites (default: 1.0).", order: 50, isAdminOnly: true);

            // The loop runs from 1 to 24 inclusive. CustomComfortRows is indexed by comfort level,
            // while DefaultReservoirRows is zero-based, hence the i - 1 there. Raising the bound
            // to 25 would index past the end of both arrays.
            for (int i = 1; i <= 24; i++)
            {
                // The D2 format pads the key to two digits, for example Comfort_07, so the keys
                // sort in comfort order as text. The order 250 - i × 10 runs from 240 at Comfort 1
                // down to 10 at Comfort 24. Each default is a Reservoir row, so choosing Custom
                // without edits reproduces Reservoir's values.
                CustomComfortRows[i] = Bind(config, "3.1 - Custom Progression Table", $"Comfort_{i:D2}", DefaultReservoirRows[i - 1], $"Slot 1, 2, 3, 4 power percentages at Comfort {i} (format: 'Slot1, Slot2, Slot3, Slot4'). Active when ProgressionType is set to Custom.", order: 250 - (i * 10), isAdminOnly: true);
            }

            // Off by default. The four entries below keep vanilla-equal defaults and, by this
            // toggle's description, apply only when it is true.
            EnableBaselineRestedBuff = Bind(config, "4 - Baseline Rested", "EnableBaselineRestedBuff", false, "Enables baseline vanilla Rested buff regeneration and skill multipliers. When disabled (default: false), baseline Rested multipliers are power-neutral (1.0x regen, 0% bonus XP), leaving all stat boosts to attuned trophy rites.", order: 100, isAdminOnly: true);
            BaselineHealthRegen = Bind(config, "4 - Baseline Rested", "BaselineHealthRegen", 1.5f, "Baseline health regen multiplier when Rested (Vanilla default is 1.5 = +50% health regen).", order: 90, isAdminOnly: true);
            BaselineStaminaRegen = Bind(config, "4 - Baseline Rested", "BaselineStaminaRegen", 2.0f, "Baseline stamina regen multiplier when Rested (Vanilla default is 2.0 = +100% stamina regen).", order: 80, isAdminOnly: true);
            BaselineEitrRegen = Bind(config, "4 - Baseline Rested", "BaselineEitrRegen", 2.0f, "Baseline eitr regen multiplier when Rested (Vanilla default is 2.0 = +100% eitr regen).", order: 70, isAdminOnly: true);
            BaselineSkillXP = Bind(config, "4 - Baseline Rested", "BaselineSkillXP", 1.5f, "Baseline skill XP multiplier when Rested (Vanilla default is 1.5 = +50% increased skill XP).", order: 60, isAdminOnly: true);

            Boar_FoodDuration = Bind(config, "5 - Trophy Rites (Meadows)", "Boar_FoodDuration", 50.0f, "Gluttonous Digestion (Boar): Food duration increase percentage at 100% power (default: +50%).", order: 30, isAdminOnly: true);
            Deer_StaminaRegen = Bind(config, "5 - Trophy Rites (Meadows)", "Deer_StaminaRegen", 60.0f, "Stag's Stride (Deer): Stamina regeneration rate increase percentage at 100% power (default: +60%).", order: 20, isAdminOnly: true);
            Neck_DoubleGather = Bind(config, "5 - Trophy Rites (Meadows)", "Neck_DoubleGather", 25.0f, "Forager's Eye (Neck): Double gather chance percentage at 100% power (default: 25%).", order: 10, isAdminOnly: true);

            // The property name and the file key differ here: the property is
            // Greydwarf_ChopDamage, the key is Greydwarf_WoodChoppingDamage. Code uses the
            // property, while the file and the settings UI show the key. Draugr_SneakDamage,
            // Fenring_MoveSpeed, Ulv_AttackSpeed, Wolf_MoveSpeed, Dvergr_SkillXP and
            // Steil_StaggerPoise do the same.
            Greydwarf_ChopDamage = Bind(config, "6 - Trophy Rites (Black Forest)", "Greydwarf_WoodChoppingDamage", 40.0f, "Timberjack (Greydwarf): Wood chopping damage increase percentage at 100% power (default: +40%).", order: 70, isAdminOnly: true);
            GreydwarfBrute_BluntDamage = Bind(config, "6 - Trophy Rites (Black Forest)", "GreydwarfBrute_BluntDamage", 30.0f, "Brute Force (Greydwarf Brute): Blunt damage dealt increase percentage at 100% power (default: +30%).", order: 60, isAdminOnly: true);
            GreydwarfShaman_HealthRegen = Bind(config, "6 - Trophy Rites (Black Forest)", "GreydwarfShaman_HealthRegen", 50.0f, "Regrowth (Greydwarf Shaman): Health regeneration rate increase percentage at 100% power (default: +50%).", order: 50, isAdminOnly: true);
            Skeleton_RangedDamage = Bind(config, "6 - Trophy Rites (Black Forest)", "Skeleton_RangedDamage", 30.0f, "Deadeye (Skeleton): Ranged damage dealt increase percentage at 100% power (default: +30%).", order: 40, isAdminOnly: true);
            RancidRemains_PoisonDamage = Bind(config, "6 - Trophy Rites (Black Forest)", "RancidRemains_PoisonDamage", 40.0f, "Festering Touch (Rancid Remains): Percentage of physical hit dealt as poison DoT over 5s at 100% power (default: 40%).", order: 30, isAdminOnly: true);
            Troll_MeleeReach = Bind(config, "6 - Trophy Rites (Black Forest)", "Troll_MeleeReach", 20.0f, "Giant's Reach (Troll): Melee weapon reach increase percentage at 100% power (default: +20%).", order: 20, isAdminOnly: true);
            // Damage reductions are bound as positive numbers (25, not -25). The minus sign
            // appears only in the description text, and the same holds for the other resistance
            // and reduction entries.
            Ghost_PhysicalResistance = Bind(config, "6 - Trophy Rites (Black Forest)", "Ghost_PhysicalResistance", 25.0f, "Ethereal Form (Ghost): Physical damage taken reduction percentage at 100% power (default: -25%).", order: 10, isAdminOnly: true);

            // This rite lengthens Rested by slowing its decay. By the description, +100% at full
            // power means 2.0× duration, that is decay at 0.5× rate, so a value of 50 would mean
            // 1.5× duration.
            Abomination_DurationBonusPercent = Bind(config, "7 - Trophy Rites (Swamp)", "Abomination_DurationBonusPercent", 100.0f, "Ancient Slumber (Abomination): Rested duration bonus percentage at 100% power by slowing Rested decay (default: +100% = 2.0x duration / 0.5x decay rate).", order: 70, isAdminOnly: true);
            Blob_MaxHealth = Bind(config, "7 - Trophy Rites (Swamp)", "Blob_MaxHealth", 60.0f, "Gelatinous (Blob): Maximum health bonus at 100% power (default: +60 HP).", order: 60, isAdminOnly: true);
            // Unlike its percentage neighbours this is a multiplier bonus, where 2.0 means +2.0×.
            // The key stored on disk is Draugr_SneakAttackMultiplier.
            Draugr_SneakDamage = Bind(config, "7 - Trophy Rites (Swamp)", "Draugr_SneakAttackMultiplier", 2.0f, "Ambush (Draugr): Sneak attack damage multiplier bonus at 100% power (default: +2.0x).", order: 50, isAdminOnly: true);
            DraugrElite_SlashingDamage = Bind(config, "7 - Trophy Rites (Swamp)", "DraugrElite_SlashingDamage", 30.0f, "Warrior's Edge (Draugr Elite): Slashing damage dealt increase percentage at 100% power (default: +30%).", order: 40, isAdminOnly: true);
            Leech_HealthOnKill = Bind(config, "7 - Trophy Rites (Swamp)", "Leech_HealthOnKill", 10.0f, "Sanguine Harvest (Leech): Flat health restored on enemy kill at 100% power (default: +6 HP).", order: 30, isAdminOnly: true);
            Surtling_FireResistance = Bind(config, "7 - Trophy Rites (Swamp)", "Surtling_FireResistance", 30.0f, "Fireward (Surtling): Fire damage taken reduction percentage at 100% power (default: -30%).", order: 20, isAdminOnly: true);
            Wraith_FallDamageReduction = Bind(config, "7 - Trophy Rites (Swamp)", "Wraith_FallDamageReduction", 90.0f, "Gliding Shroud (Wraith): Fall damage taken reduction percentage at 100% power (default: -90%).", order: 15, isAdminOnly: true);
            Wraith_JumpHeight = Bind(config, "7 - Trophy Rites (Swamp)", "Wraith_JumpHeight", 50.0f, "Gliding Shroud (Wraith): Jump height increase percentage at 100% power (default: +50%).", order: 10, isAdminOnly: true);

            Bat_DamageAtNight = Bind(config, "8 - Trophy Rites (Mountains)", "Bat_DamageAtNight", 35.0f, "Nocturnal Hunter (Bat): Damage dealt at night increase percentage at 100% power (default: +35%).", order: 70, isAdminOnly: true);
            Cultist_EitrRegen = Bind(config, "8 - Trophy Rites (Mountains)", "Cultist_EitrRegen", 70.0f, "Inner Flame (Cultist): Eitr regeneration rate increase percentage at 100% power (default: +70%).", order: 60, isAdminOnly: true);
            Drake_FrostResistance = Bind(config, "8 - Trophy Rites (Mountains)", "Drake_FrostResistance", 30.0f, "Frostveil (Drake): Frost damage taken reduction percentage at 100% power (default: -30%).", order: 50, isAdminOnly: true);
            // Fenring_Duration is bound right after this entry with order 35 so that it lists
            // beneath the speed bonus it times.
            Fenring_MoveSpeed = Bind(config, "8 - Trophy Rites (Mountains)", "Fenring_MoveSpeedOnHit", 35.0f, "Predator's Rush (Fenring): Movement speed increase percentage on hit for 4s at 100% power (default: +35%).", order: 40, isAdminOnly: true);
            Fenring_Duration = Bind(config, "8 - Trophy Rites (Mountains)", "Fenring_Duration", 4.0f, "Predator's Rush (Fenring): Duration in seconds of movement speed boost on hit (default: 4.0s).", order: 35, isAdminOnly: true);
            StoneGolem_PickaxeDamage = Bind(config, "8 - Trophy Rites (Mountains)", "StoneGolem_PickaxeDamage", 40.0f, "Crag Shatter (Stone Golem): Pickaxe damage to stone and ore deposits increase percentage at 100% power (default: +40%).", order: 30, isAdminOnly: true);
            Ulv_AttackSpeed = Bind(config, "8 - Trophy Rites (Mountains)", "Ulv_MeleeAttackSpeed", 15.0f, "Feral Haste (Ulv): Melee weapon attack swing speed increase percentage at 100% power (default: +15%).", order: 20, isAdminOnly: true);
            Wolf_MoveSpeed = Bind(config, "8 - Trophy Rites (Mountains)", "Wolf_MovementSpeed", 20.0f, "Pack Pace (Wolf): Jogging and running movement speed increase percentage at 100% power (default: +20%).", order: 10, isAdminOnly: true);

            Deathsquito_PiercingDamage = Bind(config, "9 - Trophy Rites (Plains)", "Deathsquito_PiercingDamage", 30.0f, "Needle Sting (Deathsquito): Piercing damage dealt increase percentage at 100% power (default: +30%).", order: 70, isAdminOnly: true);
            Fuling_DamageVsStaggered = Bind(config, "9 - Trophy Rites (Plains)", "Fuling_DamageVsStaggered", 50.0f, "Opportunist (Fuling): Damage dealt against staggered targets increase percentage at 100% power (default: +50%).", order: 60, isAdminOnly: true);
            FulingBerserker_StaggerDamage = Bind(config, "9 - Trophy Rites (Plains)", "FulingBerserker_StaggerDamage", 40.0f, "Unbridled Fury (Fuling Berserker): Stagger buildup force dealt increase percentage at 100% power (default: +40%).", order: 50, isAdminOnly: true);
            FulingShaman_MaxStamina = Bind(config, "9 - Trophy Rites (Plains)", "FulingShaman_MaxStamina", 60.0f, "Totemic Endurance (Fuling Shaman): Maximum stamina bonus at 100% power (default: +60 Stamina).", order: 40, isAdminOnly: true);
            Growth_TarProcChanceHeavy = Bind(config, "9 - Trophy Rites (Plains)", "Growth_TarProcChanceHeavy", 75.0f, "Tar Coating (Growth): Tar proc chance percentage on heavy and ranged attacks at 100% power (default: 75%).", order: 35, isAdminOnly: true);
            Growth_TarProcChanceLight = Bind(config, "9 - Trophy Rites (Plains)", "Growth_TarProcChanceLight", 40.0f, "Tar Coating (Growth): Tar proc chance percentage on light attacks (default: 40%).", order: 30, isAdminOnly: true);
            Growth_TarDuration = Bind(config, "9 - Trophy Rites (Plains)", "Growth_TarDuration", 8.0f, "Tar Coating (Growth): Duration in seconds of the Tarred debuff applied on proc (default: 8.0 seconds).", order: 25, isAdminOnly: true);
            Lox_ToolStaminaEfficiency = Bind(config, "9 - Trophy Rites (Plains)", "Lox_ToolStaminaEfficiency", 100.0f, "Laborer's Mettle (Lox): Tool stamina efficiency increase percentage at 100% power (default: +100%).", order: 20, isAdminOnly: true);
            // The heal is a share of max HP at full power. It is paired with the cooldown entry
            // that follows, whose value is in seconds.
            Vile_HealPercent = Bind(config, "9 - Trophy Rites (Plains)", "Vile_HealPercent", 35.0f, "Last Stand (Vile): Percentage of Max HP healed upon surviving a lethal blow at 100% power (default: 35%).", order: 15, isAdminOnly: true);
            Vile_CooldownSeconds = Bind(config, "9 - Trophy Rites (Plains)", "Vile_CooldownSeconds", 600.0f, "Last Stand (Vile): Cooldown in seconds between lethal defiance triggers (default: 600.0s = 10 minutes).", order: 10, isAdminOnly: true);

            Serpent_SwimSpeed = Bind(config, "10 - Trophy Rites (Ocean)", "Serpent_SwimSpeed", 100.0f, "Leviathan Glide (Serpent): Swim speed increase percentage at 100% power (default: +100%).", order: 10, isAdminOnly: true);

            Hare_JumpStaminaEfficiency = Bind(config, "11 - Trophy Rites (Mistlands)", "Hare_JumpStaminaEfficiency", 100.0f, "Bunny's Hop (Hare): Jump stamina efficiency increase percentage at 100% power (default: +100%).", order: 60, isAdminOnly: true);
            Gjall_ElementalMagicDamage = Bind(config, "11 - Trophy Rites (Mistlands)", "Gjall_ElementalMagicDamage", 30.0f, "Gjall's Inferno (Gjall): Elemental magic damage increase percentage at 100% power (default: +30%).", order: 50, isAdminOnly: true);
            Seeker_CriticalStrikeChance = Bind(config, "11 - Trophy Rites (Mistlands)", "Seeker_CriticalStrikeChance", 25.0f, "Razor Precision (Seeker): Critical strike chance bonus percentage at 100% power (default: +25%).", order: 40, isAdminOnly: true);
            // The default cooldown of 75 s applies at 100% power. By this description, lower power
            // lengthens it in proportion.
            SeekerSoldier_CooldownSeconds = Bind(config, "11 - Trophy Rites (Mistlands)", "SeekerSoldier_CooldownSeconds", 75.0f, "Carapace Ward (Seeker Soldier): Base cooldown in seconds between damage absorption procs at 100% power (default: 75.0s; scales with power: cd = base / power).", order: 35, isAdminOnly: true);
            SeekerSoldier_DamageMitigation = Bind(config, "11 - Trophy Rites (Mistlands)", "SeekerSoldier_DamageMitigation", 80.0f, "Carapace Ward (Seeker Soldier): Percentage of incoming damage absorbed when ward triggers (default: 80%).", order: 30, isAdminOnly: true);
            Tick_BloodMagicHealthEfficiency = Bind(config, "11 - Trophy Rites (Mistlands)", "Tick_BloodMagicHealthEfficiency", 50.0f, "Spare Vitality (Tick): Blood magic health cost reduction percentage at 100% power (default: +50%).", order: 20, isAdminOnly: true);
            Dvergr_SkillXP = Bind(config, "11 - Trophy Rites (Mistlands)", "Dvergr_SkillExperienceGain", 50.0f, "Dvergr's Wisdom (Dvergr): Skill experience improvement percentage at 100% power (default: +50%).", order: 10, isAdminOnly: true);

            Asksvin_MountSpeedAndEfficiency = Bind(config, "12 - Trophy Rites (Ashlands)", "Asksvin_MountSpeedAndEfficiency", 40.0f, "Cavalry Charge (Asksvin): Mount speed and riding stamina efficiency increase percentage at 100% power (default: +40%).", order: 80, isAdminOnly: true);
            BonemawSerpent_ShipSailSpeed = Bind(config, "12 - Trophy Rites (Ashlands)", "BonemawSerpent_ShipSailSpeed", 45.0f, "Sea Drake's Wake (Bonemaw Serpent): Ship sailing speed increase percentage at 100% power (default: +45%).", order: 70, isAdminOnly: true);
            FallenValkyrie_MaxEitr = Bind(config, "12 - Trophy Rites (Ashlands)", "FallenValkyrie_MaxEitr", 60.0f, "Valkyrie's Aether (Fallen Valkyrie): Maximum Eitr bonus at 100% power (default: +60 Eitr).", order: 60, isAdminOnly: true);
            CharredMarksman_DrawAndReloadSpeed = Bind(config, "12 - Trophy Rites (Ashlands)", "CharredMarksman_DrawAndReloadSpeed", 45.0f, "Snapdraw (Charred Marksman): Bow draw speed and crossbow reload speed increase percentage at 100% power (default: +45%).", order: 50, isAdminOnly: true);
            // Morgen_ExecuteDamage and Bear_BerserkDamage share the same 35% health cut-off. By
            // their descriptions, Morgen tests the enemy's health and Bear tests the player's own.
            Morgen_ExecuteDamage = Bind(config, "12 - Trophy Rites (Ashlands)", "Morgen_ExecuteDamage", 50.0f, "Morgen's Cull (Morgen): Damage dealt against low health enemies (<35% HP) increase percentage at 100% power (default: +50%).", order: 40, isAdminOnly: true);
            Volture_BlockStaminaEfficiency = Bind(config, "12 - Trophy Rites (Ashlands)", "Volture_BlockStaminaEfficiency", 75.0f, "Wingshield (Volture): Shield block stamina efficiency increase percentage at 100% power (default: +75%).", order: 30, isAdminOnly: true);
            CharredWarlock_ElementalResistance = Bind(config, "12 - Trophy Rites (Ashlands)", "CharredWarlock_ElementalResistance", 20.0f, "Cinder Shield (Charred Warlock): Elemental damage taken reduction percentage at 100% power (default: -20%).", order: 20, isAdminOnly: true);
            CharredWarrior_TwoHandedDamage = Bind(config, "12 - Trophy Rites (Ashlands)", "CharredWarrior_TwoHandedDamage", 25.0f, "Juggernaut (Charred Warrior): Two-handed weapon damage dealt increase percentage at 100% power (default: +25%).", order: 10, isAdminOnly: true);

            Bear_BerserkDamage = Bind(config, "13 - Trophy Rites (Deep North)", "Bear_BerserkDamage", 50.0f, "Ursine Ferocity (Bear): Damage dealt while at low health (<35% HP) increase percentage at 100% power (default: +50%).", order: 90, isAdminOnly: true);
            Seal_SwimStaminaEfficiency = Bind(config, "13 - Trophy Rites (Deep North)", "Seal_SwimStaminaEfficiency", 100.0f, "Aquatic Endurance (Seal): Swim stamina efficiency increase percentage at 100% power (default: +100%).", order: 80, isAdminOnly: true);
            Moose_CartCargoEfficiency = Bind(config, "13 - Trophy Rites (Deep North)", "Moose_CartCargoEfficiency", 75.0f, "Draft Hauler (Moose): Cart cargo weight efficiency increase percentage at 100% power (default: +75%).", order: 70, isAdminOnly: true);
            Mole_MiningYield = Bind(config, "13 - Trophy Rites (Deep North)", "Mole_MiningYield", 30.0f, "Subterranean Greed (Mole): Mining yield and drop roll bonus percentage at 100% power (default: +30%).", order: 60, isAdminOnly: true);
            // Barka adds flat armour points, not a percentage, like the HiveChitin and
            // UndergroundDelvers armour entries.
            Barka_BaseArmor = Bind(config, "13 - Trophy Rites (Deep North)", "Barka_BaseArmor", 25.0f, "Frosted Hide (Barka): Flat base armor bonus at 100% power (default: +25 Armor).", order: 50, isAdminOnly: true);
            FrostBlob_ChillProcChanceHeavy = Bind(config, "13 - Trophy Rites (Deep North)", "FrostBlob_ChillProcChanceHeavy", 75.0f, "Numbing Touch (Frost Blob): Chill proc chance percentage on heavy and ranged attacks at 100% power (default: 75%).", order: 45, isAdminOnly: true);
            FrostBlob_ChillProcChanceLight = Bind(config, "13 - Trophy Rites (Deep North)", "FrostBlob_ChillProcChanceLight", 40.0f, "Numbing Touch (Frost Blob): Chill proc chance percentage on light attacks (default: 40%).", order: 40, isAdminOnly: true);
            FrostBlob_ChillDuration = Bind(config, "13 - Trophy Rites (Deep North)", "FrostBlob_ChillDuration", 8.0f, "Numbing Touch (Frost Blob): Duration in seconds of the Chill debuff applied on proc (default: 8.0 seconds).", order: 35, isAdminOnly: true);
            LavaBlob_CookingYield = Bind(config, "13 - Trophy Rites (Deep North)", "LavaBlob_CookingYield", 25.0f, "Furnace Core (Lava Blob): Extra cooking food yield chance percentage at 100% power (default: +25%).", order: 30, isAdminOnly: true);
            JotunnWarrior_KnockbackDealt = Bind(config, "13 - Trophy Rites (Deep North)", "JotunnWarrior_KnockbackDealt", 60.0f, "Titan's Swat (Jötunn Warrior): Knockback force dealt increase percentage at 100% power (default: +60%).", order: 20, isAdminOnly: true);
            JotunnWitch_EitrSpellEfficiency = Bind(config, "13 - Trophy Rites (Deep North)", "JotunnWitch_EitrSpellEfficiency", 35.0f, "Rime Weaver (Jötunn Witch): Eitr spell cost efficiency increase percentage at 100% power (default: +35%).", order: 10, isAdminOnly: true);

            // Brenna's two entries are a share of critical or sneak damage dealt as fire, and a
            // blast radius in metres.
            Brenna_FireballDamagePercent = Bind(config, "14 - Trophy Rites (Hildir)", "Brenna_FireballDamagePercent", 35.0f, "Brenna's Pyre (Brenna): Percentage of critical/sneak attack damage dealt as AoE Fire blast at 100% power (default: 35%).", order: 50, isAdminOnly: true);
            Brenna_BlastRadius = Bind(config, "14 - Trophy Rites (Hildir)", "Brenna_BlastRadius", 4.0f, "Brenna's Pyre (Brenna): Radius in meters of the Fireball explosion triggered by critical/sneak attacks (default: 4.0m).", order: 45, isAdminOnly: true);
            Geirrhafa_DodgeStaminaEfficiency = Bind(config, "14 - Trophy Rites (Hildir)", "Geirrhafa_DodgeStaminaEfficiency", 35.0f, "Mountain Prowler (Geirrhafa): Dodge stamina efficiency increase percentage at 100% power (default: +35%).", order: 40, isAdminOnly: true);
            Zil_DamageReduction = Bind(config, "14 - Trophy Rites (Hildir)", "Zil_DamageReduction", 12.0f, "Shamanic Aegis (Zil): Physical and elemental damage reduction percentage at 100% power (default: -12%).", order: 30, isAdminOnly: true);
            Steil_StaggerPoise = Bind(config, "14 - Trophy Rites (Hildir)", "Steil_StaggerPoiseThreshold", 75.0f, "Unstoppable Poise (Steil): Stagger poise threshold increase percentage at 100% power (default: +75%).", order: 20, isAdminOnly: true);

            // The 4-piece section's orders run from 240 down to 70, with each set's entries kept
            // contiguous and listed in order of piece count.
            Set_Pioneers_2pc_SprintEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "Pioneers_2pc_SprintEfficiency", 15.0f, "Pioneers of the Wilds (2pc): Sprint stamina efficiency increase percentage while carry weight is below threshold (default: +15%).", order: 240, isAdminOnly: true);
            Set_Pioneers_2pc_WeightThreshold = Bind(config, "15 - Set Bonuses (4-Piece)", "Pioneers_2pc_WeightThreshold", 50.0f, "Pioneers of the Wilds (2pc): Carry weight percentage threshold to activate sprint efficiency bonus (default: 50%).", order: 235, isAdminOnly: true);
            Set_Pioneers_3pc_ForagingYield = Bind(config, "15 - Set Bonuses (4-Piece)", "Pioneers_3pc_ForagingYield", 5.0f, "Pioneers of the Wilds (3pc): Double gather and drop roll yield bonus percentage (default: +5%).", order: 230, isAdminOnly: true);
            Set_Pioneers_4pc_MoveSpeed = Bind(config, "15 - Set Bonuses (4-Piece)", "Pioneers_4pc_MovementSpeed", 25.0f, "Pioneers of the Wilds (4pc): Movement speed increase percentage (default: +25%).", order: 220, isAdminOnly: true);

            Set_RestlessBarrow_2pc_PierceResistance = Bind(config, "15 - Set Bonuses (4-Piece)", "RestlessBarrow_2pc_PierceResistance", 35.0f, "The Restless Barrow (2pc): Piercing damage taken reduction percentage (default: -35%).", order: 210, isAdminOnly: true);
            // This value is a multiplier bonus, where 1.0 means +1.0×, in contrast to the
            // percentage entries around it.
            Set_RestlessBarrow_3pc_SneakMultiplier = Bind(config, "15 - Set Bonuses (4-Piece)", "RestlessBarrow_3pc_SneakMultiplier", 1.0f, "The Restless Barrow (3pc): Sneak attack damage multiplier bonus (default: +1.0x).", order: 200, isAdminOnly: true);
            Set_RestlessBarrow_4pc_CrouchSpeed = Bind(config, "15 - Set Bonuses (4-Piece)", "RestlessBarrow_4pc_CrouchSpeed", 20.0f, "The Restless Barrow (4pc): Sneak crouching movement speed increase percentage (default: +20%).", order: 195, isAdminOnly: true);
            Set_RestlessBarrow_4pc_SneakEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "RestlessBarrow_4pc_SneakEfficiency", 35.0f, "The Restless Barrow (4pc): Sneak stamina efficiency increase percentage (default: +35%).", order: 190, isAdminOnly: true);

            Set_Earthshakers_2pc_PickaxeDamage = Bind(config, "15 - Set Bonuses (4-Piece)", "Earthshakers_2pc_PickaxeDamage", 40.0f, "The Earthshakers (2pc): Pickaxe damage to rocks, ore deposits, and barriers increase percentage (default: +40%).", order: 180, isAdminOnly: true);
            Set_Earthshakers_3pc_Knockback = Bind(config, "15 - Set Bonuses (4-Piece)", "Earthshakers_3pc_Knockback", 25.0f, "The Earthshakers (3pc): Knockback force dealt increase percentage (default: +25%).", order: 175, isAdminOnly: true);
            Set_Earthshakers_3pc_StaggerDamage = Bind(config, "15 - Set Bonuses (4-Piece)", "Earthshakers_3pc_StaggerPower", 25.0f, "The Earthshakers (3pc): Stagger buildup power dealt increase percentage (default: +25%).", order: 170, isAdminOnly: true);
            Set_Earthshakers_4pc_CleaveEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "Earthshakers_4pc_CleaveEfficiency", 35.0f, "The Earthshakers (4pc): Multi-target cleave damage efficiency increase percentage (default: +35%).", order: 160, isAdminOnly: true);

            Set_PlainsTribe_2pc_DamageVsAfflicted = Bind(config, "15 - Set Bonuses (4-Piece)", "PlainsTribe_2pc_DamageVsAfflicted", 25.0f, "The Plains Tribe (2pc): Damage dealt against tarred, slowed, or staggered enemies increase percentage (default: +25%).", order: 150, isAdminOnly: true);
            Set_PlainsTribe_3pc_MaxStamina = Bind(config, "15 - Set Bonuses (4-Piece)", "PlainsTribe_3pc_MaxStamina", 25.0f, "The Plains Tribe (3pc): Flat maximum stamina bonus (default: +25 Stamina).", order: 145, isAdminOnly: true);
            Set_PlainsTribe_3pc_DodgeEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "PlainsTribe_3pc_DodgeEfficiency", 20.0f, "The Plains Tribe (3pc): Dodge stamina efficiency increase percentage (default: +20%).", order: 140, isAdminOnly: true);
            Set_PlainsTribe_4pc_FireDamagePercent = Bind(config, "15 - Set Bonuses (4-Piece)", "PlainsTribe_4pc_FireDamagePercent", 15.0f, "The Plains Tribe (4pc): Percentage of physical damage dealt converted/added as bonus Fire damage (default: 15%).", order: 130, isAdminOnly: true);

            Set_Beastmasters_2pc_StillStaminaRegen = Bind(config, "15 - Set Bonuses (4-Piece)", "Beastmasters_2pc_StillStaminaRegen", 75.0f, "Beastmasters of the Hearth (2pc): Stamina regeneration rate increase percentage while standing completely still (default: +75%).", order: 120, isAdminOnly: true);
            Set_Beastmasters_3pc_CartEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "Beastmasters_3pc_CartEfficiency", 75.0f, "Beastmasters of the Hearth (3pc): Cart cargo weight efficiency increase percentage (default: +75%).", order: 115, isAdminOnly: true);
            Set_Beastmasters_3pc_ToolEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "Beastmasters_3pc_ToolEfficiency", 25.0f, "Beastmasters of the Hearth (3pc): Tool stamina efficiency increase percentage (default: +25%).", order: 110, isAdminOnly: true);
            Set_Beastmasters_4pc_MountEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "Beastmasters_4pc_MountStaminaEfficiency", 50.0f, "Beastmasters of the Hearth (4pc): Riding/mount stamina efficiency increase percentage (default: +50%).", order: 105, isAdminOnly: true);
            Set_Beastmasters_4pc_MountSpeed = Bind(config, "15 - Set Bonuses (4-Piece)", "Beastmasters_4pc_MountSpeed", 20.0f, "Beastmasters of the Hearth (4pc): Mount movement speed increase percentage (default: +20%).", order: 100, isAdminOnly: true);

            Set_WeaversOfEitr_2pc_EitrRegen = Bind(config, "15 - Set Bonuses (4-Piece)", "WeaversOfEitr_2pc_EitrRegen", 15.0f, "Weavers of Eitr (2pc): Eitr regeneration rate increase percentage (default: +15%).", order: 90, isAdminOnly: true);
            Set_WeaversOfEitr_2pc_SpellEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "WeaversOfEitr_2pc_SpellEitrEfficiency", 10.0f, "Weavers of Eitr (2pc): Spell Eitr efficiency increase percentage (default: +10%).", order: 85, isAdminOnly: true);
            Set_WeaversOfEitr_3pc_MaxEitr = Bind(config, "15 - Set Bonuses (4-Piece)", "WeaversOfEitr_3pc_MaxEitr", 30.0f, "Weavers of Eitr (3pc): Flat maximum Eitr bonus (default: +30 Eitr).", order: 80, isAdminOnly: true);
            Set_WeaversOfEitr_4pc_SpellEfficiency = Bind(config, "15 - Set Bonuses (4-Piece)", "WeaversOfEitr_4pc_SpellEitrEfficiency", 25.0f, "Weavers of Eitr (4pc): Spell Eitr efficiency increase percentage (default: +25%).", order: 70, isAdminOnly: true);

            // The 3-piece section restarts its order numbering at 210. Order values only rank
            // entries within their own category.
            Set_ChildrenOfForest_2pc_WoodYield = Bind(config, "16 - Set Bonuses (3-Piece)", "ChildrenOfForest_2pc_WoodYield", 20.0f, "Children of the Forest (2pc): Wood yield bonus percentage from trees (default: +20%).", order: 210, isAdminOnly: true);
            Set_ChildrenOfForest_3pc_HealthRegen = Bind(config, "16 - Set Bonuses (3-Piece)", "ChildrenOfForest_3pc_HealthRegen", 20.0f, "Children of the Forest (3pc): Health regeneration rate increase percentage while near trees (default: +20%).", order: 205, isAdminOnly: true);
            Set_ChildrenOfForest_3pc_TreeRadius = Bind(config, "16 - Set Bonuses (3-Piece)", "ChildrenOfForest_3pc_TreeRadius", 20.0f, "Children of the Forest (3pc): Distance radius in meters from trees required to activate health regeneration (default: 20.0m).", order: 200, isAdminOnly: true);

            Set_DraugrRevenants_2pc_AttackSpeed = Bind(config, "16 - Set Bonuses (3-Piece)", "DraugrRevenants_2pc_AttackSpeed", 20.0f, "The Draugr Revenants (2pc): Attack speed increase percentage granted upon landing a sneak attack (default: +20%).", order: 195, isAdminOnly: true);
            Set_DraugrRevenants_2pc_PhysicalReduction = Bind(config, "16 - Set Bonuses (3-Piece)", "DraugrRevenants_2pc_PhysicalReduction", 30.0f, "The Draugr Revenants (2pc): Physical damage taken reduction percentage granted upon landing a sneak attack (default: -30%).", order: 190, isAdminOnly: true);
            Set_DraugrRevenants_2pc_Duration = Bind(config, "16 - Set Bonuses (3-Piece)", "DraugrRevenants_2pc_Duration", 10.0f, "The Draugr Revenants (2pc): Duration in seconds of the Revenant's Fury buff granted upon landing a sneak attack (default: 10.0s).", order: 185, isAdminOnly: true);
            Set_DraugrRevenants_3pc_LastStandCooldownSeconds = Bind(config, "16 - Set Bonuses (3-Piece)", "DraugrRevenants_3pc_LastStandCooldownSeconds", 300.0f, "The Draugr Revenants (3pc): Cooldown in seconds for Last Stand when 3 pieces are equipped (default: 300.0s = 5 minutes).", order: 180, isAdminOnly: true);

            Set_GelatinousHorde_2pc_JumpHeight = Bind(config, "16 - Set Bonuses (3-Piece)", "GelatinousHorde_2pc_JumpHeight", 25.0f, "The Gelatinous Horde (2pc): Jump height increase percentage (default: +25%).", order: 170, isAdminOnly: true);
            Set_GelatinousHorde_2pc_FallResistance = Bind(config, "16 - Set Bonuses (3-Piece)", "GelatinousHorde_2pc_FallDamageReduction", 50.0f, "The Gelatinous Horde (2pc): Fall damage taken reduction percentage (default: -50%).", order: 165, isAdminOnly: true);
            Set_GelatinousHorde_3pc_ChillDuration = Bind(config, "16 - Set Bonuses (3-Piece)", "GelatinousHorde_3pc_ChillDuration", 4.0f, "The Gelatinous Horde (3pc): Slime Splash chill debuff duration in seconds applied to melee attackers (default: 4.0 seconds).", order: 160, isAdminOnly: true);

            Set_Bloodbound_2pc_StaminaOnKill = Bind(config, "16 - Set Bonuses (3-Piece)", "Bloodbound_2pc_StaminaOnKill", 20.0f, "The Bloodbound (2pc): Flat stamina restored upon killing an enemy (default: +20 Stamina).", order: 150, isAdminOnly: true);
            // The key is Bloodbound_3pc_EmpoweredDamageMultiplier. The description calls the 2.0 a
            // total multiplier of 2.0×, whereas the Restless Barrow multiplier is described as a
            // +1.0× bonus.
            Set_Bloodbound_3pc_DamageMultiplier = Bind(config, "16 - Set Bonuses (3-Piece)", "Bloodbound_3pc_EmpoweredDamageMultiplier", 2.0f, "The Bloodbound (3pc): Damage multiplier on your next attack after killing an enemy (default: 2.0x).", order: 140, isAdminOnly: true);

            Set_HiveChitin_2pc_BaseArmor = Bind(config, "16 - Set Bonuses (3-Piece)", "HiveChitin_2pc_BaseArmor", 15.0f, "The Hive Chitin (2pc): Flat base armor bonus (default: +15 Armor).", order: 130, isAdminOnly: true);
            Set_HiveChitin_3pc_ReflectPercent = Bind(config, "16 - Set Bonuses (3-Piece)", "HiveChitin_3pc_ReflectPercent", 50.0f, "The Hive Chitin (3pc): Percentage of raw damage reflected back to attacker when Carapace Ward triggers (default: 50%).", order: 120, isAdminOnly: true);

            Set_UndergroundDelvers_2pc_DurabilityEfficiency = Bind(config, "16 - Set Bonuses (3-Piece)", "UndergroundDelvers_2pc_DurabilityEfficiency", 100.0f, "Underground Delvers (2pc): Tool and weapon durability loss efficiency increase percentage (default: +100%).", order: 110, isAdminOnly: true);
            Set_UndergroundDelvers_3pc_MiningYield = Bind(config, "16 - Set Bonuses (3-Piece)", "UndergroundDelvers_3pc_MiningYield", 20.0f, "Underground Delvers (3pc): Mining yield bonus percentage from ore deposits (default: +20%).", order: 105, isAdminOnly: true);
            Set_UndergroundDelvers_3pc_CryptArmor = Bind(config, "16 - Set Bonuses (3-Piece)", "UndergroundDelvers_3pc_CryptArmor", 10.0f, "Underground Delvers (3pc): Flat armor bonus while inside caves, crypts, and dungeons (default: +10 Armor).", order: 100, isAdminOnly: true);

            Set_Tidecallers_2pc_SwimEfficiency = Bind(config, "16 - Set Bonuses (3-Piece)", "Tidecallers_2pc_SwimEfficiency", 50.0f, "Tidecallers of the Abyss (2pc): Swim stamina efficiency increase percentage (default: +50%).", order: 90, isAdminOnly: true);
            Set_Tidecallers_2pc_WaterDamageReduction = Bind(config, "16 - Set Bonuses (3-Piece)", "Tidecallers_2pc_WaterDamageReduction", 30.0f, "Tidecallers of the Abyss (2pc): Damage taken reduction percentage while swimming in water (default: -30%).", order: 85, isAdminOnly: true);
            Set_Tidecallers_3pc_ShipSailSpeed = Bind(config, "16 - Set Bonuses (3-Piece)", "Tidecallers_3pc_ShipSailSpeed", 15.0f, "Tidecallers of the Abyss (3pc): Ship sailing speed increase percentage (default: +15%).", order: 80, isAdminOnly: true);

            Set_WingsOfPrey_2pc_PiercingDamage = Bind(config, "16 - Set Bonuses (3-Piece)", "WingsOfPrey_2pc_PiercingDamage", 15.0f, "Wings of Prey (2pc): Piercing damage dealt increase percentage (default: +15%).", order: 70, isAdminOnly: true);
            Set_WingsOfPrey_2pc_BlockEfficiency = Bind(config, "16 - Set Bonuses (3-Piece)", "WingsOfPrey_2pc_BlockEfficiency", 20.0f, "Wings of Prey (2pc): Shield block stamina efficiency increase percentage (default: +20%).", order: 65, isAdminOnly: true);
            Set_WingsOfPrey_2pc_BowDrawEfficiency = Bind(config, "16 - Set Bonuses (3-Piece)", "WingsOfPrey_2pc_BowDrawEfficiency", 20.0f, "Wings of Prey (2pc): Bow draw stamina efficiency increase percentage (default: +20%).", order: 60, isAdminOnly: true);
            Set_WingsOfPrey_3pc_AirborneDamage = Bind(config, "16 - Set Bonuses (3-Piece)", "WingsOfPrey_3pc_AirborneDamage", 35.0f, "Wings of Prey (3pc): Damage dealt while airborne or jumping increase percentage (default: +35%).", order: 50, isAdminOnly: true);

            // The 2-piece section holds one entry per set, with orders of 30, 20 and 10.
            Set_GoblinChieftains_2pc_StaminaOnStagger = Bind(config, "17 - Set Bonuses (2-Piece)", "GoblinChieftains_2pc_StaminaOnStagger", 15.0f, "The Goblin Chieftains (2pc): Flat stamina restored upon staggering an enemy (default: +15 Stamina).", order: 30, isAdminOnly: true);
            Set_FenrisKin_2pc_ComboFinisherDamage = Bind(config, "17 - Set Bonuses (2-Piece)", "FenrisKin_2pc_ComboFinisherDamage", 30.0f, "The Fenris Kin (2pc): Damage dealt on the 3rd hit of weapon combo chains increase percentage (default: +30%).", order: 20, isAdminOnly: true);
            Set_CharredDuo_2pc_ElementalArrowDamage = Bind(config, "17 - Set Bonuses (2-Piece)", "CharredDuo_2pc_ElementalArrowDamage", 25.0f, "The Charred Duo (2pc): Damage dealt with elemental, poison, and spirit arrows increase percentage (default: +25%).", order: 10, isAdminOnly: true);

            // These UI entries omit isAdminOnly, so Bind gives them IsAdminOnly false.
            DisplayModifiedTooltips = Bind(config, "18 - UI & Feedback", "DisplayModifiedTooltips", true, "Displays dynamically buffed values for damage, stamina, knockback, backstab, and stagger directly on weapon tooltips.", order: 100);
            EnableSensoryFeedback = Bind(config, "18 - UI & Feedback", "EnableSensoryFeedback", true, "Plays subtle native visual particle effects and audio cues on trophy attunement, defensive wards, and major combat procs.", order: 90);
            EnableCombatFloatingText = Bind(config, "18 - UI & Feedback", "EnableCombatFloatingText", true, "Shows native floating combat text for Carapace Ward deflection and healing procs.", order: 80);

            // Off by default and not admin-only. It is the only entry in section "19 - Debug".
            DebugCombatLogging = Bind(config, "19 - Debug", "DebugCombatLogging", false, "Logs detailed combat calculations (base roll, rite multiplier, target armor reduction, and final damage) to the BepInEx console and HUD.", order: 10);
        }
    }
}
