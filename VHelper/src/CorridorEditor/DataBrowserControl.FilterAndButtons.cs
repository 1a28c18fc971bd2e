/*
 * Filters the rows of the data browser, shows the panels and buttons that belong to the current
 * object kind, and passes button clicks on as events. ApplyDataFilter is the central step: some
 * kinds reload through their own loaders, and the rest get a predicate set on the shared
 * mainItemsView from the search box. Transit lines and DTA paths each also have an ID filter box
 * whose applied text and predicate are kept in fields (signalSearchText/signalFilter and
 * volumeSearchText/zoneFilter). SetEditMode switches the busy state, then UpdateButtonVisibility
 * shows the matching panels. A dropdown list with its own text filter sets isUpdating around
 * selection changes made in code, so they are not taken as user choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class DataBrowserControl : UserControl
    {
        /// <summary>
        /// Builds an ordering key from a text value. Blank input returns a fixed lookup value.
        /// Otherwise the trimmed, upper-cased text is ranked by where its first character sits in
        /// one lookup string and where a later character sits in a second lookup string. Both ranks
        /// and the key are then put into a third lookup format string.
        /// </summary>
        private static string BuildSortKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return StringTable.Lookup(114376632);

            string key = value.Trim().ToUpperInvariant();
            string firstOrder = StringTable.Lookup(114401393);
            string secondOrder = StringTable.Lookup(114401350);
            char first = key.Length > 0 ? key[0] : 'Z';
            // The second rank uses the third character when there is one, else the second, else
            // 'Z': "ABC" uses 'C', "AB" uses 'B', "A" uses 'Z'.
            char second = key.Length > 2 ? key[2] : key.Length > 1 ? key[1] : 'Z';
            // IndexOf gives -1 for a character that is not in the order string, and the format
            // call below turns -1 into 99.
            int firstIndex = firstOrder.IndexOf(first);
            int secondIndex = secondOrder.IndexOf(second);
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114401353),
                firstIndex < 0 ? 99 : firstIndex,
                secondIndex < 0 ? 99 : secondIndex,
                key);
        }

        /// <summary>
        /// Builds one grid row for a vehicle type in a composition. The speed distribution ID and
        /// relative flow are looked up by vehicle type ID in the composition's IntValues and
        /// FloatValues. A missing entry leaves the nullable field null and the distribution label
        /// empty instead of using 0, so a row can show a type with no flow or no distribution.
        /// </summary>
        private VehicleTypeInput CreateVehicleTypeRow(SignalPlanEntry composition, int vehicleTypeId, int number, IDictionary<int, VISSIMVehicleType> vehicleTypes)
        {
            int speedDistributionId;
            bool hasSpeedDistribution = composition.IntValues.TryGetValue(vehicleTypeId, out speedDistributionId);
            float relativeFlow;
            bool hasRelativeFlow = composition.FloatValues.TryGetValue(vehicleTypeId, out relativeFlow);

            return new VehicleTypeInput
            {
                Number = number,
                VehicleTypeID = vehicleTypeId,
                VehicleTypeLabel = FormatVehicleTypeLabel(vehicleTypeId, vehicleTypes),
                DesiredSpeedDistributionID = hasSpeedDistribution ? speedDistributionId : (int?)null,
                DesiredSpeedDistributionLabel = hasSpeedDistribution ? FormatSpeedDistributionLabel(speedDistributionId) : string.Empty,
                RelativeFlow = hasRelativeFlow ? relativeFlow : (float?)null
            };
        }

        /// <summary>
        /// Gives "ID + separator + name" only when the dictionary holds a non-null type with a
        /// non-blank name. In every other case it gives the bare ID, formatted with the invariant
        /// culture.
        /// </summary>
        private static string FormatVehicleTypeLabel(int vehicleTypeId, IDictionary<int, VISSIMVehicleType> vehicleTypes)
        {
            VISSIMVehicleType vehicleType;
            return vehicleTypes.TryGetValue(vehicleTypeId, out vehicleType) && vehicleType != null && !string.IsNullOrWhiteSpace(vehicleType.Name)
                ? vehicleTypeId.ToString() + StringTable.Lookup(114323134) + vehicleType.Name
                : vehicleTypeId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same labelling rule as FormatVehicleTypeLabel, but the names come from
        /// network.SpeedDistributions, so it relies on network being set.
        /// </summary>
        private string FormatSpeedDistributionLabel(int distributionId)
        {
            SpeedProfile distribution;
            return network.SpeedDistributions.TryGetValue(distributionId, out distribution) && distribution != null && !string.IsNullOrWhiteSpace(distribution.Name)
                ? distributionId.ToString() + StringTable.Lookup(114323134) + distribution.Name
                : distributionId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Flattens controllers, then their groups, then their heads into one list. Each adapter is
        /// tagged with its controller ID and group ID. A head listed under two groups produces two
        /// adapters, one for each group. The order follows the enumeration of the Values
        /// collections.
        /// </summary>
        private IList<SignalHeadAdapter> CollectSignalHeads()
        {
            List<SignalHeadAdapter> heads = new List<SignalHeadAdapter>();
            foreach (VISSIMSignalController controller in network.SignalControllers.Values)
            {
                foreach (VISSIMSignalGroup group in controller.SignalGroups.Values)
                {
                    foreach (VISSIMSignalHead head in group.SignalHeads)
                    {
                        SignalHeadAdapter adapter = new SignalHeadAdapter();
                        adapter.SetPrimaryId(controller.ID);
                        adapter.SetSecondaryId(group.ID);
                        adapter.SetSignalHead(head);
                        heads.Add(adapter);
                    }
                }
            }
            return heads;
        }

        /// <summary>
        /// Re-filters the current view. DTA matrices are skipped. Routing decisions, signal
        /// controllers, vehicle inputs and traffic compositions are reloaded through their own
        /// loaders, and the search box text is not read for them here. All other kinds filter
        /// mainItemsView in place. Owner lets the filter's predicates reach back into this control.
        /// </summary>
        private void ApplyDataFilter()
        {
            ComboFilter filter = new ComboFilter();
            filter.Owner = this;

            if (currentKind == NetworkObjectKind.DTAMatrices)
                return;

            if (currentKind == NetworkObjectKind.RoutingDecisions)
            {
                ReloadDecisions(true, null, null);
                return;
            }

            if (currentKind == NetworkObjectKind.SignalControllers)
            {
                LoadSignalControllers(true, true);
                return;
            }

            if (currentKind == NetworkObjectKind.VehicleInputs)
            {
                LoadVehicleInputs(true);
                return;
            }

            if (currentKind == NetworkObjectKind.TrafficCompositions)
            {
                LoadTrafficCompositions(true);
                return;
            }

            // Nothing is filtered while the collection view has not been created yet.
            if (mainItemsView == null || mainItemsView.View == null)
                return;

            // Clears the selection before the predicate changes, so no row stays selected after
            // the new filter may have hidden it.
            DataGrid.UnselectAll();
            filter.SearchText = SearchBox.Text.Trim();
            // HasSearchText lets the predicates and the branch below tell an empty search apart
            // from a real one without trimming again.
            filter.HasSearchText = !string.IsNullOrEmpty(filter.SearchText);

            // Transit lines and DTA paths always get a predicate, even with an empty search box.
            // The filter-state update comes after the assignment because it counts the rows of the
            // newly filtered view.
            if (currentKind == NetworkObjectKind.TransitLines)
            {
                mainItemsView.View.Filter = new Predicate<object>(filter.MatchesTransitLine);
                UpdateTransitLineFilterState();
            }
            else if (currentKind == NetworkObjectKind.DTAPaths)
            {
                mainItemsView.View.Filter = new Predicate<object>(filter.MatchesDtaPath);
                UpdateDtaPathFilterState();
            }
            else
            {
                // For the other kinds an empty search removes the predicate (null), so every row
                // shows again.
                mainItemsView.View.Filter = filter.HasSearchText ? new Predicate<object>(filter.MatchesSearch) : null;
            }
        }

        /// <summary>
        /// Joins the searchable fields of an item for currentKind into one string with the lookup
        /// separator, then lets ContainsAllTerms decide. An item of the wrong type gives empty
        /// text. string.Join writes null values as empty, so missing names do not throw. Nested ID
        /// lists are joined with the same separator so each ID can be matched on its own.
        /// </summary>
        private bool MatchesSearchText(object item, string searchText)
        {
            string separator = StringTable.Lookup(114327192);
            string text;

            switch (currentKind)
            {
                case NetworkObjectKind.LinkConnectors:
                    LinkModel connector = item as LinkModel;
                    text = connector == null ? string.Empty : string.Join(separator, new object[]
                    {
                        connector.ID, connector.Name, connector.LinkBehaviorTypeID, connector.DisplayTypeID, connector.NumofLanes,
                        connector.LaneChangeDistance, connector.LaneClosuresClass.LanePropertyString,
                        connector.NoLeftLaneChangeVehicleClassbyLane.LanePropertyString,
                        connector.NoRightLaneChangeVehicleClassbyLane.LanePropertyString,
                        connector.Length, connector.Gradient, connector.IsEvaluated
                    });
                    break;
                case NetworkObjectKind.VehicleInputs:
                    VehicleInput input = item as VehicleInput;
                    text = input == null ? string.Empty : string.Join(separator, new object[]
                    {
                        input.ID, input.Name, input.LinkID, input.Volume, input.GetCompositionId(), input.StartTime, input.EndTime
                    });
                    break;
                case NetworkObjectKind.DataCollectionPoints:
                    DataCollectionPoint point = item as DataCollectionPoint;
                    text = point == null ? string.Empty : string.Join(separator, new object[]
                    {
                        point.ID, point.Name, point.LinkID, point.LaneID, point.PositionDistance
                    });
                    break;
                case NetworkObjectKind.Detectors:
                    Detector detector = item as Detector;
                    text = detector == null ? string.Empty : string.Join(separator, new object[]
                    {
                        detector.ID, detector.Name, detector.SCID, detector.PortNumber, detector.LinkID, detector.LaneID,
                        detector.Position, detector.Length, detector.DetectorType
                    });
                    break;
                case NetworkObjectKind.ConflictAreas:
                    ConflictArea conflictArea = item as ConflictArea;
                    text = conflictArea == null ? string.Empty : string.Join(separator, new object[]
                    {
                        conflictArea.ID, conflictArea.Status, conflictArea.GetFirstLink(), conflictArea.GetSecondLink(),
                        conflictArea.GetFirstLane(), conflictArea.GetSecondLane(), conflictArea.GetFirstFrontGap(),
                        conflictArea.GetFirstRearGap(), conflictArea.GetSafetyDistanceFactor(),
                        conflictArea.GetSecondFrontGap(), conflictArea.GetSecondRearGap()
                    });
                    break;
                case NetworkObjectKind.Obstacles:
                    Obstacle obstacle = item as Obstacle;
                    text = obstacle == null ? string.Empty : string.Join(separator, new object[]
                    {
                        obstacle.ID, obstacle.Name, obstacle.GetColor(), obstacle.GetClassId(), obstacle.GetHeight(),
                        obstacle.GetElevation(), obstacle.GetPolygon() == null ? 0 : obstacle.GetPolygon().Count, obstacle.GetIsVisible()
                    });
                    break;
                case NetworkObjectKind.PavementMarkings:
                    LaneSegment marking = item as LaneSegment;
                    text = marking == null ? string.Empty : string.Join(separator, new object[]
                    {
                        marking.ID, marking.Name, marking.Mode, marking.LinkID, marking.LaneID, marking.Position,
                        marking.Length, marking.Width, marking.Code, marking.Note
                    });
                    break;
                case NetworkObjectKind.BusStops:
                    BusStop stop = item as BusStop;
                    text = stop == null ? string.Empty : string.Join(separator, new object[]
                    {
                        stop.ID, stop.Name, stop.LinkID, stop.LaneID, stop.Position, stop.Length
                    });
                    break;
                case NetworkObjectKind.ParkingLots:
                    VISSIMParkingLot parkingLot = item as VISSIMParkingLot;
                    text = parkingLot == null ? string.Empty : string.Join(separator, new object[]
                    {
                        parkingLot.ID, parkingLot.Name, parkingLot.LotType, parkingLot.LinkID, parkingLot.LaneID, parkingLot.Position,
                        parkingLot.Length, parkingLot.ZoneID, parkingLot.Capacity, parkingLot.RelativeFlow
                    });
                    break;
                case NetworkObjectKind.QueueCounters:
                    QueueSummary queueCounter = item as QueueSummary;
                    text = queueCounter == null ? string.Empty : string.Join(separator, new object[]
                    {
                        queueCounter.ID, queueCounter.GetLinkCode(), queueCounter.Distance, queueCounter.QueueLength
                    });
                    break;
                case NetworkObjectKind.TransitLines:
                    BusLine line = item as BusLine;
                    text = line == null ? string.Empty : string.Join(separator, new object[]
                    {
                        line.ID, line.Name, line.StartLinkID,
                        line.ComponentLinkConnector == null ? string.Empty : string.Join<long>(separator, line.ComponentLinkConnector),
                        line.EndLinkID,
                        line.ActiveStops == null ? string.Empty : string.Join<long>(separator, line.ActiveStops),
                        line.GetScheduleText()
                    });
                    break;
                case NetworkObjectKind.DTAPaths:
                    PathRecord path = item as PathRecord;
                    text = path == null ? string.Empty : string.Join(separator, new object[]
                    {
                        path.Id, path.FromPNR, path.ToPnr, path.EdgeSequence,
                        path.GetEdgeLabels() == null ? string.Empty : string.Join(separator, path.GetEdgeLabels())
                    });
                    break;
                case NetworkObjectKind.VISSIMZones:
                    VISSIMZone zone = item as VISSIMZone;
                    text = zone == null ? string.Empty : string.Join(separator, new object[] { zone.ID, zone.Name });
                    break;
                case NetworkObjectKind.ImportedLinkCounts:
                    SourceRecord linkCount = item as SourceRecord;
                    text = linkCount == null ? string.Empty : string.Join(separator, new object[]
                    {
                        linkCount.ID, linkCount.Name, linkCount.GetComment(),
                        linkCount.GetTimeSteps() == null ? string.Empty : string.Join<int?>(separator, linkCount.GetTimeSteps().Values)
                    });
                    break;
                case NetworkObjectKind.ImportedTurningCounts:
                    TimedNode turningCount = item as TimedNode;
                    text = turningCount == null ? string.Empty : string.Join(separator, new object[]
                    {
                        turningCount.NodeID, turningCount.Name, turningCount.Description, turningCount.StartTime, turningCount.EndTime,
                        turningCount.Attributes == null ? string.Empty : string.Join<int?>(separator, turningCount.Attributes.Values)
                    });
                    break;
                case NetworkObjectKind.ImportedStreetLightOD:
                    ImportedStreetLightOd streetLight = item as ImportedStreetLightOd;
                    text = streetLight == null ? string.Empty : string.Join(separator, new object[]
                    {
                        streetLight.GetOriginId(), streetLight.GetOriginName(), streetLight.GetDestinationId(),
                        streetLight.GetDestinationName(), streetLight.GetDayType(), streetLight.GetDayPart(),
                        streetLight.GetTripCount(), streetLight.GetVolume()
                    });
                    break;
                case NetworkObjectKind.Nodes:
                    NodeTurnData node = item as NodeTurnData;
                    text = node == null ? string.Empty : string.Join(separator, new object[]
                    {
                        node.NodeId, node.Name, node.GetIsActive(), node.GetIsReady()
                    });
                    break;
                case NetworkObjectKind.Sections:
                    NetworkShape section = item as NetworkShape;
                    text = section == null ? string.Empty : string.Join(separator, new object[]
                    {
                        section.ID, section.Name, section.GetLevel(), section.GetIndex(), section.GetVertices().Count
                    });
                    break;
                case NetworkObjectKind.DesiredSpeedDecisions:
                    DesiredSpeedDecision speedDecision = item as DesiredSpeedDecision;
                    text = speedDecision == null ? string.Empty : string.Join(separator, new object[]
                    {
                        speedDecision.ID, speedDecision.Name, speedDecision.LinkID, speedDecision.LaneID, speedDecision.Distance,
                        speedDecision.GetVehicleClasses(), speedDecision.StartTime, speedDecision.EndTime,
                        speedDecision.GetSpeedDistributions()
                    });
                    break;
                case NetworkObjectKind.ReducedSpeedAreas:
                    SegmentRecord speedArea = item as SegmentRecord;
                    text = speedArea == null ? string.Empty : string.Join(separator, new object[]
                    {
                        speedArea.ID, speedArea.Name, speedArea.LinkID, speedArea.LaneID, speedArea.Position, speedArea.Length,
                        speedArea.VehicleClassesDisplay, speedArea.StartTime, speedArea.EndTime, speedArea.EndTimeDisplay
                    });
                    break;
                case NetworkObjectKind.SignalHeads:
                    SignalHeadAdapter signalHead = item as SignalHeadAdapter;
                    text = signalHead == null ? string.Empty : string.Join(separator, new object[]
                    {
                        signalHead.GetPrimaryId(), signalHead.GetSecondaryId(), signalHead.ID, signalHead.Name,
                        signalHead.GetLinkConnectorId(), signalHead.LaneID, signalHead.Distance,
                        signalHead.GetSignalGroup(), signalHead.GetOrSignalGroup()
                    });
                    break;
                case NetworkObjectKind.TravelTimeMeasurements:
                    RouteSegment2 measurement = item as RouteSegment2;
                    text = measurement == null ? string.Empty : string.Join(separator, new object[]
                    {
                        measurement.ID, measurement.Name, measurement.StartLinkID, measurement.StartLinkPos,
                        measurement.EndLinkID, measurement.EndLinkPos
                    });
                    break;
                // Kinds not listed here give empty text, so the result depends only on how
                // ContainsAllTerms treats empty text.
                default:
                    text = string.Empty;
                    break;
            }

            return ContainsAllTerms(text, searchText);
        }

        /// <summary>
        /// Resets the dropdown when it opens: clears its filter box, restores the full item list
        /// and selects the item IsCurrentItem picks. isUpdating stays set the whole time, so the
        /// TextChanged from Clear and the selection change are ignored. Focus is queued at Input
        /// priority so it runs after this handler returns.
        /// </summary>
        private void OnDropDownOpened(object sender, RoutedEventArgs e)
        {
            isUpdating = true;
            linkNameBox.Clear();
            ItemList.ItemsSource = displayItems;
            ItemList.SelectedItem = displayItems.FirstOrDefault(IsCurrentItem);
            isUpdating = false;
            Dispatcher.BeginInvoke(new Action(FocusFilterBox), DispatcherPriority.Input);
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            DisplayNameFilter filter = new DisplayNameFilter();
            filter.Owner = this;

            // Also ignores text changes made in code, such as the Clear in OnDropDownOpened.
            if (isUpdating || displayItems == null)
                return;

            filter.FilterText = linkNameBox.Text == null ? string.Empty : linkNameBox.Text.Trim();
            // An empty filter shows a copy of every item; otherwise only the items that
            // filter.Matches accepts.
            List<DisplayItem> items = string.IsNullOrEmpty(filter.FilterText)
                ? displayItems.ToList()
                : displayItems.Where(filter.Matches).ToList();

            // The flag keeps this new selection from being taken as the user's choice through
            // OnItemSelectionChanged.
            isUpdating = true;
            ItemList.ItemsSource = items;
            ItemList.SelectedItem = items.FirstOrDefault(filter.IsSelected);
            isUpdating = false;
        }

        /// <summary>
        /// Keyboard handling for the dropdown filter box. Escape closes the popup. Up and Down only
        /// move a preview selection, because isUpdating is set while they do. Only Return commits
        /// the selection through OnSelectionChanged.
        /// </summary>
        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                FilterPopup.IsPopupOpen = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (ItemList.Items.Count > 0)
                {
                    isUpdating = true;
                    // Clamped at the last item: with 5 items, index 4 stays 4. With nothing
                    // selected (index -1), Down selects index 0.
                    ItemList.SelectedIndex = Math.Min(ItemList.Items.Count - 1, ItemList.SelectedIndex + 1);
                    ItemList.ScrollIntoView(ItemList.SelectedItem);
                    isUpdating = false;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                if (ItemList.Items.Count > 0)
                {
                    isUpdating = true;
                    // Clamped at the first item. From -1, Math.Max(0, -2) also gives 0.
                    ItemList.SelectedIndex = Math.Max(0, ItemList.SelectedIndex - 1);
                    ItemList.ScrollIntoView(ItemList.SelectedItem);
                    isUpdating = false;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Falls back to the first listed item when nothing is selected. An empty list
                // passes null on to OnSelectionChanged.
                DisplayItem item = ItemList.SelectedItem as DisplayItem ?? ItemList.Items.Cast<DisplayItem>().FirstOrDefault();
                OnSelectionChanged(item);
                e.Handled = true;
            }
        }

        /// <summary>
        /// A selection made with the mouse commits at once. Changes made in code while isUpdating
        /// is set are skipped.
        /// </summary>
        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdating)
                return;

            OnSelectionChanged(ItemList.SelectedItem as DisplayItem);
        }

        /// <summary>
        /// Toggles the item's ShowObjects directly from the check box's data context. Marking the
        /// event handled stops the mouse press from routing any further.
        /// </summary>
        private void OnCheckBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            DisplayItem item = checkBox == null ? null : checkBox.DataContext as DisplayItem;
            if (item == null)
                return;

            item.ShowObjects = !item.ShowObjects;
            e.Handled = true;
        }

        private void OnFilterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ApplyDataFilter();
                e.Handled = true;
            }
        }

        private void OnFilterClick(object sender, RoutedEventArgs e)
        {
            ApplyDataFilter();
        }

        /// <summary>
        /// Clearing the box before reapplying means most kinds end up with a null predicate and
        /// show every row.
        /// </summary>
        private void OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            SearchBox.Clear();
            ApplyDataFilter();
        }

        /// <summary>
        /// Turns edit (busy) mode on or off, and does nothing if it is already in the requested
        /// state. Steps in order: change the state, refresh the data kind when leaving edit while
        /// isEditing is set, update panel visibility, relabel the add button, raise networkChanged,
        /// then bring the selected rows back into view.
        /// </summary>
        public void SetEditMode(bool enabled)
        {
            if (IsBusy() == enabled)
                return;

            SetBusy(enabled);
            if (!IsBusy() && isEditing)
                RefreshSelectedDataKind();

            UpdateButtonVisibility();
            signalAddButton.Content = IsBusy() ? StringTable.Lookup(114317214) : StringTable.Lookup(114317207);
            signalAddButton.ToolTip = IsBusy() ? StringTable.Lookup(114401687) : StringTable.Lookup(114401697);

            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null call.
            EventHandler handler = networkChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);

            if (!IsBusy() && currentKind == NetworkObjectKind.RoutingDecisions)
            {
                if (DecisionGrid.SelectedItem != null)
                    DecisionGrid.ScrollIntoView(DecisionGrid.SelectedItem);
                if (RouteGrid.SelectedItem != null)
                    RouteGrid.ScrollIntoView(RouteGrid.SelectedItem);
            }
            else if (!IsBusy() && currentKind == NetworkObjectKind.VehicleInputs)
            {
                if (signalGrid.SelectedItem != null)
                    signalGrid.ScrollIntoView(signalGrid.SelectedItem);
            }
            else if (!IsBusy() && DataGrid.SelectedItem != null)
            {
                // The main grid scroll is queued at Loaded priority so it runs after the grid has
                // been made visible again and laid out.
                Dispatcher.BeginInvoke(new Action(ScrollToSelectedRow), DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Shows the panel that belongs to currentKind. Every flag is false while busy, so edit
        /// mode collapses all kind panels and the main grid. The five kinds with their own views
        /// (decisions, controllers, compositions, vehicle inputs, matrices) hide the main grid.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            bool showDecisions = !IsBusy() && currentKind == NetworkObjectKind.RoutingDecisions;
            bool showControllers = !IsBusy() && currentKind == NetworkObjectKind.SignalControllers;
            bool showCompositions = !IsBusy() && currentKind == NetworkObjectKind.TrafficCompositions;
            bool showTransitLines = !IsBusy() && currentKind == NetworkObjectKind.TransitLines;
            bool showDtaPaths = !IsBusy() && currentKind == NetworkObjectKind.DTAPaths;
            bool showMatrices = !IsBusy() && currentKind == NetworkObjectKind.DTAMatrices;
            bool showDataPoints = !IsBusy() && currentKind == NetworkObjectKind.DataCollectionPoints;
            bool showDetectors = !IsBusy() && currentKind == NetworkObjectKind.Detectors;
            bool showParkingLots = !IsBusy() && currentKind == NetworkObjectKind.ParkingLots;
            bool showConflictAreas = !IsBusy() && currentKind == NetworkObjectKind.ConflictAreas;
            bool showVehicleInputs = !IsBusy() && currentKind == NetworkObjectKind.VehicleInputs;
            bool showTravelTimes = !IsBusy() && currentKind == NetworkObjectKind.TravelTimeMeasurements;
            bool showSections = !IsBusy() && currentKind == NetworkObjectKind.Sections;

            connectorPanel.Visibility = showDecisions ? Visibility.Visible : Visibility.Collapsed;
            // One icon is shared by routing decisions, transit lines and DTA paths.
            zoneIcon.Visibility = showDecisions | showTransitLines | showDtaPaths ? Visibility.Visible : Visibility.Collapsed;
            middlePanel.Visibility = showControllers ? Visibility.Visible : Visibility.Collapsed;
            rightPanel.Visibility = showCompositions ? Visibility.Visible : Visibility.Collapsed;
            bottomPanel.Visibility = showVehicleInputs ? Visibility.Visible : Visibility.Collapsed;
            signalBorder.Visibility = showTravelTimes ? Visibility.Visible : Visibility.Collapsed;
            nodeBorder.Visibility = showDataPoints ? Visibility.Visible : Visibility.Collapsed;
            matrixBorder.Visibility = showDetectors ? Visibility.Visible : Visibility.Collapsed;
            linkBorder.Visibility = showParkingLots ? Visibility.Visible : Visibility.Collapsed;
            connectorBorder.Visibility = showConflictAreas ? Visibility.Visible : Visibility.Collapsed;
            volumeBorder.Visibility = showSections ? Visibility.Visible : Visibility.Collapsed;
            transitLineFilterPanel.Visibility = showTransitLines ? Visibility.Visible : Visibility.Collapsed;
            speedTableBorder.Visibility = showDtaPaths ? Visibility.Visible : Visibility.Collapsed;
            matrixPanel.Visibility = showMatrices ? Visibility.Visible : Visibility.Collapsed;
            // The matrix view replaces the search controls. While busy, showMatrices is false, so
            // these stay visible.
            zoneLabel.Visibility = showMatrices ? Visibility.Collapsed : Visibility.Visible;
            SearchBox.Visibility = showMatrices ? Visibility.Collapsed : Visibility.Visible;
            zoneAddButton.Visibility = showMatrices ? Visibility.Collapsed : Visibility.Visible;
            zoneRemoveButton.Visibility = showMatrices ? Visibility.Collapsed : Visibility.Visible;
            DataGrid.Visibility = !IsBusy() && !showDecisions && !showControllers && !showCompositions && !showVehicleInputs && !showMatrices
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The street light hint appears only when that kind is shown and has no items loaded.
            streetLightEmptyHint.Visibility = !IsBusy() && currentKind == NetworkObjectKind.ImportedStreetLightOD
                && CountItems(NetworkObjectKind.ImportedStreetLightOD) == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void OnToggleEditClick(object sender, RoutedEventArgs e)
        {
            SetEditMode(!IsBusy());
        }

        /// <summary>
        /// Reacts to a change in the main grid selection, but not while a refresh is rebuilding the
        /// grid. For link connectors the selectedIds list is rebuilt from the selected rows each
        /// time. Button states are updated, kind-specific events are raised, and
        /// NotifySelectionChanged runs last.
        /// </summary>
        private void OnDataSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isRefreshing)
                return;

            if (currentKind == NetworkObjectKind.LinkConnectors)
            {
                selectedIds.Clear();
                selectedIds.AddRange(DataGrid.SelectedItems.OfType<LinkModel>().Select(DelegateCache.Selectors.SelectConnectorId));
            }

            UpdateTravelTimeButtons();
            UpdateDetectorButtons();
            UpdateSectionButtons();

            // The travel time event fires on selection only when IsOptionTwoChecked is true. The
            // refresh button raises it without that check.
            if (currentKind == NetworkObjectKind.TravelTimeMeasurements && IsOptionTwoChecked())
                RaiseTravelTimeChanged();
            if (currentKind == NetworkObjectKind.TransitLines)
                RaiseTransitLinesChanged();
            if (currentKind == NetworkObjectKind.DTAPaths)
                RaiseDtaPathsChanged();

            NotifySelectionChanged();
        }

        private void UpdateTravelTimeButtons()
        {
            // Edit and delete are enabled only for travel time measurements with at least one
            // selected object.
            bool enabled = currentKind == NetworkObjectKind.TravelTimeMeasurements && GetSelectedObjects().Count > 0;
            signalEditButton.IsEnabled = enabled;
            signalDeleteButton.IsEnabled = enabled;
        }

        /// <summary>
        /// The add button is enabled only when data collection points are shown and at least one is
        /// selected.
        /// </summary>
        private void UpdateDetectorButtons()
        {
            bool enabled = currentKind == NetworkObjectKind.DataCollectionPoints && GetSelectedDataPoints().Count > 0;
            nodeAddButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Updates the transit line ID filter buttons and the shown/total label, and returns early
        /// while any of its controls is still null. Apply is enabled only for non-empty text that
        /// differs from the applied text: with "5" applied and "5" in the box, apply is off and
        /// remove is on. Remove is enabled when either box text or an applied filter exists.
        /// </summary>
        private void UpdateTransitLineFilterState()
        {
            if (speedBox == null || speedAddButton == null || speedRemoveButton == null || speedLabel == null)
                return;

            string text = ((TextBox)speedBox).Text.Trim();
            bool hasText = !string.IsNullOrEmpty(text);
            bool hasActiveFilter = !string.IsNullOrEmpty(signalSearchText);
            speedAddButton.IsEnabled = hasText && !string.Equals(text, signalSearchText, StringComparison.Ordinal);
            speedRemoveButton.IsEnabled = hasText | hasActiveFilter;

            // Counting walks the whole filtered view, so its cost grows with the number of rows.
            // Other kinds show 0.
            int shown = currentKind == NetworkObjectKind.TransitLines && mainItemsView != null && mainItemsView.View != null
                ? mainItemsView.View.Cast<object>().Count()
                : 0;
            int total = network == null ? 0 : network.BusLineDictionary.Count;
            speedLabel.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114401791), shown, total);
        }

        /// <summary>
        /// Same logic as UpdateTransitLineFilterState, for the DTA path ID filter box, its applied
        /// text volumeSearchText and the DTAPathDict total.
        /// </summary>
        private void UpdateDtaPathFilterState()
        {
            if (minSpeedBox == null || minSpeedButton == null || maxSpeedButton == null || dtaPathCountLabel == null)
                return;

            string text = ((TextBox)minSpeedBox).Text.Trim();
            bool hasText = !string.IsNullOrEmpty(text);
            bool hasActiveFilter = !string.IsNullOrEmpty(volumeSearchText);
            minSpeedButton.IsEnabled = hasText && !string.Equals(text, volumeSearchText, StringComparison.Ordinal);
            maxSpeedButton.IsEnabled = hasText | hasActiveFilter;

            int shown = currentKind == NetworkObjectKind.DTAPaths && mainItemsView != null && mainItemsView.View != null
                ? mainItemsView.View.Cast<object>().Count()
                : 0;
            int total = network == null ? 0 : network.DTAPathDict.Count;
            dtaPathCountLabel.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114401791), shown, total);
        }

        /// <summary>
        /// Section editing needs exactly one selected section. Zero or several selected rows
        /// disable the button and switch the label text.
        /// </summary>
        private void UpdateSectionButtons()
        {
            if (sectionEditButton == null || volumeLabel == null)
                return;

            int selectedSections = currentKind == NetworkObjectKind.Sections
                ? DataGrid.SelectedItems.OfType<NetworkShape>().Count()
                : 0;
            sectionEditButton.IsEnabled = selectedSections == 1;
            volumeLabel.Text = selectedSections == 1 ? StringTable.Lookup(114401567) : StringTable.Lookup(114401746);
        }

        /// <summary>
        /// Raises its event only when GetSingleSection returns a section.
        /// </summary>
        private void OnPrimaryActionClick(object sender, RoutedEventArgs e)
        {
            if (GetSingleSection() == null)
                return;

            cancelHandler?.Invoke(this, e);
        }

        /// <summary>
        /// This handler and the ones after it forward the click to their events, with this control
        /// as sender and the routed args passed on. Nothing happens when no handler is attached.
        /// </summary>
        private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
        {
            saveClicked?.Invoke(this, e);
        }

        private void OnTertiaryActionClick(object sender, RoutedEventArgs e)
        {
            deleteClicked?.Invoke(this, e);
        }

        private void OnQuaternaryActionClick(object sender, RoutedEventArgs e)
        {
            moveUpClicked?.Invoke(this, e);
        }

        private void OnQuinaryActionClick(object sender, RoutedEventArgs e)
        {
            moveDownClicked?.Invoke(this, e);
        }

        private void OnSenaryActionClick(object sender, RoutedEventArgs e)
        {
            refreshClicked?.Invoke(this, e);
        }

        private void OnSeptenaryActionClick(object sender, RoutedEventArgs e)
        {
            closeClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Unlike its neighbours, this one passes EventArgs.Empty instead of the routed args.
        /// </summary>
        private void OnOctonaryActionClick(object sender, RoutedEventArgs e)
        {
            refreshHandler?.Invoke(this, EventArgs.Empty);
        }

        private void OnNonaryActionClick(object sender, RoutedEventArgs e)
        {
            resetClicked?.Invoke(this, e);
        }

        private void OnDenaryActionClick(object sender, RoutedEventArgs e)
        {
            copyClicked?.Invoke(this, e);
        }

        private void OnUndenaryActionClick(object sender, RoutedEventArgs e)
        {
            pasteClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the same event as a selection change, without the IsOptionTwoChecked condition.
        /// </summary>
        private void OnTravelTimeRefreshClick(object sender, RoutedEventArgs e)
        {
            RaiseTravelTimeChanged();
        }

        private void OnDtaActionClick(object sender, RoutedEventArgs e)
        {
            saveHandler?.Invoke(this, e);
        }

        private void OnDtaPathsRefreshClick(object sender, RoutedEventArgs e)
        {
            RaiseDtaPathsChanged();
        }

        /// <summary>
        /// Only recomputes the button states on each edit. The filter is applied through Return or
        /// the apply button.
        /// </summary>
        private void OnDtaFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateDtaPathFilterState();
        }

        private void OnPathFilterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            ApplyFilterFromBox();
            e.Handled = true;
        }

        /// <summary>
        /// Cancels a paste unless the clipboard holds a string that
        /// DiagnosticReporter.IsValidIdList accepts. Typed text is not checked here.
        /// </summary>
        private void OnFilterPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(typeof(string)) || !DiagnosticReporter.IsValidIdList((string)e.DataObject.GetData(typeof(string))))
                e.CancelCommand();
        }

        /// <summary>
        /// On a mouse press, a positive RuntimeState time replaces the box text, written in
        /// invariant culture. A zero or negative time leaves the text as it is.
        /// </summary>
        private void OnFilterBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RuntimeState.GetCurrentTime() > 0L)
                ((TextBox)minSpeedBox).Text = RuntimeState.GetCurrentTime().ToString(CultureInfo.InvariantCulture);
        }

        private void OnApplyFilterClick(object sender, RoutedEventArgs e)
        {
            ApplyFilterFromBox();
        }

        /// <summary>
        /// An empty box returns at once and leaves any filter already applied in place. Otherwise
        /// the text is split on the lookup separator, dropping empty pieces, so doubled separators
        /// add no empty term. The text is stored as the applied filter before ApplyDataFilter runs,
        /// because the state update inside it compares the box against volumeSearchText and then
        /// disables apply.
        /// </summary>
        private void ApplyFilterFromBox()
        {
            DtaFilterContext context = new DtaFilterContext();
            string text = ((TextBox)minSpeedBox).Text.Trim();
            if (string.IsNullOrEmpty(text))
                return;

            context.Terms = text.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            volumeSearchText = text;
            zoneFilter = new Predicate<PathRecord>(context.Matches);
            ApplyDataFilter();
        }

        /// <summary>
        /// Removes both the applied text and the predicate before clearing the box, so the
        /// reapplied filter no longer restricts DTA paths by ID.
        /// </summary>
        private void ClearFilterBoxClick(object sender, RoutedEventArgs e)
        {
            volumeSearchText = string.Empty;
            zoneFilter = null;
            ((TextBox)minSpeedBox).Clear();
            ApplyDataFilter();
        }

        private void OnLineFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTransitLineFilterState();
        }

        private void OnLineFilterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            ApplyLineFilter();
            e.Handled = true;
        }

        private void OnLineFilterPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(typeof(string)) || !DiagnosticReporter.IsValidIdList((string)e.DataObject.GetData(typeof(string))))
                e.CancelCommand();
        }

        /// <summary>
        /// Same rule as OnFilterBoxMouseDown, applied to the transit line box.
        /// </summary>
        private void OnLineFilterMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RuntimeState.GetCurrentTime() > 0L)
                ((TextBox)speedBox).Text = RuntimeState.GetCurrentTime().ToString(CultureInfo.InvariantCulture);
        }

        private void OnApplyLineFilterClick(object sender, RoutedEventArgs e)
        {
            ApplyLineFilter();
        }

        /// <summary>
        /// Same flow as ApplyFilterFromBox, but for transit lines: the terms feed a BusLine
        /// predicate, and the text is stored in signalSearchText.
        /// </summary>
        private void ApplyLineFilter()
        {
            LineFilterInputContext context = new LineFilterInputContext();
            string text = ((TextBox)speedBox).Text.Trim();
            if (string.IsNullOrEmpty(text))
                return;

            context.Terms = text.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            signalSearchText = text;
            signalFilter = new Predicate<BusLine>(context.Matches);
            ApplyDataFilter();
        }

        /// <summary>
        /// Removes the applied transit line filter and its predicate, then reapplies.
        /// </summary>
        private void ClearLineFilterClick(object sender, RoutedEventArgs e)
        {
            signalSearchText = string.Empty;
            signalFilter = null;
            ((TextBox)speedBox).Clear();
            ApplyDataFilter();
        }

        /// <summary>
        /// Raised from selection changes in the travel time view and from its refresh button.
        /// </summary>
        private void RaiseTravelTimeChanged()
        {
            selectHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised on every selection change while transit lines are shown.
        /// </summary>
        private void RaiseTransitLinesChanged()
        {
            editHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised on every selection change while DTA paths are shown, and from the DTA path
        /// refresh button.
        /// </summary>
        private void RaiseDtaPathsChanged()
        {
            applyHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
