/*
 * Carries optional display hints for one setting, passed as a tag in its ConfigDescription so a
 * configuration manager UI can read them; every hint is nullable or a reference, so any hint can
 * be left unset.
 */
namespace RestedRites.Configuration
{
    /// <summary>
    /// ConfigurationManager attributes.
    /// Usage:
    /// SomeConfig = config.Bind("Category", "Name", defaultValue, new ConfigDescription("Description", null, new ConfigurationManagerAttributes { Browsable = ... }));
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        public bool? Browsable;
        public string Category;
        public bool? DefaultValue;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public string Description;
        public int? Order;
        public bool? ReadOnly;
        public bool? IsAdvanced;
        public bool? IsAdminOnly;
    }
}
