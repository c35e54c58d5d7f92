/*
 * Connects the attunement system to stats and combat for the local player. Init registers the
 * combat handlers and a glossary category once, and SyncPlayer rebuilds the player's stat
 * modifiers from active rites and set bonuses while Rested. The handlers react to attacks, hits
 * taken, lethal hits, kills, crits and post-hit events by adding multipliers, procs and feedback.
 * OnKill and OnAttackerModifiers share one flag that carries a single empowered attack from a kill
 * to the next outgoing hit.
 */
using System;
using System.Collections.Generic;
using RestedRites.Configuration;
using RestedRites.Patches;
using RestedRites.Rites;
using UnityEngine;
using VikingLib.Combat;
using VikingLib.Stats;
using VikingLib.UI;

namespace RestedRites.Services;

public static class RestedRitesStatAdapter
{
    /// <summary>
    /// Tags every stat modifier and proc cooldown key from this class, so they can be removed or
    /// replaced as a group without touching other sources.
    /// </summary>
    public const string OwnerKey = "RestedRites";

    private static bool _initialized = false;
    private static bool s_bloodboundEmpowered = false;

    /// <summary>
    /// The _initialized guard keeps repeated calls from registering the handlers twice, which would
    /// run each effect twice per hit.
    /// </summary>
    public static void Init()
    {
        if (_initialized) return;
        _initialized = true;

        // Both pipeline handlers use priority 50: attack modifiers run in the ModifyAttack phase
        // and procs in PostHit.
        DamagePipeline.RegisterHandler(DamagePhase.ModifyAttack, 50, OnAttackerModifiers);
        DamagePipeline.OnHitTaken += OnHitTaken;
        DamagePipeline.OnLethalHit += OnLethalHit;
        DamagePipeline.OnKill += OnKill;
        DamagePipeline.OnCriticalHit += OnCriticalHit;
        DamagePipeline.RegisterHandler(DamagePhase.PostHit, 50, OnPostHitProcs);

        CharacterStatsGlossaryPanel.RegisterCustomCategory("Rested Rites", ProvideGlossaryCategory, 50);
    }

