/*
 * Hosts the main window's menu of recent actions, tracks running calculate-volume, import and
 * export work, reacts to project-file and setting changes, and saves and restores the window's
 * size and position. Startup runs SubscribeDocumentEvents, SubscribeUiEvents and InitializeLayout,
 * which wire changeTracker, NetworkHost and the settings to the handlers here. Later changes come
 * back as events: the current helper file changes, the document loads, a property or setting
 * changes. Closing is refused while an export runs, while CanStartOperation returns true, or while
 * the user declines to save; otherwise project state and window placement are written to settings.
 */
namespace Views
{
    using ActiproSoftware.Windows.Controls.Navigation;
    using ActiproSoftware.Windows.Themes;
    using Clipper2Lib;
    using GeoJSON.Net.Feature;
    using GeoJSON.Net.Geometry;
    using MapUiTools;
    using MapUiTools.Render;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO.Compression;
    using System.Linq;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using OsmSharp;
    using OSM = OsmSharp;

    public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The start-screen check runs before subscribers are notified, and is skipped until
            // startScreenBorder exists, so calls made before the layout is built only raise the
            // event.
            if (propertyName == LocalizedStrings.GetString(1924499750) && startScreenBorder != null)
            {
                this.UpdateStartScreenVisibility();
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region 通用命令
        private void OnSplitButtonClick(object sender, RoutedEventArgs e)
        {
            // If activeMenuEntry holds a callback, the split button runs that action directly and does not
            // open the menu.
            var execute = activeMenuEntry?.Callback;
            if (execute != null)
            {
                execute();
                return;
            }
            this.ShowContextMenu(SplitButton);
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            this.ShowContextMenu(MenuButton);
        }

        private void ShowContextMenu(FrameworkElement a)
        {
            // A new menu is built on every call, so it always shows the current contents of menuEntries,
            // newest state included.
            var f = new ContextMenu
            {
                PlacementTarget = a,
                Placement = PlacementMode.Top
            };
            // With no entries, a single disabled placeholder item is shown so the menu never opens
            // empty.
            if (menuEntries.Count == 0)
            {
                f.Items.Add(new MenuItem { Header = LocalizedStrings.GetString(1924522574), IsEnabled = false });
            }

            foreach (var e in menuEntries)
            {
                // Each item gets its own forwarder holding that entry's callback, so a click runs
                // the matching action and not the last one the loop saw.
                var g = new ActionEventForwarder();
                var h = new MenuItem
                {
                    Header = $"{e.Time.ToString(LocalizedStrings.GetString(1924611048), CultureInfo.CurrentCulture)}{LocalizedStrings.GetString(1924588305)}{e.Name}",
                    Icon = new Image
                    {
                        Source = GetStatusIcon(e.Owner),
                        Width = 14,
                        Height = 14
                    },
                    ToolTip = e.Callback != null ? LocalizedStrings.GetString(1924522724) : null
                };

                g.Callback = e.Callback;
                if (g.Callback != null) h.Click += g.OnClick;
                else h.StaysOpenOnClick = true;
                f.Items.Add(h);
            }

            f.IsOpen = true;
        }

        private void ShowRemainingErrors(string a, int b)
        {
            var c = NetworkHost.GetNetwork2()?.ErrorMessages.Count ?? 0;
            // Only errors beyond the b already reported are announced; for example 5 current
            // errors with b = 3 gives d = 2 and the plural wording, while a count at or below b
            // gives 0 and returns. A missing network counts as 0 errors.
            var d = Math.Max(0, c - b);
            if (d == 0)
            {
                return;
            }

            var f = d == 1 ? LocalizedStrings.GetString(1924522896) : LocalizedStrings.GetString(1924522916);
            this.ShowStatusEntry(string.Format(LocalizedStrings.GetString(1924522893), a, d, f), 8, MessageSeverity.Warning, RunDeferredUpdate);
        }
        #endregion

        /// <summary>
        /// The three busy checks return false while changeTracker is null, so they are usable
        /// before the document model exists.
        /// </summary>
        public bool _IsCalcVolumeBusy => this.changeTracker?.GetLookupTable().ContainsState(TaskKind.VolumeCalculation) ?? false;
        private bool IsImportBusy() => this.changeTracker?.GetLookupTable().ContainsState(TaskKind.ImportedSRIOptimizationInputRunning) ?? false;
        private bool IsExportBusy() => this.changeTracker?.GetLookupTable().ContainsState(TaskKind.Export) ?? false;
        internal DocumentModel GetDocumentModel()
        {
            return changeTracker;
        }

        #region 数据持久化与文件操作
        public VHelper.VHelperFile VHelperFile
        {
            get => this.changeTracker?.GetHelperFile();
            // Unlike the getter, the setter does not check changeTracker for null.
            private set => changeTracker.ChangeHelperFile(value);
        }

        private void OnHelperFileChanged(object sender, EventArgs e)
        {
            var vHelperFile = changeTracker.GetHelperFile();
            // The PropertyChanged subscription moves from the previous helper file to the new one,
            // so edits to a replaced file no longer reach OnViewModelPropertyChanged.
            if (currentHelperFile != null)
            {
                currentHelperFile.PropertyChanged -= this.OnViewModelPropertyChanged;
            }
            currentHelperFile = vHelperFile;
            if (currentHelperFile != null)
            {
                currentHelperFile.PropertyChanged += this.OnViewModelPropertyChanged;
            }
            this.RaisePropertyChanged(LocalizedStrings.GetString(1924399329));
            this.UpdateWindowTitle();
            this.UpdateStartTimeMinimum();
            if (NetworkHost != null)
            {
                // A missing polygon list is replaced with an empty one before it is submitted, so
                // NetworkHost only receives a null shape list when there is no helper file.
                if (vHelperFile != null && vHelperFile.OsmDownloadPolygons == null)
                {
                    vHelperFile.OsmDownloadPolygons = new List<VHelper.OsmDownloadPolygon>();
                }
                NetworkHost.GetUiScheduler().LoadPolygons(vHelperFile?.OsmDownloadPolygons);
            }
        }

        private void OnRefreshRequested2(object sender, EventArgs e)
        {
            // Availability changes can arrive off the UI thread; the title update is then queued
            // on the dispatcher rather than run directly.
            if (Dispatcher.CheckAccess())
            {
                this.UpdateWindowTitle();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(this.UpdateWindowTitle));
            }
        }

