/*
 * The main window's signal tree side window (MainWindow2.CreateTreePanel/UpdateTreePanel): the
 * network's signal controllers with their signal groups. A double-click on an entry brings the
 * network view to the front (the activate callback); the refresh button raises RefreshRequested,
 * which the main window routes to OnPickSignalRequested. Like the conflict window, a user close
 * only hides the panel until ForceClose.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VHelper;

namespace Views
{
    internal sealed class TreePanel : Window
    {
        private readonly Action activate;
        private readonly TreeView tree = new TreeView();
        private EventHandler refreshRequested;
        private VISSIMNetwork network;
        private bool allowClose;

        internal TreePanel(FrameworkElement host, Action activate, NetworkSession session, Window owner)
        {
            this.activate = activate;
            Owner = owner;
            Title = "Signal controllers";
            Width = 300d;
            Height = 480d;
            ShowInTaskbar = false;
            Button refreshButton = new Button { Content = "Refresh", Margin = new Thickness(0d, 0d, 0d, 4d), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8d, 2d, 8d, 2d) };
            refreshButton.Click += delegate { refreshRequested?.Invoke(this, EventArgs.Empty); };
            tree.MouseDoubleClick += OnTreeDoubleClick;
            DockPanel root = new DockPanel { Margin = new Thickness(6d) };
            DockPanel.SetDock(refreshButton, Dock.Top);
            root.Children.Add(refreshButton);
            root.Children.Add(tree);
            Content = root;
            SetNetwork(session?.GetNetwork());
        }

        internal void AddRefreshRequestedHandler(EventHandler handler)
        {
            refreshRequested += handler;
        }

        /// <summary>
        /// Shows the network's signal controllers (ordered by number) with their signal groups; a
        /// null network empties the tree.
        /// </summary>
        public void SetNetwork(VISSIMNetwork value)
        {
            network = value;
            tree.Items.Clear();
            if (network?.SignalControllers == null)
            {
                return;
            }

            foreach (VISSIMSignalController controller in network.SignalControllers.Values.OrderBy(item => item.ID))
            {
                TreeViewItem controllerItem = new TreeViewItem { Header = FormatEntry(controller.ID, controller.Name), Tag = controller };
                foreach (VISSIMSignalGroup group in controller.SignalGroups.Values.OrderBy(item => item.ID))
                {
                    controllerItem.Items.Add(new TreeViewItem { Header = FormatEntry(group.ID, group.Name), Tag = group });
                }

                tree.Items.Add(controllerItem);
            }
        }

        /// <summary>
        /// The same network keeps the tree as it is; another one rebuilds it.
        /// </summary>
        internal void ChangeNetwork(VISSIMNetwork value)
        {
            if (!ReferenceEquals(network, value))
            {
                SetNetwork(value);
            }
        }

        internal void ForceClose()
        {
            allowClose = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!allowClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void OnTreeDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (tree.SelectedItem != null)
            {
                activate?.Invoke();
            }
        }

        private static string FormatEntry(long id, string name)
        {
            return string.IsNullOrWhiteSpace(name) ? id.ToString(CultureInfo.CurrentCulture) : id.ToString(CultureInfo.CurrentCulture) + " " + name;
        }
    }
}
