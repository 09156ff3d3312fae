/*
 * Opens log files into a chart control and drives the chart's zoom, print, save and export actions
 * from the window's commands. The chart control is only created by LoadedCommand, so every command
 * and grid setter that touches ChartControl needs that to have run first, with ParentWindow and
 * RecentFileList already set. Open loads into a new log object and replaces the current log and
 * chart only after the load succeeds. It then records the file in the recent list and raises
 * events for the view. The symbol, event and grid flags live here and are copied into the chart on
 * every open and on every toggle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Chart2DControl.Models;
using Chart2DControl.Views;
using Lansano.Library.Component.LogFile;
using Microsoft.Win32;
using LogViewer.Views;

namespace LogViewer.Models
{
    /// <summary>
    /// The main window's view model: opens logs into the chart control and runs the window's
    /// commands on it.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The last log that loaded; Export and Save read its temperature unit, start time and
        /// title.
        /// </summary>
        private ILogFile m_logFile;
        /// <summary>
        /// Set by the first successful Open and never cleared here; it enables the commands that
        /// need a chart.
        /// </summary>
        private bool m_isLogOpen;
        /// <summary>
        /// The symbol and event flags carry over from one log to the next, because Open copies them
        /// into each new chart.
        /// </summary>
        private bool m_isSymbols;
        private bool m_isEvents;
        private bool m_isXGrid = true;
        private bool m_isYGrid = true;
        /// <summary>
        /// Set by FirstThisTurn until the dispatcher reaches background priority.
        /// </summary>
        private bool m_busy;

        public MainViewModel()
        {
            // Loaded builds the chart control, so the other commands must not run before this one.
            LoadedCommand = new RelayCommand(p => Loaded(), null);
            OpenCommand = new RelayCommand(p => OpenFile(p as string), null);
            ExportCommand = new RelayCommand(p => Export(), p => IsLogOpen);
            SaveCommand = new RelayCommand(p => Save(), p => IsLogOpen);
            PrintCommand = new RelayCommand(p => Print(), p => IsLogOpen);
            HelpCommand = new RelayCommand(p => Help(), null);
            ExitCommand = new RelayCommand(p => ParentWindow.Close(), null);
            // Zoom in is enabled while ZoomStack is below 8, and zoom out while it is above 0.
            ZoomInCommand = new RelayCommand(p => ChartControl.ViewModel.ResultsToolCommand(), p => IsLogOpen && ChartControl.ViewModel.ZoomStack < 8);
            ZoomOutCommand = new RelayCommand(p => ZoomOut(), p => IsLogOpen && ChartControl.ViewModel.ZoomStack > 0);
            // The view's Click handlers toggle; these commands only enable the controls.
            ToggleSymbolCommand = new RelayCommand(p => { }, p => IsLogOpen);
            ToggleEventCommand = new RelayCommand(p => { }, p => IsLogOpen);
        }

        public event EventHandler OpenEvent;
        public event EventHandler HideEvents;
        public event EventHandler ShowEvents;

        public ICommand LoadedCommand { get; private set; }
        public ICommand OpenCommand { get; private set; }
        public ICommand ExportCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }
        public ICommand ToggleSymbolCommand { get; private set; }
        public ICommand ToggleEventCommand { get; private set; }

        /// <summary>
        /// Owns the dialogs and message boxes. Open casts it to MainView to reach the export
        /// button.
        /// </summary>
        public Window ParentWindow { get; set; }
        public RecentFileList RecentFileList { get; set; }
        public Chart2DControlLib ChartControl { get; private set; }
        /// <summary>
        /// Branding: which program the viewer was opened from.
        /// </summary>
        public string OpenFrom { get; set; }
        /// <summary>
        /// The log shown, or the one to open once the window has loaded.
        /// </summary>
        public string FilePath { get; set; }

        public bool IsLogOpen
        {
            get { return m_isLogOpen; }
        }

        public bool IsSymbols
        {
            get { return m_isSymbols; }
        }

        public bool IsEvents
        {
            get { return m_isEvents; }
        }

        public bool IsXGrid
        {
            get { return m_isXGrid; }
            set
            {
                m_isXGrid = value;
                // ChartControl must exist, so setting this before Loaded throws a
                // NullReferenceException. The value goes to both the screen chart and the print
                // manager, so printouts match the screen.
                ChartControl.IsXGrid = value;
                ChartControl.ViewModel.PrintManager.IsXGrid = value;
                ChartControl.Refresh(false);
                OnPropertyChanged("IsXGrid");
            }
        }

        public bool IsYGrid
        {
            get { return m_isYGrid; }
            set
            {
                m_isYGrid = value;
                ChartControl.IsYGrid = value;
                ChartControl.ViewModel.PrintManager.IsYGrid = value;
                ChartControl.Refresh(false);
                OnPropertyChanged("IsYGrid");
            }
        }

        private void Loaded()
        {
            // The chart receives the error log; its view model gets the window as the owner for
            // its own dialogs.
            ChartControl = new Chart2DControlLib(ErrorLog);
            ChartControl.ViewModel.ParentWindow = ParentWindow;
            // A recent-menu pick opens that path directly, without the file dialog.
            RecentFileList.MenuClick += (s, e) => Open(e.FilePath);
        }

        /// <summary>
        /// An empty path asks for the file.
        /// </summary>
        private void OpenFile(string filePath)
        {
            // A null or empty path shows the dialog. Cancelling it returns with nothing changed.
            if (string.IsNullOrEmpty(filePath))
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Log files (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*";
                if (dialog.ShowDialog(ParentWindow) != true)
                {
                    return;
                }
                filePath = dialog.FileName;
            }
            Open(filePath);
        }

        /// <summary>
        /// Loads the log and charts it as the printout is set up, with the symbol, event and grid
        /// settings of the window. A log that fails to load is reported and leaves the recent list.
        /// </summary>
        public bool Open(string filePath)
        {
            MainView view = ParentWindow as MainView;
            if (view != null)
            {
                view.exportButton.IsEnabled = false;
            }
            ILogFile logFile = new LogFile(ErrorLog);
            // On failure the previous log and chart stay as they were, and the bad path is dropped
            // from the recent list.
            if (!logFile.Load(filePath))
            {
                MessageBox.Show(ParentWindow, logFile.ErrorMessage + "\n" + logFile.ErrorDetails, "Open", MessageBoxButton.OK, MessageBoxImage.Warning);
                RecentFileList.RemoveFile(filePath);
                return false;
            }
            m_logFile = logFile;
            // The previous chart is closed before the print manager builds the new one from this
            // log.
            ChartControl.Close();
            ((PrintManager)ChartControl.ViewModel.PrintManager).CreateChart(ChartControl, logFile);
            ChartControl.IsShowCheckBoxes = true;
            // The flags go to both the data collection and the chart view model, so the current
            // toggles apply to the new log.
            ChartControl.DataCollection.IsSymbols = m_isSymbols;
            ChartControl.DataCollection.IsEvents = m_isEvents;
            ChartControl.ViewModel.IsSymbol = m_isSymbols;
            ChartControl.ViewModel.IsEvent = m_isEvents;
            ChartControl.Refresh(false);

            FilePath = filePath;
            m_isLogOpen = true;
            RecentFileList.InsertFile(filePath);
            // Only one of the two events is raised, chosen by whether the log has events.
            EventHandler events = logFile.gotEvents ? ShowEvents : HideEvents;
            if (events != null)
            {
                events(this, EventArgs.Empty);
            }
            if (OpenEvent != null)
            {
                OpenEvent(this, EventArgs.Empty);
            }
            // Requerying makes the commands gated on IsLogOpen check CanExecute again and enable
            // their controls.
            OnPropertyChanged("IsLogOpen");
            CommandManager.InvalidateRequerySuggested();
            return true;
        }

        /// <summary>
        /// Does nothing until a log is open. The view calls it from its Click handler, because
        /// ToggleSymbolCommand only enables the control.
        /// </summary>
        public void ToggleSymbol()
        {
            if (IsLogOpen)
            {
                m_isSymbols = !m_isSymbols;
                ChartControl.DataCollection.IsSymbols = m_isSymbols;
                ChartControl.ViewModel.IsSymbol = m_isSymbols;
                ChartControl.Refresh(false);
            }
        }

        public void ToggleEvents()
        {
            if (IsLogOpen)
            {
                m_isEvents = !m_isEvents;
                ChartControl.DataCollection.IsEvents = m_isEvents;
                ChartControl.ViewModel.IsEvent = m_isEvents;
                ChartControl.Refresh(false);
            }
        }

        /// <summary>
        /// Buttons with both a Click handler and a command run a command twice per click; this
        /// lets only the first run through in one dispatcher turn.
        /// </summary>
        private bool FirstThisTurn()
        {
            // A click that runs both the command and the Click handler calls this twice in one
            // turn. The first call returns true and sets m_busy. The second returns false, and the
            // background callback clears the flag once the dispatcher goes idle, so later clicks
            // work again.
            if (m_busy)
            {
                return false;
            }
            m_busy = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => m_busy = false));
            return true;
        }

        private void ZoomOut()
        {
            if (IsLogOpen && FirstThisTurn())
            {
                ChartControl.ViewModel.ZoomRestore();
            }
        }

        private void Print()
        {
            if (IsLogOpen)
            {
                ChartControl.ViewModel.Print(FilePath);
            }
        }

        /// <summary>
        /// The export component writes the spreadsheet file from the log; it is a separate native
        /// DLL beside the program.
        /// </summary>
        private void Export()
        {
            if (IsLogOpen && FirstThisTurn())
            {
                try
                {
                    // The export receives the log's path and whether its temperatures are
                    // Fahrenheit.
                    MainView.GenerateChart(FilePath, m_logFile.IsFahrenheit);
                }
                catch (Exception e)
                {
                    // Only a failure to load or bind the native component is caught and reported;
                    // any other exception is rethrown.
                    if (!(e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException))
                    {
                        throw;
                    }
                    ErrorLog.Error("Export failed: " + e.Message);
                    MessageBox.Show(ParentWindow, "The export component (ExportToExcel.dll) is not installed beside this program.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void Save()
        {
            if (IsLogOpen && FirstThisTurn())
            {
                // The save location is built from the log's start time and its trimmed title.
                ChartControl.ViewModel.getSaveLocation(m_logFile.StartTime, m_logFile.Title.Trim());
            }
        }

        /// <summary>
        /// The help file has the program's name with .chm, beside it.
        /// </summary>
        private void Help()
        {
            // The help path is the entry assembly's path with its extension changed, so a program
            // file X.exe gives X.chm in the same folder.
            string help = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".chm");
            if (File.Exists(help))
            {
                Process.Start(help);
            }
            else
            {
                MessageBox.Show(ParentWindow, "No help file is installed.", "Help", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public void About(Window owner)
        {
            // The text is the owner window's title and the entry assembly's version number.
            MessageBox.Show(owner, owner.Title + "\nVersion " + Assembly.GetEntryAssembly().GetName().Version, "About " + owner.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