        private void OnDocumentLoaded(object sender, EventArgs e)
        {
            this.UpdateWindowTitle();
            this.RaisePropertyChanged(LocalizedStrings.GetString(1924522800));
            this.RaisePropertyChanged(LocalizedStrings.GetString(1924499750));

            this.BuildSummaries();
            // The issue summary is refreshed only once resultsPanel exists.
            if (resultsPanel != null)
            {
                this.UpdateIssueSummary();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LocalizedStrings.GetString(1924413771))
            {
                this.LoadCrossingOsm(null);
                if (HasOpenProject)
                {
                    // The project state is saved only when a project is open.
                    this.SaveProjectState();
                }
            }
            else if (e.PropertyName == LocalizedStrings.GetString(1924456401))
            {
                SignalBrowser.ResetBrowserRows();
                this.UpdateStartTimeMinimum();
                changeTracker.RefreshRoutingStartTimes();
                if (VHelper.Properties.Settings.Default.LinkColorMode == LocalizedStrings.GetString(1924535357) && NetworkHost?.GetNetwork2() != null)
                {
                    // Stop followed by Start restarts refreshTimer, and only in the one link colour mode
                    // and only when a network is loaded.
                    refreshTimer.Stop();
                    refreshTimer.Start();
                }
            }
        }
        
        public string CurrentFilePath { get => this.changeTracker?.GetFilePath(); set => changeTracker.UpdateFilePath(value); }
        #endregion
        
        private void SubscribeDocumentEvents()
        {
            // The network provider and host are set before the handlers below are attached, so no
            // handler can fire against an unset provider.
            NetworkHost.SetNetworkProvider(changeTracker);
            evaluationView.SetHost(this);

            // Events.
            changeTracker.AddPathChangedHandler(OnDocumentLoaded);
            changeTracker.AddFileChangedHandler(OnHelperFileChanged);
            changeTracker.AddAvailabilityChangedHandler(OnRefreshRequested2);
            SubscribeDocumentItemChangedAside();
            changeTracker.GetLookupTable().AddChangedHandler(OnBusyStateChanged);
            // Command states are refreshed once here, because the busy handler only reacts to
            // later changes.
            this.RefreshCommandStates();
        }

        private void SubscribeUiEvents()
        {
            VHelper.Properties.Settings.Default.PropertyChanged += this.OnSettingsPropertyChanged;
            // The settings handler is removed when the window closes, because the settings object
            // outlives the window.
            Closed += UnsubscribeSettingsChanged;

            MainTabs.SelectionChanged += this.HandleTabSelectionChanged;

            NetworkHost.AddStateChanged(HandleRefreshTick);
            NetworkView.AddViewChangedHandler(OnWindowClosed);
            // SaveProjectState runs whenever the polygon drawer's finished polygons (the helper
            // file's list, loaded below) change, rather than here.
            NetworkHost.GetUiScheduler().AddPolygonsChangedHandler(this.SaveProjectState);
            NetworkHost.GetUiScheduler().LoadPolygons(VHelperFile.OsmDownloadPolygons);

            // VHelperFile is dereferenced without a null check, so a helper file must already
            // exist when this runs.
            currentHelperFile = VHelperFile;
            currentHelperFile.PropertyChanged += this.OnViewModelPropertyChanged;
            this.UpdateStartTimeMinimum();
        }

