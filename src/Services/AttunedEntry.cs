/*
 * Turns one raw attunement string into an entry holding just a prefab name. Parse keeps the text
 * before the first colon, trimmed, and returns null for blank input or an empty name, so callers
 * must check for null.
 */
using System;

namespace RestedRites.Services
{
    /// <summary>
    /// Parsed form of one entry in <c>AttunedTrophies</c>. The persisted grammar is
    /// <c>"PrefabName"</c>. This helper intentionally tolerates UI wrappers while
    /// keeping parsing here rather than spreading string splits across UI call sites.
    /// </summary>
    public class AttunedEntry
    {
        public string PrefabName { get; }

        public AttunedEntry(string prefabName)
        {
            PrefabName = prefabName;
        }

        public override string ToString() => PrefabName;

        /// <summary>
        /// Parses a raw list entry. Any ":" suffix is stripped away.
        /// </summary>
        public static AttunedEntry Parse(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;

            // Strip any ":..." suffix, keeping only the prefab name
            var prefabName = raw.Split(':')[0].Trim();
            return string.IsNullOrEmpty(prefabName) ? null : new AttunedEntry(prefabName);
        }
    }
}
