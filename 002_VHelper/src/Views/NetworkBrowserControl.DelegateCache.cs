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
            public static Func<VISSIMPriorityRule, IEnumerable<VISSIMConflictMarker>> ajok;
            public static Func<LaneBrowserRow, Tuple<long, int>> ajol;
            public static Func<LinkModel, long> ajom;
            public static Func<LinkModel, IEnumerable<int>> ajon;
            public static Func<int, TypeOption> ajoo;
            public static Func<LinkModel, IEnumerable<int>> ajop;
            public static Func<int, TypeOption> IntToTypeOptionB;
            public static Func<LinkModel, long> ajor;
            public static Func<LaneBrowserRow, LinkModel> ajos;
            public static Func<LinkModel, long> ajot;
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
            public static Func<KeyValuePair<int, VehicleTypeMix>, int> ajoc;
            public static Func<KeyValuePair<int, VehicleTypeMix>, string> ajod;
            public static Func<LinkModel, int> LinkOrderA;
            public static Func<KeyValuePair<int, LegendStyle>, int> KeyedOrderB;
            public static Func<KeyValuePair<int, LegendStyle>, string> ajog;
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
            public static Func<bool> ajnd;
            public static Action<bool> SetBoolB;
            public static Func<bool> GetBoolC;
            public static Action<bool> ajng;
            public static Func<Color> GetColorB;
            public static Action<Color> SetColorA;

            // ---- Type options (lane browser) ----

            /// <summary>
            /// A merged type id and its name (null for a type the network doesn't define) as an
            /// option; the option shows the bare id when the name is blank.
            /// </summary>
            internal TypeOption ajug(KeyValuePair<int, string> a) => new TypeOption(a.Key, a.Value);

            /// <summary>A type id a lane uses but the type list lacks, shown by its id.</summary>
            internal TypeOption auum(int a) => new TypeOption(a, null);

            internal TypeOption ajuh(int a) => new TypeOption(a, null);

            // ---- Priority rules and lanes ----

            internal long ajug(VISSIMPriorityRule a) => a.ID;

            /// <summary>The rows of the priority grid are the rules' conflict markers.</summary>
            internal IEnumerable<VISSIMConflictMarker> auur(VISSIMPriorityRule a) => a.ConflictMarkers;

            internal Tuple<long, int> ajug(LaneBrowserRow a) => Tuple.Create(a.RoadID, a.Number);

            internal LinkModel auut(LaneBrowserRow a) => a.Road;

            internal long auuu(LaneBrowserRow a) => a.RoadID;

            internal long ajug(IGrouping<long, LaneBrowserRow> a) => a.Key;

            internal IList<int> auuz(IGrouping<long, LaneBrowserRow> a) => a.Select(r => r.Number).ToList();

            // ---- Links ----

            internal long ajug(LinkModel a) => a.ID;

            internal long ajuh(LinkModel a) => a.ID;

            internal long ajuj(LinkModel a) => a.ID;

            internal long ajuk(LinkModel a) => a.ID;

            internal long ajul(LinkModel a) => a.ID;

            /// <summary>Ids whose link is missing from the network give no link.</summary>
            internal bool autw(LinkModel a) => a != null;

            internal int autx(LinkModel a) => a.LinkBehaviorTypeID;

            internal int auub(LinkModel a) => a.DisplayTypeID;

            /// <summary>The behaviour types set on the link's single lanes.</summary>
            internal IEnumerable<int> auty(LinkModel a) => a.GetLaneTypeMap().Values;

            /// <summary>The display types set on the link's single lanes.</summary>
            internal IEnumerable<int> auuc(LinkModel a) => a.GetTypeIdMap().Values;

            internal int ajug(KeyValuePair<int, VehicleTypeMix> a) => a.Key;

            internal string auup(KeyValuePair<int, VehicleTypeMix> a) => a.Value?.Name;

            internal int ajug(KeyValuePair<int, LegendStyle> a) => a.Key;

            internal string auuq(KeyValuePair<int, LegendStyle> a) => a.Value?.Name;

            // ---- Text ----

            /// <summary>Only texts with something in them are measured.</summary>
            internal bool ajug(string a) => !string.IsNullOrEmpty(a);

            internal bool InvokeTextFilterC(string a) => !string.IsNullOrWhiteSpace(a);

            internal TextOption InvokeTextToOption(string a) => new TextOption(a, null);

            internal int InvokeIntIdentityB(int a) => a;

            internal int InvokeIntIdentityC(int a) => a;

            internal double Identity(double a) => a;

            // ---- Signal controllers, groups, heads, stop signs ----

            internal long GetNumber(VISSIMSignalController a) => a.ID;

            internal long ajuh(VISSIMSignalController a) => a.ID;

            internal long InvokeSignalControllerKeyC(VISSIMSignalController a) => a.ID;

            internal long InvokeSignalGroupKeyB(VISSIMSignalGroup a) => a.ID;

            internal long GetGroupNumber(VISSIMSignalGroup a) => a.ID;

            internal string InvokeSignalHeadLabelA(VISSIMSignalHead a) => a.SignalGroup;

            internal long InvokeSignalHeadKeyA(VISSIMSignalHead a) => a.ID;

            internal long InvokeSignalHeadKeyB(VISSIMSignalHead a) => a.ID;

            internal string InvokeStopSignLabel(VISSIMStopSign a) => a.SignalGroupKey;

            internal long InvokeStopSignKey(VISSIMStopSign a) => a.ID;

            // ---- Vehicle inputs and compositions ----

            internal string ajug(VehicleInputBrowserGroup a) => a.ID;

            internal string ajuh(VehicleInputBrowserGroup a) => a.Name;

            internal IEnumerable<VehicleInputIntervalBrowserRow> autr(VehicleInputBrowserGroup a) => a.Intervals;

            internal int GetSortNumber(VehicleInputBrowserGroup a) => a.SortNumber;

            internal string GetGroupId(VehicleInputBrowserGroup a) => a.ID;

            internal bool IsValidInput(VehicleInput a) => a != null;

            internal long GetInputNumber(VehicleInput a) => a.ID;

            internal int GetInputOrder(VehicleInput a) => a.TimeIntervalID;

            internal int GetStartTime(VehicleInput a) => a.StartTime;

            internal Position2 GetKey(VehicleInput a) => a.Key;

            /// <summary>The interval's shown texts, for the free-text filter.</summary>
            internal string DescribeInterval(VehicleInputIntervalBrowserRow a) => string.Join(" | ", a.TimeInterval, a.Volume.ToString(CultureInfo.InvariantCulture), a.VolType, a.CompositionDisplay);

            internal int ajug(TrafficCompositionBrowserRow a) => a.ID;

            internal IEnumerable<TrafficCompositionRelativeFlowBrowserRow> autu(TrafficCompositionBrowserRow a) => a.RelativeFlows;

            internal string autv(TrafficCompositionBrowserRow a) => a.Name;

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

            internal bool autl() => Settings.Default.ShowLinkConnectors;

            internal void ajug(bool a) => Settings.Default.ShowLinkConnectors = a;

            internal bool ajuh() => Settings.Default.ShowLinkLabel;

            internal void ajuh(bool a) => Settings.Default.ShowLinkLabel = a;

            /// <summary>The label colour is automatic while no custom link label colour is used.</summary>
            internal bool ajui() => !Settings.Default.UseCustomLinkLabelColor;

            internal void ajui(bool a) => Settings.Default.UseCustomLinkLabelColor = !a;

            internal Color auto() => Settings.Default.LinkLabelColor;

            internal void ajug(Color a) => Settings.Default.LinkLabelColor = a;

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

            internal bool ajug(Segment2 a) => a != null;

            internal int auwb(Segment2 a) => a.StartTime;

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
        }
    }
}
