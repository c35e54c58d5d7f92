/*
 * Describes one trophy rite: which trophy prefabs it matches, how its bonus is labelled and how
 * strong it is. The strength comes either from a fixed number or from a getter that is read on
 * every access, so rites backed by config follow setting changes without being rebuilt. Callers
 * pass the player's comfort and a slot index, which go through PowerCalculator to scale the
 * strength. That scaled value feeds both the description text and the factory that yields stat
 * modifiers. A few rites with compound effects skip the generic format string and build their text
 * from several config values.
 */
using System;
using System.Collections.Generic;
using RestedRites.Configuration;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    public class TrophyRite
    {
        public TrophyId Id { get; }
        public string PrefabName { get; }
        /// <summary>
        /// Never null: both constructors replace a null array with an empty one.
        /// </summary>
        public string[] AlternatePrefabs { get; }
        public string DisplayName { get; }
        public string CreatureName { get; }
        public string Category { get; }
        private readonly float _baseMagnitude;
        private readonly Func<float>? _magnitudeGetter;
        /// <summary>
        /// When a getter was supplied it is called on each read, so a changed config value shows up
        /// at once. Otherwise the fixed value from the constructor is returned.
        /// </summary>
        public float BaseMagnitude => _magnitudeGetter != null ? _magnitudeGetter() : _baseMagnitude;
        public string StatUnit { get; }
        public string DescriptionFormat { get; }
        public RiteModifierFactory? ModifierFactory { get; }

        /// <summary>
        /// Getter form. The fixed magnitude is set to 0, so if the getter passed here is null,
        /// BaseMagnitude falls back to that 0.
        /// </summary>
        public TrophyRite(
            TrophyId id,
            string prefabName,
            string displayName,
            string creatureName,
            string category,
            Func<float> magnitudeGetter,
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
            _magnitudeGetter = magnitudeGetter;
            _baseMagnitude = 0f;
            StatUnit = statUnit;
            DescriptionFormat = descriptionFormat;
            ModifierFactory = modifierFactory;
            AlternatePrefabs = alternatePrefabs ?? Array.Empty<string>();
        }

        /// <summary>
        /// Fixed form. The getter stays null, so BaseMagnitude returns baseMagnitude unchanged.
        /// </summary>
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
            _baseMagnitude = baseMagnitude;
            _magnitudeGetter = null;
            StatUnit = statUnit;
            DescriptionFormat = descriptionFormat;
            ModifierFactory = modifierFactory;
            AlternatePrefabs = alternatePrefabs ?? Array.Empty<string>();
        }

        /// <summary>
        /// Every comfort-dependent number in the descriptions and modifiers comes from here.
        /// PowerCalculator scales the base magnitude by comfort and slot.
        /// </summary>
        public float GetCalculatedMagnitude(int playerComfort, int slotIndex = 0)
        {
            return PowerCalculator.CalculatePower(BaseMagnitude, playerComfort, slotIndex);
        }

        /// <summary>
        /// Builds the comfort-scaled text for a rite. Special-case rites return early with their
        /// own wording. All others fall through to DescriptionFormat, where {0} is the rounded
        /// value and {1} is StatUnit.
        /// </summary>
        public string GetFormattedDescription(int playerComfort, int slotIndex = 0)
        {
            if (Id == TrophyId.SeekerSoldier)
            {
                float cd = ModConfig.SeekerSoldier_CooldownSeconds.Value;
                float baseMag = GetCalculatedMagnitude(playerComfort, slotIndex);
                // The scaled magnitude divides the configured cooldown, so a stronger rite shows a
                // shorter cooldown: a 60 s cooldown with magnitude 2 shows 30s. At or below 0.01
                // the raw cooldown is shown, which avoids dividing by zero or a near-zero value.
                float effectiveCooldown = baseMag > 0.01f ? (cd / baseMag) : cd;
                float mitigation = ModConfig.SeekerSoldier_DamageMitigation.Value;
                return $"-{mitigation:0}% Damage on First Hit ({effectiveCooldown:F0}s CD)";
            }
            if (Id == TrophyId.Abomination)
            {
                float mag = GetCalculatedMagnitude(playerComfort, slotIndex);
                return $"+{mag:0.#}% Rested Duration";
            }
            if (Id == TrophyId.Wraith)
            {
                float mag = GetCalculatedMagnitude(playerComfort, slotIndex);
                // Uses 90 when the configured fall reduction is about zero, so the division below
                // stays finite.
                float fallCap = ModConfig.Wraith_FallDamageReduction.Value > 0.01f
                    ? ModConfig.Wraith_FallDamageReduction.Value
                    : 90f;
                // Jump bonus grows in proportion to how much of the fall cap the scaled magnitude
                // reaches. For example, with cap 90, jump height 30 and magnitude 45, the text
                // shows +15% Jump Height.
                float jumpBonus = ModConfig.Wraith_JumpHeight.Value * (mag / fallCap);
                return $"-{mag:0}% Fall Damage & +{jumpBonus:0}% Jump Height";
            }
            if (Id == TrophyId.Growth)
            {
                // Only the heavy chance scales with comfort. The light chance and the duration are
                // read straight from config.
                float currentChance = GetCalculatedMagnitude(playerComfort, slotIndex);
                float lightChance = ModConfig.Growth_TarProcChanceLight.Value;
                float duration = ModConfig.Growth_TarDuration.Value;
                return $"{currentChance:0}% Heavy / {lightChance:0}% Light Tar Proc Chance ({duration:0}s)";
            }
            if (Id == TrophyId.FrostBlob)
            {
                float currentChance = GetCalculatedMagnitude(playerComfort, slotIndex);
                float lightChance = ModConfig.FrostBlob_ChillProcChanceLight.Value;
                float duration = ModConfig.FrostBlob_ChillDuration.Value;
                return $"{currentChance:0}% Heavy / {lightChance:0}% Light Chill Attack Proc ({duration:0}s)";
            }
            if (Id == TrophyId.Vile)
            {
                float heal = GetCalculatedMagnitude(playerComfort, slotIndex);
                float cd = ModConfig.Vile_CooldownSeconds.Value;
                float cdMinutes = cd / 60f;
                // Cooldowns of a minute or more are shown in minutes: 300 s becomes 5m and 90 s
                // becomes 1.5m, while 45 s stays 45s.
                string cdStr = cdMinutes >= 1.0f ? $"{cdMinutes:0.#}m" : $"{cd:0}s";
                return $"Survive Lethal Blow with {heal:0}% Max HP ({cdStr} CD)";
            }

            float val = GetCalculatedMagnitude(playerComfort, slotIndex);
            // Values of 10 or more are rounded to whole numbers; smaller ones keep one decimal. So
            // 12.6 shows as 13 and 3.46 shows as 3.5.
            string display = val >= 10 ? Math.Round(val).ToString("F0") : val.ToString("F1");
            return string.Format(DescriptionFormat, display, StatUnit);
        }

        /// <summary>
        /// Same wording as GetFormattedDescription, but built from unscaled config values and
        /// BaseMagnitude, so no comfort value is needed. The item stand hover text uses this
        /// version.
        /// </summary>
        public string GetBaseDescription()
        {
            if (Id == TrophyId.SeekerSoldier)
            {
                float cd = ModConfig.SeekerSoldier_CooldownSeconds.Value;
                float mitigation = ModConfig.SeekerSoldier_DamageMitigation.Value;
                return $"-{mitigation:0}% Damage on First Hit ({cd:F0}s CD)";
            }
            if (Id == TrophyId.Abomination)
            {
                float durationBonus = ModConfig.Abomination_DurationBonusPercent.Value;
                return $"+{durationBonus:0.#}% Rested Duration";
            }
            if (Id == TrophyId.Wraith)
            {
                float fallReduction = ModConfig.Wraith_FallDamageReduction.Value;
                float jumpHeight = ModConfig.Wraith_JumpHeight.Value;
                return $"-{fallReduction:0}% Fall Damage & +{jumpHeight:0}% Jump Height";
            }
            if (Id == TrophyId.Growth)
            {
                float heavyChance = ModConfig.Growth_TarProcChanceHeavy.Value;
                float lightChance = ModConfig.Growth_TarProcChanceLight.Value;
                float duration = ModConfig.Growth_TarDuration.Value;
                return $"{heavyChance:0}% Heavy / {lightChance:0}% Light Tar Proc Chance ({duration:0}s)";
            }
            if (Id == TrophyId.FrostBlob)
            {
                float heavyChance = ModConfig.FrostBlob_ChillProcChanceHeavy.Value;
                float lightChance = ModConfig.FrostBlob_ChillProcChanceLight.Value;
                float duration = ModConfig.FrostBlob_ChillDuration.Value;
                return $"{heavyChance:0}% Heavy / {lightChance:0}% Light Chill Attack Proc ({duration:0}s)";
            }
            if (Id == TrophyId.Vile)
            {
                float heal = ModConfig.Vile_HealPercent.Value;
                float cd = ModConfig.Vile_CooldownSeconds.Value;
                float cdMinutes = cd / 60f;
                string cdStr = cdMinutes >= 1.0f ? $"{cdMinutes:0.#}m" : $"{cd:0}s";
                return $"Survive Lethal Blow with {heal:0}% Max HP ({cdStr} CD)";
            }

            float val = BaseMagnitude;
            string display = val >= 10 ? Math.Round(val).ToString("F0") : val.ToString("F1");
            return string.Format(DescriptionFormat, display, StatUnit);
        }

        /// <summary>
        /// Uses slot 0.
        /// </summary>
        public IEnumerable<StatModifier> CreateModifiers(Player player, int playerComfort, object owner)
        {
            return CreateModifiers(player, playerComfort, 0, owner);
        }

        /// <summary>
        /// Lazy iterator: nothing, not even the magnitude, is computed until the caller enumerates.
        /// A rite without a factory yields an empty sequence.
        /// </summary>
        public IEnumerable<StatModifier> CreateModifiers(Player player, int playerComfort, int slotIndex, object owner)
        {
            if (ModifierFactory == null)
            {
                yield break;
            }

            float magnitude = GetCalculatedMagnitude(playerComfort, slotIndex);
            foreach (StatModifier modifier in ModifierFactory(player, magnitude, owner))
            {
                yield return modifier;
            }
        }
    }
}
