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

        /// <summary>
        /// Mono writes a setting that still holds its default value as empty; every value is set
        /// before saving so that each keeps what it holds.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsPropertyValue value in PropertyValues)
            {
                value.PropertyValue = value.PropertyValue;
            }

            base.Save();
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
