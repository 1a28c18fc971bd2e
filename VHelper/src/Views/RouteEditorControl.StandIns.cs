/*
 * Partial-method stand-ins of the route editor control: the pieces moved aside into
 * RouteEditorControl.Aside.cs (out of the build), and the control's own members whose bodies are
 * lost with several members that could stand for them. Until a piece is written or built, its
 * call does nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MapControl;
using VHelper;

namespace Views
{
public sealed partial class RouteEditorControl
{
    // the six record layers (signal heads, desired speeds, reduced speed areas, vehicle attributes, pavement
    // markings, parking lots): their placing and properties lookups are lost (RouteEditorControl.Aside.cs)
    partial void BuildRecordLayer(SignalTargetKind a, LayerFactoryContext context, ref ConflictAreaOverlay result);

    // deleting a conflict area: NetworkEditor.ifw(ids, ConflictFilter) stands nowhere, nor does the filter
    partial void DeleteSelectedConflictArea();

    // the link deletion preview (NetworkEditor.apzj, ValidationReport.jwl) and its apply (ApplyLinkPath) stand nowhere
    partial void SetItemsAside(System.Collections.Generic.IEnumerable<long>? linkIds);

    // VISSIMNetwork.avlu and its zpp stand nowhere
    partial void MarkStartPointSet();

    // creating a link: NetworkEditor.ifw(link, distance, point, link, distance, point, vias), ifw(points, link, RoadSegmentData) and ifw(points, link) stand nowhere
    partial void CreateLinkFromPoints(System.Collections.Generic.List<System.Windows.Point> points, PolylinePosition start, PolylinePosition end, System.Windows.Point endPoint);

    // moving a link vertex: NetworkEditor.OnNetworkChanged(link, index, index) and (link, index, point) stand nowhere (the name collides with the editor's event handler)
    partial void CommitVertexMove(bool moved, LinkModel link, int selectedIndex, int hoverIndex, System.Windows.Point anchor);

    // moving a link: NetworkEditor.OnNetworkChanged(link, offset) stands nowhere
    partial void CommitLinkMove(bool moved, LinkModel link, Vector offset);

    // the lane dialog: NetworkEditor.OnNetworkChanged(link, distance, out message) and its apply stand nowhere
    partial void OpenLinkEditorAside(LinkGeometry link, System.Windows.Point position);

    // adding a vertex: NetworkEditor.OnNetworkChanged(link, point) stands nowhere
    partial void ApplyAtLinkPoint(LinkModel link, System.Windows.Point point);

    // a node from an outline: NetworkEditor.apyu, ifw(points, RouteOptions) and BuildSection stand nowhere, and RouteOptions fits several node fields
    partial void SubmitPathAside(IList<Point> a);

    // a node's options: NetworkEditor.ifw(Intersection) and Apply(id, RouteOptions) stand nowhere, and RouteOptions fits several node fields
    partial void RefreshNodeAside(long a);

    // NetworkEditor.TravelRouteData.Color stands nowhere
    partial void ReadTravelRouteColor(NetworkEditor.TravelRouteData travelRoute, ref string color);

    // the element layerMenuPanel stands nowhere in the page (several panels could be it)
    partial void CollapseLayerMenuPanel();

    // the element searchPanel stands nowhere in the page (searchBorder, resultsScroller ...)
    partial void CollapseSearchPanel();

    // UpdateHoverCursor: lost: nothing shows its body, and several members of the control could stand for it
    partial void UpdateHoverCursor(Point point);

    // UpdateHoverPreview: lost: nothing shows its body, and several members of the control could stand for it
    partial void UpdateHoverPreview(Point point);

    // ApplyRouteCandidate: lost: nothing shows its body, and several members of the control could stand for it
    partial void ApplyRouteCandidate(object target, Point point, List<SegmentPoint> candidates, LaneLayer context);

    // NetworkEditor.UpdateRoute (eight arguments) stands nowhere
    partial void RebuildRouteWithout(VehicleInput2 decision, RouteChoice route, SegmentPoint last, ref ValidationResult result);

    // NetworkStateTracker.atgx/athc and NetworkEditor.OnNetworkChanged(list) stand nowhere
    partial void UpdateConflictSelection();

    // NetworkEditor.OnNetworkChanged(area id) stands nowhere
    partial void ApplySelectedConflictArea(long areaId);

    // NetworkEditor.AddVehicleInput stands nowhere (an input needs its time intervals and volumes)
    partial void AddVehicleInputAt(NetworkEditor network, PolylinePosition position);

    // RunRecord.Status and BehaviorChangeLegendVisualHelper stand nowhere
    partial void UpdateLegendAside(VISSIMNetwork network);

    // VHelper.Properties.Resources (its KeyAuthenticationDescription text) stands nowhere
    partial void SetTileLayerDescription();

    // NetworkReportFormatter stands nowhere
    partial void ResolveWithNetworkAside(object context, ref object result);

    // ElementDescriptionExporter is passed where NetworkSource is held (two versions), and LinkColorMode and NetworkSource.GetBehaviorForLink stand nowhere
    partial void BuildLinkVisualAside(double thickness, ref DrawingVisual result);

    // the address search: its state machine awaits LoadDataAsync (a look-up against an outside service), which is lost
    partial void StartSearchOnKey(object sender, KeyEventArgs e);

    // the address search: its state machine awaits LoadDataAsync (a look-up against an outside service), which is lost
    partial void StartSearchOnClick(object sender, RoutedEventArgs e);
}
}
