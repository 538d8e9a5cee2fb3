/*
 * User-scoped settings on ApplicationSettingsBase. Each property reads and writes the settings
 * indexer under its own name. Default is one shared, synchronized instance. Changes persist only
 * when Save is called, as the game root menu handler does after each change.
 */
using System.Configuration;

namespace Kit_Studio_2021.Properties
{
    /// <summary>
    /// The program's settings, saved per user.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from different threads use it one at a
        /// time.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// An empty string means no root has been chosen yet; IsGdbRootSet tests gdbRoot the same
        /// way.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string globalRoot { get { return (string)this["globalRoot"]; } set { this["globalRoot"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string gdbRoot { get { return (string)this["gdbRoot"]; } set { this["gdbRoot"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string lastUsedExportToTxtRoot { get { return (string)this["lastUsedExportToTxtRoot"]; } set { this["lastUsedExportToTxtRoot"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool loadLeagueNamesFromEdit { get { return (bool)this["loadLeagueNamesFromEdit"]; } set { this["loadLeagueNamesFromEdit"] = value; } }

        /// <summary>
        /// The default strings are converted to each property's type, so "126" becomes a byte and
        /// "False" becomes a bool.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("126")]
        public byte maxCollar { get { return (byte)this["maxCollar"]; } set { this["maxCollar"] = value; } }

        [UserScopedSetting, DefaultSettingValue("126")]
        public byte maxWinterCollar { get { return (byte)this["maxWinterCollar"]; } set { this["maxWinterCollar"] = value; } }

        [UserScopedSetting, DefaultSettingValue("17")]
        public byte maxShortsModel { get { return (byte)this["maxShortsModel"]; } set { this["maxShortsModel"] = value; } }

        [UserScopedSetting, DefaultSettingValue("PEU")]
        public string peuCustomName { get { return (string)this["peuCustomName"]; } set { this["peuCustomName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("PLA")]
        public string plaCustomName { get { return (string)this["plaCustomName"]; } set { this["plaCustomName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("PAS")]
        public string pasCustomName { get { return (string)this["pasCustomName"]; } set { this["pasCustomName"] = value; } }
    }
}
