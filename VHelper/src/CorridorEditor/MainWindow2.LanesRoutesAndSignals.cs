/*
 * Implements the main window's handlers for several jobs: editing link and connector lane
 * geometry, adding and removing lane closures, and deleting or correcting routes. The same file
 * also opens child windows, shows ring-barrier signal controller data and loads a Synchro network.
 * The lane and routing-check handlers share one guard sequence: IsBusy, RandomGate.bvk(0.1), then
 * a current network. They end by marking the VISSIM file as unsaved and flagging LinksChanged or
 * recording a feature in the edit tracker, then refreshing the view and calling nja. Child windows
 * are created lazily, kept in fields and cleared by their Closed handlers. The signal code stores
 * the shown controller's ID in lastSavedTicks, so reselecting that controller does no work until
 * the field is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Pushes lane counts from each link or connector returned by GetLinkAndConnectorIds onto
        /// its attached connectors, and snaps connector end vertices onto link geometry. Links
        /// reach their connectors through cjb and cja; connectors in ids go through the else branch
        /// instead. Change flags are set for every id, even when the lane count is 1 and nothing
        /// moved.
        /// </summary>
        private void OnApplyLinkLanes(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            // The handler stops without changes whenever RandomGate.bvk(0.1) returns true, the
            // same as for the IsBusy and missing-network checks.
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            System.Collections.Generic.List<long> ids = this.GetLinkAndConnectorIds(this.networkProvider.CurrentNetwork());
            foreach (long id in ids)
            {
                _ = this.networkProvider.CurrentNetwork().LinkConnectorsDict[id];
                if (this.networkProvider.CurrentNetwork().IsLink(id))
                {
                    Link3 link = this.networkProvider.CurrentNetwork().Links[id];
                    // Single-lane links are skipped entirely, so their connectors keep their lane
                    // counts and vertices.
                    if (link.NumofLanes > 1)
                    {
                        link.gwo(false);
                        link.gwm(false);
                        foreach (long downstreamId in link.cjb())
                        {
                            // Connectors that are themselves in ids are skipped here because the
                            // connector branch handles them on their own iteration.
                            if (!ids.Contains(downstreamId))
                            {
                                RoadSegment connector = this.networkProvider.CurrentNetwork().Connectors[downstreamId];
                                // Example: a 3-lane link sets this connector's lane count to 3 at
                                // its From end. The last vertex then moves to the link point at
                                // distance connector.GetSpeed(), offset toward the Right side by
                                // half the link's first lane width (3.5 gives 1.75).
                                connector.UpdateLanes(link.NumofLanes, ConnectorEnd.From);
                                connector.MoveVertex(connector.uoi().Count - 1, link.GetPointAtDistance(connector.GetSpeed()), link.GetLanewidths()[0] / 2f, ConnectorSide2.Right);
                                connector.gwm(true);
                            }
                        }
                        foreach (long upstreamId in link.cja())
                        {
                            if (!ids.Contains(upstreamId))
                            {
                                RoadSegment upstreamConnector = this.networkProvider.CurrentNetwork().Connectors[upstreamId];
                                upstreamConnector.UpdateLanes(link.NumofLanes, ConnectorEnd.To);
                                // The side for vertex 0 depends on uqd()[0] compared with the
                                // link's lane count. Below it, the Right side is used; equal or
                                // above, the Left side. With a 3-lane link, uqd()[0] = 2 gives
                                // Right and 3 gives Left.
                                if (upstreamConnector.uqd()[0] < link.NumofLanes)
                                {
                                    upstreamConnector.MoveVertex(0, link.GetPointAtDistance(upstreamConnector.GetPosition()), link.GetLanewidths()[0] / 2f, ConnectorSide2.Right);
                                }
                                else
                                {
                                    upstreamConnector.MoveVertex(0, link.GetPointAtDistance(upstreamConnector.GetPosition()), link.GetLanewidths()[0] / 2f, ConnectorSide2.Left);
                                }
                                upstreamConnector.gwm(true);
                            }
                        }
                    }
                }
                else
                {
                    // For a selected connector, GetLinkId() names the link its first vertex snaps
                    // to, and GetSourceId() the link its last vertex snaps to. Both moves use the
                    // Left side and half of that link's first lane width.
                    RoadSegment selectedConnector = this.networkProvider.CurrentNetwork().Connectors[id];
                    Link3 firstLink = this.networkProvider.CurrentNetwork().Links[selectedConnector.GetLinkId()];
                    Link3 secondLink = this.networkProvider.CurrentNetwork().Links[selectedConnector.GetSourceId()];
                    if (selectedConnector.NumofLanes > 1)
                    {
                        selectedConnector.gwo(true);
                        selectedConnector.MoveVertex(selectedConnector.uoi().Count - 1, secondLink.GetPointAtDistance(selectedConnector.GetSpeed()), secondLink.GetLanewidths()[0] / 2f, ConnectorSide2.Left);
                        selectedConnector.MoveVertex(0, firstLink.GetPointAtDistance(selectedConnector.GetPosition()), firstLink.GetLanewidths()[0] / 2f, ConnectorSide2.Left);
                        selectedConnector.gwm(true);
                    }
                }
                // Set for every processed id, including single-lane ones where nothing changed.
                VHelperFile.HasUnsavedVISSIMChanges = true;
                this.networkProvider.CurrentNetwork().LinksChanged = true;
            }
            // The view is refreshed and redrawn once after all ids, not once per id.
            this.SelectionManager.RefreshView();
            this.nja();
        }
        /// <summary>
        /// Adds closure values to lanes of each selected link. Both text boxes are split with the
        /// same StringTable separator. Each parsed value from linkTextBox is paired with each
        /// parsed lane from laneTextBox, so two values and three lanes give six additions per link.
        /// </summary>
        private void OnAddLaneClosures(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            // Both boxes must be non-blank after trimming. Each has its own error message, and the
            // handler stops before touching the network.
            bool linkTextEmpty = string.IsNullOrEmpty(((TextBox)this.linkTextBox).Text.Trim());
            if (linkTextEmpty)
            {
                MessageBox.Show(StringTable.Lookup(114425637), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            bool laneTextEmpty = string.IsNullOrEmpty(((TextBox)this.laneTextBox).Text.Trim());
            if (laneTextEmpty)
            {
                MessageBox.Show(StringTable.Lookup(114425606), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            string[] closedLaneTexts = ((TextBox)this.linkTextBox).Text.Trim().Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            string[] laneTexts = ((TextBox)this.laneTextBox).Text.Trim().Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            List<long> ids = this.GetSelectedLinkIds();
            foreach (string closedLaneText in closedLaneTexts)
            {
                int closedLane;
                // Entries that are not integers are skipped silently rather than reported.
                if (!int.TryParse(closedLaneText, out closedLane))
                {
                    continue;
                }
                foreach (long id in ids)
                {
                    LinkModel connector = this.networkProvider.CurrentNetwork().LinkConnectorsDict[id];
                    if (connector != null)
                    {
                        foreach (string laneText in laneTexts)
                        {
                            int lane;
                            if (!int.TryParse(laneText, out lane))
                            {
                                continue;
                            }
                            // Negative lane numbers count back from the last lane. With 4 lanes,
                            // -1 becomes 4 and -4 becomes 1, while -5 becomes 0 and fails the
                            // range check below.
                            if (lane < 0)
                            {
                                lane += connector.NumofLanes + 1; //正负数关系转换
                            }
                            // Lanes outside 1..NumofLanes are ignored without a message.
                            if (lane > 0 && lane <= connector.NumofLanes)
                            {
                                // An existing lane entry gets the value appended; a lane with no
                                // entry yet is created with a one-element list.
                                if (connector.LaneClosuresClass.HasLane(lane))
                                {
                                    connector.LaneClosuresClass.AddClosure(lane, closedLane);
                                }
                                else
                                {
                                    connector.LaneClosuresClass.AddLaneClosures(lane, new List<int>
					{
						closedLane
					});
                                }
                            }
                        }
                        // The unsaved and LinksChanged flags are set for each non-null link, even
                        // if none of its lane entries were valid.
                        VHelperFile.HasUnsavedVISSIMChanges = true;
                        this.networkProvider.CurrentNetwork().LinksChanged = true;
                    }
                }
            }
            this.SelectionManager.RefreshView();
            this.nja();
        }
        /// <summary>
        /// Clears every lane closure on each selected link found in LinkConnectorsDict. No text
        /// input is read and there is no confirmation.
        /// </summary>
        private void OnClearLaneClosures(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            List<long> ids = this.GetSelectedLinkIds();
            foreach (long id in ids)
            {
                LinkModel connector = this.networkProvider.CurrentNetwork().LinkConnectorsDict[id];
                if (connector != null)
                {
                    connector.LaneClosuresClass.ClearAll();
                    this.networkProvider.CurrentNetwork().LinksChanged = true;
                    VHelperFile.HasUnsavedVISSIMChanges = true;
                }
            }
            this.SelectionManager.RefreshView();
            this.nja();
        }
        /// <summary>
        /// Reverses OnAddLaneClosures, taking closure values from bottomMarginBox and lanes from
        /// closureLaneTextBox, with the same separator and negative-lane conversion. After a value
        /// is removed, lanes for which hgl reports true are dropped from LaneClosuresClass.
        /// </summary>
        private void OnRemoveLaneClosures(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            bool closedLaneTextEmpty = string.IsNullOrEmpty(((TextBox)this.bottomMarginBox).Text.Trim());
            if (closedLaneTextEmpty)
            {
                MessageBox.Show(StringTable.Lookup(114425637), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            bool laneTextEmpty = string.IsNullOrEmpty(((TextBox)this.closureLaneTextBox).Text.Trim());
            if (laneTextEmpty)
            {
                MessageBox.Show(StringTable.Lookup(114425606), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            string[] closedLaneTexts = ((TextBox)this.bottomMarginBox).Text.Trim().Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            string[] laneTexts = ((TextBox)this.closureLaneTextBox).Text.Trim().Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            List<long> ids = this.GetSelectedLinkIds();
            foreach (string closedLaneText in closedLaneTexts)
            {
                int closedLane;
                if (!int.TryParse(closedLaneText, out closedLane))
                {
                    continue;
                }
                using (List<long>.Enumerator enumerator = ids.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        long connID = enumerator.Current;
                        LinkModel connector = this.networkProvider.CurrentNetwork().LinkConnectorsDict[connID];
                        if (connector != null)
                        {
                            // A fresh set is made for each link and closure value, so lanes
                            // collected for one link never reach another.
                            HashSet<int> emptiedLanes = new HashSet<int>();
                            foreach (string laneText in laneTexts)
                            {
                                int lane;
                                if (!int.TryParse(laneText, out lane))
                                {
                                    continue;
                                }
                                if (lane < 0)
                                {
                                    lane += connector.NumofLanes + 1; //正负数关系转换
                                }
                                // Lanes above NumofLanes or without an entry are skipped, and
                                // HasLane must hold before LaneClosures[lane] is indexed.
                                if (lane <= connector.NumofLanes && connector.LaneClosuresClass.HasLane(lane))
                                {
                                    // The value is removed only if present, so removing a value
                                    // that was never added changes nothing on that lane.
                                    if (connector.LaneClosuresClass.LaneClosures[lane].Contains(closedLane))
                                    {
                                        connector.LaneClosuresClass.RemoveClosure(lane, closedLane);
                                    }
                                    if (connector.LaneClosuresClass.hgl(lane))
                                    {
                                        emptiedLanes.Add(lane);
                                    }
                                }
                            }
                            // Lanes are dropped after the lane loop rather than inside it. A lane
                            // listed twice therefore still passes HasLane, and its LaneClosures
                            // entry is still readable on the second pass. The HashSet drops each
                            // lane once.
                            using (HashSet<int>.Enumerator laneEnumerator = emptiedLanes.GetEnumerator())
                            {
                                while (laneEnumerator.MoveNext())
                                {
                                    int emptiedLane = laneEnumerator.Current;
                                    connector.LaneClosuresClass.RemoveLane(emptiedLane);
                                }
                            }
                            VHelperFile.HasUnsavedVISSIMChanges = true;
                            this.networkProvider.CurrentNetwork().LinksChanged = true;
                        }
                    }
                }
            }
            this.SelectionManager.RefreshView();
            this.nja();
        }
        /// <summary>
        /// After a Yes/No confirmation, deletes the selected routes whose RoutingType is Static.
        /// Nothing happens when no route matches.
        /// </summary>
        private void OnDeleteInvalidRoutes(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.networkProvider.CurrentNetwork() != null)
            {
                // Only the current selection is considered here, unlike OnDeleteDisabledRoutes,
                // which uses GetAllRoutes.
                List<RouteSegment> routes = System.Linq.Enumerable.ToList<RouteSegment>(System.Linq.Enumerable.Where<RouteSegment>(this.SelectionManager.GetSelectedRoutes(), (RouteSegment route) => route.RoutingType == ParkingKind.Static));

                if (routes.Count == 0)
                {
                    return;
                }
                // The count fills the first placeholder. The second takes the singular lookup when
                // exactly one route matches and the plural lookup otherwise.
                MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114425617), routes.Count, (routes.Count == 1) ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340)), 
                    VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    int deletedCount = 0;
                    foreach (RouteSegment route in routes)
                    {

                        // The key is built from the route's decision ID and route ID, and any
                        // equal entry is taken out of HighlightRouteIDs before the route is
                        // deleted.
                        string key = route.RouteDecisionID.ToString() + StringTable.Lookup(114327293) + route.ID.ToString() + StringTable.Lookup(114425720);
                        if (networkProvider.CurrentNetwork().HighlightRouteIDs.Contains(key))
                        {
                            this.networkProvider.CurrentNetwork().HighlightRouteIDs.Remove(key);
                        }
                        networkProvider.CurrentNetwork().DeleteRoute(route);
                        // The loop deletes every matched route without a condition, so the count
                        // shown next equals routes.Count.
                        deletedCount++;
                    }
                    MessageBox.Show(string.Format(StringTable.Lookup(114425679), deletedCount), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (deletedCount > 0)
                    {
                        // The edit tracker entry and the unsaved flag are recorded only after at
                        // least one deletion. The map is redrawn via nja only when the
                        // HighlightRoute setting is on.
                        networkProvider.CurrentNetwork().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                        VHelperFile.HasUnsavedVISSIMChanges = true;
                        this.RefreshRoutingView();
                        if (VHelper.Properties.Settings.Default.HighlightRoute)
                        {
                            this.nja();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes routes whose RoutingType is anything but Static, drawn from all routes rather
        /// than the selection. It uses the same confirmation, highlight-key cleanup, counting and
        /// follow-up as OnDeleteInvalidRoutes.
        /// </summary>
        private void OnDeleteDisabledRoutes(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.networkProvider.CurrentNetwork() != null)
            {
                List<RouteSegment> routes = System.Linq.Enumerable.ToList<RouteSegment>(System.Linq.Enumerable.Where<RouteSegment>(this.SelectionManager.GetAllRoutes(), (RouteSegment route) => route.RoutingType != ParkingKind.Static));

                if (routes.Count == 0)
                {
                    return;
                }
                MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114421926), routes.Count, (routes.Count == 1) ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340)), 
                    VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    int deletedCount = 0;
                    foreach (RouteSegment route in routes)
                    {

                        string key = route.RouteDecisionID.ToString() + StringTable.Lookup(114327293) + route.ID.ToString() + StringTable.Lookup(114425720);
                        if (networkProvider.CurrentNetwork().HighlightRouteIDs.Contains(key))
                        {
                            this.networkProvider.CurrentNetwork().HighlightRouteIDs.Remove(key);
                        }
                        networkProvider.CurrentNetwork().DeleteRoute(route);
                        deletedCount++;
                    }
                    MessageBox.Show(string.Format(StringTable.Lookup(114425679), deletedCount), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (deletedCount > 0)
                    {
                        networkProvider.CurrentNetwork().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                        VHelperFile.HasUnsavedVISSIMChanges = true;
                        this.RefreshRoutingView();
                        if (VHelper.Properties.Settings.Default.HighlightRoute)
                        {
                            this.nja();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a highlight entry for each selected route, joining decision ID, route ID and a
        /// colour name with the same separator. It then redraws when highlighting is enabled or
        /// vrv() returned true.
        /// </summary>
        private void UpdateHighlightedRoutes()
        {
            bool flag = false;
            if (this.networkProvider.CurrentNetwork() != null)
            {
                // vrv() runs before the new entries are added. When the HighlightRoute setting is
                // off, its result is the only other reason to redraw.
                flag = this.vrv();
                foreach (RouteSegment route in this.SelectionManager.GetSelectedRoutes())
                {
                    // The default colour applies to every RoutingType other than Partial and
                    // Parking.
                    string colorName = StringTable.Lookup(114302401);
                    if (route.RoutingType == ParkingKind.Partial)
                    {
                        colorName = StringTable.Lookup(114421987);
                    }
                    else
                    {
                        if (route.RoutingType == ParkingKind.Parking)
                        {
                            colorName = StringTable.Lookup(114421995);
                        }
                    }
                    this.networkProvider.CurrentNetwork().HighlightRouteIDs.Add(route.RouteDecisionID.ToString() + StringTable.Lookup(114327293) + route.ID.ToString() + StringTable.Lookup(114327293) + colorName);
                }
            }
            // With no current network, flag stays false, so a redraw happens only if the
            // HighlightRoute setting is on.
            if (VHelper.Properties.Settings.Default.HighlightRoute || flag)
            {
                this.nja();
            }
        }
        /// <summary>
        /// Shows the info window, creating it on first use with this window as owner and the
        /// current file name in its title. The instance is reused while it exists.
        /// OnInfoWindowClosed clears the field because a closed WPF window cannot be shown again.
        /// </summary>
        private void OnOpenInfoWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            if (this.infoWindow == null)
            {
                this.infoWindow = new MainWindow4
                {
                    Owner = this,
                    Title = StringTable.Lookup(114422003) + Path.GetFileName(this.currentFilePath)
                };
                this.infoWindow.Closed += this.OnInfoWindowClosed;
            }
            // Show is skipped when the window is already visible, and a minimised window is
            // restored before Activate, so repeated clicks only bring the existing window forward.
            if (!this.infoWindow.IsVisible)
            {
                this.infoWindow.Show();
            }
            if (this.infoWindow.WindowState == WindowState.Minimized)
            {
                this.infoWindow.WindowState = WindowState.Normal;
            }
            this.infoWindow.Activate();
        }
        /// <summary>
        /// Follows the same lazy create, show, restore and activate sequence as the info window,
        /// but without the IsBusy guard; nnr handles its Closed event.
        /// </summary>
        private void OnOpenOptionsWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.optionsWindow == null)
            {
                this.optionsWindow = new OptionsWindow
                {
                    Owner = this
                };
                this.optionsWindow.Closed += this.nnr;
            }
            if (!this.optionsWindow.IsVisible)
            {
                this.optionsWindow.Show();
            }
            if (this.optionsWindow.WindowState == WindowState.Minimized)
            {
                this.optionsWindow.WindowState = WindowState.Normal;
            }
            this.optionsWindow.Activate();
        }
        /// <summary>
        /// The popup menu is closed before the project check, so it closes even when nothing opens.
        /// Passing null leaves the signal window's tab unchanged, and the window then scrolls to
        /// the OD panel.
        /// </summary>
        private void OnShowSignalWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            this.menuPopupButton.IsPopupOpen = false;
            if (!this.HasOpenProject)
            {
                return;
            }
            this.ShowSignalWindow(null);
            this.routeEditor.ScrollToOdPanel();
        }
        /// <summary>
        /// Same as OnShowSignalWindow, but scrolls to the count panel.
        /// </summary>
        private void OnShowPhaseWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            this.menuPopupButton.IsPopupOpen = false;
            if (!this.HasOpenProject)
            {
                return;
            }
            this.ShowSignalWindow(null);
            this.routeEditor.ScrollToCountPanel();
        }
        /// <summary>
        /// Requires an open project. It calls exportPanel.piv(), selects detectorTabItem in
        /// detailTabs, collapses the panels and refreshes issues.
        /// </summary>
        private void OnOpenRouteTab(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.HasOpenProject)
            {
                return;
            }
            this.exportPanel.piv();
            this.detailTabs.SelectedItem = this.detectorTabItem;
            this.SetPanelsExpanded(false);
            this.EnsureIssuesRefreshed();
        }
        private void OnOpenDefaultSignalWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowSignalWindow(null);
        }
        /// <summary>
        /// Creates the CorridorDemandWindow on first use, optionally selects a tab, then brings the
        /// window to the front. A null tabIndex compares unequal to both 0 and 1, so the current
        /// tab is kept.
        /// </summary>
        private void ShowSignalWindow(int? tabIndex)
        {
            if (this.routeEditor == null)
            {
                this.routeEditor = new CorridorDemandWindow(this.VHelperFile);
                this.routeEditor.Owner = this;
                this.routeEditor.Closed += this.OnSignalWindowClosed;
            }
            if (tabIndex == 0)
            {
                this.routeEditor.SelectFirstTab();
            }
            else
            {
                if (tabIndex == 1)
                {
                    this.routeEditor.SelectSecondTab();
                }
            }
            if (!this.routeEditor.IsVisible)
            {
                this.routeEditor.Show();
            }
            if (this.routeEditor.WindowState == WindowState.Minimized)
            {
                this.routeEditor.WindowState = WindowState.Normal;
            }
            this.routeEditor.Activate();
        }
        /// <summary>
        /// Clearing routeEditor makes the next ShowSignalWindow build a new window; project
        /// summaries are refreshed after it closes.
        /// </summary>
        private void OnSignalWindowClosed(object sender, System.EventArgs e)
        {
            this.njr();
            this.routeEditor = null;
            this.UpdateProjectSummaries();
        }
        private void OnInfoWindowClosed(object sender, System.EventArgs e)
        {
            this.njr();
            this.infoWindow = null;
        }
        private void OnAuxWindowClosed(object sender, System.EventArgs e)
        {
            this.auxWindow = null;
        }
        /// <summary>
        /// When the sender is a BackgroundTask, its run() is called on close; ownerWindow is
        /// cleared either way.
        /// </summary>
        private void OnBackgroundTaskClosed(object sender, System.EventArgs e)
        {
            BackgroundTask backgroundTask = sender as BackgroundTask;
            if (backgroundTask != null)
            {
                backgroundTask.run();
            }
            this.ownerWindow = null;
        }
        private void OnDialogWindowClosed(object sender, System.EventArgs e)
        {
            this.dialogWindow = null;
        }
        private void OnViewWindowClosed(object sender, System.EventArgs e)
        {
            this.chartHost = null;
        }
        private void OnSettingsWindowClosed(object sender, System.EventArgs e)
        {
            this.logWindow = null;
        }
        /// <summary>
        /// Shows a message describing the current filter and search text. A filter containing the
        /// text from lookup 114321879 gets a fixed message instead. Otherwise the message holds the
        /// filter description, then the search description when the search text is non-empty, then
        /// an extra line when filter and search are equal, each followed by a newline.
        /// </summary>
        private void OnShowLinkCheck(object sender, System.Windows.RoutedEventArgs e)
        {
            string text = string.Empty;
            // The filter and search texts are read before the IsBusy and network guards, so these
            // calls run even when the handler then returns early.
            string filterText = this.SelectionManager.GetFilterText();
            string searchText = this.SelectionManager.GetSearchText();
            if (this.IsBusy)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            if (filterText.Contains(StringTable.Lookup(114321879)))
            {
                text = StringTable.Lookup(114421969);
            }
            else
            {
                text = text + PathUtilities.BuildRouteDescription(this.networkProvider.CurrentNetwork(), filterText, StringTable.Lookup(114421772), 4) + Environment.NewLine;
                if (!string.IsNullOrEmpty(searchText))
                {
                    text = text + PathUtilities.BuildRouteDescription(this.networkProvider.CurrentNetwork(), searchText, StringTable.Lookup(114421784), 4) + Environment.NewLine;
                }
                if (filterText == searchText)
                {
                    text = text + StringTable.Lookup(114421772) + TextFormat.fxr(filterText, 4) + StringTable.Lookup(114322081) + Environment.NewLine;
                }
            }
            MessageBox.Show(text, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Checks each filtered route against the space-separated IDs in the filter text (include)
        /// and search text (exclude), then offers to apply the results that differ. If the filter
        /// contains the same lookup text that OnShowLinkCheck tests, the handler shows a message
        /// and stops instead.
        /// </summary>
        private void OnRemoveInvalidRoutings(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (this.networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            string text = this.SelectionManager.GetFilterText();
            if (!text.Contains(StringTable.Lookup(114321879)))
            {
                VHelper.VISSIMNetwork vissimNetwork = this.networkProvider.CurrentNetwork();
                List<RouteSegment> allRoutes = System.Linq.Enumerable.ToList<RouteSegment>(this.SelectionManager.GetAllRoutes());
                List<RouteSegment> filteredRoutes = System.Linq.Enumerable.ToList<RouteSegment>(this.SelectionManager.GetFilteredRoutes());

                // Routes hidden by the current filter are counted so the confirmation can mention
                // them; 10 routes with 7 filtered gives 3.
                int skippedCount = allRoutes.Count - filteredRoutes.Count;

                string[] includeIds = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] excludeIds = this.SelectionManager.GetSearchText().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                List<LinkEndState> results = new List<LinkEndState>();
                int activeCount = 0;
                int matchingCount = 0;
                int failedCount = 0;
                foreach (RouteSegment route in filteredRoutes)
                {
                    LinkEndState result;
                    // A false return counts as a failure and gives no result. Results matching the
                    // reference are counted and left alone. Only the rest are collected, and
                    // active ones among them are also counted.
                    if (!vissimNetwork.tcb(route, includeIds, excludeIds, this.VHelperFile, out result))
                    {
                        failedCount++;
                    }
                    else
                    {
                        if (result.MatchesReference())
                        {
                            matchingCount++;
                        }
                        else
                        {
                            if (result.GetIsActive())
                            {
                                activeCount++;
                            }
                            results.Add(result);
                        }
                    }
                }
                if (results.Count == 0)
                {
                    // When nothing needs changing, one message is shown if some routes matched and
                    // none failed, and another otherwise.
                    MessageBox.Show((matchingCount > 0 && failedCount == 0) ? StringTable.Lookup(114422251) : StringTable.Lookup(114421876), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Counts distinct DecisionCodeName values among the collected results, so five
                // results on two decisions give 2.
                int decisionCount = (from result in results
                            select result.ugk().DecisionCodeName).Distinct().ToArray<PairKey<ParkingKind, long>>().Length;

                // Each optional part (skipped, failed, active, matching) is an empty string when
                // its count is zero, so the confirmation mentions only non-zero counts. Each count
                // also picks a singular or plural word by comparing with 1.
                MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114422063), new object[]
				{
					results.Count,
					(results.Count == 1) ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340),
					decisionCount,
					(decisionCount == 1) ? StringTable.Lookup(114327500) : StringTable.Lookup(114327548),
					(skippedCount > 0) ? string.Format(StringTable.Lookup(114422131), skippedCount, (skippedCount == 1) ? StringTable.Lookup(114422517) : StringTable.Lookup(114422502)) : string.Empty,
					(failedCount > 0) ? string.Format(StringTable.Lookup(114422470), failedCount, (failedCount == 1) ? StringTable.Lookup(114422371) : StringTable.Lookup(114422293)) : string.Empty,
					(activeCount > 0) ? string.Format(StringTable.Lookup(114422387), activeCount, (activeCount == 1) ? StringTable.Lookup(114422754) : StringTable.Lookup(114422664)) : string.Empty,
					(matchingCount > 0) ? string.Format(StringTable.Lookup(114422781), matchingCount, (matchingCount == 1) ? StringTable.Lookup(114422371) : StringTable.Lookup(114422293)) : string.Empty
				}), VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    foreach (LinkEndState result in results)
                    {
                        // The one-argument tcb overload applies each collected result; matching
                        // and failed routes are not touched.
                        vissimNetwork.tcb(result);
                    }
                    VHelperFile.HasUnsavedVISSIMChanges = true;
                    vissimNetwork.GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                    // Routing decisions are reloaded after the results are applied, and the map is
                    // redrawn only when the ShowRouting setting is on.
                    this.SelectionManager.RefreshRoutingDecisions();
                    if (VHelper.Properties.Settings.Default.ShowRouting)
                    {
                        this.nja();
                    }
                    MessageBox.Show(results.Count.ToString() + StringTable.Lookup(114422567), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                return;
            }
            MessageBox.Show(StringTable.Lookup(114422576), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Resets all signal controllers, then copies cycle length, offset and coordination from
        /// each ring-barrier controller's loaded data onto the controller. Item1, Item2 and Item3
        /// of the PhaseBuilder tuple feed those three properties in that order. A null tuple, or
        /// data of neither type, leaves the controller unchanged.
        /// </summary>
        private void OnApplySignalTimings(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.networkProvider.CurrentNetwork() != null)
            {
                // ResetSignalControllers clears lastSavedTicks, so the UpdateSignalTimer call at
                // the end does not treat the selected controller as already shown.
                this.ResetSignalControllers();
                foreach (VHelper.VISSIMSignalController vissimSignalController in this.networkProvider.CurrentNetwork().SignalControllers.Values)
                {
                    object controllerData = this.GetSignalControllerData(vissimSignalController);
                    if (controllerData is VHelper.PRBC)
                    {
                        Tuple<int, int, bool> timing = PhaseBuilder.uwl((VHelper.PRBC)controllerData);
                        if (timing != null)
                        {
                            vissimSignalController.CycleLength = timing.Item1;
                            vissimSignalController.OffSet = timing.Item2;
                            vissimSignalController.IsCoordinated = timing.Item3;
                        }
                    } else if (controllerData is ProjectModel)
                    {
                        Tuple<int, int, bool> projectTiming = PhaseBuilder.uwm((ProjectModel)controllerData);
                        if (projectTiming != null)
                        {
                            vissimSignalController.CycleLength = projectTiming.Item1;
                            vissimSignalController.OffSet = projectTiming.Item2;
                            vissimSignalController.IsCoordinated = projectTiming.Item3;
                        }
                    }

                }
                this.SelectionManager.ReloadSignalControllers();
                this.UpdateSignalTimer(this.SelectionManager, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Stops signalTimer, then restarts it only when the selected controller is a ring-barrier
        /// type and is not the one whose ID is stored in lastSavedTicks. For any other selection,
        /// the status overlay is cleared and the stored ID is reset to null.
        /// </summary>
        private void UpdateSignalTimer(object sender, System.EventArgs e)
        {
            this.signalTimer.Stop();
            VHelper.VISSIMSignalController vissimSignalController = this.SelectionManager.GetSelectedController();
            if (vissimSignalController == null || this.networkProvider.CurrentNetwork() == null || !IsRingBarrierController(vissimSignalController))
            {
                this.SelectionManager.GetStatusOverlay().ClearSelection();
                this.lastSavedTicks = null;
                return;
            }
            long? shownId = this.lastSavedTicks;
            long controllerId = vissimSignalController.ID;
            // The stored ID must be non-null and equal the controller's ID. Comparing
            // GetValueOrDefault alone would match a controller with ID 0 when nothing is stored.
            if (shownId.GetValueOrDefault() == controllerId && shownId != null)
            {
                return;
            }
            this.signalTimer.Start();
        }
        /// <summary>
        /// When the current target is SignalControllers, shows the selected ring-barrier
        /// controller's data in the status overlay. If the data cannot be loaded, a message built
        /// from PhaseBuilder.uwg's file name is shown instead. Either way the ID is stored, so the
        /// same controller is not reloaded on the next call.
        /// </summary>
        private void OnSignalControllerSelected(object sender, System.EventArgs e)
        {
            this.signalTimer.Stop();
            VHelper.VISSIMSignalController vissimSignalController = this.SelectionManager.GetSelectedController();
            if (!(this.SelectionManager.GetCurrentTarget() == NetworkObjectKind.SignalControllers && vissimSignalController != null && this.networkProvider.CurrentNetwork() != null && IsRingBarrierController(vissimSignalController)))
            {
                return;
            }
            long? shownId = this.lastSavedTicks;
            long controllerId = vissimSignalController.ID;
            if (shownId.GetValueOrDefault() == controllerId && shownId != null)
            {
                return;
            }
            object controllerData = this.GetSignalControllerData(vissimSignalController);
            if (controllerData == null)
            {
                string directoryName = Path.GetDirectoryName(this.CurrentFilePath);
                string fileName = PhaseBuilder.uwg(vissimSignalController, directoryName);
                // A blank file name from uwg passes null to ShowMessage rather than the bare
                // directory.
                this.SelectionManager.ShowMessage((string.IsNullOrWhiteSpace(fileName) ? null : Path.Combine(directoryName, fileName)));
            }
            else
            {
                this.SelectionManager.GetStatusOverlay().ShowController(vissimSignalController, controllerData);
            }
            this.lastSavedTicks = new long?(vissimSignalController.ID);
        }
        /// <summary>
        /// Three controller types count as ring-barrier controllers, and a null controller is
        /// rejected.
        /// </summary>
        private static bool IsRingBarrierController(VHelper.VISSIMSignalController controller)
        {
            return controller != null && (controller.SignalType == VHelper.VISSIMSignalControllerType.RBC || controller.SignalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || controller.SignalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER);
        }
        /// <summary>
        /// Loads the controller's data relative to the current file's directory.
        /// RINGBARRIERCONTROLLER uses PhaseBuilder.hrt, the other two ring-barrier types use
        /// PhaseBuilder.uwh, and any other controller gives null.
        /// </summary>
        private object GetSignalControllerData(VHelper.VISSIMSignalController controller)
        {
            if (!IsRingBarrierController(controller))
            {
                return null;
            }
            string directory = Path.GetDirectoryName(this.CurrentFilePath);
            object data;
            if (controller.SignalType != VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
            {
                data = PhaseBuilder.uwh(controller, directory);
            }
            else
            {
                data = PhaseBuilder.hrt(controller, directory);
            }
            return data;
        }
        /// <summary>
        /// Stops signalTimer if it exists and calls the one-argument PhaseBuilder.hrt for each
        /// controller in the current network. It then clears the stored shown ID so the next
        /// selection loads afresh.
        /// </summary>
        private void ResetSignalControllers()
        {
            DispatcherTimer dispatcherTimer = this.signalTimer;
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            if (this.networkProvider.CurrentNetwork() != null)
            {
                foreach (VHelper.VISSIMSignalController controller in this.networkProvider.CurrentNetwork().SignalControllers.Values)
                {
                    PhaseBuilder.hrt(controller);
                }
            }
            this.lastSavedTicks = null;
        }
        private void OnLoadSynchroFile(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LoadSynchroNetwork();
        }
        /// <summary>
        /// Asks for a single file. A cancelled dialog returns false or null, which
        /// GetValueOrDefault turns into false, so nothing else happens.
        /// </summary>
        private void LoadSynchroNetwork()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = StringTable.Lookup(114422626);
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = StringTable.Lookup(114422596);
            openFileDialog.Multiselect = false;
            openFileDialog.FilterIndex = 0;
            openFileDialog.DefaultExt = StringTable.Lookup(114318617);
            bool? flag = openFileDialog.ShowDialog();
            if (flag.GetValueOrDefault())
            {
                // The tab switches before the build, so it changes even when building fails.
                this.tabControlMain.SelectedIndex = 1;
                try
                {
                    // The build, the link-flow calculation from turns and the bend external link
                    // flow update run in that order before the network is handed to Paths. Any
                    // exception in these steps is shown with its message and stack trace rather
                    // than propagating.
                    VHelper.SynchroNetwork synchroNetwork = VHelper.SynchroNetworkBuilder.BuildNetwork(openFileDialog.FileName);
                    synchroNetwork.CalculateLinkFlowFromTurns();
                    synchroNetwork.UpdateBendExternalLinkFlows();
                    this.Paths.TrySetSynchroNetwork(synchroNetwork, false);
                    this.Paths.odx();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message + StringTable.Lookup(114327192) + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
