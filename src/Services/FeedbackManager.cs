/*
 * Spawns named visual and sound prefabs for the mod's gameplay events, and for two events also
 * applies fire damage or a frost status to creatures in range. Every effect goes through
 * SpawnEffect, which returns nothing when sensory feedback is off or no ZNetScene exists, tries
 * the primary name then each fallback, and gives the spawned object a limited lifetime. The public
 * trigger methods check the feedback toggle and a null target, spawn one or more effects, and show
 * floating text only when combat floating text is also enabled. Attunement also attaches a
 * reusable TrophyEmissionFlasher to the displayed item, which pulses emission through a
 * MaterialPropertyBlock and a point light over several frames.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RestedRites.Configuration;
using UnityEngine;

namespace RestedRites.Services
{
    /// <summary>
    /// Centralized sensory feedback and audio-visual trigger manager for Rested Rites.
    /// Resolves particle and sound prefabs at runtime via the ZNetScene cache,
    /// with fallbacks and a global sensory feedback toggle.
    /// </summary>
    public static class FeedbackManager
    {
        /// <summary>
        /// Spawns a Valheim ZNetScene visual/sound prefab, with fallback support and global config check.
        /// </summary>
        public static GameObject SpawnEffect(
            string primaryPrefab,
            Vector3 position,
            Quaternion rotation,
            params string[] fallbacks)
        {
            // A duration of zero means no forced lifetime, so the instance keeps its own
            // TimedDestruction or is otherwise removed after five seconds.
            return SpawnEffect(primaryPrefab, position, rotation, 0f, fallbacks);
        }

        /// <summary>
        /// Returns the spawned instance, or null when feedback is disabled, ZNetScene is not
        /// loaded, or neither the primary nor any fallback name resolves to a prefab.
        /// </summary>
        public static GameObject SpawnEffect(
            string primaryPrefab,
            Vector3 position,
            Quaternion rotation,
            float durationSeconds,
            params string[] fallbacks)
        {
            // Check if sensory feedback is completely disabled globally
            if (!ModConfig.EnableSensoryFeedback.Value || ZNetScene.instance == null)
            {
                // Every caller in this class ignores the return value, so a null here just means
                // nothing appears.
                return null;
            }

            // Attempt primary prefab first
            GameObject prefab = ZNetScene.instance.GetPrefab(primaryPrefab);

            // Fallback check loop
            if (prefab == null && fallbacks != null)
            {
                // Fallbacks are only consulted when the primary name is unknown, and are tried in
                // the order given; the first that resolves is used and the rest are skipped.
                foreach (var fallback in fallbacks)
                {
                    prefab = ZNetScene.instance.GetPrefab(fallback);
                    if (prefab != null)
                    {
                        break;
                    }
                }
            }

            if (prefab != null)
            {
                // The prefab is instantiated locally with Object.Instantiate rather than through a
                // network spawn, so other clients do not receive this instance.
                var instantiated = UnityEngine.Object.Instantiate(prefab, position, rotation);
                if (instantiated != null)
                {
                    // Ensure looping fallback particles terminate after the requested duration
                    if (durationSeconds > 0.01f)
                    {
                        // Durations of 0.01 seconds or less fall through to the default lifetime
                        // branch below.
                        var particleSystems = instantiated.GetComponentsInChildren<ParticleSystem>();
                        foreach (var ps in particleSystems)
                        {
                            var main = ps.main;
                            // Speed up particle simulation for short durations (never slower than normal speed).
                            float timeScale = Mathf.Max(1.0f, 1.5f / durationSeconds);
                            main.simulationSpeed = timeScale;
                            // Lowers the prefab's particle cap to 15 but leaves a cap that is
                            // already smaller unchanged.
                            main.maxParticles = Math.Min(main.maxParticles, 15); // Hard particle ceiling cap to prevent visual ghosting/smear under spam
                            
                            var emission = ps.emission;
                            // Applied once to the fresh instance, so each system emits at 40% of
                            // the prefab's configured rate.
                            emission.rateOverTimeMultiplier *= 0.4f; 
                        }

                        // CancelInvoke cancels any Invoke calls scheduled by the prefab's own
                        // TimedDestruction, so the Destroy below alone decides when this instance
                        // is removed.
                        var td = instantiated.GetComponent<TimedDestruction>();
                        if (td != null)
                        {
                            td.CancelInvoke();
                        }
                        UnityEngine.Object.Destroy(instantiated, durationSeconds);
                    }
                    else if (instantiated.GetComponent<TimedDestruction>() == null)
                    {
                        // Instances with no requested duration and no TimedDestruction of their
                        // own would otherwise remain in the scene indefinitely, so they are
                        // removed after five seconds.
                        UnityEngine.Object.Destroy(instantiated, 5f);
                    }
                }
                return instantiated;
            }
            return null;
        }

        /// <summary>
        /// Triggers an attunement burst (stand effects or sound) with trophy emission flash.
        /// </summary>
        public static void TriggerAttunement(ItemStand stand, string riteName)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || stand == null)
            {
                return;
            }

            // Every effect and text popup for the attunement is placed relative to the stand's
            // root position.
            Vector3 pos = stand.transform.position;

            // 1. Trigger cached visual emission flash on attunement
            GameObject displayedItem = ItemStandVisualItemRef(stand);
            // The object to flash is chosen in order: the stand's private visual item, then the
            // first child of m_attachOther, then the stand's own GameObject as a last resort.
            if (displayedItem == null && stand.m_attachOther != null && stand.m_attachOther.childCount > 0)
            {
                displayedItem = stand.m_attachOther.GetChild(0).gameObject;
            }
            if (displayedItem == null)
            {
                displayedItem = stand.gameObject;
            }

            if (displayedItem != null)
            {
                // The flasher is added once and reused, so repeated attunements on the same item
                // restart the same component instead of stacking several.
                var flasher = displayedItem.GetComponent<TrophyEmissionFlasher>();
                if (flasher == null)
                {
                    flasher = displayedItem.AddComponent<TrophyEmissionFlasher>();
                }
                // A warm gold flash lasting 0.8 seconds; the stand is passed so the flasher can
                // also collect renderers under its attach and drop points.
                flasher.Flash(stand, new Color(1f, 0.8f, 0.35f), 0.8f);
            }

            // 2. Spawn effects: tries native stand effects first, falls back to explicit prefabs
            if (stand.m_effects != null && stand.m_effects.HasEffects())
            {
                // The stand's own effect list is used when it has entries; the explicit sound
                // prefab and its hammer fallback are used only when it has none.
                stand.m_effects.Create(pos, Quaternion.identity, null, 1.0f, -1);
            }
            else
            {
                SpawnEffect("sfx_lore", pos, Quaternion.identity, "sfx_build_hammer_stone");
            }

            // 3. Float text popup
            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // The text is raised 0.6 units above the stand so it appears over the displayed
                // item.
                DamageText.instance.ShowText(DamageText.TextType.Bonus, pos + Vector3.up * 0.6f, $"* Attuned: {riteName} *", false);
            }
        }

        /// <summary>
        /// Harmony field accessor that reads the stand's private m_visualItem field directly,
        /// without reflection on each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemStand, GameObject> ItemStandVisualItemRef =
            AccessTools.FieldRefAccess<ItemStand, GameObject>("m_visualItem");

        /// <summary>
        /// Cached visual flasher component that uses MaterialPropertyBlock to avoid modifying shared trophy materials.
        /// </summary>
        private class TrophyEmissionFlasher : MonoBehaviour
        {
            /// <summary>
            /// Shader property IDs are computed once and shared by every flasher instance.
            /// </summary>
            private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
            private static readonly int ColorId = Shader.PropertyToID("_Color");

            /// <summary>
            /// Starts as an empty array so SetIntensity does nothing harmful if it runs before
            /// renderers are discovered.
            /// </summary>
            private Renderer[] _renderers = Array.Empty<Renderer>();
            private MaterialPropertyBlock _propBlock;
            private Light _flashLight;
            private Color _targetColor;
            private float _duration;
            private float _elapsed;

            /// <summary>
            /// Awake runs as soon as AddComponent attaches the flasher, before Flash is called; at
            /// that point only this object's own child renderers are known.
            /// </summary>
            private void Awake()
            {
                _propBlock = new MaterialPropertyBlock();
                DiscoverRenderers();
            }

            /// <summary>
            /// Rebuilds the renderer list from scratch on each call, including inactive children,
            /// so items swapped on the stand since the last flash are picked up.
            /// </summary>
            public void DiscoverRenderers(ItemStand stand = null)
            {
                var renderersList = new List<Renderer>();
                renderersList.AddRange(GetComponentsInChildren<Renderer>(true));

                // In Valheim, visual trophy models are often instantiated under m_attachOther or m_dropSpawnPoint
                if (stand != null)
                {
                    if (stand.m_attachOther != null)
                    {
                        renderersList.AddRange(stand.m_attachOther.GetComponentsInChildren<Renderer>(true));
                    }
                    if (stand.m_dropSpawnPoint != null)
                    {
                        renderersList.AddRange(stand.m_dropSpawnPoint.GetComponentsInChildren<Renderer>(true));
                    }
                }

                // Exclude renderers belonging to the stand itself to prevent unwanted coloring
                if (stand != null)
                {
                    var standRenderers = stand.GetComponents<Renderer>();
                    // Only renderers on the stand's root object are removed; renderers on the
                    // stand's child objects that were collected above stay in the list.
                    renderersList.RemoveAll(r => Array.IndexOf(standRenderers, r) >= 0);
                }

                _renderers = renderersList.ToArray();
                foreach (var r in _renderers)
                {
                    if (r != null)
                    {
                        foreach (var mat in r.sharedMaterials)
                        {
                            if (mat != null)
                            {
                                // The keyword is enabled on the shared materials so the emission
                                // colour set through the property block is rendered; it stays
                                // enabled after the flash ends.
                                mat.EnableKeyword("_EMISSION");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Calling Flash again while a pulse is running restarts it from zero with the new
            /// colour and duration.
            /// </summary>
            public void Flash(ItemStand stand, Color color, float duration)
            {
                _targetColor = color;
                // The 0.1 s minimum keeps the division in Update away from zero and very short
                // durations.
                _duration = Mathf.Max(0.1f, duration);
                _elapsed = 0f;
                DiscoverRenderers(stand);

                // The point light is found or created and configured once; later flashes only
                // change its colour and intensity.
                if (_flashLight == null)
                {
                    _flashLight = gameObject.GetComponent<Light>();
                    if (_flashLight == null)
                    {
                        _flashLight = gameObject.AddComponent<Light>();
                    }
                    _flashLight.type = LightType.Point;
                    _flashLight.range = 2.0f;
                    _flashLight.shadows = LightShadows.None;
                }
                _flashLight.color = color;
                // The light starts dark and is ramped up by Update, matching the emission curve.
                _flashLight.intensity = 0f;
                _flashLight.enabled = true;

                // Re-enabling the component resumes Update, which disables it again when the pulse
                // completes.
                this.enabled = true;
            }

            private void Update()
            {
                _elapsed += Time.deltaTime;
                // t is the normalised progress, from 0 at the start of the pulse to 1 at its end.
                float t = _elapsed / _duration;

                // At the end the emission override is reset to zero and the component disables
                // itself, so Update stops running until the next Flash.
                if (t >= 1.0f)
                {
                    SetIntensity(0f);
                    if (_flashLight != null)
                    {
                        _flashLight.enabled = false;
                    }
                    this.enabled = false;
                    return;
                }

                // Pulse curve: peak at t=0.5
                float factor = Mathf.Sin(t * Mathf.PI);
                // Example: with duration 0.8 s and 0.2 s elapsed, t = 0.25 and sin(0.25π) ≈ 0.71,
                // so emission is about 71% of the target colour; it peaks at 1 when t = 0.5.
                SetIntensity(factor);

                // Update faint attached point light intensity to match
                if (_flashLight != null)
                {
                    // The light peaks at intensity 1.5 halfway through and falls back to 0 at the
                    // end.
                    _flashLight.intensity = factor * 1.5f;
                }
            }

            /// <summary>
            /// A factor of 0 writes back only the material's own emission, which removes the flash
            /// while keeping any glow the material already has.
            /// </summary>
            private void SetIntensity(float factor)
            {
                if (_renderers == null)
                {
                    return;
                }

                // The target colour is scaled by the pulse factor, for example gold (1, 0.8, 0.35)
                // at factor 0.5 becomes (0.5, 0.4, 0.175).
                Color targetEmission = _targetColor * factor;
                foreach (var r in _renderers)
                {
                    if (r != null)
                    {
                        // The existing block is read first so that other per-renderer overrides
                        // survive. Only the emission colour is replaced: the flash is added to the
                        // material's own emission, so a glowing trophy keeps its glow afterwards.
                        r.GetPropertyBlock(_propBlock);
                        Material mat = r.sharedMaterial;
                        // Only the first shared material is read; a missing material or one
                        // without an emission property counts as black.
                        Color ownEmission = mat != null && mat.HasProperty(EmissionColorId) ? mat.GetColor(EmissionColorId) : Color.black;
                        _propBlock.SetColor(EmissionColorId, ownEmission + targetEmission);
                        r.SetPropertyBlock(_propBlock);
                    }
                }
            }

            /// <summary>
            /// Unity also calls OnDisable when the object is destroyed or deactivated mid-pulse, so
            /// the renderers and light are reset in those cases as well.
            /// </summary>
            private void OnDisable()
            {
                // Safety reset
                SetIntensity(0f);
                if (_flashLight != null)
                {
                    _flashLight.enabled = false;
                }
            }
        }

        /// <summary>
        /// Triggers a Stamina Burst pulse.
        /// </summary>
        public static void TriggerStaminaBurst(Player player)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            // The visual has a mead fallback; the sound on the next line has none and is simply
            // skipped if its name is unknown.
            SpawnEffect("vfx_StaminaUpgrade", player.transform.position, Quaternion.identity, "vfx_MeadStrength");
            SpawnEffect("sfx_Potion_stamina_Start", player.transform.position, Quaternion.identity);
        }

        /// <summary>
        /// Triggers Bloodbound Strike impact (crit flash effect).
        /// </summary>
        public static void TriggerBloodboundStrike(Vector3 hitPoint, Vector3 fallbackPoint = default)
        {
            if (!ModConfig.EnableSensoryFeedback.Value)
            {
                return;
            }

            // A zero vector is treated as no position, so a hit exactly at the world origin uses
            // the fallback point; if both are zero the effect spawns at the origin.
            Vector3 pos = hitPoint != Vector3.zero ? hitPoint : fallbackPoint != Vector3.zero ? fallbackPoint : Vector3.zero;
            SpawnEffect("fx_crit", pos, Quaternion.identity, "vfx_corpse_destruction_hit");
        }

        /// <summary>
        /// Triggers Carapace Shield blocking effects and text popup.
        /// </summary>
        public static void TriggerCarapaceWard(Player player, Vector3 hitPoint)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            // Falls back to the player's centre point when no hit point is supplied.
            Vector3 pos = hitPoint != Vector3.zero ? hitPoint : player.GetCenterPoint();
            SpawnEffect("vfx_blocked", pos, Quaternion.identity);
            // The shield hit effect is centred on the player while the block visual and sound go
            // to the hit point.
            SpawnEffect("fx_StaffShield_Hit", player.transform.position, Quaternion.identity);
            SpawnEffect("sfx_metal_blocked_overlay", pos, Quaternion.identity);

            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // The configured mitigation is shown with no decimals, for example 25 becomes
                // CARAPACE WARD (-25%).
                DamageText.instance.ShowText(DamageText.TextType.Blocked, player.transform.position + Vector3.up * 0.5f, $"CARAPACE WARD (-{ModConfig.SeekerSoldier_DamageMitigation.Value:0}%)", true);
            }
        }

        /// <summary>
        /// Triggers Carapace Shield counter-strike text and offensive effect.
        /// </summary>
        public static void TriggerCarapaceCounter(Character target, float reflectedDamage)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || target == null)
            {
                return;
            }

            SpawnEffect("fx_StaffShield_Hit", target.transform.position, Quaternion.identity);

            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // Shows the reflected damage as a number slightly above the target's head.
                DamageText.instance.ShowText(DamageText.TextType.Weak, target.GetHeadPoint() + Vector3.up * 0.3f, reflectedDamage, false);
            }
        }

        /// <summary>
        /// Triggers Sanguine Revival visual and sound cues.
        /// </summary>
        public static void TriggerLastStand(Player player, float healAmount)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            SpawnEffect("vfx_HealthUpgrade", player.transform.position, Quaternion.identity, "vfx_Potion_health_medium");
            SpawnEffect("sfx_dverger_heal_finish", player.transform.position, Quaternion.identity);

            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // The heal amount appears as a number 0.5 units above the player's head point.
                DamageText.instance.ShowText(DamageText.TextType.Heal, player.GetHeadPoint() + Vector3.up * 0.5f, healAmount, true);
            }
        }

        /// <summary>
        /// Triggers healing text popup and feedback.
        /// </summary>
        public static void TriggerHeal(Player player, float healAmount)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            // 1. Floating text only (Valheim-style)
            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // Only text is shown here; no particle or sound prefab is spawned for an ordinary
                // heal.
                DamageText.instance.ShowText(DamageText.TextType.Heal, player.GetHeadPoint() + Vector3.up * 0.4f, healAmount, true);
            }
        }

        /// <summary>
        /// Triggers Tar proc visual.
        /// </summary>
        public static void TriggerTarProc(Character target)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || target == null)
            {
                return;
            }

            // Spawned at the target's centre point so the effect sits on the body rather than at
            // its feet.
            SpawnEffect("vfx_blobtar_hit", target.GetCenterPoint(), Quaternion.identity);
        }

        /// <summary>
        /// Triggers Frost proc visual.
        /// </summary>
        public static void TriggerFrostProc(Character target)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || target == null)
            {
                return;
            }

            SpawnEffect("vfx_Frost", target.GetCenterPoint(), Quaternion.identity);
        }

        /// <summary>
        /// Triggers speed boost sound effect.
        /// </summary>
        public static void TriggerSpeedBoost(Player player)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            // The swing sound is used only when the charge whoosh prefab cannot be found.
            SpawnEffect("sfx_frozenking_charge_whoosh", player.transform.position, Quaternion.identity, "sfx_club_swing");
        }

        /// <summary>
        /// Triggers Brenna Fireburst AOE fire damage & fireball VFX.
        /// </summary>
        public static void TriggerBrennaFireburst(Vector3 position, float damage, Player attacker)
        {
            // SpawnEffect checks the feedback toggle itself; the damage below applies either way.
            SpawnEffect("vfx_FireballHit", position, Quaternion.identity, "vfx_corpse_destruction_hit");

            // Damage of 0.1 or less skips the area query entirely, so only the visual is produced.
            if (damage > 0.1f)
            {
                // OverlapSphere returns colliders, and one character can own several, which is why
                // each is mapped to its parent Character and de-duplicated below.
                var hits = Physics.OverlapSphere(position, ModConfig.Brenna_BlastRadius.Value);
                var hitCharacters = new HashSet<Character>();
                foreach (var hit in hits)
                {
                    if (hit == null) continue;
                    var character = hit.GetComponentInParent<Character>();
                    // The attacker, all players and tamed creatures are excluded, so only wild
                    // creatures take the fire damage.
                    if (character != null && character != attacker && !character.IsPlayer() && !character.IsTamed())
                    {
                        // HashSet.Add returns false for a character already hit, so each character
                        // is damaged at most once per burst.
                        if (hitCharacters.Add(character))
                        {
                            var hitData = new HitData();
                            hitData.m_damage.m_fire = damage;
                            hitData.m_point = character.GetCenterPoint();
                            // The hit direction points away from the blast centre towards each
                            // character.
                            hitData.m_dir = (character.transform.position - position).normalized;
                            hitData.SetAttacker(attacker);
                            character.Damage(hitData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggers Geirrhafa Frost Fog proc visual and status applications.
        /// </summary>
        public static void TriggerGeirrhafaFrostFog(Vector3 position, Player player)
        {
            // As with the fireburst, the frost status is applied whether or not feedback is
            // enabled. A null player skips both the visual effect and the status.
            if (player == null)
            {
                // Returns before the visual and the area query, so nothing happens without a
                // player.
                return;
            }

            SpawnEffect("vfx_BombBlob_explode_frost", position, Quaternion.identity, "vfx_Frost");

            // The frost radius is a fixed 3.5 units, unlike the configurable fireburst radius.
            var hits = Physics.OverlapSphere(position, 3.5f);
            var hitCharacters = new HashSet<Character>();
            foreach (var hit in hits)
            {
                if (hit == null) continue;
                var character = hit.GetComponentInParent<Character>();
                if (character != null && character != player && !character.IsPlayer() && !character.IsTamed())
                {
                    if (hitCharacters.Add(character))
                    {
                        var seMan = character.GetSEMan();
                        // The status is looked up by the stable hash of its name, and characters
                        // without a status effect manager are skipped.
                        seMan?.AddStatusEffect("Frost".GetStableHashCode(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Triggers Shamanic Ward visual and shield sound effects.
        /// </summary>
        public static void TriggerShamanicWard(Player player, string debuffName)
        {
            if (!ModConfig.EnableSensoryFeedback.Value || player == null)
            {
                return;
            }

            // The shield hit visual and lore sound both spawn at the player's position, neither
            // with a fallback.
            SpawnEffect("fx_StaffShield_Hit", player.transform.position, Quaternion.identity);
            SpawnEffect("sfx_lore", player.transform.position, Quaternion.identity);

            if (ModConfig.EnableCombatFloatingText.Value && DamageText.instance != null)
            {
                // The warded debuff's name is shown 0.5 units above the player's head.
                DamageText.instance.ShowText(DamageText.TextType.Bonus, player.GetHeadPoint() + Vector3.up * 0.5f, $"WARDED: {debuffName}", true);
            }
        }

    }
}
