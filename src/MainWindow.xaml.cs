/*
 * Main-window code-behind: on load it passes control to the bound view model's Loaded step, when
 * one is set, and the About button opens a modal about window.
 */
using System.Windows;
using NR1.ViewModels;
using NR1.Views;

namespace NR1
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = (ApplicationViewModel)DataContext;
            vm?.Loaded();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            var about = new AboutWindow();
            about.ShowDialog();
        }
    }
}
