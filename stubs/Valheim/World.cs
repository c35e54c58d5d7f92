/*
 * Stand-in for Valheim's game assembly, part 3: the world's singletons (ZNet's clock, ZNetScene's
 * prefabs, ObjectDB's items and status effects), items, item stands, pieces, localization, floating
 * text and the HUD's status effect rows. What the game shows on screen is written to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same from run to run (32-bit FNV-1a), unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        // The game's GetStableHashCode uses a different formula, not FNV-1a, so a hash made here
        // does not equal the game's hash of the same string.
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ c) * 16777619;
        }
        return (int)hash;
    }
}

/// <summary>The network session; here it only keeps the game's clock, which the host advances.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public double m_netTime;

    private void Awake() => instance = this;

    public double GetTimeSeconds() => m_netTime;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_prefabs.FirstOrDefault(p => p.name.GetStableHashCode() == hash);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    /// <summary>Registers the game's own status effects: Rested, and the plain ones by name.</summary>
    private void Awake()
    {
        instance = this;
        m_StatusEffects.Add(new SE_Rested { name = "Rested", m_name = "$se_rested_name" });
        foreach (string effect in new[] { "Resting", "CampFire", "Wet", "Cold", "Freezing", "Burning", "Smoked", "Frost", "Tarred" })
        {
            m_StatusEffects.Add(new SE_Stats { name = effect, m_name = "$se_" + effect.ToLowerInvariant() + "_name" });
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i.name.GetStableHashCode() == hash);

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(se => se.NameHash() == nameHash);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType
        {
            Material = 1,
            Trophy = 13
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = Array.Empty<Sprite>();
        }

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            // Only the localized description is returned here, while the game's tooltip also lists
            // the item's stats, such as its weight.
            return Localization.instance.Localize(item.m_shared.m_description);
        }
    }
}

public class EffectList
{
    public GameObject[] m_effectPrefabs = Array.Empty<GameObject>();

    public bool HasEffects() => m_effectPrefabs.Any(p => p != null);

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        // baseParent, scale and variant are ignored in this stub, while the game parents the
        // created effects to baseParent and scales them.
        return m_effectPrefabs.Where(p => p != null).Select(p => UnityEngine.Object.Instantiate(p, basePos, baseRot)).ToArray();
    }
}

public class ItemStand : MonoBehaviour
{
    public string m_name = "$piece_itemstand";
    public Transform m_attachOther;
    public Transform m_dropSpawnPoint;
    public EffectList m_effects = new EffectList();

    private int m_attachedItem;
    private GameObject m_visualItem;

    public int GetAttachedItem() => m_attachedItem;

    public bool HaveAttachment() => m_attachedItem != 0;

    /// <summary>Mounts the item: the stand keeps its prefab and shows a copy of it under m_attachOther.</summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        // Unlike the game's item stand, this stub neither checks which item types the stand
        // accepts nor takes the item out of the user's inventory.
        if (HaveAttachment() || item.m_dropPrefab == null)
        {
            return false;
        }

        m_attachedItem = item.m_dropPrefab.name.GetStableHashCode();
        m_visualItem = UnityEngine.Object.Instantiate(item.m_dropPrefab, m_attachOther.position, Quaternion.identity);
        m_visualItem.transform.SetParent(m_attachOther);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        if (!HaveAttachment())
        {
            return Localization.instance.Localize(m_name + " ( $piece_itemstand_empty )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_itemstand_attach");
        }

        string itemName = ObjectDB.instance.GetItemPrefab(m_attachedItem)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_name;
        return Localization.instance.Localize(m_name + " ( " + itemName + " )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_itemstand_take");
    }

    /// <summary>Use takes the mounted item off the stand and drops it at the drop point; a hold does nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !HaveAttachment())
        {
            return false;
        }

        GameObject prefab = ObjectDB.instance.GetItemPrefab(m_attachedItem);
        if (prefab != null)
        {
            UnityEngine.Object.Instantiate(prefab, m_dropSpawnPoint.position, Quaternion.identity);
        }
        UnityEngine.Object.Destroy(m_visualItem);
        m_visualItem = null;
        m_attachedItem = 0;
        return true;
    }
}

public class Piece : MonoBehaviour
{
    public static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public int m_comfort;
    public Requirement[] m_resources = Array.Empty<Requirement>();

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    private void Awake() => s_allPieces.Add(this);

    private void OnDestroy() => s_allPieces.Remove(this);
}

public class Localization
{
    private static Localization s_instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        ["piece_itemstand"] = "Item stand",
        ["piece_itemstand_take"] = "Take",
        ["piece_itemstand_attach"] = "Attach",
        ["piece_itemstand_empty"] = "Empty",
        ["ui_hold"] = "Hold",
        ["KEY_Use"] = "E",
        ["se_rested_name"] = "Rested",
        ["se_healthregen"] = "Health regen",
        ["se_staminaregen"] = "Stamina regen",
        ["se_eitrregen"] = "Eitr regen",
        ["se_skillgain"] = "Skill improvement",
        ["se_ttl"] = "Remaining"
    };

    public static Localization instance => s_instance ??= new Localization();

    public void AddWord(string key, string value) => m_translations[key] = value;

    /// <summary>Replaces each known $word with its English text; unknown words stay as they are.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text ?? "", @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public class DamageText : MonoBehaviour
{
    public static DamageText instance;

    public enum TextType
    {
        Weak = 1,
        Heal = 4,
        Bonus = 6,
        Blocked = 7
    }

    private void Awake() => instance = this;

    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
    {
        Console.WriteLine($"[DamageText {type}] {text}");
    }

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false)
    {
        ShowText(type, pos, dmg.ToString("0"), player);
    }
}

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
}

/// <summary>The HUD: one row per status effect, each with a "Name" text and an "Icon" image.</summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;

    private readonly List<RectTransform> m_statusEffects = new List<RectTransform>();

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        // As in the game, all rows are destroyed and built again whenever the count changes.
        if (m_statusEffects.Count != statusEffects.Count)
        {
            m_statusEffects.ForEach(row => UnityEngine.Object.Destroy(row.gameObject));
            m_statusEffects.Clear();
        }
        while (m_statusEffects.Count < statusEffects.Count)
        {
            var row = new GameObject("StatusEffect", typeof(RectTransform));
            var nameText = new GameObject("Name");
            nameText.AddComponent<TMP_Text>();
            nameText.transform.SetParent(row.transform);
            var icon = new GameObject("Icon");
            icon.AddComponent<Image>();
            icon.transform.SetParent(row.transform);
            m_statusEffects.Add((RectTransform)row.transform);
        }

        for (int i = 0; i < statusEffects.Count; i++)
        {
            // Only the name text is set here, while the game's HUD also sets each row's icon and,
            // for effects with a duration, their remaining time.
            m_statusEffects[i].Find("Name").GetComponent<TMP_Text>().text = Localization.instance.Localize(statusEffects[i].m_name);
        }
    }
}

public class TimedDestruction : MonoBehaviour
{
}

public class TreeBase : MonoBehaviour
{
}

public class TreeLog : MonoBehaviour
{
}
