/*
 * Code-behind for the main window, wiring controls to a MainViewModel taken from the DataContext.
 * The constructor enables file drop, registers a resolver that loads dependencies from embedded
 * resources, and binds the Open, Print and Help commands. Most handlers dereference mvm, which is
 * set in Window_Loaded. Window_Loaded hands the recent-file list and this window to the view
 * model, hosts its chart control and subscribes to its open and event-visibility events. It then
 * picks images and help-menu visibility from OpenFrom and opens any file path already held. A
 * half-second timer, armed by open events, enables the export button once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LogViewer.Models;

namespace LogViewer.Views
{
    public partial class MainView : Window
    {
        [DllImport("ExportToExcel.dll", EntryPoint = "GenerateChart", SetLastError = true)]
        internal static extern void GenerateChart([MarshalAs(UnmanagedType.LPTStr)] string fileName, bool bGenChartWithFahrenheit);

        /// <summary>
        /// View model read from DataContext in Window_Loaded and null until then, so the command
        /// bindings and handlers that use it need the window to have loaded.
        /// </summary>
        private MainViewModel mvm = null;
        /// <summary>
        /// Text put back into the status bar when a zoom button loses the mouse or the View menu
        /// closes.
        /// </summary>
        private string helpText = "";
        /// <summary>
        /// Timer created in InitialiseTimer; each open event enables it, and its own first tick
        /// disables it again.
        /// </summary>
        private DispatcherTimer m_chartTimer = null;

        //constructor
        public MainView()
        {
            InitializeComponent();
            // Drop events reach only elements with AllowDrop set, so the grid needs it for
            // MainViewGrid_Drop to run.
            MainViewGrid.AllowDrop = true;
            MainViewGrid.Drop += MainViewGrid_Drop;
            // The runtime raises AssemblyResolve only after normal probing fails; the handler then
            // looks for an embedded copy.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AddCommandBindings();
        }

        //hide the overflow area of the toolbar
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            // OverflowGrid is a part name inside the toolbar's control template; if the template
            // lacks it, FindName returns null and nothing is hidden.
            FrameworkElement overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }

        //load referenced assemblies embedded as resources
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string resourceName = "LogViewer.Resources." + new AssemblyName(args.Name).Name + ".dll";
            Assembly assembly = null;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // Loading from raw bytes means the dependency need not exist as a file beside
                    // the executable.
                    assembly = Assembly.Load(data);
                }
                else
                {
                    MessageBox.Show("Failed to load embedded assembly: " + resourceName);
                }
            }
            // Null is returned after the message box when no resource matched, which tells the
            // runtime the resolve failed.
            return assembly;
        }

        private void AddCommandBindings()
        {
            // Open passes an empty string as its parameter, whereas the drop handler passes a file
            // path.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open,
                (s, e) => mvm.OpenCommand.Execute("")));
            // Print can run only while mvm.IsLogOpen is true; Help can always run.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print,
                (target, e) => mvm.PrintCommand.Execute(null),
                (s, e) => e.CanExecute = mvm.IsLogOpen));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help,
                (target, e) => mvm.HelpCommand.Execute(null),
                (s, e) => e.CanExecute = true));
        }

        /// <summary>
        /// Relative URIs such as '/Resources/L_Open.png' resolve against the application's
        /// resources.
        /// </summary>
        private static ImageSource LoadImage(string uri)
        {
            return new BitmapImage(new Uri(uri, UriKind.Relative));
        }

        //set the menu and toolbar images using the given file name prefix
        private void ApplyImageSet(string prefix)
        {
            // All six menu check marks share one icon, e.g. prefix 'E_' loads
            // '/Resources/E_ok.ico' here and '/Resources/E_Open.png' for the open images.
            symbolMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            eventMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            xAxisMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            yAxisMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            toolbarMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            statusBarMenuImage.Source = LoadImage("/Resources/" + prefix + "ok.ico");
            MenuOpenButton.Source = LoadImage("/Resources/" + prefix + "Open.png");
            openButtonImage.Source = LoadImage("/Resources/" + prefix + "Open.png");
            zoomInButtonImage.Source = LoadImage("/Resources/" + prefix + "FindPlus.png");
            zoomOutButtonImage.Source = LoadImage("/Resources/" + prefix + "FindMinus.png");
            menuPrintImage.Source = LoadImage("/Resources/" + prefix + "Print.png");
            printButtonImage.Source = LoadImage("/Resources/" + prefix + "Print.png");
            saveButtonImage.Source = LoadImage("/Resources/" + prefix + "Save.png");
            exportButtonImage.Source = LoadImage("/Resources/" + prefix + "Export.png");
            symbolsButtonImage.Source = LoadImage("/Resources/" + prefix + "BlueCircle.png");
            eventsButtonImage.Source = LoadImage("/Resources/" + prefix + "BlueCircle.png");
        }

        private void HideHelpMenu()
        {
            // Collapsed rather than Hidden, so the help menu, its index entry and the separator
            // take no space.
            helpMenu.Visibility = Visibility.Collapsed;
            helpindex.Visibility = Visibility.Collapsed;
            helpindexsep.Visibility = Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mvm = this.DataContext as MainViewModel;
            mvm.ParentWindow = this;
            // If LoadedCommand cannot run, the rest of the setup is skipped: no chart, timer,
            // event subscriptions or image set.
            if (!mvm.LoadedCommand.CanExecute(null))
                return;

            // Symbol and event check marks start hidden; viewMenuItem_SubmenuOpened shows them
            // from the view model's state once a log is open.
            symbolMenuImage.Visibility = Visibility.Hidden;
            eventMenuImage.Visibility = Visibility.Hidden;
            // The recent-file list is passed before LoadedCommand executes, and the chart control
            // is read from the view model only after it.
            mvm.RecentFileList = RecentFileList;
            mvm.LoadedCommand.Execute(null);
            mainBorder.Child = mvm.ChartControl;
            InitialiseTimer();
            mvm.OpenEvent += mvm_OpenEvent;
            mvm.HideEvents += mvm_HideEvents;
            mvm.ShowEvents += mvm_ShowEvents;

            // If either spelling of the helper executable exists beside the entry assembly,
            // OpenFrom is overwritten with the first branding value, whatever it held.
            string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string usbPath = Path.Combine(directory, "EasyLogUSB.exe");
            string usbSpacedPath = Path.Combine(directory, "EasyLog USB.exe");
            if (File.Exists(usbPath) || File.Exists(usbSpacedPath))
            {
                mvm.OpenFrom = "Lansano";
            }

            // The first value gets its prefixed images and no Save button; the second gets its own
            // title, icon and images with help hidden; any other value keeps the default images
            // and hides help.
            if (mvm.OpenFrom == "Lansano")
            {
                ApplyImageSet("L_");
                saveButton.Visibility = Visibility.Collapsed;
                saveSep.Visibility = Visibility.Collapsed;
            }
            else if (mvm.OpenFrom == "SensorWATCH")
            {
                this.Title = "SensorWATCH";
                Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Resources/CALROLIN.ico", UriKind.Relative)).Stream);
                ApplyImageSet("E_");
                HideHelpMenu();
            }
            else
            {
                HideHelpMenu();
            }

            // Opening comes after the event subscriptions, so an OpenEvent raised by this open
            // reaches mvm_OpenEvent.
            if (!string.IsNullOrEmpty(mvm.FilePath))
            {
                mvm.Open(mvm.FilePath);
            }
        }

        private void mvm_OpenEvent(object sender, EventArgs e)
        {
            // Arms the timer; export is enabled on its first tick, about 500 ms later.
            m_chartTimer.IsEnabled = true;
        }

        private void mvm_HideEvents(object sender, EventArgs e)
        {
            eventsButton.Visibility = Visibility.Hidden;
            eventMenuItem.Visibility = Visibility.Hidden;
            // The check mark is hidden along with the menu item; mvm_ShowEvents leaves it hidden,
            // and the next submenu open sets it from mvm.IsEvents.
            if (eventMenuImage.Visibility == Visibility.Visible)
                eventMenuImage.Visibility = Visibility.Hidden;
        }

        private void mvm_ShowEvents(object sender, EventArgs e)
        {
            eventsButton.Visibility = Visibility.Visible;
            eventMenuItem.Visibility = Visibility.Visible;
        }

        private void InitialiseTimer()
        {
            m_chartTimer = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so the interval is 500 ms.
            m_chartTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_chartTimer.Tick += m_chartTimer_Tick;
        }

        private void m_chartTimer_Tick(object sender, EventArgs e)
        {
            // Disabling on the first tick makes the timer fire once per arming.
            m_chartTimer.IsEnabled = false;
            exportButton.IsEnabled = true;
        }

        private void zoomButton_MouseLeave(object sender, MouseEventArgs e)
        {
            mainStatusIndicator.Text = helpText;
        }

        private void zoomInButton_MouseEnter(object sender, MouseEventArgs e)
        {
            mainStatusIndicator.Text = "Zoom In; Left click and drag to select zoom area.";
        }

        private void zoomOutButton_MouseEnter(object sender, MouseEventArgs e)
        {
            mainStatusIndicator.Text = "Zoom Out; Press the 'Zoom Out' button or double click in Chart Area.";
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mvm.About(this);
        }

        private void toolbarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar switches between Visible and Collapsed so that hiding it frees its
            // space; the check image uses Hidden so the menu keeps its layout.
            mainToolBar.Visibility = mainToolBar.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            toolbarMenuImage.Visibility = mainToolBar.Visibility == Visibility.Collapsed ? Visibility.Hidden : Visibility.Visible;
        }

        private void statusBarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as the toolbar, applied to the status bar and its check image.
            mainStatusBar.Visibility = mainStatusBar.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            statusBarMenuImage.Visibility = mainStatusBar.Visibility == Visibility.Collapsed ? Visibility.Hidden : Visibility.Visible;
        }

        private void MenuItem_ClearStatusText(object sender, RoutedEventArgs e)
        {
            mainStatusIndicator.Text = "";
        }

        private void viewMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Without an open log, the check marks keep whatever visibility they had.
            if (mvm.IsLogOpen)
            {
                symbolMenuImage.Visibility = mvm.IsSymbols ? Visibility.Visible : Visibility.Hidden;
                eventMenuImage.Visibility = mvm.IsEvents ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void viewMenuItem_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            mainStatusIndicator.Text = helpText;
        }

        private void xAxisMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The view model flag is flipped first, and the check image then follows its new
            // value.
            mvm.IsXGrid = !mvm.IsXGrid;
            xAxisMenuImage.Visibility = mvm.IsXGrid ? Visibility.Visible : Visibility.Hidden;
        }

        private void yAxisMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mvm.IsYGrid = !mvm.IsYGrid;
            yAxisMenuImage.Visibility = mvm.IsYGrid ? Visibility.Visible : Visibility.Hidden;
        }

        private void symbolsButton_Click(object sender, RoutedEventArgs e)
        {
            // ToggleSymbol decides the new state; the toggle button has already flipped IsChecked
            // on click, so it is set back if it disagrees with mvm.IsSymbols.
            mvm.ToggleSymbol();
            if (symbolsButton.IsChecked != mvm.IsSymbols)
            {
                symbolsButton.IsChecked = mvm.IsSymbols;
            }
        }

        private void eventsButton_Click(object sender, RoutedEventArgs e)
        {
            // Same sync as symbolsButton_Click, applied to events.
            mvm.ToggleEvents();
            if (eventsButton.IsChecked != mvm.IsEvents)
            {
                eventsButton.IsChecked = mvm.IsEvents;
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            mvm.ExportCommand.Execute(null);
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            mvm.SaveCommand.Execute(null);
        }

        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            mvm.PrintCommand.Execute(null);
        }

        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            mvm.ZoomOutCommand.Execute(null);
        }

        //open the first file dropped on the window
        private void MainViewGrid_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // "FileDrop" is the DataFormats.FileDrop name. Only the first path is opened, and
                // an exception from opening is logged and shown.
                string[] files = e.Data.GetData("FileDrop") as string[];
                if (files != null && files.Length > 0)
                {
                    // OpenCommand gets the dropped file's path as its parameter.
                    mvm.OpenCommand.Execute(files[0]);
                }
            }
            catch (Exception ex)
            {
                new Lansano.Library.Component.ErrorLog.ErrorLog().Error("Failed to open dropped file: " + ex.Message);
                MessageBox.Show(this, ex.Message, "Open", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
