/*
 * Fills the data browser's list with one entry per kind of network object, each with a localized
 * name and a count of how many such objects the loaded network holds. BuildItems picks one of two
 * fixed lists depending on networkObjectMode, gets each count from CountItems, and sets up
 * visibility and colour accessors through ConfigureItem and its two helpers. It then subscribes
 * every entry to OnItemsRefreshed and shows the entry for currentKind through SelectDefaultItem.
 * The fields displayItems and currentKind are shared between these steps: BuildItems replaces the
 * first and may reset the second before SelectDefaultItem reads both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class DataBrowserControl : UserControl
    {
        /// <summary>
        /// Rebuilds displayItems from scratch each time it runs, so counts and delegate wiring
        /// reflect the network as it is at the time of the call; the order of entries in each list
        /// initializer is the order shown in ItemList.
        /// </summary>
        private void BuildItems()
        {
            // The traffic scope lists demand-side kinds (compositions, paths, matrices, zones and
            // imported data), while every other scope lists the physical network objects; the two
            // lists share no kind.
            if (networkObjectMode == ExportScope.Traffic)
            {
                // Each entry gets its kind, a localized display name looked up by numeric id, and
                // a count computed at construction, so a count does not change until the list is
                // rebuilt.
                displayItems = new List<DisplayItem>
                {
                    new DisplayItem(NetworkObjectKind.TrafficCompositions, StringTable.Lookup(114407596), CountItems(NetworkObjectKind.TrafficCompositions)),
                    new DisplayItem(NetworkObjectKind.DTAPaths, StringTable.Lookup(114407553), CountItems(NetworkObjectKind.DTAPaths)),
                    new DisplayItem(NetworkObjectKind.DTAMatrices, StringTable.Lookup(114407569), CountItems(NetworkObjectKind.DTAMatrices)),
                    new DisplayItem(NetworkObjectKind.VISSIMZones, StringTable.Lookup(114407662), CountItems(NetworkObjectKind.VISSIMZones)),
                    new DisplayItem(NetworkObjectKind.ImportedLinkCounts, StringTable.Lookup(114407678), CountItems(NetworkObjectKind.ImportedLinkCounts)),
                    new DisplayItem(NetworkObjectKind.ImportedTurningCounts, StringTable.Lookup(114407635), CountItems(NetworkObjectKind.ImportedTurningCounts)),
                    new DisplayItem(NetworkObjectKind.ImportedStreetLightOD, StringTable.Lookup(114407477), CountItems(NetworkObjectKind.ImportedStreetLightOD))
                };
            }
            else
            {
                displayItems = new List<DisplayItem>
                {
                    new DisplayItem(NetworkObjectKind.LinkConnectors, StringTable.Lookup(114407447), CountItems(NetworkObjectKind.LinkConnectors)),
                    new DisplayItem(NetworkObjectKind.DesiredSpeedDecisions, StringTable.Lookup(114407534), CountItems(NetworkObjectKind.DesiredSpeedDecisions)),
                    new DisplayItem(NetworkObjectKind.ReducedSpeedAreas, StringTable.Lookup(114407488), CountItems(NetworkObjectKind.ReducedSpeedAreas)),
                    new DisplayItem(NetworkObjectKind.ConflictAreas, StringTable.Lookup(114407846), CountItems(NetworkObjectKind.ConflictAreas)),
                    new DisplayItem(NetworkObjectKind.SignalControllers, StringTable.Lookup(114407857), CountItems(NetworkObjectKind.SignalControllers)),
                    new DisplayItem(NetworkObjectKind.SignalHeads, StringTable.Lookup(114407816), CountItems(NetworkObjectKind.SignalHeads)),
                    new DisplayItem(NetworkObjectKind.Detectors, StringTable.Lookup(114407909), CountItems(NetworkObjectKind.Detectors)),
                    new DisplayItem(NetworkObjectKind.VehicleInputs, StringTable.Lookup(114407925), CountItems(NetworkObjectKind.VehicleInputs)),
                    new DisplayItem(NetworkObjectKind.RoutingDecisions, StringTable.Lookup(114407872), CountItems(NetworkObjectKind.RoutingDecisions)),
                    new DisplayItem(NetworkObjectKind.ParkingLots, StringTable.Lookup(114407899), CountItems(NetworkObjectKind.ParkingLots)),
                    new DisplayItem(NetworkObjectKind.BusStops, StringTable.Lookup(114407720), CountItems(NetworkObjectKind.BusStops)),
                    new DisplayItem(NetworkObjectKind.TransitLines, StringTable.Lookup(114407691), CountItems(NetworkObjectKind.TransitLines)),
                    new DisplayItem(NetworkObjectKind.Nodes, StringTable.Lookup(114322827), CountItems(NetworkObjectKind.Nodes)),
                    new DisplayItem(NetworkObjectKind.DataCollectionPoints, StringTable.Lookup(114407790), CountItems(NetworkObjectKind.DataCollectionPoints)),
                    new DisplayItem(NetworkObjectKind.TravelTimeMeasurements, StringTable.Lookup(114407745), CountItems(NetworkObjectKind.TravelTimeMeasurements)),
                    new DisplayItem(NetworkObjectKind.QueueCounters, StringTable.Lookup(114408102), CountItems(NetworkObjectKind.QueueCounters)),
                    new DisplayItem(NetworkObjectKind.Sections, StringTable.Lookup(114408113), CountItems(NetworkObjectKind.Sections)),
                    new DisplayItem(NetworkObjectKind.PavementMarkings, StringTable.Lookup(114408066), CountItems(NetworkObjectKind.PavementMarkings)),
                    new DisplayItem(NetworkObjectKind.Obstacles, StringTable.Lookup(114408090), CountItems(NetworkObjectKind.Obstacles))
                };
            }

            if (!displayItems.Any())
            {
                return;
            }

            // When currentKind is not in the new list, for example after switching between the
            // traffic and network scopes, it falls back to the first entry's kind so the later
            // First lookup in SelectDefaultItem has a candidate; Enumerable.First throws
            // InvalidOperationException when nothing matches.
            if (!displayItems.Any(MatchesCurrentKind))
            {
                currentKind = displayItems[0].Type;
            }

            // Configuration runs before the changed handler is attached, so any change
            // notification raised while ConfigureItem sets visibility and colour happens before
            // OnItemsRefreshed is subscribed.
            foreach (DisplayItem item in displayItems)
            {
                ConfigureItem(item);
                // Every entry shares the same handler, so a change on any one entry refreshes all
                // of them.
                item.AddChangedHandler(OnItemsRefreshed);
            }

            // The source is assigned before SelectDefaultItem so that the entry it puts into
            // ItemList.SelectedItem is one of the list's items.
            ItemList.ItemsSource = displayItems;
            SelectDefaultItem();
        }

        /// <summary>
        /// Attaches visibility and colour accessors to an entry according to its kind. Kinds with
        /// no case here (traffic compositions, matrices, zones, the three imported kinds and signal
        /// controllers) get no accessors. Entries are set up in one of three ways: direct
        /// SetVisibility and SetColor with colour getters from DelegateCache.Selectors,
        /// AddColorToggle with a fixed default colour, or AddColorSourceToggle for a second option
        /// such as labels.
        /// </summary>
        private void ConfigureItem(DisplayItem item)
        {
            // The enum member name, for example "Detectors", serves as the key for every binder
            // created for this entry, so both helpers called for one kind receive the same key.
            string key = item.Type.ToString();
            DelegateCache selectors = DelegateCache.Selectors;

            switch (item.Type)
            {
                case NetworkObjectKind.LinkConnectors:
                    // The same selector name is passed as getter and setter; for conversion to
                    // Func<bool> and Action<bool> the compiler picks the parameterless overload
                    // and the bool-taking overload respectively, and the same holds in every case
                    // below.
                    item.SetVisibility(selectors.ShowLinkConnectors, selectors.ShowLinkConnectors);
                    break;
                case NetworkObjectKind.RoutingDecisions:
                    item.SetVisibility(selectors.ShowRoutingDecisions, selectors.ShowRoutingDecisions);
                    // Only TransitLines, DTAPaths and Sections pass a setter as the second
                    // SetColor argument; RoutingDecisions and the other direct calls pass null
                    // there.
                    item.SetColor(selectors.RoutingDecisionColor, null, StringTable.Lookup(114408170));
                    AddColorSourceToggle(item, key, selectors.ShowRoutingDecisionLabels, selectors.ShowRoutingDecisionLabels, selectors.RoutingDecisionLabelColor);
                    break;
                case NetworkObjectKind.VehicleInputs:
                    AddColorToggle(item, key, selectors.ShowVehicleInputs, selectors.ShowVehicleInputs, BrushFactory.VehicleInputColor);
                    AddColorSourceToggle(item, key, selectors.ShowVehicleInputLabels, selectors.ShowVehicleInputLabels, selectors.VehicleInputLabelColor);
                    break;
                case NetworkObjectKind.DataCollectionPoints:
                    AddColorToggle(item, key, selectors.ShowDataCollectionPoints, selectors.ShowDataCollectionPoints, BrushFactory.DataCollectionPointColor);
                    AddColorSourceToggle(item, key, selectors.ShowDataCollectionPointLabels, selectors.ShowDataCollectionPointLabels, selectors.DataCollectionPointLabelColor);
                    break;
                case NetworkObjectKind.Detectors:
                    AddColorToggle(item, key, selectors.ShowDetectors, selectors.ShowDetectors, BrushFactory.DetectorColor);
                    AddColorSourceToggle(item, key, selectors.ShowDetectorLabels, selectors.ShowDetectorLabels, selectors.DetectorLabelColor);
                    break;
                case NetworkObjectKind.ConflictAreas:
                    item.SetVisibility(selectors.ShowConflictAreas, selectors.ShowConflictAreas);
                    item.SetColor(selectors.ConflictAreaColor, null, StringTable.Lookup(114407976));
                    break;
                case NetworkObjectKind.Obstacles:
                    item.SetVisibility(selectors.ShowObstacles, selectors.ShowObstacles);
                    item.SetColor(selectors.ObstacleColor, null, StringTable.Lookup(114408062));
                    AddColorSourceToggle(item, key, selectors.ShowObstacleLabels, selectors.ShowObstacleLabels, selectors.ObstacleLabelColor);
                    break;
                case NetworkObjectKind.PavementMarkings:
                    AddColorToggle(item, key, selectors.ShowPavementMarkings, selectors.ShowPavementMarkings, BrushFactory.PavementMarkingColor);
                    break;
                case NetworkObjectKind.BusStops:
                    AddColorToggle(item, key, selectors.ShowBusStops, selectors.ShowBusStops, BrushFactory.BusStopColor);
                    AddColorSourceToggle(item, key, selectors.ShowBusStopLabels, selectors.ShowBusStopLabels, selectors.BusStopLabelColor);
                    break;
                case NetworkObjectKind.ParkingLots:
                    AddColorToggle(item, key, selectors.ShowParkingLots, selectors.ShowParkingLots, BrushFactory.ParkingLotColor);
                    AddColorSourceToggle(item, key, selectors.ShowParkingLotLabels, selectors.ShowParkingLotLabels, selectors.ParkingLotLabelColor);
                    break;
                case NetworkObjectKind.QueueCounters:
                    AddColorToggle(item, key, selectors.ShowQueueCounters, selectors.ShowQueueCounters, BrushFactory.QueueCounterColor);
                    AddColorSourceToggle(item, key, selectors.ShowQueueCounterLabels, selectors.ShowQueueCounterLabels, selectors.QueueCounterLabelColor);
                    break;
                case NetworkObjectKind.TransitLines:
                    item.SetVisibility(selectors.ShowTransitLines, selectors.ShowTransitLines);
                    item.SetColor(selectors.TransitLineColor, selectors.SetTransitLineColor, StringTable.Lookup(114408377));
                    break;
                case NetworkObjectKind.DTAPaths:
                    // DTAPaths gets a colour but no SetVisibility call, unlike every other kind
                    // that is configured here.
                    item.SetColor(selectors.DtaPathColor, selectors.SetDtaPathColor, StringTable.Lookup(114408409));
                    break;
                case NetworkObjectKind.Nodes:
                    AddColorToggle(item, key, selectors.ShowNodes, selectors.ShowNodes, BrushFactory.NodeColor);
                    AddColorSourceToggle(item, key, selectors.ShowNodeLabels, selectors.ShowNodeLabels, selectors.NodeLabelColor);
                    break;
                case NetworkObjectKind.Sections:
                    item.SetVisibility(selectors.ShowSections, selectors.ShowSections);
                    // Sections is the one direct SetColor call that passes null instead of a
                    // looked-up string as the third argument.
                    item.SetColor(selectors.SectionColor, selectors.SetSectionColor, null);
                    break;
                case NetworkObjectKind.DesiredSpeedDecisions:
                    AddColorToggle(item, key, selectors.ShowDesiredSpeedDecisions, selectors.ShowDesiredSpeedDecisions, BrushFactory.DesiredSpeedDecisionColor);
                    AddColorSourceToggle(item, key, selectors.ShowDesiredSpeedDecisionLabels, selectors.ShowDesiredSpeedDecisionLabels, selectors.DesiredSpeedDecisionLabelColor);
                    break;
                case NetworkObjectKind.ReducedSpeedAreas:
                    AddColorToggle(item, key, selectors.ShowReducedSpeedAreas, selectors.ShowReducedSpeedAreas, BrushFactory.ReducedSpeedAreaColor);
                    AddColorSourceToggle(item, key, selectors.ShowReducedSpeedAreaLabels, selectors.ShowReducedSpeedAreaLabels, selectors.ReducedSpeedAreaLabelColor);
                    break;
                case NetworkObjectKind.SignalHeads:
                    AddColorToggle(item, key, selectors.ShowSignalHeads, selectors.ShowSignalHeads, BrushFactory.SignalHeadColor);
                    AddColorSourceToggle(item, key, selectors.ShowSignalHeadLabels, selectors.ShowSignalHeadLabels, selectors.SignalHeadLabelColor);
                    break;
                case NetworkObjectKind.TravelTimeMeasurements:
                    item.SetVisibility(selectors.ShowTravelTimeMeasurements, selectors.ShowTravelTimeMeasurements);
                    item.SetColor(selectors.TravelTimeMeasurementColor, null, StringTable.Lookup(114408295));
                    AddColorSourceToggle(item, key, selectors.ShowTravelTimeMeasurementLabels, selectors.ShowTravelTimeMeasurementLabels, selectors.TravelTimeMeasurementLabelColor);
                    break;
            }
        }

        /// <summary>
        /// Gives the entry a visibility pair plus a colour backed by a new ColorBinder that knows
        /// its key and falls back to defaultColor; the binder is reachable only through the
        /// delegates handed to SetColor, so it lives as long as the entry keeps them.
        /// </summary>
        private static void AddColorToggle(DisplayItem item, string key, Func<bool> getVisible, Action<bool> setVisible, Color defaultColor)
        {
            ColorBinder binder = new ColorBinder();
            binder.Key = key;
            binder.DefaultColor = defaultColor;
            item.SetVisibility(getVisible, setVisible);
            // The third argument is null here for every kind routed through this helper.
            item.SetColor(binder.GetColor, binder.SetColor, null);
        }

        /// <summary>
        /// Adds a secondary option to the entry with six delegates: the visibility getter and
        /// setter supplied by the caller, plus enabled and colour getters and setters from a new
        /// ColorSettingBinding. That binding is keyed like the entry and reads colours through
        /// colorSource.
        /// </summary>
        private static void AddColorSourceToggle(DisplayItem item, string key, Func<bool> getVisible, Action<bool> setVisible, Func<Color> colorSource)
        {
            ColorSettingBinding binding = new ColorSettingBinding();
            binding.Key = key;
            binding.ColorSource = colorSource;
            item.AddOption(getVisible, setVisible, binding.GetEnabled, binding.SetEnabled, binding.GetColor, binding.SetColor);
        }

        /// <summary>
        /// Runs whenever any entry reports a change; it refreshes every entry, not just the sender,
        /// and then raises closeHandler with this control as sender, or does nothing further when
        /// no handler is set.
        /// </summary>
        private void OnItemsRefreshed(object sender, EventArgs e)
        {
            foreach (DisplayItem item in displayItems)
            {
                item.Refresh();
            }

            closeHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the number of objects of one kind, or 0 when no network is loaded. That 0 also
        /// applies to the street-light kind, even though its data comes from helperFile rather than
        /// the network.
        /// </summary>
        private int CountItems(NetworkObjectKind kind)
        {
            if (network == null)
            {
                return 0;
            }

            switch (kind)
            {
                case NetworkObjectKind.LinkConnectors:
                    // Most kinds are the size of one collection; the cases below that combine or
                    // filter collections are the exceptions.
                    return network.LinkConnectorsDict.Count;
                case NetworkObjectKind.RoutingDecisions:
                    // Routing decisions are held in three separate collections and summed; for
                    // example 4 static, 2 partial and 1 parking decision give a count of 7.
                    return network.StaticRoutingDecisions.Count + network.PartialRoutingDecisions.Count + network.ParkingRoutingDecisions.Count;
                case NetworkObjectKind.TrafficCompositions:
                    return network.VehicleCompositions.Count;
                case NetworkObjectKind.DataCollectionPoints:
                    return network.DCPsDictionary.Count;
                case NetworkObjectKind.Detectors:
                    return network.Detectors.Count;
                case NetworkObjectKind.ConflictAreas:
                    return network.ConflictAreas.Count;
                case NetworkObjectKind.Obstacles:
                    return network.Obstacles.Count;
                case NetworkObjectKind.PavementMarkings:
                    return network.PavementMarkings.Count;
                case NetworkObjectKind.BusStops:
                    return network.BusStopDictionary.Count;
                case NetworkObjectKind.ParkingLots:
                    return network.ParkingLots.Count;
                case NetworkObjectKind.QueueCounters:
                    return network.QueueCounters.Count;
                case NetworkObjectKind.TransitLines:
                    return network.BusLineDictionary.Count;
                case NetworkObjectKind.DTAPaths:
                    return network.DTAPathDict.Count;
                case NetworkObjectKind.DTAMatrices:
                    return network.Matrices.Count;
                case NetworkObjectKind.VISSIMZones:
                    return network.Zones.Count;
                case NetworkObjectKind.ImportedLinkCounts:
                    // Counts only link connectors for which the HasImportedCounts predicate holds,
                    // not all connectors.
                    return network.LinkConnectorsDict.Values.Count(DelegateCache.Selectors.HasImportedCounts);
                case NetworkObjectKind.ImportedTurningCounts:
                    // Adds up a per-node total over all nodes, so the result can exceed the node
                    // count; Enumerable.Sum over int runs checked and throws OverflowException if
                    // the total passes int.MaxValue, as does the signal-head sum below.
                    return network.Nodes.Values.Sum(DelegateCache.Selectors.TurnCountTotal);
                case NetworkObjectKind.ImportedStreetLightOD:
                    // Each step is null-conditional, so a missing helper file or missing
                    // street-light data yields 0 instead of throwing.
                    return helperFile?.StreetLightODData?.CountRecords() ?? 0;
                case NetworkObjectKind.VehicleInputs:
                    return network.GetVehicleInputCount();
                case NetworkObjectKind.Nodes:
                    return network.Nodes.Count;
                case NetworkObjectKind.Sections:
                    return network.Sections.Count;
                case NetworkObjectKind.DesiredSpeedDecisions:
                    return network.DesiredSpeedDecisions.Count;
                case NetworkObjectKind.ReducedSpeedAreas:
                    return network.RSAs.Count;
                case NetworkObjectKind.SignalControllers:
                    return network.SignalControllers.Count;
                case NetworkObjectKind.SignalHeads:
                    // Signal heads are not kept as one collection; the count is the sum of a
                    // per-controller count over all signal controllers.
                    return network.SignalControllers.Values.Sum(DelegateCache.Selectors.SignalHeadCount);
                case NetworkObjectKind.TravelTimeMeasurements:
                    return network.TravelTimeMeasurements.Count;
                default:
                    // Any kind without a case, including ones added to the enum later, reports 0.
                    return 0;
            }
        }

        /// <summary>
        /// Shows the entry for currentKind in the header, details button and list selection, then
        /// writes the summary line. Enumerable.First throws if no entry matches, which BuildItems
        /// guards against by resetting currentKind.
        /// </summary>
        private void SelectDefaultItem()
        {
            DisplayItem item = displayItems.First(IsCurrentKind);
            // Set for the duration of the header, list and summary updates below and cleared only
            // at the end of the method.
            isUpdating = true;
            TitleText.Text = item.DisplayName;
            IconImage.Source = item.IconSource;
            // The entry is refreshed before it becomes the details button's DataContext, so
            // bindings on the button read its refreshed state.
            item.Refresh();
            DetailsButton.DataContext = item;
            DetailsButton.Visibility = item.DisplayControlsVisibility;
            ItemList.SelectedItem = item;

            // Routing decisions and vehicle inputs get their own summaries only when their source
            // is set; without a source they fall through to the generic count text in the final
            // branch.
            if (currentKind == NetworkObjectKind.RoutingDecisions && decisionSource != null)
            {
                UpdateSummary();
            }
            else if (currentKind == NetworkObjectKind.VehicleInputs && matrixSource != null)
            {
                UpdateVehicleInputCount();
            }
            else if (currentKind == NetworkObjectKind.DTAMatrices)
            {
                // The summary formats the count with a singular or plural noun chosen by
                // item.Count == 1; for example a count of 1 picks the first lookup and 3 or 0
                // picks the second.
                DecisionSummary.Text = string.Format(StringTable.Lookup(114312184), item.Count, item.Count == 1 ? StringTable.Lookup(114408636) : StringTable.Lookup(114408619));
            }
            else if (currentKind == NetworkObjectKind.ImportedStreetLightOD)
            {
                // Passing CultureInfo.CurrentCulture explicitly gives the same formatting as the
                // other branches, since string.Format without a provider already uses the current
                // culture.
                DecisionSummary.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114312184), item.Count, item.Count == 1 ? StringTable.Lookup(114408596) : StringTable.Lookup(114408591));
            }
            else
            {
                // The generic text applies to every remaining kind and uses the same format string
                // as the other branches with its own singular and plural nouns.
                DecisionSummary.Text = string.Format(StringTable.Lookup(114312184), item.Count, item.Count == 1 ? StringTable.Lookup(114408684) : StringTable.Lookup(114408602));
            }

            // Cleared only after all assignments above have run, including the summary update.
            isUpdating = false;
        }
    }
}
