using System.Configuration;

namespace UPnPWizardDesigner.Properties
{
    /// <summary>
    /// The application settings of the device filter.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The enabled device URN filters, each followed by '|'.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Filters
        {
            get
            {
                return (string)this["Filters"];
            }
            set
            {
                this["Filters"] = value;
            }
        }
    }
}
