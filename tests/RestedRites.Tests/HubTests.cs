/*
 * Checks the Rested Rites tab registered with the VikingLib hub: its portal summary, its
 * structured view, the reorder buttons, its icon and the rows it adds to the character stats
 * glossary. Each test attunes trophies through Game, rests or not, and then reads the rendered
 * node tree. All flattens that tree so Node and Nodes can find cards, rows and buttons by type and
 * id wherever they sit. Values shown for non-anchor slots are the rite's base value times the
 * slot's share.
 */
using System.Collections.Generic;
using System.Linq;
using ExampleHost;
using VikingLib.UI;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Rendering;
using Xunit;
using Core = VikingLib.UI.Hub.Core;

namespace RestedRites.Tests
{
    public class HubTests
    {
        /// <summary>
        /// Single fails the test if the tab is missing or registered twice.
        /// </summary>
        private static IStructuredHubTab Tab => VikingHubRegistry.Tabs.Single(t => t.Id == "rites");

        /// <summary>
        /// Preorder flattening puts the node itself first, then each child subtree in order, so the
        /// button and slot sequences below follow the tree order.
        /// </summary>
        private static IEnumerable<Core.HubNode> All(Core.HubNode node) => node.Nodes.SelectMany(All).Prepend(node);

        /// <summary>
        /// Single throws when no node or several nodes share the id.
        /// </summary>
        private static T Node<T>(Core.HubView view, string id) where T : Core.HubNode => All(view.Root).OfType<T>().Single(n => n.Id == id);

        private static List<T> Nodes<T>(Core.HubNode root) => All(root).OfType<T>().ToList();

        [Fact]
        public void ThePortalSummaryCountsTheActiveRitesAndNamesTheFirstSet()
        {
            using var game = new Game();
            game.Attune("TrophyDeer", "TrophyBoar");
            // The trophies are attuned, but without rest at comfort 1 no rite counts as active and
            // there is no status text.
            Assert.Equal(("Comfort 1 • 0/4 Rites Active", null), (Tab.GetPortalSummary().PrimaryText, Tab.GetPortalSummary().StatusText));

            World.Rest(5);
            World.Advance(1f);
            Core.HubPortalSummary summary = Tab.GetPortalSummary();
            // Comfort 5 and Rested make both attuned rites active; slots 3 and 4 stay empty and
            // get no tone.
            Assert.Equal(("Comfort 5 • 2/4 Rites Active • Pioneers of the Wilds", "Rested"), (summary.PrimaryText, summary.StatusText));
            Assert.Equal(new[] { "Slot 1:positive", "Slot 2:positive", "Slot 3:", "Slot 4:" }, summary.Pips.Select(p => $"{p.Label}:{(p.Active ? p.ToneKey : "")}"));

            // Clearing the local player covers the case where the summary has no character to
            // read.
            Player.m_localPlayer = null;
            Assert.Equal("No active character", Tab.GetPortalSummary().PrimaryText);
        }

        [Fact]
        public void TheSummaryNamesTheFirstSetToReachTwoActivePieces()
        {
            using var game = new Game();
            // The expected summary names The Restless Barrow, although Deer and Boar also give
            // Pioneers of the Wilds two active pieces.
            game.Attune("TrophyDeer", "TrophyGhost", "TrophySkeleton", "TrophyBoar");
            World.Rest(15);
            World.Advance(1f);
            Assert.Equal("Comfort 15 • 4/4 Rites Active • The Restless Barrow", Tab.GetPortalSummary().PrimaryText);
        }

