/*
 * Stand-in for Valheim's game assembly (assembly_valheim), part 1: characters, the player and
 * hits. Members are public, as in the publicized assembly that mods compile against. The player
 * follows the game's flow where the plug-in hooks it: UpdateEnvStatusEffects decides Resting from
 * fire, shelter or sitting, threats, weather effects and actions, and grants Rested while resting;
 * Save and Load carry its custom data; OnSpawned is called by the host when it spawns the player.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public bool m_tamed;
    public bool m_swimming;
    public bool m_inWater;
    public Vector3 m_velocity;

    protected SEMan m_seman;

    protected virtual void Awake() => m_seman = new SEMan(this);

    public SEMan GetSEMan() => m_seman;

    public float GetHealth() => m_health;

    public float GetMaxHealth() => m_maxHealth;

    public bool IsDead() => m_health <= 0f;

    public virtual bool IsPlayer() => false;

    public bool IsTamed() => m_tamed;

    public bool IsSwimming() => m_swimming;

    public bool InWater() => m_inWater;

    public Vector3 GetVelocity() => m_velocity;

    public Vector3 GetCenterPoint() => transform.position + Vector3.up;

    public Vector3 GetHeadPoint() => transform.position + Vector3.up * 1.8f;

    public void Heal(float hp, bool showText = true)
    {
        if (!IsDead())
        {
            m_health = Math.Min(m_maxHealth, m_health + hp);
        }
    }

    /// <summary>The game's damage: the hit's total comes off health, and at zero the character dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (!IsDead())
        {
            m_health = Math.Max(0f, m_health - hit.GetTotalDamage());
        }
    }
}

public class Humanoid : Character
{
}

public class Inventory
{
    public float m_totalWeight;

    public float GetTotalWeight() => m_totalWeight;
}

public static class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public static class Skills
{
    public enum SkillType
    {
        None = 0,
        All = 999
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    public float m_maxCarryWeight = 300f;
    public int m_comfortLevel;
    public bool m_inShelter;
    public bool m_sitting;
    public bool m_sensed;
    public bool m_attacking;
    public bool m_dodging;
    public bool m_inInterior;

    private readonly Inventory m_inventory = new Inventory();
    private float m_nearFireTimer = 100f;

    public override bool IsPlayer() => true;

    public int GetComfortLevel() => m_comfortLevel;

    public bool InShelter() => m_inShelter;

    public bool IsSitting() => m_sitting;

    public bool IsSensed() => m_sensed;

    public bool InAttack() => m_attacking;

    public bool InDodge() => m_dodging;

    public bool InInterior() => m_inInterior;

    public Inventory GetInventory() => m_inventory;

    public float GetMaxCarryWeight() => m_maxCarryWeight;

    public float GetMaxStamina() => m_maxStamina;

    public void AddStamina(float v) => m_stamina = Math.Min(m_maxStamina, m_stamina + v);

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        Console.WriteLine($"[Message {type}] {msg}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_customData.Count);
        foreach (var pair in m_customData)
        {
            pkg.Write(pair.Key);
            pkg.Write(pair.Value);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_customData.Clear();
        for (int count = pkg.ReadInt(); count > 0; count--)
        {
            m_customData[pkg.ReadString()] = pkg.ReadString();
        }
    }

    /// <summary>
    /// The player rests near a fire while sheltered or sitting, unsensed, dry (or in a warm cozy
    /// area), not cold, freezing, burning or smoked, and not swimming, attacking, dodging or dead.
    /// While resting the game keeps granting Rested at the comfort it finds around the player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEnvStatusEffects(float dt)
    {
        Vector3 position = transform.position;
        m_nearFireTimer = EffectArea.IsPointInsideArea(position, EffectArea.Type.Heat) != null ? 0f : m_nearFireTimer + dt;
        m_comfortLevel = SE_Rested.CalculateComfortLevel(InShelter(), position);

        bool wet = m_seman.HaveStatusEffect(SEMan.s_statusEffectWet) && EffectArea.IsPointInsideArea(position, EffectArea.Type.WarmCozyArea, 1f) == null;
        bool weather = wet || m_seman.HaveStatusEffect(SEMan.s_statusEffectCold) || m_seman.HaveStatusEffect(SEMan.s_statusEffectFreezing)
            || m_seman.HaveStatusEffect(SEMan.s_statusEffectBurning) || m_seman.HaveStatusEffect(SEMan.s_statusEffectSmoked);
        bool resting = m_nearFireTimer < 0.25f && (InShelter() || IsSitting()) && !IsSensed() && !weather
            && !IsSwimming() && !InAttack() && !InDodge() && !IsDead();

        if (resting)
        {
            if (!m_seman.HaveStatusEffect(SEMan.s_statusEffectResting))
            {
                m_seman.AddStatusEffect(SEMan.s_statusEffectResting);
            }
            m_seman.AddStatusEffect(SEMan.s_statusEffectRested, true);
        }
        else if (m_seman.HaveStatusEffect(SEMan.s_statusEffectResting))
        {
            m_seman.RemoveStatusEffect(SEMan.s_statusEffectResting);
        }
    }
}

/// <summary>The game's serialisation package, here a plain sequence of values read back in order.</summary>
public class ZPackage
{
    private readonly List<object> m_values = new List<object>();
    private int m_read;

    public void Write(int value) => m_values.Add(value);

    public void Write(string value) => m_values.Add(value);

    public int ReadInt() => (int)m_values[m_read++];

    public string ReadString() => (string)m_values[m_read++];
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public bool m_ranged;

    private Character m_attacker;

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotalDamage() => m_blunt + m_slash + m_pierce + m_chop + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public void SetAttacker(Character attacker) => m_attacker = attacker;

    public Character GetAttacker() => m_attacker;
}
