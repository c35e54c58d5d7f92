/*
 * Stand-in for Valheim's game assembly, part 2: status effects, their manager and effect areas.
 * SEMan follows the game's flow where the plug-in hooks it: adding an effect by name hash clones
 * the game's template from ObjectDB, adds it and calls its Setup (or, when it is there and
 * resetTime is set, its ResetTime); Update advances each effect and stops and removes those that
 * are done. SE_Rested's Setup and ResetTime call UpdateTTL, which sets the game's own duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public float m_ttl;
    public Character m_character;

    protected float m_time;
    protected GameObject[] m_startEffectInstances = Array.Empty<GameObject>();

    public int NameHash() => name.GetStableHashCode();

    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Setup(Character character) => m_character = character;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public float GetRemaningTime() => m_ttl - m_time;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ResetTime() => m_time = 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetTooltipString() => m_tooltip;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Stop()
    {
    }
}

public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetTooltipString()
    {
        var sb = new StringBuilder(m_tooltip);
        AppendPercent(sb, "$se_healthregen", m_healthRegenMultiplier - 1f);
        AppendPercent(sb, "$se_staminaregen", m_staminaRegenMultiplier - 1f);
        AppendPercent(sb, "$se_eitrregen", m_eitrRegenMultiplier - 1f);
        AppendPercent(sb, "$se_skillgain", m_raiseSkill != Skills.SkillType.None ? m_raiseSkillModifier : 0f);
        return sb.ToString();
    }

    private static void AppendPercent(StringBuilder sb, string label, float fraction)
    {
        if (Math.Abs(fraction) > 0.001f)
        {
            sb.Append($"\n{label}: {fraction * 100f:+0;-0}%");
        }
    }
}

public class SE_Rested : SE_Stats
{
    public float m_baseTTL = 480f;
    public float m_TTLPerComfortLevel = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ResetTime() => UpdateTTL();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt) => base.UpdateStatusEffect(dt);

    /// <summary>The game's duration: a base plus a share for each comfort level above the first.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTTL()
    {
        int comfort = m_character is Player player ? Math.Max(1, player.GetComfortLevel()) : 1;
        m_ttl = m_baseTTL + (comfort - 1) * m_TTLPerComfortLevel;
        m_time = 0f;
    }

    /// <summary>One for resting, one for shelter, and the comfort of each piece within ten metres.</summary>
    public static int CalculateComfortLevel(bool inShelter, Vector3 position)
    {
        int comfort = 1 + (inShelter ? 1 : 0);
        // This stub adds the comfort of every piece in range, while the game counts only the
        // highest comfort within each comfort group, so several nearby pieces of one group give a
        // higher level here than in the game.
        foreach (Piece piece in Piece.s_allPieces)
        {
            if (piece != null && Vector3.Distance(piece.transform.position, position) <= 10f)
            {
                comfort += piece.m_comfort;
            }
        }
        return comfort;
    }
}

public class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    public static readonly int s_statusEffectCampFire = "CampFire".GetStableHashCode();
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectCold = "Cold".GetStableHashCode();
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectSmoked = "Smoked".GetStableHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(se => se.NameHash() == nameHash);

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return template == null ? null : AddStatusEffect(template, resetTime, itemLevel, skillLevel, worldLevel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
            }
            return existing;
        }

        StatusEffect added = statusEffect.Clone();
        m_statusEffects.Add(added);
        added.Setup(m_character);
        return added;
    }

    public void RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (m_statusEffects.Remove(se))
        {
            se.Stop();
        }
    }

    public void RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se != null)
        {
            RemoveStatusEffect(se, quiet);
        }
    }

    /// <summary>The game's per-frame update of the character's effects.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            if (m_statusEffects.Contains(se))
            {
                se.UpdateStatusEffect(dt);
            }
            if (m_statusEffects.Contains(se) && se.IsDone())
            {
                RemoveStatusEffect(se);
            }
        }
    }
}

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        Heat = 1,
        WarmCozyArea = 64
    }

    private static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type;
    public float m_radius = 3f;

    private void Awake() => s_allAreas.Add(this);

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        s_allAreas.RemoveAll(a => a == null);
        return s_allAreas.FirstOrDefault(a => (a.m_type & type) != 0 && Vector3.Distance(a.transform.position, p) <= a.m_radius + radius);
    }
}
