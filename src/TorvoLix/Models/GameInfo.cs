/*
 * Describes each supported game and where its files live. InstallDir, BinaryToRun and UserDir read
 * and write a separate entry in Settings.Default for each supported game. The paths built from
 * them go through PathCombine, which returns null instead of throwing on bad input. INI files are
 * opened lazily and cached, and Switching forces the custom and prefs files to be reopened.
 * ItemInfo turns an IniDefinition into one live setting by finding its files in a dictionary keyed
 * by file name and reading the first value that differs from the default. IniDefinition can also
 * be rebuilt from an ItemInfo.
 */
using TorvoLix.Properties;
using Ini;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace TorvoLix.Models
{
    /// <summary>
    /// Unsupported is the value a new GameInfo starts with, and it falls to the default branch of
    /// every per-game switch below. Underscores become spaces in Name, so Skyrim_VR shows as
    /// "Skyrim VR".
    /// </summary>
    public enum Game
    {
        Starfield,
        Fallout4,
        Skyrim_VR,
        Fallout4VR,
        Fallout_76,
        Skyrim_SE,
        Skyrim_Anniversary,
        Unsupported,
    }
    public class GameInfo
    {
        /// <summary>
        /// Built from the enum on every read, so it can't get out of step with Game. Fallout_76
        /// becomes "Fallout 76", while Fallout4 stays "Fallout4".
        /// </summary>
        public string Name { get { return Game.ToString().Replace("_", " "); } }
        public string RegistryPath;
        public Icon icon;
        /// <summary>
        /// Holds the converted form of icon once Icon has been read.
        /// </summary>
        private ImageSource _icon;
        public string LauncherExe { get; set; }
        public string CfgDir { get; set; }
        public string MainINI { get; set; }
        public string PrefsINI { get; set; }
        public string GameDirINI { get; set; }
        public string NexusID { get; set; }
        public string NexusModDir { get; set; }

        /// <summary>
        /// Steam AppID of the game.
        /// </summary>
        public int SteamAppID { get; set; }
        public Game Game { get; set; } = Game.Unsupported;
        /// <summary>
        /// The conversion runs only on the first read. Assigning a new icon afterwards doesn't
        /// change what Icon returns, because _icon is already set.
        /// </summary>
        public ImageSource Icon => _icon ?? (_icon = Helpers.ToImageSource(icon));
        /// <summary>
        /// Order matters: GameBinary takes the last entry, and BinaryToRun's fallback takes the
        /// first entry that exists on disk.
        /// </summary>
        public List<string> ExeNames { get; set; } = new List<string>();

        public RegistryInfo RegistryLocation = new RegistryInfo();
        public string xml { get; set; }
        public string Json { get; set; }
        /// <summary>
        /// With xml set to "Fallout4.xml" this yields "GameData\Fallout4.xml". A null xml yields
        /// just "GameData\".
        /// </summary>
        public string XmlRelativePath => $@"GameData\{xml}";
        public string JsonRelativePath => $@"GameData\{Json}";
        /// <summary>
        /// Each supported game has its own settings entry. For Unsupported the getter returns null,
        /// and the setter returns before Save, so nothing is written.
        /// </summary>
        public string InstallDir
        {
            get
            {
                switch (Game)
                {
                    case Game.Starfield:
                        return Settings.Default.Starfield_InstallDir;
                    case Game.Skyrim_VR:
                        return Settings.Default.SkyrimVR_InstallDir;
                    case Game.Fallout4VR:
                        return Settings.Default.Fo4VR_InstallDir;
                    case Game.Fallout_76:
                        return Settings.Default.Fo76_InstallDir;
                    case Game.Fallout4:
                        return Settings.Default.Fo4_InstallDir;
                    case Game.Skyrim_SE:
                        return Settings.Default.Skyrim_InstallDir;
                    case Game.Skyrim_Anniversary:
                        return Settings.Default.SkyrimAE_InstallDir;
                    default:
                        return null;
                }
            }
            set
            {
                switch (Game)
                {
                    case Game.Starfield:
                        Settings.Default.Starfield_InstallDir = value;
                        break;
                    case Game.Skyrim_VR:
                        Settings.Default.SkyrimVR_InstallDir = value;
                        break;
                    case Game.Fallout4VR:
                        Settings.Default.Fo4VR_InstallDir = value;
                        break;
                    case Game.Fallout_76:
                        Settings.Default.Fo76_InstallDir = value;
                        break;
                    case Game.Fallout4:
                        Settings.Default.Fo4_InstallDir = value;
                        break;
                    case Game.Skyrim_SE:
                        Settings.Default.Skyrim_InstallDir = value;
                        break;
                    case Game.Skyrim_Anniversary:
                        Settings.Default.SkyrimAE_InstallDir = value;
                        break;
                    default:
                        return;
                }
                // Only the seven named games reach this line, because the default branch returns
                // early.
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Returns null when InstallDir or GameBinary is null, because Path.Combine throws on a
        /// null part and PathCombine catches that.
        /// </summary>
        public string BinaryFullPath => PathCombine(InstallDir, GameBinary);
        public string LauncherFullPath => PathCombine(InstallDir, LauncherExe);

        /// <summary>
        /// Uses the raw enum name, not Name, followed by the local time as
        /// day.month.year_hour.minute.second. The value is recomputed on each read, so two reads
        /// can differ.
        /// </summary>
        public string ExportOutputFileName => $"{Game}_Modified_{DateTime.Now.ToString("dd.MM.yyyy_HH.mm.ss")}.cfg";

        /// <summary>
        /// Uses the "description|pattern" form of file dialog filters, for example "Skyrim SE
        /// exported cfg File|*.cfg;".
        /// </summary>
        public string ExportOutputFilterString => Name + " exported cfg File|*.cfg;";

        public string BinaryFilterString => Name + " Executables|*.exe";
        /// <summary>
        /// Resolves to LocalAppData\&lt;Name&gt;\Plugins.txt, so the folder name follows the spaced
        /// form, such as "Skyrim VR".
        /// </summary>
        public string PluginsFullPath => (Name is null) ? null : PathCombine(LocalAppData, Name, "Plugins.txt");
        public string LoadOrderFullPath => (Name is null) ? null : PathCombine(LocalAppData, Name, "loadOrder.txt");
        public string DLCListFullPath => (Name is null) ? null : PathCombine(LocalAppData, Name, "DLCList.txt");

        /// <summary>
        /// The ?. guards only a null list. An empty list makes Last throw, and that happens before
        /// PathCombine is entered, so BinaryFullPath and LauncherFullPath don't catch it.
        /// </summary>
        public string GameBinary => ExeNames?.Last();

        /// <summary>
        /// Supported games return whatever choice is stored. Only Unsupported reaches the file
        /// probing in the default branch.
        /// </summary>
        public string BinaryToRun
        {
            get
            {
                switch (Game)
                {
                    case Game.Starfield:
                        return Settings.Default.Starfield_BinaryToRun;
                    case Game.Skyrim_VR:
                        return Settings.Default.SkyrimVR_BinaryToRun;
                    case Game.Fallout4VR:
                        return Settings.Default.Fo4VR_BinaryToRun;
                    case Game.Fallout_76:
                        return Settings.Default.Fo76_BinaryToRun;
                    case Game.Fallout4:
                        return Settings.Default.Fo4_BinaryToRun;
                    case Game.Skyrim_SE:
                        return Settings.Default.Skyrim_BinaryToRun;
                    case Game.Skyrim_Anniversary:
                        return Settings.Default.SkyrimAE_BinaryToRun;
                    default:
                        // For games without a stored choice, the first entry of ExeNames that
                        // exists under the install folder wins, otherwise the last entry.
                        if (InstallDir is not null)
                        {
                            foreach (var e in ExeNames)
                            {
                                // Plain Path.Combine is used here, not the guarded PathCombine, so
                                // its exceptions are not caught.
                                if (File.Exists(Path.Combine(InstallDir, e)))
                                    return e;
                            }
                        }
                        return ExeNames?.Last();
                }
            }
            // Same dispatch as the InstallDir setter: Unsupported is ignored, and every other game
            // saves at once.
            set
            {
                switch (Game)
                {
                    case Game.Starfield:
                        Settings.Default.Starfield_BinaryToRun = value;
                        break;
                    case Game.Skyrim_VR:
                        Settings.Default.SkyrimVR_BinaryToRun = value;
                        break;
                    case Game.Fallout4VR:
                        Settings.Default.Fo4VR_BinaryToRun = value;
                        break;
                    case Game.Fallout_76:
                        Settings.Default.Fo76_BinaryToRun = value;
                        break;
                    case Game.Fallout4:
                        Settings.Default.Fo4_BinaryToRun = value;
                        break;
                    case Game.Skyrim_SE:
                        Settings.Default.Skyrim_BinaryToRun = value;
                        break;
                    case Game.Skyrim_Anniversary:
                        Settings.Default.SkyrimAE_BinaryToRun = value;
                        break;
                    default:
                        return;
                }
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The setter writes the per-game entry but, unlike the InstallDir and BinaryToRun setters,
        /// never calls Save itself.
        /// </summary>
        public string UserDir 
        { 
            get 
            {
                switch (Game)
                {
                    case Game.Starfield:
                        return Settings.Default.Starfield_UserDir;
                    case Game.Skyrim_VR:
                        return Settings.Default.SkyrimVR_UserDir;
                    case Game.Fallout4VR:
                        return Settings.Default.Fo4VR_UserDir;
                    case Game.Fallout_76:
                        return Settings.Default.Fo76_UserDir;
                    case Game.Fallout4:
                        return Settings.Default.Fo4_UserDir;
                    case Game.Skyrim_SE:
                        return Settings.Default.Skyrim_UserDir;
                    case Game.Skyrim_Anniversary:
                        return Settings.Default.SkyrimAE_UserDir;
                    default:
                        return null;
                }
            }
            // For Unsupported the value is dropped, and the getter keeps returning null.
            set
            {
                switch (Game)
                {
                    case Game.Starfield:
                        Settings.Default.Starfield_UserDir = value;
                        break;
                    case Game.Skyrim_VR:
                        Settings.Default.SkyrimVR_UserDir = value;
                        break;
                    case Game.Fallout4VR:
                        Settings.Default.Fo4VR_UserDir = value;
                        break;
                    case Game.Fallout_76:
                        Settings.Default.Fo76_UserDir = value;
                        break;
                    case Game.Fallout4:
                        Settings.Default.Fo4_UserDir = value;
                        break;
                    case Game.Skyrim_SE:
                        Settings.Default.Skyrim_UserDir = value;
                        break;
                    case Game.Skyrim_Anniversary:
                        Settings.Default.SkyrimAE_UserDir = value;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// These three folders sit directly under UserDir and become null when UserDir is null.
        /// </summary>
        public string BackupDir => PathCombine(UserDir, "backupcfgs");
        public string SaveDir => PathCombine(UserDir, "Saves");
        public string ProfileDir => PathCombine(UserDir, "Profiles");
        public string CustomIniFullPath => PathCombine(UserDir, MainINI);
        public string PrefsIniFullPath => PathCombine(UserDir, PrefsINI);
        public string GameDirPrefsIniFullPath => PathCombine(InstallDir, GameDirINI);
        /// <summary>
        /// The order is fixed: custom INI, prefs INI, game-folder prefs INI. Any entry can be null
        /// when its directory or file name is missing.
        /// </summary>
        public List<string> AllCfgs => new() { CustomIniFullPath, PrefsIniFullPath, GameDirPrefsIniFullPath };
        public Ini.IniFile _GameDirPrefCfg;
        /// <summary>
        /// Opened once from the path at first access and never rebuilt. Later changes to InstallDir
        /// or GameDirINI aren't seen by this property.
        /// </summary>
        public Ini.IniFile GameDirPrefCfg => _GameDirPrefCfg ?? (_GameDirPrefCfg = new Ini.IniFile(GameDirPrefsIniFullPath));
        /// <summary>
        /// While true, every read of iniCustomCfg and iniPrefCfg builds a fresh IniFile from the
        /// current paths, replacing the cached one. Reads go back to using the cache only once it
        /// is set to false again.
        /// </summary>
        public bool Switching { get; set; } = false;
        public Ini.IniFile _customCfg;
        
        /// <summary>
        /// With Switching false, the first read creates the file object and later reads reuse it,
        /// so a new UserDir takes effect only through Switching or after _customCfg is cleared.
        /// </summary>
        public Ini.IniFile iniCustomCfg => _customCfg is null || Switching ? (_customCfg = new Ini.IniFile(CustomIniFullPath)) : _customCfg;

        public Ini.IniFile _PrefCfg;

        public Ini.IniFile iniPrefCfg => _PrefCfg is null || Switching ? (_PrefCfg = new Ini.IniFile(PrefsIniFullPath)) : _PrefCfg;

        public Ini.IniFile _PresetCfg;

        /// <summary>
        /// Points at the same path as GameDirPrefCfg but has its own cache, so the two properties
        /// hold separate IniFile objects for one file.
        /// </summary>
        public Ini.IniFile iniPresetCfg => _PresetCfg ?? (_PresetCfg = new Ini.IniFile(GameDirPrefsIniFullPath));
        /// <summary>
        /// The ItemInfo constructor looks entries up by bare file name. Each name can map to
        /// several IniFile objects, and all of them are searched.
        /// </summary>
        public Dictionary<string, List<Ini.IniFile>> IniDictionary { get; set; } = new();
        public List<ItemInfo> GameSettings { get; set; } = new();

        public bool showArchiveOrderTool = false;

        public List<string> PossibleInstallPaths = new();
        public string RedditHelpUrl { get; internal set; }

        /// <summary>
        /// Handle mal-formatted Path values to Path.Combine
        /// </summary>
        /// <param name="paths"></param>
        /// <returns>null or the resulting Path.Combine</returns>
        private static string PathCombine(params string[] paths)
        {
            try
            {
                // Catching every exception covers null parts; for example, PathCombine(null,
                // "x.exe") gives null. Callers must therefore expect null rather than an
                // exception.
                return Path.Combine(paths);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Resolved once per instance when the object is built. It feeds the Plugins, load order
        /// and DLC list paths.
        /// </summary>
        private readonly string LocalAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    }
    public class RegistryInfo
    {
        public string Path;
        public string Key;
        public bool uses64node;
    }
    public class ConfigFileInfo
    {
        public Process Process;    
        public string Name;
    }
    /// <summary>
    /// Describes one setting by name, section, default and the file names it can appear in. With
    /// the parameterless constructor DefaultValue starts as a boxed int 0.
    /// </summary>
    public class IniDefinition
    {
        public List<string> Files { get; set; } = new List<string>();
        public object DefaultValue { get; set; } = 0;
        public IniDefinition() { }
        public IniDefinition(System.Xml.Linq.XElement item)
        {
            Name = item.Element("Name").Value;
            Section = item.Element("Section").Value;
            // Keeps only the first item of ConvertToNum's result, which the code treats as either
            // a number or a string. Files stays empty here, and each of the three child elements
            // must exist or the .Value access throws.
            DefaultValue = Helpers.ConvertToNum(Name, item.Element("DefaultValue").Value).Item1;
        }
        public IniDefinition(ItemInfo item)
        {
            Name = item.Name;
            Section = item.Section;
            // Numeric settings keep the double form and others the string. Files is reduced to
            // bare names, such as a full path ending in Custom.ini becoming "Custom.ini", which
            // matches the keys the ItemInfo constructor looks up.
            DefaultValue = item.IsNumerical ? item.DefaultValueF : item.DefaultValue;
            Files = item.Files.Select(x => Path.GetFileName(x.Path)).ToList();
        }
        public string Name { get; set; }
        public string Section { get; set; }
    }
    /// <summary>
    /// Holds one setting with both string and numeric forms. Read problems are collected in Error
    /// instead of being thrown.
    /// </summary>
    public class ItemInfo
    {
        public string Name { get; set; }
        public string Section { get; set; }
        public string Details { get; set; }
        public bool IsNumerical { get; set; }

        public List<string> Error { get; set; } = new List<string>();
        public string DefaultValue { get; set; }
        public string CurrentValue { get; set; }
        public double CurrentValueF { get; set; }
        public double DefaultValueF { get; set; }
        public bool IsPreset { get; set; }

        /// <summary>
        /// Filled in the order the definition lists its file names, which sets the order in which
        /// values are searched.
        /// </summary>
        public List<Ini.IniFile> Files = new List<Ini.IniFile>();

        public ItemInfo() { }
        /// <summary>
        /// Sets only name, section and default; IsNumerical stays false and no files are attached.
        /// </summary>
        public ItemInfo(System.Xml.Linq.XElement item)
        {
            Name = item.Element("Name").Value;
            Section = item.Element("Section").Value;
            DefaultValue = item.Element("DefaultValue").Value;
        }
        public ItemInfo(IniDefinition item, Dictionary<string, List<IniFile>> iniFiles, string presetFile)
        {
            Name = item.Name;
            Section = item.Section;
            // A null default becomes an empty string, so the string comparisons below never see
            // null.
            DefaultValue = item.DefaultValue?.ToString() ?? string.Empty;
            (var value, var isNumerical, _) = Helpers.ConvertToNum(Name, DefaultValue);
            IsNumerical = isNumerical;
            if (IsNumerical)
            {
                DefaultValueF = Convert.ToDouble(value);
                // Trims a trailing ".0", so "1.0" becomes "1". This matches
                // CurrentValueF.ToString(), which prints 1.0 as "1"; without the trim the
                // CurrentValue == DefaultValue check would see a difference and stop the search
                // too early. "1.50" is left unchanged.
                if (DefaultValue.EndsWith(".0"))
                    DefaultValue = DefaultValue.Substring(0, DefaultValue.Length - 2);
            }
            foreach(var f in item.Files)
            {
                var fileName = f;
                // The placeholder "Preset.ini" is replaced by the given preset file name, and the
                // item is marked as a preset. Names missing from the dictionary are skipped
                // without an error.
                if (f == "Preset.ini")
                {
                    IsPreset = true;
                    fileName = presetFile;
                }
                if (iniFiles.TryGetValue(fileName, out var iniFile))
                    Files.AddRange(iniFile);
            }
            // When no file matched, CurrentValue stays null and CurrentValueF stays 0.
            foreach (var f in Files)
            {
                try
                {
                    // Files are tried in order until one yields a value other than the default.
                    // A file that returns the default leaves CurrentValue equal to DefaultValue, so
                    // the next file is consulted.
                    if (CurrentValue is null || CurrentValue == DefaultValue)
                    { 
                        CurrentValue = f.GetString(Section, Name, DefaultValue);
                        if (IsNumerical)
                        {
                            // Normalises numeric text, so "2.50" in a file becomes 2.5 and
                            // CurrentValue becomes "2.5". When the text can't be converted,
                            // CurrentValue keeps the raw text. That text differs from the default,
                            // so later files are not consulted.
                            var nv = Helpers.ConvertToNum(Name, CurrentValue).Item1;
                            if (nv is string sv)
                                Error.Add(Name + " is a number but saved as " + sv);
                            else
                            {
                                CurrentValueF = Convert.ToDouble(nv);
                                CurrentValue = CurrentValueF.ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one file is recorded with the setting's name, and the loop
                    // continues with the next file.
                    Error.Add("Name: " + Name + " " + ex.Message);
                }
            }
        }

    }
    /// <summary>
    /// Pairs the server and local manifests with two flags for whether descriptions and definitions
    /// are available.
    /// </summary>
    public class UpdateInfo
    {
        public bool DescriptionAvailable {  get; set; }
        public bool DefinitionAvailable {  get; set; }
        public Manifest ServerManifest { get; set; }
        public Manifest LocalManifest { get; set; }
    }
}
