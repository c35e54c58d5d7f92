/*
 * Builds a fixed catalogue of trophy rites in the static constructor and answers lookups from two
 * dictionaries that Register fills: one keyed by trophy id, and one keyed by item prefab name,
 * without regard to case, that also holds each rite's alternate names. Each rite pairs a lambda
 * that reads its strength from config with an optional factory that turns that strength into stat
 * modifiers. The helper factories fix how a raw config number becomes a modifier value. Register
 * overwrites existing keys, so registration order decides which rite owns a prefab name that two
 * rites claim.
 */
using System;
using System.Collections.Generic;
using VikingLib.Stats;
using RestedRites.Configuration;

namespace RestedRites.Rites
{
    /// <summary>
    /// The class is static, so the runtime runs the static constructor once, before any member is
    /// first used, and every lookup already sees the built-in rites.
    /// </summary>
    public static class RiteDatabase
    {
        /// <summary>
        /// Uses ordinal, case-insensitive comparison, so "trophyboar" and "TrophyBoar" find the
        /// same rite; several keys can point at one rite through its alternate names.
        /// </summary>
        private static readonly Dictionary<string, TrophyRite> ByPrefab =
            new Dictionary<string, TrophyRite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds one rite per TrophyId and feeds GetAllRites, so alternate prefab names never
        /// create duplicate entries there.
        /// </summary>
        private static readonly Dictionary<TrophyId, TrophyRite> ById = new Dictionary<TrophyId, TrophyRite>();

        // Helpers for modifier factories
        private static RiteModifierFactory Flat(PhysicalStat stat, string label) =>
            (p, val, owner) => new[] { StatModifier.Flat(stat, val, label, null, owner) };

        /// <summary>
        /// Scales the configured strength into a fractional increase: with the default factor 0.01,
        /// a value of 10 becomes 0.1. The lambda reads val when it is invoked, not when the factory
        /// is built, and always returns a one-element array. Flat, above, passes val through
        /// unscaled, so its config values are absolute amounts.
        /// </summary>
        private static RiteModifierFactory Increased(StatToken stat, string label, float factor = 0.01f) =>
            (p, val, owner) => new[] { StatModifier.Increased(stat, val * factor, label, null, owner) };

        /// <summary>
        /// Turns a percentage into a multiplier centred on 1: 15 gives 1 + 15 * 0.01 = 1.15, and 0
        /// gives exactly 1. Nothing clamps it, so negative values give multipliers below 1.
        /// </summary>
        private static RiteModifierFactory Multiplier(BaseStatToken stat, string label, float factor = 0.01f) =>
            (p, val, owner) => new[] { StatModifier.Multiplier(stat, 1f + (val * factor), label, null, owner) };

        /// <summary>
        /// Turns a reduction percentage into a damage-taken multiplier: 30 gives 1 - 0.3 = 0.7.
        /// Math.Max keeps the result at or above zero, so 150 yields 0 instead of -0.5.
        /// </summary>
        private static RiteModifierFactory Resistance(ResistanceStat stat, string label, float factor = 0.01f) =>
            (p, val, owner) => new[] { StatModifier.Multiplier(stat, Math.Max(0f, 1f - (val * factor)), label, null, owner) };

