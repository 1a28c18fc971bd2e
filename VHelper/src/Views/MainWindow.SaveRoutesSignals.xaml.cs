/*
 * Handles saving, copying and version checks for a network project, bulk route-decision
 * replacement, map-driven field filling, and signal timing display and import for the main window.
 * Saving goes through SaveProjectAs or SaveNetworkInPlace, which write the network file through
 * ProjectSaver and then call SaveProjectSettings to write the VHelperFile settings.
 * StoreViewSettings is the callback that copies the current view state into VHelperFile during
 * that save. Signal timing uses a debounce: selection changes restart signalTimer, and the tick
 * handler loads the timing and records the shown controller in pendingObjectId. ClearControllerTimings resets
 * pendingObjectId so a reload is not skipped. The Synchro path is stored relative to the project file, so
 * ReloadSynchroNetwork needs CurrentFilePath set before it can resolve it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2 : Window, IMainView, AnalysisContext, IFreewayCommands, INotifyPropertyChanged
	{
        /// <summary>
        /// Returns true only when a save actually ran. Same-path saves go through
        /// SaveNetworkInPlace. A save with a version entry to the same path is refused, because
        /// converting to a version would overwrite the source. Saves to a different path write the
        /// network and then carry the project settings to the new location.
        /// </summary>
        private bool SaveProjectAs(VISSIMNetwork network, string sourcePath, string targetPath, VissimXmlUpgrader.VersionEntry version)
        {
            bool flag = string.IsNullOrEmpty(sourcePath);
            if (flag)
            {
                MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924404506));
                return false;
            }
            else
            {
                bool flag2 = !MessageDialogs.EnsureNetworkLoaded(this, network);
                if (!flag2)
                {
                    // A non-null version marks a version conversion, so it needs a distinct
                    // target. The check runs before the in-place branch so a conversion never
                    // falls through to SaveNetworkInPlace.
                    if (version != null && NetworkSession.IsSamePath(sourcePath, targetPath))
                    {
                        MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924500967));
                        return false;
                    }
                    else
                    {
                        bool flag3 = NetworkSession.IsSamePath(sourcePath, targetPath);
                        if (flag3)
                        {
                            SaveNetworkInPlace(network, sourcePath);
                            return true;
                        }
                        else
                        {
                            // The trailing false is passed through to ProjectSaver unchanged. The
                            // settings handling below depends on whether the current VHelperFile
                            // can be written by this build.
                            ProjectSaver.SaveNetworkAs(network, sourcePath, targetPath, version, false);

                            // When the settings file was unreadable or came from an incompatible
                            // build, it is copied as it is instead of being rewritten. This keeps
                            // its content intact at the target.
                            if (!string.IsNullOrEmpty(VHelperFile.UnreadableVHelperFilePath) || !VHelperFile.CanSaveWithThisVHelperVersion) CopyProjectSettings(network, sourcePath, targetPath);
                            else
                            {
                                // The stored paths must be rebased before saving, otherwise the
                                // paths written at targetPath would still point relative to the
                                // source project.
                                VHelperFile.RebaseProjectPaths(sourcePath, targetPath);
                                SaveProjectSettings(targetPath, network);
                            }
                            // A change-tracker reset follows both settings branches, so the window
                            // treats the newly written project as unmodified.
                            changeTracker.RaiseReset();
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// closure carries the owner and path so that a deferred error display can run after this
        /// method has returned. Project settings are written whenever the network is loaded, even
        /// when the network itself is not ready to be written.
        /// </summary>
        private void SaveNetworkInPlace(VISSIMNetwork network, string path)
        {
            ErrorClosure closure = new ErrorClosure();
            closure.Owner = this;
            closure.Message = path;

            MessageBoxResult messageBoxResult;
            bool flag = string.IsNullOrEmpty(closure.Message);
            if (flag)
            {
                MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924404506));
            }
            else
            {
                bool flag2 = !MessageDialogs.EnsureNetworkLoaded(this, network);
                if (!flag2)
                {
                    bool flag3 = changeTracker.IsNetworkReady();
                    if (flag3)
                    {
                        // If result files exist beside the path, the user must answer Yes to
                        // continue. No schedules the closure's error display and then aborts.
                        // Cancel aborts silently.
                        bool flag4 = false;
                        HasResultFilesAside(network, closure.Message, ref flag4);
                        if (flag4)
                        {
                            string fileName = System.IO.Path.GetFileName(closure.Message);
                            messageBoxResult = MessageDialogs.ShowMessage(this, string.Concat(new string[]
                            {
                                fileName,
                                RuntimeGuard.Lookup(1924501153),
                                System.Environment.NewLine,
                                System.Environment.NewLine,
                                RuntimeGuard.Lookup(1924501201),
                                System.Environment.NewLine,
                                RuntimeGuard.Lookup(1924501421),
                                System.Environment.NewLine,
                                RuntimeGuard.Lookup(1924501469)
                            }), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.None);
                            bool flag5 = messageBoxResult == MessageBoxResult.No;
                            if (flag5)
                            {
                                // BeginInvoke queues ShowError on the dispatcher rather than
                                // running it now. It therefore runs after this handler unwinds,
                                // and execution still reaches the return below.
                                base.Dispatcher.BeginInvoke(new Action(closure.ShowError), new object[0]);
                            }

                            // Both No and Cancel stop here, so neither the network file nor the
                            // settings are written.
                            bool flag6 = messageBoxResult != MessageBoxResult.Yes;
                            if (flag6)
                            {
                                return;
                            }
                        }
                        ProjectSaver.SaveNetworkFile(network, closure.Message);
                        changeTracker.RaiseReset();
                    }
                    // This runs whether or not the network was ready, so settings changes are kept
                    // even when the network file is skipped.
                    SaveProjectSettings(closure.Message, network);
                }
            }
        }


        private void OnProjectSaving()
        {
            StoreViewSettings();
        }
        /// <summary>
        /// Reads the map through a cast to MapBase, so NetworkHost and its Map must exist when
        /// ProjectSaver invokes this callback.
        /// </summary>
        private void StoreViewSettings()
        {
            VHelperFile.OutputLayoutPath = this.OutputPathBox.Text;
            VHelperFile.RemoveRunResults = this.RemoveResultsCheck.IsChecked.GetValueOrDefault();
            VHelperFile.ZoomLevel = NetworkHost.Map.ZoomLevel;
            VHelperFile.CenterLat = NetworkHost.Map.Center.Latitude;
            VHelperFile.CenterLng = NetworkHost.Map.Center.Longitude;
        }

        /// <summary>
        /// Skips silently without a path or settings object. Each warning below is shown at most
        /// once per VHelperFile instance. baseHelperFile and previousHelperFile hold the instance that was last warned
        /// about, so repeated saves of the same project do not repeat the dialog.
        /// </summary>
        private void SaveProjectSettings(string path, VISSIMNetwork network)
        {
            bool flag = string.IsNullOrWhiteSpace(path) || VHelperFile == null;
            if (!flag)
            {
                try
                {
                    LoadResult loadResult = ProjectSaver.SaveVHelperProject(VHelperFile, network, path, new Action(OnProjectSaving));

                    switch (loadResult)
                    {
                        case LoadResult.Unreadable:
                            {
                                // A reference comparison rather than equality is used, so opening
                                // a different project, which gives a new instance, shows the
                                // warning again.
                                bool flag2 = object.ReferenceEquals(this.baseHelperFile, VHelperFile);
                                if (flag2)
                                {
                                    return;
                                }
                                this.baseHelperFile = VHelperFile;
                                MessageDialogs.ShowWarning(this, string.Concat(new string[]
                                {
                                    RuntimeGuard.Lookup(1924501264),
                                    System.IO.Path.GetFileName(path),
                                    RuntimeGuard.Lookup(1924501345),
                                    System.Environment.NewLine,
                                    System.Environment.NewLine,
                                    RuntimeGuard.Lookup(1924501734)
                                }));
                                return;
                            }
                        case LoadResult.InvalidVersion:
                            {
                                bool flag3 = object.ReferenceEquals(this.previousHelperFile, VHelperFile);
                                if (flag3)
                                {
                                    return;
                                }
                                this.previousHelperFile = VHelperFile;
                                MessageDialogs.ShowWarning(this, RuntimeGuard.Lookup(1924501566));
                                return;
                            }
                        default:
                            {
                                // Summaries are rebuilt only after a normal save result. Both
                                // warning paths return without rebuilding.
                                this.BuildSummaries();
                                return;
                            }
                    }
                }
                catch (Exception exception)
                {
                    AppUtilities.Log.Error(exception, RuntimeGuard.Lookup(1924501932) + path + RuntimeGuard.Lookup(1924531213));
                    MessageDialogs.ShowError(this, RuntimeGuard.Lookup(1924501896) + System.Environment.NewLine + System.Environment.NewLine + exception.Message);
                }
            }
        }

        /// <summary>
        /// Saves the current network as the given version. When the network is at version 1300 or
        /// above and the target is below 1300, the listed changed connectors need confirmation
        /// first. If the save changed CurrentFilePath, the user can switch to the new file.
        /// </summary>
        private void CopyConfigurationFrom(VissimXmlUpgrader.VersionEntry source, string targetPath)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            bool flag = network == null;
            if (!flag)
            {
                bool flag3 = network.NetworkVersion >= 1300 && source.GetVersion() < 1300;
                if (flag3)
                {
                    // An empty list means nothing would be affected, so no prompt is shown and the
                    // save proceeds.
                    List<string> list = new List<string>();
                    ListChangedConnectorsAside(network, ref list);
                    bool flag4 = list.Count <= 0;
                    if (!flag4)
                    {
                        MessageBoxResult messageBoxResult = MessageDialogs.ShowMessage(this, string.Concat(new string[]
                        {
                            list.Count.ToString(),
                            (list.Count == 1 ? RuntimeGuard.Lookup(1924501777) : RuntimeGuard.Lookup(1924501816)),
                            RuntimeGuard.Lookup(1924501774),
                            source.Name,
                            RuntimeGuard.Lookup(1924502184),
                            System.Environment.NewLine,
                            System.Environment.NewLine,
                            string.Join(RuntimeGuard.Lookup(1924542309), list.Take(20)),
                            (list.Count > 20 ? RuntimeGuard.Lookup(1924542316) : string.Empty),
                            System.Environment.NewLine,
                            System.Environment.NewLine,
                            RuntimeGuard.Lookup(1924502050),
                            source.Name,
                            RuntimeGuard.Lookup(1924502043)
                        }), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.None);
                        bool flag5 = messageBoxResult != MessageBoxResult.Yes;
                        if (flag5)
                        {
                            return;
                        }
                    }
                }
                // The path before the save is kept so that a path change made by SaveNetworkToFile
                // can be detected. The comparison ignores case, which matches Windows path
                // semantics.
                string currentFilePath = CurrentFilePath;
                this.SaveNetworkToFile(targetPath, source);
                bool flag6 = string.Equals(CurrentFilePath, currentFilePath, StringComparison.OrdinalIgnoreCase);
                if (!flag6)
                {
                    bool flag7 = this.ConfirmSaveBeforeAction(RuntimeGuard.Lookup(1924502024) + source.Name + RuntimeGuard.Lookup(1924502114));
                    if (flag7)
                    {
                        // CurrentFilePath is read again here, so this opens the path left by the
                        // save, not the one captured above.
                        this.OpenNetworkFile(CurrentFilePath);
                    }
                }
            }
        }



        /// <summary>
        /// Applies the editor to the selected route decisions, filtered by the cached predicate. It
        /// does nothing while a calculation is busy, without an editor, or when the filter leaves
        /// nothing.
        /// </summary>
        private void OnSelectedRoutesCommand(object sender, RoutedEventArgs e)
        {
            bool flag = this.IsCalcBusy();
            if (!flag)
            {
                NetworkEditor editor = NetworkHost.GetNetworkInstance();
                bool flag2 = editor == null;
                if (!flag2)
                {
                    SelectedRoutesAside(editor);
                }
            }
        }
        /// <summary>
        /// Works like the selected-routes command but takes every route that passes the
        /// IsAnySelected predicate, and asks for confirmation with the count first because the set
        /// can be large.
        /// </summary>
        private void OnAllRoutesCommand(object sender, RoutedEventArgs e)
        {
            bool flag = this.IsCalcBusy();
            if (!flag)
            {
                NetworkEditor editor = NetworkHost.GetNetworkInstance();
                bool flag2 = editor == null;
                if (!flag2)
                {
                    AllRoutesAside(editor);
                }
            }
        }
        /// <summary>
        /// Only vehicle inputs with an identifier are passed on, reduced to their long ids, so the
        /// editor works on ids rather than objects.
        /// </summary>
        private void OnVehicleInputsCommand(object sender, RoutedEventArgs e)
        {
            bool flag = this.IsCalcBusy();
            if (!flag)
            {
                NetworkEditor editor = NetworkHost.GetNetworkInstance();
                bool flag2 = editor == null;
                if (!flag2)
                {
                    VehicleInputsAside(editor);
                }
            }
        }

        /// <summary>
        /// A valid result gets an extra suffix. Either way the message stays in the status bar for
        /// 6 seconds, the seconds argument also used by AnalysisContext.ShowStatus.
        /// </summary>
        internal void ShowValidationResult(ValidationResult result)
        {
            this.ShowStatusMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage(), 6);
        }

        /// <summary>
        /// Replaces highlighted paths with the current route selection. A redraw happens when the
        /// HighlightRoute setting is on, or when clearing removed something that must disappear
        /// from the map even with highlighting off.
        /// </summary>
        private void ApplyHighlightedRoutes()
        {
            bool cleared = false;
            bool flag = NetworkHost.GetNetwork2() != null;
            if (flag)
            {
                cleared = this.ClearHighlightedPaths();
                NetworkHost.GetNetwork2().HighlightRoutes.AddRange(this.GetSelectedRouteKeys());
            }
            // A non-short-circuit OR, so cleared also triggers a refresh when the setting is off.
            // Without a network, cleared stays false.
            bool flag2 = VHelper.Properties.Settings.Default.HighlightRoute | cleared;
            if (flag2)
            {
                this.RefreshNetworkView();
            }
        }

        private List<RouteKey> GetSelectedRouteKeys()
        {
            return NetworkBrowser.GetSelectedRoutes().Select(new Func<RouteChoice, RouteKey>(RouteKey.Of)).ToList<RouteKey>();
        }

        /// <summary>
        /// Runs only in routing-decisions mode. SequenceEqual is order-sensitive, so the same keys
        /// in a new order still count as a change and rewrite the list. An identical list skips
        /// both the rewrite and the redraw.
        /// </summary>
        private void UpdateHighlightedRoutes(bool refresh)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            bool flag = network == null || NetworkBrowser.GetMode() != NetworkObjectKind.RoutingDecisions;
            if (!flag)
            {
                List<RouteKey> routeKeys = this.GetSelectedRouteKeys();
                bool flag2 = routeKeys.SequenceEqual(network.HighlightRoutes);
                if (!flag2)
                {
                    network.HighlightRoutes.Clear();
                    network.HighlightRoutes.AddRange(routeKeys);
                    bool flag3 = refresh && VHelper.Properties.Settings.Default.HighlightRoute;
                    if (flag3)
                    {
                        this.RefreshNetworkView();
                    }
                }
            }
        }

        /// <summary>
        /// Shows a preview of how the filter and search texts would match routes. Nothing is shown
        /// while volume calculation is busy, while AppInfo2 reports blocked, or without a network.
        /// </summary>
        private void OnShowOdaPreview(object sender, RoutedEventArgs e)
        {
            string v = string.Empty;
            string filterText = NetworkBrowser.GetFilterText();
            string searchText = NetworkBrowser.GetSearchText();
            bool flag = this._IsCalcVolumeBusy;
            if (!flag)
            {
                bool blocked = AppInfo2.IsBlocked(0.1);
                if (!blocked)
                {
                    bool flag2 = NetworkHost.GetNetwork2() != null;
                    if (flag2)
                    {
                        // Filter text containing this token gets a fixed message instead of
                        // summaries. OnReplaceOda refuses the same token.
                        bool flag3 = filterText.Contains(RuntimeGuard.Lookup(1924536965));
                        if (flag3)
                        {
                            v = RuntimeGuard.Lookup(1924502419);
                        }
                        else
                        {
                            v = v + NetworkHelpers.BuildRouteSummary(NetworkHost.GetNetwork2(), filterText, RuntimeGuard.Lookup(1924502486), 4) + Environment.NewLine;
                            bool flag4 = !string.IsNullOrEmpty(searchText);
                            if (flag4)
                            {
                                v = v + NetworkHelpers.BuildRouteSummary(NetworkHost.GetNetwork2(), searchText, RuntimeGuard.Lookup(1924502466), 4) + Environment.NewLine;
                            }
                            // When filter and search are equal, including when both are empty, an
                            // extra line built from the first 4 segments of the filter is
                            // appended.
                            bool flag5 = filterText == searchText;
                            if (flag5)
                            {
                                v = v + RuntimeGuard.Lookup(1924502486) + TokenMatcher.TruncateSegments(filterText, 4) + RuntimeGuard.Lookup(1924502334) + Environment.NewLine;
                            }
                        }
                        MessageDialogs.ShowInfo(this, v);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces route decisions in bulk. Every filtered route is turned into a candidate
        /// decision, the candidates are classified, a confirmation with all counts is shown, and
        /// only on Yes are they applied.
        /// </summary>
        private void OnReplaceOda(object sender, RoutedEventArgs e)
        {
            bool flag = this._IsCalcVolumeBusy;
            if (!flag)
            {
                bool blocked = AppInfo2.IsBlocked(0.1);
                if (!blocked)
                {
                    bool flag1 = NetworkHost.GetNetwork2() != null;
                    if (flag1)
                    {
                        FilterContext filter = new FilterContext();
                        filter.Text2 = NetworkBrowser.GetFilterText();
                        bool flag2 = filter.Text2.Contains(RuntimeGuard.Lookup(1924536965));
                        if (flag2)
                        {
                            MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924503081));
                        }
                        else
                        {
                            ExcludeFilter exclude = new ExcludeFilter();
                            exclude.Filter = filter;
                            exclude.Network = NetworkHost.GetNetwork2();
                            List<RouteChoice> allRoutes = NetworkBrowser.GetAllRoutes().ToList<RouteChoice>();
                            List<RouteChoice> filteredRoutes = NetworkBrowser.GetFilteredRoutes().ToList<RouteChoice>();
                            // missingOdaCount counts routes across all routes that the exclude
                            // filter matches. It is reported separately and takes no part in the
                            // loop below.
                            int missingOdaCount = allRoutes.Count(new Func<RouteChoice, bool>(exclude.MatchesFilter));
                            // Routes neither passing the filter nor counted as missing are treated
                            // as unmatched. For example, 100 routes with 60 filtered and 15
                            // missing give 25. Because the filter and missing counts can overlap,
                            // the value is clamped at zero.
                            int unmatchedCount = Math.Max(0, allRoutes.Count - filteredRoutes.Count - missingOdaCount);
                            // Both texts are split into space-separated tokens. RemoveEmptyEntries
                            // makes repeated spaces harmless and turns an empty text into an empty
                            // array.
                            string[] array = exclude.Filter.Text2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            string[] array2 = NetworkBrowser.GetSearchText().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            List<RouteChoice2> list5 = new List<RouteChoice2>();
                            int num = 0;

                            int num2 = 0;
                            int num3 = 0;
                            foreach (RouteChoice route in filteredRoutes)
                            {
                                RouteChoice2 item;
                                // num counts routes that could not produce a decision. num2 counts
                                // decisions that already match the route, which are skipped. num3
                                // counts locked decisions, which are still queued in list5.
                                bool flag3 = !exclude.Network.TryCreateRouteDecision(route, array, array2, VHelperFile, out item);
                                if (flag3)
                                {
                                    num++;
                                }
                                else
                                {
                                    bool matches = item.MatchesRoute();
                                    if (matches)
                                    {
                                        num2++;
                                    }
                                    else
                                    {
                                        bool flag5 = item.IsLocked();
                                        if (flag5)
                                        {
                                            num3++;
                                        }
                                        list5.Add(item);
                                    }
                                }
                            }
                            string missingOdaString = missingOdaCount > 0 ? RuntimeGuard.Lookup(1924498316) + VISSIMNetwork.DescribeVehicleCount(!exclude.Network.SavesAsInp, missingOdaCount) : string.Empty;
                            bool flag7 = list5.Count == 0;
                            if (flag7)
                            {
                                // With nothing to apply, the message depends on the cause. If the
                                // filter matched nothing but some routes were missing, one text is
                                // used. If some already matched and none failed, another is used.
                                // Otherwise a generic text is shown.
                                MessageDialogs.ShowInfo(this, ((filteredRoutes.Count == 0 && missingOdaCount > 0) ? RuntimeGuard.Lookup(1924502742) : ((num2 > 0 && num == 0) ? RuntimeGuard.Lookup(1924502674) : RuntimeGuard.Lookup(1924502299))) + missingOdaString);
                            }
                            else
                            {
                                // count2 is the number of distinct ItemKey values among the
                                // candidates, which the prompt reports next to the decision count.
                                int count2 = list5.Select(new Func<RouteChoice2, ValuePair<ZoneType, long>>(DelegateCache.Instance.ReturnArgument)).Distinct().Count();
                                MessageBoxResult messageBoxResult = MessageDialogs.ShowMessage(this, string.Format(RuntimeGuard.Lookup(1924502591), new object[]
                                {
                                    list5.Count,
                                    (list5.Count == 1) ? RuntimeGuard.Lookup(1924541512) : RuntimeGuard.Lookup(1924541509),
                                    count2,
                                    (count2 == 1) ? RuntimeGuard.Lookup(1924541524) : RuntimeGuard.Lookup(1924541540),
                                    (unmatchedCount > 0) ? string.Format(RuntimeGuard.Lookup(1924502636), unmatchedCount, (unmatchedCount == 1) ? RuntimeGuard.Lookup(1924503010) : RuntimeGuard.Lookup(1924503027)) : string.Empty,
                                    (num > 0) ? string.Format(RuntimeGuard.Lookup(1924502995), num, (num == 1) ? RuntimeGuard.Lookup(1924502908) : RuntimeGuard.Lookup(1924502786)) : string.Empty,
                                    (num3 > 0) ? string.Format(RuntimeGuard.Lookup(1924502892), num3, (num3 == 1) ? RuntimeGuard.Lookup(1924503295) : RuntimeGuard.Lookup(1924503169)) : string.Empty,
                                    (num2 > 0) ? string.Format(RuntimeGuard.Lookup(1924503274), num2, (num2 == 1) ? RuntimeGuard.Lookup(1924502908) : RuntimeGuard.Lookup(1924502786)) : string.Empty,
                                    missingOdaString
                                }), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                                bool flag8 = messageBoxResult == MessageBoxResult.Yes;
                                if (flag8)
                                {
                                    foreach (RouteChoice2 item2 in list5)
                                    {
                                        // Decisions are applied one by one. After the loop, the
                                        // routing feature is marked changed and demand is reset,
                                        // so derived demand does not reflect the old decisions.
                                        exclude.Network.ApplyRouteDecision(item2);
                                    }
                                    changeTracker.ApplyState(new NetworkFeature?(NetworkFeature.Routing));
                                    exclude.Network.ResetDemand();
                                    NetworkBrowser.ShowRoutingDecisions();
                                    bool showRouting = VHelper.Properties.Settings.Default.ShowRouting;
                                    if (showRouting)
                                    {
                                        this.RefreshNetworkView();
                                    }
                                    MessageDialogs.ShowInfo(this, list5.Count.ToString() + RuntimeGuard.Lookup(1924503088));
                                }
                            }
                        }
                    }
                }
            }
        }

        void AnalysisContext.ShowNetwork()
        {
            this.ShowNetworkView();
        }

        void AnalysisContext.ShowResults()
        {
            this.ShowResultsView();
        }

        bool AnalysisContext.IsNetworkVisible()
        {
            return this.IsNetworkViewSelected();
        }

        bool AnalysisContext.IsResultsVisible()
        {
            return this.IsResultsViewSelected();
        }

        NetworkViewControl AnalysisContext.GetResultsView()
        {
            return NetworkView;
        }

        void AnalysisContext.AddStateChangedHandler(EventHandler handler)
        {
            StateChanged += handler;
        }

        void AnalysisContext.RemoveStateChangedHandler(EventHandler handler)
        {
            StateChanged -= handler;
        }

        void AnalysisContext.RefreshView()
        {
            this.RefreshNetworkView();
        }

        void AnalysisContext.ShowArea(FitMetrics metrics)
        {
            this.ShowBoundingBoxArea(metrics);
        }

        void AnalysisContext.ShowStatus(string message, int seconds)
        {
            this.ShowStatusMessage(message, seconds);
        }

        /// <summary>
        /// A null value switches the bar to indeterminate. Otherwise the bar becomes determinate
        /// and shows the given value.
        /// </summary>
        void AnalysisContext.SetProgress(int? value)
        {
            BusyProgressBar.IsIndeterminate = !value.HasValue;
            bool hasValue = value.HasValue;
            if (hasValue)
            {
                BusyProgressBar.Value = value.Value;
            }
        }

        /// <summary>
        /// A null link list shows the corridor path overlay instead of a specific set of links.
        /// </summary>
        void AnalysisContext.HighlightLinks(IEnumerable<long> linkIds)
        {
            bool flag = linkIds == null;
            if (flag)
            {
                this.SetCorridorPathOverlay(true);
            }
            else
            {
                this.AddDroppedFiles(linkIds);
            }
        }

        void AnalysisContext.ShowSelection(NetworkSelection selection)
        {
            this.ApplyOverlayItem(selection);
        }

        /// <summary>
        /// A null source shows the ODME difference view instead of applying a source overlay.
        /// </summary>
        void AnalysisContext.ShowSource(NetworkSource source)
        {
            bool flag = source == null;
            if (flag)
            {
                this.ShowOdmeDifference();
            }
            else
            {
                this.ApplyOverlayConfig(source);
            }
        }

        void AnalysisContext.SaveProject()
        {
            this.SaveCurrentProject();
        }

        void AnalysisContext.ClearIssues()
        {
            this.ClearIssuePanel();
        }

        void AnalysisContext.RefreshIssues()
        {
            this.RefreshIssuePanel();
        }

        void AnalysisContext.SaveNetwork()
        {
            this.SaveNetworkAndRefresh();
        }

        void AnalysisContext.ShowTrafficCompositions()
        {
            this.ApplyCategoryChange(NetworkObjectKind.TrafficCompositions);
        }

        /// <summary>
        /// Returns NetworkHost.GetNetwork(), unlike most members here, which use GetNetwork2.
        /// </summary>
        NetworkEditor AnalysisContext.GetEditor()
        {
            return NetworkHost.GetNetwork();
        }

        void AnalysisContext.HighlightLinkPairs(IEnumerable<long> first, IEnumerable<long> second)
        {
            this.ApplyOverlayLinkPairs(first, second);
        }

        void AnalysisContext.ReplaceRoutes()
        {
            this.TrySetRouteReplacement(true);
        }

        ValidationResult AnalysisContext.RunOperation(Window owner, Func<NetworkEditor, ValidationResult> operation)
        {
            return this.RunNetworkOperation(owner, operation);
        }

        void AnalysisContext.ShowCategory(NetworkObjectKind kind)
        {
            this.ApplyCategoryChange(kind);
        }

        void AnalysisContext.RefreshProject()
        {
            this.RefreshProjectViews();
        }

        void AnalysisContext.ResetBrowser()
        {
            SignalBrowser.ResetBrowserRows();
        }

        /// <summary>
        /// Switches to the results view before building the visual, so the imported network appears
        /// where it is drawn.
        /// </summary>
        void AnalysisContext.ShowImportedNetwork(VISSIMNetwork network, ImportMode mode)
        {
            this.ShowResultsView();
            NetworkView.TryCreateMainVisual(network, mode, VHelperFile, null, null, null, null, true, null);
        }

        void AnalysisContext.ShowAssignment(TrafficAssignment assignment)
        {
            this.ShowResultsView();
            NetworkView.TrySetNetworkSource(assignment, null);
        }

        void AnalysisContext.OpenNetwork(string path)
        {
            this.OpenNetworkFile(path);
        }

        void IPresenter.ClearScale()
        {
            NetworkHost.ClearStatusText();
            NetworkView.ClearScaleLabel();
        }

        void AnalysisContext.ShowVehicleInputs()
        {
            this.ApplyCategoryChange(NetworkObjectKind.VehicleInputs);
        }

        // The IViewHost members the tool windows call that this window held under no other name:
        // a batch of edits is one busy period (as IMainView.BeginBusy/EndBusy), an evaluation import
        // is shown in the results view (as ShowImportedNetwork), and the two button states are the
        // select and connector buttons that InitializeLayout also sets.
        void AnalysisContext.BeginUpdate()
        {
            ((IMainView)this).BeginBusy();
        }

        void AnalysisContext.EndUpdate()
        {
            ((IMainView)this).EndBusy();
        }

        void AnalysisContext.BeginEvaluationImport()
        {
            this.ShowResultsView();
        }

        void AnalysisContext.EvalButton1Status()
        {
            this.UpdateSelectButton();
        }

        void AnalysisContext.EvalButton2Status()
        {
            this.UpdateConnectorButton();
        }

        /// <summary>
        /// Adds the link type id of the road found by TryGetRoad to whichever link-type box was
        /// clicked. The id is not appended if a token in the box already matches it. e.Handled is
        /// set only when a road was found.
        /// </summary>
        private void OnLinkTypeBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            IntegerTextMatcher matcher = new IntegerTextMatcher();
            NumTextBox.NumTextBox box = (sender == endTextBox) ? this.endTextBox : this.startTextBox;
            VISSIMNetwork visNetwork = NetworkHost.GetNetwork2();
            LinkModel road = default(LinkModel);
            bool flag = visNetwork == null || !visNetwork.TryGetRoad(AppState.GetTick(), out road);
            if (!flag)
            {
                // The VHelperFile setting picks the display type id or the behaviour type id. A
                // missing setting or project file falls back to the default lookup value before
                // the comparison.
                matcher.LinkTypeId = ((VHelperFile != null ? VHelperFile.LoadFavorLinkType : null) ?? RuntimeGuard.Lookup(1924503167)) == RuntimeGuard.Lookup(1924503148) ? road.DisplayTypeID : road.LinkBehaviorTypeID;
                string currText = box.Text.Trim();
                bool flag2 = Enumerable.Any<string>(currText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), new Func<string, bool>(matcher.Matches));
                if (!flag2)
                {
                    // An empty box receives just the id. Otherwise the id is appended after a
                    // separator. For example, "3 7" with id 9 gains 9 at the end, while id 7
                    // leaves the box unchanged.
                    box.Text = ((currText.Length == 0) ? matcher.LinkTypeId.ToString() : (currText + RuntimeGuard.Lookup(1924540373) + matcher.LinkTypeId.ToString()));
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Returns null without a network. Otherwise it searches the visuals of whichever view is
        /// showing and returns the last Intersection whose node the filter finds in the network.
        /// </summary>
        private Intersection FindIntersectionUnderCursor()
        {
            NodeExistenceFilter filter = new NodeExistenceFilter();
            filter.Network = NetworkHost.GetNetwork2();
            Intersection result;
            bool flag = filter.Network == null;
            if (flag)
            {
                result = null;
            }
            else
            {
                List<DrawingVisual> drawingVisuals = this.IsResultsViewSelected() ? NetworkView.zoomableCanvas.GetVisuals() : NetworkHost.hitTester.GetVisuals();
                result = Enumerable.LastOrDefault<Intersection>(Enumerable.OfType<Intersection>(Enumerable.Select<DrawingVisual, object>(drawingVisuals, new Func<DrawingVisual, object>(DelegateCache.Instance.ReturnArgument))), new Func<Intersection, bool>(filter.ContainsNode));
            }
            return result;
        }
        /// <summary>
        /// Both this box and the signal id box receive the intersection ID. Without an
        /// intersection, the click is left unhandled for normal processing.
        /// </summary>
        private void OnRouteIdBoxMouseDown(object sender, MouseButtonEventArgs e)
        {

            Intersection intersection = FindIntersectionUnderCursor();
            bool flag = intersection == null;
            if (!flag)
            {
                this.routeIdTextBox.Text = intersection.ID.ToString();
                e.Handled = true;
            }
        }
        private void OnSignalIdBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            Intersection intersection = FindIntersectionUnderCursor();
            bool flag = intersection == null;
            if (!flag)
            {
                this.signalIdTextBox.Text = intersection.ID.ToString();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reports only a clipboard failure, for 4 seconds. Success is silent.
        /// </summary>
        private void OnCopyNameClick(object sender, RoutedEventArgs e)
        {
            bool flag = !ClipboardHelper.TrySetClipboardText(this.nameTextBox.Text);
            if (flag)
            {
                this.ShowStatusMessage(RuntimeGuard.Lookup(1924403461), 4);
            }
        }

        private void OnShortestPathClick(object sender, RoutedEventArgs e)
        {
            bool flag = NetworkHost.GetNetwork2() == null;
            if (!flag)
            {
                this.TrySetShortestPath(true);
            }
        }

        /// <summary>
        /// Clears all loaded timings before reloading each controller, so none keeps data from an
        /// earlier load. It then switches to the controller list and calls the selection handler so
        /// the panel reflects the fresh data.
        /// </summary>
        private void OnReloadSignalControllers(object sender, RoutedEventArgs e)
        {
            bool flag = NetworkHost.GetNetwork2() != null;
            if (flag)
            {
                this.ClearControllerTimings();
                foreach (VISSIMSignalController vissimsignalController in NetworkHost.GetNetwork2().SignalControllers.Values)
                {
                    this.LoadControllerTiming(vissimsignalController);
                }
                NetworkBrowser.SwitchMode(NetworkObjectKind.SignalControllers);
                this.OnSignalControllerSelectionChanged(NetworkBrowser, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Debounces timing display. Each selection change stops the timer, and a later tick does
        /// the load. Selecting the controller already shown in pendingObjectId does not restart the timer, and
        /// an invalid selection clears the panel and pendingObjectId.
        /// </summary>
        private void OnSignalControllerSelectionChanged(object sender, EventArgs e)
        {
            signalTimer.Stop();
            VISSIMSignalController controller = NetworkBrowser.GetSelectedSignalController();
            bool flag = controller == null || NetworkHost.GetNetwork2() == null || !CanLoadTiming(controller);
            if (flag)
            {
                NetworkBrowser.GetInfoPanel().ClearSelection();
                this.pendingObjectId = default(long?);
            }
            else
            {
                bool flag2 = this.pendingObjectId == controller.ID;
                if (!flag2)
                {
                    signalTimer.Start();
                }
            }
        }

        /// <summary>
        /// Rechecks mode, selection, network and loadability, because any of them can change while
        /// the timer runs. The OR short-circuits, so controller.ID is read only when the controller
        /// is non-null.
        /// </summary>
        private void OnSignalTimerTick(object sender, EventArgs e)
        {
            signalTimer.Stop();
            VISSIMSignalController controller = NetworkBrowser.GetSelectedSignalController();
            bool flag = !(NetworkBrowser.GetMode() == NetworkObjectKind.SignalControllers && controller != null && NetworkHost.GetNetwork2() != null && CanLoadTiming(controller)) || this.pendingObjectId == controller.ID;
            if (!flag)
            {
                object timing = this.LoadControllerTiming(controller);
                bool flag3 = timing == null;
                if (flag3)
                {
                    // With no timing, the message receives the controller file path under the
                    // project directory, or null when no file name is known.
                    string directoryName = System.IO.Path.GetDirectoryName(CurrentFilePath);
                    string text = RbcControllerMapper.GetControllerFilePath(controller, directoryName);
                    NetworkBrowser.ShowMessage(string.IsNullOrWhiteSpace(text) ? null : System.IO.Path.Combine(directoryName, text), null);
                }
                else
                {
                    try
                    {
                        NetworkBrowser.GetInfoPanel().ShowController(controller, timing);
                    }
                    catch (Exception exception)
                    {
                        AppUtilities.Log.Error(exception, RuntimeGuard.Lookup(1924503422) + controller.ID.ToString());
                        string directoryName2 = System.IO.Path.GetDirectoryName(CurrentFilePath);
                        string text2 = RbcControllerMapper.GetControllerFilePath(controller, directoryName2);
                        NetworkBrowser.ShowMessage(string.IsNullOrWhiteSpace(text2) ? null : System.IO.Path.Combine(directoryName2, text2), RuntimeGuard.Lookup(1924503361) + exception.Message);
                    }
                }
                // pendingObjectId is set even after a failed load or display, so the same controller is not
                // retried until the selection changes or ClearControllerTimings resets it.
                this.pendingObjectId = new long?(controller.ID);
            }
        }

        private static bool CanLoadTiming(VISSIMSignalController controller)
        {
            return SupplyFileService.IsRingBarrierController(controller);
        }

        private string GetProjectDirectory()
        {

            return string.IsNullOrEmpty(CurrentFilePath) ? null : System.IO.Path.GetDirectoryName(CurrentFilePath);
        }
        /// <summary>
        /// Returns null for controllers that are not loadable. Non-RBC types use the legacy loader.
        /// RBC controllers also receive the simulation start time, which becomes 0 when the
        /// network, the setting or StartTm is null.
        /// </summary>
        private object LoadControllerTiming(VISSIMSignalController controller)
        {
            object result;
            bool flag = !CanLoadTiming(controller);
            if (flag)
            {
                result = null;
            }
            else
            {
                string text = System.IO.Path.GetDirectoryName(CurrentFilePath);
                if (controller.SignalType != VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
                {
                    result = null;
                    LoadLegacyControllerAside(controller, text, ref result);
                }
                else
                {
                    VISSIMNetwork network = NetworkHost.GetNetwork2();
                    int? startTm = network?.VISSIMSimuSetting?.StartTm;
                    result = RbcControllerMapper.LoadRbcController(controller, text, new int?(startTm.GetValueOrDefault()));
                }
            }
            return result;
        }
        /// <summary>
        /// The timer is stopped with a null-conditional, so this can run before signalTimer exists.
        /// Resetting pendingObjectId makes the next tick load again instead of treating the controller as
        /// already shown.
        /// </summary>
        private void ClearControllerTimings()
        {
            signalTimer?.Stop();
            bool flag = NetworkHost.GetNetwork2() != null;
            if (flag)
            {
                foreach (VISSIMSignalController signalController in NetworkHost.GetNetwork2().SignalControllers.Values)
                {
                    RbcControllerMapper.ClearLoadedTiming(signalController);
                }
            }
            this.pendingObjectId = default(long?);
        }
        private void OnLoadSynchroClick(object sender, RoutedEventArgs e)
        {
            this.LoadSynchroFile();
        }
        /// <summary>
        /// Loads the chosen Synchro file into the results view. With an open project, the path is
        /// stored relative to the project file and the settings are saved at once. Load errors are
        /// shown in a dialog, not rethrown.
        /// </summary>
        private void LoadSynchroFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = RuntimeGuard.Lookup(1924503739);
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = RuntimeGuard.Lookup(1924503705);
            openFileDialog.Multiselect = false;
            openFileDialog.FilterIndex = 0;
            openFileDialog.DefaultExt = RuntimeGuard.Lookup(1924403113);
            bool flag = openFileDialog.ShowDialog().GetValueOrDefault();
            if (flag)
            {
                this.ShowResultsView();
                try
                {
                    SynchroNetwork network = SynchroNetworkBuilder.LoadForProject(openFileDialog.FileName);
                    NetworkView.TrySetSynchroNetwork(network, false);
                    NetworkView.ApplyRenderSize();
                    bool flag2 = VHelperFile != null && !string.IsNullOrEmpty(CurrentFilePath);
                    if (flag2)
                    {
                        VHelperFile.SynchroFile = VHelper.VHelperFile.ToProjectRelativePath(CurrentFilePath, openFileDialog.FileName);
                        this.SaveCurrentProject();
                    }
                }
                catch (Exception exception)
                {
                    ErrorDialog.ShowError(this, RuntimeGuard.Lookup(1924503792), exception);
                }
            }
        }

        /// <summary>
        /// The previous Synchro network is cleared first, so a missing or failing file leaves none
        /// shown. A missing file is only logged as info and load errors are only logged, so project
        /// loading is not interrupted.
        /// </summary>
        private void ReloadSynchroNetwork()
        {
            NetworkView.SetSynchroNetwork(null);
            string synchroFile = VHelperFile == null ? null : VHelperFile.SynchroFile;
            bool flag = string.IsNullOrWhiteSpace(synchroFile) || string.IsNullOrEmpty(CurrentFilePath);
            if (!flag)
            {
                string text = VHelper.VHelperFile.ResolveProjectPath(CurrentFilePath, synchroFile);
                try
                {
                    bool exists = File.Exists(text);
                    if (exists)
                    {
                        SynchroNetwork synchroNetwork = SynchroNetworkBuilder.LoadForProject(text);
                        NetworkView.SetSynchroNetwork(synchroNetwork);
                    }
                    else
                    {
                        DiagnosticLog.Info(RuntimeGuard.Lookup(1924503748) + text + RuntimeGuard.Lookup(1924503590));
                    }
                }
                catch (Exception exception)
                {
                    DiagnosticLog.Error(exception, RuntimeGuard.Lookup(1924503564) + text);
                }
            }
        }
        /// <summary>
        /// Requires both a VISSIM network and a loaded Synchro network, otherwise it shows an
        /// error. The issue panel is cleared before and refreshed after the import, so it lists
        /// only this run's issues. The working period start time is 0 without a project file.
        /// </summary>
        private void OnSyncSynchroSignals(object sender, RoutedEventArgs e)
        {
            bool flag = NetworkHost.GetNetwork2() != null && NetworkView.GetSynchroNetwork() != null;
            if (flag)
            {
                this.ClearIssuePanel();
                SynchronizeSynchroSignalsAside();
                this.RefreshIssuePanel();
                NetworkBrowser.SwitchMode(NetworkObjectKind.SignalControllers);
                this.RefreshPanels(true, false);
            }
            else
            {
                MessageDialogs.ShowError(this, RuntimeGuard.Lookup(1924503647));
            }
        }
    }
}
