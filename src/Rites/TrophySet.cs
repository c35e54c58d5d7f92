/*
 * Groups trophy rites into sets that grant extra bonuses at two, three and four active members.
 * Each tier has a tooltip text and an optional factory that yields stat modifiers. The text is
 * either a fixed string or comes from a getter called on every read. Membership is tested by a
 * linear scan over Members. CreateModifiers stacks every tier that the active count reaches.
 */
using System;
using System.Collections.Generic;
using RestedRites.Configuration;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    public sealed class TrophySet
    {
        public SetId Id { get; }
        public string Name { get; }
        public TrophyId[] Members { get; }
        private readonly string? _twoPieceBonus;
        private readonly Func<string>? _twoPieceBonusGetter;
        /// <summary>
        /// When a getter was given it is called on every read, so the text tracks config changes.
        /// Otherwise the stored string is returned.
        /// </summary>
        public string TwoPieceBonus => _twoPieceBonusGetter != null ? _twoPieceBonusGetter() : _twoPieceBonus!;
        public SetBonusModifierFactory? TwoPieceModifiers { get; }

        private readonly string? _threePieceBonus;
        private readonly Func<string>? _threePieceBonusGetter;
        public string ThreePieceBonus => _threePieceBonusGetter != null ? _threePieceBonusGetter() : _threePieceBonus!;
        public SetBonusModifierFactory? ThreePieceModifiers { get; }

        private readonly string? _fourPieceBonus;
        private readonly Func<string>? _fourPieceBonusGetter;
        public string FourPieceBonus => _fourPieceBonusGetter != null ? _fourPieceBonusGetter() : _fourPieceBonus!;
        public SetBonusModifierFactory? FourPieceModifiers { get; }

        /// <summary>
        /// Getter-based constructor. Each tier's text comes from a getter, and the fixed-string
        /// fields stay null.
        /// </summary>
        public TrophySet(
            SetId id,
            string name,
            TrophyId[] members,
            Func<string>? twoPieceBonusGetter = null,
            SetBonusModifierFactory? twoPieceModifiers = null,
            Func<string>? threePieceBonusGetter = null,
            SetBonusModifierFactory? threePieceModifiers = null,
            Func<string>? fourPieceBonusGetter = null,
            SetBonusModifierFactory? fourPieceModifiers = null)
        {
            Id = id;
            Name = name;
            Members = members;
            _twoPieceBonusGetter = twoPieceBonusGetter;
            TwoPieceModifiers = twoPieceModifiers;
            _threePieceBonusGetter = threePieceBonusGetter;
            ThreePieceModifiers = threePieceModifiers;
            _fourPieceBonusGetter = fourPieceBonusGetter;
            FourPieceModifiers = fourPieceModifiers;
        }

        /// <summary>
        /// Fixed-text constructor. The getters stay null, so each bonus property returns the string
        /// given here.
        /// </summary>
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
            _twoPieceBonus = twoPieceBonus;
            TwoPieceModifiers = twoPieceModifiers;
            _threePieceBonus = threePieceBonus;
            ThreePieceModifiers = threePieceModifiers;
            _fourPieceBonus = fourPieceBonus;
            FourPieceModifiers = fourPieceModifiers;
        }

        /// <summary>
        /// Linear scan over Members. Repeated ids in Members change nothing, and an absent id
        /// returns false.
        /// </summary>
        public bool Contains(TrophyId trophyId)
        {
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
        /// Only compares the count with the tier. It does not check whether that tier has any text
        /// or modifiers.
        /// </summary>
        public bool HasBonus(int activeCount, int pieceTier)
        {
            return activeCount >= pieceTier;
        }

        /// <summary>
        /// Tiers are cumulative. With 3 active members, the two-piece and three-piece modifiers are
        /// both yielded, in tier order. A tier without a factory is skipped, and a count below 2
        /// yields nothing.
        /// </summary>
        public IEnumerable<StatModifier> CreateModifiers(Player player, int activeCount, object owner)
        {
            if (activeCount >= 2 && TwoPieceModifiers != null)
            {
                foreach (StatModifier modifier in TwoPieceModifiers(player, owner))
                {
                    yield return modifier;
                }
            }
            if (activeCount >= 3 && ThreePieceModifiers != null)
            {
                foreach (StatModifier modifier in ThreePieceModifiers(player, owner))
                {
                    yield return modifier;
                }
            }
            if (activeCount >= 4 && FourPieceModifiers != null)
            {
                foreach (StatModifier modifier in FourPieceModifiers(player, owner))
                {
                    yield return modifier;
                }
            }
        }
    }
}
