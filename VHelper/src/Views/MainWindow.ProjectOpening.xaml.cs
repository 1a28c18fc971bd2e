/*
 * Runs the main window's project workflow: opening, reloading and closing model projects, reacting
 * to map and browser selections, and accepting dropped files. Long operations go through
 * StartBusyOperation, which refuses to start while another operation is running, asks whether to
 * save, shows the busy state and queues the work on the dispatcher. OpenNetworkFile loads a
 * network under a progress dialog and rolls back to the previous project when loading fails. Route
 * building opens a measurement window whose selections feed back into the map highlighting. Drag
 * and drop uses ClassifyDrop for both the overlay preview and the final drop, so both always
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Views
{
    public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, System.ComponentModel.INotifyPropertyChanged
    {
        private void OnLoadTravelTimesClick(object sender, RoutedEventArgs e)
        {
            // The context carries the network into the GetTravelTimes delegate used by SelectMany
            // below.
            NetworkContext context = new NetworkContext();
            context.Network = NetworkHost.GetNetwork2();
            if (context.Network == null)
            {
                return;
            }

            // The selected sequence is split on spaces. Each token is mapped to a nullable long,
            // kept only if the filter accepts it, and unwrapped to long, so only accepted tokens
            // become indices.
            var selectedInputText = VHelperFile.GetSelectedGeneralPurposePathSequence();
            var selectedInputIndices = selectedInputText
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(new Func<string, long?>(DelegateCache.Instance.ReturnArgument))
                .Where(new Func<long?, bool>(DelegateCache.Instance.ReturnArgument))
                .Select(new Func<long?, long>(DelegateCache.Instance.ToId))
                .ToList();

            if (selectedInputIndices.Count == 0)
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924511473));
                return;
            }

            // Every index can contribute several measurements. SelectMany flattens them in index
            // order, and each measurement is then reduced to one long value.
            var contributionTimes = selectedInputIndices
                .SelectMany(new Func<long, IEnumerable<VHelper.TravelTimeMeasurement>>(context.GetTravelTimes))
                .Select(new Func<VHelper.TravelTimeMeasurement, long>(DelegateCache.Instance.GetNumber))
                .ToList();

            if (contributionTimes.Count == 0)
            {
                ShowStatusMessage(LocalizedStrings.GetString(1924511295), 4);
                return;
            }

            // The values are joined with a localized separator, so three values produce one string
            // with two separators. A failed clipboard write stops here with a status message
            // instead of a count.
            if (!ClipboardHelper.TrySetClipboardText(string.Join(LocalizedStrings.GetString(1924540373), contributionTimes)))
            {
                ShowStatusMessage(LocalizedStrings.GetString(1924403461), 4);
                return;
            }

            // The second format argument is empty for exactly one value and a localized suffix
            // otherwise. For example, 1 value gives no suffix and 3 values add it.
            ShowStatusMessage(string.Format(LocalizedStrings.GetString(1924511332), contributionTimes.Count, contributionTimes.Count == 1 ? string.Empty : LocalizedStrings.GetString(1924535211)), 4);
        }

        private void OnBrowseDtaClick(object sender, RoutedEventArgs e)
        {
            var model = NetworkHost.GetNetwork2();
            if (model == null)
            {
                return;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = LocalizedStrings.GetString(1924511639),
                RestoreDirectory = true,
                Filter = LocalizedStrings.GetString(1924511735),
                Multiselect = false,
                DefaultExt = LocalizedStrings.GetString(1924511693)
            };
            var view = openFileDialog.ShowDialog(this);
            if (view != true)
            {
                return;
            }
            try
            {
                // A parse failure throws into the catch below before the model is touched, so the
                // current path dictionary is only replaced by a complete parse.
                var text = NetworkFileParser.ParseRouteFile(openFileDialog.FileName);
                model.DTAPathDict = text.Paths;
                // Highlights belong to the dictionary that was just replaced, so they are cleared.
                model.HighlightDTAPathIDs.Clear();
                // When the click came from a browser control, that control switches mode.
                // Otherwise the first non-null of SignalBrowser and NetworkBrowser does.
                var browser = sender as NetworkBrowserControl;
                (browser ?? SignalBrowser ?? NetworkBrowser).SwitchMode(NetworkObjectKind.DTAPaths);
                ShowStatusMessage(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924511542), text.Paths.Count, text.Paths.Count == 1 ? string.Empty : LocalizedStrings.GetString(1924535211)), 4);
            }
            catch (Exception err)
            {
                MessageDialogs.ShowError(this, err.Message);
            }
        }

        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            RefreshNetworkView();
        }

        private void OnRunSimulationClick(object sender, RoutedEventArgs e)
        {
            NetworkCheckClosure context = new NetworkCheckClosure();
            context.Owner = this;
            context.Network = NetworkHost.GetNetwork2();
            var mapElement = NetworkBrowser.GetApplyTarget();
            // Building needs both the network and NetworkBrowser's element. When either is missing, an info
            // message is shown and nothing else happens.
            if (context.Network == null || mapElement == null)
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924511510));
                return;
            }
            // Building only proceeds when IsNetworkReady reports false. If it reports true, the
            // user must confirm, the save must succeed, and the check must then report false, or
            // the handler returns.
            if (changeTracker.IsNetworkReady())
            {
                var result = MessageDialogs.ConfirmYesNo(this, LocalizedStrings.GetString(1924511580) + Path.GetFileName(CurrentFilePath) + LocalizedStrings.GetString(1924511914) + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924511886));
                if (!result)
                {
                    return;
                }

                if (!SaveCurrentProject() || changeTracker.IsNetworkReady())
                {
                    return;
                }
            }
            context.FilePath = CurrentFilePath;
            try
            {
                var executable = new RouteBuilder();
                // measurementRoutes receives the new results before any old window is closed. OnRunWindowClosed
                // clears measurementRoutes only when measurementRoutes is the same object as the closing window's results,
                // so the old window cannot clear the new results.
                measurementRoutes = executable.Build(context.Network, mapElement, new RouteOptions
                {
                    RouteValuesAreVolumes = NetworkBrowser.IsFirstFilterChecked()
                });
                RefreshNetworkView();
                // Closing the old window raises Closed, which unhooks its handlers and sets
                // runWindow to null before the new window is assigned.
                if (runWindow != null)
                {
                    runWindow.Close();
                }
                // The context's IsNetworkReady delegate lets the window query the tracker later
                // through this closure.
                runWindow = new MeasurementsWindow(measurementRoutes, context.FilePath, new Func<bool>(context.IsNetworkReady)) { Owner = this };
                runWindow.AddItemSelectedHandler(OnRunProgress);
                runWindow.Closed += OnRunWindowClosed;
                runWindow.Show();
            }
            catch (Exception err)
            {
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924511981) + Environment.NewLine + Environment.NewLine + err.Message);
            }
        }

        private void OnRunProgress(object sender, StatusEventArgs e)
        {
            // Measurement reports without a link cannot be located on the map, so they are
            // ignored.
            if (e == null || e.GetReport() == null || e.GetReport().Link == null)
            {
                return;
            }
            ShowNetworkView();
            // The view is fitted to the report's area before the link is highlighted, so the
            // highlight shows up inside the new view.
            ShowBoundingBoxArea(e.GetReport().Link.GetExtent());
            HighlightSelectedItem(e.GetReport().Link);
        }

        private void OnRunWindowClosed(object sender, EventArgs e)
        {
            var measurementsWindow = sender as MeasurementsWindow;
            if (measurementsWindow != null)
            {
                // Both subscriptions are removed, so a closed window keeps no handler pointing
                // back at this window.
                measurementsWindow.RemoveItemSelectedHandler(OnRunProgress);
                measurementsWindow.Closed -= OnRunWindowClosed;
            }
            // runWindow is cleared only when it is the closing window. When a replacement window
            // is already assigned, it is kept.
            if (runWindow == measurementsWindow)
            {
                runWindow = null;
            }
            // measurementRoutes is released, and the view refreshed, only when measurementRoutes still holds this window's
            // results.
            if (measurementsWindow == null || !ReferenceEquals(measurementRoutes, measurementsWindow.GetResults()))
            {
                return;
            }
            measurementRoutes = null;
            if (NetworkHost.GetNetwork2() != null)
            {
                RefreshNetworkView();
            }
        }

        private void OnCorridorZoneSelected(object sender, ItemEventArgs3 e)
        {
            VHelper.CorridorODZoneBrowserRow corridorOdZoneBrowserRow;
            if (!HasOpenProject || (corridorOdZoneBrowserRow = e?.Item as VHelper.CorridorODZoneBrowserRow) == null)
            {
                return;
            }
            // corridorAnalysisWindow may be null, in which case no corridor is selected.
            ShowCorridorWindowOnPanel(null);
            corridorAnalysisWindow?.SelectCorridorById(corridorOdZoneBrowserRow.CorridorID, corridorOdZoneBrowserRow.ZoneID);
        }

        private void OnRoadItemSelected(object sender, ItemEventArgs3 e)
        {
            VHelper.VISSIMNetwork v3Network;
            if ((v3Network = NetworkHost.GetNetwork2()) == null || e == null || e.Item == null)
            {
                return;
            }
            // The sending browser's editor supplies an optional delegate that maps the item to a
            // location target. A missing delegate or a null result ends the handler.
            var locationTarget = NetworkBrowserControl.GetEditor(e.GetSender()).SampleFactory?.Invoke(v3Network, e.Item);
            if (locationTarget == null)
            {
                return;
            }
            // Targets without HasTime are placed by zone first and by position only when there is
            // no zone. The item is highlighted only when HasValue is set.
            if (!locationTarget.HasTime)
            {
                ShowNetworkView();
                if (locationTarget.Zone != null)
                {
                    ShowBoundingBoxArea(locationTarget.Zone);
                }
                else if (locationTarget.Position.HasValue)
                {
                    CenterViewAt(locationTarget.Position.Value);
                }
                if (locationTarget.HasValue)
                {
                    HighlightSelectedItem(e.Item);
                }
            }
            else
            {
                // Time-based targets use Time as a road key. Roads that are missing or have an
                // empty polyline are skipped before the view changes.
                if (!v3Network.TryGetRoad(locationTarget.Time, out var link) || link.GetPolyline() == null || link.GetPolyline().Count == 0)
                {
                    return;
                }
                ShowNetworkView();
                // The distance is clamped to the link, so on a link of length 100 a value of 120
                // becomes 100 and -5 becomes 0.
                var value = Math.Max(0.0, Math.Min(locationTarget.Value, link.Length));
                CenterViewAt(link.GetPointAtDistance(value));
                HighlightSelectedItem(e.Item);
            }
        }

        private void HighlightSelectedItem(object item)
        {
            // Roads are highlighted through the visual builder's result. Other items are matched
            // against the existing hit-test visuals.
            if (item is RoadRef roadRef)
            {
                NetworkHost.SetOverlayVisual(null);
                HighlightRoadAside(roadRef);
                return;
            }
            // Matching uses each visual's local Tag value compared by reference. Visuals without a
            // local Tag return UnsetValue and never match.
            foreach (var visual in from Visual visual in NetworkHost.hitTester.GetContentVisual().Children
                     let tagValue = visual.ReadLocalValue(FrameworkElement.TagProperty)
                     where tagValue == item
                     select visual)
            {
                // The overlay is cleared before the highlight is applied, and the loop stops at
                // the first match.
                NetworkHost.SetOverlayVisual(null);
                NetworkHost.hitTester.ReleaseVisual(visual as DrawingVisual);
                break;
            }
        }

        private void OnSelectFileCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The project dialog supplies the path. Null means cancel, and OpenFileIfCurrent
            // receives the chosen path when the operation completes.
            StartBusyOperation(LocalizedStrings.GetString(1924511795), ShowOpenProjectDialog, false, OpenFileIfCurrent);
        }

        private void OnClearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            StartBusyOperation(LocalizedStrings.GetString(1924511766), DelegateCache.Instance.PickNetworkFile, false, null);
        }

        /// <summary>
        /// Checks run in this order: an already running operation, the save prompt, then path
        /// selection. Each can stop the operation before the busy indicator appears.
        /// </summary>
        private void StartBusyOperation(string operation, Func<string> getPath, bool showNetworkView, Action<string> onCompleted)
        {
            BusyContext context = new BusyContext();
            context.Owner = this;
            context.Callback = onCompleted;
            // CanStartOperation returns true when another operation is already running, and it has
            // shown its own message by then.
            if (CanStartOperation(operation))
            {
                return;
            }
            if (!ConfirmSaveBeforeAction(operation))
            {
                return;
            }
            context.Message = getPath();
            if (context.Message == null)
            {
                return;
            }
            if (showNetworkView)
            {
                ShowNetworkView();
            }
            LoadingIndicator.IsBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // The work is queued at ContextIdle, below render priority, so the busy indicator and
            // wait cursor are drawn before it runs.
            Dispatcher.BeginInvoke(new Action(context.ShowAndNotify), DispatcherPriority.ContextIdle);
        }

        private bool ValidateNetworkFile(VHelper.VISSIMNetwork network, string path)
        {
            List<OptionEntry> messages = new List<OptionEntry>();
            // Messages are collected during the save and shown afterwards whatever the result, and
            // the save result is returned unchanged.
            bool flag = VHelperFileLoader.SaveNetworkWithRollback(path, network, this.VHelperFile, messages);
            ShowLoadMessages(messages);
            return flag;
        }

        private static void ShowLoadMessages(IEnumerable<OptionEntry> entries)
        {
            // Each entry gets its own modal box, with a warning icon when isEnabled is set and an
            // information icon otherwise.
            foreach (OptionEntry entry in entries)
                MessageDialogs.ShowMessage(null, entry.name, MessageBoxButton.OK, entry.isEnabled ? MessageBoxImage.Warning : MessageBoxImage.Information, MessageBoxResult.None);
        }

        private void FlushSession()
        {
            this.changeTracker.GetCache().ClearAfterReload();
        }

        internal void OpenNetworkFile(string path)
        {
            DialogContext context = new DialogContext();
            context.Owner = this;
            context.FilePath = path;
            context.Error = null;
            context.IsLoading = false;
            context.IsLoaded = false;
            context.Loaded = false;
            context.PreviousFile = null;
            // The current project path and name are captured before loading, so they can be
            // restored or named if the load fails.
            string relativePath = this.HasOpenProject ? this.CurrentFilePath : null;
            string fileName = relativePath != null ? Path.GetFileName(relativePath) : null;
            // The scope from AddJob is disposed after the load attempt on every path, including
            // failures.
            using (this.changeTracker.GetLookupTable().AddJob(TaskKind.Loading, LocalizedStrings.GetString(1924511755) + Path.GetFileName(context.FilePath), false))
            {
                try
                {
                    // Any busy indicator or wait cursor left by StartBusyOperation is cleared
                    // before the progress dialog appears.
                    this.LoadingIndicator.IsBusy = false;
                    Mouse.OverrideCursor = null;
                    // The dialog is owned by the first open window accepted by the context's test,
                    // or by this window when none is accepted.
                    Window window = Application.Current.Windows.OfType<Window>().FirstOrDefault(new Func<Window, bool>(context.IsTargetWindow)) ?? this;
                    // A false result leaves no exception. Only a status message is shown, and it
                    // names the previous project when one was open.
                    if (!ProgressDialog.RunWithTaskProgress<VHelper.VISSIMNetwork>(window, LocalizedStrings.GetString(1924511864), Path.GetFileName(context.FilePath), LocalizedStrings.GetString(1924511839), new Func<Action<string>, VHelper.VISSIMNetwork>(context.LoadNetwork), new Func<VHelper.VISSIMNetwork, Action<string>, Task>(context.LoadNetworkAsync)))
                    {
                        this.ShowStatusMessage(LocalizedStrings.GetString(1924512144) + Path.GetFileName(context.FilePath) + (fileName != null ? LocalizedStrings.GetString(1924560001) + fileName + LocalizedStrings.GetString(1924512137) : LocalizedStrings.GetString(1924545334)), 4);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is kept so the error dialog can be shown after the scope
                    // closes. The flags set during loading decide which recovery steps run.
                    context.Error = ex;
                    DiagnosticLog.Error(ex, LocalizedStrings.GetString(1924512231) + context.FilePath);
                    // The tracker is refreshed when loading had started but not finished and a
                    // project had been open before.
                    if (context.IsLoading && !context.IsLoaded && fileName != null)
                    {
                        try
                        {
                            this.changeTracker.RaiseRefreshed();
                        }
                        catch (Exception ex2)
                        {
                            DiagnosticLog.Error(ex2, LocalizedStrings.GetString(1924512216) + context.FilePath);
                        }
                    }

                    // IsLoaded without Loaded means the window's state was already switched. The
                    // previous path and file are restored, and the output settings are reloaded
                    // only when a previous file exists, because RefreshOutputSettings dereferences
                    // it.
                    if (context.IsLoaded && !context.Loaded)
                    {
                        try
                        {
                            this.CurrentFilePath = relativePath;
                            this.VHelperFile = context.PreviousFile;
                            if (context.PreviousFile != null)
                            {
                                this.ReloadOutputSettings();
                                this.afqf();
                            }
                        }
                        catch (Exception ex3)
                        {
                            // Each recovery step has its own try, so a failure there is logged and
                            // does not hide the original exception.
                            DiagnosticLog.Error(ex3, LocalizedStrings.GetString(1924512011) + context.FilePath);
                        }
                    }
                }
                finally
                {
                    // Routes, cursor and busy indicator are reset on every path, successful or
                    // not.
                    this.NetworkBrowser.ClearRoutes();
                    Mouse.OverrideCursor = null;
                    this.LoadingIndicator.IsBusy = false;
                }
            }

            if (context.Error != null)
            {
                ErrorContext errorContext = new ErrorContext();
                errorContext.Dialog = context;
                // The message names the previous project only when loading had not reached the
                // loaded state and a project had been open.
                errorContext.Message = LocalizedStrings.GetString(1924631375) + Path.GetFileName(errorContext.Dialog.FilePath) + LocalizedStrings.GetString(1924545334) + (!errorContext.Dialog.IsLoaded && fileName != null ? LocalizedStrings.GetString(1924540373) + fileName + LocalizedStrings.GetString(1924512137) : string.Empty);
                // The dialog is deferred to ApplicationIdle, so it appears after the cleanup above
                // has been processed.
                this.Dispatcher.BeginInvoke(new Action(errorContext.ShowFileDialog), DispatcherPriority.ApplicationIdle);
            }
        }

        private bool CanStartOperation(string operation)
        {
            // A non-null result is the operation already running. Its name and the requested
            // operation are put into one message, and true tells callers to stop.
            var runningOperation = this.changeTracker.GetLookupTable().GetLastJob();
            if (runningOperation == null)
                return false;
            MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924512422) + runningOperation.GetName() + LocalizedStrings.GetString(1924512414) + operation + LocalizedStrings.GetString(1924545334));
            return true;
        }

        private void OpenRecentFile(string path)
        {
            FileContext context = new FileContext();
            context.Text = path;
            if (this.CanStartOperation(LocalizedStrings.GetString(1924511766)))
                return;
            // Existing files go through the normal busy-operation path. Missing files only offer
            // to remove the entry, and nothing is opened.
            if (File.Exists(context.Text))
            {
                this.StartBusyOperation(LocalizedStrings.GetString(1924511766), new Func<string>(context.GetText), false, null);
            }
            else
            {
                if (!MessageDialogs.ConfirmYesNo(this, Path.GetFileName(context.Text) + LocalizedStrings.GetString(1924512484) + Environment.NewLine + context.Text + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924512466)))
                    return;
                RecentFilesStore.RemovePath(context.Text);
            }
        }

        private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Clicks and opens bubbling from submenu items arrive with a different OriginalSource.
            // Ignoring them keeps the menu from being rebuilt while it is in use.
            if (e.OriginalSource != menuItem)
                return;
            menuItem.Items.Clear();
            List<SourceFile> source = RecentFilesStore.GetRecentEntries();
            // The first group is not limited in size. The second group is cut to 12 entries.
            List<SourceFile> list = source.Where(new Func<SourceFile, bool>(DelegateCache.Instance.ReturnArgument)).ToList();
            List<SourceFile> recentList = source.Where(new Func<SourceFile, bool>(DelegateCache.Instance.IsAnySelected)).Take(12).ToList();
            int count = 0;
            // Numbering continues across both groups, so with 3 entries in the first group the
            // second group starts at 4.
            foreach (SourceFile entry in list)
                menuItem.Items.Add(this.CreateRecentFileMenuItem(entry, count++));
            // The separator is added only when both groups have items.
            if (list.Count > 0 && recentList.Count > 0)
                menuItem.Items.Add(new Separator());
            foreach (SourceFile entry in recentList)
                menuItem.Items.Add(this.CreateRecentFileMenuItem(entry, count++));
            if (source.Count == 0)
                menuItem.Items.Add(new MenuItem() { Header = LocalizedStrings.GetString(1924512294), IsEnabled = false });
            menuItem.Items.Add(new Separator());
            MenuItem menuItem1 = new MenuItem();
            menuItem1.Header = LocalizedStrings.GetString(1924512284);
            // The total count appears only when some entries were left out. For example, 20
            // entries with 15 shown gives "20" plus the suffix.
            menuItem1.InputGestureText = source.Count <= count ? string.Empty : source.Count.ToString() + LocalizedStrings.GetString(1924512355);
            menuItem1.ToolTip = LocalizedStrings.GetString(1924512337);
            menuItem1.Click += new RoutedEventHandler(this.HandleSaveCommand);
            menuItem.Items.Add(menuItem1);
            // The work-directory command is added only to the main recent-files menu, not to other
            // menus built by this handler.
            if (menuItem == this.RecentFilesMenu)
                menuItem.Items.Add(new MenuItem() { Header = LocalizedStrings.GetString(1924512696), Command = VHelper.VHelperCommands.OpenWorkDirectoryCommand });
            MenuItem menuItem2 = new MenuItem()
            {
                Header = LocalizedStrings.GetString(1924512647),
                IsEnabled = source.Any(new Func<SourceFile, bool>(DelegateCache.Instance.IsClearable))
            };
            menuItem2.Click += new RoutedEventHandler(this.OnClearRecentClick);
            menuItem.Items.Add(menuItem2);
        }

        internal void ShowPathPicker()
        {
            // The picker opens files through OpenRecentFile, so it gets the same running-operation
            // check and missing-file handling as the menu.
            RecentFilesWindow recentFilesWindow = new RecentFilesWindow(new Action<string>(OpenRecentFile));
            recentFilesWindow.Owner = this;
            recentFilesWindow.ShowDialog();
        }

        private MenuItem CreateRecentFileMenuItem(SourceFile entry, int index)
        {
            OpenPageClosure closure = new OpenPageClosure();
            closure.Owner = this;
            closure.PagePath = entry.Path;
            bool isFolderExisted = RecentFilesStore.IsEntryAvailable(entry);
            // Zero-based indices 0 to 8 get the localized prefix before numbers 1 to 9. From index
            // 9 the plain invariant number is used, so index 9 shows "10".
            string str = index < 9 ? LocalizedStrings.GetString(1924459530) + (index + 1).ToString() : (index + 1).ToString(CultureInfo.InvariantCulture);
            MenuItem menuItem = new MenuItem();
            // In the file name, the same localized string used as the number prefix is replaced
            // with another one.
            menuItem.Header = str + LocalizedStrings.GetString(1924588305) + Path.GetFileName(closure.PagePath).Replace(LocalizedStrings.GetString(1924459530), LocalizedStrings.GetString(1924482190));
            // Available entries show their folder shortened to 60 characters. Unavailable ones
            // show a localized marker, a grey foreground and an extra tooltip line.
            menuItem.InputGestureText = isFolderExisted ? RecentFilesStore.ShortenPath(entry.Folder, 60) : LocalizedStrings.GetString(1924655717);
            menuItem.ToolTip = isFolderExisted ? closure.PagePath : closure.PagePath + Environment.NewLine + LocalizedStrings.GetString(1924512746);
            if (!isFolderExisted)
                menuItem.Foreground = Brushes.Gray;
            if (entry.IsLocked())
                menuItem.Icon = new Image()
                {
                    Width = 14.0,
                    Height = 14.0,
                    Source = (ImageSource)this.FindResource(LocalizedStrings.GetString(1924512551)),
                    ToolTip = LocalizedStrings.GetString(1924512533)
                };
            // Each item has its own closure, so the click opens the path captured for that entry.
            menuItem.Click += new RoutedEventHandler(closure.OpenPage);
            return menuItem;
        }

        private void OnClearRecentClick(object sender, RoutedEventArgs e)
        {
            // The confirmation states how many entries pass the ToIdentifier test.
            int count = RecentFilesStore.GetRecentEntries().Count(new Func<SourceFile, bool>(DelegateCache.Instance.ToIdentifier));
            if (MessageDialogs.ConfirmYesNo(this, LocalizedStrings.GetString(1924512536) + count.ToString() + LocalizedStrings.GetString(1924512627) + Environment.NewLine + LocalizedStrings.GetString(1924512622)))
            {
                RecentFilesStore.ClearCaches();
            }
        }

        /// <summary>
        /// Returns every panel, selection and counter to the no-project state. Each panel's network
        /// or project is set to null, and the tick and count are set to zero.
        /// </summary>
        private void ResetProjectView()
        {
            this.NetworkHost.GetUiScheduler().CancelDrawing();
            this.afqc();
            this.NetworkView.SetSynchroNetwork(null);
            this.resultsPanel.SetPrimaryData(null);
            this.resultsPanel.SetSecondaryData(null);
            this.resultsPanel.UpdateActionButtons(false, false, false, false, false);
            this.DetailsGrid.DataContext = null;
            this.RefreshNetworkSummary();
            this.NetworkBrowser.GetInfoPanel().ClearSelection();
            this.RouteGrid.DataContext = null;
            this.DetailText.Text = string.Empty;
            this.detailsButton.IsEnabled = false;
            AppState.SetTick(0L);
            AppState.SetCount(0);
            this.NetworkBrowser.LoadNetwork(null, null);
            this.SignalBrowser.LoadNetwork(null, null);
            this.evaluationView.LoadProject(null, null, null);
            this.TrafficHost.SetNetwork(null);
            this.lastCrossingOsmPath = null;
            this.ResetNetworkSelection();
        }

        /// <summary>
        /// Reads CurrentFilePath and VHelperFile, so both must already hold the new project's
        /// values before this is called.
        /// </summary>
        private void LoadProjectView(VHelper.VISSIMNetwork network)
        {
            this.afqc();
            this.ClearIssuePanel();
            this.RefreshIssuePanel();
            this.DetailsGrid.DataContext = network.VISSIMSimuSetting;
            this.RefreshNetworkSummary();
            this.NetworkBrowser.LoadNetwork(network, null);
            this.SignalBrowser.LoadNetwork(network, this.VHelperFile);
            this.evaluationView.LoadProject(network, this.CurrentFilePath, this.VHelperFile);
            this.TrafficHost.SetNetwork(network);
            this.lastCrossingOsmPath = null;
            this.RefreshNodePane();
            this.SaveNetworkAndRefresh();
            this.ResetNetworkSelection();
        }

        private void ResetEngineState()
        {
            // Both flags are turned off together before the host and drawings are cleared.
            AppState.DebugMode = AppState.Verbose = false;
            this.NetworkHost.ResetAll();
            this.networkSelection.ClearAll();
            this.ClearVolumeDrawings();
            this.ClearQueueZones();
            this.RaisePropertyChanged(LocalizedStrings.GetString(1924510638));
        }

        private void RefreshOutputSettings()
        {
            // Dereferences VHelperFile, so this must not be called while no project file is set.
            this.OutputPathBox.Text = this.VHelperFile.OutputLayoutPath;
            this.RemoveResultsCheck.IsChecked = this.VHelperFile.RemoveRunResults;
        }

        private void ReloadOutputSettings()
        {
            this.RefreshOutputSettings();
        }

        private DropKind ClassifyDrop(DragEventArgs e, out string[] files, out string message, out string title)
        {
            // Only file-list drops are classified. Any other data gives None.
            files = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
            message = title = null;
            if (files == null || files.Length == 0)
                return DropKind.None;
            // Project files are checked first and are accepted even without an open project. In
            // that case the detail title is null.
            string path = null;
            GetDroppedFileAside(e, ref path);
            if (path != null)
            {
                message = LocalizedStrings.GetString(1924512897) + Path.GetFileName(path);
                title = HasOpenProject ? LocalizedStrings.GetString(1924513021) : null;
                return DropKind.Project;
            }
            // Every file is reduced to one key. After Distinct, a single key means all dropped
            // files share a type.
            List<string> list = files.Select(new Func<string, string>(DelegateCache.Instance.GetExtensionKey)).Distinct().ToList();
            var displayName = files.Length != 1 ? files.Length.ToString() + LocalizedStrings.GetString(1924410683) : Path.GetFileName(files[0]);
            DropKind kind;
            // Mixed keys, or a single key that is neither recognized one, end as Unsupported. The
            // message depends on whether every key passes IsAcceptedDropKey.
            if (list.Count == 1 && Equals(list[0], LocalizedStrings.GetString(1924543710)))
            {
                kind = DropKind.Network;
                message = LocalizedStrings.GetString(1924512990) + (files.Length != 1 ? files.Length.ToString() + LocalizedStrings.GetString(1924512820) : displayName);
                title = LocalizedStrings.GetString(1924512800);
            }
            else if (list.Count == 1 && Equals(list[0], LocalizedStrings.GetString(1924403501)))
            {
                kind = DropKind.Evaluation;
                message = LocalizedStrings.GetString(1924512837) + (files.Length != 1 ? files.Length.ToString() + LocalizedStrings.GetString(1924513201) : displayName);
                title = LocalizedStrings.GetString(1924513198);
            }
            else
            {
                message = list.All(new Func<string, bool>(DelegateCache.Instance.IsAcceptedDropKey)) ? LocalizedStrings.GetString(1924513057) : LocalizedStrings.GetString(1924513257) + (files.Length == 1 ? displayName : LocalizedStrings.GetString(1924513219)) + LocalizedStrings.GetString(1924513085);
                title = LocalizedStrings.GetString(1924513033);
                return DropKind.Unsupported;
            }
            // Network and evaluation files need an open project. Without one they become
            // Unsupported with an explanatory title.
            if (!this.HasOpenProject)
            {
                message = LocalizedStrings.GetString(1924513443);
                title = LocalizedStrings.GetString(1924513421) + (kind == DropKind.Network ? LocalizedStrings.GetString(1924485934) : LocalizedStrings.GetString(1924513528)) + LocalizedStrings.GetString(1924513512);
                return DropKind.Unsupported;
            }
            return kind;
        }

        private bool IsWindowDisabled()
        {
            // Uses the Win32 enabled state of the window handle, which is false while a modal
            // dialog has disabled this window.
            return !IsWindowEnabled(new WindowInteropHelper(this).Handle);
        }

        private void OnWindowDragOver(object sender, DragEventArgs e)
        {
            // The file list is ignored here. Only the kind and texts decide what the overlay
            // shows.
            DropKind kind = this.ClassifyDrop(e, out string[] _, out string message, out string title);
            if (kind == DropKind.None)
            {
                this.DropOverlay.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (this.IsWindowDisabled())
                {
                    this.DropOverlay.Visibility = Visibility.Collapsed;
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
                else
                {
                    // A drop is accepted only when the kind is supported and no operation is
                    // running, which the overlay shows with the Copy effect and a colour.
                    bool flag = kind != DropKind.Unsupported && this.changeTracker.GetLookupTable().GetLastJob() == null;
                    e.Effects = flag ? DragDropEffects.Copy : DragDropEffects.None;
                    this.DropTitleText.Text = message;
                    this.DropDetailText.Text = title ?? string.Empty;
                    this.DropDetailText.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
                    Color color = flag ? Color.FromRgb(18, 102, 179) : Color.FromRgb(75, 85, 99);
                    this.DropHighlight.Background = new SolidColorBrush(color);
                    this.DropOverlay.BorderBrush = new SolidColorBrush(color);
                    // The background reuses the border colour with alpha 38 of 255, about 15%
                    // opacity.
                    this.DropOverlay.Background = new SolidColorBrush(Color.FromArgb(38, color.R, color.G, color.B));
                    this.DropOverlay.Visibility = Visibility.Visible;
                    e.Handled = true;
                }
            }
        }

        private void OnWindowDragLeave(object sender, DragEventArgs e)
        {
            this.DropOverlay.Visibility = Visibility.Collapsed;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            DropContext context = new DropContext();
            context.Owner = this;
            this.DropOverlay.Visibility = Visibility.Collapsed;
            // The drop is classified again, so the decision matches the preview shown during
            // drag-over.
            context.Kind = this.ClassifyDrop(e, out context.Files, out string _, out string _);
            if (context.Kind == DropKind.None)
                return;
            e.Handled = true;
            // Rejected drops are still marked handled but do nothing, because the overlay has
            // already shown why they were refused.
            if (context.Kind == DropKind.Unsupported || this.changeTracker.GetLookupTable().GetLastJob() != null || this.IsWindowDisabled())
                return;
            // Handling is queued at Background priority, so it runs after the drop event has
            // returned.
            this.Dispatcher.BeginInvoke(new Action(context.HandleDrop), DispatcherPriority.Background);
        }

        private void AddDroppedFiles(IEnumerable<string> files)
        {
            List<string> stringList = new List<string>();
            bool flag = false;
            foreach (string file in files)
            {
                // The type comes from each file's header, not its extension. A null kind puts the
                // file on the unsupported list.
                SimulationAsset? assetKind = EvaluationView.ReadKindFromHeader(file);
                if (!assetKind.HasValue)
                {
                    stringList.Add(Path.GetFileName(file));
                }
                else
                {
                    // The evaluation tab is selected and the panes collapsed only once, on the
                    // first recognized file.
                    if (!flag)
                    {
                        this.PanelTabs.SelectedItem = this.evaluationTab;
                        this.SetPanesExpanded(false);
                        flag = true;
                    }
                    this.evaluationView.OpenFile(file, assetKind.Value);
                }
            }
            if (stringList.Count <= 0)
                return;
            // One info box reports all skipped files. A single file is named in the sentence,
            // while several get a generic sentence followed by the list of names.
            MessageDialogs.ShowInfo(this, (stringList.Count == 1 ? stringList[0] + LocalizedStrings.GetString(1924513319) : LocalizedStrings.GetString(1924513485)) + LocalizedStrings.GetString(1924513301) + Environment.NewLine + Environment.NewLine + (stringList.Count == 1 ? string.Empty : string.Join(Environment.NewLine, stringList) + Environment.NewLine + Environment.NewLine) + LocalizedStrings.GetString(1924513406));
        }
    }
}