        [Fact]
        public void TheViewShowsTheReservoirTheSetSynergiesAndTheRiteOrder()
        {
            using var game = new Game();
            game.Attune("TrophyDeer", "TrophyBoar");
            // Resting at 8 and later at 5 leaves comfort 8 as the active tier with a step-down to
            // 5 queued.
            World.Rest(8);
            World.Advance(100f);
            World.Rest(5);
            World.Advance(200f);
            Core.HubView view = VikingHub.Show("rites");

            Assert.Equal("Rested Rites", view.ViewTitle);
            var reservoir = Node<Core.CardNode>(view, "ComfortReservoirCard");
            // Rows tied to a single source are flattened to the label's last character, the source
            // and the value, so the two tier rows can be told apart.
            Assert.Equal(new[] { "Comfort 8", "9m 00s", "3 / 4", "8:Active Tier:9m 00s", "5:Queued Step-Down:11m 20s" },
                Nodes<Core.StatRowNode>(reservoir).Select(r => r.SingleSource == null ? r.Value : $"{r.Label.Last()}:{r.SingleSource}:{r.Value}"));
            Assert.Equal("Pioneers of the Wilds (2pc)", Nodes<Core.StatRowNode>(Node<Core.CardNode>(view, "ActiveBonusesCard")).Single().Label);

            // Skip(1) drops the order card itself, which All yields before its child cards.
            var slots = Nodes<Core.CardNode>(Node<Core.CardNode>(view, "AttunedRiteOrderCard")).Skip(1).ToList();
            // The last trophy attuned, Boar, is the anchor at 100%; at comfort 8, slot 2 runs at
            // 50%, slot 3 is unlocked but empty, and slot 4 needs comfort 15.
            Assert.Equal(new[] { "Slot 1 — Anchor (100%): Gluttonous Digestion", "Slot 2: Stag's Stride", "Slot 3", "Slot 4" }, slots.Select(c => c.Title));
            Assert.Equal(new[] { "Active • 100%", "Active • 50%", "Unlocked • 2.5% Power", "Locked • Requires Comfort 15" }, slots.Select(c => c.Subtitle));
            // Slot 2 at 50% halves the Deer rite's +60% to +30%.
            Assert.Equal("+30% Stamina Regeneration Rate", Nodes<Core.StatRowNode>(slots[1]).Single().Value);
            Assert.NotNull(HubSpriteAtlas.GetIcon(slots[0].IconKey));
        }

        [Fact]
        public void WhenNotRestedTheSynergiesAreDormantAndTheRitesCannotBeReordered()
        {
            using var game = new Game();
            game.Attune("TrophyDeer", "TrophyBoar");
            Core.HubView view = VikingHub.Show("rites");
            Assert.Equal("Set synergies are dormant while not Rested.", Nodes<Core.TextNode>(Node<Core.CardNode>(view, "ActiveBonusesCard")).Single().Text);
            // Without Rested there are no move buttons, only a hint.
            Assert.Empty(Nodes<Core.ButtonNode>(view.Root));
            Assert.Contains(Nodes<Core.TextNode>(view.Root), t => t.Text == "Rest or become Rested to reorder rites");
            Assert.Equal("Dormant • Not Rested (Req. Comfort 2)", Node<Core.CardNode>(view, "RiteSlotCard_1").Subtitle);
        }

        [Fact]
        public void MovingARiteSwapsItsSlotAndBuildsTheViewAgain()
        {
            using var game = new Game();
            game.Attune("TrophyNeck", "TrophyDeer", "TrophyBoar");
            World.Rest(1);
            World.Advance(1f);
            Core.HubView view = VikingHub.Show("rites");
            // Three rites give four buttons: the first slot can only move down, the last only up,
            // and only the middle slot has both, hence its single split pane.
            Assert.Equal(new[] { "RiteMoveDown_0", "RiteMoveUp_1", "RiteMoveDown_1", "RiteMoveUp_2" }, Nodes<Core.ButtonNode>(view.Root).Select(b => b.Id));
            Assert.Equal("RiteSlotActions_1", Nodes<Core.SplitPaneNode>(view.Root).Single().Id);

            // Attuning Neck, Deer, Boar stores Boar, Deer, Neck; moving slot 0 down swaps the
            // first two.
            Node<Core.ButtonNode>(view, "RiteMoveDown_0").OnClick();
            Assert.Equal(new[] { "TrophyDeer", "TrophyBoar", "TrophyNeck" }, Services.AttunementManager.GetAttunedTrophies(game.Player));
            // A click rebuilds the view, so the hub now shows a new view object.
            Assert.NotSame(view, VikingHub.ShownView);
            Assert.Equal("Slot 1 — Anchor (100%): Stag's Stride", Node<Core.CardNode>(VikingHub.ShownView, "RiteSlotCard_0").Title);
            // The Rested effect's name follows the new anchor.
            Assert.Equal("Rested 1 (Deer)", game.Rested.m_name);
        }

