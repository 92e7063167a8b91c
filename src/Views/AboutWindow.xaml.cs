/*
 * Fills the version line from the running assembly's version when the window is built, and closes
 * the window from its button.
 */
using System.Windows;

namespace NR1.Views
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // VersionText exists only after InitializeComponent has loaded the XAML, so this line
            // must follow it.
            VersionText.Text = "Version " + typeof(AboutWindow).Assembly.GetName().Version;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
