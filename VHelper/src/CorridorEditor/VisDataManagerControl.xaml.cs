/*
 * Fills the data browser's grids and summary texts for a loaded network: routing decisions with
 * their routes, groups built from vehicle compositions, and the item lists for each network object
 * kind. ReloadDecisions rebuilds the decision view, restores a selection, and then calls
 * ShowRoutesFor to rebuild the route view for the selected decision and reselect the routes that
 * are still visible. RouteMatchesFilter combines the linkFilter delegate with space-separated
 * search terms checked by ContainsAllTerms. DecisionMatchesFilter keeps a decision when its own
 * text matches or when any of its routes passes. The fields linkItems, decisionSource and
 * connectorSource carry the selection and views between calls, and UpdateSummary and UpdateButtons
 * recompute counts, labels and enabled states from them afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using VHelper;

namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class DataBrowserControl : UserControl
    {
        /// <summary>
        /// Binds the group grid to a sorted view over the group's components. A null group, or a
        /// null result from uwq(), gives an empty grid instead of an exception.
        /// </summary>
        private void PopulateGroupGrid(RouteGroup group)
        {
            IEnumerable<RouteComponent> components = group != null && group.uwq() != null
                ? group.uwq()
                : Enumerable.Empty<RouteComponent>();

            // A new CollectionViewSource is made on every call, so sort descriptions never pile up
            // on an older view.
            groupSource = new CollectionViewSource { Source = components };
            groupSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114311939), ListSortDirection.Ascending));
            GroupGrid.ItemsSource = groupSource.View;
            // A null group gets a fixed header text; otherwise the header is a prefix followed by
            // the group's ID.
            rgb.Text = group == null ? StringTable.Lookup(114403889) : StringTable.Lookup(114404032) + group.ID.ToString();

            // The count is taken from the view, not the source. Exactly 1 picks the singular word,
            // while 0 or 3 pick the plural.
            int count = groupSource.View.Cast<object>().Count();
            GroupSummary.Text = string.Format(CultureInfo.CurrentCulture,
                StringTable.Lookup(114312184),
                count,
                count == 1 ? StringTable.Lookup(114403864) : StringTable.Lookup(114403852));
        }

        /// <summary>
        /// Joins the group's invariant-culture ID, its Name and each component's ToString() into
        /// one string, and requires every search term to appear in it. A null group never matches.
        /// A group whose uwq() is null is still searched by ID and name.
        /// </summary>
        private static bool MatchesGroupText(RouteGroup group, string text)
        {
            if (group == null)
            {
                return false;
            }

            IEnumerable<string> componentTexts = group.uwq() == null
                ? Enumerable.Empty<string>()
                : group.uwq().Select(component => component.ToString());

            return ContainsAllTerms(string.Join(StringTable.Lookup(114327192),
                new[] { group.ID.ToString(CultureInfo.InvariantCulture), group.Name }.Concat(componentTexts)), text);
        }

        /// <summary>
        /// Counts the items in compositionsView's view, or uses 0 when that source is not yet
        /// built. The same count goes into RouteSummary and DecisionSummary, with the singular word
        /// only for exactly 1.
        /// </summary>
        private void UpdateRouteSummary()
        {
            int count = compositionsView == null ? 0 : compositionsView.View.Cast<object>().Count();
            RouteSummary.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114403565), count);
            DecisionSummary.Text = string.Format(CultureInfo.CurrentCulture,
                StringTable.Lookup(114404073),
                count,
                count == 1 ? StringTable.Lookup(114327128) : StringTable.Lookup(114327478));
        }

        /// <summary>
        /// With no network or no decisionKind, falls back to GetRoutingDecisions, and so does any
        /// kind not listed in the switch. Otherwise it returns the chosen dictionary's values as a
        /// new list ordered by ID, so each call yields a fresh list.
        /// </summary>
        private IList<RoutingDecision> GetDecisions()
        {
            if (network == null || !decisionKind.HasValue)
            {
                return GetRoutingDecisions();
            }

            switch (decisionKind.Value)
            {
                case ParkingKind.Static:
                    return network.StaticRoutingDecisions.Values.OrderBy(decision => decision.ID).ToList();
                case ParkingKind.Partial:
                    return network.PartialRoutingDecisions.Values.OrderBy(decision => decision.ID).ToList();
                case ParkingKind.Parking:
                    return network.ParkingRoutingDecisions.Values.OrderBy(decision => decision.ID).ToList();
                default:
                    return GetRoutingDecisions();
            }
        }

        /// <summary>
        /// Rebuilds the decision and route grids while keeping a selection. An explicit decision or
        /// route argument wins over the current selection. With keepSelection false and both
        /// arguments null, both selections end up cleared.
        /// </summary>
        private void ReloadDecisions(bool keepSelection, RoutingDecision decision, Route route)
        {
            RoutingDecision selectedDecision = decision ?? (keepSelection ? DecisionGrid.SelectedItem as RoutingDecision : null);

            List<Route> selectedRoutes;
            if (route == null)
            {
                // linkItems is copied with ToList because it is cleared further down. Without the
                // copy, the reselect loop would walk an already emptied list.
                selectedRoutes = keepSelection ? linkItems.ToList() : new List<Route>();
            }
            else
            {
                selectedRoutes = new List<Route> { route };
            }

            // When only routes are known, the first decision whose Routes contain the first
            // selected route is selected. For example, reloading with a single route reselects the
            // decision that owns it.
            if (selectedDecision == null && selectedRoutes.Count > 0)
            {
                Route firstRoute = selectedRoutes[0];
                selectedDecision = GetDecisions().FirstOrDefault(item => item.Routes.Values.Contains(firstRoute));
            }

            // isRefreshing stays true while the grids are rebuilt, and the finally block resets it
            // even if a step throws.
            isRefreshing = true;
            try
            {
                // GetDecisions is called again to give the view its own list. The first sort
                // description is the primary order and the second breaks ties.
                decisionSource = new CollectionViewSource { Source = GetDecisions() };
                decisionSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114403957), ListSortDirection.Ascending));
                decisionSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));
                decisionSource.View.Filter = rgp;
                DecisionGrid.ItemsSource = decisionSource.View;

                // Contains checks the filtered view, so a decision hidden by the current filter is
                // not reselected and the selection is cleared instead.
                if (selectedDecision != null && decisionSource.View.Contains(selectedDecision))
                {
                    DecisionGrid.SelectedItem = selectedDecision;
                }
                else
                {
                    DecisionGrid.SelectedItem = null;
                }

                // The route grid follows whatever decision ended up selected; a null selection
                // gives an empty route grid.
                ShowRoutesFor(DecisionGrid.SelectedItem as RoutingDecision);

                // Only the kept routes that appear in the new filtered route view are reselected
                // and put back into linkItems, so linkItems matches the grid's selection.
                RouteGrid.UnselectAll();
                linkItems.Clear();
                foreach (Route item in selectedRoutes)
                {
                    if (connectorSource != null && connectorSource.View.Contains(item))
                    {
                        RouteGrid.SelectedItems.Add(item);
                        linkItems.Add(item);
                    }
                }
            }
            finally
            {
                isRefreshing = false;
            }

            // These follow-up refreshes run after isRefreshing is back to false.
            rht();
            UpdateSummary();
            UpdateButtonVisibility();
            rih();
            rig();
        }

        /// <summary>
        /// Binds the route grid to the decision's routes; a null decision gives an empty view with
        /// no filter. The filter closure captures the decision, so a search that matches the
        /// decision's own text keeps all of its routes that pass linkFilter.
        /// </summary>
        private void ShowRoutesFor(RoutingDecision decision)
        {
            IEnumerable<Route> routes = decision != null
                ? decision.Routes.Values
                : Enumerable.Empty<Route>();

            connectorSource = new CollectionViewSource { Source = routes };
            connectorSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));
            if (decision != null)
            {
                connectorSource.View.Filter = obj => RouteMatchesFilter(obj as Route, decision);
            }

            RouteGrid.ItemsSource = connectorSource.View;
            // The decision text is formatted with the routing type first and the ID second.
            DecisionInfo.Text = decision == null
                ? StringTable.Lookup(114404256)
                : string.Format(StringTable.Lookup(114403907), decision.RoutingType, decision.ID);
            // The count is read from the filtered view, so it shows only the routes that passed
            // the filter.
            RouteCountText.Text = string.Format(StringTable.Lookup(114404275), connectorSource.View.Cast<object>().Count());
        }

        /// <summary>
        /// A decision passes outright when no link filter is set and its own fields match the
        /// search, or the search is empty. In every other case it passes only if some route passes
        /// RouteMatchesFilter. For example, with a link filter active, a decision with matching
        /// text stays hidden unless one of its routes passes the link filter.
        /// </summary>
        private bool DecisionMatchesFilter(RoutingDecision decision)
        {
            if (decision == null)
            {
                return false;
            }

            string search = SearchBox.Text.Trim();
            // The joined text holds the ID, name, routing type, start link and distance,
            // ii1i1i1IIlll, l1lilliIililI and the result of tsz().
            bool matches = string.IsNullOrEmpty(search) || ContainsAllTerms(string.Join(StringTable.Lookup(114327192), new object[]
            {
                decision.ID, decision.Name, decision.RoutingType, decision.StartLinkID, decision.StartDistance,
                decision.ii1i1i1IIlll, decision.l1lilliIililI, decision.tsz()
            }), search);

            if (matches && linkFilter == null)
            {
                return true;
            }

            return decision.Routes.Values.Any(route => RouteMatchesFilter(route, decision));
        }

        /// <summary>
        /// linkFilter acts as a hard gate that runs before any text check. After it, an empty
        /// search passes, and otherwise either the decision's text or the route's text must contain
        /// every term. SearchBox is read fresh on each call.
        /// </summary>
        private bool RouteMatchesFilter(Route route, RoutingDecision decision)
        {
            if (route == null || linkFilter != null && !linkFilter(route))
            {
                return false;
            }

            string search = SearchBox.Text.Trim();
            if (string.IsNullOrEmpty(search))
            {
                return true;
            }

            bool decisionMatches = decision != null && ContainsAllTerms(string.Join(StringTable.Lookup(114327192), new object[]
            {
                decision.ID, decision.Name, decision.RoutingType, decision.StartLinkID, decision.StartDistance,
                decision.ii1i1i1IIlll, decision.l1lilliIililI, decision.tsz()
            }), search);

            // The route text ends with the full component list joined by the same separator, so a
            // term can match a component.
            return decisionMatches || ContainsAllTerms(string.Join(StringTable.Lookup(114327192), new object[]
            {
                route.ID, route.Name, route.RouteDecisionID, route.RoutingType, route.VehicleClass, route.FractionsString,
                route.StartLinkID, route.EndLinkID, route.StartDistance, route.EndDistance, route.EndParkingLot, route.Formula,
                string.Join(StringTable.Lookup(114327192), route.FullComponentList)
            }), search);
        }

        /// <summary>
        /// The result is lazy: the filter runs, and reads SearchBox and linkFilter, only when the
        /// sequence is enumerated. decision must not be null.
        /// </summary>
        private IEnumerable<Route> GetFilteredRoutes(RoutingDecision decision)
        {
            return decision.Routes.Values.Where(route => RouteMatchesFilter(route, decision));
        }

        /// <summary>
        /// Splits the terms on spaces, drops empty entries, and requires each one to appear
        /// anywhere in the text under an ordinal case-insensitive search. Terms need not be whole
        /// words, so "12 ramp" matches "Route 123 onramp". Blank terms give true, because All over
        /// an empty sequence is true.
        /// </summary>
        private static bool ContainsAllTerms(string text, string terms)
        {
            return terms.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(term => text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void UpdateSummary()
        {
            // Before decisionSource exists, the count comes from GetDecisions unfiltered; after
            // that, it comes from the filtered view.
            int decisionCount = decisionSource == null ? GetDecisions().Count : decisionSource.View.Cast<object>().Count();
            int routeCount = CountRoutes();
            DecisionCount.Text = string.Format(StringTable.Lookup(114403565), decisionCount);
            DecisionSummary.Text = string.Format(StringTable.Lookup(114404239), GetRoutingTypeText(), decisionCount, routeCount);
            // UpdateButtons runs last, so the buttons reflect the counts just written.
            UpdateButtons();
        }

        /// <summary>
        /// Recomputes button labels, enabled states, tooltips and the filter hint from linkItems,
        /// GetAllRoutes, GetFilterText, GetSearchText and lastSearch.
        /// </summary>
        private void UpdateButtons()
        {
            // Returns early while any of these controls is still null.
            if (SelectedRoutesButton == null || RoutesButton == null || DistanceMinBox == null || DistanceMaxBox == null ||
                SelectChangedButton == null || FilterToggle == null || FilterBorder == null)
            {
                return;
            }

            // Null entries in linkItems are not counted.
            int selectedCount = linkItems.Count(route => route != null);
            SelectedRoutesButton.Content = string.Format(StringTable.Lookup(114404339), selectedCount);
            SelectedRoutesButton.IsEnabled = selectedCount > 0;

            IList<Route> allRoutes = GetAllRoutes();
            int routeCount = allRoutes.Count(route => route != null);
            RoutesButton.Content = string.Format(StringTable.Lookup(114404310),
                routeCount,
                routeCount == 1 ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340));
            RoutesButton.IsEnabled = routeCount > 0;

            string filterText = GetFilterText();
            string searchText = GetSearchText();
            bool hasFilter = !string.IsNullOrWhiteSpace(filterText);
            bool hasLastSearch = !string.IsNullOrWhiteSpace(lastSearch);
            // The filter counts as applied only when its text equals lastSearch exactly, in a
            // case-sensitive ordinal comparison.
            bool isApplied = hasLastSearch && string.Equals(filterText, lastSearch, StringComparison.Ordinal);
            // The filter counts as a pattern when its text contains this marker string. Patterns
            // turn off the range box, the range button and the changed-route logic.
            bool isPattern = filterText.Contains(StringTable.Lookup(114321879));
            bool matchesSearch = string.Equals(filterText, searchText, StringComparison.Ordinal);

            // Changed routes are computed only for an applied non-pattern filter: they are the
            // non-null routes whose Formula, with null read as empty, contains every filter term.
            // For example, 10 routes with 4 matching formulas give 4 changed and 6 unchanged.
            List<Route> changedRoutes = isApplied && !isPattern
                ? allRoutes.Where(route => route != null && ContainsAllTerms(route.Formula ?? string.Empty, filterText)).ToList()
                : new List<Route>();
            int unchangedCount = allRoutes.Count - changedRoutes.Count;

            SelectMatchesButton.IsEnabled = hasFilter && !isApplied;
            ResetButton.IsEnabled = hasLastSearch || hasFilter || !string.IsNullOrWhiteSpace(searchText);
            ((UIElement)DistanceMaxBox).IsEnabled = hasFilter && !isPattern;
            ApplyRangeButton.IsEnabled = hasFilter && !isPattern;
            // Needs an applied non-pattern filter, a non-blank search text that differs from the
            // filter text, and at least one changed route.
            SelectChangedButton.IsEnabled = isApplied && !isPattern && !string.IsNullOrWhiteSpace(searchText) && !matchesSearch && changedRoutes.Count > 0;
            SelectChangedButton.Content = string.Format(StringTable.Lookup(114404223),
                changedRoutes.Count,
                changedRoutes.Count == 1 ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340));
            SelectChangedButton.ToolTip = unchangedCount > 0 && isApplied && !isPattern
                ? string.Format(StringTable.Lookup(114404558),
                    unchangedCount,
                    unchangedCount == 1 ? StringTable.Lookup(114422517) : StringTable.Lookup(114422502))
                : StringTable.Lookup(114404538);

            // An applied filter sets a fixed light-blue background, a SteelBlue border and
            // semibold text. Otherwise ClearValue drops these local values so the control falls
            // back to its style or default values.
            if (hasLastSearch)
            {
                FilterStatus.Text = string.Format(StringTable.Lookup(114404479), allRoutes.Count);
                FilterToggle.ToolTip = string.Format(StringTable.Lookup(114404774), lastSearch);
                FilterToggle.Background = new SolidColorBrush(Color.FromRgb(221, 235, 247));
                FilterToggle.BorderBrush = Brushes.SteelBlue;
                FilterToggle.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                FilterStatus.Text = StringTable.Lookup(114404848);
                FilterToggle.ToolTip = StringTable.Lookup(114404667);
                FilterToggle.ClearValue(Control.BackgroundProperty);
                FilterToggle.ClearValue(Control.BorderBrushProperty);
                FilterToggle.ClearValue(Control.FontWeightProperty);
            }

            // The branches are checked in order and the first one that holds wins: no filter,
            // pattern, not applied, search equal to filter, some unchanged routes, then all routes
            // changed.
            if (!hasFilter)
            {
                FilterHint.Text = StringTable.Lookup(114404672);
            }
            else if (isPattern)
            {
                FilterHint.Text = isApplied
                    ? string.Format(StringTable.Lookup(114404899), allRoutes.Count)
                    : StringTable.Lookup(114405051);
            }
            else if (!isApplied)
            {
                FilterHint.Text = StringTable.Lookup(114404984);
            }
            else if (matchesSearch && !string.IsNullOrWhiteSpace(searchText))
            {
                FilterHint.Text = StringTable.Lookup(114405262);
            }
            else if (unchangedCount > 0)
            {
                FilterHint.Text = string.Format(StringTable.Lookup(114405317),
                    allRoutes.Count,
                    allRoutes.Count == 1 ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340),
                    changedRoutes.Count,
                    unchangedCount);
            }
            else
            {
                FilterHint.Text = string.Format(StringTable.Lookup(114405144),
                    allRoutes.Count,
                    allRoutes.Count == 1 ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340));
            }
        }

        /// <summary>
        /// Returns the source for currentKind. No network, or an unlisted kind, gives an empty
        /// array. Most cases hand back a dictionary's Values directly, while imported counts,
        /// StreetLight rows and signal heads come from builder methods.
        /// </summary>
        private IEnumerable GetCurrentItems()
        {
            if (network == null)
            {
                return new object[0];
            }

            switch (currentKind)
            {
                case NetworkObjectKind.LinkConnectors:
                    return network.LinkConnectorsDict.Values;
                case NetworkObjectKind.DataCollectionPoints:
                    return network.DCPsDictionary.Values;
                case NetworkObjectKind.Detectors:
                    return network.Detectors.Values;
                case NetworkObjectKind.ConflictAreas:
                    return network.ConflictAreas.Values;
                case NetworkObjectKind.Obstacles:
                    return network.Obstacles.Values;
                case NetworkObjectKind.PavementMarkings:
                    return network.PavementMarkings.Values;
                case NetworkObjectKind.BusStops:
                    return network.BusStopDictionary.Values;
                case NetworkObjectKind.ParkingLots:
                    return network.ParkingLots.Values;
                case NetworkObjectKind.QueueCounters:
                    return network.QueueCounters.Values;
                case NetworkObjectKind.TransitLines:
                    return network.BusLineDictionary.Values;
                case NetworkObjectKind.DTAPaths:
                    return network.DTAPathDict.Values;
                case NetworkObjectKind.VISSIMZones:
                    return network.Zones;
                case NetworkObjectKind.ImportedLinkCounts:
                    return GetLinkConnectorRows();
                case NetworkObjectKind.ImportedTurningCounts:
                    return GetTurningCountRows();
                case NetworkObjectKind.ImportedStreetLightOD:
                    return GetStreetLightRows();
                case NetworkObjectKind.VehicleInputs:
                    return network.VehicleInputs.Values;
                case NetworkObjectKind.Nodes:
                    return network.Nodes.Values;
                case NetworkObjectKind.Sections:
                    return network.Sections.Values;
                case NetworkObjectKind.DesiredSpeedDecisions:
                    return network.DesiredSpeedDecisions.Values;
                case NetworkObjectKind.ReducedSpeedAreas:
                    return network.RSAs.Values;
                case NetworkObjectKind.SignalHeads:
                    return CollectSignalHeads();
                case NetworkObjectKind.TravelTimeMeasurements:
                    return network.TravelTimeMeasurements.Values;
                default:
                    return new object[0];
            }
        }

        /// <summary>
        /// Wraps each non-null composition, ordered by ID, in a RouteGroup together with a lookup
        /// of vehicle types by ID. Any missing collection gives an empty list.
        /// </summary>
        private IList<RouteGroup> GetCompositions()
        {
            if (network == null || network.VehicleTypes == null || network.VehicleCompositions == null)
            {
                return new List<RouteGroup>();
            }

            // GroupBy keeps the first type for each duplicate ID; ToDictionary alone would throw
            // on duplicate keys.
            Dictionary<int, VISSIMVehicleType> vehicleTypes = network.VehicleTypes
                .Where(type => type != null)
                .GroupBy(type => type.ID)
                .ToDictionary(group => group.Key, group => group.First());

            return network.VehicleCompositions.Values
                .Where(composition => composition != null)
                .OrderBy(composition => composition.ID)
                .Select(composition => new RouteGroup(composition, vehicleTypes))
                .ToList();
        }

        /// <summary>
        /// The count rows are built once and the same list is passed to every connector row.
        /// </summary>
        private IList<LinkConnectorRow> GetLinkConnectorRows()
        {
            if (network == null)
            {
                return new List<LinkConnectorRow>();
            }

            List<LinkCountRow> countRows = BuildLinkCountRows();
            return network.LinkConnectorsDict.Values
                .Where(connector => connector != null)
                .OrderBy(connector => connector.ID)
                .Select(connector => new LinkConnectorRow(connector, countRows))
                .ToList();
        }

        /// <summary>
        /// Yields one row for each start time and vehicle class that has at least one connector
        /// count. Rows are ordered by time, and within a time by the fixed class array. For
        /// example, counts Total@0, Truck@0 and Total@900 give rows Total@0, Truck@0 and Total@900.
        /// </summary>
        private List<LinkCountRow> BuildLinkCountRows()
        {
            List<LinkCountRow> rows = new List<LinkCountRow>();
            if (network == null)
            {
                return rows;
            }

            List<int> startTimes = network.LinkConnectorsDict.Values
                .Where(connector => connector?.LinkCounts != null)
                .SelectMany(connector => connector.LinkCounts.Select(count => count.StartTime))
                .Distinct()
                .OrderBy(startTime => startTime)
                .ToList();

            VehicleClass[] vehicleClasses = { VehicleClass.Total, VehicleClass.Truck, VehicleClass.GeneralPurpose, VehicleClass.Express };
            foreach (int startTime in startTimes)
            {
                foreach (VehicleClass vehicleClass in vehicleClasses)
                {
                    if (!HasConnectorsFor(startTime, vehicleClass))
                    {
                        continue;
                    }

                    // The key is the invariant-culture start time, a separator and the enum name,
                    // for example 900 and Truck.
                    LinkCountRow row = new LinkCountRow { Key = MakeCountKey(startTime, vehicleClass) };
                    row.SetLabel(VehicleGroupLabel(vehicleClass) + StringTable.Lookup(114327192) + DescribeInterval(startTime, startTimes));
                    row.StartTime = startTime;
                    row.CountType = vehicleClass;
                    rows.Add(row);
                }
            }

            return rows;
        }

        /// <summary>
        /// Scans every connector on each call, so the total cost grows with start times × 4 classes
        /// × connectors. The caller has already checked that network is not null.
        /// </summary>
        private bool HasConnectorsFor(int startTime, VehicleClass vehicleClass)
        {
            return network.LinkConnectorsDict.Values.Any(connector =>
                connector?.LinkCounts != null &&
                connector.LinkCounts.Any(count => count.StartTime == startTime && count.CountType == vehicleClass));
        }

        private static string MakeCountKey(int startTime, VehicleClass vehicleClass)
        {
            return startTime.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114390148) + vehicleClass.ToString();
        }

        /// <summary>
        /// Total, and any value not listed, falls to the default label.
        /// </summary>
        private static string VehicleGroupLabel(VehicleClass vehicleClass)
        {
            switch (vehicleClass)
            {
                case VehicleClass.Truck:
                    return StringTable.Lookup(114306374);
                case VehicleClass.GeneralPurpose:
                    return StringTable.Lookup(114351294);
                case VehicleClass.Express:
                    return StringTable.Lookup(114306415);
                default:
                    return StringTable.Lookup(114318713);
            }
        }

        /// <summary>
        /// Labels the span from this start time to the next one. The last start time reuses the gap
        /// between the final two, so [0, 900, 1800] with 1800 gives 1800 to 2700. A list with a
        /// single start time gets the time plus a suffix.
        /// </summary>
        private static string DescribeInterval(int startTime, IList<int> startTimes)
        {
            int index = startTimes.IndexOf(startTime);
            if (index >= 0 && index < startTimes.Count - 1)
            {
                return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114401377), startTime, startTimes[index + 1]);
            }

            if (startTimes.Count > 1)
            {
                int step = startTimes[startTimes.Count - 1] - startTimes[startTimes.Count - 2];
                return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114401377), startTime, startTime + step);
            }

            return startTime.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114317214);
        }

        /// <summary>
        /// Makes one row per approach, with nodes taken in ID order. The node-name list is computed
        /// once and shared by every row.
        /// </summary>
        private IList<TurningCountRow> GetTurningCountRows()
        {
            if (network == null)
            {
                return new List<TurningCountRow>();
            }

            IList<string> nodeNames = GetNodeNames();
            return network.Nodes.Values
                .Where(node => node?.Approaches != null)
                .OrderBy(node => node.ID)
                .SelectMany(node => node.Approaches.Select(approach => new TurningCountRow(node, approach, nodeNames)))
                .ToList();
        }

        /// <summary>
        /// Returns an empty list when raw, its StreetLight data or Items() is null. Otherwise it
        /// skips null groups and flattens each group's Rows.
        /// </summary>
        private IList<StreetLightRow> GetStreetLightRows()
        {
            StreetLightData data = raw?.StreetLightODData;
            if (data?.Items() == null)
            {
                return new List<StreetLightRow>();
            }

            return data.Items()
                .Where(group => group != null)
                .SelectMany(group => group.Rows)
                .ToList();
        }

        /// <summary>
        /// Gathers movement names across all approaches, skips blank names, and removes
        /// case-insensitive duplicates, keeping the first name seen. For example, "nb" and "NB"
        /// collapse to whichever comes first. The result is sorted by the upper-invariant form.
        /// </summary>
        private IList<string> GetNodeNames()
        {
            if (network == null)
            {
                return new List<string>();
            }

            return network.Nodes.Values
                .Where(node => node?.Approaches != null)
                .SelectMany(node => node.Approaches)
                .Where(approach => approach != null)
                .SelectMany(approach => approach.MovementNames)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name.ToUpperInvariant())
                .ThenBy(name => name)
                .ToList();
        }
    }
}
