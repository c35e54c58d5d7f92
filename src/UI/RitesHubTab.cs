/*
 * Builds the Rites hub tab: a compact portal summary and a full view of three cards, all rebuilt
 * from the local player's live state each time they are requested. Every builder reads the Rested
 * status effect and resolves a comfort value, which sets the number of unlocked slots. Those slots
 * cap how many attuned entries count as active, and not being Rested always gives zero. The
 * reorder buttons call AttunementManager.SwapSlots and ask the hub context to rebuild only when
 * the swap reports success. Trophy and tab sprites are registered into the shared atlas under
 * string keys on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RestedRites.Patches;
using RestedRites.Rites;
using RestedRites.Services;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Rendering;
using Core = VikingLib.UI.Hub.Core;

namespace RestedRites.UI
{
    /// <summary>
    /// Structured hub tab registration for Rested Rites.
    /// Displays comfort reservoir details, currently active synergies, attuned trophy list with interactive shuffling.
    /// </summary>
    public sealed class RitesHubTab : IStructuredHubTab
    {
        /// <summary>
        /// OnDestroy in the plugin unregisters by this same literal, so the two must stay equal.
        /// </summary>
        public const string TabId = "rites";
        private const string IconKey = "rr_hub_rites";
        private const string PortalSubtitle = "Attuned trophy order, active rite bonuses & comfort reservoir.";

        private static Sprite _hubIcon;
        private static bool _iconLoaded;

        public string Id => TabId;
        public string DisplayName => "Rites";
        public int SortOrder => 50;

        public Sprite HubIcon
        {
            get
            {
                // The flag is set before loading, so a missing embedded sprite is looked up only
                // once; later reads return null instead of retrying on every access.
                if (!_iconLoaded)
                {
                    _iconLoaded = true;
                    _hubIcon = VikingHubTheme.LoadEmbeddedSprite(typeof(RitesHubTab).Assembly, "hub_rites.png");
                    if (_hubIcon != null)
                    {
                        HubSpriteAtlas.RegisterExternalSprite(IconKey, _hubIcon);
                    }
                }
                return _hubIcon;
            }
        }

        public Core.HubPortalSummary GetPortalSummary()
        {
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return new Core.HubPortalSummary("No active character", null, PortalSubtitle, null);
            }

            var rested = GetRestedEffect(player);
            int comfort = ResolveDisplayComfort(player, rested);

            var entries = AttunementManager.GetAttunedEntries(player);
            // Not Rested gives zero slots, so no entry is active whatever is attuned. Example: 3
            // entries with comfort unlocking 2 slots gives activeCount 2, the text "2/4 Rites
            // Active" and pips 1–2 positive.
            int maxSlots = rested != null ? AttunementManager.GetMaxSlots(comfort) : 0;
            int activeCount = Math.Min(entries.Count, maxSlots);

            string setName = GetFirstActiveSetName(entries, activeCount);
            // A set name is added only when two active entries share a set. The total in the text
            // is the fixed slot count of 4, not the number of unlocked slots.
            string primaryText = setName != null
                ? $"Comfort {comfort} • {activeCount}/{PowerCalculator.MaxSlots} Rites Active • {setName}"
                : $"Comfort {comfort} • {activeCount}/{PowerCalculator.MaxSlots} Rites Active";

            var pips = new List<Core.HubPortalPip>(PowerCalculator.MaxSlots);
            for (int i = 0; i < PowerCalculator.MaxSlots; i++)
            {
                bool isActive = i < entries.Count && i < activeCount;
                string label = $"Slot {i + 1}";
                pips.Add(new Core.HubPortalPip(label, isActive, isActive ? "positive" : null));
            }

            return new Core.HubPortalSummary(
                primaryText,
                rested != null ? "Rested" : null,
                PortalSubtitle,
                pips);
        }

        public Core.HubView BuildView(HubViewContext ctx)
        {
            var view = new Core.HubView
            {
                ViewTitle = "Rested Rites",
                ShowBackToHub = true
            };

            var player = Player.m_localPlayer;
            if (player == null)
            {
                view.Root = new Core.TextNode("No active character.", Core.TextStyle.Muted, Core.TextAlign.Center);
                return view;
            }

            var rested = GetRestedEffect(player);
            int comfort = ResolveDisplayComfort(player, rested);
            bool isRested = rested != null;

            var column = new Core.ScrollColumnNode
            {
                Id = "RitesScroll",
                ItemGap = 12f
            };

            // Two columns: the reservoir and bonus cards ask for column 0 and the attunement card
            // for column 1.
            var bento = new Core.BentoGridNode
            {
                Id = "RitesBento",
                Columns = 2
            };

            var reservoirCard = BuildComfortReservoirCard(player, rested, comfort);
            reservoirCard.PreferredColumn = 0;
            bento.Items.Add(reservoirCard);

            var bonusesCard = BuildActiveBonusesCard(player, isRested, comfort);
            bonusesCard.PreferredColumn = 0;
            bento.Items.Add(bonusesCard);

            var attuneCard = BuildAttunedOrderCard(player, isRested, comfort, ctx);
            attuneCard.PreferredColumn = 1;
            bento.Items.Add(attuneCard);

            column.Children.Add(bento);
            view.Root = column;
            return view;
        }

        public void BuildContent(RectTransform container)
        {
            // Structured BuildView is used instead.
        }

        public void OnShow() { }
        public void OnHide() { }
        public void OnRefresh() { }
        public bool HandleBack() => false;

        // --- Helper UI Card Constructors ---

        private static Core.CardNode BuildComfortReservoirCard(Player player, SE_Rested rested, int comfort)
        {
            // Taking now from RestedBuffManager keeps tier expiry checks on the same clock that
            // sets ExpiresAt.
            double now = RestedBuffManager.GetNow();
            float remaining;
            // Gives the comfort of the highest unexpired tier and, through remaining, its seconds
            // left. Remaining feeds the timer row only while Rested, and highestComfort picks the
            // "Active Tier" row below.
            int highestComfort = RestedBuffManager.GetHighestActiveComfort(player, now, out remaining);

            // If they are inactive, we treat display comfort as the highest active tier
            int displayComfort = rested != null ? comfort : highestComfort;
            int maxSlots = rested != null ? AttunementManager.GetMaxSlots(comfort) : 0;

            var card = new Core.CardNode
            {
                Id = "ComfortReservoirCard",
                Title = "Comfort Reservoir",
                Subtitle = rested != null ? "Rested buff active" : "Not currently rested",
                HeaderBadge = rested != null ? $"Comfort {displayComfort}" : "Inactive",
            };

            card.Children.Add(new Core.StatRowNode
            {
                Id = "ReservoirComfort",
                Label = "Current Comfort",
                Value = rested != null ? $"Comfort {displayComfort}" : $"Live {comfort} (Inactive)",
                ToneKey = rested != null ? "positive" : "muted"
            });

            card.Children.Add(new Core.StatRowNode
            {
                Id = "ReservoirTimer",
                Label = "Active Rested Timer",
                Value = (rested != null && remaining > 0f) ? FormatDuration(remaining) : "—",
                ToneKey = rested != null ? "positive" : "muted"
            });

            card.Children.Add(new Core.StatRowNode
            {
                Id = "ReservoirSlots",
                Label = "Unlocked Rite Slots",
                Value = $"{maxSlots} / {PowerCalculator.MaxSlots}",
                ToneKey = maxSlots > 0 ? "positive" : "muted"
            });

            // Inspect stacked tiers
            var tiers = RestedBuffManager.GetTiers(player);
            var activeTiers = new List<KeyValuePair<int, ComfortTierData>>();
            foreach (var kvp in tiers)
            {
                // Tiers whose ExpiresAt has passed stay in the dictionary but are not shown.
                if (kvp.Value.ExpiresAt > now)
                {
                    activeTiers.Add(kvp);
                }
            }

            if (activeTiers.Count > 0)
            {
                // Example: live tiers 5, 2 and 4 are listed as 5, 4, 2. If 5 is the highest active
                // comfort, it reads "Active Tier" and the others read "Queued Step-Down".
                activeTiers.Sort((a, b) => b.Key.CompareTo(a.Key)); // Descending comfort values

                for (int i = 0; i < activeTiers.Count; i++)
                {
                    int c = activeTiers[i].Key;
                    // Clamped at zero so FormatDuration never gets a negative span.
                    float timeLeft = (float)Math.Max(0, activeTiers[i].Value.ExpiresAt - now);

                    bool isTopTier = c == highestComfort;
                    string key = $"ReservoirTier_{c}";

                    card.Children.Add(new Core.StatRowNode
                    {
                        Id = key,
                        Label = $"Stacked Comfort {c}",
                        SingleSource = isTopTier ? "Active Tier" : "Queued Step-Down",
                        Value = FormatDuration(timeLeft),
                        ToneKey = isTopTier ? "positive" : null
                    });
                }
            }

            return card;
        }

        private static Core.CardNode BuildActiveBonusesCard(Player player, bool isRested, int comfort)
        {
            var entries = AttunementManager.GetAttunedEntries(player);
            int maxSlots = isRested ? AttunementManager.GetMaxSlots(comfort) : 0;
            int activeCount = Math.Min(entries.Count, maxSlots);

            var bonusRows = new List<Core.StatRowNode>();

            // Set counting runs only while Rested with at least two active entries, since one
            // entry cannot complete a 2-piece set.
            if (isRested && activeCount >= 2)
            {
                var setCounts = new Dictionary<SetId, int>();
                for (int i = 0; i < activeCount; i++)
                {
                    // Entries with no rite record, or whose rite belongs to no set, are skipped
                    // and count toward nothing.
                    if (RiteDatabase.TryGetRite(entries[i].PrefabName, out var rite) &&
                        SetDatabase.TryGetSetForTrophy(rite.Id, out var set))
                    {
                        // Counts how many active entries map to each set id.
                        setCounts[set.Id] = setCounts.TryGetValue(set.Id, out var c) ? c + 1 : 1;
                    }
                }

                foreach (var kvp in setCounts)
                {
                    // The piece rows add up: a set with 3 active pieces gets its 2pc and 3pc rows
                    // but no 4pc row, and a tier whose bonus text is null gets no row.
                    if (kvp.Value >= 2 && SetDatabase.TryGetSet(kvp.Key, out var set))
                    {
                        if (kvp.Value >= 2 && set.TwoPieceBonus != null)
                        {
                            bonusRows.Add(new Core.StatRowNode
                            {
                                Id = $"SetBonus_{set.Id}_2",
                                Label = set.Name + " (2pc)",
                                Value = set.TwoPieceBonus,
                                ToneKey = "positive"
                            });
                        }
                        if (kvp.Value >= 3 && set.ThreePieceBonus != null)
                        {
                            bonusRows.Add(new Core.StatRowNode
                            {
                                Id = $"SetBonus_{set.Id}_3",
                                Label = set.Name + " (3pc)",
                                Value = set.ThreePieceBonus,
                                ToneKey = "positive"
                            });
                        }
                        if (kvp.Value >= 4 && set.FourPieceBonus != null)
                        {
                            bonusRows.Add(new Core.StatRowNode
                            {
                                Id = $"SetBonus_{set.Id}_4",
                                Label = set.Name + " (4pc)",
                                Value = set.FourPieceBonus,
                                ToneKey = "positive"
                            });
                        }
                    }
                }
            }

            // The subtitle counts bonus rows, not sets. Example: one set at 3 pieces gives two
            // rows and "2 active set synergies at Comfort N".
            var card = new Core.CardNode
            {
                Id = "ActiveBonusesCard",
                Title = "Set Synergies",
                Subtitle = !isRested
                    ? "Rest at a shelter to activate set synergies"
                    : (bonusRows.Count > 0 ? $"{bonusRows.Count} active set {(bonusRows.Count == 1 ? "synergy" : "synergies")} at Comfort {comfort}" : "Attune 2+ trophies from the same set"),
                HeaderBadge = !isRested
                    ? "Not Rested"
                    : (bonusRows.Count > 0 ? $"{bonusRows.Count} Active" : "None")
            };

            // When not Rested, bonusRows is empty anyway; this returns early with the dormant note
            // instead of the "none" text.
            if (!isRested)
            {
                card.Children.Add(new Core.TextNode("Set synergies are dormant while not Rested.", Core.TextStyle.Muted, Core.TextAlign.Left));
                return card;
            }

            if (bonusRows.Count == 0)
            {
                card.Children.Add(new Core.TextNode("No active set synergies", Core.TextStyle.Muted, Core.TextAlign.Left));
                return card;
            }

            for (int i = 0; i < bonusRows.Count; i++)
            {
                card.Children.Add(bonusRows[i]);
            }

            return card;
        }

        private static Core.CardNode BuildAttunedOrderCard(Player player, bool isRested, int comfort, HubViewContext ctx)
        {
            var entries = AttunementManager.GetAttunedEntries(player);
            int maxSlots = isRested ? AttunementManager.GetMaxSlots(comfort) : 0;
            // Separate from isRested: having either the Resting or the Rested effect allows
            // reordering, while only the Rested effect makes slots active.
            bool canReorder = CanReorderRites(player);

            var card = new Core.CardNode
            {
                Id = "AttunedRiteOrderCard",
                Title = "Attuned Rite Order",
                Subtitle = "Reorder attuned rites between slots (Shift+E an Item Stand to attune new trophies)",
                HeaderBadge = $"{entries.Count} / {AttunementManager.MaxStoredTrophies} Attuned",
            };

            // Only the buttons depend on canReorder; the slot cards are shown either way.
            if (!canReorder)
            {
                card.Children.Add(new Core.TextNode("Rest or become Rested to reorder rites", Core.TextStyle.Muted, Core.TextAlign.Left));
            }

            // Always four slot cards. Filled cards follow the entry order, and empty cards fill
            // the rest.
            for (int i = 0; i < PowerCalculator.MaxSlots; i++)
            {
                // A copy made on each pass, because a for-loop variable is shared by all its
                // closures; without it, every button would see the final value of i.
                int slotIndex = i;
                int reqComfort = AttunementManager.GetRequiredComfortForSlot(slotIndex);
                float slotPower = PowerCalculator.GetSlotPercent(slotIndex, comfort);
                // A slot is active only when Rested, within the unlocked count, and above 0.001
                // percent power, so a slot whose power rounds to zero is shown as dormant.
                bool isSlotActive = isRested && slotIndex < maxSlots && slotPower > 0.001f;

                string slotLabel = slotIndex == 0 ? "Slot 1 — Anchor (100%)" : $"Slot {slotIndex + 1}";

                if (slotIndex < entries.Count)
                {
                    var entry = entries[slotIndex];
                    string iconKey = GetOrRegisterTrophyIconKey(entry.PrefabName);
                    bool hasRite = RiteDatabase.TryGetRite(entry.PrefabName, out var rite);
                    // Three cases: active with its percentage; dormant while Rested with the
                    // comfort it needs; or dormant because the player is not Rested.
                    string subtitle = isSlotActive ? $"Active • {slotPower:0.#}%" : (isRested ? $"Dormant • Requires Comfort {reqComfort}" : $"Dormant • Not Rested (Req. Comfort {reqComfort})");

                    var slotCard = new Core.CardNode
                    {
                        Id = $"RiteSlotCard_{slotIndex}",
                        IconKey = iconKey,
                        Title = hasRite ? $"{slotLabel}: {rite.DisplayName}" : $"{slotLabel}: {entry.PrefabName}",
                        Subtitle = subtitle,
                        HeaderBadge = isSlotActive ? $"{slotPower:0.#}%" : $"Comfort {reqComfort}+"
                    };

                    if (hasRite)
                    {
                        // Shows the set name when the rite belongs to a set, otherwise the rite's
                        // category.
                        string setLine = SetDatabase.TryGetSetForTrophy(rite.Id, out var set) ? $"Set: {set.Name}" : rite.Category;
                        slotCard.Children.Add(new Core.StatRowNode
                        {
                            Id = $"RiteSlotEffect_{slotIndex}",
                            Label = rite.CreatureName,
                            SingleSource = setLine,
                            Value = rite.GetFormattedDescription(comfort, slotIndex),
                            ToneKey = isSlotActive ? "positive" : "muted"
                        });
                    }

                    if (canReorder)
                    {
                        bool showUp = slotIndex > 0;
                        // Move Down is bounded by the filled entries, not by four. Example: with
                        // three entries, slot 1 has only Down, slot 2 has both and slot 3 has only
                        // Up.
                        bool showDown = slotIndex < entries.Count - 1;

                        Core.ButtonNode btnUp = null;
                        Core.ButtonNode btnDown = null;

                        if (showUp)
                        {
                            btnUp = new Core.ButtonNode("Move Up", false)
                            {
                                Id = $"RiteMoveUp_{slotIndex}",
                                OnClick = () =>
                                {
                                    // The rebuild is requested only when SwapSlots returns true;
                                    // otherwise the view is left as it was.
                                    if (AttunementManager.SwapSlots(player, slotIndex, slotIndex - 1))
                                    {
                                        ctx.RequestRebuild();
                                    }
                                }
                            };
                        }

                        if (showDown)
                        {
                            btnDown = new Core.ButtonNode("Move Down", false)
                            {
                                Id = $"RiteMoveDown_{slotIndex}",
                                OnClick = () =>
                                {
                                    if (AttunementManager.SwapSlots(player, slotIndex, slotIndex + 1))
                                    {
                                        ctx.RequestRebuild();
                                    }
                                }
                            };
                        }

                        if (btnUp != null && btnDown != null)
                        {
                            // When both buttons exist they share the row side by side, half the
                            // width each.
                            slotCard.Children.Add(new Core.SplitPaneNode
                            {
                                Id = $"RiteSlotActions_{slotIndex}",
                                Horizontal = true,
                                SplitRatio = 0.5f,
                                First = btnUp,
                                Second = btnDown
                            });
                        }
                        else if (btnUp != null)
                        {
                            slotCard.Children.Add(btnUp);
                        }
                        else if (btnDown != null)
                        {
                            slotCard.Children.Add(btnDown);
                        }
                    }

                    card.Children.Add(slotCard);
                }
                else
                {
                    // An empty slot shows power only when it is unlocked; otherwise it shows the
                    // comfort it needs.
                    var slotCard = new Core.CardNode
                    {
                        Id = $"RiteSlotCard_{slotIndex}",
                        Title = slotLabel,
                        Subtitle = isSlotActive ? $"Unlocked • {slotPower:0.#}% Power" : $"Locked • Requires Comfort {reqComfort}",
                        HeaderBadge = isSlotActive ? "Open" : $"Comfort {reqComfort}+"
                    };
                    slotCard.Children.Add(new Core.TextNode("Empty Slot — Shift+E a mounted trophy to attune", Core.TextStyle.Muted, Core.TextAlign.Left));
                    card.Children.Add(slotCard);
                }
            }

            return card;
        }

        // --- Utility Helpers ---

        private static bool CanReorderRites(Player player)
        {
            var seman = player.GetSEMan();
            // No status-effect manager means no reordering.
            if (seman == null) return false;
            return seman.HaveStatusEffect(SEMan.s_statusEffectRested)
                   || seman.HaveStatusEffect(SEMan.s_statusEffectResting);
        }

        private static SE_Rested GetRestedEffect(Player player)
        {
            // Looks the effect up by the stable hash of its name and casts it; the result is null
            // when the effect is absent or of another type.
            return player.GetSEMan()?.GetStatusEffect("Rested".GetStableHashCode()) as SE_Rested;
        }

        private static int ResolveDisplayComfort(Player player, SE_Rested rested)
        {
            if (rested != null)
            {
                // Prefers the comfort stored by the patch when the buff started, so the shown
                // value matches the active buff rather than the player's current surroundings.
                int resolved = SERestedPatch.GetComfortLevel(rested);
                if (resolved > 0)
                {
                    return resolved;
                }
            }

            int liveComfort = SE_Rested.CalculateComfortLevel(player.InShelter(), player.transform.position);
            // Falls back to live comfort from shelter and position, with a floor of 1. Example: a
            // live value of 0 shows as Comfort 1.
            return Math.Max(1, liveComfort);
        }

        private static string GetFirstActiveSetName(List<AttunedEntry> entries, int activeCount)
        {
            // Fewer than two active entries cannot complete any set.
            if (activeCount < 2)
            {
                return null;
            }

            var setCounts = new Dictionary<SetId, int>();
            for (int i = 0; i < activeCount; i++)
            {
                if (RiteDatabase.TryGetRite(entries[i].PrefabName, out var rite) &&
                    SetDatabase.TryGetSetForTrophy(rite.Id, out var set))
                {
                    // Returns at the first set reaching two, in slot order. Example: with active
                    // entries of sets X, Y, X, this returns X at the third entry, even if later
                    // entries would complete another set.
                    setCounts[set.Id] = setCounts.TryGetValue(set.Id, out var c) ? c + 1 : 1;
                    if (setCounts[set.Id] >= 2)
                    {
                        return set.Name;
                    }
                }
            }
            return null;
        }

        private static string GetOrRegisterTrophyIconKey(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return null;
            }

            // One key per prefab, so the atlas lookup above makes later builds reuse the
            // registered sprite.
            var key = "rr_trophy_" + prefabName;
            if (HubSpriteAtlas.GetIcon(key) != null)
            {
                return key;
            }

            // Nothing is cached on these null returns, so the card shows without an icon and the
            // next build tries again.
            if (ObjectDB.instance == null)
            {
                return null;
            }

            var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            var icon = prefab?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon();
            if (icon == null)
            {
                return null;
            }

            HubSpriteAtlas.RegisterExternalSprite(key, icon);
            return key;
        }

        private static string FormatDuration(float seconds)
        {
            // Floors and clamps before splitting. Example: 125.7 s gives 125, shown as "2m 05s";
            // 42 s gives "42s"; a negative input gives "0s".
            var total = Mathf.Max(0, Mathf.FloorToInt(seconds));
            int min = total / 60;
            int sec = total % 60;
            if (min <= 0)
            {
                return $"{sec}s";
            }
            return $"{min}m {sec:D2}s";
        }
    }
}
