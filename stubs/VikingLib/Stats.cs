/*
 * Stand-in for VikingLib (the maker's shared library, in no registry), its stats part: the stat
 * tokens, the modifiers the plug-in builds and the manager that keeps each character's modifiers
 * by owner. VikingLib applies the modifiers to the game; here they are kept and can be read back,
 * and the damage pipeline reads the critical strike chance from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VikingLib.Stats
{
    public class StatToken
    {
        public StatToken(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>A stat with a base value that a multiplier scales.</summary>
    public class BaseStatToken : StatToken
    {
        public BaseStatToken(string name) : base(name)
        {
        }
    }

    /// <summary>A pool or amount of the body (health, stamina, eitr, armor) that flat values add to.</summary>
    public class PhysicalStat : BaseStatToken
    {
        public PhysicalStat(string name) : base(name)
        {
        }
    }

    /// <summary>A damage-taken factor, where 1 is full damage.</summary>
    public class ResistanceStat : BaseStatToken
    {
        public ResistanceStat(string name) : base(name)
        {
        }
    }

    public static class CharacterStats
    {
        public static readonly StatToken AttackEitrEfficiency = new StatToken(nameof(AttackEitrEfficiency));
        public static readonly StatToken AttackHealthEfficiency = new StatToken(nameof(AttackHealthEfficiency));
        public static readonly StatToken AttackSpeed = new StatToken(nameof(AttackSpeed));
        public static readonly StatToken BlockStaminaEfficiency = new StatToken(nameof(BlockStaminaEfficiency));
        public static readonly PhysicalStat BodyArmor = new PhysicalStat(nameof(BodyArmor));
        public static readonly StatToken BowDrawSpeed = new StatToken(nameof(BowDrawSpeed));
        public static readonly StatToken BowDrawStaminaEfficiency = new StatToken(nameof(BowDrawStaminaEfficiency));
        public static readonly StatToken CartWeightEfficiency = new StatToken(nameof(CartWeightEfficiency));
        public static readonly StatToken CleaveEfficiency = new StatToken(nameof(CleaveEfficiency));
        public static readonly StatToken CookingYield = new StatToken(nameof(CookingYield));
        public static readonly StatToken CriticalStrikeChance = new StatToken(nameof(CriticalStrikeChance));
        public static readonly StatToken CrossbowReloadSpeed = new StatToken(nameof(CrossbowReloadSpeed));
        public static readonly StatToken CrouchSpeed = new StatToken(nameof(CrouchSpeed));
        public static readonly StatToken DamageAgainstAfflicted = new StatToken(nameof(DamageAgainstAfflicted));
        public static readonly StatToken DamageAgainstStaggered = new StatToken(nameof(DamageAgainstStaggered));
        public static readonly StatToken DamageAtNight = new StatToken(nameof(DamageAtNight));
        public static readonly StatToken DamageBerserk = new StatToken(nameof(DamageBerserk));
        public static readonly StatToken DamageBlunt = new StatToken(nameof(DamageBlunt));
        public static readonly StatToken DamageChop = new StatToken(nameof(DamageChop));
        public static readonly StatToken DamageComboFinisher = new StatToken(nameof(DamageComboFinisher));
        public static readonly StatToken DamageElementalMagic = new StatToken(nameof(DamageElementalMagic));
        public static readonly StatToken DamageExecute = new StatToken(nameof(DamageExecute));
        public static readonly StatToken DamagePickaxe = new StatToken(nameof(DamagePickaxe));
        public static readonly StatToken DamagePiercing = new StatToken(nameof(DamagePiercing));
        public static readonly StatToken DamagePoison = new StatToken(nameof(DamagePoison));
        public static readonly StatToken DamageRanged = new StatToken(nameof(DamageRanged));
        public static readonly StatToken DamageSlashing = new StatToken(nameof(DamageSlashing));
        public static readonly StatToken DamageSneak = new StatToken(nameof(DamageSneak));
        public static readonly StatToken DamageTwoHanded = new StatToken(nameof(DamageTwoHanded));
        public static readonly StatToken DamageWhileAirborne = new StatToken(nameof(DamageWhileAirborne));
        public static readonly StatToken DodgeEfficiency = new StatToken(nameof(DodgeEfficiency));
        public static readonly StatToken DurabilityEfficiency = new StatToken(nameof(DurabilityEfficiency));
        public static readonly StatToken EitrRegen = new StatToken(nameof(EitrRegen));
        public static readonly StatToken FoodDurationMultiplier = new StatToken(nameof(FoodDurationMultiplier));
        public static readonly StatToken ForagingYield = new StatToken(nameof(ForagingYield));
        public static readonly PhysicalStat HealthOnKill = new PhysicalStat(nameof(HealthOnKill));
        public static readonly StatToken HealthRegen = new StatToken(nameof(HealthRegen));
        public static readonly StatToken JogSpeed = new StatToken(nameof(JogSpeed));
        public static readonly StatToken JumpEfficiency = new StatToken(nameof(JumpEfficiency));
        public static readonly StatToken JumpHeight = new StatToken(nameof(JumpHeight));
        public static readonly StatToken KnockbackDealt = new StatToken(nameof(KnockbackDealt));
        public static readonly PhysicalStat MaxEitr = new PhysicalStat(nameof(MaxEitr));
        public static readonly PhysicalStat MaxHealth = new PhysicalStat(nameof(MaxHealth));
        public static readonly PhysicalStat MaxStamina = new PhysicalStat(nameof(MaxStamina));
        public static readonly BaseStatToken MeleeReach = new BaseStatToken(nameof(MeleeReach));
        public static readonly StatToken MiningYield = new StatToken(nameof(MiningYield));
        public static readonly ResistanceStat ResistanceElemental = new ResistanceStat(nameof(ResistanceElemental));
        public static readonly ResistanceStat ResistanceFall = new ResistanceStat(nameof(ResistanceFall));
        public static readonly ResistanceStat ResistanceFire = new ResistanceStat(nameof(ResistanceFire));
        public static readonly ResistanceStat ResistanceFrost = new ResistanceStat(nameof(ResistanceFrost));
        public static readonly ResistanceStat ResistancePhysical = new ResistanceStat(nameof(ResistancePhysical));
        public static readonly ResistanceStat ResistancePiercing = new ResistanceStat(nameof(ResistancePiercing));
        public static readonly StatToken RidingSpeed = new StatToken(nameof(RidingSpeed));
        public static readonly StatToken RidingStaminaEfficiency = new StatToken(nameof(RidingStaminaEfficiency));
        public static readonly StatToken RunSpeed = new StatToken(nameof(RunSpeed));
        public static readonly StatToken ShipSailSpeed = new StatToken(nameof(ShipSailSpeed));
        public static readonly StatToken SneakEfficiency = new StatToken(nameof(SneakEfficiency));
        public static readonly StatToken SprintEfficiency = new StatToken(nameof(SprintEfficiency));
        public static readonly StatToken StaggerDamage = new StatToken(nameof(StaggerDamage));
        public static readonly StatToken StaggerResistance = new StatToken(nameof(StaggerResistance));
        public static readonly StatToken StaminaOnCauseStagger = new StatToken(nameof(StaminaOnCauseStagger));
        public static readonly StatToken StaminaOnKill = new StatToken(nameof(StaminaOnKill));
        public static readonly StatToken StaminaRegen = new StatToken(nameof(StaminaRegen));
        public static readonly StatToken SwimEfficiency = new StatToken(nameof(SwimEfficiency));
        public static readonly StatToken SwimSpeed = new StatToken(nameof(SwimSpeed));
        public static readonly StatToken ToolStaminaEfficiency = new StatToken(nameof(ToolStaminaEfficiency));
        public static readonly StatToken WoodcuttingYield = new StatToken(nameof(WoodcuttingYield));
    }

    public enum ModifierKind
    {
        Flat,
        Increased,
        Multiplier
    }

    public sealed class StatModifier
    {
        private StatModifier(ModifierKind kind, StatToken stat, float value, string label, Func<Character, bool> condition, object owner)
        {
            Kind = kind;
            Stat = stat;
            Value = value;
            Label = label;
            Condition = condition;
            Owner = owner;
        }

        public ModifierKind Kind { get; }
        public StatToken Stat { get; }
        public float Value { get; }
        public string Label { get; }
        public Func<Character, bool> Condition { get; }
        public object Owner { get; }

        public bool AppliesTo(Character character) => Condition == null || Condition(character);

        public static StatModifier Flat(StatToken stat, float value, string label, Func<Character, bool> condition, object owner) =>
            new StatModifier(ModifierKind.Flat, stat, value, label, condition, owner);

        public static StatModifier Increased(StatToken stat, float value, string label, Func<Character, bool> condition, object owner) =>
            new StatModifier(ModifierKind.Increased, stat, value, label, condition, owner);

        public static StatModifier Multiplier(StatToken stat, float value, string label, Func<Character, bool> condition, object owner) =>
            new StatModifier(ModifierKind.Multiplier, stat, value, label, condition, owner);
    }

    public static class CharacterStatManager
    {
        private static readonly Dictionary<Character, List<StatModifier>> s_modifiers = new Dictionary<Character, List<StatModifier>>();

        public static IReadOnlyList<StatModifier> GetModifiers(Character character) =>
            s_modifiers.TryGetValue(character, out var list) ? list : (IReadOnlyList<StatModifier>)Array.Empty<StatModifier>();

        /// <summary>Drops the owner's modifiers on the character and keeps the given ones in their place.</summary>
        public static void ReplaceModifiersByOwner(Character character, object owner, IEnumerable<StatModifier> modifiers)
        {
            RemoveModifiersByOwner(character, owner);
            if (!s_modifiers.TryGetValue(character, out var list))
            {
                list = new List<StatModifier>();
                s_modifiers[character] = list;
            }
            list.AddRange(modifiers);
        }

        public static void RemoveModifiersByOwner(Character character, object owner)
        {
            if (s_modifiers.TryGetValue(character, out var list))
            {
                list.RemoveAll(m => Equals(m.Owner, owner));
            }
        }

        /// <summary>The sum of the flat modifiers of that stat that apply to the character now.</summary>
        public static float GetFlatValue(Character character, StatToken stat) =>
            GetModifiers(character).Where(m => m.Kind == ModifierKind.Flat && m.Stat == stat && m.AppliesTo(character)).Sum(m => m.Value);
    }
}

namespace VikingLib.StatusEffects
{
    /// <summary>A status effect of VikingLib's own, which carries its tooltip text in m_tooltip.</summary>
    public class VikingStatusEffect : StatusEffect
    {
    }
}
