using System;
using System.Configuration;

namespace FMComparison_Windows.Properties
{
    /// <summary>
    /// The program's settings store: user-scoped values that Save writes to the user's
    /// configuration file, so they come back at the next start.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        // The user's file lies under the local application data folder, which .NET reports as an
        // empty path while that folder does not exist: it is made before the store first looks.
        static readonly string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("16")]
        public int fontSizeKey
        {
            get { return (int)this[nameof(fontSizeKey)]; }
            set { this[nameof(fontSizeKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingCategoryPresetKey
        {
            get { return (string)this[nameof(settingCategoryPresetKey)]; }
            set { this[nameof(settingCategoryPresetKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingLinkingPresetKey
        {
            get { return (string)this[nameof(settingLinkingPresetKey)]; }
            set { this[nameof(settingLinkingPresetKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingChangesPresetKey
        {
            get { return (string)this[nameof(settingChangesPresetKey)]; }
            set { this[nameof(settingChangesPresetKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingCategoryDetailsKey
        {
            get { return (string)this[nameof(settingCategoryDetailsKey)]; }
            set { this[nameof(settingCategoryDetailsKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingLinkingDetailsKey
        {
            get { return (string)this[nameof(settingLinkingDetailsKey)]; }
            set { this[nameof(settingLinkingDetailsKey)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string settingChangesDetailsKey
        {
            get { return (string)this[nameof(settingChangesDetailsKey)]; }
            set { this[nameof(settingChangesDetailsKey)] = value; }
        }

        /// <summary>
        /// The page's own UI strings, kept by key as one JSON object.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string uiStringsKey
        {
            get { return (string)this[nameof(uiStringsKey)]; }
            set { this[nameof(uiStringsKey)] = value; }
        }
    }
}
