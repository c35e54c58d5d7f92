/*
 * Stand-in for VikingLib (the maker's shared library, in no registry), its combat part: the damage
 * pipeline, the per-hit damage context and proc cooldowns. As VikingLib hooks the game, the
 * pipeline patches the game's Character.Damage(HitData) with Harmony when its first handler is
 * registered. For each hit it builds a DamageContext, runs the ModifyAttack handlers in priority
 * order, OnHitTaken, and OnLethalHit when the hit would kill; the game then applies the resulting
 * damage (none after DefyDeath); then come the PostHit handlers, OnCriticalHit when the attacker's
 * critical strike chance rolls, and OnKill when the target died.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using VikingLib.Stats;

namespace VikingLib.Combat
{
    public enum DamageType
    {
        Blunt,
        Slash,
        Pierce,
        Chop,
        Fire,
        Frost,
        Lightning,
        Poison,
        Spirit
    }

    public enum DamagePhase
    {
        ModifyAttack,
        PostHit
    }

    public sealed class DamageContext
    {
        private static readonly DamageType[] Physical = { DamageType.Blunt, DamageType.Slash, DamageType.Pierce };
        private static readonly DamageType[] Elemental = { DamageType.Fire, DamageType.Frost, DamageType.Lightning, DamageType.Poison, DamageType.Spirit };

        private readonly Dictionary<DamageType, float> m_raw = new Dictionary<DamageType, float>();
        private readonly Dictionary<DamageType, float> m_extra = new Dictionary<DamageType, float>();
        private readonly Dictionary<DamageType, float> m_typeMultiplier = new Dictionary<DamageType, float>();
        private float m_multiplier = 1f;
        private float m_increased;

        public DamageContext(Character attacker, Character target, HitData hit)
        {
            Attacker = attacker;
            Target = target;
            Hit = hit;
            foreach (DamageType type in Enum.GetValues(typeof(DamageType)))
            {
                m_raw[type] = Get(ref hit.m_damage, type);
            }
        }

        public Character Attacker { get; }
        public Character Target { get; }
        public HitData Hit { get; }
        public bool DeathDefied { get; private set; }

        /// <summary>Scales all damage, or only the given type.</summary>
        public void AddMultiplier(float multiplier, string label, DamageType? type = null)
        {
            if (type is DamageType only)
            {
                m_typeMultiplier[only] = GetTypeMultiplier(only) * multiplier;
            }
            else
            {
                m_multiplier *= multiplier;
            }
        }

        /// <summary>Increases are summed and applied once: 0.25 and 0.25 make +50%.</summary>
        public void AddIncreasedPercent(float percent, string label) => m_increased += percent;

        /// <summary>Adds that fraction of the hit's physical damage as damage of the given type.</summary>
        public void AddExtraDamageFromPhysical(DamageType type, float fraction, string label)
        {
            float physical = Physical.Sum(t => m_raw[t]);
            m_extra[type] = (m_extra.TryGetValue(type, out float extra) ? extra : 0f) + physical * fraction;
        }

        public float GetDamage(DamageType type)
        {
            float extra = m_extra.TryGetValue(type, out float value) ? value : 0f;
            return (m_raw[type] + extra) * GetTypeMultiplier(type) * m_multiplier * (1f + m_increased);
        }

        public float GetTotalDamage() => m_raw.Keys.Sum(GetDamage);

        public float GetTotalElementalDamage() => Elemental.Sum(GetDamage);

        /// <summary>The hit's damage before any handler changed it.</summary>
        public float GetRawTotalDamage() => m_raw.Values.Sum();

        /// <summary>The target survives this hit: the game applies none of its damage.</summary>
        public void DefyDeath(string label) => DeathDefied = true;

        internal void WriteTo(HitData hit)
        {
            foreach (DamageType type in m_raw.Keys)
            {
                Get(ref hit.m_damage, type) = DeathDefied ? 0f : GetDamage(type);
            }
        }

        private float GetTypeMultiplier(DamageType type) => m_typeMultiplier.TryGetValue(type, out float value) ? value : 1f;

        internal static ref float Get(ref HitData.DamageTypes damage, DamageType type)
        {
            switch (type)
            {
                case DamageType.Blunt: return ref damage.m_blunt;
                case DamageType.Slash: return ref damage.m_slash;
                case DamageType.Pierce: return ref damage.m_pierce;
                case DamageType.Chop: return ref damage.m_chop;
                case DamageType.Fire: return ref damage.m_fire;
                case DamageType.Frost: return ref damage.m_frost;
                case DamageType.Lightning: return ref damage.m_lightning;
                case DamageType.Poison: return ref damage.m_poison;
                default: return ref damage.m_spirit;
            }
        }
    }

    public static class DamagePipeline
    {
        private static readonly List<(DamagePhase Phase, int Priority, Action<DamageContext> Handler)> s_handlers = new List<(DamagePhase, int, Action<DamageContext>)>();
        private static bool s_bypass;

        static DamagePipeline()
        {
            new Harmony("com.vallerex.vikinglib").Patch(
                AccessTools.Method(typeof(Character), nameof(Character.Damage)),
                prefix: new HarmonyMethod(typeof(DamagePipeline), nameof(DamagePrefix)),
                postfix: new HarmonyMethod(typeof(DamagePipeline), nameof(DamagePostfix)));
        }

        public static event Action<DamageContext> OnHitTaken;
        public static event Action<DamageContext> OnLethalHit;
        public static event Action<Character, Character, DamageContext> OnKill;
        public static event Action<Character, Character, DamageContext> OnCriticalHit;

        /// <summary>Handlers of a phase run by ascending priority, in registration order among equals.</summary>
        public static void RegisterHandler(DamagePhase phase, int priority, Action<DamageContext> handler)
        {
            s_handlers.Add((phase, priority, handler));
        }

        /// <summary>
        /// Deals the fraction of the hit's raw damage to target as that type, from source, outside
        /// the pipeline so that it starts no procs of its own; false when there is nothing to deal.
        /// </summary>
        public static bool ReflectDamage(Character source, Character target, DamageContext ctx, float fraction, DamageType type, string label)
        {
            float amount = ctx.GetRawTotalDamage() * fraction;
            if (target == null || target.IsDead() || amount <= 0f)
            {
                return false;
            }

            var hit = new HitData { m_point = target.GetCenterPoint() };
            DamageContext.Get(ref hit.m_damage, type) = amount;
            hit.SetAttacker(source);
            s_bypass = true;
            try
            {
                target.Damage(hit);
            }
            finally
            {
                s_bypass = false;
            }
            return true;
        }

        /// <summary>Puts the named status effect on the target for the given seconds.</summary>
        public static void ApplyOnHitStatus(Character target, string statusName, float power, float duration, Character source)
        {
            StatusEffect effect = target?.GetSEMan()?.AddStatusEffect(statusName.GetStableHashCode(), true);
            if (effect != null)
            {
                effect.m_ttl = duration;
            }
        }

        private static void Run(DamagePhase phase, DamageContext ctx)
        {
            foreach (var entry in s_handlers.Where(h => h.Phase == phase).OrderBy(h => h.Priority).ToList())
            {
                entry.Handler(ctx);
            }
        }

        private static void DamagePrefix(Character __instance, HitData hit, out DamageContext __state)
        {
            __state = null;
            if (s_bypass || __instance.IsDead())
            {
                return;
            }

            var ctx = new DamageContext(hit.GetAttacker(), __instance, hit);
            Run(DamagePhase.ModifyAttack, ctx);
            OnHitTaken?.Invoke(ctx);
            if (ctx.GetTotalDamage() >= __instance.GetHealth())
            {
                OnLethalHit?.Invoke(ctx);
            }
            ctx.WriteTo(hit);
            __state = ctx;
        }

        private static void DamagePostfix(Character __instance, DamageContext __state)
        {
            if (__state == null)
            {
                return;
            }

            Run(DamagePhase.PostHit, __state);
            Character attacker = __state.Attacker;
            if (attacker != null && UnityEngine.Random.Range(0f, 1f) < CharacterStatManager.GetFlatValue(attacker, CharacterStats.CriticalStrikeChance))
            {
                OnCriticalHit?.Invoke(attacker, __instance, __state);
            }
            if (attacker != null && __instance.IsDead())
            {
                OnKill?.Invoke(attacker, __instance, __state);
            }
        }
    }

    /// <summary>Per character and key, a proc may fire again once its cooldown has passed.</summary>
    public static class ProcCooldownManager
    {
        private static readonly Dictionary<(Character, string), double> s_readyAt = new Dictionary<(Character, string), double>();

        /// <summary>
        /// True, and the cooldown starts, when none of that key runs for the character. The
        /// internal time is the game's world clock (ZNet); otherwise the engine's clock.
        /// </summary>
        public static bool TryTrigger(Character character, string key, float cooldown, bool useInternalTime = false)
        {
            double now = useInternalTime && ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.timeAsDouble;
            if (s_readyAt.TryGetValue((character, key), out double readyAt) && now < readyAt)
            {
                return false;
            }
            s_readyAt[(character, key)] = now + cooldown;
            return true;
        }
    }
}
