/*
 * Holds the user-scoped settings for reaching the payment device and for connecting at start. Each
 * property reads and writes its value by name through ApplicationSettingsBase and gives the
 * declared default when nothing has been saved.
 */
using System.Configuration;

namespace SoldaNex.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so it can be read and written from several
        /// threads, such as concurrent web requests.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting]
        [DefaultSettingValue("USB")]
        public string connectionType
        {
            get => (string)this["connectionType"];
            set => this["connectionType"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string lastWSEndpoint
        {
            get => (string)this["lastWSEndpoint"];
            set => this["lastWSEndpoint"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CloverIP
        {
            get => (string)this["CloverIP"];
            set => this["CloverIP"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("12345")]
        public int CloverPort
        {
            get => (int)this["CloverPort"];
            set => this["CloverPort"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool autoconnect
        {
            get => (bool)this["autoconnect"];
            set => this["autoconnect"] = value;
        }
    }
}
