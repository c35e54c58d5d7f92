/*
 * Builds a fixed table of trophy collections the first time the class is touched, then answers
 * lookups against it. The static constructor passes each collection to Register, which files it
 * under its own id and under every member trophy. A caller can therefore go from one worn trophy
 * to its collection, and from there to the tier descriptions and modifier factories. Those
 * descriptions and factories are lambdas that read the configuration values each time they run,
 * not when the table is built. IsNearTree is a separate physics query that one tier's condition
 * calls with the character's position.
 */
using System.Collections.Generic;
using RestedRites.Configuration;
using UnityEngine;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    /// <summary>
    /// All state lives in the two dictionaries below. The static constructor fills them through the
    /// private Register, and they are only read after that, so the table stays the same for the
    /// life of the process. Modifier conditions are lambdas on the character, for example: the
    /// Pioneers 2-piece holds only for a Player whose total inventory weight is under max carry
    /// weight times threshold * 0.01, so with a 300 maximum and a setting of 50, under 150. The
    /// Beastmasters 2-piece needs squared velocity under 0.05, which is a speed below about 0.22.
    /// </summary>
    public static class SetDatabase
    {
        /// <summary>
        /// This is the primary index, with one entry per collection. Register writes to it through
        /// the indexer, so a second registration under the same id replaces the first instead of
        /// throwing as Add would. Its Values collection is what GetAllSets returns.
        /// </summary>
        private static readonly Dictionary<SetId, TrophySet> SetsById = new Dictionary<SetId, TrophySet>();
        /// <summary>
        /// This is the reverse index from a single trophy to the collection that lists it, and each
        /// trophy maps to one collection only. If two collections listed the same trophy, the one
        /// registered later would win here while both stayed in SetsById. In the current table each
        /// member trophy appears in exactly one collection.
        /// </summary>
        private static readonly Dictionary<TrophyId, TrophySet> SetByTrophy = new Dictionary<TrophyId, TrophySet>();

        /// <summary>
        /// Returns true when any collider within radius of pos belongs to a TreeBase or TreeLog
        /// hierarchy. The Children of the Forest 3-piece condition calls it with the character's
        /// transform position and the configured radius, which is read again on every call. It
        /// returns at the first match and returns false when nothing qualifies, including when the
        /// sphere touches no colliders at all.
        /// </summary>
        public static bool IsNearTree(Vector3 pos, float radius)
        {
            // OverlapSphere is called without a layer mask, so colliders on every layer are
            // tested. It returns a new array each call.
            Collider[] colliders = Physics.OverlapSphere(pos, radius);
            // The hits are checked in array order and the loop stops at the first qualifying one.
            // The amount of work therefore depends on how many unrelated colliders come before a
            // tree.
            foreach (Collider c in colliders)
            {
                // Unity's overloaded equality makes a destroyed object compare equal to null. Such
                // a collider is skipped before GetComponentInParent is called on it.
                if (c != null)
                {
                    // GetComponentInParent looks on the collider's own object and then up its
                    // parents, so a collider on a child object still counts. The TreeLog lookup
                    // runs only when no TreeBase was found, because || short-circuits.
                    if (c.GetComponentInParent<TreeBase>() != null || c.GetComponentInParent<TreeLog>() != null)
                    {
                        // One match settles the answer, so the remaining colliders are not
                        // examined.
                        return true;
                    }
                }
            }
            // Reached when the array is empty or no collider has a TreeBase or TreeLog on itself
            // or a parent.
            return false;
        }

        /// <summary>
        /// Runs once, before the first use of any SetDatabase member and after the two dictionary
        /// initializers. Each TrophySet gets an id, a name and its members, then a description
        /// lambda and a modifier factory for the 2-, 3- and 4-piece tiers in that order; null marks
        /// a missing part. Percent settings become fractions, so 15 gives 0.15. Damage-taken tiers
        /// use Multiplier with Mathf.Max(0, 1 - v * 0.01): 20 gives 0.8, and 150 clamps to 0. The
        /// Draugr 3-piece text divides the configured cooldown by the Vile cooldown, or by 600 when
        /// that is 0.01 or less: 300 over 600 reads 50% and 5m.
        /// </summary>
        static SetDatabase()
        {
            // 1. Pioneers of the Wilds
            Register(new TrophySet(
                SetId.PioneersOfTheWilds,
                "Pioneers of the Wilds",
                new[] { TrophyId.Boar, TrophyId.Deer, TrophyId.Neck, TrophyId.Hare },
                () => $"+{ModConfig.Set_Pioneers_2pc_SprintEfficiency.Value:0}% Sprint Stamina Efficiency when carry weight is below {ModConfig.Set_Pioneers_2pc_WeightThreshold.Value:0}%",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.SprintEfficiency, ModConfig.Set_Pioneers_2pc_SprintEfficiency.Value * 0.01f, "Pioneers of the Wilds (2pc)", 
                        c => c is Player p && p.GetInventory().GetTotalWeight() < p.GetMaxCarryWeight() * (ModConfig.Set_Pioneers_2pc_WeightThreshold.Value * 0.01f), owner)
                },
                () => $"+{ModConfig.Set_Pioneers_3pc_ForagingYield.Value:0}% Double gather & drop roll yield",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.ForagingYield, ModConfig.Set_Pioneers_3pc_ForagingYield.Value * 0.01f, "Pioneers of the Wilds (3pc)", null, owner)
                },
                () => $"+{ModConfig.Set_Pioneers_4pc_MoveSpeed.Value:0}% Movement Speed",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.JogSpeed, ModConfig.Set_Pioneers_4pc_MoveSpeed.Value * 0.01f, "Pioneers of the Wilds (4pc)", null, owner),
                    StatModifier.Increased(CharacterStats.RunSpeed, ModConfig.Set_Pioneers_4pc_MoveSpeed.Value * 0.01f, "Pioneers of the Wilds (4pc)", null, owner)
                }
            ));

            // 2. The Restless Barrow
            Register(new TrophySet(
                SetId.TheRestlessBarrow,
                "The Restless Barrow",
                new[] { TrophyId.Skeleton, TrophyId.RancidRemains, TrophyId.Ghost, TrophyId.Wraith },
                () => $"-{ModConfig.Set_RestlessBarrow_2pc_PierceResistance.Value:0}% Piercing damage taken",
                (player, owner) => new[]
                {
                    StatModifier.Multiplier(CharacterStats.ResistancePiercing, Mathf.Max(0f, 1f - ModConfig.Set_RestlessBarrow_2pc_PierceResistance.Value * 0.01f), "The Restless Barrow (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_RestlessBarrow_3pc_SneakMultiplier.Value:0.#}x Sneak attack damage multiplier",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamageSneak, ModConfig.Set_RestlessBarrow_3pc_SneakMultiplier.Value, "The Restless Barrow (3pc)", null, owner)
                },
                () => $"+{ModConfig.Set_RestlessBarrow_4pc_CrouchSpeed.Value:0}% Sneak movement speed & +{ModConfig.Set_RestlessBarrow_4pc_SneakEfficiency.Value:0}% Sneak Stamina Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.CrouchSpeed, ModConfig.Set_RestlessBarrow_4pc_CrouchSpeed.Value * 0.01f, "The Restless Barrow (4pc)", null, owner),
                    StatModifier.Increased(CharacterStats.SneakEfficiency, ModConfig.Set_RestlessBarrow_4pc_SneakEfficiency.Value * 0.01f, "The Restless Barrow (4pc)", null, owner)
                }
            ));

            // 3. The Earthshakers
            Register(new TrophySet(
                SetId.TheEarthshakers,
                "The Earthshakers",
                new[] { TrophyId.Troll, TrophyId.StoneGolem, TrophyId.Morgen, TrophyId.JotunnWarrior },
                () => $"+{ModConfig.Set_Earthshakers_2pc_PickaxeDamage.Value:0}% Pickaxe damage to rocks, ore deposits, and barriers",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamagePickaxe, ModConfig.Set_Earthshakers_2pc_PickaxeDamage.Value * 0.01f, "The Earthshakers (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_Earthshakers_3pc_Knockback.Value:0}% Knockback force dealt & +{ModConfig.Set_Earthshakers_3pc_StaggerDamage.Value:0}% stagger power",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.KnockbackDealt, ModConfig.Set_Earthshakers_3pc_Knockback.Value * 0.01f, "The Earthshakers (3pc)", null, owner),
                    StatModifier.Increased(CharacterStats.StaggerDamage, ModConfig.Set_Earthshakers_3pc_StaggerDamage.Value * 0.01f, "The Earthshakers (3pc)", null, owner)
                },
                () => $"+{ModConfig.Set_Earthshakers_4pc_CleaveEfficiency.Value:0}% Multi-target cleave damage efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.CleaveEfficiency, ModConfig.Set_Earthshakers_4pc_CleaveEfficiency.Value * 0.01f, "The Earthshakers (4pc)", null, owner)
                }
            ));

            // 4. The Plains Tribe
            Register(new TrophySet(
                SetId.ThePlainsTribe,
                "The Plains Tribe",
                new[] { TrophyId.Fuling, TrophyId.Surtling, TrophyId.Wolf, TrophyId.Growth },
                () => $"+{ModConfig.Set_PlainsTribe_2pc_DamageVsAfflicted.Value:0}% Damage vs tarred, slowed, or staggered enemies",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamageAgainstAfflicted, ModConfig.Set_PlainsTribe_2pc_DamageVsAfflicted.Value * 0.01f, "The Plains Tribe (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_PlainsTribe_3pc_MaxStamina.Value:0} Max Stamina & +{ModConfig.Set_PlainsTribe_3pc_DodgeEfficiency.Value:0}% Dodge Stamina Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Flat(CharacterStats.MaxStamina, ModConfig.Set_PlainsTribe_3pc_MaxStamina.Value, "The Plains Tribe (3pc)", null, owner),
                    StatModifier.Increased(CharacterStats.DodgeEfficiency, ModConfig.Set_PlainsTribe_3pc_DodgeEfficiency.Value * 0.01f, "The Plains Tribe (3pc)", null, owner)
                },
                () => $"Adds +{ModConfig.Set_PlainsTribe_4pc_FireDamagePercent.Value:0}% Fire damage to all physical damage dealt",
                null
            ));

            // 5. Beastmasters of the Hearth
            Register(new TrophySet(
                SetId.BeastmastersOfTheHearth,
                "Beastmasters of the Hearth",
                new[] { TrophyId.Lox, TrophyId.Asksvin, TrophyId.Bear, TrophyId.Moose },
                () => $"+{ModConfig.Set_Beastmasters_2pc_StillStaminaRegen.Value:0}% Stamina regeneration while standing completely still",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.StaminaRegen, ModConfig.Set_Beastmasters_2pc_StillStaminaRegen.Value * 0.01f, "Beastmasters of the Hearth (2pc)", c => c.GetVelocity().sqrMagnitude < 0.05f, owner)
                },
                () => $"+{ModConfig.Set_Beastmasters_3pc_CartEfficiency.Value:0}% Cart Cargo Efficiency & +{ModConfig.Set_Beastmasters_3pc_ToolEfficiency.Value:0}% Tool Stamina Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.CartWeightEfficiency, ModConfig.Set_Beastmasters_3pc_CartEfficiency.Value * 0.01f, "Beastmasters of the Hearth (3pc)", null, owner),
                    StatModifier.Increased(CharacterStats.ToolStaminaEfficiency, ModConfig.Set_Beastmasters_3pc_ToolEfficiency.Value * 0.01f, "Beastmasters of the Hearth (3pc)", null, owner)
                },
                () => $"+{ModConfig.Set_Beastmasters_4pc_MountEfficiency.Value:0}% Mount Stamina Efficiency and +{ModConfig.Set_Beastmasters_4pc_MountSpeed.Value:0}% Mount Speed",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.RidingStaminaEfficiency, ModConfig.Set_Beastmasters_4pc_MountEfficiency.Value * 0.01f, "Beastmasters of the Hearth (4pc)", null, owner),
                    StatModifier.Increased(CharacterStats.RidingSpeed, ModConfig.Set_Beastmasters_4pc_MountSpeed.Value * 0.01f, "Beastmasters of the Hearth (4pc)", null, owner)
                }
            ));

            // 6. Weavers of Eitr
            Register(new TrophySet(
                SetId.WeaversOfEitr,
                "Weavers of Eitr",
                new[] { TrophyId.Cultist, TrophyId.Gjall, TrophyId.FallenValkyrie, TrophyId.JotunnWitch },
                () => $"+{ModConfig.Set_WeaversOfEitr_2pc_EitrRegen.Value:0}% Eitr regeneration & +{ModConfig.Set_WeaversOfEitr_2pc_SpellEfficiency.Value:0}% Spell Eitr Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.EitrRegen, ModConfig.Set_WeaversOfEitr_2pc_EitrRegen.Value * 0.01f, "Weavers of Eitr (2pc)", null, owner),
                    StatModifier.Increased(CharacterStats.AttackEitrEfficiency, ModConfig.Set_WeaversOfEitr_2pc_SpellEfficiency.Value * 0.01f, "Weavers of Eitr (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_WeaversOfEitr_3pc_MaxEitr.Value:0} Max Eitr",
                (player, owner) => new[]
                {
                    StatModifier.Flat(CharacterStats.MaxEitr, ModConfig.Set_WeaversOfEitr_3pc_MaxEitr.Value, "Weavers of Eitr (3pc)", null, owner)
                },
                () => $"+{ModConfig.Set_WeaversOfEitr_4pc_SpellEfficiency.Value:0}% Spell Eitr Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.AttackEitrEfficiency, ModConfig.Set_WeaversOfEitr_4pc_SpellEfficiency.Value * 0.01f, "Weavers of Eitr (4pc)", null, owner)
                }
            ));

            // 7. Children of the Forest
            Register(new TrophySet(
                SetId.ChildrenOfTheForest,
                "Children of the Forest",
                new[] { TrophyId.Greydwarf, TrophyId.GreydwarfBrute, TrophyId.GreydwarfShaman },
                () => $"+{ModConfig.Set_ChildrenOfForest_2pc_WoodYield.Value:0}% Wood yield from trees",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.WoodcuttingYield, ModConfig.Set_ChildrenOfForest_2pc_WoodYield.Value * 0.01f, "Children of the Forest (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_ChildrenOfForest_3pc_HealthRegen.Value:0}% Health regeneration within {ModConfig.Set_ChildrenOfForest_3pc_TreeRadius.Value:0}m of any tree",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.HealthRegen, ModConfig.Set_ChildrenOfForest_3pc_HealthRegen.Value * 0.01f, "Children of the Forest (3pc)", c => IsNearTree(c.transform.position, ModConfig.Set_ChildrenOfForest_3pc_TreeRadius.Value), owner)
                },
                null, null
            ));

            // 8. The Draugr Revenants
            Register(new TrophySet(
                SetId.TheDraugrRevenants,
                "The Draugr Revenants",
                new[] { TrophyId.Draugr, TrophyId.DraugrElite, TrophyId.Vile },
                () => $"Landing a sneak attack grants +{ModConfig.Set_DraugrRevenants_2pc_AttackSpeed.Value:0}% Attack Speed and -{ModConfig.Set_DraugrRevenants_2pc_PhysicalReduction.Value:0}% Physical damage taken for {ModConfig.Set_DraugrRevenants_2pc_Duration.Value:0}s",
                null,
                () => $"{Mathf.Max(0f, (1f - ModConfig.Set_DraugrRevenants_3pc_LastStandCooldownSeconds.Value / (ModConfig.Vile_CooldownSeconds.Value > 0.01f ? ModConfig.Vile_CooldownSeconds.Value : 600f)) * 100f):0}% Cooldown reduction on Last Stand (down to {ModConfig.Set_DraugrRevenants_3pc_LastStandCooldownSeconds.Value / 60f:0.#}m) & restores full stamina",
                null, null, null
            ));

            // 9. The Gelatinous Horde
            Register(new TrophySet(
                SetId.TheGelatinousHorde,
                "The Gelatinous Horde",
                new[] { TrophyId.Blob, TrophyId.FrostBlob, TrophyId.LavaBlob },
                () => $"+{ModConfig.Set_GelatinousHorde_2pc_JumpHeight.Value:0}% Jump height & -{ModConfig.Set_GelatinousHorde_2pc_FallResistance.Value:0}% fall damage",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.JumpHeight, ModConfig.Set_GelatinousHorde_2pc_JumpHeight.Value * 0.01f, "The Gelatinous Horde (2pc)", null, owner),
                    StatModifier.Multiplier(CharacterStats.ResistanceFall, Mathf.Max(0f, 1f - ModConfig.Set_GelatinousHorde_2pc_FallResistance.Value * 0.01f), "The Gelatinous Horde (2pc)", null, owner)
                },
                () => $"Slime Splash: Melee hits suffered emit slime chilling attackers ({ModConfig.Set_GelatinousHorde_3pc_ChillDuration.Value:0}s)",
                null, null, null
            ));

            // 10. The Bloodbound
            Register(new TrophySet(
                SetId.TheBloodbound,
                "The Bloodbound",
                new[] { TrophyId.Bat, TrophyId.Leech, TrophyId.CharredWarrior },
                () => $"+{ModConfig.Set_Bloodbound_2pc_StaminaOnKill.Value:0} Stamina restored on kill",
                (player, owner) => new[]
                {
                    StatModifier.Flat(CharacterStats.StaminaOnKill, ModConfig.Set_Bloodbound_2pc_StaminaOnKill.Value, "The Bloodbound (2pc)", null, owner)
                },
                () => $"{ModConfig.Set_Bloodbound_3pc_DamageMultiplier.Value:0.#}x Damage on your next attack after killing an enemy",
                null, null, null
            ));

            // 11. The Hive Chitin
            Register(new TrophySet(
                SetId.TheHiveChitin,
                "The Hive Chitin",
                new[] { TrophyId.Seeker, TrophyId.SeekerSoldier, TrophyId.Tick },
                () => $"+{ModConfig.Set_HiveChitin_2pc_BaseArmor.Value:0} Base Armor",
                (player, owner) => new[]
                {
                    StatModifier.Flat(CharacterStats.BodyArmor, ModConfig.Set_HiveChitin_2pc_BaseArmor.Value, "The Hive Chitin (2pc)", null, owner)
                },
                () => $"Carapace Counter: Reflect {ModConfig.Set_HiveChitin_3pc_ReflectPercent.Value:0}% damage when Carapace Ward triggers",
                null, null, null
            ));

            // 12. Underground Delvers
            Register(new TrophySet(
                SetId.UndergroundDelvers,
                "Underground Delvers",
                new[] { TrophyId.Dvergr, TrophyId.Mole, TrophyId.Barka },
                () => $"+{ModConfig.Set_UndergroundDelvers_2pc_DurabilityEfficiency.Value:0}% Tool and Weapon Durability Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DurabilityEfficiency, ModConfig.Set_UndergroundDelvers_2pc_DurabilityEfficiency.Value * 0.01f, "Underground Delvers (2pc)", null, owner)
                },
                () => $"+{ModConfig.Set_UndergroundDelvers_3pc_MiningYield.Value:0}% Mining yield & +{ModConfig.Set_UndergroundDelvers_3pc_CryptArmor.Value:0} Armor in caves and crypts",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.MiningYield, ModConfig.Set_UndergroundDelvers_3pc_MiningYield.Value * 0.01f, "Underground Delvers (3pc)", null, owner),
                    StatModifier.Flat(CharacterStats.BodyArmor, ModConfig.Set_UndergroundDelvers_3pc_CryptArmor.Value, "Underground Delvers (3pc)", c => c is Player p && p.InInterior(), owner)
                },
                null, null
            ));

            // 13. Tidecallers of the Abyss
            Register(new TrophySet(
                SetId.TidecallersOfTheAbyss,
                "Tidecallers of the Abyss",
                new[] { TrophyId.Serpent, TrophyId.BonemawSerpent, TrophyId.Seal },
                () => $"+{ModConfig.Set_Tidecallers_2pc_SwimEfficiency.Value:0}% Swim Stamina Efficiency & +{ModConfig.Set_Tidecallers_2pc_WaterDamageReduction.Value:0}% damage reduction in water",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.SwimEfficiency, ModConfig.Set_Tidecallers_2pc_SwimEfficiency.Value * 0.01f, "Tidecallers of the Abyss (2pc)", null, owner),
                    StatModifier.Multiplier(CharacterStats.ResistancePhysical, Mathf.Max(0f, 1f - ModConfig.Set_Tidecallers_2pc_WaterDamageReduction.Value * 0.01f), "Tidecallers of the Abyss (2pc)", c => c.InWater(), owner),
                    StatModifier.Multiplier(CharacterStats.ResistanceElemental, Mathf.Max(0f, 1f - ModConfig.Set_Tidecallers_2pc_WaterDamageReduction.Value * 0.01f), "Tidecallers of the Abyss (2pc)", c => c.InWater(), owner)
                },
                () => $"+{ModConfig.Set_Tidecallers_3pc_ShipSailSpeed.Value:0}% Ship sailing speed",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.ShipSailSpeed, ModConfig.Set_Tidecallers_3pc_ShipSailSpeed.Value * 0.01f, "Tidecallers of the Abyss (3pc)", null, owner)
                },
                null, null
            ));

            // 14. Wings of Prey
            Register(new TrophySet(
                SetId.WingsOfPrey,
                "Wings of Prey",
                new[] { TrophyId.Drake, TrophyId.Deathsquito, TrophyId.Volture },
                () => $"+{ModConfig.Set_WingsOfPrey_2pc_PiercingDamage.Value:0}% Piercing damage & +{ModConfig.Set_WingsOfPrey_2pc_BlockEfficiency.Value:0}% Shield Block & Bow Draw Stamina Efficiency",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamagePiercing, ModConfig.Set_WingsOfPrey_2pc_PiercingDamage.Value * 0.01f, "Wings of Prey (2pc)", null, owner),
                    StatModifier.Increased(CharacterStats.BlockStaminaEfficiency, ModConfig.Set_WingsOfPrey_2pc_BlockEfficiency.Value * 0.01f, "Wings of Prey (2pc)", null, owner),
                    StatModifier.Increased(CharacterStats.BowDrawStaminaEfficiency, ModConfig.Set_WingsOfPrey_2pc_BowDrawEfficiency.Value * 0.01f, "Wings of Prey (2pc)", null, owner)
                },
                () => $"Dive Bomb: Attacks from mid-air or elevation deal +{ModConfig.Set_WingsOfPrey_3pc_AirborneDamage.Value:0}% damage",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamageWhileAirborne, ModConfig.Set_WingsOfPrey_3pc_AirborneDamage.Value * 0.01f, "Wings of Prey (3pc)", null, owner)
                },
                null, null
            ));

            // 15. The Goblin Chieftains
            Register(new TrophySet(
                SetId.TheGoblinChieftains,
                "The Goblin Chieftains",
                new[] { TrophyId.FulingBerserker, TrophyId.FulingShaman },
                () => $"+{ModConfig.Set_GoblinChieftains_2pc_StaminaOnStagger.Value:0} Stamina restored upon staggering an enemy",
                (player, owner) => new[]
                {
                    StatModifier.Flat(CharacterStats.StaminaOnCauseStagger, ModConfig.Set_GoblinChieftains_2pc_StaminaOnStagger.Value, "The Goblin Chieftains (2pc)", null, owner)
                },
                null, null, null, null
            ));

            // 16. The Fenris Kin
            Register(new TrophySet(
                SetId.TheFenrisKin,
                "The Fenris Kin",
                new[] { TrophyId.Fenring, TrophyId.Ulv },
                () => $"+{ModConfig.Set_FenrisKin_2pc_ComboFinisherDamage.Value:0}% Damage on the 3rd hit of weapon combo chains",
                (player, owner) => new[]
                {
                    StatModifier.Increased(CharacterStats.DamageComboFinisher, ModConfig.Set_FenrisKin_2pc_ComboFinisherDamage.Value * 0.01f, "The Fenris Kin (2pc)", null, owner)
                },
                null, null, null, null
            ));

            // 17. The Charred Duo
            Register(new TrophySet(
                SetId.TheCharredDuo,
                "The Charred Duo",
                new[] { TrophyId.CharredMarksman, TrophyId.CharredWarlock },
                () => $"+{ModConfig.Set_CharredDuo_2pc_ElementalArrowDamage.Value:0}% Damage dealt with elemental arrows",
                null, null, null, null, null
            ));
        }

        /// <summary>
        /// Files one collection under its id and under each of its member trophies. An empty
        /// Members list leaves the set reachable by id only. This relies on both dictionaries
        /// already existing, which the static field initializers ensure for calls made from the
        /// static constructor.
        /// </summary>
        private static void Register(TrophySet set)
        {
            // Indexer assignment, so a duplicate id overwrites the earlier entry rather than
            // throwing. An exception here would escape the static constructor and make every later
            // use of the class fail with a TypeInitializationException.
            SetsById[set.Id] = set;
            foreach (TrophyId trophy in set.Members)
            {
                // Each member trophy points to the same TrophySet instance that SetsById holds, so
                // both lookups return the identical object.
                SetByTrophy[trophy] = set;
            }
        }

        /// <summary>
        /// Returns the live Values collection of SetsById, not a copy, with each registered
        /// collection listed once however many trophies it has. Dictionary does not promise an
        /// enumeration order, so callers cannot count on registration order.
        /// </summary>
        public static IEnumerable<TrophySet> GetAllSets()
        {
            return SetsById.Values;
        }

        /// <summary>
        /// Looks a collection up by id. It returns false and leaves set at its default when the id
        /// was never registered, as Dictionary.TryGetValue does.
        /// </summary>
        public static bool TryGetSet(SetId id, out TrophySet set)
        {
            return SetsById.TryGetValue(id, out set);
        }

        /// <summary>
        /// Maps a single trophy to the collection that lists it. It returns false, with set at its
        /// default, for trophies that belong to no collection, so callers can pass any trophy
        /// without risking an exception.
        /// </summary>
        public static bool TryGetSetForTrophy(TrophyId trophy, out TrophySet set)
        {
            return SetByTrophy.TryGetValue(trophy, out set);
        }
    }
}
