namespace DrateZo.WP7Tools.Properties
{
    using System.Configuration;

    /// <summary>
    /// User settings of the tools, with their defaults.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Ends with a separator: callers append a file name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"Download\")]
        public string DownloadFolder
        {
            get { return (string)this["DownloadFolder"]; }
            set { this["DownloadFolder"] = value; }
        }

        /// <summary>
        /// {0} is the name, {1} the version.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("{0}_v{1}")]
        public string XapNameFormat
        {
            get { return (string)this["XapNameFormat"]; }
            set { this["XapNameFormat"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NameWithGuid
        {
            get { return (bool)this["NameWithGuid"]; }
            set { this["NameWithGuid"] = value; }
        }

        /// <summary>
        /// Text put before every downloaded file name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NameAd
        {
            get { return (string)this["NameAd"]; }
            set { this["NameAd"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseExtendedDownloadHelper
        {
            get { return (bool)this["UseExtendedDownloadHelper"]; }
            set { this["UseExtendedDownloadHelper"] = value; }
        }

        /// <summary>
        /// Levels read at a refresh: 1 is the directory's own entries.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int IsoStorageLoadDepth
        {
            get { return (int)this["IsoStorageLoadDepth"]; }
            set { this["IsoStorageLoadDepth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:8090/")]
        public string MarketplaceUrl
        {
            get { return (string)this["MarketplaceUrl"]; }
            set { this["MarketplaceUrl"] = value; }
        }
    }
}
