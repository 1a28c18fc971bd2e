/*
 * Drives the hover info panel, the status tooltip and via-point editing for static routes on the
 * map, and switches between per-layer editing modes. Via points live in routeCache under a
 * (decision ID, route ID) key. GetRouteOptions re-sorts them by distance along the route and
 * writes that order back, so clicks, classification and position lists all see the same order.
 * ClassifyRoutes splits a route's connectors around a pointer distance into a LaneLayer, and
 * BuildRouteCandidate uses that layer to try every insert position. BuildModes fills options,
 * which mode activation, SelectElement and RefreshTooltips depend on. Travel-time picking takes
 * two clicks: the first stores selectedPosition and the second passes both positions to
 * RequestRoute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;

namespace Views
{
    using Route = global::RouteChoice; // the decision's route (end link, end distance, via links), as RouteChoice holds it
    public sealed partial class RouteEditorControl : UserControl
    {

        /// <summary>Places the info panel beside the mouse pointer, inside the map area.</summary>
        private void PositionInfoPanel()
        {
            // Converts the pointer from hitTester coordinates into mapHost coordinates, the space
            // the bounds checks below compare against.
            Point point = hitTester.TranslatePoint(lastMousePosition, mapHost);
            // Measuring with unbounded space yields the panel's natural size even before layout
            // has arranged it.
            InfoBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = InfoBorder.DesiredSize;

            // The default placement is 18 units right of and 22 below the pointer.
            double left = point.X + 18d;
            double top = point.Y + 22d;

            // Flips to the left side when the panel would overflow: pointer x 900, width 200, map
            // width 1000 gives 918 + 200 > 1000, so left becomes 900 - 12 - 200 = 688. It is
            // clamped at 0 when the panel is wider than the space left.
            if (left + size.Width > mapHost.ActualWidth)
            {
                left = Math.Max(0d, point.X - 12d - size.Width);
            }
            // The same flip vertically, placing the panel above the pointer and clamping at 0.
            if (top + size.Height > mapHost.ActualHeight)
            {
                top = Math.Max(0d, point.Y - 12d - size.Height);
            }

            Canvas.SetLeft(InfoBorder, left);
            Canvas.SetTop(InfoBorder, top);
        }

        private void SetLabel(string text)
        {
            // Capitalises only the first character using the current culture. An empty string is
            // kept as is, and because ?? in RefreshTooltip replaces only null, an empty label
            // blanks the subtitle instead of falling back to the route status.
            labelText = string.IsNullOrEmpty(text)
                ? text
                : char.ToUpper(text[0], CultureInfo.CurrentCulture).ToString() + text.Substring(1);
            RefreshTooltip();
        }

        /// <summary>Updates the status panel of the routing editor.</summary>
        private void RefreshTooltip()
        {
            if (statusBorder == null)
            {
                return;
            }

            TryResolveRoute(out RoutingDecision decision, out Route route);

            // A selected vertex overrides every other state, including a mode that owns the status
            // panel.
            if (IsVertexSelected())
            {
                statusBorder.Visibility = Visibility.Visible;
                tooltipTitle.Text = LocalizedStrings.GetString(1924192331);
                NodeSubtitleText.Text = labelText ?? string.Empty;
                return;
            }

            // When the active mode fills the status panel itself (its UpdateInfo), its visibility
            // and text are left as that mode set them.
            if (activeModeHandler?.UpdateInfo() ?? false)
            {
                return;
            }

            // The panel is shown during routing editing or whenever a decision is resolved, even
            // outside routing editing.
            bool visible = IsRoutingEditing() || decision != null;
            statusBorder.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                return;
            }

            if (route != null)
            {
                // The format receives the decision ID, the route ID and a label for the route's
                // end link; GetLinkLabel falls back to EndLinkID when the road is not found.
                tooltipTitle.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924192732),
                    decision.ID, route.ID, GetLinkLabel(GetNetwork2().GetRoad(route.EndLinkID), route.EndLinkID));
            }
            else if (decision != null)
            {
                // Exactly one route selects a fixed singular text; any other count, including 0,
                // is written as the number plus a suffix, so 3 routes give "3" followed by the
                // suffix.
                tooltipTitle.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924192666),
                    decision.ID, decision.StartLinkID,
                    decision.Routes.Count == 1
                        ? LocalizedStrings.GetString(1924192750)
                        : decision.Routes.Count.ToString() + LocalizedStrings.GetString(1924436396));
            }
            else
            {
                tooltipTitle.Text = LocalizedStrings.GetString(1924192678);
            }

            // An explicitly set label takes precedence over the computed route status.
            NodeSubtitleText.Text = labelText ?? GetRouteStatus(decision, route);
        }

        private string GetRouteStatus(RoutingDecision decision, Route route)
        {
            // Outside routing editing one fixed text is used; inside it, the text depends on
            // whether a route, only a decision, or neither is resolved.
            if (!IsRoutingEditing())
            {
                return LocalizedStrings.GetString(1924192843);
            }
            if (route != null)
            {
                return LocalizedStrings.GetString(1924192561);
            }
            return decision != null
                ? LocalizedStrings.GetString(1924192958)
                : LocalizedStrings.GetString(1924192975);
        }

        private string GetPositionText(LinkPosition position)
        {
            string label = GetLinkLabel(position.GetPolyline(), 0L);
            string separator = LocalizedStrings.GetString(1924595226);
            // Without a network the distance falls back to a plain number formatted with a
            // localized format string instead of the editor's distance formatter.
            string distance = GetNetwork()?.FormatDistance(position.Distance)
                ?? position.Distance.ToString(LocalizedStrings.GetString(1924566194), CultureInfo.CurrentCulture);
            return label + separator + distance;
        }

        private static string GetLinkLabel(RoadElement road, long fallbackId)
        {
            // The prefix depends on whether the road is a SegmentProfile; a null road fails that
            // test, so it gets the second prefix together with fallbackId.
            return (road is SegmentProfile ? LocalizedStrings.GetString(1924553993) : LocalizedStrings.GetString(1924553989))
                + (road?.ID ?? fallbackId).ToString(CultureInfo.CurrentCulture);
        }

        private void RaiseMessage(string message)
        {
            // Empty or null messages are not raised, but the tooltip is refreshed in every case.
            if (!string.IsNullOrEmpty(message))
            {
                MessageRaised?.Invoke(this, message);
            }
            RefreshTooltip();
        }

        private bool TryLocateOnRoute2(RoutingDecision decision, Route route, RouteConnector connector, out double distance)
        {
            // Locates the connector along the route's path from the decision's start link and
            // distance, through the route's connector, to the route's end link and distance; only
            // the distance along the route is passed back.
            return GetNetwork2().TryLocateOnRoute(decision.StartLinkID, decision.StartDistance, route.ComponentLinkConnector,
                route.EndLinkID, route.EndDistance, connector, out int segmentIndex, out distance);
        }

        /// <summary>Returns the via points of a route, ordered by their distance along the route.</summary>
        private List<RouteConnector> GetRouteOptions(RoutingDecision decision, Route route)
        {
            // Keying on both IDs keeps the same route ID under different decisions in separate
            // entries.
            Tuple<long, long> key = Tuple.Create(decision.ID, route.ID);

            // A missing or empty entry returns a fresh empty list without touching the cache.
            if (!routeCache.TryGetValue(key, out List<RouteConnector> cached) || cached.Count == 0)
            {
                return new List<RouteConnector>();
            }

            List<Tuple<RouteConnector, double>> located = new List<Tuple<RouteConnector, double>>();
            foreach (RouteConnector connector in cached)
            {
                // Connectors that can no longer be located on the route are dropped, and because
                // the cache is overwritten below they are gone from it for good.
                if (TryLocateOnRoute2(decision, route, connector, out double distance))
                {
                    located.Add(Tuple.Create(connector, distance));
                }
            }

            // OrderBy is a stable sort, so connectors at equal distances keep their previous
            // relative order.
            List<RouteConnector> ordered = located.OrderBy(item => item.Item2).Select(item => item.Item1).ToList();
            routeCache[key] = ordered;
            // Returns a copy, so callers may add or remove items without changing the cache until
            // they write the list back.
            return new List<RouteConnector>(ordered);
        }

        private LaneLayer ClassifyRoutes(RoutingDecision decision, Route route, double limit)
        {
            // startLane becomes the option at or before the limit with the greatest distance,
            // endLane the option after the limit with the smallest distance. Example: options at
            // 10, 40 and 70 with limit 50 give startLane 40 (below = 40) and endLane 70 (above =
            // 70).
            LaneLayer layer = new LaneLayer();
            double below = double.NegativeInfinity;
            double above = double.PositiveInfinity;

            foreach (RouteConnector connector in GetRouteOptions(decision, route))
            {
                if (!TryLocateOnRoute2(decision, route, connector, out double distance))
                {
                    continue;
                }
                if (distance <= limit && distance > below)
                {
                    layer.startLane = connector;
                    below = distance;
                }
                else if (distance > limit && distance < above)
                {
                    layer.endLane = connector;
                    above = distance;
                }
            }

            // Sorts the connectors returned by GetCachedRouteLinks against the two bounds: at or
            // before below go to leftLanes, at or after above to otherLanes, strictly between to
            // rightLanes. With the example bounds, a connector at 40 lands in leftLanes and one at
            // 55 in rightLanes. With no startLane, below stays negative infinity and leftLanes
            // stays empty.
            foreach (RouteConnector connector in GetCachedRouteLinks(decision.ID, route.ID))
            {
                if (!TryLocateOnRoute2(decision, route, connector, out double distance))
                {
                    continue;
                }
                if (distance <= below)
                {
                    layer.leftLanes.Add(connector);
                }
                else if (distance >= above)
                {
                    layer.otherLanes.Add(connector);
                }
                else
                {
                    layer.rightLanes.Add(connector);
                }
            }

            return layer;
        }

        private LaneLayer ClassifyAtPoint(object target, Point point)
        {
            // Only resolved routes can be classified; anything else yields null.
            if (!TryResolveRoute(out RoutingDecision decision, out Route route) || route == null)
            {
                return null;
            }
            if (target is VISSIMRouteEndMarker)
            {
                // An end marker uses an infinite limit, so every option counts as lying before the
                // pointer: the last one becomes startLane and endLane stays null.
                return ClassifyRoutes(decision, route, double.PositiveInfinity);
            }
            if (!(target is JunctionMarker))
            {
                return null;
            }

            // For a junction marker the limit is the route distance of the link position under the
            // point.
            LinkPosition position = FindRouteCandidatePosition(point);
            if (position.IsNull() || !TryLocateOnRoute2(decision, route, new RouteConnector(position.GetPolyline().ID, position.Distance), out double distance))
            {
                // If that point cannot be found or located on the route, the limit falls back to
                // 0, so only options at distance 0 or less can become startLane.
                return ClassifyRoutes(decision, route, 0d);
            }
            return ClassifyRoutes(decision, route, distance);
        }

        /// <summary>Adds a via point at the clicked position, or removes the one under the pointer.</summary>
        private void HandleRouteClick(Point point)
        {
            if (!TryResolveRoute(out RoutingDecision decision, out Route route) || route == null)
            {
                return;
            }

            // Clicks that do not land on a candidate link position do nothing.
            LinkPosition position = FindRouteCandidatePosition(point);
            if (position.IsNull())
            {
                return;
            }

            List<RouteConnector> options = GetRouteOptions(decision, route);
            // A click within pick range of an existing via point removes it; otherwise a new via
            // point is added at the click.
            RouteConnector existing = FindNearestOption(options, point);
            string positionText = GetPositionText(position);

            if (existing != null)
            {
                // options is GetRouteOptions' copy, so the cache changes only at the write-back
                // below.
                options.Remove(existing);
                RaiseMessage(LocalizedStrings.GetString(1924193247)
                    + GetLinkLabel(GetNetwork2().GetRoad(existing.GetSegmentId()), existing.GetSegmentId())
                    + LocalizedStrings.GetString(1924545334));
            }
            else
            {
                options.Add(new RouteConnector(position.GetPolyline().ID, position.Distance));
                RaiseMessage(LocalizedStrings.GetString(1924193075) + positionText
                    + LocalizedStrings.GetString(1924193071) + decision.ID.ToString()
                    + LocalizedStrings.GetString(1924544803) + route.ID.ToString()
                    + LocalizedStrings.GetString(1924193031));
            }

            // After the write-back, GetRouteOptions is called only for its side effect: it
            // re-sorts the stored list by distance and drops unlocatable points before the view is
            // redrawn.
            routeCache[Tuple.Create(decision.ID, route.ID)] = options;
            GetRouteOptions(decision, route);
            RefreshView();
        }

        private RouteConnector FindNearestOption(IEnumerable<RouteConnector> options, Point point)
        {
            NearestRouteFinder finder = new NearestRouteFinder();
            finder.Owner = this;
            // If the screen point cannot be mapped to world space, no option is matched.
            if (!hitTester.TryMapToContent(point, out finder.Point))
            {
                return null;
            }
            // Converts an 8-pixel screen radius to world units by dividing by the map scale; at
            // scale 2 it is 4 world units. The scale is floored at 1e-9 to avoid dividing by zero.
            // The first option in list order that the finder accepts is returned.
            finder.Radius = 8d / Math.Max(hitTester.GetScale(), 1e-09);
            return options.FirstOrDefault(finder.IsNearRoad);
        }

        private bool HasRouteAt(Point point)
        {
            return TryResolveRoute(out RoutingDecision decision, out Route route)
                && route != null
                && FindNearestOption(GetRouteOptions(decision, route), point) != null;
        }

        private List<LinkPosition> GetRoutePositions(RoutingDecision decision, Route route)
        {
            List<LinkPosition> positions = new List<LinkPosition>();
            if (decision == null || route == null)
            {
                return positions;
            }

            // Via points whose link no longer exists in the network are skipped; the others get
            // zero lateral offset.
            foreach (RouteConnector connector in GetRouteOptions(decision, route))
            {
                RoadElement road = GetNetwork2().GetRoad(connector.GetSegmentId());
                if (road != null)
                {
                    positions.Add(new LinkPosition(road, connector.Distance, 0d));
                }
            }
            return positions;
        }

        /// <summary>Removes cached via points of routes that no longer exist.</summary>
        private void PruneRouteCache()
        {
            // Iterates a snapshot of the keys so entries can be removed without invalidating the
            // enumerator. An entry goes when its decision is gone or no longer holds the route.
            foreach (Tuple<long, long> key in routeCache.Keys.ToList())
            {
                if (!GetNetwork2().StaticRoutingDecisions.TryGetValue(key.Item1, out RoutingDecision decision) || !decision.Routes.ContainsKey(key.Item2))
                {
                    routeCache.Remove(key);
                }
            }
        }

        private static string DescribeChoices(LaneLayer layer)
        {
            // No text without bounds; otherwise one of three texts depending on whether both
            // bounds, only startLane or only endLane are set.
            if (layer == null || !layer.HasBounds())
            {
                return string.Empty;
            }
            if (layer.startLane != null && layer.endLane != null)
            {
                return LocalizedStrings.GetString(1924193443);
            }
            return layer.startLane != null
                ? LocalizedStrings.GetString(1924193098)
                : LocalizedStrings.GetString(1924193106);
        }

        internal void AddSelectionChangedHandler(EventHandler<RouteState> handler)
        {
            // Lock-free subscribe: combines with the current delegate and swaps it in only if the
            // field is unchanged, retrying when another thread changed it in between.
            EventHandler<RouteState> current = SelectionChanged;
            EventHandler<RouteState> previous;
            do
            {
                previous = current;
                EventHandler<RouteState> combined = (EventHandler<RouteState>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref SelectionChanged, combined, previous);
            }
            while (current != previous);
        }

        internal void RemoveSelectionChangedHandler(EventHandler<RouteState> handler)
        {
            // Same compare-and-swap retry loop as the add, using Delegate.Remove instead.
            EventHandler<RouteState> current = SelectionChanged;
            EventHandler<RouteState> previous;
            do
            {
                previous = current;
                EventHandler<RouteState> remaining = (EventHandler<RouteState>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref SelectionChanged, remaining, previous);
            }
            while (current != previous);
        }

        internal void SelectElement(LayerInfo layer)
        {
            ModeMatcher matcher = new ModeMatcher();
            matcher.targetMode = layer;
            // Activates the first mode the matcher accepts for the layer; nothing happens when no
            // mode matches.
            options.FirstOrDefault(matcher.IsTargetMode)?.Activate();
        }

        /// <summary>Creates one editing mode per layer and binds it to its toolbar button.</summary>
        private void BuildModes()
        {
            // Every layer's Origin must have an entry here; a missing kind throws
            // KeyNotFoundException in the loop below.
            Dictionary<NetworkObjectKind, RadioButton> buttons = new Dictionary<NetworkObjectKind, RadioButton>
            {
                { NetworkObjectKind.LinkConnectors, linkConnectorsButton },
                { NetworkObjectKind.DesiredSpeedDecisions, desiredSpeedButton },
                { NetworkObjectKind.ReducedSpeedAreas, reducedSpeedButton },
                { NetworkObjectKind.ConflictAreas, conflictAreasButton },
                { NetworkObjectKind.PriorityRules, priorityRulesButton },
                { NetworkObjectKind.StopSigns, stopSignsButton },
                { NetworkObjectKind.SignalHeads, signalHeadsButton },
                { NetworkObjectKind.Detectors, detectorsButton },
                { NetworkObjectKind.VehicleInputs, vehicleInputsButton },
                { NetworkObjectKind.RoutingDecisions, routingDecisionsButton },
                { NetworkObjectKind.VehicleAttributeDecisions, vehicleAttributesButton },
                { NetworkObjectKind.ParkingLots, parkingLotsButton },
                { NetworkObjectKind.BusStops, busStopsButton },
                { NetworkObjectKind.TransitLines, transitLinesButton },
                { NetworkObjectKind.Nodes, nodesButton },
                { NetworkObjectKind.DataCollectionPoints, dataCollectionButton },
                { NetworkObjectKind.TravelTimeMeasurements, travelTimeMeasurementsButton },
                { NetworkObjectKind.QueueCounters, queueCountersButton },
                { NetworkObjectKind.Sections, sectionsButton },
                { NetworkObjectKind.PavementMarkings, pavementMarkingsButton },
                { NetworkObjectKind.Obstacles, obstaclesButton }
            };

            foreach (LayerInfo layer in LayerCatalog.Layers)
            {
                RadioButton button = buttons[layer.Origin];
                ComponentBinder mode;

                // A non-zero Target makes a ConflictAreaTooltip stored in handlerCache, and a
                // non-zero Profile makes a SectionsOrObstaclesMode stored in kindLookup. Otherwise
                // Destination picks a mode stored in a single field, so a later layer with the
                // same destination replaces the field's earlier mode.
                if (layer.Target != 0)
                {
                    mode = handlerCache[layer.Target] = new ConflictAreaTooltip(this, layer, button);
                }
                else if (layer.Profile != 0)
                {
                    mode = kindLookup[layer.Profile] = new SectionsOrObstaclesMode(this, layer, button);
                }
                else
                {
                    switch (layer.Destination)
                    {
                        case ShowMode.Links:
                            mode = rootConnector = new LinkEditMode(this, layer, button);
                            break;
                        case ShowMode.Inputs:
                            mode = inputMode = new AnalysisMode(this, layer, button);
                            break;
                        case ShowMode.Routings:
                            mode = routingMode = new DefaultMode(this, layer, button);
                            break;
                        case ShowMode.TravelTimes:
                            mode = travelTimeMode = new DetectorLayer(this, layer, button);
                            break;
                        case ShowMode.PriorityRules:
                            mode = rulesHandler = new MeasurementMode(this, layer, button);
                            break;
                        case ShowMode.ConflictAreas:
                            mode = conflictMode = new ConflictEditMode(this, layer, button);
                            break;
                        case ShowMode.PtLines:
                            mode = busHandler = new BusModeHandler(this, layer, button);
                            break;
                        default:
                            // An unhandled destination aborts building with its name in the
                            // message.
                            throw new InvalidOperationException(LocalizedStrings.GetString(1924193413) + layer.Destination.ToString());
                    }
                }

                // Every mode is also appended to options in catalog order, the order SelectElement
                // and RefreshTooltips use.
                options.Add(mode);
            }
        }

        private void ActivateMode(ComponentBinder mode)
        {
            // Re-activating the active mode, or activating one with no network loaded, does
            // nothing.
            if (activeModeHandler == mode || GetNetwork() == null)
            {
                return;
            }

            // The old mode is cancelled, the simulation and measuring stopped and the polygon
            // drawing cancelled before the new mode is prepared, so pending work from the old mode
            // cannot run under the new one.
            DeactivateCurrent();
            StopSimulation();
            StopMeasuring();
            GetUiScheduler().CancelDrawing();

            activeModeHandler = mode;
            mode.OnPrepare();
            RefreshView();
            RefreshChecks();
            // Subscribers are told about the new mode only after the view and checks are
            // refreshed.
            SelectionChanged?.Invoke(this, mode);
            Focus();
        }

        private void DeactivateMode(ComponentBinder mode)
        {
            if (activeModeHandler != mode)
            {
                return;
            }

            // Acts only on the active mode. OnStart runs while it is still active, and OnExit runs
            // after activeModeHandler is cleared.
            mode.OnStart();
            activeModeHandler = null;
            mode.OnExit();
            RefreshView();
            RefreshChecks();
        }

        private void DeactivateCurrent()
        {
            activeModeHandler?.Deactivate();
        }

        private void RefreshTooltips()
        {
            foreach (ComponentBinder mode in options)
            {
                // Rebuilds every mode's toolbar tooltip from its layer's title, note and tag rows.
                AttachTooltip(mode.GetRadioButton(), mode.Mode.Title, mode.Mode.Note, mode.Mode.Tags);
            }
        }

        private void AttachTooltip(FrameworkElement element, string title, string note, string[] rows)
        {
            ToolTipBuilder builder = new ToolTipBuilder();
            builder.title = title;
            builder.text = note;
            builder.lines = rows;

            // Stores the builder's factory so GetTooltip can build a fresh tooltip on demand, and
            // also sets one now for normal hovering.
            tooltipFactories[element] = builder.BuildToolTip;
            element.ToolTip = BuildTooltip(builder.title, builder.text, builder.lines);
            // Keeps the tooltip open for 30000 ms, which is 30 seconds.
            ToolTipService.SetShowDuration(element, 30000);
        }

        private ToolTip GetTooltip(FrameworkElement element)
        {
            return tooltipFactories.TryGetValue(element, out Func<ToolTip> factory) ? factory() : null;
        }

        private static string FormatTooltipRows(string[] rows)
        {
            // rows is a flat list of name/value pairs, and pair 0 is always included.
            List<int> indexes = new List<int> { 0 };

            // Adds every pair from index 2 whose name equals one fixed localized string.
            for (int index = 2; index + 1 < rows.Length; index += 2)
            {
                if (rows[index] == LocalizedStrings.GetString(1924523853))
                {
                    indexes.Add(index);
                }
            }

            // Searches backwards from the end and adds only the last pair whose name contains
            // another localized string.
            for (int index = rows.Length - 2; index >= 2; index -= 2)
            {
                if (rows[index].Contains(LocalizedStrings.GetString(1924524273)))
                {
                    indexes.Add(index);
                    break;
                }
            }

            List<string> parts = new List<string>();
            foreach (int index in indexes)
            {
                // Each pair becomes its name, a separator and the value with its first character
                // lowercased; fewer than two rows give an empty string.
                if (index + 1 < rows.Length)
                {
                    parts.Add(rows[index] + LocalizedStrings.GetString(1924562068)
                        + char.ToLowerInvariant(rows[index + 1][0]).ToString() + rows[index + 1].Substring(1));
                }
            }

            return string.Join(LocalizedStrings.GetString(1924391430), parts);
        }

        /// <summary>Builds a tooltip with a bold title, a two-column table of name/value rows and an optional note.</summary>
        private static ToolTip BuildTooltip(string title, string note, string[] rows)
        {
            Grid grid = new Grid { Margin = new Thickness(0d, 4d, 0d, 4d) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Rows are read in name/value pairs; an odd trailing item is ignored, so 5 rows give 2
            // grid rows, with pair index / 2 as the grid row.
            for (int index = 0; index + 1 < rows.Length; index += 2)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                TextBlock name = new TextBlock { Text = rows[index], FontWeight = FontWeights.SemiBold, Margin = new Thickness(0d, 1d, 12d, 1d) };
                TextBlock value = new TextBlock { Text = rows[index + 1], Margin = new Thickness(0d, 1d, 0d, 1d) };

                Grid.SetRow(name, index / 2);
                Grid.SetRow(value, index / 2);
                Grid.SetColumn(value, 1);

                grid.Children.Add(name);
                grid.Children.Add(value);
            }

            // The 460-unit maximum width makes the wrapping note break lines instead of widening
            // the tooltip.
            StackPanel panel = new StackPanel { MaxWidth = 460d };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            panel.Children.Add(grid);

            if (!string.IsNullOrEmpty(note))
            {
                panel.Children.Add(new TextBlock { Text = note, Foreground = Brushes.DimGray, TextWrapping = TextWrapping.Wrap });
            }

            return new ToolTip { Content = panel };
        }

        internal bool IsTravelTimeMode()
        {
            return activeModeHandler is DetectorLayer;
        }

        internal long GetTravelTimeId()
        {
            // signalId holds the selected travel time measurement ID, with 0 meaning none.
            return signalId;
        }

        internal bool HasActiveSelection()
        {
            // A non-null selectedPosition means the first point of a two-click pick has been
            // stored.
            return !selectedPosition.IsNull();
        }

        internal void AddViewChangedHandler(EventHandler handler)
        {
            EventHandler current = ViewChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref ViewChanged, combined, previous);
            }
            while (current != previous);
        }

        internal void RemoveViewChangedHandler(EventHandler handler)
        {
            EventHandler current = ViewChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref ViewChanged, remaining, previous);
            }
            while (current != previous);
        }

        internal Func<NetworkEditor.TravelTimeData, TravelTimeMeasurement, NetworkEditor.TravelTimeData> GetTimeCombiner()
        {
            return timeCombiner;
        }

        internal void SetBusLineResolver(Func<NetworkEditor.TravelTimeData, TravelTimeMeasurement, NetworkEditor.TravelTimeData> combiner)
        {
            timeCombiner = combiner;
        }

        internal void ShowTravelTimeMode()
        {
            travelTimeMode.Activate();
        }

        internal void HideTravelTimeMode()
        {
            travelTimeMode.Deactivate();
        }

        internal void SetTravelTimeId(long id)
        {
            // Setting the same ID again causes no redraw and no ViewChanged event.
            if (id == signalId)
            {
                return;
            }

            signalId = id;
            RefreshView();
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }

        private TravelTimeMeasurement GetSelectedMeasurement()
        {
            // Returns null for ID 0, with no network loaded, or when the ID is not among the
            // network's measurements.
            return signalId != 0L && GetNetwork2() != null && GetNetwork2().TravelTimeMeasurements.TryGetValue(signalId, out TravelTimeMeasurement measurement)
                ? measurement
                : null;
        }

        /// <summary>Finds the travel time measurement whose start or end bar lies closest to the screen point.</summary>
        private long FindNearestTravelTime(Point point, out bool isStart)
        {
            isStart = false;
            long nearestId = 0L;
            // Only bars within 8 screen pixels are picked; with <=, a later bar at an equal
            // distance replaces an earlier one.
            double nearestDistance = 8d;

            IEnumerable<TravelTimeMeasurement> measurements = GetNetwork2()?.TravelTimeMeasurements.Values;
            foreach (TravelTimeMeasurement measurement in measurements ?? Enumerable.Empty<TravelTimeMeasurement>())
            {
                // Tests both the start bar and the end bar of each measurement; isStart reports
                // which one won.
                foreach (bool atStart in new bool[] { true, false })
                {
                    RoadElement road = GetNetwork2().GetRoad(atStart ? measurement.StartLinkID : measurement.EndLinkID);
                    // A road needs at least two distance points to give a direction at the bar.
                    if (road?.GetDistancePoints() == null || road.GetDistancePoints().Count < 2)
                    {
                        continue;
                    }

                    Point center = LinkPosition.PointAtDistance(road, atStart ? measurement.StartLinkPos : measurement.EndLinkPos, out Vector direction);
                    // Rotating the direction by 90 degrees as (-y, x) and scaling it by half the
                    // road width gives a bar across the road. Direction (1, 0) on a 4-wide road
                    // gives halfWidth (0, 2), so the bar runs from center - (0, 2) to center + (0,
                    // 2).
                    Vector halfWidth = new Vector(-direction.Y, direction.X) * (road.GetTotalLaneWidth() / 2f);

                    if (!hitTester.TryMapToContentRaw(center - halfWidth, out Point from) || !hitTester.TryMapToContentRaw(center + halfWidth, out Point to))
                    {
                        continue;
                    }

                    // Both the point and the bar ends are in screen space, so the distance is in
                    // pixels and matches the 8-pixel threshold.
                    double distance = RoadGeometry.GetDistanceToSegment(point, from, to, out Point nearestPoint);
                    if (distance <= nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestId = measurement.ID;
                        isStart = atStart;
                    }
                }
            }

            return nearestId;
        }

        private void HandleMouseDown3(MouseButtonEventArgs e)
        {
            LinkPosition position = FindNearestLinkPosition(e.GetPosition(hitTester), false);

            // A click off every link only shows a message, chosen by whether a first point is
            // already stored.
            if (position.IsNull())
            {
                RaiseMessage(HasActiveSelection() ? LocalizedStrings.GetString(1924193328) : LocalizedStrings.GetString(1924193533));
                return;
            }

            if (!HasActiveSelection())
            {
                // The first click clears the selected measurement and stores the point as both the
                // selection and the anchor.
                SetTravelTimeId(0L);
                selectedPosition = position;
                anchorPosition = position;
                statusText2 = LocalizedStrings.GetString(1924193405) + GetLinkLabel(position.GetPolyline(), 0L) + LocalizedStrings.GetString(1924193365);
                RefreshView();
                Focus();
            }
            else
            {
                // The first point is read before CancelEditing, so it is still available for the
                // route request whatever cancelling resets.
                LinkPosition start = selectedPosition;
                CancelEditing();
                RequestRoute(start, position);
            }
        }
    }
}
