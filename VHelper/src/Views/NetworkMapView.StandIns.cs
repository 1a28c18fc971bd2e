/*
 * Partial-method stand-ins of the corridor editor's map view: its own members whose bodies are lost
 * and that several members of the view could stand for, with nothing telling which. Until one is
 * written, its call does nothing.
 */
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        // RefreshViewportOverlays: the viewport and map size handlers call it after RedrawOverlay; the
        // sibling control (RouteEditorControl) redraws its measuring path (DrawMeasurePath) at the same
        // two places, so here it is the measuring path, whose screen points follow the viewport
        private void RefreshViewportOverlays()
        {
            DrawMeasurement();
        }

        // SetSelectedDetectorId: lost; ResetAllTools clears one more selection with it, and the priority
        // rule and conflict area selections are both left uncleared there
        partial void SetSelectedDetectorId(long id);

        // HandleEditModeMouseDown: the right-button canvas press in the conflict area mode (IsEditing3) is
        // that mode's click, as the other modes' branches there are theirs (OnBusMouseDown, OnLinkMouseDown)
        // and as the sibling control's conflict mode clicks (OnMapMouseSelect): HandleConflictClick
        private void HandleEditModeMouseDown(MouseButtonEventArgs e)
        {
            HandleConflictClick(e);
        }

        // The left-button press chain names a handler slot whose body is lost: a stand-in that
        // reports "not handled" (the chain goes on to the next handler) until its handler is known.

        // BeginNodePress: lost; the press chain tries it between the link and the conflict area press,
        // where the chains' mode order puts the priority rule mode; its press (HandlePriorityMouseDown)
        // is called by the right-button press instead
        private bool BeginNodePress(MouseButtonEventArgs e)
        {
            bool handled = false;
            BeginNodePressLost(e, ref handled);
            return handled;
        }

        partial void BeginNodePressLost(MouseButtonEventArgs e, ref bool handled);

        // RequiresLane: the kinds placed by dragging out a length on the right-button press (their
        // descriptors are the Bold ones, their items have a length): IsAreaKind
        private static bool RequiresLane(EditKind kind)
        {
            return IsAreaKind(kind);
        }

        // PlaceSearchHelper.ExecuteQuery stands nowhere (NetworkMapView.Aside.cs): the place search gets no answer
        private static string QueryPlaceSearch(string url)
        {
            string json = null;
            QueryPlaceSearchAside(url, ref json);
            return json;
        }

        static partial void QueryPlaceSearchAside(string url, ref string json);
    }

    // Stand-ins of the methods moved aside into NetworkMapView.Aside.cs (out of the build): each method
    // stays in its part and hands over to its stand-in, so its call does nothing until the piece is built.
    public sealed partial class NetworkMapView
    {
        // RebuildEditResult: NetworkEditor.FindRoute(link, link, distance, out message) stands nowhere (NetworkMapView.Aside.cs); until built, no route is found
        partial void FindBusRoute(long link, long end_link, double end_dist, ref List<long> result);

        // RebuildEditResult: VehicleRoute.GetColorText stands nowhere (NetworkMapView.Aside.cs); until built, no colour
        partial void ReadBusLineColor(VehicleRoute traj, ref string offsetPropName);

        // RebuildEditResult: NetworkEditor.TravelRouteData.ColorText stands nowhere (NetworkMapView.Aside.cs); until built, no colour
        partial void ReadTravelRouteColor(NetworkEditor.TravelRouteData pendingBusRoute, ref string offsetPropName);

        // TryCommitRoute: routing a route through the dragged connectors (NetworkMapView.Aside.cs: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which); until built, the drop does nothing
        partial void CommitRouteInsertion(EditedItemsProvider network, long decisionId, long routeId, ConnectorSelection selection, List<ConnectorItem> candidates, LinkEnd selectedRoute);

        // TryCommitRoute: moving a route end marker (NetworkMapView.Aside.cs: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which); until built, the drop does nothing
        partial void CommitEndMarkerMove(EditedItemsProvider network, VHelper.VISSIMRouteEndMarker marker, ConnectorSelection selection, List<ConnectorItem> routeCandidates, LinkLocation location);

        // TryCommitRoute: moving a routing decision (NetworkMapView.Aside.cs: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which); until built, the drop does nothing
        partial void CommitDecisionMove(EditedItemsProvider network, RoutingDecision decision, LinkLocation location);

        // UpdateHoverInfo: the text of a route merging into a link (NetworkMapView.Aside.cs: NetworkEditor.mqh/mqi: obfuscated members of another version of the type, several members could be each and nothing tells which); until built, no text
        partial void DescribeMergePath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, ConnectorSelection selection, LinkLocation location, PathResult path, double endDistance, ref string text);

        // UpdateHoverInfo: the path search of a dragged route end marker (NetworkMapView.Aside.cs: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which); until built, no path (not valid)
        partial void FindEndMarkerPath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, ConnectorSelection selection, LinkLocation location, ref PathResult path, ref double viaDistance);

        // UpdateHoverInfo: the text of a dragged route end marker's path (NetworkMapView.Aside.cs: NetworkEditor.mqh/mqi: obfuscated members of another version of the type, several members could be each and nothing tells which); until built, no text
        partial void DescribeEndMarkerPath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, LinkLocation location, PathResult path, double viaDistance, ref string text);

        // UpdateInfoPanel4: its path length text (NetworkMapView.Aside.cs: NetworkEditor.mqh/mqi, several
        // members fit each); until built, the text stays as it was
        partial void ShowPathLengthText(EditedItemsProvider network, RoutingDecision decision);

        // HandleMouseMove(Point): the path description from the selected decision to the link under the mouse
        // (NetworkMapView.Aside.cs: NetworkEditor.mqh/mqi, several members fit each); until built, no path text
        partial void DescribeRoutePathAt(EditedItemsProvider network, RoutingDecision decision, LinkLocation location, ref string text);

        // SubmitPoints: moved aside (NetworkMapView.Aside.cs): PointsContext stands nowhere
        partial void SubmitPointsAside(IList<Point> points);

        // CommitRoute: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitRouteAside(IList<Point> points);

        // RemovePreviousNode: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqn: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RemovePreviousNodeAside();

        // RemoveNextNode: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RemoveNextNodeAside();

        // EditNodeById: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void EditNodeByIdAside(long id);
    }

    public sealed partial class NetworkMapView
    {
        // ApplyLinkSelection: moved aside (NetworkMapView.Aside.cs): SelectionContext stands nowhere; NetworkEditor.ValidationReport.olv: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.ValidationReport.omi: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ApplyLinkSelectionAside(IEnumerable<long> ids);

        // ApplyMarkerSelections: moved aside (NetworkMapView.Aside.cs): DictionaryContext stands nowhere; NetworkEditor.BulkPriorityResult stands nowhere
        partial void ApplyMarkerSelectionsAside(IDictionary<long, IList<int>> markers);

        // CompleteRoute: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.RoadSegmentData.nrx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CompleteRouteAside(List<System.Windows.Point> points, LanePosition start, LanePosition end, System.Windows.Point endPoint);

        // UpdateRoutePreview: moved aside (NetworkMapView.Aside.cs): NetworkEditor.aemr: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void UpdateRoutePreviewAside();

        // UpdateDetailsPanel: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqi: an obfuscated member of another version of the type, several members could be it and nothing tells which; ArrayHelpers stands nowhere
        partial void UpdateDetailsPanelAside(ref bool result);

        // FindBestInsertion: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; RoutePlan.eus: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void FindBestInsertionAside(RoutingDecision a, LinkEnd b, NetworkMapView.ConnectorSelection d, ConnectorItem i, ref List<ConnectorItem> j, ref double n, ref PathResult result);

        // ApplyLinkSelection: moved aside (NetworkMapView.Aside.cs): ObjectPanel.agds: an obfuscated member of another version of the type, several members could be it and nothing tells which; Cannot implicitly convert type System.Collections.Generic.List<OptionViewModel> to System.Collections.Generic.List<ItemInfo>; Argument 1: cannot convert from System.Collections.Generic.List<ItemInfo> to System.Collections.Generic.List<OptionViewModel>
        partial void ApplyLinkSelectionAside(IEnumerable<ItemDescriptor> a);
    }

    public sealed partial class NetworkMapView
    {
        // FindNearestCenterPoint: moved aside (NetworkMapView.Aside.cs): GeometryHelper2 stands nowhere
        partial void FindNearestCenterPointAside(System.Windows.Point a, ref int result);

        // HandleMouseMove: its snap of the dragged point moved aside (NetworkMapView.Aside.cs): GeometryHelper2 stands nowhere; until built, the dragged point is not moved
        partial void SnapDraggedPointAside(System.Windows.Point b, System.Windows.Point x);

        // HandleMouseUp: its apply of the moved point moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void PublishPointMoveAside(bool b, VISSIMLinkConnector x, int d, int i, System.Windows.Point j);

        // CompleteConnectorDrag: its apply of the move moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void PublishConnectorMoveAside(bool x, VISSIMLinkConnector b, System.Windows.Vector d);

        // ShowLinkDialog: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; LinkEditDialog stands nowhere
        partial void ShowLinkDialogAside(LinkGeometry a, System.Windows.Point b);

        // ReportConnectorAt: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ReportConnectorAtAside(VISSIMLinkConnector a, System.Windows.Point b);

        // ShowLinkIdAsync: its AppState.xiw call moved aside (NetworkMapView.Aside.cs): an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ShowLinkIdAsyncAside(long a);

        // UpdateStatusInfo: moved aside (NetworkMapView.Aside.cs): GeometryHelper2 stands nowhere
        partial void UpdateStatusInfoAside();

        // ActivateInputAt: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mrb: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.mqi: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ActivateInputAtAside(System.Windows.Point a);

        // DeleteSelectedInput: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mrb: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void DeleteSelectedInputAside();

        // HandleViewDoubleClick: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqj: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void HandleViewDoubleClickAside(System.Windows.Point a);
    }

    public sealed partial class NetworkMapView
    {
         partial class RsaScope
        {
        // ToRoutePoint: moved aside (NetworkMapView.Aside.cs): Argument 2: cannot convert from NetworkEditor.TravelTimeSample to NetworkEditor.TimeIntervalData
        partial void ToRoutePointAside(NetworkEditor.TravelTimeSample record, ref ActionResult result);
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class RouteComputation
        {
        // Run: moved aside (NetworkMapView.Aside.cs): No overload for method Apply takes 3 arguments
        partial void RunAside();
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class DescriptorContext
        {
        // BuildSignalHeadConnector: moved aside (NetworkMapView.Aside.cs): NetworkEditor.CreateSignalHead stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.SignalHeadSettings, ValidationResult>
        partial void BuildSignalHeadConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result);

        // CreateSignalHeadLoader: moved aside (NetworkMapView.Aside.cs): SignalHeadClosure stands nowhere; NetworkEditor.FindSignalHead stands nowhere
        partial void CreateSignalHeadLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result);

        // BuildSpeedDecisionConnector: moved aside (NetworkMapView.Aside.cs): NetworkEditor.CreateSpeedDecision stands nowhere; NetworkEditor.ApplySpeedDecision stands nowhere
        partial void BuildSpeedDecisionConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result);

        // CreateSpeedDecisionLoader: moved aside (NetworkMapView.Aside.cs): DetectorContext stands nowhere
        partial void CreateSpeedDecisionLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result);

        // BuildReducedSpeedAreaConnector: moved aside (NetworkMapView.Aside.cs): No overload for Apply matches delegate Func<NetworkEditor.TravelTimeSample, ValidationResult>
        partial void BuildReducedSpeedAreaConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result);

        // CreateReducedSpeedAreaLoader: moved aside (NetworkMapView.Aside.cs): No overload for Map matches delegate Func<NetworkEditor.TravelTimeSample, long>; Argument 1: cannot convert from LaneSegment to VHelper.VISSIMStopSign
        partial void CreateReducedSpeedAreaLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result);

        // BuildVehicleAttributeConnector: moved aside (NetworkMapView.Aside.cs): NetworkEditor.CreateVehicleAttribute stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.VehicleAttributeData, ValidationResult>
        partial void BuildVehicleAttributeConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result);

        // CreateVehicleAttributeLoader: moved aside (NetworkMapView.Aside.cs): Argument 1: cannot convert from VHelper.VISSIMVehicleAttributeDecision to VHelper.VISSIMStopSign
        partial void CreateVehicleAttributeLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result);

        // BuildPavementConnector: moved aside (NetworkMapView.Aside.cs): NetworkEditor.CreatePavementMarking stands nowhere; NetworkEditor.SignalHeadData.Length stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.SignalHeadData, ValidationResult>
        partial void BuildPavementConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result);

        // CreatePavementLoader: moved aside (NetworkMapView.Aside.cs): Argument 1: cannot convert from LaneInfo to VHelper.VISSIMStopSign
        partial void CreatePavementLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result);
        }
    }

    public sealed partial class NetworkMapView
    {
        // ShowEditedRoads: moved aside (NetworkMapView.Aside.cs): VISSIMNetwork.GetNewRoadIDs stands nowhere; VISSIMNetwork.StructureEditedRoadIDs stands nowhere; VISSIMNetwork.GeometryEditedRoadIDs stands nowhere; NetworkEditor.UpdateConflictAreas stands nowhere
        partial void ShowEditedRoadsAside();

        // GetConflictAreaInfo: moved aside (NetworkMapView.Aside.cs): RoadGeometry.ComputeConflictSegments stands nowhere
        partial void GetConflictAreaInfoAside(LinkSettings area, ref ConflictAreaInfo result);

        // HandleConflictClick: moved aside (NetworkMapView.Aside.cs): NetworkEditor.EditConflictArea stands nowhere
        partial void HandleConflictClickAside(System.Windows.Input.MouseButtonEventArgs e);

        // HandleConflictKeyDown: moved aside (NetworkMapView.Aside.cs): NetworkEditor.RemoveMode stands nowhere; NetworkEditor.RemoveConflictAreas stands nowhere
        partial void HandleConflictKeyDownAside(System.Windows.Input.KeyEventArgs e, ref bool result);

        // BuildHighlightData: moved aside (NetworkMapView.Aside.cs): NetworkEditor.GetAngle stands nowhere
        partial void BuildHighlightDataAside();
    }

    public sealed partial class NetworkMapView
    {
        // GetBehaviorValue: moved aside (NetworkMapView.Aside.cs): BehaviorHelper stands nowhere
        partial void GetBehaviorValueAside(object attribute, ref object result);

        // BuildBehaviorVisual: moved aside (NetworkMapView.Aside.cs): VISSIMNetwork.acdg: an obfuscated member of another version of the type, several members could be it and nothing tells which; xpo stands nowhere; OverlayHost.xcs: an obfuscated member of another version of the type, several members could be it and nothing tells which; BehaviorBuilder stands nowhere; LinkColor stands nowhere; VISSIMVisualBuilder.acsh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void BuildBehaviorVisualAside(double renderResolution, ref System.Windows.Media.DrawingVisual result);

        // BuildMainVisual: moved aside (NetworkMapView.Aside.cs): Argument 2: cannot convert from DiagramType to ImportMode
        partial void BuildMainVisualAside(VHelper.VISSIMNetwork network, ViewOptions options, VHelper.VHelperFile file, bool suppressSelectionPathHighlights, ref System.Windows.Media.DrawingVisual result);

        // RebuildLegend: moved aside (NetworkMapView.Aside.cs): VISSIMVisualBuilder.LinkLegendItem stands nowhere; AppState.fae: an obfuscated member of another version of the type, several members could be it and nothing tells which; Resources stands nowhere; VISSIMVisualBuilder.abyw: an obfuscated member of another version of the type, several members could be it and nothing tells which; RunRecord.ProblemClass stands nowhere; ResourceExtensions stands nowhere; tx stands nowhere; VISSIMVisualBuilder.acsh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RebuildLegendAside(VHelper.VISSIMNetwork network);
    }

    public sealed partial class NetworkMapView
    {
         partial class DescriptorContext
        {
        // ParkingLotRoute: moved aside (NetworkMapView.Aside.cs): NetworkEditor.aenw: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.aeon: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ParkingLotRouteAside(VISSIMLinkConnector connector, int lane, double position, double offset, ref ConnectorBundle result);

        // CreateParkingLotLoader: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CreateParkingLotLoaderAside(long id, ref Func<System.Tuple<LayerData, long>> result);
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class VehicleAttributeBinder
        {
        // Commit: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(NetworkEditor.VehicleAttributeData record, ref LayerData result);
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class ControlBinder
        {
        // Commit: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(NetworkEditor.SignalHeadData record, ref LayerData result);
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class EditNodeState
        {
        // UpdateSelection: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.RouteOptions.nxm: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void UpdateSelectionAside();
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class ParkingLotCaptureScope
        {
        // Commit: moved aside (NetworkMapView.Aside.cs): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(SimulationService.ParkingLotData record, ref LayerData result);
        }
    }

    public sealed partial class NetworkMapView
    {
        // GetFromLabel: moved aside (NetworkMapView.Aside.cs): NetworkEditor.aelx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void GetFromLabelAside(ref string result);

        // GetToLabel: moved aside (NetworkMapView.Aside.cs): NetworkEditor.aelx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void GetToLabelAside(ref string result);

        // IsSaveEnabled: moved aside (NetworkMapView.Aside.cs): NetworkEditor.GetHistory stands nowhere
        partial void IsSaveEnabledAside(ref bool result);

        // RemoveLastLink: moved aside (NetworkMapView.Aside.cs): NetworkEditor.ReplaceRoute stands nowhere
        partial void RemoveLastLinkAside();

        // AddDecisionAt: moved aside (NetworkMapView.Aside.cs): NetworkEditor.AddDecision stands nowhere
        partial void AddDecisionAtAside(Point point);

        // ShowRouteInfo: moved aside (NetworkMapView.Aside.cs): NetworkEditor.DescribeRoutes stands nowhere
        partial void ShowRouteInfoAside();

        // ShowRouteDecisionInfo: moved aside (NetworkMapView.Aside.cs): NetworkEditor.DescribeDecisions stands nowhere
        partial void ShowRouteDecisionInfoAside();
    }

}
