using System.IO;
using System.Windows;
using LogViewer.Models;
using LogViewer.Views;

namespace LogViewer
{
    /// <summary>
    /// Builds the main window and its view model. Arguments: an existing file is the log to
    /// open; any other argument is the branding value (OpenFrom).
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The window comes first, so its assembly resolver is in place before the view model
            // loads the component assemblies.
            MainView view = new MainView();
            MainViewModel vm = new MainViewModel();
            foreach (string arg in e.Args)
            {
                if (File.Exists(arg))
                {
                    vm.FilePath = Path.GetFullPath(arg);
                }
                else
                {
                    vm.OpenFrom = arg;
                }
            }
            view.DataContext = vm;
            view.Show();
        }
    }
}
