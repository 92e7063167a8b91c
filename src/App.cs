/*
 * Starts the WPF application from Main, switches data logging on when the command line has a "log"
 * argument, creates the shared view model and shows the main window modally with that view model
 * bound.
 */
using System.Linq;
using System.Windows;
using NR1.Core.Utilities;
using NR1.ViewModels;

namespace NR1
{
    public class App : Application
    {
        public static ApplicationViewModel AppViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Contains compares whole arguments, so "log" must be passed on its own.
            if (e.Args.Length >= 1 && e.Args.Contains("log"))
            {
                DataLogger.LogData = true;
            }

            AppViewModel = new ApplicationViewModel();

            var mw = new MainWindow {DataContext = AppViewModel};
            mw.ShowDialog();
        }

        [System.STAThread]
        public static void Main()
        {
            var app = new App();
            app.Run();
        }
    }
}