        private void InitializeLayout()
        {
            NetworkView.zoomableCanvas.AddStateChanged(this.HandleRouteSelection);

            AppState.AddChangedHandler(this.OnScheduleUpdate);
            Closed += OnIdleRequested;

            this.UpdateSelectButton();
            this.RestoreWindowPlacement();
            this.UpdateConnectorButton();
            this.SaveRoutingChanges();
        }
        
        private void RestoreWindowBounds()
        {
            try
            {
                var r = VHelper.Properties.Settings.Default.MainRestoreBounds;
                // u is true only for a saved rectangle that differs from the 0,0 1200×800 default.
                // Position is taken from settings only in that case; the default leaves placement
                // to WindowStartupLocation.
                var u = !r.IsEmpty && r != new Rect(0, 0, 1200, 800);
                // Saved bounds under 200×150 are ignored, so only the saved maximized or normal
                // state is applied. For example, bounds of 100,50 900×600 are clamped to the
                // screen and both position and size are applied.
                if (!r.IsEmpty && r.Width >= 200 && r.Height >= 150)
                {
                    r = VHelper.WindowPlacement.ClampToScreen(r);
                    // The state is set to Normal before sizing, so Width and Height apply to the
                    // restored size; the maximized state is applied afterwards.
                    WindowState = WindowState.Normal;
                    if (u)
                    {
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        Left = r.Left;
                        Top = r.Top;
                    }
                    Width = r.Width;
                    Height = r.Height;
                }
                WindowState = VHelper.Properties.Settings.Default.MainWindowState == System.Windows.WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            }
            catch (Exception x)
            {
                // A failure here is logged as a warning and the window keeps its default
                // placement.
                AppUtilities.Log.Warn(x, LocalizedStrings.GetString(1924522798));
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (IsExportBusy())
            {
                e.Cancel = true;
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924522849));
                return;
            }

            // When CanStartOperation returns true, the close is cancelled without a message from
            // this method.
            if (this.CanStartOperation(LocalizedStrings.GetString(1924523152)))
            {
                e.Cancel = true;
                return;
            }

            if (!this.ConfirmSaveBeforeAction(LocalizedStrings.GetString(1924523150)))
            {
                e.Cancel = true;
                return;
            }

            this.SaveProjectState();
            this.SaveWindowPlacement();

            // RestoreBounds holds the normal-state rectangle even when the window is maximized, so
            // the next start can restore both size and state.
            VHelper.Properties.Settings.Default.MainRestoreBounds = RestoreBounds;
            VHelper.Properties.Settings.Default.MainWindowState = WindowState;
            ShutdownHelper.Cleanup();
            // The settings are written last, after cleanup, so every value set above is included.
            VHelper.Properties.Settings.Default.Save();
        }

        protected override void OnClosing(CancelEventArgs a)
        {
            base.OnClosing(a);
            // The item-changed notice with CalcState.Unloaded is raised only when no Closing
            // handler cancelled the close.
            if (!a.Cancel)
            {
                changeTracker.RaiseItemChanged(CalcState.Unloaded, null);
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var context = new NavigationPageClosure();
            context.Owner = this;
            this.UpdateStartScreenVisibility();
            this.UpdateJumpList();
            context.PagePath = GetCommandLineFile();
            if (context.PagePath != null)
            {
                // The command-line file is opened at ApplicationIdle priority, so it runs after
                // the remaining loading work.
                Dispatcher.BeginInvoke(new Action(context.NavigatePage), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }

            context.PaneName = VHelper.WindowPlacement.LoadRegistryValue(LocalizedStrings.GetString(1924508695));
            // Two stored values are mapped to the names of primaryPane and navigationPane. Any name that
            // matches no pane falls back to queueNavigationPane.
            if (context.PaneName == LocalizedStrings.GetString(1924523260))
            {
                context.PaneName = primaryPane.Name;
            }
            if (context.PaneName == LocalizedStrings.GetString(1924523246))
            {
                context.PaneName = navigationPane.Name;
            }
            var i = this.GetNavigationPanes().FirstOrDefault(context.MatchesPane) ?? queueNavigationPane;
            i.IsExpanded = true;
            this.BuildSummaries();

            VolumeSlider.ValueChanged += this.OnVolumeSliderChanged;

            if (VHelper.Properties.Settings.Default.CheckUpdateStartUp)
            {
                // Only runs when the CheckUpdateStartUp setting is on.
                this.RefreshDrawingsAsync(false);
            }
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            // File statuses are updated once the content has first been rendered.
            this.UpdateFileStatuses();
        }
    }
}