        /// <summary>
        /// Registers the built-in rites in the order shown, grouped by region. Because Register
        /// replaces existing keys, a later rite takes over any prefab name an earlier rite also
        /// claimed. Each strength getter is a lambda, so config values are read each time it is
        /// called rather than fixed at startup.
        /// </summary>
        static RiteDatabase()
        {
            // Meadows
            Register(new TrophyRite(TrophyId.Boar, "TrophyBoar", "Gluttonous Digestion", "Boar", "Meadows",
                () => ModConfig.Boar_FoodDuration.Value, "%", "+{0}{1} Food Duration",
                Increased(CharacterStats.FoodDurationMultiplier, "Gluttonous Digestion")));

            Register(new TrophyRite(TrophyId.Deer, "TrophyDeer", "Stag's Stride", "Deer", "Meadows",
                () => ModConfig.Deer_StaminaRegen.Value, "%", "+{0}{1} Stamina Regeneration Rate",
                Increased(CharacterStats.StaminaRegen, "Stag's Stride")));

            // Unlike most texts, this one has no leading "+", but the value still goes through
            // Increased, so 10 becomes 0.1.
            Register(new TrophyRite(TrophyId.Neck, "TrophyNeck", "Forager's Eye", "Neck", "Meadows",
                () => ModConfig.Neck_DoubleGather.Value, "%", "{0}{1} Double Gather Chance",
                Increased(CharacterStats.ForagingYield, "Forager's Eye")));

            // Black Forest
            Register(new TrophyRite(TrophyId.Greydwarf, "TrophyGreydwarf", "Timberjack", "Greydwarf", "Black Forest",
                () => ModConfig.Greydwarf_ChopDamage.Value, "%", "+{0}{1} Wood Chopping Damage",
                Increased(CharacterStats.DamageChop, "Timberjack")));

            Register(new TrophyRite(TrophyId.GreydwarfBrute, "TrophyGreydwarfBrute", "Brute Force", "Greydwarf Brute", "Black Forest",
                () => ModConfig.GreydwarfBrute_BluntDamage.Value, "%", "+{0}{1} Blunt Damage Dealt",
                Increased(CharacterStats.DamageBlunt, "Brute Force")));

            Register(new TrophyRite(TrophyId.GreydwarfShaman, "TrophyGreydwarfShaman", "Regrowth", "Greydwarf Shaman", "Black Forest",
                () => ModConfig.GreydwarfShaman_HealthRegen.Value, "%", "+{0}{1} Health Regeneration",
                Increased(CharacterStats.HealthRegen, "Regrowth")));

            // Lists TrophySkeletonHildir as an alternate name, but Brenna is registered later with
            // that same prefab name. Register overwrites it, so a name lookup for that item
            // returns Brenna. This rite keeps TrophySkeleton by name and stays reachable by id.
            Register(new TrophyRite(TrophyId.Skeleton, "TrophySkeleton", "Deadeye", "Skeleton", "Black Forest",
                () => ModConfig.Skeleton_RangedDamage.Value, "%", "+{0}{1} Ranged Damage Dealt",
                Increased(CharacterStats.DamageRanged, "Deadeye"), new[] { "TrophySkeletonHildir" }));

            // The prefab name TrophySkeletonPoison does not match the id RancidRemains, so by-name
            // and by-id lookups use unrelated keys. Increased turns 20 into 0.2 on the poison
            // stat.
            Register(new TrophyRite(TrophyId.RancidRemains, "TrophySkeletonPoison", "Festering Touch", "Rancid Remains", "Black Forest",
                () => ModConfig.RancidRemains_PoisonDamage.Value, "%", "+{0}{1} Physical Hit as Poison DoT (5s)",
                Increased(CharacterStats.DamagePoison, "Festering Touch")));

            // Registered under TrophyFrostTroll with TrophyForestTroll as an alternate, so both
            // items resolve to this one rite. Reach uses Multiplier, so 10 becomes 1.1 rather than
            // an increase of 0.1.
            Register(new TrophyRite(TrophyId.Troll, "TrophyFrostTroll", "Giant's Reach", "Troll", "Black Forest",
                () => ModConfig.Troll_MeleeReach.Value, "%", "+{0}{1} Melee Reach",
                Multiplier(CharacterStats.MeleeReach, "Giant's Reach"), new[] { "TrophyForestTroll" }));

            // Resistance makes this a multiplier on physical damage taken: 25 gives 0.75.
            Register(new TrophyRite(TrophyId.Ghost, "TrophyGhost", "Ethereal Form", "Ghost", "Black Forest",
                () => ModConfig.Ghost_PhysicalResistance.Value, "%", "-{0}{1} Physical Damage Taken",
                Resistance(CharacterStats.ResistancePhysical, "Ethereal Form")));

            // Swamp
            Register(new TrophyRite(TrophyId.Abomination, "TrophyAbomination", "Ancient Slumber", "Abomination", "Swamp",
                () => ModConfig.Abomination_DurationBonusPercent.Value, "%", "+{0}{1} Rested Duration"));

            // Uses Flat, so the config value goes in unscaled: 25 adds 25 max health, not 0.25.
            Register(new TrophyRite(TrophyId.Blob, "TrophyBlob", "Gelatinous", "Blob", "Swamp",
                () => ModConfig.Blob_MaxHealth.Value, "HP", "+{0} Max Health",
                Flat(CharacterStats.MaxHealth, "Gelatinous")));

            // Passes factor 1.0, so the sneak value is applied as it stands rather than as a
            // percentage: 0.5 becomes an increase of 0.5, in line with the "x" unit. It also
            // claims TrophyDraugrFem by name.
            Register(new TrophyRite(TrophyId.Draugr, "TrophyDraugr", "Ambush", "Draugr", "Swamp",
                () => ModConfig.Draugr_SneakDamage.Value, "x", "+{0}x Sneak Attack Multiplier",
                Increased(CharacterStats.DamageSneak, "Ambush", 1.0f), new[] { "TrophyDraugrFem" }));

            Register(new TrophyRite(TrophyId.DraugrElite, "TrophyDraugrElite", "Warrior's Edge", "Draugr Elite", "Swamp",
                () => ModConfig.DraugrElite_SlashingDamage.Value, "%", "+{0}{1} Slashing Damage Dealt",
                Increased(CharacterStats.DamageSlashing, "Warrior's Edge")));

            Register(new TrophyRite(TrophyId.Leech, "TrophyLeech", "Sanguine Harvest", "Leech", "Swamp",
                () => ModConfig.Leech_HealthOnKill.Value, "HP", "+{0} HP on Kill",
                Flat(CharacterStats.HealthOnKill, "Sanguine Harvest")));

            // Uses the same clamp as Ghost, so a value of 100 or more yields a fire multiplier of
            // 0.
            Register(new TrophyRite(TrophyId.Surtling, "TrophySurtling", "Fireward", "Surtling", "Swamp",
                () => ModConfig.Surtling_FireResistance.Value, "%", "-{0}{1} Fire Damage Taken",
                Resistance(CharacterStats.ResistanceFire, "Fireward")));

            // Builds two modifiers from one strength. The fall modifier uses the same clamped
            // formula as Resistance. The jump modifier scales the separate jump config by val
            // divided by the configured fall reduction: with jump 50, fall 90 and val 90 it gives
            // 50 * 0.01 * (90 / 90) = 0.5, and val 45 would give 0.25. If the fall config is 0.01
            // or less, 90 is used as the divisor, which avoids dividing by zero.
            Register(new TrophyRite(TrophyId.Wraith, "TrophyWraith", "Gliding Shroud", "Wraith", "Swamp",
                () => ModConfig.Wraith_FallDamageReduction.Value, "%", "-{0}{1} Fall Damage & +50% Jump Height", (p, val, owner) => new[] {
                    StatModifier.Multiplier(CharacterStats.ResistanceFall, Math.Max(0f, 1f - (val * 0.01f)), "Gliding Shroud", null, owner),
                    StatModifier.Increased(CharacterStats.JumpHeight, ModConfig.Wraith_JumpHeight.Value * 0.01f * (val / (ModConfig.Wraith_FallDamageReduction.Value > 0.01f ? ModConfig.Wraith_FallDamageReduction.Value : 90f)), "Gliding Shroud", null, owner)
                }));

            // Mountains
            Register(new TrophyRite(TrophyId.Bat, "TrophyBat", "Nocturnal Hunter", "Bat", "Mountains",
                () => ModConfig.Bat_DamageAtNight.Value, "%", "+{0}{1} Damage at Night",
                Increased(CharacterStats.DamageAtNight, "Nocturnal Hunter")));

            // Its alternate TrophyCultistHildir differs by an underscore from Geirrhafa's
            // TrophyCultist_Hildir, so the two keys don't collide and each rite keeps its own
            // name.
            Register(new TrophyRite(TrophyId.Cultist, "TrophyCultist", "Inner Flame", "Cultist", "Mountains",
                () => ModConfig.Cultist_EitrRegen.Value, "%", "+{0}{1} Eitr Regeneration",
                Increased(CharacterStats.EitrRegen, "Inner Flame"), new[] { "TrophyCultistHildir" }));

            // Found by the prefab name TrophyHatchling. The frost reduction uses the clamped
            // Resistance formula.
            Register(new TrophyRite(TrophyId.Drake, "TrophyHatchling", "Frostveil", "Drake", "Mountains",
                () => ModConfig.Drake_FrostResistance.Value, "%", "-{0}{1} Frost Damage Taken",
                Resistance(CharacterStats.ResistanceFrost, "Frostveil")));

            // Registered with no modifier factory, so no stat modifier is built here from its
            // value. The same holds for every rite whose arguments end with the display text.
            Register(new TrophyRite(TrophyId.Fenring, "TrophyFenring", "Predator's Rush", "Fenring", "Mountains",
                () => ModConfig.Fenring_MoveSpeed.Value, "%", "+{0}{1} Move Speed for 4s on Hit"));

            // The prefab key is the short TrophySGolem; Increased turns 25 into 0.25 pickaxe
            // damage.
            Register(new TrophyRite(TrophyId.StoneGolem, "TrophySGolem", "Crag Shatter", "Stone Golem", "Mountains",
                () => ModConfig.StoneGolem_PickaxeDamage.Value, "%", "+{0}{1} Pickaxe Damage to Stone & Ore",
                Increased(CharacterStats.DamagePickaxe, "Crag Shatter")));

            Register(new TrophyRite(TrophyId.Ulv, "TrophyUlv", "Feral Haste", "Ulv", "Mountains",
                () => ModConfig.Ulv_AttackSpeed.Value, "%", "+{0}{1} Melee Attack Swing Speed",
                Increased(CharacterStats.AttackSpeed, "Feral Haste")));

            // One value feeds both jog speed and run speed, each as val * 0.01, so 10 adds 0.1 to
            // each.
            Register(new TrophyRite(TrophyId.Wolf, "TrophyWolf", "Pack Pace", "Wolf", "Mountains",
                () => ModConfig.Wolf_MoveSpeed.Value, "%", "+{0}{1} Movement Speed", (p, val, owner) => new[] {
                    StatModifier.Increased(CharacterStats.JogSpeed, val * 0.01f, "Pack Pace", null, owner),
                    StatModifier.Increased(CharacterStats.RunSpeed, val * 0.01f, "Pack Pace", null, owner)
                }));

            // Plains
            Register(new TrophyRite(TrophyId.Deathsquito, "TrophyDeathSquito", "Needle Sting", "Deathsquito", "Plains",
                () => ModConfig.Deathsquito_PiercingDamage.Value, "%", "+{0}{1} Piercing Damage Dealt",
                Increased(CharacterStats.DamagePiercing, "Needle Sting")));

            Register(new TrophyRite(TrophyId.Fuling, "TrophyGoblin", "Opportunist", "Fuling", "Plains",
                () => ModConfig.Fuling_DamageVsStaggered.Value, "%", "+{0}{1} Damage vs Staggered Targets",
                Increased(CharacterStats.DamageAgainstStaggered, "Opportunist")));

            // Its alternate TrophyGoblinBruteBrosShaman is also Zil's main prefab name. Zil is
            // registered later, so a name lookup for that item returns Zil, not this rite.
            Register(new TrophyRite(TrophyId.FulingBerserker, "TrophyGoblinBrute", "Unbridled Fury", "Fuling Berserker", "Plains",
                () => ModConfig.FulingBerserker_StaggerDamage.Value, "%", "+{0}{1} Stagger Buildup Dealt",
                Increased(CharacterStats.StaggerDamage, "Unbridled Fury"), new[] { "TrophyGoblinBruteBrosShaman" }));

            // Flat with the "Stamina" unit: 30 adds 30 max stamina directly.
            Register(new TrophyRite(TrophyId.FulingShaman, "TrophyGoblinShaman", "Totemic Endurance", "Fuling Shaman", "Plains",
                () => ModConfig.FulingShaman_MaxStamina.Value, "Stamina", "+{0} Max Stamina",
                Flat(CharacterStats.MaxStamina, "Totemic Endurance")));

            // Only the heavy proc chance comes from config; the 40% light figure is fixed in the
            // text, and no factory is given.
            Register(new TrophyRite(TrophyId.Growth, "TrophyGrowth", "Tar Coating", "Growth", "Plains",
                () => ModConfig.Growth_TarProcChanceHeavy.Value, "%", "{0}{1} Heavy / 40% Light Tar Proc Chance (8s)"));

            Register(new TrophyRite(TrophyId.Lox, "TrophyLox", "Laborer's Mettle", "Lox", "Plains",
                () => ModConfig.Lox_ToolStaminaEfficiency.Value, "%", "+{0}{1} Tool Stamina Efficiency",
                Increased(CharacterStats.ToolStaminaEfficiency, "Laborer's Mettle")));

            // Keyed by TrophyBjornUndead and has no modifier factory; the value only fills the
            // heal percentage in the text.
            Register(new TrophyRite(TrophyId.Vile, "TrophyBjornUndead", "Last Stand", "Vile", "Plains",
                () => ModConfig.Vile_HealPercent.Value, "%", "Survive Lethal Blow with {0}{1} Max HP (10m CD)"));

            // Ocean
            Register(new TrophyRite(TrophyId.Serpent, "TrophySerpent", "Leviathan Glide", "Serpent", "Ocean",
                () => ModConfig.Serpent_SwimSpeed.Value, "%", "+{0}{1} Swim Speed",
                Increased(CharacterStats.SwimSpeed, "Leviathan Glide")));

            // Mistlands
            Register(new TrophyRite(TrophyId.Hare, "TrophyHare", "Bunny's Hop", "Hare", "Mistlands",
                () => ModConfig.Hare_JumpStaminaEfficiency.Value, "%", "+{0}{1} Jump Stamina Efficiency",
                Increased(CharacterStats.JumpEfficiency, "Bunny's Hop")));

            Register(new TrophyRite(TrophyId.Gjall, "TrophyGjall", "Gjall's Inferno", "Gjall", "Mistlands",
                () => ModConfig.Gjall_ElementalMagicDamage.Value, "%", "+{0}{1} Elemental Magic Damage",
                Increased(CharacterStats.DamageElementalMagic, "Gjall's Inferno")));

            // Written inline instead of with Flat because the percentage must be scaled first: 5
            // becomes a flat 0.05 critical chance, where Flat would add 5.
            Register(new TrophyRite(TrophyId.Seeker, "TrophySeeker", "Razor Precision", "Seeker", "Mistlands",
                () => ModConfig.Seeker_CriticalStrikeChance.Value, "%", "+{0}{1} Critical Strike Chance", (p, val, owner) => new[] {
                    StatModifier.Flat(CharacterStats.CriticalStrikeChance, val * 0.01f, "Razor Precision", null, owner)
                }));

            // Its strength getter returns a constant 1 rather than a config entry, so the cooldown
            // value never changes with settings. No modifier factory is passed.
            Register(new TrophyRite(TrophyId.SeekerSoldier, "TrophySeekerBrute", "Carapace Ward", "Seeker Soldier", "Mistlands",
                () => 1f, "s", "-80% Damage on First Hit ({0}{1} CD)"));

            Register(new TrophyRite(TrophyId.Tick, "TrophyTick", "Spare Vitality", "Tick", "Mistlands",
                () => ModConfig.Tick_BloodMagicHealthEfficiency.Value, "%", "+{0}{1} Blood Magic Health Efficiency",
                Increased(CharacterStats.AttackHealthEfficiency, "Spare Vitality")));

            // Has no factory, so the experience bonus is read only through the strength getter.
            Register(new TrophyRite(TrophyId.Dvergr, "TrophyDvergr", "Dvergr's Wisdom", "Dvergr", "Mistlands",
                () => ModConfig.Dvergr_SkillXP.Value, "%", "+{0}{1} Skill Experience Gain"));

            // Ashlands
            Register(new TrophyRite(TrophyId.Asksvin, "TrophyAsksvin", "Cavalry Charge", "Asksvin", "Ashlands",
                () => ModConfig.Asksvin_MountSpeedAndEfficiency.Value, "%", "+{0}{1} Mount Speed & Efficiency", (p, val, owner) => new[] {
                    StatModifier.Increased(CharacterStats.RidingSpeed, val * 0.01f, "Cavalry Charge", null, owner),
                    StatModifier.Increased(CharacterStats.RidingStaminaEfficiency, val * 0.01f, "Cavalry Charge", null, owner)
                }));

            Register(new TrophyRite(TrophyId.BonemawSerpent, "TrophyBonemawSerpent", "Sea Drake's Wake", "Bonemaw Serpent", "Ashlands",
                () => ModConfig.BonemawSerpent_ShipSailSpeed.Value, "%", "+{0}{1} Ship Sailing Speed",
                Increased(CharacterStats.ShipSailSpeed, "Sea Drake's Wake")));

            // Flat with the "Eitr" unit: 40 adds 40 max eitr unscaled.
            Register(new TrophyRite(TrophyId.FallenValkyrie, "TrophyFallenValkyrie", "Valkyrie's Aether", "Fallen Valkyrie", "Ashlands",
                () => ModConfig.FallenValkyrie_MaxEitr.Value, "Eitr", "+{0} Max Eitr",
                Flat(CharacterStats.MaxEitr, "Valkyrie's Aether")));

            // Bow draw speed and crossbow reload speed each get val * 0.01, so 20 adds 0.2 to
            // both.
            Register(new TrophyRite(TrophyId.CharredMarksman, "TrophyCharredArcher", "Snapdraw", "Charred Marksman", "Ashlands",
                () => ModConfig.CharredMarksman_DrawAndReloadSpeed.Value, "%", "+{0}{1} Draw & Reload Speed", (p, val, owner) => new[] {
                    StatModifier.Increased(CharacterStats.BowDrawSpeed, val * 0.01f, "Snapdraw", null, owner),
                    StatModifier.Increased(CharacterStats.CrossbowReloadSpeed, val * 0.01f, "Snapdraw", null, owner)
                }));

            Register(new TrophyRite(TrophyId.Morgen, "TrophyMorgen", "Morgen's Cull", "Morgen", "Ashlands",
                () => ModConfig.Morgen_ExecuteDamage.Value, "%", "+{0}{1} Damage vs Low Health (<35% HP)",
                Increased(CharacterStats.DamageExecute, "Morgen's Cull")));

            Register(new TrophyRite(TrophyId.Volture, "TrophyVolture", "Wingshield", "Volture", "Ashlands",
                () => ModConfig.Volture_BlockStaminaEfficiency.Value, "%", "+{0}{1} Block Stamina Efficiency",
                Increased(CharacterStats.BlockStaminaEfficiency, "Wingshield")));

            // Clamped Resistance on elemental damage taken: 30 gives 0.7.
            Register(new TrophyRite(TrophyId.CharredWarlock, "TrophyCharredMage", "Cinder Shield", "Charred Warlock", "Ashlands",
                () => ModConfig.CharredWarlock_ElementalResistance.Value, "%", "-{0}{1} Elemental Damage Taken",
                Resistance(CharacterStats.ResistanceElemental, "Cinder Shield")));

            Register(new TrophyRite(TrophyId.CharredWarrior, "TrophyCharredMelee", "Juggernaut", "Charred Warrior", "Ashlands",
                () => ModConfig.CharredWarrior_TwoHandedDamage.Value, "%", "+{0}{1} 2-Handed Weapon Damage",
                Increased(CharacterStats.DamageTwoHanded, "Juggernaut")));

            // Deep North
            Register(new TrophyRite(TrophyId.Bear, "TrophyBjorn", "Ursine Ferocity", "Bear", "Deep North",
                () => ModConfig.Bear_BerserkDamage.Value, "%", "+{0}{1} Berserk Damage (<35% HP)",
                Increased(CharacterStats.DamageBerserk, "Ursine Ferocity")));

            Register(new TrophyRite(TrophyId.Seal, "TrophySeal", "Aquatic Endurance", "Seal", "Deep North",
                () => ModConfig.Seal_SwimStaminaEfficiency.Value, "%", "+{0}{1} Swim Stamina Efficiency",
                Increased(CharacterStats.SwimEfficiency, "Aquatic Endurance")));

            Register(new TrophyRite(TrophyId.Moose, "TrophyMoose", "Draft Hauler", "Moose", "Deep North",
                () => ModConfig.Moose_CartCargoEfficiency.Value, "%", "+{0}{1} Cart Cargo Efficiency",
                Increased(CharacterStats.CartWeightEfficiency, "Draft Hauler")));

            Register(new TrophyRite(TrophyId.Mole, "TrophyMole", "Subterranean Greed", "Mole", "Deep North",
                () => ModConfig.Mole_MiningYield.Value, "%", "+{0}{1} Mining Yield & Drop Rolls",
                Increased(CharacterStats.MiningYield, "Subterranean Greed")));

            // Flat on body armor: 10 adds 10 armor.
            Register(new TrophyRite(TrophyId.Barka, "TrophyBarka", "Frosted Hide", "Barka", "Deep North",
                () => ModConfig.Barka_BaseArmor.Value, "Armor", "+{0} Base Armor",
                Flat(CharacterStats.BodyArmor, "Frosted Hide")));

            // Like Growth, only the heavy chance is configurable, and no factory is passed.
            Register(new TrophyRite(TrophyId.FrostBlob, "TrophyBlob_Frost", "Numbing Touch", "Frost Blob", "Deep North",
                () => ModConfig.FrostBlob_ChillProcChanceHeavy.Value, "%", "{0}{1} Heavy / 40% Light Chill Attack Proc (8s)"));

            // Keyed by TrophyBlob_Lava, with an underscore, separate from TrophyBlob; both names
            // stay distinct keys.
            Register(new TrophyRite(TrophyId.LavaBlob, "TrophyBlob_Lava", "Furnace Core", "Lava Blob", "Deep North",
                () => ModConfig.LavaBlob_CookingYield.Value, "%", "+{0}{1} Cooking Extra Yield",
                Increased(CharacterStats.CookingYield, "Furnace Core")));

            Register(new TrophyRite(TrophyId.JotunnWarrior, "TrophyJotunWarrior", "Titan's Swat", "Jötunn Warrior", "Deep North",
                () => ModConfig.JotunnWarrior_KnockbackDealt.Value, "%", "+{0}{1} Knockback Force Dealt",
                Increased(CharacterStats.KnockbackDealt, "Titan's Swat")));

            Register(new TrophyRite(TrophyId.JotunnWitch, "TrophyJotunWitch", "Rime Weaver", "Jötunn Witch", "Deep North",
                () => ModConfig.JotunnWitch_EitrSpellEfficiency.Value, "%", "+{0}{1} Eitr Spell Efficiency",
                Increased(CharacterStats.AttackEitrEfficiency, "Rime Weaver")));

            // Hildir's Request
            Register(new TrophyRite(TrophyId.Brenna, "TrophySkeletonHildir", "Brenna's Pyre", "Brenna", "Hildir's Request",
                () => ModConfig.Brenna_FireballDamagePercent.Value, "%", "Crits/Sneak Hits trigger a Fireball Blast ({0}{1} AoE Fire)"));

            // Its prefab name with an underscore keeps it apart from the Cultist's alternate
            // TrophyCultistHildir.
            Register(new TrophyRite(TrophyId.Geirrhafa, "TrophyCultist_Hildir", "Mountain Prowler", "Geirrhafa", "Hildir's Request",
                () => ModConfig.Geirrhafa_DodgeStaminaEfficiency.Value, "%", "+{0}{1} Dodge Stamina Efficiency",
                Increased(CharacterStats.DodgeEfficiency, "Mountain Prowler")));

            // Applies the Resistance formula to both the physical and the elemental multipliers
            // from one value, so 20 gives 0.8 on each, clamped at zero above 100. Its prefab name
            // replaces Fuling Berserker's alternate of the same name.
            Register(new TrophyRite(TrophyId.Zil, "TrophyGoblinBruteBrosShaman", "Shamanic Aegis", "Zil", "Hildir's Request",
                () => ModConfig.Zil_DamageReduction.Value, "%", "+{0}{1} Physical & Elemental Damage Reduction", (p, val, owner) => new[] {
                    StatModifier.Multiplier(CharacterStats.ResistancePhysical, Math.Max(0f, 1f - (val * 0.01f)), "Shamanic Aegis", null, owner),
                    StatModifier.Multiplier(CharacterStats.ResistanceElemental, Math.Max(0f, 1f - (val * 0.01f)), "Shamanic Aegis", null, owner)
                }));

            // Keyed by TrophyGoblinBruteBrosBrute; Increased turns 15 into 0.15 stagger poise.
            Register(new TrophyRite(TrophyId.Steil, "TrophyGoblinBruteBrosBrute", "Unstoppable Poise", "Steil", "Hildir's Request",
                () => ModConfig.Steil_StaggerPoise.Value, "%", "+{0}{1} Stagger Poise Threshold",
                Increased(CharacterStats.StaggerResistance, "Unstoppable Poise")));
        }

