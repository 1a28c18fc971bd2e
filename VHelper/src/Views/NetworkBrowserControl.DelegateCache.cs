/*
 * The browser's lambda cache: one shared instance whose methods are the panel's stateless lambdas
 * (keys, orders, filters and labels of its rows and objects), and the static fields in which the
 * callers keep each delegate once it is made. Each member is named as its callers name it; the
 * overloads share a name where the callers do and differ by their argument types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Windows.Media;
using VHelper.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            // Cached delegates, each set by its caller on first use.
            public static Func<KeyValuePair<int, string>, TypeOption> KeyedTypeOption;
            public static Func<VISSIMPriorityRule, long> PriorityRuleKey;
            public static Func<VISSIMPriorityRule, IEnumerable<VISSIMConflictMarker>> RuleConflictMarkers;
            public static Func<LaneBrowserRow, Tuple<long, int>> LaneRowKey;
            public static Func<LinkModel, long> LinkKeyC;
            public static Func<LinkModel, IEnumerable<int>> LaneBehaviorTypes;
            public static Func<int, TypeOption> IntToTypeOptionA;
            public static Func<LinkModel, IEnumerable<int>> LaneDisplayTypes;
            public static Func<int, TypeOption> IntToTypeOptionB;
            public static Func<LinkModel, long> LinkKeyD;
            public static Func<LaneBrowserRow, LinkModel> LaneRoad;
            public static Func<LinkModel, long> LinkKeyE;
            public static Func<LaneBrowserRow, long> LaneRoadKey;
            public static Func<IGrouping<long, LaneBrowserRow>, long> LaneGroupKey;
            public static Func<IGrouping<long, LaneBrowserRow>, IList<int>> LaneGroupNumbers;
            public static Func<VISSIMSignalController, long> SignalControllerKeyA;
            public static Func<VISSIMSignalController, long> SignalControllerKeyB;
            public static Func<VISSIMSignalController, long> SignalControllerKeyC;
            public static Func<VehicleInputBrowserGroup, string> InputGroupLabel;
            public static Func<VehicleInputBrowserGroup, IEnumerable<VehicleInputIntervalBrowserRow>> InputGroupIntervals;
            public static Func<VehicleInputBrowserGroup, string> InputGroupName;
            public static Func<TrafficCompositionBrowserRow, int> CompositionRowOrder;
            public static Func<TrafficCompositionBrowserRow, IEnumerable<TrafficCompositionRelativeFlowBrowserRow>> CompositionRelativeRows;
            public static Func<TrafficCompositionBrowserRow, string> CompositionRowLabel;
            public static Func<LinkModel, long> LinkKeyA;
            public static Func<LinkModel, bool> LinkFilterA;
            public static Func<LinkModel, long> LinkKeyB;
            public static Func<string, bool> TextFilterA;
            public static Func<KeyValuePair<int, VehicleTypeMix>, int> KeyedOrderA;
            public static Func<KeyValuePair<int, VehicleTypeMix>, string> KeyedLabelA;
            public static Func<LinkModel, int> LinkOrderA;
            public static Func<KeyValuePair<int, DisplayStyle>, int> KeyedOrderB;
            public static Func<KeyValuePair<int, DisplayStyle>, string> KeyedLabelB;
            public static Func<LinkModel, int> LinkOrderB;
            public static Func<int, int> IntIdentityB;
            public static Func<int, int> IntIdentityC;
            public static Func<KeyValuePair<int, ItemInfo>, int> KeyedOrderC;
            public static Func<KeyValuePair<int, ItemInfo>, string> KeyedLabelC;
            public static Func<RoutingNodeEntry, bool> ItemFilterA;
            public static Func<RoutingNodeEntry, int> ItemOrderA;
            public static Func<VISSIMStopSign, string> StopSignLabel;
            public static Func<VISSIMStopSign, long> StopSignKey;
            public static Func<VISSIMSignalHead, string> SignalHeadLabelA;
            public static Func<VISSIMSignalHead, string> SignalHeadLabelB;
            public static Func<string, bool> TextFilterC;
            public static Func<string, TextOption> TextToOption;
            public static Func<VISSIMSignalHead, long> SignalHeadKeyA;
            public static Func<VISSIMSignalHead, long> SignalHeadKeyB;
            public static Func<VISSIMSignalGroup, long> SignalGroupKeyB;
            public static Func<VISSIMNetwork, int> NetworkCountA;
            public static Func<VISSIMNetwork, int> NetworkCountB;
            public static Func<RouteChoice, IEnumerable<int>> NodeLanes;
            public static Func<RouteChoice, long> NodeIdLong;
            public static Func<Segment2, bool> OdFilter;
            public static Func<Segment2, int> OdOrder;
            public static Func<string, Predicate<RouteChoice>> NodeNamePredicate;
            public static Func<string, Predicate<VehicleRoute>> LanePredicate;
            public static Func<string, Predicate<global::Route>> NodePredicateB;
            public static Func<bool> GetBoolA;
            public static Action<bool> SetBoolA;
            public static Func<bool> GetBoolB;
            public static Action<bool> SetBoolB;
            public static Func<bool> GetBoolC;
            public static Action<bool> SetBoolC;
            public static Func<Color> GetColorB;
            public static Action<Color> SetColorA;

            // ---- Type options (lane browser) ----

            /// <summary>
            /// A merged type id and its name (null for a type the network doesn't define) as an
            /// option; the option shows the bare id when the name is blank.
            /// </summary>
            internal TypeOption ToTypeOption(KeyValuePair<int, string> a) => new TypeOption(a.Key, a.Value);

            /// <summary>A type id a lane uses but the type list lacks, shown by its id.</summary>
            internal TypeOption ToUnnamedTypeOption(int a) => new TypeOption(a, null);

            // ---- Priority rules and lanes ----

            internal long GetRuleId(VISSIMPriorityRule a) => a.ID;

            /// <summary>The rows of the priority grid are the rules' conflict markers.</summary>
            internal IEnumerable<VISSIMConflictMarker> GetConflictMarkers(VISSIMPriorityRule a) => a.ConflictMarkers;

            internal Tuple<long, int> GetLaneKey(LaneBrowserRow a) => Tuple.Create(a.RoadID, a.Number);

            internal LinkModel GetRoad(LaneBrowserRow a) => a.Road;

            internal long GetRoadId(LaneBrowserRow a) => a.RoadID;

            internal long GetGroupKey(IGrouping<long, LaneBrowserRow> a) => a.Key;

            internal IList<int> GetLaneNumbers(IGrouping<long, LaneBrowserRow> a) => a.Select(r => r.Number).ToList();

            // ---- Links ----

            /// <summary>Ids whose link is missing from the network give no link.</summary>
            internal bool IsLinkFound(LinkModel a) => a != null;

            internal int GetBehaviorTypeId(LinkModel a) => a.LinkBehaviorTypeID;

            internal int GetDisplayTypeId(LinkModel a) => a.DisplayTypeID;

            /// <summary>The behaviour types set on the link's single lanes.</summary>
            internal IEnumerable<int> GetLaneBehaviorTypes(LinkModel a) => a.GetLaneTypeMap().Values;

            /// <summary>The display types set on the link's single lanes.</summary>
            internal IEnumerable<int> GetLaneDisplayTypes(LinkModel a) => a.GetTypeIdMap().Values;

            internal int GetKey(KeyValuePair<int, VehicleTypeMix> a) => a.Key;

            internal string GetName(KeyValuePair<int, VehicleTypeMix> a) => a.Value?.Name;

            internal int GetKey(KeyValuePair<int, DisplayStyle> a) => a.Key;

            internal string GetName(KeyValuePair<int, DisplayStyle> a) => a.Value?.Name;

            // ---- Text ----

            /// <summary>Only texts with something in them are measured.</summary>
            internal bool IsNotEmpty(string a) => !string.IsNullOrEmpty(a);

            internal bool InvokeTextFilterC(string a) => !string.IsNullOrWhiteSpace(a);

            internal TextOption InvokeTextToOption(string a) => new TextOption(a, null);

            internal int InvokeIntIdentityB(int a) => a;

            internal int InvokeIntIdentityC(int a) => a;

            internal double Identity(double a) => a;

            // ---- Signal controllers, groups, heads, stop signs ----

            internal long GetNumber(VISSIMSignalController a) => a.ID;

            internal long InvokeSignalControllerKeyC(VISSIMSignalController a) => a.ID;

            internal long InvokeSignalGroupKeyB(VISSIMSignalGroup a) => a.ID;

            internal long GetGroupNumber(VISSIMSignalGroup a) => a.ID;

            internal string InvokeSignalHeadLabelA(VISSIMSignalHead a) => a.SignalGroup;

            /// <summary>The signal head types in use (offered after the standard types).</summary>
            internal string InvokeSignalHeadLabelB(VISSIMSignalHead a) => a.Type;

            internal long InvokeSignalHeadKeyA(VISSIMSignalHead a) => a.ID;

            internal long InvokeSignalHeadKeyB(VISSIMSignalHead a) => a.ID;

            internal string InvokeStopSignLabel(VISSIMStopSign a) => a.SignalGroupKey;

            internal long InvokeStopSignKey(VISSIMStopSign a) => a.ID;

            // ---- Vehicle inputs and compositions ----

            internal string GetGroupName(VehicleInputBrowserGroup a) => a.Name;

            internal IEnumerable<VehicleInputIntervalBrowserRow> GetIntervals(VehicleInputBrowserGroup a) => a.Intervals;

            internal int GetSortNumber(VehicleInputBrowserGroup a) => a.SortNumber;

            internal string GetGroupId(VehicleInputBrowserGroup a) => a.ID;

            internal bool IsValidInput(VehicleInput a) => a != null;

            internal long GetInputNumber(VehicleInput a) => a.ID;

            internal int GetInputOrder(VehicleInput a) => a.TimeIntervalID;

            internal int GetStartTime(VehicleInput a) => a.StartTime;

            internal Position2 GetKey(VehicleInput a) => a.Key;

            /// <summary>The interval's shown texts, for the free-text filter.</summary>
            internal string DescribeInterval(VehicleInputIntervalBrowserRow a) => string.Join(" | ", a.TimeInterval, a.Volume.ToString(CultureInfo.InvariantCulture), a.VolType, a.CompositionDisplay);

            internal int GetCompositionId(TrafficCompositionBrowserRow a) => a.ID;

            internal IEnumerable<TrafficCompositionRelativeFlowBrowserRow> GetRelativeFlows(TrafficCompositionBrowserRow a) => a.RelativeFlows;

            internal string GetCompositionName(TrafficCompositionBrowserRow a) => a.Name;

            /// <summary>The relative flow's shown texts, for the free-text filter.</summary>
            internal string DescribeRelativeFlow(TrafficCompositionRelativeFlowBrowserRow a) => string.Join(" | ", a.VehicleTypeDisplay, a.DesiredSpeedDistributionDisplay, a.RelativeFlow?.ToString(CultureInfo.InvariantCulture));

            internal int InvokeKeyedOrderC(KeyValuePair<int, ItemInfo> a) => a.Key;

            internal string InvokeKeyedLabelC(KeyValuePair<int, ItemInfo> a) => a.Value?.Name;

            internal bool InvokeItemFilterA(RoutingNodeEntry a) => a != null;

            /// <summary>The composition the input uses.</summary>
            internal int InvokeItemOrderA(RoutingNodeEntry a) => a.Composition;

            // ---- Routing decisions and routes ----

            internal ZoneType GetDecisionType(RoutingDecision a) => a.RoutingType;

            internal long GetDecisionNumber(RoutingDecision a) => a.ID;

            internal long GetStaticOrder(RoutingDecision a) => a.ID;

            internal long GetPartialOrder(RoutingDecision a) => a.ID;

            internal long GetParkingOrder(RoutingDecision a) => a.ID;

            internal long GetNumber(RouteChoice a) => a.ID;

            /// <summary>The interval starts the route has a fraction for.</summary>
            internal IEnumerable<int> InvokeNodeLanes(RouteChoice a) => a.Fractions.Keys;

            internal int InvokeNetworkCountA(VISSIMNetwork a) => a.BusLineDictionary?.Count ?? 0;

            internal int InvokeNetworkCountB(VISSIMNetwork a) => a.DTAPathDict?.Count ?? 0;

            /// <summary>
            /// A route filter: the typed space-separated link and connector ids must run, in that
            /// order, through the route.
            /// </summary>
            internal Predicate<RouteChoice> InvokeNodeNamePredicate(string a) => r => r != null && r.ContainsLinkSequence(a);

            /// <summary>A transit line filter: the typed ids must run through the line's links.</summary>
            internal Predicate<VehicleRoute> InvokeLanePredicate(string a)
            {
                FilterByKeywords filter = new FilterByKeywords();
                filter.Keywords = a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return filter.MatchesKeywords;
            }

            /// <summary>A path filter: the typed ids must run through the path's link sequence.</summary>
            internal Predicate<global::Route> InvokeNodePredicateB(string a)
            {
                string[] ids = a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return r => r != null && r.ContainsLinkSequence(ids);
            }

            // ---- Link display settings (the links and connectors section) ----

            internal bool GetShowLinkConnectors() => Settings.Default.ShowLinkConnectors;

            internal void SetShowLinkConnectors(bool a) => Settings.Default.ShowLinkConnectors = a;

            internal bool GetShowLinkLabel() => Settings.Default.ShowLinkLabel;

            internal void SetShowLinkLabel(bool a) => Settings.Default.ShowLinkLabel = a;

            /// <summary>The label colour is automatic while no custom link label colour is used.</summary>
            internal bool GetUseDefaultLabelColor() => !Settings.Default.UseCustomLinkLabelColor;

            internal void SetUseDefaultLabelColor(bool a) => Settings.Default.UseCustomLinkLabelColor = !a;

            internal Color GetLinkLabelColor() => Settings.Default.LinkLabelColor;

            internal void SetLinkLabelColor(Color a) => Settings.Default.LinkLabelColor = a;

            // ---- Label colours of the sections (the colour rule's second, label colour) ----

            internal Color GetDesiredSpeedDecisionColor() => Settings.Default.DSDLabelColor;

            internal Color GetReducedSpeedAreaColor() => Settings.Default.RSALabelColor;

            internal Color GetSignalHeadColor() => Settings.Default.SignalHeadLabelColor;

            internal Color GetDetectorColor() => Settings.Default.DetectorLabelColor;

            internal Color GetVehicleInputColor() => Settings.Default.InputLabelColor;

            internal Color GetParkingLotColor() => Settings.Default.ParkingLotLabelColor;

            internal Color GetBusStopColor() => Settings.Default.BusStopLabelColor;

            internal Color GetNodeColor() => Settings.Default.NodeLabelColor;

            internal Color GetDataCollectionPointColor() => Settings.Default.DCPLabelColor;

            internal Color GetQueueCounterColor() => Settings.Default.QueueCounterLabelColor;

            // ---- Sections with their own panel: content, grid, counts ----

            internal FrameworkElement CreateSignalControllerContent(NetworkBrowserControl a) => a.SignalPanel;

            internal FrameworkElement CreateVehicleInputContent(NetworkBrowserControl a) => a.InputsPanel;

            internal FrameworkElement CreateRoutingDecisionContent(NetworkBrowserControl a) => a.RoutingPanel;

            internal FrameworkElement CreateTrafficCompositionContent(NetworkBrowserControl a) => a.CompositionPanel;

            internal FrameworkElement CreateDtaMatrixContent(NetworkBrowserControl a) => a.MatrixPanel;

            internal DataGrid GetSignalControllerGrid(NetworkBrowserControl a) => a.SectionsGrid;

            internal DataGrid GetVehicleInputGrid(NetworkBrowserControl a) => a.VehicleInputsGrid;

            internal DataGrid GetRoutingDecisionGrid(NetworkBrowserControl a) => a.RoutingDecisionsGrid;

            internal DataGrid GetTrafficCompositionGrid(NetworkBrowserControl a) => a.TrafficCompositionsGrid;

            internal DataGrid GetDtaMatrixGrid(NetworkBrowserControl a) => a.MatrixGrid;

            internal int CountSignalControllers(NetworkBrowserControl a) => a.network?.SignalControllers?.Count ?? 0;

            internal int CountVehicleInputs(NetworkBrowserControl a) => a.network?.VehicleInputs == null ? 0 : a.GetVehicleInputGroups().Count;

            internal int CountRoutingDecisions(NetworkBrowserControl a) => a.network == null ? 0 : a.GetRoutingDecisionsByKind().Count;

            internal int CountTrafficCompositions(NetworkBrowserControl a) => a.network?.VehicleCompositions?.Count ?? 0;

            internal int CountDtaPaths(NetworkBrowserControl a) => a.network?.DTAPathDict?.Count ?? 0;

            // ---- Sections listed in the main grid: count, rows, row id ----

            internal int CountLinkConnectors(NetworkBrowserControl a) => a.network?.LinkConnectorsDict?.Values.Count() ?? 0;

            internal IEnumerable GetLinkConnectorItems(NetworkBrowserControl a) => a.network?.LinkConnectorsDict?.Values.OrderBy(l => l.ID).ToList() ?? new List<LinkModel>();

            internal long? GetLinkConnectorId(object a) => (a as LinkModel)?.ID;

            internal IEnumerable GetDtaPathItems(NetworkBrowserControl a) => a.network?.DTAPathDict?.Values.OrderBy(r => r.ID).ToList() ?? new List<global::Route>();

            internal long? GetDtaPathId(object a) => (a as global::Route)?.ID;

            internal int CountImportedLinkCounts(NetworkBrowserControl a) => a.BuildLinkCountRows().Count;

            internal IEnumerable GetImportedLinkCountItems(NetworkBrowserControl a) => a.BuildLinkCountRows();

            internal long? GetImportedLinkCountId(object a) => (a as ImportedLinkCountBrowserRow)?.ID;

            internal int CountImportedTurningCounts(NetworkBrowserControl a) => a.BuildTurningCountRows().Count;

            internal IEnumerable GetImportedTurningCountItems(NetworkBrowserControl a) => a.BuildTurningCountRows();

            internal long? GetImportedTurningCountId(object a) => (a as ImportedTurningCountBrowserRow)?.NodeID;

            internal int CountImportedStreetLightOds(NetworkBrowserControl a) => a.BuildStreetLightRows().Count;

            internal IEnumerable GetImportedStreetLightOdItems(NetworkBrowserControl a) => a.BuildStreetLightRows();

            // ---- Sections and export ----

            internal bool HasElement(BrowserSection a) => a.GridSelector != null;

            internal long GetLinkId(RoadElement a) => a.ID;

            internal IEnumerable GetVehicleInputItems(object a) => (a as VehicleInputBrowserGroup)?.Intervals;

            internal IEnumerable GetFlowItems(object a) => (a as TrafficCompositionBrowserRow)?.RelativeFlows;

            internal IEnumerable GetDetailItems(object a) => (a as VISSIMSignalController)?.SignalGroups?.Values.OrderBy(g => g.ID).ToList();

            // ---- Turning counts ----

            internal bool IsSegmentPresent(Segment2 a) => a != null;

            internal int GetStartTime(Segment2 a) => a.StartTime;

            // ---- Columns and copy ----

            /// <summary>One read-only column per imported count: its label over its value.</summary>
            internal ColumnSpec ToCountColumnSpec(CounterRequest a) => new ColumnSpec { Binding = Binding2.Text, Header = a.GetLabel(), Path = "CountValues[" + a.Key + "]", Width = 95.0, IsReadOnly = true };

            /// <summary>One read-only column per movement name.</summary>
            internal ColumnSpec ToNodeColumnSpec(string a) => new ColumnSpec { Binding = Binding2.Text, Header = a, Path = "MovementValues[" + a + "]", Width = 80.0, IsReadOnly = true };

            internal bool HasColumnSpec(ColumnSpec a) => a != null;

            internal string FormatOptionText(object a) => a is TextOption t ? t.Display : a is TypeOption o ? o.Display : Convert.ToString(a, CultureInfo.CurrentCulture);

            /// <summary>A linked grid's column is named by the path it binds.</summary>
            internal string GetBindingPath(DataGridColumn a) => ((a as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path ?? a.SortMemberPath;

            internal void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = sender is DataGrid grid && grid.SelectedCells.Count > 0;
                e.Handled = true;
            }

            internal bool IsAssignmentPresent(GeneratedZoneAssignment a) => a != null && !a.IsRetired;

            internal string DescribeAssignment(GeneratedZoneAssignment a) => a.ZoneId.ToString(CultureInfo.InvariantCulture) + "=" + a.StreetLightZoneId;

            // The name column's edits of the sections (their text steps): each keyed object gets the text as its name.
            internal ValidationResult StopSignTextStep(NetworkEditor editor, List<long> ids, string text)
            {
                StopSignNameUpdater updater = new StopSignNameUpdater();
                updater.NameValue = text;
                return editor.ChangeStopSigns(ids, "Rename stop signs", updater.ApplyStopSignName);
            }

            internal ValidationResult TravelTimeMeasurementTextStep(NetworkEditor editor, List<long> ids, string text)
            {
                FieldFilterScope scope = new FieldFilterScope();
                scope.fieldValue = text;
                return editor.ChangeTravelTimeMeasurements(ids, "Rename travel time measurements", scope.ApplyFieldValue);
            }

            internal ValidationResult BusStopTextStep(NetworkEditor editor, List<long> ids, string text)
            {
                StringValueAssigner assigner = new StringValueAssigner();
                assigner.Value = text;
                return editor.ChangePtStops(ids, "Rename public transport stops", assigner.AssignString);
            }

            internal ValidationResult DataCollectionPointTextStep(NetworkEditor editor, List<long> ids, string text)
            {
                return editor.RenameDataCollectionPoints(ids.Distinct().ToDictionary(id => id, id => text));
            }

            internal ValidationResult DetectorTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameDetectors(ids, text);

            internal ValidationResult ReducedSpeedAreaTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameReducedSpeedAreas(ids, text);

            internal ValidationResult VehicleAttributeDecisionTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameVehicleAttributeDecisions(ids, text);

            internal ValidationResult ParkingLotTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameParkingLots(ids, text);

            internal ValidationResult DesiredSpeedDecisionTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameDesiredSpeedDecisions(ids, text);

            internal ValidationResult PriorityRuleTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenamePriorityRules(ids, text);

            internal ValidationResult QueueCounterTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameQueueCounters(ids, text);

            internal ValidationResult SectionTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameSections(ids, text);

            internal ValidationResult ObstacleTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameObstacles(ids, text);

            internal ValidationResult TransitLineTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameBusLines(ids, text);

            internal ValidationResult SignalHeadTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameSignalHeads(ids, text);

            internal ValidationResult NodeTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenameNodes(ids, text);

            internal ValidationResult PavementMarkingTextStep(NetworkEditor editor, List<long> ids, string text) => editor.RenamePavementMarkings(ids, text);

            // ---- The sections' keys ----

            internal NetworkObjectKind GetBrowserSectionKind(BrowserSection a) => a.Kind;

            // ---- Columns of the sections listed in the main grid ----
            // Each section shows its number, its name (edited through its text step) and, for the
            // objects placed on a link, the lane and the position (edited through its double
            // step) and the length (edited through its second double step).

            internal IEnumerable<ColumnSpec> GetDesiredSpeedDecisionColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Distance", null, false, CreateFullSpec("Start", "StartTime", 70.0, null, null), CreateFullSpec("End", "EndTimeDisplay", 70.0, null, null), CreateFullSpec("Vehicle classes", "VehicleClassesDisplay", 110.0, null, null));

            internal IEnumerable<ColumnSpec> GetReducedSpeedAreaColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", "Length", false, CreateFullSpec("Start", "StartTime", 70.0, null, null), CreateFullSpec("End", "EndTimeDisplay", 70.0, null, null), CreateFullSpec("Vehicle classes", "VehicleClassesDisplay", 110.0, null, null));

            internal IEnumerable<ColumnSpec> GetConflictAreaColumns(NetworkBrowserControl a) => new[]
            {
                CreateFullSpec("No.", "ID", 70.0, null, null),
                CreateFullSpec("Link 1", "Link1", 70.0, null, null),
                CreateFullSpec("Link 2", "Link2", 70.0, null, null),
                CreateFullSpec("Status", "StatusDisplayName", 110.0, null, null)
            };

            internal IEnumerable<ColumnSpec> GetPriorityRuleColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", null, null, false, CreateFullSpec("Vehicle classes", "VehicleClassesDisplay", 110.0, null, null), CreateFullSpec("Signal condition", "SignalConditionDisplay", 110.0, null, null), CreateFullSpec("Conflict markers", "ConflictMarkerCount", 80.0, null, null));

            internal IEnumerable<ColumnSpec> GetStopSignColumns(NetworkBrowserControl a) => a.BuildInputSettings();

            /// <summary>The signal heads' own table (BuildSignalHeadRows) is moved aside; they show the common columns.</summary>
            internal IEnumerable<ColumnSpec> GetSignalHeadColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Distance", null, false, CreateFullSpec("Signal group", "SignalGroupDisplay", 110.0, null, null), CreateFullSpec("Type", "TypeDisplay", 100.0, null, null));

            internal IEnumerable<ColumnSpec> GetDetectorColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", "Length", true, CreateFullSpec("Type", "TypeDisplay", 90.0, null, null), CreateFullSpec("Port", "PortNumber", 60.0, null, null));

            internal IEnumerable<ColumnSpec> GetVehicleAttributeDecisionColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", null, false, CreateFullSpec("Vehicle classes", "VehicleClassesDisplay", 110.0, null, null), CreateFullSpec("Attribute", "TargetAttribute", 110.0, null, null), CreateFullSpec("Assignment", "ValueAssignTypeDisplay", 100.0, null, null));

            internal IEnumerable<ColumnSpec> GetParkingLotColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", "Length", false, CreateFullSpec("Type", "LotTypeDisplay", 100.0, null, null), CreateFullSpec("Zone", "ZoneID", 60.0, null, null), CreateFullSpec("Capacity", "Capacity", 70.0, null, null));

            internal IEnumerable<ColumnSpec> GetBusStopColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", "Length", false);

            internal IEnumerable<ColumnSpec> GetTransitLineColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("Vehicle type", "VehicleTypeDisplay", 110.0, null, null), CreateFullSpec("Start link", "StartLinkID", 70.0, null, null), CreateFullSpec("End link", "EndLinkID", 70.0, null, null), CreateFullSpec("Departures", "DepartureCount", 80.0, null, null));

            internal IEnumerable<ColumnSpec> GetNodeColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("Signalized", "IsSignalIntersection", 80.0, null, null));

            internal IEnumerable<ColumnSpec> GetDataCollectionPointColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, "PositionDistance", null, false, CreateFullSpec("Link", "LinkID", 70.0, null, null), CreateFullSpec("Lane", "LaneID", 50.0, null, null));

            internal IEnumerable<ColumnSpec> GetTravelTimeMeasurementColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("Start link", "StartLinkID", 70.0, null, null), CreateFullSpec("Start position", "StartLinkPos", 90.0, null, null), CreateFullSpec("End link", "EndLinkID", 70.0, null, null), CreateFullSpec("End position", "EndLinkPos", 90.0, null, null));

            internal IEnumerable<ColumnSpec> GetQueueCounterColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, "Distance", null, false, CreateFullSpec("Link", "LinkConnectorID", 70.0, null, null));

            internal IEnumerable<ColumnSpec> GetSectionColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("Level", "Level", 60.0, null, null), CreateFullSpec("Display type", "DisplayTypeID", 80.0, null, null));

            internal IEnumerable<ColumnSpec> GetPavementMarkingColumns(NetworkBrowserControl a) => a.BuildPlacedColumns("LaneDisplay", "Position", "Length", false, CreateFullSpec("Type", "TypeDisplay", 90.0, null, null), CreateFullSpec("Direction", "ArrowDirDisplay", 90.0, null, null));

            internal IEnumerable<ColumnSpec> GetObstacleColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("Level", "Level", 60.0, null, null), CreateFullSpec("Height", "Height", 70.0, null, null));

            internal IEnumerable<ColumnSpec> GetDtaPathColumns(NetworkBrowserControl a) => a.BuildPlacedColumns(null, null, null, false, CreateFullSpec("From", "FromPNR", 70.0, null, null), CreateFullSpec("To", "ToPNR", 70.0, null, null), CreateFullSpec("Links", "EdgeSequence", 200.0, null, null));

            internal IEnumerable<ColumnSpec> GetVissimZoneColumns(NetworkBrowserControl a) => new[]
            {
                CreateFullSpec("No.", "ID", 70.0, null, null),
                CreateFullSpec("Name", "Name", 160.0, null, null)
            };

            internal IEnumerable<ColumnSpec> GetCorridorOdZoneColumns(NetworkBrowserControl a) => new[]
            {
                CreateFullSpec("Corridor", "Corridor", 120.0, null, null),
                CreateFullSpec("Corridor type", "CorridorType", 90.0, null, null),
                CreateFullSpec("Zone", "ZoneID", 60.0, null, null),
                CreateFullSpec("StreetLight zone", "StreetLightZone", 110.0, null, null),
                CreateFullSpec("Zone type", "ZoneType", 90.0, null, null),
                CreateFullSpec("Description", "Description", 160.0, null, null),
                CreateFullSpec("Link", "Link", 70.0, null, null)
            };

            internal IEnumerable<ColumnSpec> GetImportedLinkCountColumns(NetworkBrowserControl a) => new[] { CreateFullSpec("No.", "ID", 70.0, null, null), CreateFullSpec("Name", "Name", 160.0, null, null), CreateFullSpec("Link type", "LinkType", 90.0, null, null) };

            internal IEnumerable<ColumnSpec> GetImportedTurningCountColumns(NetworkBrowserControl a) => a.SelectStringItems();

            internal IEnumerable<ColumnSpec> GetImportedStreetLightOdColumns(NetworkBrowserControl a) => new[]
            {
                CreateFullSpec("Origin", "OriginZone", 90.0, null, null),
                CreateFullSpec("Destination", "DestinationZone", 90.0, null, null),
                CreateFullSpec("Day type", "DayType", 80.0, null, null),
                CreateFullSpec("Day part", "DayPart", 80.0, null, null),
                CreateFullSpec("Trips", "Trips", 80.0, null, null)
            };

            // ---- Row values (the texts a row is found and copied by) ----

            internal object[] GetDesiredSpeedDecisionValues(LaneSpeedRecord a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Distance, a.VehicleClassesDisplay };

            internal object[] GetReducedSpeedAreaValues(LaneSegment a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.Length, a.VehicleClassesDisplay };

            internal object[] GetConflictAreaValues(LinkSettings a) => new object[] { a.ID, a.Link1, a.Link2, a.StatusDisplayName };

            internal object[] GetPriorityRuleValues(VISSIMPriorityRule a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.VehicleClassesDisplay, a.SignalConditionDisplay };

            internal object[] GetStopSignValues(VISSIMStopSign a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Distance, a.SignalGroupDisplay };

            internal object[] GetSignalHeadValues(VISSIMSignalHead a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Distance, a.SignalGroupDisplay, a.TypeDisplay };

            internal object[] GetDetectorValues(Detector a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.Length, a.TypeDisplay, a.PortNumber };

            internal object[] GetVehicleAttributeDecisionValues(VISSIMVehicleAttributeDecision a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.VehicleClassesDisplay, a.TargetAttribute };

            internal object[] GetParkingLotValues(VISSIMParkingLot a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.Length, a.LotTypeDisplay, a.ZoneID, a.Capacity };

            internal object[] GetBusStopValues(LaneRecord a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.Length };

            internal object[] GetTransitLineValues(VehicleRoute a) => new object[] { a.ID, a.Name, a.VehicleTypeDisplay, a.StartLinkID, a.EndLinkID, a.DepartureCount };

            internal object[] GetDataCollectionPointValues(VISSIMDataCollectionPoint a) => new object[] { a.ID, a.Name, a.LinkID, a.LaneID, a.PositionDistance };

            internal object[] GetTravelTimeMeasurementValues(TravelTimeMeasurement a) => new object[] { a.ID, a.Name, a.StartLinkID, a.StartLinkPos, a.EndLinkID, a.EndLinkPos };

            internal object[] GetQueueCounterValues(LinkConnector a) => new object[] { a.ID, a.Name, a.LinkConnectorID, a.Distance };

            internal object[] GetSectionValues(MapElement a) => new object[] { a.ID, a.Name, a.Level, a.DisplayTypeID };

            internal object[] GetPavementMarkingValues(LaneInfo a) => new object[] { a.ID, a.Name, a.LaneDisplay, a.Position, a.Length, a.TypeDisplay, a.ArrowDirDisplay };

            internal object[] GetObstacleValues(ElevatedObstacle a) => new object[] { a.ID, a.Name, a.Level, a.Height };

            internal object[] GetDtaPathValues(global::Route a) => new object[] { a.ID, a.FromPNR, a.ToPNR, a.EdgeSequence };

            internal object[] GetLinkConnectorValues(RoadElement a) => new object[] { a.ID, a.Name };

            internal object[] GetImportedLinkCountValues(ImportedLinkCountBrowserRow a) => new object[] { a.ID, a.Name };

            internal object[] GetImportedTurningCountValues(ImportedTurningCountBrowserRow a) => new object[] { a.NodeID, a.Name };

            internal object[] GetImportedStreetLightOdValues(ImportedStreetLightODBrowserRow a) => new object[] { a.OriginZone, a.DestinationZone, a.DayType, a.DayPart, a.Trips };

            // ---- Position and length edits (the double steps) ----

            internal ValidationResult DesiredSpeedDecisionDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().DesiredSpeedDecisions, ids, "desired speed decision", value);

            internal ValidationResult ReducedSpeedAreaDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().RSAs, ids, "reduced speed area", value);

            internal ValidationResult ReducedSpeedAreaDoubleStep2(NetworkEditor editor, List<long> ids, double value) => editor.SetLengths(editor.GetNetwork().RSAs, ids, "reduced speed area", value);

            internal ValidationResult StopSignDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().StopSigns, ids, "stop sign", value);

            internal ValidationResult SignalHeadDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().AllSignalHeads.ToDictionary(h => h.ID), ids, "signal head", value);

            internal ValidationResult DetectorDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().Detectors, ids, "detector", value);

            internal ValidationResult DetectorDoubleStep2(NetworkEditor editor, List<long> ids, double value) => editor.SetLengths(editor.GetNetwork().Detectors, ids, "detector", value);

            /// <summary>The detector grid's integer column is the lane (LaneNumberScope writes it).</summary>
            internal ValidationResult DetectorIntStep(NetworkEditor editor, List<long> ids, int value)
            {
                LaneNumberScope scope = new LaneNumberScope();
                scope.laneNumber = value;
                return editor.ChangeDetectors(ids, "Set detector lane", scope.ApplyLaneNumber);
            }

            internal ValidationResult VehicleAttributeDecisionDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().VehicleAttributeDecisions, ids, "vehicle attribute decision", value);

            internal ValidationResult ParkingLotDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().ParkingLots, ids, "parking lot", value);

            internal ValidationResult ParkingLotDoubleStep2(NetworkEditor editor, List<long> ids, double value) => editor.SetLengths(editor.GetNetwork().ParkingLots, ids, "parking lot", value);

            internal ValidationResult BusStopDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().BusStopDictionary, ids, "public transport stop", value);

            internal ValidationResult BusStopDoubleStep2(NetworkEditor editor, List<long> ids, double value) => editor.SetLengths(editor.GetNetwork().BusStopDictionary, ids, "public transport stop", value);

            internal ValidationResult DataCollectionPointDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().DCPsDictionary, ids, "data collection point", value);

            internal ValidationResult QueueCounterDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().QueueCounters, ids, "queue counter", value);

            internal ValidationResult PavementMarkingDoubleStep(NetworkEditor editor, List<long> ids, double value) => editor.SetPositions(editor.GetNetwork().PavementMarkings?.Values.ToDictionary(m => (long)m.ID), ids, "pavement marking", value);

            internal ValidationResult PavementMarkingDoubleStep2(NetworkEditor editor, List<long> ids, double value) => editor.SetLengths(editor.GetNetwork().PavementMarkings?.Values.ToDictionary(m => (long)m.ID), ids, "pavement marking", value);

            // ---- Deletions (the Delete button's step) ----

            internal ValidationResult DesiredSpeedDecisionStep(NetworkEditor editor, List<long> ids) => editor.DeleteDesiredSpeedDecisions(ids);

            internal ValidationResult ReducedSpeedAreaStep(NetworkEditor editor, List<long> ids) => editor.DeleteReducedSpeedAreas(ids);

            internal ValidationResult PriorityRuleStep(NetworkEditor editor, List<long> ids) => editor.DeletePriorityRules(ids);

            internal ValidationResult StopSignStep(NetworkEditor editor, List<long> ids) => editor.DeleteStopSigns(ids);

            internal ValidationResult SignalHeadStep(NetworkEditor editor, List<long> ids) => editor.DeleteSignalHeads(ids);

            internal ValidationResult DetectorStep(NetworkEditor editor, List<long> ids) => editor.DeleteDetectors(ids);

            internal ValidationResult VehicleAttributeDecisionStep(NetworkEditor editor, List<long> ids) => editor.DeleteVehicleAttributeDecisions(ids);

            internal ValidationResult ParkingLotStep(NetworkEditor editor, List<long> ids) => editor.DeleteParkingLots(ids);

            internal ValidationResult BusStopStep(NetworkEditor editor, List<long> ids) => editor.DeletePtStops(ids);

            internal ValidationResult TransitLineStep(NetworkEditor editor, List<long> ids) => editor.DeleteBusLines(ids);

            internal ValidationResult NodeStep(NetworkEditor editor, List<long> ids) => editor.DeleteNodes(ids);

            internal ValidationResult DataCollectionPointStep(NetworkEditor editor, List<long> ids) => editor.DeleteDataCollectionPoints(ids);

            internal ValidationResult TravelTimeMeasurementStep(NetworkEditor editor, List<long> ids) => editor.DeleteTravelTimeMeasurements(ids);

            internal ValidationResult QueueCounterStep(NetworkEditor editor, List<long> ids) => editor.DeleteQueueCounters(ids);

            internal ValidationResult SectionStep(NetworkEditor editor, List<long> ids) => editor.DeleteSections(ids);

            internal ValidationResult PavementMarkingStep(NetworkEditor editor, List<long> ids) => editor.DeletePavementMarkings(ids);

            internal ValidationResult ObstacleStep(NetworkEditor editor, List<long> ids) => editor.DeleteObstacles(ids);

            // ---- Object and label colours ----

            /// <summary>Stop signs, priority rules and vehicle attribute decisions label in their own colour.</summary>
            internal Color GetStopSignColor() => NetworkPalette.StopSign;

            internal Color GetPriorityRuleColor() => NetworkPalette.BrightRed;

            internal Color GetVehicleAttributeDecisionColor() => NetworkPalette.VehicleAttributeDecision;

            internal Color GetPavementMarkingColor() => NetworkPalette.PavementMarking;

            /// <summary>Conflict areas: the colour of the connectors' style, whose source they are.</summary>
            internal void ApplyConflictAreaColorRules(ObjectPanel a) => CreateColorRule(() => Settings.Default.ShowConflictArea, Color.FromRgb(191, 0, 0), () => Settings.Default.ShowConflictAreaLabels, () => Color.FromRgb(191, 0, 0))(a);

            internal void ApplyTransitLineColorRules(ObjectPanel a) => CreateColorRule(() => Settings.Default.ShowTransitLines, Settings.Default.TransitLinePathColor, () => Settings.Default.ShowTransitLineLabels, () => Settings.Default.TransitLinePathColor)(a);

            internal void ApplyTravelTimeMeasurementColorRules(ObjectPanel a) => CreateColorRule(() => Settings.Default.ShowTravelTimeMeasurements, NetworkPalette.LightPink, () => Settings.Default.ShowTravelTimeMeasurementLabels, () => Settings.Default.TTLabelColor)(a);

            internal void ApplyRoutingDecisionColorRules(ObjectPanel a) => CreateColorRule(() => Settings.Default.ShowRouting, NetworkPalette.SecondaryMaroon, () => Settings.Default.ShowRoutingLabels, () => Settings.Default.RoutingLabelColor)(a);

            /// <summary>Obstacles: the colour of the style of their source (ConflictMarkerRules.VehicleCompositions).</summary>
            internal void ApplyObstacleColorRules(ObjectPanel a) => CreateColorRule(() => Settings.Default.ShowObstacle, NetworkPalette.Gray, () => Settings.Default.ShowObstacleLabels, () => NetworkPalette.Gray)(a);

            /// <summary>Sections have no label; their colour is the section colour setting.</summary>
            internal void ApplySectionColorRules(ObjectPanel a)
            {
                a.SetShowObjectsAccessors(() => Settings.Default.ShowSection, value => Settings.Default.ShowSection = value);
                a.SetObjectColorAccessors(() => Settings.Default.SectionColor, value => Settings.Default.SectionColor = value, null);
            }

            /// <summary>DTA paths have no visibility flag, only their path colour.</summary>
            internal void ApplyDtaPathColorRules(ObjectPanel a) => a.SetObjectColorAccessors(() => Settings.Default.DtaPathColor, value => Settings.Default.DtaPathColor = value, null);

            internal Brush GetRoutingDecisionBrush() => NetworkPalette.GetCachedBrush(Settings.Default.RoutingLabelColor, 0.5);

            internal Brush GetTravelTimeMeasurementBrush() => NetworkPalette.GetCachedBrush(Settings.Default.TravelTimePathColor, 0.5);

            // ---- Locations on the map ----

            internal TimedSample2 GetLinkConnectorLocation(VISSIMNetwork network, object a) => a is RoadElement road ? new TimedSample2 { Zone = network.GetBounds(road) } : null;

            internal TimedSample2 GetVehicleInputLocation(VISSIMNetwork network, object a) => a is VehicleInputBrowserGroup group ? TimedSample2.Create(group.LinkID, 0d) : GetItemLocation(network, a);

            internal TimedSample2 GetTransitLineLocation(VISSIMNetwork network, VehicleRoute a) => TimedSample2.Create(a.StartLinkID, 0d);

            internal TimedSample2 GetNodeLocation(VISSIMNetwork network, Intersection a) => a.Points != null && a.Points.Count > 0 ? new TimedSample2 { Zone = RoadGeometry.ComputeBounds(a.Points) } : null;

            internal TimedSample2 GetTravelTimeMeasurementLocation(VISSIMNetwork network, TravelTimeMeasurement a) => TimedSample2.Create(a.StartLinkID, a.StartLinkPos);

            internal TimedSample2 GetSectionLocation(VISSIMNetwork network, MapElement a) => a.Points != null && a.Points.Count > 0 ? new TimedSample2 { Zone = RoadGeometry.ComputeBounds(a.Points) } : null;

            internal TimedSample2 GetObstacleLocation(VISSIMNetwork network, ElevatedObstacle a) => a.Points != null && a.Points.Count > 0 ? new TimedSample2 { Zone = RoadGeometry.ComputeBounds(a.Points) } : null;

            internal TimedSample2 GetDtaPathLocation(VISSIMNetwork network, object a) => a is global::Route path && path.LinkSequenceID.Count > 0 && long.TryParse(path.LinkSequenceID[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long link) ? TimedSample2.Create(link, 0d) : null;

            internal TimedSample2 GetCorridorOdZoneLocation(VISSIMNetwork network, object a) => a is CorridorODZoneBrowserRow row ? TimedSample2.Create(row.Link, 0d) : null;

            // ---- Type tests, counts, rows and ids of the traffic sections ----

            internal bool IsPriorityRuleIncluded(object a) => a is VISSIMPriorityRule;

            internal bool IsDtaPathIncluded(object a) => a is global::Route;

            internal bool IsVissimZoneIncluded(object a) => a is VISSIMZone;

            internal IEnumerable GetConflictAreaItems(NetworkBrowserControl a) => a.network?.ConflictAreas?.Values.OrderBy(c => c.ID).ToList() ?? new List<LinkSettings>();

            internal int CountDtaMatrices(NetworkBrowserControl a) => a.network?.Matrices?.Count ?? 0;

            internal int CountVissimZones(NetworkBrowserControl a) => a.network?.Zones?.Count ?? 0;

            internal IEnumerable GetVissimZoneItems(NetworkBrowserControl a) => a.network?.Zones?.OrderBy(z => z.ID).ToList() ?? new List<VISSIMZone>();

            internal long? GetVissimZoneId(object a) => (a as VISSIMZone)?.ID;

            /// <summary>The corridor zone rows' cache (its builder GetBrowserRows is moved aside; until it is written the cache stays empty).</summary>
            internal int CountCorridorOdZones(NetworkBrowserControl a) => a.corridorZoneRows?.Count ?? 0;

            internal IEnumerable GetCorridorOdZoneItems(NetworkBrowserControl a) => a.corridorZoneRows ?? new List<CorridorODZoneBrowserRow>();

            internal long? GetCorridorOdZoneId(object a) => (a as CorridorODZoneBrowserRow)?.ZoneID;

            // ---- The sections with their own panel: reload and flags ----

            internal void ReloadSignalControllers(NetworkBrowserControl a) => a.ReloadSignalControllers(true, false);

            /// <summary>A reset reloads the controllers and tells the routing listeners.</summary>
            internal void ResetSignalControllers(NetworkBrowserControl a) => a.ReloadSignalControllers(true, true);

            internal void ReloadVehicleInputs(NetworkBrowserControl a) => a.ReloadVehicleInputs(true);

            internal void ReloadRoutingDecisions(NetworkBrowserControl a) => a.ReloadRoutingDecisions(true, null, null);

            internal void ReloadTrafficCompositions(NetworkBrowserControl a) => a.ReloadCompositions(true);

            /// <summary>
            /// The current section is reloaded by SwitchMode itself (the decisions' Reload); when
            /// another section is current, the selected routes that no longer belong to a routing
            /// decision are dropped (RemoveMissingRoutes).
            /// </summary>
            internal void SetRoutingDecisionFlag(NetworkBrowserControl a, bool current)
            {
                if (!current)
                    a.RemoveMissingRoutes();
            }

            internal void SetTravelTimeMeasurementFlag(NetworkBrowserControl a, bool current) => RefreshOnChange(a, current);

            internal void SetDtaPathFlag(NetworkBrowserControl a, bool current)
            {
                a.RefreshDtaPathCount();
                RefreshOnChange(a, current);
            }

            // ---- Toolbars: the elements shown above the grid with the section ----

            internal FrameworkElement[] CreateTransitLineToolbar(NetworkBrowserControl a) => new FrameworkElement[] { a.TransitLineFilterBox, a.TransitLineApplyButton, a.TransitLineClearButton, a.TransitLineCountText };

            internal FrameworkElement[] CreateDtaPathToolbar(NetworkBrowserControl a) => new FrameworkElement[] { a.DtaPathFilterBox, a.DtaPathApplyButton, a.DtaPathClearButton, a.DtaPathCountText };

            /// <summary>The section edit button (UpdateSectionButtons enables it for one selected section).</summary>
            internal FrameworkElement[] CreateSectionToolbar(NetworkBrowserControl a) => new FrameworkElement[] { a.EditSectionBorder };

            /// <summary>The travel time check box (it asks for the travel times).</summary>
            internal FrameworkElement[] CreateTravelTimeMeasurementToolbar(NetworkBrowserControl a) => new FrameworkElement[] { a.TravelTimeCheckBox };

            // Which of the page's tool elements these sections show is not known (nothing in the
            // parts names them together); until it is, they show none.
            internal FrameworkElement[] CreateConflictAreaToolbar(NetworkBrowserControl a) => new FrameworkElement[0];

            internal FrameworkElement[] CreateDetectorToolbar(NetworkBrowserControl a) => new FrameworkElement[0];

            internal FrameworkElement[] CreateRoutingDecisionToolbar(NetworkBrowserControl a) => new FrameworkElement[0];

            internal FrameworkElement[] CreateParkingLotToolbar(NetworkBrowserControl a) => new FrameworkElement[0];

            internal FrameworkElement[] CreateDataCollectionPointToolbar(NetworkBrowserControl a) => new FrameworkElement[0];

            /// <summary>The links' columns: number, name, lanes, behaviour and display type.</summary>
            internal IEnumerable<ColumnSpec> GetLinkConnectorColumns(NetworkBrowserControl a) => a.BuildLinkColumns();
        }

        /// <summary>
        /// The columns of a section whose objects are numbered and named: the number, the name
        /// (edited through the section's text step), then, where the objects have them, the lane
        /// text, the position (the section's double step, checked against the row's position) and
        /// the length (its second double step), the lane number (its integer step) and the extra
        /// read-only columns.
        /// </summary>
        private IEnumerable<ColumnSpec> BuildPlacedColumns(string lanePath, string positionPath, string lengthPath, bool laneEdit, params ColumnSpec[] extra)
        {
            List<ColumnSpec> specs = new List<ColumnSpec>
            {
                CreateFullSpec("No.", "ID", 70.0, null, null),
                CreateToggleSpec(true)
            };
            if (lanePath != null)
                specs.Add(CreateFullSpec("Link - lane", lanePath, 95.0, null, null));
            if (positionPath != null)
                specs.Add(CreateEditSpec(positionPath, "Position"));
            if (lengthPath != null)
                specs.Add(CreateActionSpec(lengthPath));
            if (laneEdit)
                specs.Add(BuildHeaderSpec());
            specs.AddRange(extra);
            return specs;
        }

        /// <summary>
        /// The links and connectors: number, name (ApplyConnectorName), number of lanes
        /// (ApplyLaneCountEdit), behaviour type and display type (chosen from the merged type
        /// options; ApplyLinkTypeEdit, ApplyDisplayTypeEdit) and the volume column.
        /// </summary>
        private IEnumerable<ColumnSpec> BuildLinkColumns()
        {
            return new ColumnSpec[]
            {
                CreateFullSpec("No.", "ID", 70.0, null, null),
                CreateEditableSpec("Name", "Name", 160.0, CreateRoadCellEditHandler(ApplyConnectorName)),
                CreateChoiceSpec("Behavior type", "LinkBehaviorTypeID", 120.0, GetLinkBehaviorTypeOptions(), CreateRoadCellEditHandler(ApplyLinkTypeEdit)),
                CreateChoiceSpec("Display type", "DisplayTypeID", 120.0, GetDisplayTypeOptions(), CreateRoadCellEditHandler(ApplyDisplayTypeEdit)),
                CreateCustomSpec(CreateNameColumn, null)
            };
        }

        /// <summary>An object on a link: its link and its position along it.</summary>
        private static TimedSample2 GetSegmentLocation(VISSIMNetwork network, ILinkPosition item)
        {
            return TimedSample2.Create(item.LinkID, item.Position);
        }

        /// <summary>An object covering a stretch of a link: its link and the middle of the stretch.</summary>
        private static TimedSample2 GetPositionLocation<T>(VISSIMNetwork network, T item) where T : ILinkPosition, AlternateScalarSource
        {
            return TimedSample2.Create(item.LinkID, item.Position + item.Length / 2.0);
        }

        /// <summary>
        /// Rebuilds the routing decision view (reload, or no view yet) or refreshes its filter;
        /// a given decision becomes the selected one, with the given route (or none) selected in
        /// its route grid. The counts are updated and the routing listeners told.
        /// </summary>
        private void ReloadRoutingDecisions(bool reload, RoutingDecision decision, RouteChoice route)
        {
            using (CreateBusyScope(false))
            {
                if (reload || decisionsViewSource == null)
                    InitializeLaneView();
                else
                    decisionsViewSource.View.Refresh();
                if (decision != null)
                {
                    selectedRoutes.Clear();
                    if (route != null)
                        selectedRoutes.Add(route);
                    RoutingDecisionsGrid.SelectedItem = decision;
                }
                RefreshRouteGrid();
            }
            UpdateCountLabels();
            UpdateElementVisibility();
            RaiseRoutingChanged();
            RaiseSelectionCommitted();
        }

    }
}
