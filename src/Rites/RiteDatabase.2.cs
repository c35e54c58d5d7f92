/*
 * Builds a fixed table of trophy rites once, in the static constructor, and serves lookups from
 * it. Each rite has a numeric value, a unit, a description format and, for most rites, a factory
 * that turns a value and an owner into one or more StatModifier instances. Four helper factories
 * cover the common shapes: flat bonus, increased percentage, output multiplier and incoming-damage
 * multiplier. Register writes every rite into two dictionaries that share the same instances, one
 * keyed by TrophyId and one keyed case-insensitively by prefab name, including alternate prefabs.
 * Callers then resolve a rite with TryGetRite by prefab or id, or enumerate the id table with
 * GetAllRites.
 */
using System;
using System.Collections.Generic;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    public static class RiteDatabase
    {
        /// <summary>
        /// Keyed by primary and alternate prefab names with ordinal, case-insensitive comparison,
        /// so "trophyboar" and "TrophyBoar" hit the same entry. Several keys can point to one rite,
        /// so this map can hold more entries than ById.
        /// </summary>
        private static readonly Dictionary<string, TrophyRite> ByPrefab =
            new Dictionary<string, TrophyRite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds one entry per TrophyId. It backs GetAllRites, so a rite with alternate prefabs
        /// still appears only once when all rites are enumerated.
        /// </summary>
        private static readonly Dictionary<TrophyId, TrophyRite> ById =
            new Dictionary<TrophyId, TrophyRite>();

        // --- Modifier Factory Helpers ---

        /// <summary>Flat additive value.</summary>
        private static RiteModifierFactory Flat(PhysicalStat stat, string label)
        {
            // The value goes through unscaled and the first lambda argument is ignored. For
            // example, Blob's 60 becomes a flat +60 on MaxHealth.
            return (p, val, owner) => new[] { StatModifier.Flat(stat, val, label, predicate: null, modifierOwner: owner) };
        }

        /// <summary>Percentage-based increase configured natively via StatModifier.Increased.</summary>
        private static RiteModifierFactory Increased(StatToken stat, string label, float factor = 0.01f)
        {
            // The value is scaled by factor before it becomes an increase. With the default 0.01,
            // a rite value of 50 becomes 0.5. Draugr passes factor 1, so its value of 2 stays 2.
            return (p, val, owner) => new[] { StatModifier.Increased(stat, val * factor, label, predicate: null, modifierOwner: owner) };
        }

        /// <summary>Percentage-based output multiplier configured natively via StatModifier.Multiplier.</summary>
        private static RiteModifierFactory Multiplier(BaseStatToken stat, string label, float factor = 0.01f)
        {
            // The scaled value is added to 1 to form the multiplier. Troll's 20 with factor 0.01
            // gives 1.2 on MeleeReach.
            return (p, val, owner) => new[] { StatModifier.Multiplier(stat, 1f + val * factor, label, predicate: null, modifierOwner: owner) };
        }

        /// <summary>Percentage-based incoming damage multiplier configured natively via StatModifier.Multiplier.</summary>
        private static RiteModifierFactory Resistance(ResistanceStat stat, string label, float factor = 0.01f)
        {
            // The multiplier is 1 minus the scaled value, clamped at 0 so it never goes negative.
            // Ghost's 25 gives 0.75. A value of 150 would give -0.5, which is clamped to 0.
            return (p, val, owner) => new[] { StatModifier.Multiplier(stat, Math.Max(0f, 1f - val * factor), label, predicate: null, modifierOwner: owner) };
        }

        /// <summary>
        /// Runs once, before the first access to any member of the class. Registration order
        /// matters because later calls overwrite earlier prefab keys. Skeleton lists
        /// "TrophySkeletonHildir" as an alternate, but Brenna registers that name as its primary
        /// prefab further down. As a result, a prefab lookup of "TrophySkeletonHildir" returns
        /// Brenna.
        /// </summary>
        static RiteDatabase()
        {
            // --- Meadows ---
            Register(new TrophyRite(TrophyId.Boar, "TrophyBoar", "Gluttonous Digestion", "Boar", "Meadows", 50f, "%", "+{0}{1} Food Duration",
                Increased(CharacterStats.FoodDurationMultiplier, "Gluttonous Digestion", 0.01f)));
            Register(new TrophyRite(TrophyId.Deer, "TrophyDeer", "Stag's Stride", "Deer", "Meadows", 60f, "%", "+{0}{1} Stamina Regeneration Rate",
                Increased(CharacterStats.StaminaRegen, "Stag's Stride", 0.01f)));
            // Unlike most entries, this description format has no leading "+". The value and unit
            // arguments come just before it.
            Register(new TrophyRite(TrophyId.Neck, "TrophyNeck", "Forager's Eye", "Neck", "Meadows", 25f, "%", "{0}{1} Double Gather Chance",
                Increased(CharacterStats.ForagingYield, "Forager's Eye", 0.01f)));

            // --- Black Forest ---
            Register(new TrophyRite(TrophyId.Greydwarf, "TrophyGreydwarf", "Timberjack", "Greydwarf", "Black Forest", 40f, "%", "+{0}{1} Wood Chopping Damage",
                Increased(CharacterStats.DamageChop, "Timberjack", 0.01f)));
            Register(new TrophyRite(TrophyId.GreydwarfBrute, "TrophyGreydwarfBrute", "Brute Force", "Greydwarf Brute", "Black Forest", 30f, "%", "+{0}{1} Blunt Damage Dealt",
                Increased(CharacterStats.DamageBlunt, "Brute Force", 0.01f)));
            Register(new TrophyRite(TrophyId.GreydwarfShaman, "TrophyGreydwarfShaman", "Regrowth", "Greydwarf Shaman", "Black Forest", 50f, "%", "+{0}{1} Health Regeneration",
                Increased(CharacterStats.HealthRegen, "Regrowth", 0.01f)));
            Register(new TrophyRite(TrophyId.Skeleton, "TrophySkeleton", "Deadeye", "Skeleton", "Black Forest", 30f, "%", "+{0}{1} Ranged Damage Dealt",
                Increased(CharacterStats.DamageRanged, "Deadeye", 0.01f), "TrophySkeletonHildir"));
            Register(new TrophyRite(TrophyId.RancidRemains, "TrophySkeletonPoison", "Festering Touch", "Rancid Remains", "Black Forest", 40f, "%", "+{0}{1} Physical Hit as Poison DoT (5s)",
                Increased(CharacterStats.DamagePoison, "Festering Touch", 0.01f)));
            // The primary prefab is "TrophyFrostTroll" and "TrophyForestTroll" is added as an
            // alternate, so both resolve to the Troll rite. Multiplier is used here rather than
            // Increased, giving a reach factor of 1.2 at value 20.
            Register(new TrophyRite(TrophyId.Troll, "TrophyFrostTroll", "Giant's Reach", "Troll", "Black Forest", 20f, "%", "+{0}{1} Melee Reach",
                Multiplier(CharacterStats.MeleeReach, "Giant's Reach", 0.01f), "TrophyForestTroll"));
            Register(new TrophyRite(TrophyId.Ghost, "TrophyGhost", "Ethereal Form", "Ghost", "Black Forest", 25f, "%", "-{0}{1} Physical Damage Taken",
                Resistance(CharacterStats.ResistancePhysical, "Ethereal Form", 0.01f)));

            // --- Swamp ---
            Register(new TrophyRite(TrophyId.Abomination, "TrophyAbomination", "Ancient Slumber", "Abomination", "Swamp", 1f, "m", "+{0}{1} Rested Duration per Comfort Level"));
            // Flat rites pass "HP", "Stamina", "Eitr" or "Armor" as the unit, and their format
            // strings use only {0}.
            Register(new TrophyRite(TrophyId.Blob, "TrophyBlob", "Gelatinous", "Blob", "Swamp", 60f, "HP", "+{0} Max Health",
                Flat(CharacterStats.MaxHealth, "Gelatinous")));
            // Factor 1 means the value is applied as-is rather than as a percentage: 2 becomes an
            // increase of 2 on DamageSneak. "TrophyDraugrFem" maps to this rite as well.
            Register(new TrophyRite(TrophyId.Draugr, "TrophyDraugr", "Ambush", "Draugr", "Swamp", 2f, "x", "+{0}x Sneak Attack Multiplier",
                Increased(CharacterStats.DamageSneak, "Ambush", 1f), "TrophyDraugrFem"));
            Register(new TrophyRite(TrophyId.DraugrElite, "TrophyDraugrElite", "Warrior's Edge", "Draugr Elite", "Swamp", 30f, "%", "+{0}{1} Slashing Damage Dealt",
                Increased(CharacterStats.DamageSlashing, "Warrior's Edge", 0.01f)));
            Register(new TrophyRite(TrophyId.Leech, "TrophyLeech", "Sanguine Harvest", "Leech", "Swamp", 6f, "HP", "+{0} HP on Kill",
                Flat(CharacterStats.HealthOnKill, "Sanguine Harvest")));
            Register(new TrophyRite(TrophyId.Surtling, "TrophySurtling", "Fireward", "Surtling", "Swamp", 30f, "%", "-{0}{1} Fire Damage Taken",
                Resistance(CharacterStats.ResistanceFire, "Fireward", 0.01f)));
            // Builds two modifiers from one value. Fall damage uses 1 - val*0.01, clamped at 0, so
            // 90 gives 0.1. Jump height is scaled against the base value of 90, so 90 gives 0.5
            // and 45 gives 0.25.
            Register(new TrophyRite(TrophyId.Wraith, "TrophyWraith", "Gliding Shroud", "Wraith", "Swamp", 90f, "%", "-{0}{1} Fall Damage & +50% Jump Height",
                (p, val, owner) => new[]
                {
                    StatModifier.Multiplier(CharacterStats.ResistanceFall, Math.Max(0f, 1f - val * 0.01f), "Gliding Shroud", predicate: null, modifierOwner: owner),
                    StatModifier.Increased(CharacterStats.JumpHeight, 0.5f * (val / 90f), "Gliding Shroud", predicate: null, modifierOwner: owner)
                }));

            // --- Mountains ---
            Register(new TrophyRite(TrophyId.Bat, "TrophyBat", "Nocturnal Hunter", "Bat", "Mountains", 35f, "%", "+{0}{1} Damage at Night",
                Increased(CharacterStats.DamageAtNight, "Nocturnal Hunter", 0.01f)));
            Register(new TrophyRite(TrophyId.Cultist, "TrophyCultist", "Inner Flame", "Cultist", "Mountains", 70f, "%", "+{0}{1} Eitr Regeneration",
                Increased(CharacterStats.EitrRegen, "Inner Flame", 0.01f), "TrophyCultistHildir"));
            Register(new TrophyRite(TrophyId.Drake, "TrophyHatchling", "Frostveil", "Drake", "Mountains", 30f, "%", "-{0}{1} Frost Damage Taken",
                Resistance(CharacterStats.ResistanceFrost, "Frostveil", 0.01f)));
            // This entry passes no modifier factory, so this table produces no StatModifier for
            // it. Abomination, Growth, Vile, Seeker Soldier, Dvergr, Frost Blob and Brenna are
            // registered the same way.
            Register(new TrophyRite(TrophyId.Fenring, "TrophyFenring", "Predator's Rush", "Fenring", "Mountains", 35f, "%", "+{0}{1} Move Speed for 4s on Hit"));
            Register(new TrophyRite(TrophyId.StoneGolem, "TrophySGolem", "Crag Shatter", "Stone Golem", "Mountains", 40f, "%", "+{0}{1} Pickaxe Damage to Stone & Ore",
                Increased(CharacterStats.DamagePickaxe, "Crag Shatter", 0.01f)));
            Register(new TrophyRite(TrophyId.Ulv, "TrophyUlv", "Feral Haste", "Ulv", "Mountains", 15f, "%", "+{0}{1} Melee Attack Swing Speed",
                Increased(CharacterStats.AttackSpeed, "Feral Haste", 0.01f)));
            // One percentage feeds two stats: 20 becomes a 0.2 increase on both JogSpeed and
            // RunSpeed.
            Register(new TrophyRite(TrophyId.Wolf, "TrophyWolf", "Pack Pace", "Wolf", "Mountains", 20f, "%", "+{0}{1} Movement Speed",
                (p, val, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.JogSpeed, val * 0.01f, "Pack Pace", predicate: null, modifierOwner: owner),
                    StatModifier.Increased(CharacterStats.RunSpeed, val * 0.01f, "Pack Pace", predicate: null, modifierOwner: owner)
                }));

            // --- Plains ---
            Register(new TrophyRite(TrophyId.Deathsquito, "TrophyDeathSquito", "Needle Sting", "Deathsquito", "Plains", 30f, "%", "+{0}{1} Piercing Damage Dealt",
                Increased(CharacterStats.DamagePiercing, "Needle Sting", 0.01f)));
            Register(new TrophyRite(TrophyId.Fuling, "TrophyGoblin", "Opportunist", "Fuling", "Plains", 50f, "%", "+{0}{1} Damage vs Staggered Targets",
                Increased(CharacterStats.DamageAgainstStaggered, "Opportunist", 0.01f)));
            // Its alternate "TrophyGoblinBruteBrosShaman" is later registered as Zil's primary
            // prefab. That later call replaces this mapping in ByPrefab, while the id lookup for
            // FulingBerserker is unaffected.
            Register(new TrophyRite(TrophyId.FulingBerserker, "TrophyGoblinBrute", "Unbridled Fury", "Fuling Berserker", "Plains", 40f, "%", "+{0}{1} Stagger Buildup Dealt",
                Increased(CharacterStats.StaggerDamage, "Unbridled Fury", 0.01f), "TrophyGoblinBruteBrosShaman"));
            Register(new TrophyRite(TrophyId.FulingShaman, "TrophyGoblinShaman", "Totemic Endurance", "Fuling Shaman", "Plains", 60f, "Stamina", "+{0} Max Stamina",
                Flat(CharacterStats.MaxStamina, "Totemic Endurance")));
            Register(new TrophyRite(TrophyId.Growth, "TrophyGrowth", "Tar Coating", "Growth", "Plains", 75f, "%", "{0}{1} Heavy / 40% Light Tar Proc Chance (8s)"));
            Register(new TrophyRite(TrophyId.Lox, "TrophyLox", "Laborer's Mettle", "Lox", "Plains", 100f, "%", "+{0}{1} Tool Stamina Efficiency",
                Increased(CharacterStats.ToolStaminaEfficiency, "Laborer's Mettle", 0.01f)));
            Register(new TrophyRite(TrophyId.Vile, "TrophyBjornUndead", "Last Stand", "Vile", "Plains", 35f, "%", "Survive Lethal Blow with {0}{1} Max HP (10m CD)"));

            // --- Ocean ---
            Register(new TrophyRite(TrophyId.Serpent, "TrophySerpent", "Leviathan Glide", "Serpent", "Ocean", 100f, "%", "+{0}{1} Swim Speed",
                Increased(CharacterStats.SwimSpeed, "Leviathan Glide", 0.01f)));

            // --- Mistlands ---
            Register(new TrophyRite(TrophyId.Hare, "TrophyHare", "Bunny's Hop", "Hare", "Mistlands", 100f, "%", "+{0}{1} Jump Stamina Efficiency",
                Increased(CharacterStats.JumpEfficiency, "Bunny's Hop", 0.01f)));
            Register(new TrophyRite(TrophyId.Gjall, "TrophyGjall", "Gjall's Inferno", "Gjall", "Mistlands", 30f, "%", "+{0}{1} Elemental Magic Damage",
                Increased(CharacterStats.DamageElementalMagic, "Gjall's Inferno", 0.01f)));
            // Uses StatModifier.Flat with the value scaled by 0.01, rather than the Flat helper,
            // which does not scale. So 25 adds 0.25 to CriticalStrikeChance.
            Register(new TrophyRite(TrophyId.Seeker, "TrophySeeker", "Razor Precision", "Seeker", "Mistlands", 25f, "%", "+{0}{1} Critical Strike Chance",
                (p, val, owner) => new[] { StatModifier.Flat(CharacterStats.CriticalStrikeChance, val * 0.01f, "Razor Precision", predicate: null, modifierOwner: owner) }));
            Register(new TrophyRite(TrophyId.SeekerSoldier, "TrophySeekerBrute", "Carapace Ward", "Seeker Soldier", "Mistlands", 1f, "s", "-80% Damage on First Hit ({0}{1} CD)"));
            Register(new TrophyRite(TrophyId.Tick, "TrophyTick", "Spare Vitality", "Tick", "Mistlands", 50f, "%", "+{0}{1} Blood Magic Health Efficiency",
                Increased(CharacterStats.AttackHealthEfficiency, "Spare Vitality", 0.01f)));
            Register(new TrophyRite(TrophyId.Dvergr, "TrophyDvergr", "Dvergr's Wisdom", "Dvergr", "Mistlands", 50f, "%", "+{0}{1} Skill Experience Gain"));

            // --- Ashlands ---
            Register(new TrophyRite(TrophyId.Asksvin, "TrophyAsksvin", "Cavalry Charge", "Asksvin", "Ashlands", 40f, "%", "+{0}{1} Mount Speed & Efficiency",
                (p, val, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.RidingSpeed, val * 0.01f, "Cavalry Charge", predicate: null, modifierOwner: owner),
                    StatModifier.Increased(CharacterStats.RidingStaminaEfficiency, val * 0.01f, "Cavalry Charge", predicate: null, modifierOwner: owner)
                }));
            Register(new TrophyRite(TrophyId.BonemawSerpent, "TrophyBonemawSerpent", "Sea Drake's Wake", "Bonemaw Serpent", "Ashlands", 45f, "%", "+{0}{1} Ship Sailing Speed",
                Increased(CharacterStats.ShipSailSpeed, "Sea Drake's Wake", 0.01f)));
            Register(new TrophyRite(TrophyId.FallenValkyrie, "TrophyFallenValkyrie", "Valkyrie's Aether", "Fallen Valkyrie", "Ashlands", 60f, "Eitr", "+{0} Max Eitr",
                Flat(CharacterStats.MaxEitr, "Valkyrie's Aether")));
            // The same scaled value goes to both ranged stats: 45 becomes 0.45 on BowDrawSpeed and
            // on CrossbowReloadSpeed.
            Register(new TrophyRite(TrophyId.CharredMarksman, "TrophyCharredArcher", "Snapdraw", "Charred Marksman", "Ashlands", 45f, "%", "+{0}{1} Draw & Reload Speed",
                (p, val, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.BowDrawSpeed, val * 0.01f, "Snapdraw", predicate: null, modifierOwner: owner),
                    StatModifier.Increased(CharacterStats.CrossbowReloadSpeed, val * 0.01f, "Snapdraw", predicate: null, modifierOwner: owner)
                }));
            Register(new TrophyRite(TrophyId.Morgen, "TrophyMorgen", "Morgen's Cull", "Morgen", "Ashlands", 50f, "%", "+{0}{1} Damage vs Low Health (<35% HP)",
                Increased(CharacterStats.DamageExecute, "Morgen's Cull", 0.01f)));
            Register(new TrophyRite(TrophyId.Volture, "TrophyVolture", "Wingshield", "Volture", "Ashlands", 75f, "%", "+{0}{1} Block Stamina Efficiency",
                Increased(CharacterStats.BlockStaminaEfficiency, "Wingshield", 0.01f)));
            Register(new TrophyRite(TrophyId.CharredWarlock, "TrophyCharredMage", "Cinder Shield", "Charred Warlock", "Ashlands", 20f, "%", "-{0}{1} Elemental Damage Taken",
                Resistance(CharacterStats.ResistanceElemental, "Cinder Shield", 0.01f)));
            Register(new TrophyRite(TrophyId.CharredWarrior, "TrophyCharredMelee", "Juggernaut", "Charred Warrior", "Ashlands", 25f, "%", "+{0}{1} 2-Handed Weapon Damage",
                Increased(CharacterStats.DamageTwoHanded, "Juggernaut", 0.01f)));

            // --- Deep North ---
            Register(new TrophyRite(TrophyId.Bear, "TrophyBjorn", "Ursine Ferocity", "Bear", "Deep North", 50f, "%", "+{0}{1} Berserk Damage (<35% HP)",
                Increased(CharacterStats.DamageBerserk, "Ursine Ferocity", 0.01f)));
            Register(new TrophyRite(TrophyId.Seal, "TrophySeal", "Aquatic Endurance", "Seal", "Deep North", 100f, "%", "+{0}{1} Swim Stamina Efficiency",
                Increased(CharacterStats.SwimEfficiency, "Aquatic Endurance", 0.01f)));
            Register(new TrophyRite(TrophyId.Moose, "TrophyMoose", "Draft Hauler", "Moose", "Deep North", 75f, "%", "+{0}{1} Cart Cargo Efficiency",
                Increased(CharacterStats.CartWeightEfficiency, "Draft Hauler", 0.01f)));
            Register(new TrophyRite(TrophyId.Mole, "TrophyMole", "Subterranean Greed", "Mole", "Deep North", 30f, "%", "+{0}{1} Mining Yield & Drop Rolls",
                Increased(CharacterStats.MiningYield, "Subterranean Greed", 0.01f)));
            Register(new TrophyRite(TrophyId.Barka, "TrophyBarka", "Frosted Hide", "Barka", "Deep North", 25f, "Armor", "+{0} Base Armor",
                Flat(CharacterStats.BodyArmor, "Frosted Hide")));
            Register(new TrophyRite(TrophyId.FrostBlob, "TrophyBlob_Frost", "Numbing Touch", "Frost Blob", "Deep North", 75f, "%", "{0}{1} Heavy / 40% Light Chill Attack Proc (8s)"));
            Register(new TrophyRite(TrophyId.LavaBlob, "TrophyBlob_Lava", "Furnace Core", "Lava Blob", "Deep North", 25f, "%", "+{0}{1} Cooking Extra Yield",
                Increased(CharacterStats.CookingYield, "Furnace Core", 0.01f)));
            Register(new TrophyRite(TrophyId.JotunnWarrior, "TrophyJotunWarrior", "Titan's Swat", "Jötunn Warrior", "Deep North", 60f, "%", "+{0}{1} Knockback Force Dealt",
                Increased(CharacterStats.KnockbackDealt, "Titan's Swat", 0.01f)));
            Register(new TrophyRite(TrophyId.JotunnWitch, "TrophyJotunWitch", "Rime Weaver", "Jötunn Witch", "Deep North", 35f, "%", "+{0}{1} Eitr Spell Efficiency",
                Increased(CharacterStats.AttackEitrEfficiency, "Rime Weaver", 0.01f)));

            // --- Hildir's Content ---
            Register(new TrophyRite(TrophyId.Brenna, "TrophySkeletonHildir", "Brenna's Pyre", "Brenna", "Hildir's Request", 35f, "%", "Crits/Sneak Hits trigger a Fireball Blast ({0}{1} AoE Fire)"));
            // The prefab "TrophyCultist_Hildir" differs from Cultist's alternate
            // "TrophyCultistHildir". Both keys therefore exist side by side, each pointing to its
            // own rite.
            Register(new TrophyRite(TrophyId.Geirrhafa, "TrophyCultist_Hildir", "Mountain Prowler", "Geirrhafa", "Hildir's Request", 35f, "%", "+{0}{1} Dodge Stamina Efficiency",
                Increased(CharacterStats.DodgeEfficiency, "Mountain Prowler", 0.01f)));
            // Both resistances get the same clamped multiplier: 12 gives 0.88 on physical and on
            // elemental damage. Registering "TrophyGoblinBruteBrosShaman" here takes that prefab
            // key over from Fuling Berserker.
            Register(new TrophyRite(TrophyId.Zil, "TrophyGoblinBruteBrosShaman", "Shamanic Aegis", "Zil", "Hildir's Request", 12f, "%", "+{0}{1} Physical & Elemental Damage Reduction",
                (p, val, owner) => new[]
                {
                    StatModifier.Multiplier(CharacterStats.ResistancePhysical, Math.Max(0f, 1f - val * 0.01f), "Shamanic Aegis", predicate: null, modifierOwner: owner),
                    StatModifier.Multiplier(CharacterStats.ResistanceElemental, Math.Max(0f, 1f - val * 0.01f), "Shamanic Aegis", predicate: null, modifierOwner: owner)
                }));
            Register(new TrophyRite(TrophyId.Steil, "TrophyGoblinBruteBrosBrute", "Unstoppable Poise", "Steil", "Hildir's Request", 75f, "%", "+{0}{1} Stagger Poise Threshold",
                Increased(CharacterStats.StaggerResistance, "Unstoppable Poise", 0.01f)));
        }

        /// <summary>
        /// Writes the rite under its id, its primary prefab and each alternate, overwriting any
        /// existing entry for those keys. Registering a second rite with an existing id replaces it
        /// in ById and GetAllRites. Any prefab keys the old rite held but the new one does not
        /// still point to the old rite.
        /// </summary>
        public static void Register(TrophyRite rite)
        {
            ById[rite.Id] = rite;
            ByPrefab[rite.PrefabName] = rite;
            foreach (string alt in rite.AlternatePrefabs)
            {
                // Null or empty alternates are skipped, so no rite is ever stored under an empty
                // prefab key.
                if (!string.IsNullOrEmpty(alt)) ByPrefab[alt] = rite;
            }
        }

        /// <summary>
        /// The lookup is case-insensitive and returns false with rite set to null on a miss. A null
        /// prefabName makes Dictionary.TryGetValue throw ArgumentNullException rather than return
        /// false.
        /// </summary>
        public static bool TryGetRite(string prefabName, out TrophyRite rite)
        {
            return ByPrefab.TryGetValue(prefabName, out rite);
        }

        /// <summary>
        /// On a miss, this returns false and rite is null. Prefab overrides between rites do not
        /// affect this lookup, so every registered id still resolves to its own rite.
        /// </summary>
        public static bool TryGetRite(TrophyId id, out TrophyRite rite)
        {
            return ById.TryGetValue(id, out rite);
        }

        public static IEnumerable<TrophyRite> GetAllRites()
        {
            // Returns the live value collection of ById, not a copy. Later Register calls show up
            // in it, and calling Register while it is being enumerated makes the enumeration throw
            // InvalidOperationException. The Dictionary contract does not guarantee that
            // enumeration follows registration order.
            return ById.Values;
        }
    }
}
