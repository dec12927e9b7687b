/*
 * Holds the program's per-user settings as typed properties over ApplicationSettingsBase, all
 * reached through the one shared Default instance. Each property reads and writes the base class's
 * name-keyed indexer. When nothing is stored yet, the DefaultSettingValue text is converted to the
 * property's type. Changes made through the setters stay in memory until the base class's Save is
 * called.
 */
using System.Configuration;

namespace TorvoLix.Properties
{
    /// <summary>
    /// The application's user settings, in the form a settings designer file takes.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialised. This wrapped object is the only instance the class hands out.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller shares this instance, so a value set in one place is seen everywhere at
        /// once.
        /// </summary>
        public static Settings Default => defaultInstance;

        /// <summary>
        /// Each game has the same three settings, InstallDir, BinaryToRun and UserDir, named with
        /// the game's prefix. All of them start as empty text, so an empty value means nothing has
        /// been stored yet.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Starfield_InstallDir
        {
            // The text in the indexer must match the property name exactly, because the base class
            // looks the setting up by that name. A mismatch fails at run time, not at compile
            // time.
            get { return (string)this["Starfield_InstallDir"]; }
            set { this["Starfield_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Starfield_BinaryToRun
        {
            get { return (string)this["Starfield_BinaryToRun"]; }
            set { this["Starfield_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Starfield_UserDir
        {
            get { return (string)this["Starfield_UserDir"]; }
            set { this["Starfield_UserDir"] = value; }
        }

        /// <summary>
        /// SkyrimVR_ and Fo4VR_ are settings of their own, apart from Skyrim_ and Fo4_, so each
        /// game keeps its own paths.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimVR_InstallDir
        {
            get { return (string)this["SkyrimVR_InstallDir"]; }
            set { this["SkyrimVR_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimVR_BinaryToRun
        {
            get { return (string)this["SkyrimVR_BinaryToRun"]; }
            set { this["SkyrimVR_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimVR_UserDir
        {
            get { return (string)this["SkyrimVR_UserDir"]; }
            set { this["SkyrimVR_UserDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4VR_InstallDir
        {
            get { return (string)this["Fo4VR_InstallDir"]; }
            set { this["Fo4VR_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4VR_BinaryToRun
        {
            get { return (string)this["Fo4VR_BinaryToRun"]; }
            set { this["Fo4VR_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4VR_UserDir
        {
            get { return (string)this["Fo4VR_UserDir"]; }
            set { this["Fo4VR_UserDir"] = value; }
        }

        /// <summary>
        /// Fo76 follows the same three-setting pattern and has no VR counterpart here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo76_InstallDir
        {
            get { return (string)this["Fo76_InstallDir"]; }
            set { this["Fo76_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo76_BinaryToRun
        {
            get { return (string)this["Fo76_BinaryToRun"]; }
            set { this["Fo76_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo76_UserDir
        {
            get { return (string)this["Fo76_UserDir"]; }
            set { this["Fo76_UserDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4_InstallDir
        {
            get { return (string)this["Fo4_InstallDir"]; }
            set { this["Fo4_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4_BinaryToRun
        {
            get { return (string)this["Fo4_BinaryToRun"]; }
            set { this["Fo4_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Fo4_UserDir
        {
            get { return (string)this["Fo4_UserDir"]; }
            set { this["Fo4_UserDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Skyrim_InstallDir
        {
            get { return (string)this["Skyrim_InstallDir"]; }
            set { this["Skyrim_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Skyrim_BinaryToRun
        {
            get { return (string)this["Skyrim_BinaryToRun"]; }
            set { this["Skyrim_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Skyrim_UserDir
        {
            get { return (string)this["Skyrim_UserDir"]; }
            set { this["Skyrim_UserDir"] = value; }
        }

        /// <summary>
        /// SkyrimAE is likewise its own prefix, with its paths kept apart from Skyrim_.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimAE_InstallDir
        {
            get { return (string)this["SkyrimAE_InstallDir"]; }
            set { this["SkyrimAE_InstallDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimAE_BinaryToRun
        {
            get { return (string)this["SkyrimAE_BinaryToRun"]; }
            set { this["SkyrimAE_BinaryToRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkyrimAE_UserDir
        {
            get { return (string)this["SkyrimAE_UserDir"]; }
            set { this["SkyrimAE_UserDir"] = value; }
        }

        /// <summary>
        /// IniLocation, LastGameSelected and LauncherBackgroundPath are plain strings that start
        /// empty, like the game paths.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IniLocation
        {
            get { return (string)this["IniLocation"]; }
            set { this["IniLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastGameSelected
        {
            get { return (string)this["LastGameSelected"]; }
            set { this["LastGameSelected"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LauncherBackgroundPath
        {
            get { return (string)this["LauncherBackgroundPath"]; }
            set { this["LauncherBackgroundPath"] = value; }
        }

        /// <summary>
        /// UpdateChecker resolves file names such as manifest.json against this address, so the
        /// trailing slash matters. With the slash, the name is added after the last segment;
        /// without it, the name replaces that segment.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:8765/")]
        public string UpdateServerUrl
        {
            get { return (string)this["UpdateServerUrl"]; }
            set { this["UpdateServerUrl"] = value; }
        }

        /// <summary>
        /// PipeDreamHelper posts descriptions to this address as it stands, with nothing appended.
        /// It is read on each post, so a change takes effect on the next send.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:8765/descriptions")]
        public string DescriptionUrl
        {
            get { return (string)this["DescriptionUrl"]; }
            set { this["DescriptionUrl"] = value; }
        }

        /// <summary>
        /// Bool settings take their defaults from the texts True and False. Only Update and
        /// ManifestUpdates start switched on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Update
        {
            // The cast unboxes the stored object, which holds a bool because the base class
            // converts stored text using the property's type.
            get { return (bool)this["Update"]; }
            set { this["Update"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Debug
        {
            get { return (bool)this["Debug"]; }
            set { this["Debug"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DeleteIfDefault
        {
            get { return (bool)this["DeleteIfDefault"]; }
            set { this["DeleteIfDefault"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool INI_ReadOnly
        {
            get { return (bool)this["INI_ReadOnly"]; }
            set { this["INI_ReadOnly"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CloseWhenPlay
        {
            get { return (bool)this["CloseWhenPlay"]; }
            set { this["CloseWhenPlay"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSaveCompleted
        {
            get { return (bool)this["ShowSaveCompleted"]; }
            set { this["ShowSaveCompleted"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OverwritePrefs
        {
            get { return (bool)this["OverwritePrefs"]; }
            set { this["OverwritePrefs"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Use_Fuzzy
        {
            get { return (bool)this["Use_Fuzzy"]; }
            set { this["Use_Fuzzy"] = value; }
        }

        /// <summary>
        /// When this is false, UpdateChecker.UpdateAvailable still fetches both manifests but
        /// reports neither descriptions nor a definition as available.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ManifestUpdates
        {
            get { return (bool)this["ManifestUpdates"]; }
            set { this["ManifestUpdates"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool VRMode
        {
            get { return (bool)this["VRMode"]; }
            set { this["VRMode"] = value; }
        }

        /// <summary>
        /// Theme.SetTheme treats 0 as Dark and every other value as Light, so an index past the
        /// list still gives the light colours.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ThemeIndex
        {
            get { return (int)this["ThemeIndex"]; }
            set { this["ThemeIndex"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public int TooltipDuration
        {
            get { return (int)this["TooltipDuration"]; }
            set { this["TooltipDuration"] = value; }
        }

        /// <summary>
        /// The whole-number settings are parsed as int from their default texts 0, 10000, 12, 0 and
        /// 3.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int FontSize
        {
            get { return (int)this["FontSize"]; }
            set { this["FontSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Fuzzy_ComboIndex
        {
            get { return (int)this["Fuzzy_ComboIndex"]; }
            set { this["Fuzzy_ComboIndex"] = value; }
        }

        /// <summary>
        /// This index starts at 3, while ThemeIndex and Fuzzy_ComboIndex start at 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int Starfield_PresetIndex
        {
            get { return (int)this["Starfield_PresetIndex"]; }
            set { this["Starfield_PresetIndex"] = value; }
        }

        /// <summary>
        /// Height, Width, Top and Left are doubles, so their default texts 600, 900, 0 and 0 are
        /// parsed as double values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public double Height
        {
            get { return (double)this["Height"]; }
            set { this["Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("900")]
        public double Width
        {
            get { return (double)this["Width"]; }
            set { this["Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Top
        {
            get { return (double)this["Top"]; }
            set { this["Top"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Left
        {
            get { return (double)this["Left"]; }
            set { this["Left"] = value; }
        }
    }
}
