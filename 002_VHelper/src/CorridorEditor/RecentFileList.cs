/*
 * The corridor editor's recent-files menu (MainWindow2's toolbar, recentFileList): one menu entry whose
 * submenu lists the recent files kept by RecentFilesStore, renewed whenever that list changes. Choosing a
 * file raises MenuClick with its path; the window opens it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public sealed class RecentFileList : Menu
    {
        private readonly MenuItem rootItem;
        private readonly EventHandler storeChanged;

        public event EventHandler<string> MenuClick;

        public RecentFileList()
        {
            rootItem = new MenuItem { Header = "Recent files" };
            rootItem.SubmenuOpened += (sender, e) => Reload();
            Items.Add(rootItem);
            storeChanged = (sender, e) => Dispatcher.BeginInvoke(new Action(Reload));
            Loaded += (sender, e) => { RecentFilesStore.AddChangeListener(storeChanged); Reload(); };
            Unloaded += (sender, e) => RecentFilesStore.RemoveChangeListener(storeChanged);
        }

        private void Reload()
        {
            rootItem.Items.Clear();
            foreach (SourceFile file in RecentFilesStore.GetRecentEntries())
            {
                MenuItem item = new MenuItem
                {
                    Header = RecentFilesStore.ShortenPath(file.Path, 60),
                    ToolTip = file.Path,
                    Tag = file.Path,
                    IsEnabled = RecentFilesStore.IsEntryAvailable(file)
                };
                item.Click += OnItemClick;
                rootItem.Items.Add(item);
            }
            rootItem.IsEnabled = rootItem.Items.Count > 0;
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem)?.Tag is string path)
            {
                MenuClick?.Invoke(this, path);
            }
        }
    }
}
