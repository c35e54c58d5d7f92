/*
 * Holds optional display settings for one configuration entry, where a null field means no value
 * was given for that setting.
 */
namespace RestedRites.Configuration
{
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
