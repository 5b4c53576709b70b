using System.Configuration;

namespace Telbezo.Palplus.LocalTerminal.Properties
{
    /// <summary>
    /// The terminal's user settings, kept across starts by <see cref="ApplicationSettingsBase.Save"/>.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0000")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// The terminal's culture (empty: the system's).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Culture
        {
            get { return (string)this["Culture"]; }
            set { this["Culture"] = value; }
        }
    }
}
