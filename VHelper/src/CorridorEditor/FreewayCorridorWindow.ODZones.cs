/*
 * Drives the origin-destination zone list of the corridor demand window. It filters and summarizes
 * the zone grid, and it locates a zone either on the network map (tab index 0) or on the diagram
 * (tab index 1). Toggling a zone's checkbox clears and rebuilds flow, connection and OD matrix
 * state. The class also completes a managed path's link-connector sequence with the single
 * connector that joins it to its parent path, and it attaches and detaches PropertyChanged
 * handlers on corridors and their children. It reacts to property changes on the loaded file and
 * resets shared view state when the window closes. Link lists are separator-joined text parsed by
 * TryParseLinkIds, so one bad token rejects a whole list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Parses the text into link IDs, keeps only those the search context accepts as network
        /// links, and zooms the map tab to their combined bounds. It returns false at the first
        /// failing step, with a warning box or a status line. A blank displayName falls back to
        /// label. IDs that are not network links are dropped without error: text holding IDs 10 and
        /// 99999, where only 10 is a link, zooms to link 10 alone.
        /// </summary>
        private bool TryLoadCorridorFromText(string linkText, string label, string displayName)
        {
            CorridorSearchContext context = new CorridorSearchContext();
            context.network = networkHost?.networkProvider?.CurrentNetwork();
            if (context.network == null)
            {
                System.Windows.MessageBox.Show(this, StringTable.Lookup(114353844), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            // Null input becomes empty, so a missing value is reported on the status line rather
            // than in a dialog.
            string text = linkText?.Trim() ?? "";
            string name = string.IsNullOrWhiteSpace(displayName) ? label : displayName;

            if (string.IsNullOrWhiteSpace(text))
            {
                WindowStatus = StringTable.Lookup(114330129) + label + StringTable.Lookup(114330221) + name + StringTable.Lookup(114330228);
                return false;
            }

            // A malformed token is the only failure here that opens a dialog; empty input and no
            // matching links only set the status line.
            if (!TryParseLinkIds(text, out List<long> vissimLinkIds))
            {
                System.Windows.MessageBox.Show(this, StringTable.Lookup(114330129) + label + StringTable.Lookup(114330221) + name + StringTable.Lookup(114330536), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            List<long> linkIds = vissimLinkIds.Where(context.IsNetworkLink).ToList();
            if (linkIds.Count == 0)
            {
                WindowStatus = StringTable.Lookup(114330129) + label + StringTable.Lookup(114330221) + name + StringTable.Lookup(114330521);
                return false;
            }

            VHelper.Bounds bounds = GeometryHelper.GetLinkBounds(context.network, linkIds);
            // Null or invalid bounds leave the current map view unchanged.
            if (bounds == null || !GeometryHelper.IsValidBounds(bounds))
            {
                WindowStatus = StringTable.Lookup(114330413) + label + StringTable.Lookup(114330221) + name + StringTable.Lookup(114325023);
                return false;
            }

            // Activates the map tab before its bounds are set.
            networkHost.tabControlMain.SelectedIndex = 0;
            networkHost.SetMapBounds(bounds);
            WindowStatus = StringTable.Lookup(114339991) + label + StringTable.Lookup(114323134) + name;
            return true;
        }

        private void OnSearchKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Return key applies the filter; marking the event handled stops it from
            // going further.
            if (e.Key != Key.Return) return;
            ApplyZoneFilter();
            e.Handled = true;
        }

        private void OnApplyFilterClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyZoneFilter();
        }

        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            // An empty box makes ApplyZoneFilter remove the view filter entirely.
            DemandValueTextBox.Clear();
            ApplyZoneFilter();
        }

        /// <summary>
        /// Clears the grid selection, so no row hidden by the new filter stays selected. It then
        /// stores the trimmed search text in emptyText, which RefreshSummary also reads to pick its
        /// header format.
        /// </summary>
        private void ApplyZoneFilter()
        {
            IntersectionDataGrid.UnselectAll();
            emptyText = DemandValueTextBox.Text.Trim();
            // A null filter shows every zone; otherwise MatchesZoneFilter decides each row.
            OdZoneViewSource.View.Filter = string.IsNullOrEmpty(emptyText) ? null : new Predicate<object>(MatchesZoneFilter);
            RefreshSummary();
        }

        /// <summary>
        /// Joins many zone fields into one string with the shared separator. Every space-separated
        /// search term must then pass ContainsTerm, so terms combine as AND in any order: "12 ramp"
        /// matches only when both terms pass. A search made only of spaces yields no terms, and All
        /// then returns true.
        /// </summary>
        private static bool ZoneMatchesSearch(ZoneRecord zone, string search)
        {
            ZoneSearchContext context = new ZoneSearchContext();
            if (zone == null) return false;
            context.searchText = string.Join(StringTable.Lookup(114327192), new object[] { zone.ZoneId, zone.Label(), zone.Description, zone.Type, zone.Kind, zone.LinkId, zone.Span(), zone.NodeId, zone.Priority(), zone.Tag(), zone.PathType, zone.StreetLightZoneId, zone.DisplayName, zone.Cost, zone.Speed, zone.Weight, zone.Ramp(), zone.Phase(), zone.Lanes(), zone.Stamp(), zone.Name, zone.Address });
            return search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).All(context.ContainsTerm);
        }

        /// <summary>
        /// Writes the header and status texts. The header shows either the plain total or a
        /// shown-of-total pair, depending on whether search text is set. The status holds overall
        /// first and second totals, plus general-purpose and HOT lines for freeway corridors with
        /// express lanes. It returns at once when there is no zone collection.
        /// </summary>
        private void RefreshSummary()
        {
            if (CorridorODZones == null) return;

            if (DemandHeaderText != null)
            {
                // Counts what the view exposes after filtering; total counts the underlying
                // collection.
                int shown = CorridorODZonesView.Cast<object>().Count();
                int total = CorridorODZones.Count;
                // With no search text, the word after the count is chosen by total: 1 takes the
                // first word and 0 or 2 take the second.
                DemandHeaderText.Text = string.IsNullOrEmpty(emptyText) ?
                    string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114312184), total, total == 1 ? StringTable.Lookup(114330433) : StringTable.Lookup(114330493)) :
                    string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114330394), shown, total);
            }

            // The header and status are independent, so a missing status control still lets the
            // header update above.
            if (DemandStatusText == null) return;

            // Both overall totals use the same listed set, each with its own pair of delegates
            // passed to SumWhere.
            List<ZoneRecord> listed = CorridorODZones.Where(DelegateCache.DelegateFactory.IsListedZone).ToList();
            double firstTotal = SumWhere(listed, DelegateCache.DelegateFactory.CountsForFirstTotal, DelegateCache.DelegateFactory.FirstTotalValue);
            double secondTotal = SumWhere(listed, DelegateCache.DelegateFactory.CountsForSecondTotal, DelegateCache.DelegateFactory.SecondTotalValue);
            List<string> lines = new List<string> { FormatStatLine(StringTable.Lookup(114330454), firstTotal, secondTotal) };

            // The two extra lines appear only for a freeway corridor that has at least one
            // express-lane link.
            bool hasExpressLanes = SelectedCorridor != null && SelectedCorridor.CorridorType == CorridorType.Freeway && GetExpressLaneLinkIds().Count > 0;
            if (hasExpressLanes)
            {
                List<ZoneRecord> generalPurposeZones = this.GetZonesForDemandClass(CorridorDemandClass.GeneralPurpose, true);
                double gpFirst = SumWhere(generalPurposeZones, DelegateCache.DelegateFactory.CountsForFirstGpTotal, DelegateCache.DelegateFactory.FirstGpTotalValue);
                double gpSecond = SumWhere(generalPurposeZones, DelegateCache.DelegateFactory.CountsForSecondGpTotal, DelegateCache.DelegateFactory.SecondGpTotalValue);
                // HOT zones are narrowed further by IsListedHotZone, while the general-purpose
                // zones are used as returned.
                List<ZoneRecord> hotZones = this.GetZonesForDemandClass(CorridorDemandClass.HOT, true).Where(DelegateCache.DelegateFactory.IsListedHotZone).ToList();
                double hotFirst = SumWhere(hotZones, DelegateCache.DelegateFactory.CountsForFirstHotTotal, DelegateCache.DelegateFactory.FirstHotTotalValue);
                double hotSecond = SumWhere(hotZones, DelegateCache.DelegateFactory.CountsForSecondHotTotal, DelegateCache.DelegateFactory.SecondHotTotalValue);
                lines.Add(FormatStatLine(StringTable.Lookup(114351294), gpFirst, gpSecond));
                lines.Add(FormatStatLine(StringTable.Lookup(114306554), hotFirst, hotSecond));
            }

            DemandStatusText.Text = string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Passes label, first, second and first minus second as format arguments 0 to 3. For
        /// example, 1200 and 1150 give 50, and the difference goes negative when second is larger.
        /// </summary>
        private static string FormatStatLine(string label, double first, double second)
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                StringTable.Lookup(114330460),
                label,
                first,
                second,
                first - second);
        }

        /// <summary>
        /// Shows the zone on the diagram when tab index 1 is selected. Otherwise, including when
        /// the host or tab control is missing, it selects the zone's connector on the map.
        /// </summary>
        private void OnZoneActivated(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            ZoneRecord zone = element?.DataContext as ZoneRecord;
            if (zone == null) return;

            bool diagramShown = networkHost != null && networkHost.tabControlMain != null && networkHost.tabControlMain.SelectedIndex == 1;
            if (diagramShown) ShowZoneOnDiagram(zone);
            else SelectZoneConnector(zone);
        }

        /// <summary>
        /// Applies a checkbox change to the zone and its corridor, then clears the observed-flow
        /// snapshot and resets flow and connection state before rebuilding the OD matrix and
        /// mapping status.
        /// </summary>
        private void OnZoneCheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            ZoneRecord zone = checkBox?.DataContext as ZoneRecord;
            VHelper.FreewayCorridorDefinition corridor = SelectedCorridor;
            // Zones that cannot route or have a blank label are ignored, and nothing on the zone
            // or corridor changes.
            if (zone == null || corridor == null || !zone.CanRoute || string.IsNullOrWhiteSpace(zone.Label())) return;

            // An indeterminate (null) check state counts as included.
            bool included = checkBox.IsChecked != false;
            zone.IsEnabled = included;
            // The same included flag stored on the zone is passed with the zone label to the
            // corridor.
            corridor.SetZoneKeyExcluded(zone.Label(), included);
            ClearObservedFlowSnapshot();
            ResetFlowState();
            ResetConnectionState();
            NotifyCorridorsChanged();
            RebuildODMatrix();
            UpdateZoneMappingStatus();
            WindowStatus = included ? StringTable.Lookup(114353148) + zone.ZoneId.ToString() + StringTable.Lookup(114330845) : StringTable.Lookup(114353148) + zone.ZoneId.ToString() + StringTable.Lookup(114330770);
        }

        /// <summary>
        /// Looks up the zone's connector in the current network and zooms the map tab to its
        /// bounds. Without a network it shows the same warning as the corridor search.
        /// </summary>
        private bool SelectZoneConnector(ZoneRecord zone)
        {
            VHelper.VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                System.Windows.MessageBox.Show(this, StringTable.Lookup(114353844), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            if (!TryGetZoneConnector(network, zone, out LinkConnector connector))
            {
                // Reports the ID from GetZoneLinkId, which may be the Span value rather than
                // LinkId.
                WindowStatus = StringTable.Lookup(114330676) + GetZoneLinkId(zone).ToString() + StringTable.Lookup(114330655) + zone.ZoneId.ToString() + StringTable.Lookup(114315568);
                return false;
            }

            networkHost.tabControlMain.SelectedIndex = 0;
            networkHost.SetMapBounds(connector.GetBounds());
            WindowStatus = StringTable.Lookup(114330738) + zone.ZoneId.ToString() + StringTable.Lookup(114330704);
            return true;
        }

        /// <summary>
        /// Searches the rendered diagram for the zone's visual. If none is found, it redraws the
        /// zones through ShowInternalZonesFor and searches once more. Only a miss on the second
        /// search sets a status message.
        /// </summary>
        private bool ShowZoneOnDiagram(ZoneRecord zone)
        {
            if (!this.TryFindZoneVisual(zone, out System.Windows.Media.DrawingVisual visual))
            {
                // A false result from the redraw ends the method without a status message.
                if (!this.ShowInternalZonesFor(zone)) return false;
                if (!this.TryFindZoneVisual(zone, out visual))
                {
                    WindowStatus = StringTable.Lookup(114331041) + zone.ZoneId.ToString() + StringTable.Lookup(114331018);
                    return false;
                }
            }

            networkHost.tabControlMain.SelectedIndex = 1;
            this.ZoomToVisual(visual);
            WindowStatus = StringTable.Lookup(114330738) + zone.ZoneId.ToString() + StringTable.Lookup(114331125);
            return true;
        }

        private bool ShowInternalZonesFor(ZoneRecord zone)
        {
            // Only internal-transfer zones switch internal zone display on, and nothing here
            // switches it off. ApplyOdZones runs for any zone, including null.
            if (zone != null && zone.IsInternalTransfer()) ShowInternalCorridorODZonesOnStickDiagram = true;
            return this.ApplyOdZones(true, true, true);
        }

        private bool TryFindZoneVisual(ZoneRecord zone, out System.Windows.Media.DrawingVisual visual)
        {
            visual = null;
            // An empty canvas has no visuals to search.
            if (zone == null || networkHost == null || networkHost.Paths == null || networkHost.Paths.zoomableCanvas == null || networkHost.Paths.zoomableCanvas.IsContentEmpty()) return false;
            System.Windows.Media.DrawingVisual root = networkHost.Paths.zoomableCanvas.GetVisual();
            return root != null && FindVisualByZoneId(root, zone.ZoneId, out visual);
        }

        /// <summary>
        /// Searches depth-first in pre-order: the visual's own Tag is checked before its children,
        /// in child order, and the first ZoneRecord with a matching ZoneId wins. Children that are
        /// not DrawingVisual cast to null and return false.
        /// </summary>
        private static bool FindVisualByZoneId(System.Windows.Media.DrawingVisual visual, int zoneId, out System.Windows.Media.DrawingVisual found)
        {
            found = null;
            if (visual == null) return false;

            // ReadLocalValue returns DependencyProperty.UnsetValue when Tag is not set locally,
            // and the as-cast turns that into null.
            ZoneRecord tagged = visual.ReadLocalValue(System.Windows.FrameworkElement.TagProperty) as ZoneRecord;
            if (tagged != null && tagged.ZoneId == zoneId)
            {
                found = visual;
                return true;
            }

            foreach (object child in visual.Children)
            {
                System.Windows.Media.DrawingVisual childVisual = child as System.Windows.Media.DrawingVisual;
                if (FindVisualByZoneId(childVisual, zoneId, out found)) return true;
            }

            return false;
        }

        /// <summary>
        /// Zooms to a rectangle centered on the visual with a minimum size relative to the content.
        /// For wide content the minimum is 8% of the width and 35% of the height; for tall content
        /// the two fractions swap. For content of 1000x200 and a 10x10 visual, the target is 80x70.
        /// For a positive fit scale, the zoom limit is 15 times that scale capped at 10: 0.5 gives
        /// 7.5 and 2 gives 10.
        /// </summary>
        private void ZoomToVisual(System.Windows.Media.DrawingVisual visual)
        {
            if (visual == null || networkHost == null || networkHost.Paths == null || networkHost.Paths.zoomableCanvas == null) return;

            System.Windows.Rect visualBounds = GetVisualBounds(visual);
            if (visualBounds.IsEmpty) return;

            DiagramView view = networkHost.Paths;
            // The diagram is made visible and laid out before its content bounds are read, so
            // those bounds reflect the current layout.
            view.EnsureDiagramVisible();
            view.UpdateLayout();
            System.Windows.Rect contentBounds = view.Diagram.GetContentBounds();
            if (contentBounds.IsEmpty) return;

            bool isWide = contentBounds.Width >= contentBounds.Height;
            double width = System.Math.Max(visualBounds.Width, contentBounds.Width * (isWide ? 0.08 : 0.35));
            double height = System.Math.Max(visualBounds.Height, contentBounds.Height * (isWide ? 0.35 : 0.08));
            System.Windows.Rect target = new System.Windows.Rect(visualBounds.Left + visualBounds.Width / 2 - width / 2, visualBounds.Top + visualBounds.Height / 2 - height / 2, width, height);
            double scale = view.Diagram.GetFitScale();
            double maxScale = System.Math.Min(10, System.Math.Max(scale, scale * 15));
            view.ZoomToRect(target, 32, maxScale);
        }

        /// <summary>
        /// Returns the visual's own content bounds mapped into the root visual's coordinates. When
        /// the visual is the root, the transform is null, or it cannot be obtained, the bounds come
        /// back unmapped.
        /// </summary>
        private System.Windows.Rect GetVisualBounds(System.Windows.Media.DrawingVisual visual)
        {
            if (visual == null || networkHost == null || networkHost.Paths == null || networkHost.Paths.zoomableCanvas == null) return System.Windows.Rect.Empty;

            System.Windows.Rect bounds = visual.ContentBounds;
            if (bounds.IsEmpty) return bounds;

            System.Windows.Media.DrawingVisual root = networkHost.Paths.zoomableCanvas.GetVisual();
            if (root == null || root == visual) return bounds;

            try
            {
                System.Windows.Media.GeneralTransform transform = visual.TransformToAncestor(root);
                if (transform != null) return transform.TransformBounds(bounds);
            }
            catch (System.InvalidOperationException) { return bounds; }
            catch (System.ArgumentException) { return bounds; }

            return bounds;
        }

        /// <summary>
        /// Tries the ID from GetZoneLinkId first, then LinkId; non-positive IDs are skipped. For
        /// example, Span 15 missing from the dictionary and LinkId 7 present finds connector 7.
        /// With Span 0, both tries use the same ID.
        /// </summary>
        private static bool TryGetZoneConnector(VHelper.VISSIMNetwork network, ZoneRecord zone, out LinkConnector connector)
        {
            connector = null;
            if (network == null || network.LinkConnectorsDict == null || zone == null) return false;

            long linkId = GetZoneLinkId(zone);
            if (linkId > 0 && network.LinkConnectorsDict.TryGetValue(linkId, out connector)) return true;
            return zone.LinkId > 0 && network.LinkConnectorsDict.TryGetValue(zone.LinkId, out connector);
        }

        /// <summary>
        /// A positive Span value takes precedence over LinkId; null gives 0.
        /// </summary>
        private static long GetZoneLinkId(ZoneRecord zone)
        {
            if (zone == null) return 0;
            return zone.Span() > 0 ? zone.Span() : zone.LinkId;
        }

        /// <summary>
        /// Only refreshes the detector panel; without a host it does nothing.
        /// </summary>
        private void ResetNetworkView()
        {
            if (networkHost == null) return;
            networkHost.RefreshDetectorPanel(true);
        }

        /// <summary>
        /// Completes a non-general-purpose path in a non-arterial corridor by joining its ends to
        /// the parent path. A first or last element that is a network link outside the parent's
        /// links gets the connector between it and the parent added at that end, but only when
        /// exactly one such connector exists. With several, a status message is set and that end is
        /// unchanged; with none, nothing is said. For example, with parent links {1,2}, path 5 then
        /// 6, and single connectors 900 and 901, the result is 900, 5, 6, 901. It returns true only
        /// when the stored sequence text changes.
        /// </summary>
        private bool SyncPathConnectors(VHelper.FreewayPathDefinition path)
        {
            VHelper.FreewayCorridorDefinition corridor = FindPathCorridor(path);
            if (path == null || corridor == null || corridor.CorridorType == VHelper.CorridorType.Arterial || path.PathType == FreewayPathType.GeneralPurpose) return false;

            VHelper.VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null) return false;
            // Returns early only when ResolveParentPath and WouldCreateParentCycle both report
            // false.
            if (!this.ResolveParentPath(path) && !WouldCreateParentCycle(corridor, path, path.ParentPathId)) return false;

            VHelper.FreewayPathDefinition parent = corridor.GetPathById(path.ParentPathId);
            if (parent == null || string.IsNullOrWhiteSpace(parent.LinkConnectorSequence) || string.IsNullOrWhiteSpace(path.LinkConnectorSequence)) return false;
            if (!TryParseLinkIds(path.LinkConnectorSequence, out List<long> sequence) || sequence.Count == 0) return false;
            // Only parent IDs that are network links are kept, so connector IDs in the parent's
            // sequence do not count as parent links.
            HashSet<long> parentLinks = ParseExistingLinkIds(network, parent.LinkConnectorSequence);
            if (parentLinks.Count == 0) return false;

            bool changed = false;
            string message = string.Empty;
            long firstId = sequence[0];
            if (network.IsLink(firstId) && !parentLinks.Contains(firstId))
            {
                List<ConnectorRecord> entries = FindEntryConnectors(network, parentLinks, firstId);
                if (entries.Count == 1)
                {
                    sequence.Insert(0, entries[0].ID);
                    path.ParentEntryConnectorID = entries[0].ID;
                    changed = true;
                }
                else if (entries.Count > 1)
                {
                    message = StringTable.Lookup(114331074) + path.Name + StringTable.Lookup(114330901);
                }
            }

            // Read after any insertion at the front. For a one-element sequence [5] that became
            // [900, 5], the last element is still 5.
            long lastId = sequence[sequence.Count - 1];
            if (network.IsLink(lastId) && !parentLinks.Contains(lastId))
            {
                List<ConnectorRecord> exits = FindExitConnectors(network, parentLinks, lastId);
                if (exits.Count == 1)
                {
                    sequence.Add(exits[0].ID);
                    path.ParentExitConnectorID = exits[0].ID;
                    changed = true;
                }
                else if (exits.Count > 1)
                {
                    // When both ends are ambiguous, this exit message replaces the entry message.
                    message = StringTable.Lookup(114330946) + path.Name + StringTable.Lookup(114330901);
                }
            }

            // A message is shown even when the other end changed; the success status below then
            // replaces it.
            if (!string.IsNullOrWhiteSpace(message)) WindowStatus = message;
            if (!changed) return false;

            string joined = string.Join(StringTable.Lookup(114327192), sequence);
            // No write and a false result when the rebuilt text equals the trimmed existing text.
            if (string.Equals(path.LinkConnectorSequence?.Trim(), joined, StringComparison.Ordinal)) return false;
            path.LinkConnectorSequence = joined;
            WindowStatus = StringTable.Lookup(114331287) + path.Name + StringTable.Lookup(114325023);
            return true;
        }

        /// <summary>
        /// Returns the first corridor the filter accepts for the path, or null for a null path or
        /// no match.
        /// </summary>
        private VHelper.FreewayCorridorDefinition FindPathCorridor(VHelper.FreewayPathDefinition path)
        {
            PathCorridorFilter filter = new PathCorridorFilter();
            filter.path = path;
            if (filter.path == null) return null;
            return Corridors.FirstOrDefault(filter.Matches);
        }

        /// <summary>
        /// Splits on the separator from the string table and drops empty entries. Any token that
        /// long.TryParse rejects fails the whole parse, though the list keeps the IDs parsed before
        /// it. Text made only of separators returns true with an empty list, and duplicate IDs are
        /// kept.
        /// </summary>
        private static bool TryParseLinkIds(string text, out List<long> linkIds)
        {
            linkIds = new List<long>();
            if (string.IsNullOrWhiteSpace(text)) return false;

            string[] parts = text.Split(new[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (!long.TryParse(part, out long id)) return false;
                linkIds.Add(id);
            }

            return true;
        }

        /// <summary>
        /// Returns an empty set for a null network or unparsable text; IDs that are not links are
        /// dropped and duplicates collapse.
        /// </summary>
        private static HashSet<long> ParseExistingLinkIds(VHelper.VISSIMNetwork network, string text)
        {
            HashSet<long> links = new HashSet<long>();
            if (network == null || !TryParseLinkIds(text, out List<long> ids)) return links;
            foreach (long id in ids)
                if (network.IsLink(id)) links.Add(id);
            return links;
        }

        /// <summary>
        /// Collects every network connector that ConnectorLinkFilter accepts for the given link as
        /// destination and the parent links as origins.
        /// </summary>
        private static List<ConnectorRecord> FindEntryConnectors(VHelper.VISSIMNetwork network, HashSet<long> parentLinks, long linkId)
        {
            ConnectorLinkFilter filter = new ConnectorLinkFilter();
            filter.destinationId = linkId;
            filter.originIds = parentLinks;
            return network.Connectors.Values.Where(filter.Matches).ToList();
        }

        /// <summary>
        /// Collects every network connector that ConnectorEndFilter accepts for the given link as
        /// origin and the parent links as its link set.
        /// </summary>
        private static List<ConnectorRecord> FindExitConnectors(VHelper.VISSIMNetwork network, HashSet<long> parentLinks, long linkId)
        {
            ConnectorEndFilter filter = new ConnectorEndFilter();
            filter.originId = linkId;
            filter.linkIds = parentLinks;
            return network.Connectors.Values.Where(filter.Matches).ToList();
        }

        /// <summary>
        /// Attaches this window's handlers to the corridor and to each path, connection and
        /// observed flow it holds now. Calls must be paired with UnsubscribeCorridorEvents, because
        /// subscribing twice attaches each handler twice. Children added later are not covered
        /// here.
        /// </summary>
        private void SubscribeCorridorEvents(VHelper.FreewayCorridorDefinition corridor)
        {
            corridor.PropertyChanged += this.OnCorridorChanged;
            foreach (VHelper.FreewayPathDefinition path in corridor.Paths)
            {
                if (path != null) path.PropertyChanged += this.OnPathPropertyChanged;
            }
            if (corridor.PathConnections != null) foreach (VHelper.FreewayPathConnectionDefinition connection in corridor.PathConnections) if (connection != null) connection.PropertyChanged += this.OnPathConnectionPropertyChanged;
            if (corridor.ArterialObservedFlows != null) foreach (VHelper.ArterialObservedFlowDefinition flow in corridor.ArterialObservedFlows) if (flow != null) flow.PropertyChanged += this.OnArterialFlowPropertyChanged;
        }

        private void UnsubscribeCorridorEvents(VHelper.FreewayCorridorDefinition corridor)
        {
            corridor.PropertyChanged -= this.OnCorridorChanged;
            foreach (VHelper.FreewayPathDefinition path in corridor.Paths)
            {
                if (path != null) path.PropertyChanged -= this.OnPathPropertyChanged;
            }
            if (corridor.PathConnections != null) foreach (VHelper.FreewayPathConnectionDefinition connection in corridor.PathConnections) if (connection != null) connection.PropertyChanged -= this.OnPathConnectionPropertyChanged;
            if (corridor.ArterialObservedFlows != null) foreach (VHelper.ArterialObservedFlowDefinition flow in corridor.ArterialObservedFlows) if (flow != null) flow.PropertyChanged -= this.OnArterialFlowPropertyChanged;
        }

        /// <summary>
        /// Detaches handlers from every non-null corridor in Corridors.
        /// </summary>
        private void UnsubscribeAllCorridors()
        {
            foreach (VHelper.FreewayCorridorDefinition corridor in Corridors)
            {
                if (corridor != null) UnsubscribeCorridorEvents(corridor);
            }
        }

        /// <summary>
        /// Dispatches on the changed property name. The first branch clears count locations, then
        /// reapplies the overlay, assignments and statuses and rebuilds the OD matrix. Observed
        /// flow is reapplied only for the general-purpose demand class with a valid snapshot.
        /// </summary>
        private void OnVHelperFilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Lookup(114331328))
            {
                ClearCountLocations();
                RefreshCorridorOverlay();
                UpdateDisplayPeriodSummary();
                ApplyCorridorAssignments();
                if (SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose && IsObservedFlowSnapshotValid())
                {
                    ApplyObservedFlowToZones();
                    ApplyGeneralPurposeVolumes();
                }

                UpdateZoneMappingStatus();
                UpdateDemandMappingStatus();
                RebuildODMatrix();
                this.UpdateArterialStatuses();
                // The && binds tighter than ||, so labels refresh when link labels are on with the
                // matching connector label mode, or node result labels are on with the matching
                // resolved node label.
                if (VHelper.Properties.Settings.Default.ShowLinkLabel && VHelper.Properties.Settings.Default.LinkConnectorLabelMode == StringTable.Lookup(114319175) || VHelper.Properties.Settings.Default.ShowNodeResultLabelsOnMap && NodeDiagramRenderer.ResolveNodeLabel() == StringTable.Lookup(114319175))
                    networkHost.RefreshMapLabels();
            }
            else if (e.PropertyName == StringTable.Lookup(114331171))
            {
                RefreshDayOptions();
            }
            else if (e.PropertyName == StringTable.Lookup(114331195) || e.PropertyName == StringTable.Lookup(114331164) || e.PropertyName == StringTable.Lookup(114331263))
            {
                UpdateAnalysisPeriodSummary();
            }
        }

        /// <summary>
        /// Marks the window detached first, stops the timer and removes its tick handler, then
        /// clears the shared zone display flags and zones on IViewController. It finally removes
        /// the file and corridor handlers, so later changes no longer reach this window.
        /// </summary>
        private void OnWindowClosing(object sender, EventArgs e)
        {
            isDetached = true;
            ClearCountLocations();
            refreshTimer.Stop();
            refreshTimer.Tick -= this.OnOverlayTimerTick;
            if (networkHost?.tabControlMain != null)
            {
                networkHost.tabControlMain.SelectionChanged -= this.OnNetworkSelectionChanged;
            }

            IViewController.ShowCorridorODZonesOnStickDiagram = false;
            IViewController.ShowInternalCorridorODZonesOnStickDiagram = false;
            IViewController.SetCorridorODZones(null);
            ResetNetworkView();
            if (VHelperFile != null) VHelperFile.PropertyChanged -= OnVHelperFilePropertyChanged;
            UnsubscribeAllCorridors();
        }

        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDayOptions();
        }

        private void OnReloadClick2(object sender, System.Windows.RoutedEventArgs e)
        {
            RebuildFeasibilityMatrix();
        }

        /// <summary>
        /// Deletes every vehicle composition after a Yes/No confirmation whose default answer is
        /// No. It then marks the file as having unsaved changes, records the edit, and refreshes
        /// the panels and summary.
        /// </summary>
        private void OnDeleteCompositionsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            VHelper.VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            // A missing network gives a count of 0 and returns early, so network is not null in
            // the steps below.
            int count = network?.VehicleCompositions.Count ?? 0;
            if (count == 0)
            {
                RefreshNetworkSummary();
                return;
            }

            System.Windows.MessageBoxResult answer = System.Windows.MessageBox.Show(
                this,
                StringTable.Lookup(114331217) + count.ToString(StringTable.Lookup(114314433), System.Globalization.CultureInfo.CurrentCulture) + StringTable.Lookup(114331567) + (count == 1 ? StringTable.Lookup(114327128) : StringTable.Lookup(114327478)) + StringTable.Lookup(114331583),
                StringTable.Lookup(114331550),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question,
                System.Windows.MessageBoxResult.No);
            if (answer != System.Windows.MessageBoxResult.Yes) return;

            network.DeleteAllVehicleCompositions();
            VHelperFile.HasUnsavedVISSIMChanges = true;
            network.GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
            networkHost.ResetSecondaryPanel();
            networkHost.RefreshErrorMessages();
            RefreshNetworkSummary();
            // Uses the count taken before deletion, so the message reports how many were removed.
            WindowStatus = count.ToString(StringTable.Lookup(114314433), System.Globalization.CultureInfo.CurrentCulture) + StringTable.Lookup(114331567) + (count == 1 ? StringTable.Lookup(114331604) : StringTable.Lookup(114331644)) + StringTable.Lookup(114331438);
        }
    }
}