        /// <summary>
        /// Public, so rites can be added after the built-in set. A repeated id or name replaces the
        /// stored rite without an error, because the indexer is used rather than Add.
        /// </summary>
        public static void Register(TrophyRite rite)
        {
            // If the new rite's prefab name already belongs to a different rite, that rite stays
            // in ById but loses this name entry in ByPrefab.
            ById[rite.Id] = rite;
            ByPrefab[rite.PrefabName] = rite;
            // Alternates are written after the main name, so an alternate equal to another rite's
            // main name takes that key too.
            foreach (string alt in rite.AlternatePrefabs)
            {
                // Null or empty alternates are skipped; a null key would make the dictionary
                // indexer throw ArgumentNullException.
                if (!string.IsNullOrEmpty(alt)) ByPrefab[alt] = rite;
            }
        }

        /// <summary>
        /// Lookups ignore case because of ByPrefab's comparer. A null prefabName makes TryGetValue
        /// throw ArgumentNullException rather than return false. On a miss, rite is null and the
        /// result is false.
        /// </summary>
        public static bool TryGetRite(string prefabName, out TrophyRite rite) => ByPrefab.TryGetValue(prefabName, out rite);
        /// <summary>
        /// Finds a rite by id even after later registrations have taken over its prefab names.
        /// </summary>
        public static bool TryGetRite(TrophyId id, out TrophyRite rite) => ById.TryGetValue(id, out rite);
        /// <summary>
        /// Returns the live value collection of ById, one rite per id. Registering a new id while
        /// this is being enumerated makes the enumeration throw InvalidOperationException.
        /// </summary>
        public static IEnumerable<TrophyRite> GetAllRites() => ById.Values;
    }
}
