/*
 * Keeps recently opened paths, one per line, in a text file, and shows them as numbered items in
 * the window's File menu. Files re-reads the file on every access, so nothing is cached.
 * InsertFile and RemoveFile both rewrite the file and rebuild the menu entries. The element is
 * collapsed and only finds its window's menu once loaded; before that, menu updates are skipped.
 * Clicking an entry raises MenuClick with that entry's stored path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LogViewer.Models
{
    /// <summary>
    /// The recently opened files, kept per user in RecentFiles.txt under the user's local
    /// application data, and offered at the end of the window's File menu before Exit. It draws
    /// nothing itself.
    /// </summary>
    public class RecentFileList : FrameworkElement
    {
        /// <summary>
        /// Holds exactly the items this class inserted, so a rebuild removes them and leaves the
        /// menu's own items alone.
        /// </summary>
        private readonly List<Control> m_menuEntries = new List<Control>();
        /// <summary>
        /// Stays null if no menu or no "_File" item is found, which turns ShowInMenu into a no-op.
        /// </summary>
        private MenuItem m_fileMenu;

        public RecentFileList()
        {
            MaxNumberOfFiles = 9;
            StoreFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LogViewer", "RecentFiles.txt");
            Visibility = Visibility.Collapsed;
            Loaded += (s, e) => FindFileMenu();
        }

        public int MaxNumberOfFiles { get; set; }
        public string StoreFile { get; set; }

        /// <summary>
        /// Raised with the path of the file chosen in the menu.
        /// </summary>
        public event EventHandler<RecentFileEventArgs> MenuClick;

        public List<string> Files
        {
            get
            {
                try
                {
                    // Blank lines are dropped, and an IOException while reading gives an empty
                    // list.
                    return File.Exists(StoreFile) ? File.ReadAllLines(StoreFile).Where(f => f != "").ToList() : new List<string>();
                }
                catch (IOException)
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Puts the file first, dropping the oldest past MaxNumberOfFiles.
        /// </summary>
        public void InsertFile(string filePath)
        {
            List<string> files = Files;
            // Paths are compared without regard to case, so reopening a.txt as A.TXT moves the
            // entry to the top instead of adding a second one.
            files.RemoveAll(f => string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, filePath);
            // With 9 stored files and a new one, the new file goes first and the oldest, now
            // tenth, is cut.
            Save(files.Take(MaxNumberOfFiles));
        }

        public void RemoveFile(string filePath)
        {
            List<string> files = Files;
            files.RemoveAll(f => string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase));
            Save(files);
        }

        private void Save(IEnumerable<string> files)
        {
            try
            {
                // The folder is created if needed. A write error is swallowed, and the menu is
                // then rebuilt from whatever the file still holds.
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                File.WriteAllLines(StoreFile, files);
            }
            catch (IOException)
            {
            }
            ShowInMenu();
        }

        /// <summary>
        /// The File menu is the window's menu item headed "_File".
        /// </summary>
        private void FindFileMenu()
        {
            Window window = Window.GetWindow(this);
            Menu menu = window == null ? null : FindMenu(window);
            // Only a header that is the string "_File" matches.
            m_fileMenu = menu == null ? null : menu.Items.OfType<MenuItem>().FirstOrDefault(m => (m.Header as string) == "_File");
            ShowInMenu();
        }

        private static Menu FindMenu(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject d = child as DependencyObject;
                // Depth-first through the logical tree; the first Menu found is used.
                Menu found = d as Menu ?? (d == null ? null : FindMenu(d));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Numbered entries and a separator, placed before the menu's last separator (the one
        /// above Exit).
        /// </summary>
        private void ShowInMenu()
        {
            if (m_fileMenu == null)
            {
                return;
            }
            foreach (Control entry in m_menuEntries)
            {
                m_fileMenu.Items.Remove(entry);
            }
            m_menuEntries.Clear();
            // With no separator, LastOrDefault gives null and IndexOf returns -1, so the entries
            // go at the end of the menu.
            int position = m_fileMenu.Items.IndexOf(m_fileMenu.Items.OfType<Separator>().LastOrDefault());
            if (position < 0)
            {
                position = m_fileMenu.Items.Count;
            }
            int number = 1;
            foreach (string file in Files)
            {
                MenuItem item = new MenuItem();
                // Underscores in the path are doubled so they show literally. The leading "_"
                // makes the number the access key, so my_log.txt as the third entry reads "_3
                // my__log.txt".
                item.Header = "_" + number++ + " " + file.Replace("_", "__");
                item.Tag = file;
                item.Click += (s, e) =>
                {
                    EventHandler<RecentFileEventArgs> handler = MenuClick;
                    if (handler != null)
                    {
                        // The path comes from the clicked item's Tag, not from the loop variable.
                        handler(this, new RecentFileEventArgs((string)((MenuItem)s).Tag));
                    }
                };
                m_menuEntries.Add(item);
            }
            if (m_menuEntries.Count > 0)
            {
                // The trailing separator is added only when at least one file is listed.
                m_menuEntries.Add(new Separator());
            }
            foreach (Control entry in m_menuEntries)
            {
                m_fileMenu.Items.Insert(position++, entry);
            }
        }
    }

    public class RecentFileEventArgs : EventArgs
    {
        public RecentFileEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