        [Fact]
        public void TheTabsIconIsTheEmbeddedPlaceholder()
        {
            using var game = new Game();
            Assert.Equal(("hub_rites.png", 64), (Tab.HubIcon.name, Tab.HubIcon.texture.width));
            // The atlas key returns the very same sprite object.
            Assert.Same(Tab.HubIcon, HubSpriteAtlas.GetIcon("rr_hub_rites"));
        }

        [Fact]
        public void TheGlossaryListsTheAttunementStatusRitesAndSets()
        {
            using var game = new Game();
            // Before any attunement the glossary has no Rested Rites rows.
            Assert.DoesNotContain(CharacterStatsGlossaryPanel.Show(game.Player), r => r.Category == "Rested Rites");
            game.Attune("TrophyDeer", "TrophyBoar");
            // Without rest every rite is listed as inactive, with its unscaled value and the
            // requirement of its slot.
            Assert.Equal(new[]
            {
                "Attunement Status|Inactive (Requires Rested • Comfort 1)",
                "<color=#808080><b>Inactive Rites (Requires Rested):</b></color>|",
                "<color=#757575>• Gluttonous Digestion (Boar) [Slot 1 • Requires Rested]: +50% Food Duration</color>|",
                "<color=#757575>• Stag's Stride (Deer) [Slot 2 • Requires Rested & Comfort 2]: +60% Stamina Regeneration Rate</color>|"
            }, Rows(game.Player));

            World.Rest(5);
            World.Advance(1f);
            // At comfort 5, slot 2 runs at 30%, so Deer shows +18% (60 × 0.3); set bonuses not yet
            // reached are greyed with the piece count they need.
            Assert.Equal(new[]
            {
                "Attunement Status|2/2 Active (Comfort 5 • Reservoir Model)",
                "<color=#FFD700><b>Active Rites:</b></color>|",
                "• <color=#00FFFF>Gluttonous Digestion</color> (Boar) <color=#FFD700>[Anchor: 100%]</color>|+50% Food Duration",
                "• <color=#00FFFF>Stag's Stride</color> (Deer) <color=#FFD700>[Slot 2: 30%]</color>|+18% Stamina Regeneration Rate",
                "<color=#FFD700><b>Active Set Synergies:</b></color>|",
                "• <color=#00FFFF>Pioneers of the Wilds</color> (2/4 Pieces)|",
                "    (2pc) Bonus|+15% Sprint Stamina Efficiency when carry weight is below 50%",
                "<color=#757575>    (3pc) Bonus: +5% Double gather & drop roll yield [Requires 3]</color>|",
                "<color=#757575>    (4pc) Bonus: +25% Movement Speed [Requires 4]</color>|"
            }, Rows(game.Player));
        }

        [Fact]
        public void WithTheModDisabledTheGlossaryHasNoRestedRites()
        {
            using var game = new Game("[1 - General]\nEnabled = false\n");
            // Attunement written straight into custom data still yields no rows while the mod is
            // disabled.
            game.Player.m_customData["RestedRites_AttunedTrophies"] = "TrophyBoar";
            Assert.Empty(Rows(game.Player));
        }

        /// <summary>
        /// Keeps only Rested Rites rows, each rendered as label|description.
        /// </summary>
        private static string[] Rows(Player player) => CharacterStatsGlossaryPanel.Show(player)
            .Where(r => r.Category == "Rested Rites").Select(r => $"{r.Label}|{r.Description}").ToArray();
    }
}
