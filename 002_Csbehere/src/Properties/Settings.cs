using System.Configuration;

namespace Csbehere.Properties
{
    /// <summary>
    /// The user's settings of the desktop program, kept in the user's config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Closing the main window ends the program instead of hiding it in the notification area.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CloseNoMinimize
        {
            get => (bool)this[nameof(CloseNoMinimize)];
            set => this[nameof(CloseNoMinimize)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Hex")]
        public Utils.DesktopUtils.KeyBinaryDisplayType KeybinaryDisplayMode
        {
            get => (Utils.DesktopUtils.KeyBinaryDisplayType)this[nameof(KeybinaryDisplayMode)];
            set => this[nameof(KeybinaryDisplayMode)] = value;
        }

        /// <summary>
        /// Milliseconds between the steps of a held ▲/▼ button of the shift editor.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public int ShiftChangeSpeedInterval
        {
            get => (int)this[nameof(ShiftChangeSpeedInterval)];
            set => this[nameof(ShiftChangeSpeedInterval)] = value;
        }
    }
}
