/*
 * Main window of a WPF editor for game INI settings. GetGameInfo fills a table of per-game
 * GameInfo entries, and the selected entry becomes the shared static ThisGame, which almost every
 * method reads. SetWindowData resolves the user and install folders, takes a first backup, then
 * loads descriptions and calls ReadAll, which parses the JSON definition list into
 * ThisGame.GameSettings, the data grid's source. Grid edits, defaults, import and the archive
 * editor all write through the INI objects in each setting's Files, clearing read-only before each
 * write and setting it again afterwards. Around this sit export/import, backup/restore, launching
 * the game, definition update checks and swapping the launcher executable.
 */
using static TorvoLix.ArchiveOrderEditor;
using TorvoLix.Models;
using TorvoLix.Requests;
using TorvoLix.Tweaks;
using Ini;
using DuoVia.FuzzyStrings;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TorvoLix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor from this window; the edge-rectangle mouse handlers near the
        /// end of the file pass their sender to it for resizing and cursor changes.
        /// </summary>
        private WindowResizer windowResizer;

        /// <summary>
        /// Static, so every MainWindow in the process shares it, including one opened with isChild.
        /// GetDescriptions replaces it as a whole, and ParseJson looks setting names up in it after
        /// trimming them.
        /// </summary>
        static Dictionary<string, string> Descriptions = new Dictionary<string, string>();
        /// <summary>
        /// The game now being edited. SwitchTheGames replaces it, and almost every method reads its
        /// paths, file names and GameSettings, so nothing that reads it may run before a game is
        /// selected.
        /// </summary>
        public static GameInfo ThisGame;
        /// <summary>
        /// Keyed by Game. Its Keys collection is the SwitchGames item source, and SwitchTheGames
        /// ignores any game that has no entry here.
        /// </summary>
        static Dictionary<Game, GameInfo> GameInfoDict = new Dictionary<Game, GameInfo>();


        /// <summary>
        /// Clears the table and then fills two entries with fixed executable names, INI names,
        /// registry data and IDs. GameInstallLocation, PlayGame and the update links read these
        /// values. The first entry sets RegistryPath, so GameInstallLocation reads the "installed
        /// path" value under that key. The second leaves RegistryPath empty, and because its
        /// SteamAppID is above zero the lookup uses the uninstall key for that ID, not
        /// RegistryLocation.Path; PossibleInstallPaths is its folder fallback. Only the first entry
        /// sets showArchiveOrderTool.
        /// </summary>
        private void GetGameInfo()
        {
            GameInfoDict.Clear();
            GameInfoDict[Game.Fallout4] = new GameInfo
            {
                Game = Game.Fallout4,
                ExeNames = new List<string> { "Fallout4Launcher.exe", "Fallout4.exe" },
                LauncherExe = "Fallout4Launcher.exe",
                CfgDir = "Fallout4",
                MainINI = "Fallout4.ini",
                PrefsINI = "Fallout4Prefs.ini",
                GameDirINI = "Fallout4Prefs.ini",
                NexusID = "102",
                NexusModDir = "fallout4",
                SteamAppID = 377160,
                Json = "Fallout4.json",
                icon = Properties.Resources.Fallout4Launcher_246,
                RegistryLocation = new RegistryInfo { uses64node = false },
                RegistryPath = @"SOFTWARE\WOW6432Node\Bethesda Softworks\Fallout4",
                showArchiveOrderTool = true,
                RedditHelpUrl = "https://www.reddit.com/r/Starfield/comments/1688e7n/commanders_i_need_your_help_ini_configuration/"
            };

            GameInfoDict[Game.Starfield] = new GameInfo
            {
                Game = Game.Starfield,
                ExeNames = new List<string> { "gamelaunchhelper.exe", "Starfield.exe" },
                LauncherExe = "gamelaunchhelper.exe",
                CfgDir = "Starfield",
                MainINI = "StarfieldCustom.ini",
                PrefsINI = "StarfieldPrefs.ini",
                GameDirINI = "Starfield.ini",
                NexusID = "157",
                NexusModDir = "starfield",
                SteamAppID = 1716740,
                xml = "Starfield.xml",
                Json = "Starfield.json",
                icon = Properties.Resources.starfield64,
                RegistryLocation = new RegistryInfo
                {
                    uses64node = false,
                    Key = "Install Location",
                    Path = @"SOFTWARE\WOW6432Node\Bethesda Softworks\Starfield"
                },
                PossibleInstallPaths = new List<string> { @"C:\XboxGames\Starfield\Content" },
                RedditHelpUrl = "https://www.reddit.com/r/Starfield/comments/1688e7n/commanders_i_need_your_help_ini_configuration/"
            };
        }

        /// <summary>
        /// Wraps Path.Combine so that any exception, such as a null part or illegal path
        /// characters, gives null instead. The forced backup folder in CreateBackup and the path
        /// file in ToggleLauncher are built this way.
        /// </summary>
        private static string PathCombine(params string[] paths)
        {
            try
            {
                return Path.Combine(paths);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Stays true until the first SetWindowData reaches its end. While it is true,
        /// OverwritePrefs_Checked and TooltipDuration_TextChanged return at once, so loading the
        /// controls from settings neither saves them back nor starts a reload.
        /// </summary>
        bool _starting = true;

        /// <summary>
        /// The entry assembly's version. It appears in the title and the log, and
        /// CheckForDefinitionUpdates compares the server manifest version against it.
        /// </summary>
        System.Version thisVersion = Assembly.GetEntryAssembly().GetName().Version;
        /// <summary>
        /// Set by the constructor. A child window hides Play, keeps the launcher background
        /// buttons, and on Close sets DialogResult instead of closing itself.
        /// </summary>
        bool IsChild = false;
        /// <summary>
        /// Set at the start of every update check, even one that fails. Refresh_Click only reloads
        /// when less than 5 minutes have passed since then.
        /// </summary>
        DateTime LastUpdateCheck = DateTime.MinValue;
        /// <summary>
        /// One dialog shared by the INI browse, binary browse and background picker. Each caller
        /// sets DefaultExt, InitialDirectory and Filter again before showing it, so settings from
        /// the previous use don't carry over.
        /// </summary>
        private OpenFileDialog FileBrowser = new OpenFileDialog();
        /// <summary>
        /// Both unhandled-exception handlers are attached before InitializeComponent, so an
        /// exception thrown while the XAML loads already reaches them. WindowResizer needs this
        /// window, so it is created here as well.
        /// </summary>
        public MainWindow(bool isChild = false)
        {
            IsChild = isChild;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += DispatcherUnhandledException;
            windowResizer = new WindowResizer(this);
            InitializeComponent();

        }

        /// <summary>
        /// Nothing here is awaited, so InitialLoad runs to its end on the UI thread before the
        /// handler returns.
        /// </summary>
        private async void Window_Initialized(object sender, EventArgs e)
        {
            InitialLoad();
        }
        /// <summary>
        /// Upgrades the user settings once, loads the game table, selects the saved game and
        /// applies the theme and the child/non-child layout. Every failure after the settings
        /// upgrade is logged and shown in one box.
        /// </summary>
        private void InitialLoad()
        {
            try
            {
                // The Update flag is true on the first run of a new build. Upgrade copies the
                // previous build's user settings, and clearing and saving the flag keeps that from
                // happening again.
                if (Properties.Settings.Default.Update)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.Update = false;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, "Error upgrading configuration", System.Windows.MessageBoxButton.OK);
            }

            // Set before the first log write, so the startup lines already follow the saved debug
            // setting.
            log.debug = Properties.Settings.Default.Debug;
            log.W("\n=======================================\n");
            log.W($"cfg tool started v{thisVersion}");
            try
            {
                // The table has to exist before its Keys become the SwitchGames item source.
                GetGameInfo();

                ShowOverlay("Loading Settings... Please wait");
                SwitchGames.ItemsSource = GameInfoDict.Keys;
                // The saved value is written by SwitchGames_Click from SelectedValue.ToString(),
                // so comparing each item's ToString against it finds the same game again.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LastGameSelected))
                {
                    for (int i = 0; i < SwitchGames.Items.Count; i++)
                    {
                        if (SwitchGames.Items[i].ToString() == Properties.Settings.Default.LastGameSelected)
                        {
                            SwitchGames.SelectedIndex = i;
                            break;
                        }
                    }
                }

                // No saved game, or a name that matches no entry, falls back to the first item.
                if (SwitchGames.SelectedIndex == -1)
                    SwitchGames.SelectedIndex = 0;

                ThemeSwitcher.SelectedIndex = Properties.Settings.Default.ThemeIndex;
                Theme.SetTheme(ThemeSwitcher.SelectedIndex);

                if (IsChild)
                {
                    Play.Visibility = Visibility.Hidden;
                }
                else
                {
                    ChangeLauncherBackgroundBtn.Visibility = Visibility.Hidden;
                    ResetLauncherBackgroundBtn.Visibility = Visibility.Hidden;
                }

                // The button text reads ThisGame.LauncherFullPath, so a game must already be
                // selected by this point.
                setOverrideLauncherText();

                SetWindowPos();
                log.W("initialized cfg tool");


                HideOverlay();
            }
            catch (Exception ex)
            {
                log.W(ex.ToString());
                this.ShowMessage(ex.Message, "Exception Occured", System.Windows.MessageBoxButton.OK);
            }
        }



        /// <summary>
        /// Overrides the tooltip show duration for every DependencyObject from the saved setting.
        /// Any exception from the override is swallowed and tooltips keep their current duration. A
        /// changed TooltipDuration therefore only takes effect the next time this runs.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Properties.Settings.Default.TooltipDuration));
            }
            catch
            {
            }

            log.W("rendering window");

            log.W("Configuration Tool has launched successfully");

            // Runs unawaited. skipRefresh is true because SetWindowData has already read
            // everything, and showMessage false keeps the "up to date" box and failure boxes
            // silent at startup.
            _ = CheckForDefinitionUpdates(true, false).ConfigureAwait(false);//don't await this
        }

        /// <summary>
        /// Shows the exception text and writes it to the log with debug forced on for that one
        /// write. debug is then set to false, not back to its earlier value, and any failure inside
        /// is swallowed.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                this.ShowMessage($"Unexpected Crash! Try running as administrator: \n{e.ExceptionObject}", "Unexpected Error", MessageBoxButton.OK);
                log.debug = true;
                log.W(e.ExceptionObject.ToString());
                log.debug = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as the AppDomain handler but for exceptions raised on the dispatcher. e.Handled is
        /// never set, so WPF's normal handling of the exception still follows.
        /// </summary>
        private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                this.ShowMessage($"Unexpected Crash! Try running as administrator: \n{e.Exception}", "Unexpected Error", MessageBoxButton.OK);
                log.debug = true;
                log.W(e.Exception.ToString());
                log.debug = false;

            }
            catch
            {
            }
        }
        /// <summary>
        /// The button offers a restore when the file at LauncherFullPath passes the version-info
        /// company check, and an install otherwise. A missing file counts as not replaced.
        /// </summary>
        private void setOverrideLauncherText()
        {
            OverrideGameLauncherBtn.Content = IsByTelsalor(ThisGame.LauncherFullPath, out _) ? "Restore The Default Launcher" : "Set As The Default Launcher";
        }
        /// <summary>
        /// A game entry without a Name shows "Unknown" in the title, the title bar text and the
        /// Play tooltip.
        /// </summary>
        private void setTitle()
        {
            string gameName = ThisGame.Name ?? "Unknown";
            Title = $"{gameName} Config Tool v{thisVersion} by Telsalor";
            TitleName.Text = Title;
            Play.ToolTip = $"Play {gameName} Now!";
        }
        /// <summary>
        /// Clamps the saved size to the primary screen, then moves the window so its centre stays
        /// on screen, then stops it from going past the top or left edge. Example: screen height
        /// 1080, saved Height 800 and Top 700 gives 700 + 400 &gt; 1080, so Top becomes 280. The
        /// corrected values are saved. The window only grows to the saved size and never shrinks
        /// below its XAML size. Any exception leaves the position unchanged.
        /// </summary>
        private void SetWindowPos()
        {
            try
            {
                if (Properties.Settings.Default.Height > SystemParameters.PrimaryScreenHeight)
                {
                    Properties.Settings.Default.Height = SystemParameters.PrimaryScreenHeight;
                }
                if (Properties.Settings.Default.Width > SystemParameters.PrimaryScreenWidth)
                {
                    Properties.Settings.Default.Width = SystemParameters.PrimaryScreenWidth;
                }
                if (Properties.Settings.Default.Top + Properties.Settings.Default.Height / 2 > SystemParameters.PrimaryScreenHeight)
                {
                    Properties.Settings.Default.Top = SystemParameters.PrimaryScreenHeight - Properties.Settings.Default.Height;
                }
                if (Properties.Settings.Default.Left + Properties.Settings.Default.Width / 2 > SystemParameters.PrimaryScreenWidth)
                {
                    Properties.Settings.Default.Left = SystemParameters.PrimaryScreenWidth - Properties.Settings.Default.Width;
                }
                if (Properties.Settings.Default.Top < 0) Properties.Settings.Default.Top = 0;
                if (Properties.Settings.Default.Left < 0) Properties.Settings.Default.Left = 0;


                Properties.Settings.Default.Save();

                Top = Properties.Settings.Default.Top;
                Left = Properties.Settings.Default.Left;
                if (Properties.Settings.Default.Height > Height) Height = Properties.Settings.Default.Height;
                if (Properties.Settings.Default.Width > Width) Width = Properties.Settings.Default.Width;

            }
            catch { }
        }

        /// <summary>
        /// Runs for each game switch. The user folder falls back to Documents\My
        /// Games\&lt;CfgDir&gt; when the saved IniLocation is not an existing folder. That folder
        /// also becomes the log folder before the install folder is resolved, the first backup is
        /// taken and the files are read.
        /// </summary>
        private async void SetWindowData()
        {
            ImageSource icon = ThisGame.Icon;
            // A failing icon assignment is ignored and the window keeps its previous icon.
            try
            {
                Icon = icon;
            }
            catch
            {

            }
            INIDataGrid.FontSize = Properties.Settings.Default.FontSize;
            FontSize.Text = Properties.Settings.Default.FontSize.ToString();
            DebugLogging.IsChecked = Properties.Settings.Default.Debug;
            log.W("GameName: " + ThisGame.Name);
            ThisGame.UserDir = !Directory.Exists(Properties.Settings.Default.IniLocation) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"My Games\" + ThisGame.CfgDir) : Properties.Settings.Default.IniLocation;
            log.ConfigDir = ThisGame.UserDir;
            log.W("Current UserDir: " + ThisGame.UserDir);

            // GameInstallLocation can end in a file dialog, and it gives null when the user
            // cancels that dialog.
            ThisGame.InstallDir = GameInstallLocation();


            Properties.Settings.Default.Save();
            if (IsChild)
                Play.Visibility = Visibility.Hidden;

            // When the saved executable doesn't exist, the last ExeNames entry is used. Example:
            // ExeNames {"a.exe", "b.exe"} gives InstallDir\b.exe. A null InstallDir falls back to
            // the current directory.
            if (!File.Exists(ThisGame.BinaryToRun))
                ThisGame.BinaryToRun = Path.Combine(ThisGame.InstallDir ?? Environment.CurrentDirectory, ThisGame.ExeNames.LastOrDefault());


            // The preset label and combo only appear for Game.Starfield. Other games get index -1,
            // and CreateIniDictionary then takes the preset name from SelectedString's "Ultra.ini"
            // argument.
            PresetLabel.Visibility = ThisGame.Game == Game.Starfield ? Visibility.Visible : Visibility.Hidden;
            PresetCombo.Visibility = ThisGame.Game == Game.Starfield ? Visibility.Visible : Visibility.Hidden;
            PresetCombo.SelectedIndex = ThisGame.Game == Game.Starfield ? Properties.Settings.Default.Starfield_PresetIndex : -1;
            EditLauncher.Visibility = ThisGame.Game == Game.Fallout4 ? Visibility.Visible : Visibility.Hidden;
            EditArchive.Visibility = (ThisGame.showArchiveOrderTool) ? Visibility.Visible : Visibility.Hidden;


            DeleteFromINI.IsChecked = Properties.Settings.Default.DeleteIfDefault;
            SetINIReadOnly.IsChecked = Properties.Settings.Default.INI_ReadOnly;
            CloseWhenPlayIsPressed.IsChecked = Properties.Settings.Default.CloseWhenPlay;
            ShowSaveCompleteMsg.IsChecked = Properties.Settings.Default.ShowSaveCompleted;
            OverwritePrefs.IsChecked = Properties.Settings.Default.OverwritePrefs;
            TooltipDuration.Text = Properties.Settings.Default.TooltipDuration.ToString();

            FontSize.Text = Properties.Settings.Default.FontSize.ToString();
            FuzzyStrings.IsChecked = Properties.Settings.Default.Use_Fuzzy;
            // Only shows the combo here. It is never hidden here, so FuzzyStrings_Click is the
            // only place that hides it.
            if (FuzzyStrings.IsChecked.GetValueOrDefault())
                Fuzzy_ComboSelect.Visibility = Visibility.Visible;

            Fuzzy_ComboSelect.SelectedIndex = Properties.Settings.Default.Fuzzy_ComboIndex;
            UpdatesSettingsBtn.IsChecked = Properties.Settings.Default.ManifestUpdates;

            // Not forced, so this only copies files the first time, while BackupDir does not yet
            // exist.
            CreateBackup();

            log.W("reading all ini files now");
            // Descriptions must be loaded before ReadAll because ParseJson looks up each setting's
            // text in them.
            await GetDescriptions();

            await ReadAll(true);

            _starting = false;
        }

        /// <summary>
        /// Without force it returns false at once if BackupDir exists, so the first backup is never
        /// overwritten. With force it copies into a new BackupDir\dd-MM-yyyy-HH-mm-ss subfolder.
        /// Every copy failure shows a box, is logged and is counted. The result is true only when
        /// every existing config was copied.
        /// </summary>
        private bool CreateBackup(bool force = false)
        {
            if (Directory.Exists(ThisGame.BackupDir) && !force)
                return false;
            string backupDir = force ? PathCombine(ThisGame.BackupDir, DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss")) : ThisGame.BackupDir;
            int failedToBackup = 0;
            if (!Directory.Exists(backupDir))
            {
                log.W("creating backup directory");
                Directory.CreateDirectory(backupDir);
            }

            foreach (string file in ThisGame.AllCfgs.Where(File.Exists))
            {
                try
                {
                    string fname = Path.GetFileName(file);
                    string backupFilename = Path.Combine(backupDir, fname);
                    // AllCfgs can hold two files with the same name from different folders. The
                    // second one is stored as "2-<name>", and RestoreBackup copies that name back
                    // to GameDirPrefsIniFullPath. A third file with the same name would overwrite
                    // the "2-" copy, because Copy is called with overwrite true.
                    if (File.Exists(backupFilename))
                        backupFilename = backupFilename.Replace(fname, "2-" + fname);

                    File.Copy(file, backupFilename, true);
                }
                catch
                {
                    this.ShowMessage($"Error backing up one of your configuration files.", "Error!", MessageBoxButton.OK);
                    log.W(string.Format("Error backing up one of your configuration files: {0}", file));
                    failedToBackup++;
                }
            }
            return failedToBackup == 0;
        }

        /// <summary>
        /// On one fixed machine name, every click runs a full update check. Elsewhere, a click
        /// within 5 minutes of the last check only reloads. Otherwise CheckForDefinitionUpdates
        /// runs with skipRefresh false, and its finally block does the reload.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            var isTelsalor = Environment.MachineName == "DEVBOX-PC";
            if (!isTelsalor && DateTime.Now.Subtract(LastUpdateCheck).TotalMinutes < 5)
                RefreshNow();
            else
                await CheckForDefinitionUpdates(false, false);
        }

        /// <summary>
        /// Shows the overlay, lets it render, then reloads descriptions and the grid. It is async
        /// void, so callers carry on before the reload ends.
        /// </summary>
        private async void RefreshNow()
        {
            ShowOverlay("Loading Current Game Settings...");
            // DoEvents waits for an empty Background-priority dispatcher call. Render runs at a
            // higher priority, so the overlay text is drawn first. Task.Yield then gives the
            // dispatcher one more turn.
            DoEvents();
            await Task.Yield();
     
            await GetDescriptions();
            await ReadAll(true);
            HideOverlay();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Cancels typed input that contains any character other than a digit or '-'. "5" and "-"
        /// pass, while "." is rejected, so decimals can't be typed into boxes that use this
        /// handler.
        /// </summary>
        private void NumbersOnly_PreviewKeyDown(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Donate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
        }

        /// <summary>
        /// The user picks either the main or the prefs INI, and the file's folder becomes the saved
        /// IniLocation and the user folder. The filter lists only those two exact file names.
        /// </summary>
        private async void INIBrowse_Click(object sender, RoutedEventArgs e)
        {
            FileBrowser.DefaultExt = "ini";
            FileBrowser.InitialDirectory = Directory.Exists(Location.Text) ? Location.Text : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string filter = $"{ThisGame.Name} Ini File|{ThisGame.MainINI};{ThisGame.PrefsINI}";
            FileBrowser.Filter = filter;


            bool? result = FileBrowser.ShowDialog(this);
            if (result != true) return;

            Properties.Settings.Default.IniLocation = Path.GetDirectoryName(FileBrowser.FileName);
            Properties.Settings.Default.Save();
            ThisGame.UserDir = Properties.Settings.Default.IniLocation;
            
            log.ConfigDir = ThisGame.UserDir;
            // Drops the cached custom and prefs INI objects, so ReadAll builds them again from the
            // new folder instead of keeping the old paths.
            ThisGame._customCfg = null;
            ThisGame._PrefCfg = null;

            await ReadAll(true);
        }
        private void BrowseGameDir_Click(object sender, RoutedEventArgs e)
        {
            ManualfindGameDir();
        }

        private void Browse_Game_Binary_Click(object sender, RoutedEventArgs e)
        {
            ManualfindBinaryPath();
        }


        /// <summary>
        /// Returns early when the box already matches the setting, for example when SetWindowData
        /// sets it from that setting. The setting is saved before the files are changed because
        /// SetReadOnly does nothing while INI_ReadOnly is false, so reversing the order would make
        /// enabling a no-op.
        /// </summary>
        private void SetINIReadOnly_Checked(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.INI_ReadOnly == SetINIReadOnly.IsChecked) return;
            Properties.Settings.Default.INI_ReadOnly = SetINIReadOnly.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();

            if (Properties.Settings.Default.INI_ReadOnly)
                SetReadOnlyOnAllCfgs();
            else
                RemoveReadOnlyOnAllCfgs();
        }

        private void RestoreINI_Click(object sender, RoutedEventArgs e)
        {
            RestoreBackup();
        }

        /// <summary>
        /// ReadAll sets IsChecked from the stored priority, and the early return catches the event
        /// that assignment raises. After applying, the box is read back from CPU.IsPrioritySet, so
        /// it shows the stored state even if applying it did not take.
        /// </summary>
        private void HighPriority_Checked(object sender, RoutedEventArgs e)
        {
            if (HighPriority.IsChecked == CPU.IsPrioritySet(ThisGame.GameBinary, CPU.High))
            {
                log.W("Looks like the priority button value matches the stored value. Doing nothing.");
                return;
            }
            ApplyPriorityMode();
            HighPriority.IsChecked = CPU.IsPrioritySet(ThisGame.GameBinary, CPU.High);
        }

        /// <summary>
        /// Read-only is cleared so external editors can save. The background worker sets it again
        /// on each file after its editor closes.
        /// </summary>
        private void EditINIs_Click(object sender, RoutedEventArgs e)
        {
            RemoveReadOnlyOnAllCfgs();
            OpenConfigsAsync();
        }

        private async void CheckUpdates_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            await CheckForDefinitionUpdates(true, true);
        }

        /// <summary>
        /// Opens the files tab of the mod page built from the entry's NexusModDir and NexusID.
        /// </summary>
        private void LoadNexusPage()
        {
            Process.Start($"https://www.nexusmods.com/{ThisGame.NexusModDir}/mods/{ThisGame.NexusID}/?tab=files");
        }

        /// <summary>
        /// Runs when the external-editor worker finishes. It reloads descriptions and the grid so
        /// the edits show up, then applies read-only again, restores the window and hides the
        /// overlay on the UI thread.
        /// </summary>
        private async void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            await GetDescriptions();
            await ReadAll(true);
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowState = WindowState.Normal;
                SetReadOnlyOnAllCfgs();
                HideOverlay();
            }));
        }

        /// <summary>
        /// Starts the path passed as the worker argument and blocks the worker thread until that
        /// process exits. A failure is shown through BeginInvoke because the message box has to be
        /// created on the UI thread.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Process P = Process.Start(e.Argument.ToString());
                P.WaitForExit();
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    this.ShowMessage(ex.Message, "Unexpected Error", MessageBoxButton.OK);
                }));

            }
        }

        private void Need_Help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(ThisGame.RedditHelpUrl))
                Process.Start(ThisGame.RedditHelpUrl);
        }

        /// <summary>
        /// Records the check time, then offers an application update and definition/description
        /// downloads. Downloads run only for the parts flagged as available. The server manifest is
        /// stored only when every attempted download succeeded, so a failed part is offered again
        /// on the next check. The finally block reloads the grid unless skipRefresh is set, and it
        /// also runs after the early returns.
        /// </summary>
        private async Task CheckForDefinitionUpdates(bool skipRefresh = false, bool showMessage = false)
        {
            try
            {
                LastUpdateCheck = DateTime.Now;
                var updateInfo = await UpdateChecker.UpdateAvailable(ThisGame);
                // CompareTo returns 1 only when the server version is newer. Equal or older
                // versions skip the prompt.
                if (updateInfo.ServerManifest.Version.CompareTo(thisVersion) == 1)
                {
                    bool? upgradeResult = this.ShowMessage(
                        $"There is a application update! Installed: {thisVersion} Latest: {updateInfo.ServerManifest.AppVersion}.\nPress Yes to visit the nexus page to download, no to skip",
                        "Update Available",
                        MessageBoxButton.YesNo);
                    if (upgradeResult == true)
                    {
                        LoadNexusPage();
                        // Accepting the application update opens the mod page and skips the
                        // definition check, but the finally block still runs.
                        return;
                    }

                }

                string question;
                if (updateInfo.DescriptionAvailable && updateInfo.DefinitionAvailable)
                    question = "There is an update available for both the command descriptions and game descriptions! Press Yes to download, No to skip";
                else if (updateInfo.DescriptionAvailable)
                    question = "There is an update available for the command descriptions! Press Yes to download, No to skip";
                else if (updateInfo.DefinitionAvailable)
                    question = "There is an update available for the game definition! Press Yes to download, No to skip";
                else
                {
                    if (showMessage)
                        this.ShowMessage("Your game, descriptions and ini definitions are all up to date!", "No Update Available", MessageBoxButton.OK);
                    return;
                }

                bool? result = this.ShowMessage(
                    question,
                    "Update available",
                    MessageBoxButton.YesNo);

                // Only a No answer stops here. Per ShowMessage's rules a Yes/No box closed without
                // an answer also gives false.
                if (result == false) return;

                // && short-circuits, so a download is attempted only when its part was flagged. A
                // part that wasn't flagged counts as false without a network call.
                bool descriptionUpdated = updateInfo.DescriptionAvailable && await UpdateChecker.UpdateDescriptions();
                bool definitionUpdated = updateInfo.DefinitionAvailable && await UpdateChecker.UpdateGameDefinition(ThisGame.JsonRelativePath, ThisGame.Json);

                // A new definition file is parsed and bound at once, before the failure checks
                // below, so a later description failure still leaves the grid current.
                if (definitionUpdated)
                {
                    await ParseJson(ThisGame.JsonRelativePath);
                    INIDataGrid.ItemsSource = ThisGame.GameSettings;
                }

                if (updateInfo.DefinitionAvailable && !definitionUpdated)
                {
                    this.ShowMessage("Unable to update the game definition! Please make sure you are not blocking internet access", "Game definition update failed", MessageBoxButton.OK);
                    return;
                }
                if (updateInfo.DescriptionAvailable && !descriptionUpdated)
                {
                    this.ShowMessage("Unable to update the Description file! Please make sure you are not blocking internet access", "Console description update failed", MessageBoxButton.OK);
                    return;
                }

                UpdateChecker.UpdateManifest(updateInfo.ServerManifest);
                this.ShowMessage("The update has finished, enjoy!", "Updated To Latest Version", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                log.W(ex.Message);
                if (showMessage)
                    this.ShowMessage("Unable to check for updates: " + ex.Message, "Update check failed", MessageBoxButton.OK);
            }
            finally
            {
                if (!skipRefresh)
                    RefreshNow();
            }
        }

        /// <summary>
        /// The overlay stays up until P_Exited hides it. PlayGame catches its own exceptions.
        /// </summary>
        private async void Play_Click(object sender, RoutedEventArgs e)
        {
            ShowOverlay("Launching Game...");
            DoEvents();

            PlayGame(ThisGame.InstallDir, Properties.Settings.Default.CloseWhenPlay);
        }

        private void CloseWhenPlayIsPressed_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.CloseWhenPlay = CloseWhenPlayIsPressed.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// DialogResult = true closes a window opened with ShowDialog and returns true to whoever
        /// opened it.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (IsChild)
                DialogResult = true;
            else
                base.Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Restores a maximized window first so it can be moved. DragMove blocks until the mouse
        /// button is released, so the Top and Left saved afterwards are where the window was
        /// dropped.
        /// </summary>
        private void Dragger_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;

            DragMove();

            Properties.Settings.Default.Top = Top;
            Properties.Settings.Default.Left = Left;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns early when the index equals the saved one, which also covers InitialLoad setting
        /// it from the same setting.
        /// </summary>
        private void ThemeSwitcher_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Properties.Settings.Default.ThemeIndex == ThemeSwitcher.SelectedIndex) return;
            Theme.SetTheme(ThemeSwitcher.SelectedIndex);
            Properties.Settings.Default.ThemeIndex = ThemeSwitcher.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        private void ShowSaveCompleteMsg_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.ShowSaveCompleted = ShowSaveCompleteMsg.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();

        }
        /// <summary>
        /// Hides the overlay and restores the window without reloading the settings.
        /// </summary>
        private void bw_RunWorkerCompletedNoRefresh(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                HideOverlay();
                WindowState = WindowState.Normal;
            }));

        }

        /// <summary>
        /// Only hides the overlay. A background worker that is still waiting keeps running, and its
        /// completion handler still reloads and sets read-only again.
        /// </summary>
        private void StopWaiting_Click(object sender, RoutedEventArgs e)
        {
            HideOverlay();
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Saves the new value and reloads the grid. Changes made while the first load is still
        /// running are ignored.
        /// </summary>
        private async void OverwritePrefs_Checked(object sender, RoutedEventArgs e)
        {
            if (_starting) return;
            Properties.Settings.Default.OverwritePrefs = OverwritePrefs.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
            await ReadAll(true);
        }




        /// <summary>
        /// Text that isn't an integer is ignored. The value is only saved here and is applied
        /// through Window_ContentRendered, not to the tooltips already on screen.
        /// </summary>
        private void TooltipDuration_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_starting) return;
            if (!int.TryParse(TooltipDuration.Text, out int tooltipDuration)) return;

            Properties.Settings.Default.TooltipDuration = tooltipDuration;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Only the plugins file has read-only cleared, but all three files are opened. The worker
        /// sets read-only again on each file that exists once its editor closes.
        /// </summary>
        private void EditPlugins_Click(object sender, RoutedEventArgs e)
        {
            RemoveReadOnly(ThisGame.PluginsFullPath);
            OpenConfigsAsync(new List<string> { ThisGame.PluginsFullPath, ThisGame.LoadOrderFullPath, ThisGame.DLCListFullPath });
        }

        private void FilterInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter(sender);
        }
        /// <summary>
        /// A cancelled edit returns before anything is written. When Write returns false, including
        /// when the value is unchanged, the cell edit is cancelled and the grid shows the old value
        /// again.
        /// </summary>
        private void INIDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var textBox = e.EditingElement as TextBox;


            if (e.EditAction == DataGridEditAction.Cancel) return;
            if (INIDataGrid.SelectedItem == null) return;


            if (!Write(textBox.Text, false, INIDataGrid.SelectedItem as ItemInfo))
            {
                e.Cancel = true;
                (sender as DataGrid).CancelEdit(DataGridEditingUnit.Cell);
            }
            else if (Properties.Settings.Default.ShowSaveCompleted)
                this.ShowMessage("Your change has been saved.", "Save Completed", MessageBoxButton.OK);
        }

        private void ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterInput.Clear();
        }

        private void DeleteFromINI_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.DeleteIfDefault = DeleteFromINI.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
        }

        private void Filter_Description_Checked(object sender, RoutedEventArgs e)
        {
            Filter(sender);
        }

        /// <summary>
        /// Copies the selected row's default value. With no selection it does nothing.
        /// </summary>
        private void CopyDefault(object sender, ExecutedRoutedEventArgs e)
        {
            var item = INIDataGrid.SelectedItem as ItemInfo;
            if (item == null) return;
            CopyHelper.Copy(item.DefaultValue);
        }

        /// <summary>
        /// The dialog is modal and centred over this window. Empty output becomes null, so callers
        /// can use ?. and null checks.
        /// </summary>
        private string GetInput(string question, string existingText = null, int? maxLength = null)
        {
            var dialog = new StringInput(question, existingText, maxLength) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.ShowDialog();
            return string.IsNullOrEmpty(dialog.Output) ? null : dialog.Output;
        }

        //prevent spam submissions potentially
        private int SubmitCounts = 0;
        /// <summary>
        /// Together with SubmitCounts: once more than 10 descriptions have been sent, another send
        /// within 5 minutes of the last one is refused. A send after that gap resets the count.
        /// Example: the 11th success sets the count to 11, so the next try within 5 minutes is
        /// blocked.
        /// </summary>
        private DateTime LastSubmit = DateTime.MinValue;
        /// <summary>
        /// An exact match after lower-casing sets SubmitCounts to 20 and LastSubmit one day ahead.
        /// The elapsed minutes are then negative and stay under 5, so submissions stay blocked
        /// until about a day and 5 minutes later, and nothing is shown.
        /// </summary>
        List<string> BlacklistedTerms = new List<string>()
        {
            "blockedhandle01"
        };
        /// <summary>
        /// Asks for a new description of the selected row, up to 250 characters, and sends it as a
        /// one-entry name-to-text JSON object. A null error string from SendJson means success and
        /// counts toward the rate limit; failures don't count.
        /// </summary>
        private async void SubmitDescription(object sender, ExecutedRoutedEventArgs e)
        {
            if(SubmitCounts > 10)
            {
                if(DateTime.Now.Subtract(LastSubmit).TotalMinutes < 5)
                {
                    this.ShowMessage("Thank you so much for submitting this many descriptions! However, to prevent malicious use of this feature, you will need to wait 5 minutes.", "Too many, too fast!", MessageBoxButton.OK);
                    return;
                }
                else
                {
                    SubmitCounts = 0;
                }
            }
            if (INIDataGrid.SelectedItem is ItemInfo item)
            {
                if(string.IsNullOrEmpty(item?.Name))
                {
                    this.ShowMessage("Invalid selection made, please try again", "Selected item is invalid", MessageBoxButton.OK);
                    return;
                }
                // The generated placeholder from NoDescriptionGen is treated as no text, so the
                // dialog opens empty for undocumented settings.
                string currentText = item.Details.StartsWith("No Description was created") ? null : item.Details.Trim();
                string enteredText = GetInput($"Enter a new Description for \n{item.Section}:{item.Name}", currentText, 250)?.Trim();
                if (string.IsNullOrWhiteSpace(enteredText)) return;
                if(BlacklistedTerms.Contains(enteredText.ToLower()))
                {
                    SubmitCounts = 20;
                    LastSubmit = DateTime.Now.AddDays(1);
                    return;
                }
                if (enteredText == currentText)
                {
                    this.ShowMessage("The details did not change, please try again.", "Unchanged Description", MessageBoxButton.OK);
                    return;
                }
                var description = new Dictionary<string, string>() { { item.Name, enteredText } };
                string error = await PipeDreamHelper.SendJson(description);
                if (error == null)
                {
                    this.ShowMessage("Description submitted, thank you for your help!", "Success transmission", MessageBoxButton.OK);
                    LastSubmit = DateTime.Now;
                    SubmitCounts++;
                }
                else
                {
                    this.ShowMessage($"Description submission failed:\n{error}", "Failure Sending Description", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// The result is true for OK/Yes, false for No, and null for Cancel. A Yes/No question
        /// closed without an answer gives false.
        /// </summary>
        private bool? ShowMessage(string message, string title, MessageBoxButton button = MessageBoxButton.OK)
        {
            // The custom dialog gets this window as owner only once it is loaded, and otherwise
            // opens without one.
            try
            {
                var msgBox = new ShowMessage(message, title, button)
                {
                    Owner = (IsLoaded) ? this : null,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };

                msgBox.ShowDialog();
                return msgBox.Result;
            }
            catch //this will fail if the window isn't loaded yet
            {
                // The fallback maps the standard MessageBox result into the same true/false/null
                // form as the custom dialog: OK and Yes give true, No gives false, anything else
                // gives null.
                MessageBoxResult result = MessageBox.Show(message, title, button);
                switch (result)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        return true;
                    case MessageBoxResult.No:
                        return false;
                    default:
                        return null;
                }
            }

        }

        /// <summary>
        /// Copies the selected row's current value. With no selection it does nothing.
        /// </summary>
        private void CopyCurrent(object sender, ExecutedRoutedEventArgs e)
        {
            var item = INIDataGrid.SelectedItem as ItemInfo;
            if (item == null) return;
            CopyHelper.Copy(item.CurrentValue);
        }

        /// <summary>
        /// Copies the selected setting's name, not a value.
        /// </summary>
        private void CopySettings(object sender, ExecutedRoutedEventArgs e)
        {
            var item = INIDataGrid.SelectedItem as ItemInfo;
            if (item == null) return;
            CopyHelper.Copy(item.Name);
        }

        /// <summary>
        /// Resets the selected setting in every file that backs it. The match needs the same name
        /// and section, ignoring case, and a file sharing the row's first path. A default
        /// containing "&lt; FO4", or equal to "UNKNOWN VALUE", deletes the key instead of writing
        /// it. The grid is then parsed again, and the filter text and filter are applied again so
        /// the view looks the same.
        /// </summary>
        private async void SetDefault(object sender, ExecutedRoutedEventArgs e)
        {
            var item = INIDataGrid.SelectedItem as ItemInfo;
            // Nothing is written when the row already holds its default.
            if (item.CurrentValue == item.DefaultValue) return;
            var entry = ThisGame.GameSettings.Find(x => string.Compare(x.Name, item.Name, true) == 0 && string.Compare(x.Section, item.Section, true) == 0 && x.Files.Any(y => y.Path == item.Files[0].Path));

            if (entry == null || entry.CurrentValue == item.DefaultValue)
                return;

            item.CurrentValue = entry.DefaultValue;
            entry.CurrentValue = entry.DefaultValue;


            foreach (var ini in entry.Files)
            {
                RemoveReadOnly(ini.Path);
                if (entry.DefaultValue.Contains("< FO4") || entry.DefaultValue == "UNKNOWN VALUE")
                    ini.DeleteValue(entry.Section, entry.Name);
                else
                    ini.WriteValue(entry.Section, entry.Name, item.CurrentValue, entry.DefaultValue);
                SetReadOnly(ini.Path);
            }
            // ParseJson makes new row objects. The filter text is kept and Filter is run again
            // because the new ItemsSource has no filter on its view.
            var filter = FilterInput.Text;
            await ParseJson(ThisGame.JsonRelativePath);
            INIDataGrid.ItemsSource = ThisGame.GameSettings;
            FilterInput.Text = filter;
            Filter(null);

            INIDataGrid.SelectedItem = item;
        }

        private void Filter_Modified_Checked(object sender, RoutedEventArgs e)
        {
            Filter(sender);
        }

        /// <summary>
        /// Makes the edge rectangle visible and lets the resizer set the cursor for that edge.
        /// </summary>
        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            ((System.Windows.Shapes.Rectangle)sender).Opacity = 100;
            windowResizer.displayResizeCursor(sender);
        }

        /// <summary>
        /// Makes the edge rectangle invisible again and restores the cursor.
        /// </summary>
        private void ResetCursor(object sender, MouseEventArgs e)
        {
            ((System.Windows.Shapes.Rectangle)sender).Opacity = 0;
            windowResizer.resetCursor();
        }

        /// <summary>
        /// The new size is saved right after the resizer returns.
        /// </summary>
        private void Resize(object sender, MouseButtonEventArgs e)
        {
            windowResizer.resizeWindow(sender);
            SaveSize();
        }
        private void Drag(object sender, MouseButtonEventArgs e)
        {
            windowResizer.dragWindow();
        }

        private void ExportModified_Click(object sender, RoutedEventArgs e)
        {
            ShowOverlay("Please wait while the export runs");
            ExportModified.IsEnabled = false;
            var outputFile = ThisGame.ExportOutputFileName;

            try
            {
                File.Delete(outputFile);
                string[] files = new[] { ThisGame.MainINI, ThisGame.PrefsINI };
                using (StreamWriter str = new StreamWriter(outputFile, true))
                {
                    str.WriteLine("Generated by The Configuration Tool");
                    str.WriteLine();

                    foreach (var file in files)
                    {
                        // A setting belongs to a file when any of its paths ends with that file
                        // name, ignoring case. OrderBy is stable, so inside each section the
                        // GameSettings order is kept.
                        var list = ThisGame.GameSettings.Where(x => x.Files.Find(y => y.Path.ToUpperInvariant().EndsWith(file.ToUpperInvariant())) != null);
                        if (!list.Any()) continue;
                        list = list.OrderBy(x => x.Section);
                        str.WriteLine($"From: {file}");
                        str.WriteLine("----------------");
                        string currentSection = string.Empty;
                        foreach (var setting in list)
                        {
                            // Numeric settings are compared as parsed numbers, so "1.0" and "1"
                            // count as unchanged and are skipped. Other settings are compared as
                            // exact strings.
                            if (setting.IsNumerical && setting.CurrentValueF == setting.DefaultValueF) continue;
                            if (!setting.IsNumerical && setting.CurrentValue == setting.DefaultValue) continue;
                            // A section header is written only when the section changes, which
                            // works because the list is sorted by section.
                            if (currentSection != setting.Section)
                            {
                                currentSection = setting.Section;
                                str.WriteLine(string.Empty);
                                str.WriteLine($"[{setting.Section}]");
                            }
                            str.WriteLine($"{setting.Name}={setting.CurrentValue}");

                        }
                        str.WriteLine(string.Empty);
                    }
                }
                Process.Start(outputFile);
            }
            catch (IOException)
            {
                this.ShowMessage($"Could not export! You might have { outputFile} open in notepad or you may not have permissions to write to the file!", "ERROR!", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, "ERROR!", MessageBoxButton.OK);
            }
            finally
            {
                ExportModified.IsEnabled = true;
                HideOverlay();
            }
        }


        /// <summary>
        /// Import can return early after showing its overlay, so the overlay is hidden here after
        /// the reload.
        /// </summary>
        private async void ImportModified_Click(object sender, RoutedEventArgs e)
        {
            Import();
            await ReadAll(true);
            HideOverlay();
        }

        /// <summary>
        /// Text that isn't an integer is ignored. A new size is saved and applied to the grid at
        /// once.
        /// </summary>
        private void FontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!int.TryParse(FontSize.Text, out int size)) return;
            if (!(Properties.Settings.Default.FontSize == size))
            {
                Properties.Settings.Default.FontSize = size;
                Properties.Settings.Default.Save();
                INIDataGrid.FontSize = Properties.Settings.Default.FontSize;
            }

        }

        /// <summary>
        /// The debug setting is saved before the restart so the new process reads it during
        /// InitialLoad.
        /// </summary>
        private void DebugLogging_Checked(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.Debug == DebugLogging.IsChecked) return;

            Properties.Settings.Default.Debug = DebugLogging.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
            log.debug = Properties.Settings.Default.Debug;
            this.ShowMessage("The app will now restart after making this change", "Debug Enabled", MessageBoxButton.OK);
            restart();
        }

        /// <summary>
        /// Dispatcher.Invoke lets worker threads call this too. On the UI thread it runs at once.
        /// </summary>
        private void ShowOverlay(string text)
        {
            Dispatcher.Invoke(new Action(() => {
                WaitingLabel.Text = text;
                Overlay.Visibility = Visibility.Visible;
            }));

        }

        /// <summary>
        /// Clears the label as well, so an old message doesn't flash when the overlay is shown
        /// again.
        /// </summary>
        private void HideOverlay()
        {
            Dispatcher.Invoke(new Action(() => {
                WaitingLabel.Text = string.Empty;
                Overlay.Visibility = Visibility.Hidden;
            }));
        }


        /// <summary>
        /// Rebuilds the INI dictionary, then resets the filter text and both filter boxes, parses
        /// the definition JSON and binds the result to the grid. Every shown caller passes true.
        /// The path fields and the priority box are then refreshed from ThisGame.
        /// </summary>
        private async Task ReadAll(bool clearFilter = true)
        {
            CreateIniDictionary();

            if (clearFilter || ThisGame.GameSettings == null)
            {
                FilterInput.Clear();
                Filter_Modified.IsChecked = false;
                Filter_Description.IsChecked = false;
                await ParseJson(ThisGame.JsonRelativePath);
                INIDataGrid.ItemsSource = ThisGame.GameSettings;
            }

            GameBinaryFile.ToolTip = ThisGame.BinaryToRun;
            GameBinaryFile.Text = ThisGame.BinaryToRun;
            GameLocation.Text = ThisGame.InstallDir;
            GameLocation.ToolTip = ThisGame.InstallDir;
            Location.Text = ThisGame.UserDir;
            Location.ToolTip = ThisGame.UserDir;
            HighPriority.IsChecked = CPU.IsPrioritySet(ThisGame.GameBinary, CPU.High);
            log.W($"High CPU Priority is: {(HighPriority.IsChecked.GetValueOrDefault() ? "Enabled" : "Not Enabled")}");
        }

        /// <summary>
        /// Sets or removes the stored high priority for the game executable to match the checkbox.
        /// </summary>
        private void ApplyPriorityMode()
        {
            if (HighPriority.IsChecked.GetValueOrDefault())
                CPU.SetPriority(ThisGame.GameBinary, CPU.High);
            else
                CPU.RemovePriorities(ThisGame.GameBinary);
        }
        /// <summary>
        /// Finds the install folder in this order: the saved InstallDir if GameBinary is inside it,
        /// the registry, the current directory, the first existing PossibleInstallPaths folder, and
        /// last a file dialog. The registry and current-directory steps need GameBinary in the
        /// folder, while PossibleInstallPaths only needs the folder to exist. Cancelling the dialog
        /// returns null.
        /// </summary>
        public string GameInstallLocation()
        {
            log.W("getting install dir (gameExe: " + ThisGame.GameBinary + ")");
            string installedLocation = string.Empty;


            if (!string.IsNullOrEmpty(ThisGame.InstallDir))
            {
                if (File.Exists(Path.Combine(ThisGame.InstallDir, ThisGame.GameBinary)))
                {
                    log.W("Returning GameInstallDir Saved Settings: " + ThisGame.InstallDir);
                    return ThisGame.InstallDir;
                }
            }


            string userSetting = ThisGame.InstallDir;
            if (!string.IsNullOrEmpty(userSetting))
            {
                if (File.Exists(Path.Combine(userSetting, ThisGame.GameBinary)))
                {
                    log.W("Returning GameInstallDir specific Saved Settings: " + userSetting);
                    ThisGame.InstallDir = userSetting;
                    Properties.Settings.Default.Save();
                    return ThisGame.InstallDir;
                }
            }

            string registryPath;
            string registryKey;
            if (!string.IsNullOrEmpty(ThisGame.RegistryPath))
            {
                registryPath = ThisGame.RegistryPath;
                registryKey = "installed path";
            }
            else
            {
                // Used when RegistryPath is empty. A positive SteamAppID reads InstallLocation
                // from the uninstall key "Steam App <id>". Otherwise the entry's RegistryLocation
                // key and value name are read.
                registryPath = ThisGame.SteamAppID > 0 ? $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {ThisGame.SteamAppID}" : ThisGame.RegistryLocation.Path;
                registryKey = ThisGame.SteamAppID > 0 ? "InstallLocation" : ThisGame.RegistryLocation.Key;
            }
            // Opens HKLM in the 64-bit or 32-bit view chosen by RegistryLocation.uses64node.
            var HKLM = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, ThisGame.RegistryLocation.uses64node ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32);

            using (Microsoft.Win32.RegistryKey key = HKLM.OpenSubKey(registryPath))
            {
                if (key != null)
                    installedLocation = key.GetValue(registryKey, "").ToString().Trim(new[] { '"' });
                if (!string.IsNullOrWhiteSpace(installedLocation))
                {
                    if (!string.IsNullOrEmpty(installedLocation))
                    {
                        log.W("Found Path In registry: " + installedLocation);
                        if (File.Exists(Path.Combine(installedLocation, ThisGame.GameBinary))) return installedLocation;
                    }
                }
            }


            if (File.Exists(Path.Combine(Environment.CurrentDirectory, ThisGame.GameBinary)))
            {
                log.W("Config tool is detected in the game directory, using that instead: " + Environment.CurrentDirectory);
                return Environment.CurrentDirectory;
            }
            foreach(var path in ThisGame.PossibleInstallPaths ?? new List<string>())
            {
                if (Directory.Exists(path))
                    return path;
            }

            // Last resort: the user picks the game executable, and its folder is returned.
            var fileBrowser = new OpenFileDialog
            {
                DefaultExt = "exe",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                Filter = ThisGame.BinaryFilterString

            };

            log.W("Asking user to locate the directory manually");
            this.ShowMessage($"Unable to detect Game Install directory. Press OK and choose a location for {ThisGame.Name}", "Error!", MessageBoxButton.OK);
            bool? result = fileBrowser.ShowDialog();
            return result == true ? Path.GetDirectoryName(fileBrowser.FileName) : null;
        }

        /// <summary>
        /// Clears read-only on every config path; paths that don't exist are skipped inside
        /// RemoveReadOnly.
        /// </summary>
        private void RemoveReadOnlyOnAllCfgs()
        {
            foreach (string cfg in ThisGame.AllCfgs) RemoveReadOnly(cfg);
        }

        /// <summary>
        /// Sets read-only on every existing config path, only while the INI_ReadOnly setting is on.
        /// </summary>
        private void SetReadOnlyOnAllCfgs()
        {
            foreach (string cfg in ThisGame.AllCfgs) SetReadOnly(cfg);
        }

        /// <summary>
        /// True only when v1 is strictly newer. Parts are compared as numbers, so "1.10" is newer
        /// than "1.9". Strings that aren't valid versions throw from the Version constructor.
        /// </summary>
        private bool CompareVersions(string v1, string v2)
        {
            var installedVer = new Version(v1);
            var requiredVer = new Version(v2);
            var versionComparison = installedVer.CompareTo(requiredVer);
            return versionComparison > 0;
        }



        /// <summary>
        /// Lets the user choose the executable to launch. When the typed game folder doesn't exist,
        /// GameInstallLocation supplies the starting folder and may itself ask. An executable
        /// outside the install root needs confirmation, compared ignoring case. A No, or closing
        /// that box, aborts.
        /// </summary>
        private async void ManualfindBinaryPath()
        {
            FileBrowser.DefaultExt = "exe";
            FileBrowser.InitialDirectory = Directory.Exists(GameLocation.Text) ? GameLocation.Text : GameInstallLocation();
            FileBrowser.Filter = ThisGame.BinaryFilterString;


            bool? result = FileBrowser.ShowDialog(this);
            if (result != true) return;
            if (!string.Equals(Path.GetDirectoryName(FileBrowser.FileName), ThisGame.InstallDir, StringComparison.CurrentCultureIgnoreCase))
            {
                result = this.ShowMessage($"The Binary you selected is not in the root of your {ThisGame.Name} install directory and may not work. Are you sure you want to continue?", "Wrong directory!", MessageBoxButton.YesNo);
                if (result == false) return;
            }

            ThisGame.BinaryToRun = FileBrowser.FileName;
            await ReadAll(true);
        }
        /// <summary>
        /// Cancelling leaves everything unchanged. A new install folder drops the cached preset
        /// config object so ReadAll builds it again.
        /// </summary>
        private async void ManualfindGameDir()
        {
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = Directory.Exists(GameLocation.Text) ? GameLocation.Text : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
            };

            var result = folderBrowser.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.Cancel)
                return;
            ThisGame.InstallDir = folderBrowser.SelectedPath;
            Properties.Settings.Default.Save();
            ThisGame._PresetCfg = null;
            await ReadAll(true);
        }

        /// <summary>
        /// Copies files back from the root of BackupDir, which holds the first backup. Forced
        /// backups in timestamped subfolders are not used. Every failure is shown and the loop goes
        /// on, so the completion box appears even after partial failures.
        /// </summary>
        private async void RestoreBackup()
        {
            if (!Directory.Exists(ThisGame.BackupDir))
            {
                this.ShowMessage($"Backup directory doesn't exist! Cannot restore from {ThisGame.BackupDir}", "No backup directory found", MessageBoxButton.OK);
                return;
            }

            foreach (var file in ThisGame.AllCfgs)
            {
                try
                {
                    RemoveReadOnly(file);
                    var fname = Path.GetFileName(file);
                    var backupFname = Path.Combine(ThisGame.BackupDir, fname);
                    var extraFile = backupFname.Replace(fname, "2-" + fname);

                    // The "2-" copy, made when two configs share a file name, goes back to the
                    // game folder prefs INI. The other files come from the plain file name.
                    if (file == ThisGame.GameDirPrefsIniFullPath && File.Exists(extraFile))
                        File.Copy(extraFile, ThisGame.GameDirPrefsIniFullPath, true);
                    else if (File.Exists(backupFname))
                    {
                        File.Copy(backupFname, file, true);
                        RemoveReadOnly(file);
                    }


                }
                catch (Exception ex)
                {
                    this.ShowMessage($"Unable to restore a backup file: {file}{Environment.NewLine}{ex.Message}", "Error restoring backup", MessageBoxButton.OK);
                }
            }
            this.ShowMessage("Backup Restoration Completed!", "Finished", MessageBoxButton.OK);
            await ReadAll(true);
        }
        /// <summary>
        /// Depth-first walk of the logical tree. It adds each T before going into its children, so
        /// parents come before their descendants. Children that aren't DependencyObjects, such as
        /// plain strings, are skipped.
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children)
            {
                if (!(child is DependencyObject depChild))
                {
                    continue;
                }

                if (child is T objChild)
                {
                    logicalCollection.Add(objChild);
                }
                GetLogicalChildCollection(depChild, logicalCollection);
            }
        }

        /// <summary>
        /// Waits until the dispatcher has run everything queued above Background priority,
        /// including layout and rendering, so UI changes made just before become visible.
        /// </summary>
        private void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Clears only the read-only bit and keeps the other attributes. A missing file or one that
        /// isn't read-only is left alone.
        /// </summary>
        public static void RemoveReadOnly(string file)
        {
            if (!File.Exists(file)) return;
            FileInfo fileInfo = new FileInfo(file);
            if (!fileInfo.IsReadOnly) return;
            File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Does nothing unless the INI_ReadOnly setting is on, so callers can call it after every
        /// write without checking the setting. Missing files and files already read-only are
        /// skipped.
        /// </summary>
        public static void SetReadOnly(string file)
        {
            if (!File.Exists(file)) return;
            if (!Properties.Settings.Default.INI_ReadOnly) return;
            FileInfo fileInfo = new FileInfo(file);
            if (fileInfo.IsReadOnly) return;
            FileAttributes attr = File.GetAttributes(file);
            // Add read-only attribute.
            attr |= FileAttributes.ReadOnly;
            File.SetAttributes(file, attr);
        }

        /// <summary>
        /// Opens the given files, or every config when files is null, in their associated editors
        /// on a background worker. The overlay stays up until bw_RunWorkerCompleted reloads and
        /// hides it.
        /// </summary>
        private void OpenConfigsAsync(IEnumerable files = null)
        {
            ShowOverlay("Waiting for config INI's to close");

            var bw = new BackgroundWorker();

            // what to do in the background thread
            bw.DoWork += new DoWorkEventHandler(cfgworker_DoWork);

            // what to do when worker completes its task (notify the user)
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync(files);
        }

        private void cfgworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only a List<string> argument is used. A null argument means every config file.
            List<string> cfgs = e.Argument == null ? ThisGame.AllCfgs : e.Argument as List<string>;
            var processes = cfgs
                .Where(cfg => File.Exists(cfg))
                .Select(cfg => new ConfigFileInfo { Name = cfg, Process = Process.Start(cfg) }).ToList();

            // The worker waits for each opened editor in turn and re-locks its file after it
            // closes. A file handed to an editor that is already running gives no process, so it
            // is re-locked at once. Completion then reloads all settings.
            foreach (var config in processes)
            {
                config.Process?.WaitForExit();
                SetReadOnly(config.Name);
            }
        }
        /// <summary>
        /// Launches BinaryToRun in installDir, falling back to BinaryFullPath when it is empty or
        /// missing. When SteamAppID is positive and steam_api64.dll is in the install folder, the
        /// binary is started through cmd with SteamAppID set in its environment. The overlay is
        /// hidden when the started process exits, and the whole app exits right away when
        /// exitAfterLaunch is true.
        /// </summary>
        public void PlayGame(string installDir, bool exitAfterLaunch)
        {
            try
            {

                bool runSteamMode = ThisGame.SteamAppID > 0 && File.Exists(Path.Combine(ThisGame.InstallDir, "steam_api64.dll"));
                if (string.IsNullOrEmpty(ThisGame.BinaryToRun) || string.IsNullOrWhiteSpace(ThisGame.BinaryToRun))
                    ThisGame.BinaryToRun = ThisGame.BinaryFullPath;

                if (!File.Exists(ThisGame.BinaryToRun))
                {
                    this.ShowMessage("Selected Executable (" + ThisGame.BinaryToRun + ") not found, launching " + ThisGame.GameBinary + " as fallback", "File not found!", MessageBoxButton.OK);
                    ThisGame.BinaryToRun = ThisGame.BinaryFullPath;
                }

                // cmd.exe is taken from the 32-bit system folder. If it is missing, no launch
                // happens at all, even one that doesn't need it.
                string steamCmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "cmd.exe");
                if (!File.Exists(steamCmd))
                {
                    this.ShowMessage($"unable to locate: {steamCmd}, cannot start the game without this file.", "Game Start Failed", MessageBoxButton.OK);
                    return;
                }
                if (File.Exists(ThisGame.BinaryToRun))
                {

                    var info = new ProcessStartInfo(runSteamMode ? steamCmd : ThisGame.BinaryToRun)
                    {
                        WorkingDirectory = installDir,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    // Example: ID 123 gives "/c set SteamAppID=123&\"<binary>\"". The variable is
                    // set only in that cmd session, which the binary inherits.
                    if (runSteamMode)
                        info.Arguments = $"/c set SteamAppID={ThisGame.SteamAppID}&\"{ThisGame.BinaryToRun}\"";

                    var P = Process.Start(info);

                    // In that mode cmd is given 7000 ms. If it is still running it is killed and
                    // the overlay hidden. Otherwise the Exited event hides the overlay when the
                    // started process ends.
                    if (runSteamMode && !P.WaitForExit(7000))
                    {
                        P.Kill();
                        P_Exited(null, null);
                    }
                    else
                    {
                        P.EnableRaisingEvents = true;
                        P.Exited += new EventHandler(P_Exited);
                    }

                    if (exitAfterLaunch)
                        Environment.Exit(0);
                }
                else
                    this.ShowMessage($"{ThisGame.GameBinary} is not found in {installDir}", "Cannot start game", MessageBoxButton.OK);
            }
            catch (Exception e)
            {
                this.ShowMessage(e.Message, "Unexpected Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Exited is raised off the UI thread, so the call is marshalled through BeginInvoke.
        /// </summary>
        private void P_Exited(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                HideOverlay();
            }));
        }

        /// <summary>
        /// Unparsable input gives 0, because TryParse sets its out value to 0 on failure.
        /// </summary>
        private double StringToDouble(string input)
        {
            Double.TryParse(input, out double returnValue);
            return returnValue;
        }


        /// <summary>
        /// Reads GameData\Descriptions.json relative to the current directory into a name-to-text
        /// map. A missing file gives an empty map. A read or parse error is shown and logged, and
        /// leaves the map cleared.
        /// </summary>
        private async Task GetDescriptions()
        {
            try
            {
                Descriptions?.Clear();
                string descriptionFile = @"GameData\Descriptions.json";
                if (!File.Exists(descriptionFile))
                    Descriptions = new Dictionary<string, string>();
                else
                {
                    using (FileStream reader = File.OpenRead(descriptionFile))
                    {
                        Descriptions = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(reader);
                    }
                }
                log.W($"Total number of ini Descriptions loaded: {Descriptions.Count}");
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, "Error getting descriptions", MessageBoxButton.OK);
                log.W(ex.Message);
            }
        }

        /// <summary>
        /// Placeholder text for a setting with no description, with a type hint taken from the
        /// first letter of the name. Example: "bFoo" adds "Number must be 0 (false) or 1 (true)".
        /// Other letters get only the base sentence, and an empty name throws. SubmitDescription
        /// and Filter recognise the placeholder by its opening words, so changing that sentence
        /// changes both.
        /// </summary>
        private string NoDescriptionGen(string command)
        {
            string str = "No Description was created for this item. Let me know what it is!";


            switch (command[0])
            {
                case 'b':
                    str += " Number must be 0 (false) or 1 (true)";
                    break;
                case 'f':
                    str += " Must be a number and can contain decimal values (ex 0.0000)";
                    break;
                case 'i':
                case 'u':
                    str += " Value is a whole number only";
                    break;
                case 's':
                case 'S':
                    str += " Value is a string (letters and numbers)";
                    break;
                case 'r':
                    str += " Value is a color code ie ffff00";
                    break;
            }


            return str;


        }

        /// <summary>
        /// Builds ThisGame.GameSettings from the JSON definition list: one ItemInfo per definition,
        /// made from the current INI objects and given description text. The dictionary is rebuilt
        /// first so the ItemInfo constructors see the current files. A missing file returns false
        /// and leaves GameSettings as it was.
        /// </summary>
        private async Task<bool> ParseJson(string filename)
        {
            CreateIniDictionary();
            if (!File.Exists(filename))
                return false;
            List<IniDefinition> items;
            using (var stream = File.OpenRead(filename))
                items = await JsonSerializer.DeserializeAsync<List<IniDefinition>>(stream);

            ConcurrentBag<ItemInfo> itemList = new ConcurrentBag<ItemInfo>();

            // The selected preset file name, with the "Ultra.ini" argument as the fallback, is
            // passed to each ItemInfo.
            var presetFile = PresetCombo.SelectedString("Ultra.ini");
            // Items are built in parallel into a ConcurrentBag, so they come out in no fixed order
            // and are sorted by Section + Name afterwards.
            Parallel.ForEach(items, item =>
            {

                var itemInfo = new ItemInfo(item, ThisGame.IniDictionary, presetFile);
                if (Descriptions.TryGetValue(item.Name.Trim(), out string desc))
                    itemInfo.Details = desc;
                else
                    itemInfo.Details = NoDescriptionGen(itemInfo.Name);

                if (itemInfo.IsPreset)
                    itemInfo.Details += $"\nCurrently saving to {ThisGame.iniPresetCfg.Path}. You can change this in settings [See: Preset File]";

                // Adds the note about preset levels to Quality-section settings stored in a
                // Prefs.ini file. uGlobalRendererQuality is left out because the note points to
                // that setting.
                if(itemInfo.Name != "uGlobalRendererQuality" && itemInfo.Section == "Quality" && itemInfo.Files.Any(x=> x.Path.Contains("Prefs.ini")))
                    itemInfo.Details += "\nThe values for this are tied to the Preset Ini files. 1 = Use Low.ini, 2 = Use Medium.ini, 3 = Use Ultra.ini, 5 = Use whatever uGlobalRendererQuality is using (recommended)";
                itemList.Add(itemInfo);
            }
            );
            ThisGame.GameSettings = itemList.OrderBy(x => x.Section + x.Name).ToList();

            //get errors and show a message:
            var errors = itemList.Where(x => x.Error.Any());
            if (errors.Any())
            {
                var errorList = errors.Select(x => string.Join(" ", x.Error));
                this.ShowMessage("Errors Parsing your ini files:\n" + string.Join(" ", errorList), "Errors found!", MessageBoxButton.OK);
            }
            return true;
        }

        /// <summary>
        /// Maps the main INI name, the prefs INI name and the selected preset file name each to one
        /// INI object. Dictionary.Add throws on a repeated key, so the three names must differ.
        /// </summary>
        private void CreateIniDictionary()
        {
            ThisGame.IniDictionary.Clear();
            ThisGame.IniDictionary.Add(ThisGame.MainINI, new() { ThisGame.iniCustomCfg });
            ThisGame.IniDictionary.Add(ThisGame.PrefsINI, new() { ThisGame.iniPrefCfg });
            ThisGame.IniDictionary.Add(PresetCombo.SelectedString("Ultra.ini"), new() { ThisGame.iniPresetCfg });
        }

        /// <summary>
        /// Applies a predicate to the grid's default view. It hides rows without a description or
        /// unchanged rows when those boxes are checked, then matches the filter text. With no text
        /// and both boxes off the predicate is removed. Any exception, such as a null ItemsSource,
        /// leaves the view's current filter as it was.
        /// </summary>
        private void Filter(object sender)
        {
            try
            {
                var cv = CollectionViewSource.GetDefaultView(INIDataGrid.ItemsSource);
                TextBox filterBox = FilterInput;
                string filter = string.Empty;

                if (filterBox == null)
                    return;
                filter = filterBox.Text;

                if ((string.IsNullOrEmpty(filter?.Trim()) && Filter_Description.IsChecked == false && Filter_Modified.IsChecked == false))
                {
                    cv.Filter = null;
                    return;
                }
                cv.Filter = o =>
                {
                    ItemInfo p = o as ItemInfo;
                    if (p.Name == null)
                        return false;

                    if (Filter_Description.IsChecked == true && p.Details.Contains("No Description"))
                        return false;

                    if (Filter_Modified.IsChecked == true && !CompareValues(p))
                        return false;

                    bool result = false;
                    if (string.IsNullOrEmpty(filter))
                    {
                        return true;
                    }
                    filter = filter.ToUpper();
                    // "SECTION:" and "NAME:" prefixes, in any case, restrict the match to one
                    // column. Example: "name:shadow" becomes "SHADOW" and matches names containing
                    // it. "SECTION:" alone, being only 8 characters long, falls through to the
                    // general name-or-section search.
                    if (filter.StartsWith("SECTION:") && filter.Length > 8)
                        result = filter.Length <= 8 || p.Section.ToUpper().Contains(filter.Replace("SECTION:", ""));
                    else if (filter.StartsWith("NAME:"))
                        result = filter.Length <= 5 || p.Name.ToUpper().Contains(filter.Replace("NAME:", ""));
                    else
                        result = p.Name.ToUpper().Contains(filter) || p.Section.ToUpper().Contains(filter);
                    if (result)
                        return true;
                    // Fuzzy matching is only tried after the substring tests fail. The thresholds
                    // are Dice coefficient ≥ .33, Levenshtein distance < 3, and the
                    // longest-common-subsequence coefficient ≥ .33. An unknown combo text uses the
                    // subsequence test.
                    if (Properties.Settings.Default.Use_Fuzzy)
                    {
                        switch (Fuzzy_ComboSelect.Text)
                        {
                            case "Dice Coefficient":
                                result = filter.DiceCoefficient(p.Name) >= .33 ||
                                         filter.DiceCoefficient(p.Section) >= .33;
                                break;
                            case "Levenshtein Distance":
                                result = filter.LevenshteinDistance(p.Name) < 3 ||
                                         filter.LevenshteinDistance(p.Section) < 3;
                                break;
                            case "Longest Common Subsequence":
                            default:
                                result = filter.LongestCommonSubsequence(p.Name).Item2 >= .33 ||
                                         filter.LongestCommonSubsequence(p.Section).Item2 >= .33;
                                break;
                        }
                    }

                    return result;
                };
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// True when the setting differs from its default. Numeric settings compare parsed values,
        /// so "2.0" and "2" are equal. Other settings compare exact strings.
        /// </summary>
        private bool CompareValues(ItemInfo item)
        {
            if (item.IsNumerical)
                return item.CurrentValueF != item.DefaultValueF;
            return item.CurrentValue != item.DefaultValue;

        }

        /// <summary>
        /// Writes newValue for the grid row to every file that backs it and updates the row in
        /// GameSettings. Returns false when the row can't be found, the value is unchanged, or the
        /// user refuses a non-numeric value. No file is touched in those cases.
        /// </summary>
        private bool Write(string newValue, bool delete, ItemInfo selectedRow)
       {
        if (selectedRow == null) { this.ShowMessage("Somehow the selected item couldn't be found. Please try again", "Edit Row Not Found", MessageBoxButton.OK); return false; }

        // A row matches only with the same name and section and the same file paths in the same
        // order.
        int rowIndex = ThisGame.GameSettings.FindIndex(x => x.Name == selectedRow.Name && x.Section == selectedRow.Section && x.Files.Select(y => y.Path).SequenceEqual(selectedRow.Files.Select(y => y.Path)));
        if (rowIndex == -1) return false;


        var setting = ThisGame.GameSettings[rowIndex];
        if (setting == null) return false;


        string cmd = setting.Name;
        // Settings whose section is "Preset.ini" are written to the section named after the
        // selected preset file.
        string section = setting.Section == "Preset.ini" ? PresetCombo.SelectedString("Ultra.ini") : setting.Section;
        string value = newValue;

        if (value == setting.CurrentValue) return false;

        // With DeleteIfDefault on, delete is replaced by whether the new value equals the default,
        // so a passed-in true is ignored unless the value is the default.
        bool isDefault = value == setting.DefaultValue;
        if (Properties.Settings.Default.DeleteIfDefault) delete = isDefault;

            // "UNKNOWN VALUE" always deletes the key, whatever the other settings say.
            if (value == "UNKNOWN VALUE") delete = true;

            bool isInvalidValue = false;
        // The first letter of the name decides the numeric check. isInvalidValue becomes true when
        // parsing fails, and that triggers the confirmation prompt. For 'u', only the text before
        // the first ';' is parsed, so "5;note" passes as 5.
        switch (cmd.First())
        {
            case 'f':
                if (!double.TryParse(value, out _)) isInvalidValue = true;
                    break;
            case 'b':
            case 'i':
                if (!int.TryParse(value, out _)) isInvalidValue = true;
                    break;
            case 'u':
                if (!uint.TryParse(value.Split(new char[] { ';' }).First().Trim(), out _)) isInvalidValue = true;
                    break;
            default:
                    isInvalidValue = false;
                    break;
        }

    // Per ShowMessage's rules, closing this box without an answer gives false, so only Yes writes
    // the value.
    if (isInvalidValue)
    {
        var result = this.ShowMessage($"The entered value: {value} is non-numerical and {cmd} is a numerical field only. Are you sure you want to continue?", $"Number was expected for {cmd}", MessageBoxButton.YesNo);
        if (result == false) return false;
    }

    // Read-only is cleared around each file's write. SetReadOnly only locks the file again while
    // INI_ReadOnly is on.
    foreach (var ini in setting.Files)
    {
        RemoveReadOnly(ini.Path);
                if (delete)
                    ini.DeleteValue(section, cmd);
                else
                    ini.WriteValue(section, cmd, setting.CurrentValue, value);
        SetReadOnly(ini.Path);
    }
    // The stored string is the raw newValue. For numeric rows CurrentValueF is also updated when
    // the text parses as a double, on both the list entry and the row passed in.
    ThisGame.GameSettings[rowIndex].CurrentValue = newValue;
    if (!setting.IsNumerical)
        return true;
            else
            {
                if (!Double.TryParse(value, out double vDouble))
                    return true;
                else
                {
                    ThisGame.GameSettings[rowIndex].CurrentValueF = vDouble;
                    selectedRow.CurrentValueF = vDouble;
                    return true;
                }
            }

        }

        /// <summary>
        /// Only changed dimensions are assigned, but the settings are saved every time.
        /// </summary>
        private void SaveSize()
        {
            if (!(Properties.Settings.Default.Height == Height)) Properties.Settings.Default.Height = Height;
            if (!(Properties.Settings.Default.Width == Width)) Properties.Settings.Default.Width = Width;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts a hidden cmd that pings the loopback address twice, which waits about a second,
        /// then runs this executable again. This process exits with -1 immediately.
        /// </summary>
        private void restart()
        {
            var Info = new ProcessStartInfo
            {
                Arguments = "/C ping 127.0.0.1 -n 2 && \"" + Application.ResourceAssembly.Location + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };
            Process.Start(Info);
            Environment.Exit(-1);
        }


        /// <summary>
        /// Marks the outgoing game as switching, installs the new entry, resets the filter boxes
        /// and loads its data. SetWindowData is async void, so it runs only up to its first await
        /// that doesn't finish at once; the switching flag is then cleared and the overlay hidden
        /// here.
        /// </summary>
        private void SwitchTheGames(Game game)
        {
            if (!GameInfoDict.TryGetValue(game, out GameInfo info)) return;
            if (ThisGame != null) ThisGame.Switching = true;
            ShowOverlay($"Switching games...");
            DoEvents();
            log.W("Game switch initiated!");
            DoEvents();
            log.W($"Switching to {game}");
            ThisGame = info;
            setTitle();

            Filter_Description.IsChecked = false;
            Filter_Modified.IsChecked = false;
            DoEvents();
            SetWindowData();
            ThisGame.Switching = false;
            HideOverlay();

        }

        /// <summary>
        /// Applies a file written by ExportModified_Click, chosen in a dialog unless a path is
        /// given, and logs every line's outcome to Import_Results.log in the current directory. A
        /// forced backup is made first. Settings are written to the files but the rows aren't
        /// updated, so callers run ReadAll afterwards. Early returns skip HideOverlay, so callers
        /// hide it.
        /// </summary>
        private void Import(string fileDrop = null)
        {
            try
            {
                var dropFile = fileDrop;
                ShowOverlay("Please wait while the configuration tool finishes importing...");

                if (fileDrop == null)
                {
                    var fileBrowser = new OpenFileDialog
                    {
                        DefaultExt = "cfg",
                        InitialDirectory = Directory.Exists(Location.Text) ? Location.Text : Environment.GetFolderPath(Environment.SpecialFolder.Personal)

                    };
                    fileBrowser.Filter = ThisGame.ExportOutputFilterString;

                    bool? result = fileBrowser.ShowDialog(this);
                    if (result != true) return;
                    dropFile = fileBrowser.FileName;
                }

                string importResultsFile = "Import_Results.log";

                // The log is recreated for each import. The StreamWriter below opens it in append
                // mode, so without this delete old results would stay in it.
                File.Delete(importResultsFile);
                int errors = 0, modified = 0, exists = 0, invalid = 0;
                using (StreamWriter str = new StreamWriter(importResultsFile, true))
                {

                    // A forced backup goes to a new timestamped folder. If it fails, a No, or
                    // closing the box, aborts the import.
                    if (CreateBackup(true))
                        str.WriteLine("Backups were created successfully");
                    else
                    {
                        bool? result = this.ShowMessage("Backup of your INI files could not be made before import. Continue anyway?", "Backup failed", MessageBoxButton.YesNo);
                        if (result == false) return;
                    }
                    if (string.IsNullOrEmpty(dropFile)) return;
                    if (!File.Exists(dropFile)) return;
                    string currentSection = string.Empty;
                    string currentFile = string.Empty;
                    var lines = File.ReadAllLines(dropFile);
                    if (lines.Length == 0) return;

                    // Only files that start with the export header are accepted.
                    if (!lines[0].StartsWith("Generated by The Configuration Tool"))
                    {
                        this.ShowMessage("The file selected was not created by this tool. Aborting import", "Invalid file selected", MessageBoxButton.OK);
                        return;
                    }

                    RemoveReadOnlyOnAllCfgs();


                    foreach (string line in lines)
                    {
                        try
                        {
                            // Blank lines, dashed separators, '#' comments and the header are
                            // skipped.
                            if (string.IsNullOrWhiteSpace(line) || string.IsNullOrEmpty(line) || line.StartsWith("---"))
                                continue;
                            if (line.StartsWith("#"))
                            {
                                continue;
                            }
                            if (line.StartsWith("Generated by The Configuration Tool")) continue;

                            if (line.StartsWith("From: "))
                            {
                                currentFile = line.Split(':')[1].Trim();
                                str.WriteLine($"File changed to {currentFile}");
                                continue;
                            }
                            if (line.StartsWith("["))
                            {
                                currentSection = line.Replace("[", "").Replace("]", "");
                                str.WriteLine($"Section changed to {currentSection}");
                                continue;
                            }
                            // Lines without '=' are counted as errors. Name and value are trimmed.
                            var split = line.Split('=');

                            if (split.Length < 2)
                            {
                                str.WriteLine($"'{line}'Could not be parsed!");
                                errors++;
                                continue;
                            }
                            string command = split[0].Trim();
                            string newValue = split[1].Trim();

                            // Name and section are matched ignoring case, and one of the setting's
                            // file paths must end with the current file name. Unknown settings are
                            // counted as errors.
                            var item = ThisGame.GameSettings.Find(x => string.Compare(x.Name, command, true) == 0 && string.Compare(x.Section, currentSection, true) == 0 && x.Files.Any(y => y.Path.EndsWith(currentFile)));
                            if (item == null)
                            {
                                str.WriteLine($"[ERROR]\t'{command}' doesn't exist in [{currentSection}]. The command may be depreciated in this version of the game.");
                                errors++;
                                continue;
                            }

                            // For numeric settings a trailing ".0" is dropped before comparing.
                            // Example: "5.0" becomes "5", which then matches a stored "5".
                            if (item.IsNumerical)
                            {
                                if (newValue.EndsWith(".0"))
                                    newValue = newValue.Replace(".0", "");
                            }

                            if (item.CurrentValue == newValue)
                            {
                                str.WriteLine($"The value for {item.Name} is already set to {newValue}. Skipping");
                                exists++;
                                continue;
                            }

                            // Numbers that fail Helpers.ConvertToNum are counted both as invalid
                            // and as errors.
                            if (item.IsNumerical)
                            {
                                (_, _, bool isValidNumber) = Helpers.ConvertToNum(item.Name, newValue);
                                if (!isValidNumber)
                                {
                                    str.WriteLine("The value for " + item.Name + " is set to " + newValue + " but that's not valid for this data type. Skipping");
                                    invalid++;
                                    errors++;
                                    continue;
                                }

                            }

                            // Counted once per setting, even when it is written to several files.
                            modified++;
                            foreach (var ini in item.Files)
                            {
                                ini.WriteValue(item.Section, item.Name, item.CurrentValue, newValue);
                                str.WriteLine($"The value for {item.Name} in section {item.Section} in file {ini.Path} has been changed to {newValue}");
                            }



                        }
                        catch (Exception ex)
                        {
                            str.WriteLine($"[ERROR]\tUnexpected Error occured: {ex.Message}");
                            errors++;
                        }

                    }
                }
                // Any error opens the log without asking. A clean run asks whether to show it.
                bool openFile = errors > 0;
                if (openFile)
                    this.ShowMessage($"There was a total of {errors} parsing errors. Please check the log for details", "Errors detected", MessageBoxButton.OK);
                else
                {

                    bool? result = this.ShowMessage($"A total of {modified} items were modified, {exists} items were already set, {invalid} had invalid values\n\nWould you like to see the log file?", "Import completed", MessageBoxButton.YesNo);
                    if (result.GetValueOrDefault()) openFile = true;

                }
                if (openFile) Process.Start(importResultsFile);
                SetReadOnlyOnAllCfgs();
                HideOverlay();

            }
            catch (Exception ex)
            {

                this.ShowMessage($"An unexpected error has occured while attempting to import: {ex.Message} ", "Errors detected", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The combo's visibility follows the box on every click, including clicks that don't
        /// change the saved setting.
        /// </summary>
        private void FuzzyStrings_Click(object sender, RoutedEventArgs e)
        {
            Fuzzy_ComboSelect.Visibility = FuzzyStrings.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Hidden;

            if (Properties.Settings.Default.Use_Fuzzy == FuzzyStrings.IsChecked) return;
            Properties.Settings.Default.Use_Fuzzy = FuzzyStrings.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
        }

        private void Fuzzy_ComboSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Properties.Settings.Default.Fuzzy_ComboIndex == Fuzzy_ComboSelect.SelectedIndex) return;
            Properties.Settings.Default.Fuzzy_ComboIndex = Fuzzy_ComboSelect.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The saved string is the enum name, which InitialLoad compares item by item at the next
        /// start.
        /// </summary>
        private void SwitchGames_Click(object sender, SelectionChangedEventArgs e)
        {
            if (SwitchGames.SelectedIndex == -1)
                SwitchGames.SelectedIndex = 0;
            SwitchTheGames((Game)SwitchGames.SelectedValue);
            Properties.Settings.Default.LastGameSelected = SwitchGames.SelectedValue.ToString();
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Copies only each Item's Name, in list order.
        /// </summary>
        private List<string> ienumToList(IList<Item> Items)
        {
            List<string> ret = new();
            foreach (Item item in Items)
                ret.Add(item.Name);
            return ret;
        }
        /// <summary>
        /// First setting with this name, ignoring case and section. A missing name throws a
        /// NullReferenceException, which EditArchive_Click catches and shows.
        /// </summary>
        private string CurrentStringValue(string name)
        {
            return ThisGame.GameSettings.Find(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase)).CurrentValue;
        }

        /// <summary>
        /// Opens the archive order editor with the plugin list lines, if the file exists, and three
        /// archive list settings. On save, the load-order command is written straight to the
        /// plugins file and each other command goes through Write, which skips unchanged values.
        /// The grid is then reloaded.
        /// </summary>
        private void EditArchive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var pluginsFile = ThisGame.PluginsFullPath;
                string[] plugins = new string[0];
                if (File.Exists(pluginsFile))
                    plugins = File.ReadAllLines(pluginsFile);

                ArchiveOrderEditor editor = new ArchiveOrderEditor(plugins, CurrentStringValue("sResourceIndexFileList"), CurrentStringValue("sResourceArchive2List"), CurrentStringValue("SResourceArchiveList2"))
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                editor.ShowDialog();


                if (editor.SaveChanges)
                {
                    foreach (Command command in editor.Commands)
                    {
                        if (command.isLoadOrder)
                            File.WriteAllLines(pluginsFile, command.CurrentValues);
                        else
                            Write(command.CurrentValue, false, ThisGame.GameSettings.Find(x => x.Name == command.Name));
                    }
                    RefreshNow();
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.ToString(), "Unexpected error", MessageBoxButton.OK);
            }
            finally
            {
            }
        }

        /// <summary>
        /// The label follows the box on every change, including the first one from SetWindowData.
        /// The setting is saved only when it differs.
        /// </summary>
        private void UpdatesSettingsBtn_Checked(object sender, RoutedEventArgs e)
        {
            bool isChecked = UpdatesSettingsBtn.IsChecked.GetValueOrDefault();
            UpdatesSettingsBtn.Content = isChecked ? "Definition Updates Enabled" : "Definition Updates Disabled";
            if (Properties.Settings.Default.ManifestUpdates == isChecked) return;
            Properties.Settings.Default.ManifestUpdates = UpdatesSettingsBtn.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();

        }

        /// <summary>
        /// Shows the overlay while a drag is over the window. Window_Drop hides it in its finally
        /// block.
        /// </summary>
        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            ShowOverlay("Drop file here to import");
        }

        /// <summary>
        /// Asks before applying the dropped file. No, or closing the box, aborts. Only the first
        /// dropped file is imported, and the grid is then reloaded.
        /// </summary>
        private async void Window_Drop(object sender, DragEventArgs e)
        {
            try
            {
                bool? result = this.ShowMessage($"You're about to apply all the configuration settings inside of this file. Proceed?", "File Drop Detected", MessageBoxButton.YesNo);
                if (result == false) return;
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 0) return;
                Import(files.First());
                await ReadAll(true);
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, "Error File Drop", MessageBoxButton.OK);
            }
            finally
            {
                HideOverlay();
            }
        }

        /// <summary>
        /// Only a change from the saved index does anything. The cached preset config is dropped so
        /// ReadAll builds it for the newly selected file, and CreateIniDictionary keys it by that
        /// name.
        /// </summary>
        private async void PresetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Properties.Settings.Default.Starfield_PresetIndex == PresetCombo.SelectedIndex) return;
            Properties.Settings.Default.Starfield_PresetIndex = PresetCombo.SelectedIndex;
            Properties.Settings.Default.Save();
            ThisGame._PresetCfg = null;
            await ReadAll(true);
        }

        private void OverrideGameLauncherBtn_Checked(object sender, RoutedEventArgs e)
        {
            ToggleLauncher();
        }

        /// <summary>
        /// An empty path clears the stored background image path.
        /// </summary>
        private void ResetBackground_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.LauncherBackgroundPath = string.Empty;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Checks whether the file's version-info CompanyName equals a fixed name, ignoring case. A
        /// missing file gives false with finfo null, and so does missing version info.
        /// </summary>
        public static bool IsByTelsalor(string filename, out FileVersionInfo finfo)
        {
            finfo = null;
            if (!File.Exists(filename)) return false;

            finfo = FileVersionInfo.GetVersionInfo(filename);
            return finfo?.CompanyName?.Equals("Telsalor", StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        /// <summary>
        /// Swaps the launcher executable in the install folder with this tool, or swaps it back. It
        /// refuses in VR mode, for any game but the one checked below, and without administrator
        /// rights.
        /// </summary>
        private void ToggleLauncher()
        {
            if (Properties.Settings.Default.VRMode)
                {
                this.ShowMessage("This is not currently available in VR Mode.", "Invalid selection", MessageBoxButton.OK);
                return;
                }

            if(ThisGame.Game != Game.Fallout4)
            {
                this.ShowMessage("This feature is not currently supported outside of fallout 4", "Invalid selection", MessageBoxButton.OK);
                return;
            }
            if (!AmIAdmin.check())
            {
                this.ShowMessage("You are trying to access a feature that requires administrative Privileges. Please start this as administrator and try again.", "Access Denied", MessageBoxButton.OK);
                return;
            }
            // The running executable's path is what gets copied over the launcher on install.
            string currentLoc = Process.GetCurrentProcess().MainModule.FileName.ToLower();
            var launcherPath = Path.Combine(ThisGame.InstallDir, "Fallout4Launcher.exe");
            var configPath = PathCombine(ThisGame.InstallDir, "ConfigToolInstallPath.dat");
            var backupLauncher = Path.Combine(ThisGame.InstallDir, "Fallout4Launcher_Original.exe");

            // The launcher counts as this tool when its version-info CompanyName equals the name
            // checked in IsByTelsalor.
            if (IsByTelsalor(launcherPath, out _))
            {
                //Restore to Normal launcher
                if (!File.Exists(backupLauncher))
                {
                    this.ShowMessage("No Backup of your Fallout4Launcher is found! Cannot revert back! You can try using steam file validation to restore", "Old launcher not found", MessageBoxButton.OK);
                    return;
                }

                // A Profiles folder brings up a three-way choice. Cancel (null) aborts. No
                // continues. Yes opens the profile dialog, and cancelling that dialog aborts.
                if (Directory.Exists(Path.Combine(ThisGame.UserDir, "Profiles")))
                {
                    var result = this.ShowMessage("It looks like you used the custom profile feature. Would you like to revert using one of those profiles?\n\nIf you press no, DO NOT DELETE the profiles folder or you will be deleting your saves.\n\nIf you press Yes, choose the profile you want to restore from.", "Profiles detected!", MessageBoxButton.YesNoCancel);
                    if (!result.HasValue) return;
                    if (result.Value)
                    {
                        UninstallProfiles uninstallProfiles = new UninstallProfiles()
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        uninstallProfiles.ShowDialog();
                        if (uninstallProfiles.WasCancelled) return;

                    }
                }


                // The tool copy is deleted and the backup copied back, not moved, so the backup
                // file stays.
                File.Delete(launcherPath);
                Rename(backupLauncher, launcherPath, false);
            }
            else
            {
                //install config tool as launcher
                if (!File.Exists(launcherPath))
                {
                    this.ShowMessage("Launcher could not be found at " + launcherPath + ", Cannot continue", "Launcher not found", MessageBoxButton.OK);
                    return;
                }
                // Writes this tool's folder into the install folder before the launcher is
                // replaced.
                File.WriteAllText(configPath, AppDomain.CurrentDomain.BaseDirectory);

                // A backup that is itself this tool is deleted, so the real launcher is moved into
                // the backup name and a copy of the tool is never kept as the original.
                if (IsByTelsalor(backupLauncher, out _))
                    File.Delete(backupLauncher);

                if (!File.Exists(backupLauncher))
                    Rename(launcherPath, backupLauncher, true);

                if (!File.Exists(backupLauncher))
                {
                    this.ShowMessage("Backup was not found! Couldn't set the config tool as your default launcher", "No Backup found", MessageBoxButton.OK);
                    return;
                }

                // The tool is copied, not moved. If that fails, the backup is moved back to the
                // launcher name.
                if (!Rename(currentLoc, launcherPath, false))
                {
                    this.ShowMessage("New Launcher Install failed! Cannot change launcher.", "Install Failed", MessageBoxButton.OK);
                    Rename(backupLauncher, launcherPath);  //rename backup as original
                    return;
                }

            }
            setOverrideLauncherText();
            this.ShowMessage("Launcher has been switched! Start Fallout 4 in steam for it to take effect!", "Success", MessageBoxButton.OK);
        }
        
        
        /// <summary>
        /// Moves or copies currentName to newName. An existing newName is first moved to newName +
        /// ".old", recursively, so "x.exe" ends up as "x.exe.old" and an older "x.exe.old" as
        /// "x.exe.old.old". Failures are shown and logged and give false.
        /// </summary>
        public bool Rename(string currentName, string newName, bool move = true)
        {
            try
            {
                if (File.Exists(newName))
                    Rename(newName, newName+".old");
                if (move)
                    File.Move(currentName, newName);
                else
                    File.Copy(currentName, newName);
                return true;
            }
            catch (Exception ex)
            {
                this.ShowMessage("Could not rename! " + ex.Message, "Rename failed", MessageBoxButton.OK);
                log.W($"Current: {currentName}, New: {newName}, move: {move}. Error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Read-only is cleared so the launcher can change the INI files. The completion handler
        /// sets it again.
        /// </summary>
        private void EditLauncher_Click(object sender, RoutedEventArgs e)
        {
            RemoveReadOnlyOnAllCfgs();
            StartBethesdaLauncherAsync();
        }
        /// <summary>
        /// Runs the game's own launcher on a background worker and waits for it to close. When the
        /// launcher file is this tool, the _Original backup is run instead. This runs on the UI
        /// thread, so the overlay is set directly.
        /// </summary>
        private void StartBethesdaLauncherAsync()
        {
            string launcherPath = Path.Combine(ThisGame.InstallDir, "Fallout4Launcher.exe");
            if (IsByTelsalor(launcherPath, out _))
                launcherPath = launcherPath.Replace("Fallout4Launcher.exe", "Fallout4Launcher_Original.exe");

            if (File.Exists(launcherPath))
            {
                WaitingLabel.Text = "Waiting for launcher to close";
                Overlay.Visibility = Visibility.Visible;
                var bw = new BackgroundWorker();

                // what to do in the background thread
                bw.DoWork += new DoWorkEventHandler(bw_DoWorkLauncher);

                // what to do when worker completes its task (notify the user)
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompletedLauncher);
                bw.RunWorkerAsync(launcherPath);
            }
            else
                this.ShowMessage("Cannot locate " + launcherPath, "Bethesda Launcher Not found!", MessageBoxButton.OK);
        }


        /// <summary>
        /// Starts the launcher and blocks the worker thread until it exits. A failure shows the
        /// full exception text through the dispatcher.
        /// </summary>
        private void bw_DoWorkLauncher(object sender, DoWorkEventArgs e)
        {
            try
            {
                Process P = Process.Start(e.Argument.ToString());
                P.WaitForExit();
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    this.ShowMessage(ex.ToString(), "Unexpected error", MessageBoxButton.OK);

                }));

            }
        }

        /// <summary>
        /// Back on the UI thread: hides the overlay, sets read-only again, reloads what the
        /// launcher may have changed and restores the window.
        /// </summary>
        private void bw_RunWorkerCompletedLauncher(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(async () => {

                Overlay.Visibility = Visibility.Hidden;
                SetReadOnlyOnAllCfgs();
                await ReadAll(true);
                WindowState = WindowState.Normal;
            }));
        }

        /// <summary>
        /// Only stores the chosen image path. Nothing in this window uses it further.
        /// </summary>
        private void ChangeBackground_Click(object sender, RoutedEventArgs e)
        {
            FileBrowser.DefaultExt = ".jpg";
            FileBrowser.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FileBrowser.Filter = "Image Files|*.jpg;*.png;*.gif";


            bool? result = FileBrowser.ShowDialog(this);
            if (result != true) return;

            Properties.Settings.Default.LauncherBackgroundPath = FileBrowser.FileName;
            Properties.Settings.Default.Save();
        }

    }
}