    /// <summary>
    /// A call for any other player, or with the mod disabled, strips this class's modifiers from
    /// that player instead of building them.
    /// </summary>
    public static void SyncPlayer(Player? player)
    {
        if (player == null || player != Player.m_localPlayer || !ModConfig.ModEnabled.Value)
        {
            if (player != null)
            {
                CharacterStatManager.RemoveModifiersByOwner(player, OwnerKey);
            }
            return;
        }

        SEMan seMan = player.GetSEMan();
        if (seMan == null)
        {
            CharacterStatManager.RemoveModifiersByOwner(player, OwnerKey);
            return;
        }

        // Check if player has the Rested status effect active
        SE_Rested? rested = seMan.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        if (rested == null)
        {
            // Not Rested — remove any stale modifiers and return
            CharacterStatManager.RemoveModifiersByOwner(player, OwnerKey);
            return;
        }

        int comfort = SERestedPatch.GetComfortLevel(rested);
        // The position in activeEntries is passed as the slot index, so entry order decides which
        // table percentage each rite gets.
        var activeEntries = AttunementManager.GetActiveEntries(player, comfort);
        
        var allMods = new List<StatModifier>(64);
        for (int slotIdx = 0; slotIdx < activeEntries.Count; slotIdx++)
        {
            var entry = activeEntries[slotIdx];
            if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite))
            {
                foreach (var mod in rite.CreateModifiers(player, comfort, slotIdx, OwnerKey))
                {
                    allMods.Add(mod);
                }
            }
        }

        // Set modifiers are scaled by the active member count and go into the same list, so one
        // replace call covers rites and sets together, and anything no longer active drops out.
        var activeSetCounts = AttunementManager.GetActiveSetCounts(player);
        foreach (var (setId, count) in activeSetCounts)
        {
            if (SetDatabase.TryGetSet(setId, out var set))
            {
                foreach (var mod in set.CreateModifiers(player, count, OwnerKey))
                {
                    allMods.Add(mod);
                }
            }
        }

        // Replace all modifiers under our owner key
        CharacterStatManager.ReplaceModifiersByOwner(player, OwnerKey, allMods);
    }

    /// <summary>
    /// Runs only when the local player attacks; hits from other attackers pass through untouched.
    /// </summary>
    private static void OnAttackerModifiers(DamageContext ctx)
    {
        if (ctx.Attacker is not Player attacker || attacker != Player.m_localPlayer)
            return;

        // Bloodbound Empowered Kill
        if (s_bloodboundEmpowered && AttunementManager.HasActiveSetBonus(attacker, SetId.TheBloodbound, 3))
        {
            // The charge is used up before the multiplier is applied, so only one attack gets the
            // empowered multiplier. If the 3pc bonus is gone, the charge stays armed until it returns.
            s_bloodboundEmpowered = false;
            ctx.AddMultiplier(ModConfig.Set_Bloodbound_3pc_DamageMultiplier.Value, "The Bloodbound (Empowered)");
            FeedbackManager.TriggerBloodboundStrike(ctx.Hit.m_point);
        }

        // High Stamina: 4pc Plains Tribe Fire Bonus
        if (AttunementManager.HasActiveSetBonus(attacker, SetId.ThePlainsTribe, 4))
        {
            // The setting is a percent, e.g. 25 is passed to AddExtraDamageFromPhysical as 0.25.
            ctx.AddExtraDamageFromPhysical(DamageType.Fire, ModConfig.Set_PlainsTribe_4pc_FireDamagePercent.Value / 100f, "The Plains Tribe (4pc)");
        }

        // Charred Duo Bow Damage
        if (ctx.Hit.m_ranged && AttunementManager.HasActiveSetBonus(attacker, SetId.TheCharredDuo, 2))
        {
            // Applies only to ranged hits: a bow hit with no elemental, fire or poison damage
            // above 0.01 gets nothing. A setting of 20 adds 0.2 through AddIncreasedPercent.
            bool hasElementalDamage = ctx.GetTotalElementalDamage() > 0.01f ||
                                     ctx.GetDamage(DamageType.Fire) > 0.01f ||
                                     ctx.GetDamage(DamageType.Poison) > 0.01f;
            if (hasElementalDamage)
            {
                ctx.AddIncreasedPercent(ModConfig.Set_CharredDuo_2pc_ElementalArrowDamage.Value / 100f, "The Charred Duo");
            }
        }
    }

    /// <summary>
    /// Runs only when the local player is hit. Carapace Ward and the Gelatinous frost are checked
    /// separately, so one hit can trigger both.
    /// </summary>
    private static void OnHitTaken(DamageContext ctx)
    {
        if (ctx.Target is not Player player || player != Player.m_localPlayer)
            return;

        // Seeker Soldier: Carapace Ward
        if (AttunementManager.TryGetActivePower(player, TrophyId.SeekerSoldier, out float carapacePower))
        {
            // The cooldown shrinks as power grows: with the default 75s, power 1 gives 75s and
            // power 1.5 gives 50s. Power at 0.01 or below keeps the setting so the division never
            // blows up.
            float baseCooldown = ModConfig.SeekerSoldier_CooldownSeconds.Value;
            float mitigationCooldown = carapacePower > 0.01f ? baseCooldown / carapacePower : baseCooldown;
            // The cooldown key includes OwnerKey and the proc name, so Carapace Ward keeps its own
            // timer apart from Last Stand.
            if (ProcCooldownManager.TryTrigger(player, $"{OwnerKey}_CarapaceWard", mitigationCooldown))
            {
                // Total damage is read before the mitigation multipliers cut it, so the counter
                // text shows the reflected share of the unmitigated hit.
                float originalDmg = ctx.GetTotalDamage();
                // Only blunt, pierce and slash are cut by the mitigation (80% by default, leaving
                // 20%). Elemental damage in the same hit goes through unchanged.
                float mitigation = ModConfig.SeekerSoldier_DamageMitigation.Value;
                ctx.AddMultiplier(1f - mitigation / 100f, "Carapace Ward", DamageType.Blunt);
                ctx.AddMultiplier(1f - mitigation / 100f, "Carapace Ward", DamageType.Pierce);
                ctx.AddMultiplier(1f - mitigation / 100f, "Carapace Ward", DamageType.Slash);

                FeedbackManager.TriggerCarapaceWard(player, ctx.Hit.m_point);
                player.Message(MessageHud.MessageType.TopLeft, $"Carapace Ward absorbed {mitigation:0}% damage! ({mitigationCooldown:F0}s CD)");

                // Hive's Chitin 3pc: Counter-Attack
                if (ctx.Attacker != null && AttunementManager.HasActiveSetBonus(player, SetId.TheHiveChitin, 3))
                {
                    float reflectPercent = ModConfig.Set_HiveChitin_3pc_ReflectPercent.Value;
                    // The counter needs the ward to fire on this hit, a known attacker and the 3pc
                    // bonus. Example: a 100-damage hit with a 30% setting shows 30 in the counter
                    // feedback, and the feedback runs only when ReflectDamage returns true.
                    if (DamagePipeline.ReflectDamage(player, ctx.Attacker, ctx, reflectPercent / 100f, DamageType.Blunt, "Carapace Counter"))
                    {
                        FeedbackManager.TriggerCarapaceCounter(ctx.Attacker, originalDmg * (reflectPercent / 100f));
                        player.Message(MessageHud.MessageType.TopLeft, $"<color=#00FFFF><b>Carapace Counter: Reflected {reflectPercent:0}% damage!</b></color>");
                    }
                }
            }
        }

        // Gelatinous DoT: Frost on hit
        if (ctx.Attacker != null && !ctx.Hit.m_ranged && AttunementManager.HasActiveSetBonus(player, SetId.TheGelatinousHorde, 3))
        {
            // Works on melee hits with a known attacker only; the status carries 0 damage, so only
            // its duration setting matters.
            DamagePipeline.ApplyOnHitStatus(ctx.Attacker, "Frost", 0f, ModConfig.Set_GelatinousHorde_3pc_ChillDuration.Value, player);
        }
    }

    /// <summary>
    /// Runs for hits that would kill the local player; DefyDeath is called only when the Last Stand
    /// cooldown is ready.
    /// </summary>
    private static void OnLethalHit(DamageContext ctx)
    {
        if (ctx.Target is not Player player || player != Player.m_localPlayer)
            return;

        // Death Defiance: Last Stand
        if (AttunementManager.TryGetActivePower(player, TrophyId.Vile, out float lastStandHealPercent))
        {
            // Draugr 3pc replaces the Last Stand cooldown with its own shorter one (300s against
            // 600s by default)
            bool hasDraugrBonus = AttunementManager.HasActiveSetBonus(player, SetId.TheDraugrRevenants, 3);
            float cooldown = hasDraugrBonus
                ? ModConfig.Set_DraugrRevenants_3pc_LastStandCooldownSeconds.Value
                : ModConfig.Vile_CooldownSeconds.Value;
            
            // The same cooldown key is used whichever length applies, so gaining or losing the
            // Draugr bonus does not reset the timer.
            if (ProcCooldownManager.TryTrigger(player, $"{OwnerKey}_LastStand", cooldown, useInternalTime: true))
            {
                ctx.DefyDeath("Death Defiance");
                // Power is read as a percent of max health: 25 with 200 max health heals 50.
                float healAmount = player.GetMaxHealth() * (lastStandHealPercent / 100f);
                player.Heal(healAmount, showText: true);
                FeedbackManager.TriggerLastStand(player, healAmount);
                if (hasDraugrBonus)
                {
                    // The Draugr 3pc extra refills stamina by adding the full max stamina.
                    player.AddStamina(player.GetMaxStamina());
                    player.Message(MessageHud.MessageType.Center, "<color=#00FFFF><b>Last Stand: Defied Death & Restored Stamina!</b></color>");
                }
                else
                {
                    player.Message(MessageHud.MessageType.Center, "<color=#FFD700><b>Last Stand: Defied Death!</b></color>");
                }
            }
        }
    }

    /// <summary>
    /// Only kills by the local player count.
    /// </summary>
    private static void OnKill(Character attacker, Character victim, DamageContext ctx)
    {
        if (attacker is not Player player || player != Player.m_localPlayer)
            return;

        // Bloodbound Empowered Strike arming
        if (AttunementManager.HasActiveSetBonus(player, SetId.TheBloodbound, 3))
        {
            // Arms one empowered attack for the next outgoing hit, which is used up in
            // OnAttackerModifiers. More kills before then don't stack the charge.
            s_bloodboundEmpowered = true;
            // The 0.# format prints 1.5 as "1.5x" and 2 as "2x".
            player.Message(MessageHud.MessageType.TopLeft, $"<color=#FF4500><b>Bloodbound: Next attack deals {ModConfig.Set_Bloodbound_3pc_DamageMultiplier.Value:0.#}x damage!</b></color>");
        }
    }

    /// <summary>
    /// Runs only for crits by the local player.
    /// </summary>
    private static void OnCriticalHit(Character attacker, Character victim, DamageContext ctx)
    {
        if (attacker is not Player player || player != Player.m_localPlayer)
            return;

        // Brenna Critical AoE Fire Burst
        if (AttunementManager.TryGetActivePower(player, TrophyId.Brenna, out float burstPowerPercent))
        {
            // Power is a percent of the crit's total damage: an 80-damage crit with 50 gives a
            // 40-damage burst.
            float damage = ctx.GetTotalDamage() * (burstPowerPercent / 100f);
            // A zero hit point falls back to the victim's center, and to the player's own position
            // when there is no victim either.
            var hitPos = ctx.Hit.m_point != Vector3.zero ? ctx.Hit.m_point : 
                         (victim != null ? victim.GetCenterPoint() : player.transform.position);
            FeedbackManager.TriggerBrennaFireburst(hitPos, damage, player);
        }
    }

    private static void OnPostHitProcs(DamageContext ctx)
    {
        if (ctx.Attacker is not Player attacker || attacker != Player.m_localPlayer)
            return;
        
        var victim = ctx.Target;

        // Fenring Speed Buff
        if (AttunementManager.TryGetActivePower(attacker, TrophyId.Fenring, out float fenPower))
        {
            // Only the presence of Fenring power matters; its value is not read here.
            FeedbackManager.TriggerSpeedBoost(attacker);
        }

        // The tar and frost procs need a target; the speed boost above does not.
        if (victim != null)
        {
            // Growth Tar Proc
            if (AttunementManager.TryGetActivePower(attacker, TrophyId.Growth, out float tarPower))
            {
                bool isRanged = ctx.Hit.m_ranged;
                // Power sets the proc chance only on ranged hits. Melee rolls the light-attack
                // chance setting.
                float chance = isRanged ? tarPower : ModConfig.Growth_TarProcChanceLight.Value;

                // Random.Range over 0 to 100 is compared with the chance as a percent: 25 procs on
                // about one hit in four, and 0 never does.
                if (UnityEngine.Random.Range(0f, 100f) < chance)
                {
                    DamagePipeline.ApplyOnHitStatus(victim, "Tarred", 0f, ModConfig.Growth_TarDuration.Value, attacker);
                    FeedbackManager.TriggerTarProc(victim);
                }
            }

            // Frost Blob Freeze Proc
            if (AttunementManager.TryGetActivePower(attacker, TrophyId.FrostBlob, out float frostPower))
            {
                bool isRanged = ctx.Hit.m_ranged;
                // Same chance rule as the tar proc: ranged uses power as a percent, melee the
                // light-attack chance setting.
                float chance = isRanged ? frostPower : ModConfig.FrostBlob_ChillProcChanceLight.Value;

                if (UnityEngine.Random.Range(0f, 100f) < chance)
                {
                    DamagePipeline.ApplyOnHitStatus(victim, "Frost", 0f, ModConfig.FrostBlob_ChillDuration.Value, attacker);
                    FeedbackManager.TriggerFrostProc(victim);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the mod is off or nothing is attuned; otherwise it builds label and
    /// description pairs for status, active rites, inactive rites and set synergies.
    /// </summary>
    private static IEnumerable<(string Label, string Description)>? ProvideGlossaryCategory(Player? player)
    {
        if (player == null || !ModConfig.ModEnabled.Value)
            return null;

        var attunedEntries = AttunementManager.GetAttunedEntries(player);
        if (attunedEntries.Count == 0)
            return null;

        var seMan = player.GetSEMan();
        SE_Rested? rested = seMan?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        bool isRested = rested != null;

        // While Rested, comfort comes from the Rested effect; otherwise the player's current
        // comfort is shown, so the panel can still state what is needed.
        int comfort = isRested
            ? SERestedPatch.GetComfortLevel(rested!)
            : SERestedPatch.GetPlayerComfort(player);

        int unlockedSlots = PowerCalculator.GetActiveSlots(comfort);
        // Active rites are the first attuned entries, up to the unlocked slot count. Example: 3
        // attuned at Reservoir comfort 5 unlocks 2 slots, so two show as active and the third as
        // inactive. When not Rested, none are active.
        int activeSlots = isRested
            ? Math.Min(attunedEntries.Count, unlockedSlots)
            : 0;

        var list = new List<(string Label, string Description)>();

        string statusHeader = isRested
            ? $"{activeSlots}/{unlockedSlots} Active (Comfort {comfort} • {ModConfig.ProgressionType.Value} Model)"
            : $"Inactive (Requires Rested • Comfort {comfort})";
        list.Add(("Attunement Status", statusHeader));

        // Active Rites
        if (activeSlots > 0)
        {
            list.Add(("<color=#FFD700><b>Active Rites:</b></color>", ""));
            for (int i = 0; i < activeSlots; i++)
            {
                var entry = attunedEntries[i];
                if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite))
                {
                    float percent = PowerCalculator.GetSlotPercent(i, comfort);
                    // Slot 0 is labeled Anchor; later slots use 1-based numbers.
                    string slotLabel = i == 0 ? "Anchor" : $"Slot {i + 1}";
                    string desc = rite.GetFormattedDescription(comfort, i);
                    list.Add(($"• <color=#00FFFF>{rite.DisplayName}</color> ({rite.CreatureName}) <color=#FFD700>[{slotLabel}: {percent:0.#}%]</color>", desc));
                }
            }
        }

        // Inactive Rites
        if (attunedEntries.Count > activeSlots)
        {
            string inactiveHeader = isRested ? "<color=#808080><b>Inactive Rites (Requires Higher Comfort):</b></color>" : "<color=#808080><b>Inactive Rites (Requires Rested):</b></color>";
            list.Add((inactiveHeader, ""));
            for (int i = activeSlots; i < attunedEntries.Count; i++)
            {
                var entry = attunedEntries[i];
                if (RiteDatabase.TryGetRite(entry.PrefabName, out var rite))
                {
                    // When not Rested, entries within the unlocked count only need Rested; the
                    // rest need Rested and a higher comfort.
                    string requirement = isRested
                        ? $"Slot {i + 1} • Requires Comfort {AttunementManager.GetRequiredComfortForSlot(i)}"
                        : i < unlockedSlots
                            ? $"Slot {i + 1} • Requires Rested"
                            : $"Slot {i + 1} • Requires Rested & Comfort {AttunementManager.GetRequiredComfortForSlot(i)}";
                    string desc = rite.GetBaseDescription();
                    list.Add(($"<color=#757575>• {rite.DisplayName} ({rite.CreatureName}) [{requirement}]: {desc}</color>", ""));
                }
            }
        }

        // Set Bonuses
        if (isRested && activeSlots > 0)
        {
            // Synergies are listed only while Rested with at least one active rite, and only sets
            // with two or more counted members appear.
            var activeSetCounts = AttunementManager.GetActiveSetCounts(player);
            bool hasSetHeader = false;

            foreach (var (setId, equipped) in activeSetCounts)
            {
                if (SetDatabase.TryGetSet(setId, out var set))
                {
                    if (equipped >= 2)
                    {
                        // The section header is added once, before the first qualifying set, so no
                        // header appears when no set qualifies.
                        if (!hasSetHeader)
                        {
                            list.Add(("<color=#FFD700><b>Active Set Synergies:</b></color>", ""));
                            hasSetHeader = true;
                        }

                        string setHeader = $"• <color=#00FFFF>{set.Name}</color> ({equipped}/{set.Members.Length} Pieces)";
                        list.Add((setHeader, ""));

                        if (set.TwoPieceBonus != null)
                        {
                            list.Add(("    (2pc) Bonus", set.TwoPieceBonus));
                        }

                        if (set.ThreePieceBonus != null)
                        {
                            // A bonus not yet reached is still listed, greyed out, with the piece
                            // count it needs.
                            if (equipped >= 3)
                            {
                                list.Add(("    (3pc) Bonus", set.ThreePieceBonus));
                            }
                            else
                            {
                                list.Add(($"<color=#757575>    (3pc) Bonus: {set.ThreePieceBonus} [Requires 3]</color>", ""));
                            }
                        }

                        if (set.FourPieceBonus != null)
                        {
                            if (equipped >= 4)
                            {
                                list.Add(("    (4pc) Bonus", set.FourPieceBonus));
                            }
                            else
                            {
                                list.Add(($"<color=#757575>    (4pc) Bonus: {set.FourPieceBonus} [Requires 4]</color>", ""));
                            }
                        }
                    }
                }
            }
        }

        return list;
    }
}
