/*
 * Lists the subfolders of the current game's profile folder and copies the chosen one into the
 * game's user folder, overwriting files with the same name.
 */
using System.IO;
using System.Linq;
using System.Windows;

namespace TorvoLix
{
    /// <summary>
    /// Interaction logic for UninstallProfiles.xaml
    /// </summary>
    public partial class UninstallProfiles : Window
    {
        /// <summary>
        /// Stays true on Cancel or when the window is closed; only a finished restore clears it.
        /// </summary>
        public bool WasCancelled { get; private set; } = true;

        public UninstallProfiles()
        {
            InitializeComponent();
            // When the profile folder is missing, the list is simply left empty.
            if (Directory.Exists(MainWindow.ThisGame.ProfileDir))
                Profiles.ItemsSource = Directory.GetDirectories(MainWindow.ThisGame.ProfileDir).Select(Path.GetFileName).ToList();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing and the window stays open.
            if (!(Profiles.SelectedItem is string profile)) return;
            CopyFolder(Path.Combine(MainWindow.ThisGame.ProfileDir, profile), MainWindow.ThisGame.UserDir);
            WasCancelled = false;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies recursively. Files in target that have no match in source are kept.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (var folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }
}
