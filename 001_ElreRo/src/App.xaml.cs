using System.Windows;

namespace ElreRo
{
    /// <summary>
    /// Interaction logic for App.xaml. The -startScan argument needs nothing here: OnDemandScreen
    /// reads it from Environment.GetCommandLineArgs.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new Windows.MainWindow();
            MainWindow.Show();
        }
    }
}
