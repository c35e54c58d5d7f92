/*
 * Defines two data shapes. One is a trophy's single effect, whose strength scales with comfort and
 * slot through PowerCalculator; the other is a set whose bonuses unlock by how many of its members
 * are active. Each shape turns its stored factory into a StatModifier sequence on demand.
 * Descriptions fill DescriptionFormat with the value as {0} and StatUnit as {1}.
 */
using System;
using System.Collections.Generic;
using VikingLib.Stats;

namespace RestedRites.Rites;

public class TrophyRite
{
    public TrophyId Id { get; }
    public string PrefabName { get; }
    public string[] AlternatePrefabs { get; }
    public string DisplayName { get; }
    public string CreatureName { get; }
    public string Category { get; }
    public float BaseMagnitude { get; }
    public string StatUnit { get; }
    public string DescriptionFormat { get; }
    public RiteModifierFactory? ModifierFactory { get; }

    public TrophyRite(
        TrophyId id,
        string prefabName,
        string displayName,
        string creatureName,
        string category,
        float baseMagnitude,
        string statUnit,
        string descriptionFormat,
        RiteModifierFactory? modifierFactory = null,
        params string[] alternatePrefabs)
    {
        Id = id;
        PrefabName = prefabName;
        DisplayName = displayName;
        CreatureName = creatureName;
        Category = category;
        BaseMagnitude = baseMagnitude;
        StatUnit = statUnit;
        DescriptionFormat = descriptionFormat;
        ModifierFactory = modifierFactory;
        // A null passed explicitly for the params array becomes an empty array, so
        // AlternatePrefabs is never null.
        AlternatePrefabs = alternatePrefabs ?? Array.Empty<string>();
    }

    /// <summary>
    /// Scaling is left entirely to PowerCalculator; slot 0 is used when no slot is given.
    /// </summary>
    public float GetCalculatedMagnitude(int playerComfort, int slotIndex = 0)
    {
        return PowerCalculator.CalculatePower(BaseMagnitude, playerComfort, slotIndex);
    }

    public string GetFormattedDescription(int playerComfort, int slotIndex = 0)
    {
        if (Id == TrophyId.SeekerSoldier)
        {
            float power = GetCalculatedMagnitude(playerComfort, slotIndex);
            // This trophy shows an interval that shrinks as power grows: power 5 gives 75 / 5 =
            // 15. At power 0.01 or below, the base 75 is shown instead of dividing by a near-zero
            // value.
            float interval = power > 0.01f ? 75f / power : 75f;
            return string.Format(DescriptionFormat, interval.ToString("F0"), StatUnit);
        }

        if (Id == TrophyId.Abomination)
        {
            // Always shows a fixed 1, whatever the comfort and slot.
            return string.Format(DescriptionFormat, "1", StatUnit);
        }

        float value = GetCalculatedMagnitude(playerComfort, slotIndex);
        // Values of 10 or more are rounded to whole numbers (12.6 gives "13"; Math.Round sends a
        // midpoint to the even number, so 12.5 gives "12"). Smaller values keep one decimal (4.37
        // gives "4.4").
        string formattedValue = value >= 10f ? Math.Round(value).ToString("F0") : value.ToString("F1");
        return string.Format(DescriptionFormat, formattedValue, StatUnit);
    }

    public string GetBaseDescription()
    {
        if (Id == TrophyId.SeekerSoldier)
        {
            // Matches the 75 that GetFormattedDescription falls back to when power is too small.
            return string.Format(DescriptionFormat, "75", StatUnit);
        }

        float value = BaseMagnitude;
        string formattedValue = value >= 10f ? Math.Round(value).ToString("F0") : value.ToString("F1");
        return string.Format(DescriptionFormat, formattedValue, StatUnit);
    }

    public IEnumerable<StatModifier> CreateModifiers(Player player, int playerComfort, object owner)
    {
        return CreateModifiers(player, playerComfort, 0, owner);
    }

    /// <summary>
    /// This is an iterator, so nothing runs, including the magnitude calculation, until the result
    /// is enumerated. Each enumeration recomputes the magnitude and calls the factory again.
    /// </summary>
    public IEnumerable<StatModifier> CreateModifiers(Player player, int playerComfort, int slotIndex, object owner)
    {
        if (ModifierFactory == null)
        {
            // With no factory the result is an empty sequence, not null.
            yield break;
        }

        float magnitude = GetCalculatedMagnitude(playerComfort, slotIndex);
        foreach (StatModifier modifier in ModifierFactory.Invoke(player, magnitude, owner))
        {
            yield return modifier;
        }
    }
}

public sealed class TrophySet
{
    public SetId Id { get; }
    public string Name { get; }
    public TrophyId[] Members { get; }

    public string? TwoPieceBonus { get; }
    public string? ThreePieceBonus { get; }
    public string? FourPieceBonus { get; }

    public SetBonusModifierFactory? TwoPieceModifiers { get; }
    public SetBonusModifierFactory? ThreePieceModifiers { get; }
    public SetBonusModifierFactory? FourPieceModifiers { get; }

    public TrophySet(
        SetId id,
        string name,
        TrophyId[] members,
        string? twoPieceBonus = null,
        SetBonusModifierFactory? twoPieceModifiers = null,
        string? threePieceBonus = null,
        SetBonusModifierFactory? threePieceModifiers = null,
        string? fourPieceBonus = null,
        SetBonusModifierFactory? fourPieceModifiers = null)
    {
        Id = id;
        Name = name;
        Members = members;
        TwoPieceBonus = twoPieceBonus;
        TwoPieceModifiers = twoPieceModifiers;
        ThreePieceBonus = threePieceBonus;
        ThreePieceModifiers = threePieceModifiers;
        FourPieceBonus = fourPieceBonus;
        FourPieceModifiers = fourPieceModifiers;
    }

    public bool Contains(TrophyId trophyId)
    {
        // Linear scan over the member array.
        for (int i = 0; i < Members.Length; i++)
        {
            if (Members[i] == trophyId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tiers are thresholds: 3 active members satisfy tiers 2 and 3 but not tier 4.
    /// </summary>
    public bool HasBonus(int activeCount, int pieceTier)
    {
        return activeCount >= pieceTier;
    }

    public IEnumerable<StatModifier> CreateModifiers(Player player, int activeCount, object owner)
    {
        // Tiers stack: with activeCount 3, the two-piece modifiers are yielded first, then the
        // three-piece ones. Counts above 4 still yield all three tiers, and a null factory skips
        // its tier.
        if (activeCount >= 2 && TwoPieceModifiers != null)
        {
            foreach (var m in TwoPieceModifiers(player, owner)) yield return m;
        }
        if (activeCount >= 3 && ThreePieceModifiers != null)
        {
            foreach (var m in ThreePieceModifiers(player, owner)) yield return m;
        }
        if (activeCount >= 4 && FourPieceModifiers != null)
        {
            foreach (var m in FourPieceModifiers(player, owner)) yield return m;
        }
    }
}
