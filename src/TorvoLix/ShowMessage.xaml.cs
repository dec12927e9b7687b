/*
 * Shows a message with the button set picked from a MessageBoxButton value, and hands back the
 * user's choice through Result. Each click handler sets Result before closing, so a caller reads
 * it once the window has closed.
 */
using System.Windows;

namespace TorvoLix
{
    /// <summary>
    /// Interaction logic for ShowMessage.xaml
    /// </summary>
    public partial class ShowMessage : Window
    {
        /// <summary>
        /// True for OK or Yes, false for No, null for Cancel. A Yes/No question closed without an
        /// answer stays false.
        /// </summary>
        public bool? Result { get; private set; }

        public ShowMessage(string message, string title, MessageBoxButton button)
        {
            InitializeComponent();
            Title = title;
            TitleText.Text = title;
            MessageText.Text = message;
            // YesNoCancel counts as a yes/no question too, so the OK button is hidden for both
            // Yes/No variants.
            bool yesNo = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            Ok.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            Yes.Visibility = No.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            Cancel.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            // For every other button set, Result keeps its null default, so closing the window
            // from its frame reads the same as Cancel.
            if (button == MessageBoxButton.YesNo) Result = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            Close();
        }
    }
}
