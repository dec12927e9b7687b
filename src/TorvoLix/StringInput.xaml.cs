using System.Windows;

namespace TorvoLix
{
    /// <summary>
    /// Interaction logic for StringInput.xaml
    /// </summary>
    public partial class StringInput : Window
    {
        /// <summary>
        /// The text entered on OK; null on Cancel or close.
        /// </summary>
        public string Output { get; private set; }

        public StringInput(string question, string existingText, int? maxLength)
        {
            InitializeComponent();
            Question.Text = question;
            Input.Text = existingText ?? string.Empty;
            if (maxLength.HasValue) Input.MaxLength = maxLength.Value;
            Input.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Output = Input.Text;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
