/*
 * Stand-in for VikingLib (the maker's shared library, in no registry), its UI part: the character
 * stats glossary panel's custom categories, the hub's tab registry, the hub showing a tab, the
 * view nodes a tab builds (plain data, drawn by no renderer here), the sprite atlas and the theme's
 * embedded sprite loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VikingLib.UI
{
    public static class CharacterStatsGlossaryPanel
    {
        private static readonly List<(string Name, Func<Player, IEnumerable<(string Label, string Description)>> Provider, int Order)> s_categories =
            new List<(string, Func<Player, IEnumerable<(string, string)>>, int)>();

        public static void RegisterCustomCategory(string name, Func<Player, IEnumerable<(string Label, string Description)>> provider, int order)
        {
            s_categories.Add((name, provider, order));
        }

        /// <summary>
        /// The rows the panel shows for the player: each category's rows, categories in order; a
        /// category whose provider returns null is left out.
        /// </summary>
        public static List<(string Category, string Label, string Description)> Show(Player player)
        {
            var rows = new List<(string Category, string Label, string Description)>();
            foreach (var category in s_categories.OrderBy(c => c.Order))
            {
                var provided = category.Provider(player);
                if (provided != null)
                {
                    rows.AddRange(provided.Select(r => (category.Name, r.Label, r.Description)));
                }
            }
            return rows;
        }
    }
}

namespace VikingLib.UI.Hub
{
    public interface IStructuredHubTab
    {
        string Id { get; }
        string DisplayName { get; }
        int SortOrder { get; }
        Sprite HubIcon { get; }

        Core.HubPortalSummary GetPortalSummary();
        Core.HubView BuildView(HubViewContext ctx);
        void BuildContent(RectTransform container);
        void OnShow();
        void OnHide();
        void OnRefresh();
        bool HandleBack();
    }

    public sealed class HubViewContext
    {
        private readonly Action m_rebuild;

        public HubViewContext(Action rebuild) => m_rebuild = rebuild;

        /// <summary>Asks the hub to build the shown view again.</summary>
        public void RequestRebuild() => m_rebuild();
    }

    public static class VikingHubRegistry
    {
        private static readonly List<IStructuredHubTab> s_tabs = new List<IStructuredHubTab>();

        /// <summary>The tabs the hub shows, by sort order.</summary>
        public static IReadOnlyList<IStructuredHubTab> Tabs => s_tabs.OrderBy(t => t.SortOrder).ToList();

        public static void RegisterTab(IStructuredHubTab tab)
        {
            UnregisterTab(tab.Id);
            s_tabs.Add(tab);
        }

        public static void UnregisterTab(string id) => s_tabs.RemoveAll(t => t.Id == id);
    }

    /// <summary>The hub window: it shows one registered tab's view and builds it again on request.</summary>
    public static class VikingHub
    {
        public static IStructuredHubTab ShownTab { get; private set; }
        public static Core.HubView ShownView { get; private set; }

        public static Core.HubView Show(string tabId)
        {
            ShownTab = VikingHubRegistry.Tabs.First(t => t.Id == tabId);
            ShownTab.OnShow();
            Rebuild();
            return ShownView;
        }

        private static void Rebuild() => ShownView = ShownTab.BuildView(new HubViewContext(Rebuild));
    }
}

namespace VikingLib.UI.Hub.Rendering
{
    public static class HubSpriteAtlas
    {
        private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();

        public static void RegisterExternalSprite(string key, Sprite sprite) => s_sprites[key] = sprite;

        public static Sprite GetIcon(string key) => key != null && s_sprites.TryGetValue(key, out Sprite sprite) ? sprite : null;
    }

    public static class VikingHubTheme
    {
        /// <summary>The sprite of the PNG resource embedded in the assembly under that name, or null.</summary>
        public static Sprite LoadEmbeddedSprite(Assembly assembly, string resourceName)
        {
            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                return null;
            }

            var header = new byte[24];
            if (stream.Read(header, 0, header.Length) < header.Length || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
            {
                return null;
            }

            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return new Sprite { name = resourceName, texture = new Texture2D(width, height) };
        }
    }
}

namespace VikingLib.UI.Hub.Core
{
    public enum TextStyle
    {
        Muted
    }

    public enum TextAlign
    {
        Left,
        Center
    }

    public sealed class HubPortalPip
    {
        public HubPortalPip(string label, bool active, string toneKey)
        {
            Label = label;
            Active = active;
            ToneKey = toneKey;
        }

        public string Label { get; }
        public bool Active { get; }
        public string ToneKey { get; }
    }

    public sealed class HubPortalSummary
    {
        public HubPortalSummary(string primaryText, string statusText, string subtitle, List<HubPortalPip> pips)
        {
            PrimaryText = primaryText;
            StatusText = statusText;
            Subtitle = subtitle;
            Pips = pips ?? new List<HubPortalPip>();
        }

        public string PrimaryText { get; }
        public string StatusText { get; }
        public string Subtitle { get; }
        public List<HubPortalPip> Pips { get; }
    }

    public abstract class HubNode
    {
        public string Id { get; set; }

        /// <summary>The node's child nodes, for walking a view.</summary>
        public virtual IEnumerable<HubNode> Nodes => Enumerable.Empty<HubNode>();
    }

    public sealed class HubView
    {
        public string ViewTitle { get; set; }
        public bool ShowBackToHub { get; set; }
        public HubNode Root { get; set; }
    }

    public sealed class ScrollColumnNode : HubNode
    {
        public float ItemGap { get; set; }
        public List<HubNode> Children { get; } = new List<HubNode>();
        public override IEnumerable<HubNode> Nodes => Children;
    }

    public sealed class BentoGridNode : HubNode
    {
        public int Columns { get; set; }
        public List<HubNode> Items { get; } = new List<HubNode>();
        public override IEnumerable<HubNode> Nodes => Items;
    }

    public sealed class CardNode : HubNode
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string HeaderBadge { get; set; }
        public string IconKey { get; set; }
        public int PreferredColumn { get; set; }
        public List<HubNode> Children { get; } = new List<HubNode>();
        public override IEnumerable<HubNode> Nodes => Children;
    }

    public sealed class StatRowNode : HubNode
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public string SingleSource { get; set; }
        public string ToneKey { get; set; }
    }

    public sealed class TextNode : HubNode
    {
        public TextNode(string text, TextStyle style, TextAlign align)
        {
            Text = text;
            Style = style;
            Align = align;
        }

        public string Text { get; }
        public TextStyle Style { get; }
        public TextAlign Align { get; }
    }

    public sealed class ButtonNode : HubNode
    {
        public ButtonNode(string label, bool primary)
        {
            Label = label;
            Primary = primary;
        }

        public string Label { get; }
        public bool Primary { get; }

        /// <summary>What a click on the button runs.</summary>
        public Action OnClick { get; set; }
    }

    public sealed class SplitPaneNode : HubNode
    {
        public bool Horizontal { get; set; }
        public float SplitRatio { get; set; }
        public HubNode First { get; set; }
        public HubNode Second { get; set; }
        public override IEnumerable<HubNode> Nodes => new[] { First, Second }.Where(n => n != null);
    }
}
