/*
 * Moved aside unchanged from the corridor editor's map view (out of the build): methods that call
 * members which stand nowhere, or obfuscated members of another version of a type (NetworkEditor.mqh,
 * mqi ...) where several members fit and nothing tells which. Each piece says why; the method stays in
 * its part and hands over to a partial-method stand-in (NetworkMapView.StandIns.cs), so its call
 * does nothing (returns the default) until the piece can be built. Each moved method keeps its body
 * unchanged under the name <Name>Moved.
 */
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        // RebuildEditResult (NetworkMapView.ConflictsAndPriorityRules.cs): NetworkEditor.FindRoute(link, link, distance, out message) stands nowhere (only FindRoute(TravelTimeData, out length, out message))
        partial void FindBusRoute(long link, long end_link, double end_dist, ref List<long> result)
        {
            string msg;
            var points = routeState.LinkIds = GetRouteNetwork().FindRoute(link, end_link, end_dist, out msg);
            result = points;
        }

        // RebuildEditResult (NetworkMapView.ConflictsAndPriorityRules.cs): VehicleRoute.GetColorText stands nowhere
        partial void ReadBusLineColor(VehicleRoute traj, ref string offsetPropName)
        {
                offsetPropName = traj.GetColorText();
        }

        // RebuildEditResult (NetworkMapView.ConflictsAndPriorityRules.cs): NetworkEditor.TravelRouteData.ColorText stands nowhere
        partial void ReadTravelRouteColor(NetworkEditor.TravelRouteData pendingBusRoute, ref string offsetPropName)
        {
                offsetPropName = pendingBusRoute.ColorText;
        }

        // TryCommitRoute (NetworkMapView.xaml.cs): routing a route through the dragged connectors; NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitRouteInsertion(EditedItemsProvider network, long decisionId, long routeId, ConnectorSelection selection, List<ConnectorItem> candidates, LinkEnd selectedRoute)
        {
					var result = network.mqh(decisionId, routeId, selection.First, selection.Second, candidates, selectedRoute.EndLinkID, selectedRoute.EndDistance, null);
					if (result.IsValid())
					{
						cachedPaths[Tuple.Create(decisionId, routeId)] = selection.Combine(candidates);
					}
					PublishMessage(result.GetMessage());
        }

        // TryCommitRoute (NetworkMapView.xaml.cs): moving a route end marker; NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitEndMarkerMove(EditedItemsProvider network, VHelper.VISSIMRouteEndMarker marker, ConnectorSelection selection, List<ConnectorItem> routeCandidates, LinkLocation location)
        {
					var result = network.mqh(marker.RouteDecisionID, marker.RouteID, selection?.First, null, routeCandidates, location.GetLink().ID, location.Distance, $"route from {marker.RouteDecisionID} to {marker.RouteID} (drag to route)");
					PublishMessage(result.GetMessage());
        }

        // TryCommitRoute (NetworkMapView.xaml.cs): moving a routing decision to the link under the mouse; NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitDecisionMove(EditedItemsProvider network, RoutingDecision decision, LinkLocation location)
        {
					PublishMessage(network.mqh(decision.ID, location.GetLink().ID, location.Distance).GetMessage());
        }

        // UpdateHoverInfo (NetworkMapView.xaml.cs): the text of a route merging into a link; NetworkEditor.mqh/mqi: obfuscated members of another version of the type, several members could be each and nothing tells which
        partial void DescribeMergePath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, ConnectorSelection selection, LinkLocation location, PathResult path, double endDistance, ref string text)
        {
					text = $"route from {decision.ID} to {route.ID} via {DescribeRouteState(selection)} and merging at {DescribeConnectorId(location.GetLink(), 0L)} ({network.mqi(network.mqh(decision.ID, path.Path, route.EndLinkID, endDistance))}) ";
        }

        // UpdateHoverInfo (NetworkMapView.xaml.cs): the path search of a dragged route end marker; NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void FindEndMarkerPath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, ConnectorSelection selection, LinkLocation location, ref PathResult path, ref double viaDistance)
        {
				path = network.mqh(decision.ID, route.ID, selection.First, null, selection.Candidates, location.GetLink().ID, location.Distance, out viaDistance);
        }

        // UpdateHoverInfo (NetworkMapView.xaml.cs): the text of a dragged route end marker's path; NetworkEditor.mqh/mqi: obfuscated members of another version of the type, several members could be each and nothing tells which
        partial void DescribeEndMarkerPath(EditedItemsProvider network, RoutingDecision decision, LinkEnd route, LinkLocation location, PathResult path, double viaDistance, ref string text)
        {
				text = (path.GetIsValid() ? ($"route from {decision.ID} to {route.ID} via {DescribeNearestLink(new LinkLocation(location.GetLink(), viaDistance, 0.0))} ({network.mqi(network.mqh(decision.ID, path.Path, location.GetLink().ID, viaDistance))}) ") : "route (no path found) ");
        }

        // UpdateInfoPanel4 (NetworkMapView.xaml.cs): the path length text; NetworkEditor.mqh/mqi: obfuscated members of
        // another version of the type, several members could be each and nothing tells which
        partial void ShowPathLengthText(EditedItemsProvider network, RoutingDecision decision)
        {
			DetailsDistanceText.Text = network.mqi(network.mqh(decision.ID, routeState.CursorPath, routeState.CursorPathEnd.GetLink().ID, routeState.CursorPathDistance));
        }

        // HandleMouseMove(Point) (NetworkMapView.xaml.cs): the path from the selected decision to the link under the
        // mouse; NetworkEditor.mqh (path search, path length) and mqi: obfuscated members of another version of
        // the type, several members could be each and nothing tells which
        partial void DescribeRoutePathAt(EditedItemsProvider network, RoutingDecision decision, LinkLocation location, ref string text)
        {
						PathResult path = network.mqh(decision.ID, location.GetLink().ID, location.Distance, null, out double viaDistance);
						routeState.CanRouteToCursor = path.GetIsValid();
						bool found = path.GetIsValid();
						if (found)
						{
							SetPathState(path.Path, location, viaDistance);
							text = $"from {DescribeNearestLink(new LinkLocation(location.GetLink(), viaDistance, 0.0))} via {network.mqi(network.mqh(decision.ID, path.Path, location.GetLink().ID, viaDistance))}";
						}
						else
						{
							text = ((!string.IsNullOrEmpty(path.GetName()) && !path.GetName().StartsWith("internal Direct pathfinding", StringComparison.Ordinal)) ? path.GetName() : ("traffic stream " + decision.ID + " to " + DescribeConnectorId(location.GetLink(), 0L) + " (no path found)"));
						}
        }

        // RunInitializationAsync (NetworkMapView.LoadingAndSearch.xaml.cs): the place search's query; PlaceSearchHelper stands nowhere
        static partial void QueryPlaceSearchAside(string url, ref string json)
        {
            json = PlaceSearchHelper.ExecuteQuery(url);
        }

        // SubmitPoints (NetworkMapView.SectionAndObstacleDrawing.xaml.cs:348): PointsContext stands nowhere
        partial void SubmitPointsAside(IList<Point> points)
        {
            SubmitPointsMoved(points);
        }

        internal void SubmitPointsMoved(IList<Point> points)
        {
            PointsContext context = new PointsContext();
            context.Owner = this;
            context.Points = points;
            context.Formatter = GetRouteNetwork();
            if (context.Formatter == null)
            {
                return;
            }
            if (!CurrentNetwork().IsNewXMLFormat)
            {
                PublishMessage(ResourceStrings.GetString(752113140));
                return;
            }
            BeginNodeEdit();
            context.Rule = context.Formatter.aeme();
            if (GetNodeFactory() == null)
            {
                ShowResult(context.Formatter.mqh(context.Points, context.Rule));
                return;
            }
            committedPoints = context.Points.ToList();
            RefreshOverlay();
            Dispatcher.BeginInvoke(new Action(context.Run));
        }

        // CommitRoute (NetworkMapView.SectionAndObstacleDrawing.xaml.cs:375): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitRouteAside(IList<Point> points)
        {
            CommitRouteMoved(points);
        }

        internal void CommitRouteMoved(IList<Point> points)
        {
            EditedItemsProvider provider = GetRouteNetwork();
            if (provider == null)
            {
                return;
            }
            BeginSectionEdit();
            ActionResult result = provider.mqh(points);
            if (result.IsValid() && result.GetPayload() is MapElement edge)
            {
                SetSelectedSectionId(edge.ID);
                PublishMessage(result.GetMessage() + ResourceStrings.GetString(752039338));
            }
            else
            {
                PublishMessage(result.GetMessage());
            }
        }

        // RemovePreviousNode (NetworkMapView.SectionAndObstacleDrawing.xaml.cs:715): NetworkEditor.mqn: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RemovePreviousNodeAside()
        {
            RemovePreviousNodeMoved();
        }

        internal void RemovePreviousNodeMoved()
        {
            if (focusedNodeId == 0L || GetRouteNetwork() == null)
            {
                return;
            }
            ActionResult result = GetRouteNetwork().mqn(new long[] { focusedNodeId });
            if (result.IsValid())
            {
                SetSelectedNodeId(0L);
            }
            PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
        }

        // RemoveNextNode (NetworkMapView.SectionAndObstacleDrawing.xaml.cs:729): NetworkEditor.mqx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RemoveNextNodeAside()
        {
            RemoveNextNodeMoved();
        }

        internal void RemoveNextNodeMoved()
        {
            if (endDecisionId == 0L || GetRouteNetwork() == null)
            {
                return;
            }
            ActionResult result = GetRouteNetwork().mqx(new long[] { endDecisionId });
            if (result.IsValid())
            {
                SetSelectedSectionId(0L);
            }
            PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
        }

        // EditNodeById (NetworkMapView.SectionAndObstacleDrawing.xaml.cs:752): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void EditNodeByIdAside(long id)
        {
            EditNodeByIdMoved(id);
        }

        internal void EditNodeByIdMoved(long id)
        {
            EditNodeState state = new EditNodeState();
            state.Owner = this;
            state.Id = id;
            state.Service = GetRouteNetwork();
            if (state.Service == null || GetNodeFactory() == null || CurrentNetwork() == null || !CurrentNetwork().Nodes.TryGetValue(state.Id, out state.Item))
            {
                return;
            }
            state.Shape = state.Service.mqh(state.Item);
            Dispatcher.BeginInvoke(new Action(state.UpdateSelection));
        }
    }

    public sealed partial class NetworkMapView
    {
        // ApplyLinkSelection (NetworkMapView.PriorityDragsAndRouteDraft.xaml.cs:273): SelectionContext stands nowhere; NetworkEditor.ValidationReport.olv: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.ValidationReport.omi: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ApplyLinkSelectionAside(IEnumerable<long> ids)
        {
            ApplyLinkSelectionMoved(ids);
        }

        internal void ApplyLinkSelectionMoved(IEnumerable<long> ids)
        {
            SelectionContext selection = new SelectionContext
            {
                Engine = GetRouteNetwork()
            };
            if (selection.Engine == null)
            {
                return;
            }
            ClearResult();
            selection.Ids = (ids ?? Enumerable.Empty<long>()).ToList();
            NetworkEditor.ValidationReport overlay = selection.Engine.aemv(selection.Ids);
            Func<ActionResult> select = selection.Select;
            if (CurrentNetwork().IsNewXMLFormat && overlay.olv.Count != 0 && !overlay.omi())
            {
                ShowResultPanel(overlay, select);
            }
            else
            {
                ApplyResultAction(select);
            }
        }

        // ApplyMarkerSelections (NetworkMapView.PriorityDragsAndRouteDraft.xaml.cs:297): DictionaryContext stands nowhere; NetworkEditor.BulkPriorityResult stands nowhere
        partial void ApplyMarkerSelectionsAside(IDictionary<long, IList<int>> markers)
        {
            ApplyMarkerSelectionsMoved(markers);
        }

        internal void ApplyMarkerSelectionsMoved(IDictionary<long, IList<int>> markers)
        {
            DictionaryContext context = new DictionaryContext
            {
                Engine = GetRouteNetwork()
            };
            if (context.Engine == null)
            {
                return;
            }
            ClearResult();
            context.Map = new Dictionary<long, IList<int>>(markers ?? new Dictionary<long, IList<int>>());
            EditedItemsProvider.BulkPriorityResult bulkResult = context.Engine.mqh(context.Map);
            Func<ActionResult> compute = context.Compute;
            if (bulkResult.oxa != null || !bulkResult.owy.omg)
            {
                ApplyResultAction(compute);
            }
            else
            {
                ShowResultPanel(bulkResult.owy, compute);
            }
        }

        // CompleteRoute (NetworkMapView.PriorityDragsAndRouteDraft.xaml.cs:631): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.RoadSegmentData.nrx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CompleteRouteAside(List<System.Windows.Point> points, LanePosition start, LanePosition end, System.Windows.Point endPoint)
        {
            CompleteRouteMoved(points, start, end, endPoint);
        }

        private void CompleteRouteMoved(List<System.Windows.Point> points, LanePosition start, LanePosition end, System.Windows.Point endPoint)
        {
            RouteComputation computation = new RouteComputation
            {
                Owner = this,
                Points = points
            };
            computation.Model = GetRouteNetwork();
            if (!start.IsEmpty() && !end.IsEmpty())
            {
                ApplyActionResult(computation.Model.mqh(start.GetLink().ID, start.Distance, computation.Points[0], end.GetLink().ID, end.Distance, endPoint, computation.Points.Skip(1).ToList()));
                return;
            }
            computation.Points.Add(endPoint);
            long fai = AppState.GetTick();
            computation.Key = (CurrentNetwork().IsLink(fai) ? fai : 0);
            if (GetRouteSolver() == null)
            {
                ApplyActionResult(computation.Model.mqh(computation.Points, computation.Key, (NetworkEditor.RoadSegmentData)null));
                return;
            }
            computation.Request = computation.Model.mqh(computation.Points, computation.Key);
            routeState.DrawnLinkPoints = computation.Points;
            routeState.DrawnLaneWidths = computation.Request.nrx;
            RefreshOverlay();
            base.Dispatcher.BeginInvoke(new Action(computation.Run));
        }

        // UpdateRoutePreview (NetworkMapView.PriorityDragsAndRouteDraft.xaml.cs:753): NetworkEditor.aemr: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void UpdateRoutePreviewAside()
        {
            UpdateRoutePreviewMoved();
        }

        private void UpdateRoutePreviewMoved()
        {
            LanePosition item = FindLinkConnector(lastPointer, true);
            bool connected = !routeStartConflict.IsEmpty() && !item.IsEmpty();
            List<float> list;
            if (connected)
            {
                int num = Math.Min(routeStartConflict.GetLink().NumofLanes, item.GetLink().NumofLanes);
                float num2 = routeStartConflict.GetLink().GetLanewidths().DefaultIfEmpty(3.5f).Average();
                list = Enumerable.Repeat(num2, Math.Max(1, num)).ToList();
            }
            else
            {
                List<float> list2 = GetRouteNetwork()?.aemr((CurrentNetwork().IsLink(AppState.GetTick()) ? AppState.GetTick() : 0));
                if (list2 == null)
                {
                    list2 = new List<float>();
                    list2.Add(3.5f);
                }
                list = list2;
            }
            routeState.DrawnLinkPoints = new List<System.Windows.Point>(routePoints) { lastRoutePoint };
            routeState.DrawnLaneWidths = list;
            routeState.DrawnLinkStart = connected ? routeStartConflict : default(LanePosition);
            routeState.DrawnLinkEnd = connected ? item : default(LanePosition);
            MapView.Cursor = Cursors.Pen;
            defaultText = ResourceStrings.GetString(752026648) + (connected ? ResourceStrings.GetString(752027112) : (routeStartConflict.IsEmpty() ? ResourceStrings.GetString(752027051) : ResourceStrings.GetString(752026700))) + ResourceStrings.GetString(752027296);
            RefreshOverlay();
        }

        // UpdateDetailsPanel (NetworkMapView.PriorityDragsAndRouteDraft.xaml.cs:783): NetworkEditor.mqi: an obfuscated member of another version of the type, several members could be it and nothing tells which; ArrayHelpers stands nowhere
        partial void UpdateDetailsPanelAside(ref bool result)
        {
            result = UpdateDetailsPanelMoved();
        }

        private bool UpdateDetailsPanelMoved()
        {
            if (!HasRouteStart())
            {
                return false;
            }
            if (routeState.DrawnLinkPoints == null || GetRouteNetwork() == null)
            {
                DetailsPanel.Visibility = Visibility.Hidden;
                return true;
            }
            bool connected = !routeState.DrawnLinkStart.IsEmpty();
            DetailsConflictText.Text = (connected ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(752026932), routeState.DrawnLinkStart.GetLink().ID, routeState.DrawnLinkEnd.GetLink().ID) : ResourceStrings.GetString(752027077));
            int num2 = routeState.DrawnLaneWidths?.Count ?? 1;
            typeText.Text = ResourceStrings.GetString(752038605);
            idText.Text = num2.ToString(CultureInfo.CurrentCulture);
            DetailsLabelText.Text = ResourceStrings.GetString(752026906);
            distanceText.Text = routeState.DrawnLinkPoints.Count.ToString(CultureInfo.CurrentCulture);
            DetailsNoteText.Text = ResourceStrings.GetString(752269437);
            DetailsNoteText.Visibility = Visibility.Visible;
            DetailsDistanceText.Visibility = Visibility.Visible;
            DetailsDistanceText.Text = GetRouteNetwork().mqi(ArrayHelpers.eiu(routeState.DrawnLinkPoints).Last());
            DetailsPanel.Visibility = Visibility.Visible;
            PositionInfoPanel();
            return true;
        }

        // FindBestInsertion (NetworkMapView.ToolTipsAndRouteConnectors.cs:212): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; RoutePlan.eus: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void FindBestInsertionAside(RoutingDecision a, LinkEnd b, NetworkMapView.ConnectorSelection d, ConnectorItem i, ref List<ConnectorItem> j, ref double n, ref PathResult result)
        {
            result = FindBestInsertionMoved(a, b, d, i, out j, out n);
        }

        private PathResult FindBestInsertionMoved(RoutingDecision a, LinkEnd b, NetworkMapView.ConnectorSelection d, ConnectorItem i, out List<ConnectorItem> j, out double n)
        {
            j = null;
            n = 0.0;
            PathResult best = null;
            for (int num = 0; num <= d.Candidates.Count; num++)
            {
                List<ConnectorItem> list = new List<ConnectorItem>(d.Candidates);
                list.Insert(num, i);
                double actualRouteLength;
                PathResult kh = this.GetRouteNetwork().mqh(a.ID, b.ID, d.First, d.Second, list, b.EndLinkID, b.EndDistance, out actualRouteLength);
                if (kh.GetIsValid() && (best == null || kh.eus() < best.eus()))
                {
                    best = kh;
                    j = list;
                    n = actualRouteLength;
                }
            }
            return best;
        }

        // ApplyLinkSelection (NetworkMapView.ToolTipsAndRouteConnectors.cs:496): ObjectPanel.agds: an obfuscated member of another version of the type, several members could be it and nothing tells which; Cannot implicitly convert type System.Collections.Generic.List<OptionViewModel> to System.Collections.Generic.List<ItemInfo>; Argument 1: cannot convert from System.Collections.Generic.List<ItemInfo> to System.Collections.Generic.List<OptionViewModel>
        partial void ApplyLinkSelectionAside(IEnumerable<ItemDescriptor> a)
        {
            ApplyLinkSelectionMoved(a);
        }

        internal void ApplyLinkSelectionMoved(IEnumerable<ItemDescriptor> a)
        {
            List<ItemDescriptor> right = ((a != null) ? a : Enumerable.Empty<ItemDescriptor>()).Where(c => c.agds()).ToList<ItemDescriptor>();
            this.optionItems.Clear();
            List<OptionItem> list = right.Select(new Func<ItemDescriptor, int, OptionItem>(this.ResolveItemInfo)).ToList<OptionItem>();
            NetworkMapView.SubscribeItems(list);
            this.itemsList.ItemsSource = list;
            foreach (NetworkMapView.LayerEntry entry in this.layerEntries)
            {
                NetworkMapView.GroupFilter filter = new NetworkMapView.GroupFilter();
                filter.Types = new HashSet<ButtonInfo>(entry.RadioButtons.Select(new Func<RadioButton, ButtonInfo>(this.GetRadioSetting)));
                entry.Items = right.Where(new Func<ItemDescriptor, bool>(filter.Accepts)).Select(new Func<ItemDescriptor, OptionItem>(this.ResolveItem)).ToList<OptionItem>();
                NetworkMapView.SubscribeItems(entry.Items);
            }
            this.itemsPanel.Visibility = ((list.Count > 0 && !this.IsInfoVisible()) ? Visibility.Visible : Visibility.Collapsed);
            this.ToolsToggle.Visibility = ((list.Count > 0 && !this.IsInfoVisible()) ? Visibility.Visible : Visibility.Collapsed);
            if (list.Count == 0)
            {
                this.itemsPopup.IsOpen = false;
                this.groupPopup.IsOpen = false;
            }
            this.RefreshToolChecks();
            this.RelayoutPanels();
        }
    }

    public sealed partial class NetworkMapView
    {
        // FindNearestCenterPoint (NetworkMapView.ConnectorAndInputModes.cs:146): GeometryHelper2 stands nowhere
        partial void FindNearestCenterPointAside(System.Windows.Point a, ref int result)
        {
            result = FindNearestCenterPointMoved(a);
        }

        private int FindNearestCenterPointMoved(System.Windows.Point a)
        {
            System.Windows.Point @do = default;
            var x = this.GetSelectedConnector(); if (x?.GetPolyline() == null) { return -1; }
            var b = -1;
            var d = 7.0;
            for (var i = 0; i < x.GetPolyline().Count; i++)
            {
                if (!GeometryHelper2.hlq(x, i) || !this.OverlayLayer.TryTransformToAncestor(x.GetPolyline()[i], out @do)) { continue; }
                var xlx = (@do - a).Length;
                if (xlx <= d)
                {
                    d = xlx; b = i;
                }
            }
            return b;
        }

        // HandleMouseMove (NetworkMapView.ConnectorAndInputModes.cs): its snap of the dragged point: GeometryHelper2 stands nowhere
        partial void SnapDraggedPointAside(System.Windows.Point b, System.Windows.Point x)
        {
                    this.routeState.DragTargetIndex = GeometryHelper2.hlq(this.GetSelectedConnector(), this.routeState.DraggedVertexIndex, b, 7.0, this.TryGetMapPoint); this.routeState.DraggedVertexPosition = this.routeState.DragTargetIndex >= 0 ? this.GetSelectedConnector().GetPolyline()[this.routeState.DragTargetIndex] : x;
        }

        // HandleMouseUp (NetworkMapView.ConnectorAndInputModes.cs): its apply of the moved point: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void PublishPointMoveAside(bool b, VISSIMLinkConnector x, int d, int i, System.Windows.Point j)
        {
            if (b && x != null && this.GetRouteNetwork() != null) { this.PublishMessage((i >= 0 ? this.GetRouteNetwork().mqh(x.ID, d, i) : this.GetRouteNetwork().mqh(x.ID, d, j)).GetMessage()); }
        }

        // CompleteConnectorDrag (NetworkMapView.ConnectorAndInputModes.cs): its apply of the move: NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void PublishConnectorMoveAside(bool x, VISSIMLinkConnector b, System.Windows.Vector d)
        {
            if (x && b != null && this.GetRouteNetwork() != null) { var xlx = this.GetRouteNetwork().mqh(b.ID, d); this.PublishMessage(xlx.IsValid() ? (xlx.GetMessage() + ResourceStrings.GetString(752337108)) : xlx.GetMessage()); }
        }

        // ShowLinkDialog (NetworkMapView.ConnectorAndInputModes.cs:286): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; LinkEditDialog stands nowhere
        partial void ShowLinkDialogAside(LinkGeometry a, System.Windows.Point b)
        {
            ShowLinkDialogMoved(a, b);
        }

        internal void ShowLinkDialogMoved(LinkGeometry a, System.Windows.Point b)
        {
            if (a == null || this.GetRouteNetwork() == null || this.CurrentNetwork() == null) { return; }
            var d = this.OverlayLayer.TryTransformToLocal(b, out var x) ? LinkLocation.FromPoint(a, x).Distance : (a.Length / 2.0);
            var i = this.GetRouteNetwork().mqh(a.ID, d, out var j);
            if (i == null) { this.PublishMessage(j); return; }
            var n = new LinkEditDialog(i, this.CurrentNetwork().ShortDistanceUnit == 1 ? 1 : 0, this.CurrentNetwork().LinkConnectorsDict.ContainsKey) { Owner = System.Windows.Window.GetWindow(this) };
            if (!n.ShowDialog().GetValueOrDefault()) { return; }
            var y = this.GetRouteNetwork().mqh(a.ID, n.ynn(), n.agfz(), n.agga());
            if (y.IsValid()) { this.ShowLinkIdAsync(a.ID); }
            this.PublishMessage(y.GetMessage());
        }

        // ReportConnectorAt (NetworkMapView.ConnectorAndInputModes.cs:303): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ReportConnectorAtAside(VISSIMLinkConnector a, System.Windows.Point b)
        {
            ReportConnectorAtMoved(a, b);
        }

        internal void ReportConnectorAtMoved(VISSIMLinkConnector a, System.Windows.Point b)
        {
            if (a == null || this.GetRouteNetwork() == null) { return; }
            this.ShowLinkIdAsync(a.ID);
            this.PublishMessage(this.GetRouteNetwork().mqh(a.ID, b).GetMessage());
        }

        // ShowLinkIdAsync (NetworkMapView.ConnectorAndInputModes.cs:309): AppState.xiw: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ShowLinkIdAsyncAside(long a)
        {
                AppState.xiw(a);
        }

        // UpdateStatusInfo (NetworkMapView.ConnectorAndInputModes.cs:317): GeometryHelper2 stands nowhere
        partial void UpdateStatusInfoAside()
        {
            UpdateStatusInfoMoved();
        }

        private void UpdateStatusInfoMoved()
        {
            var a = this.GetSelectedConnector(); if (a == null || !this.HasSelectedPoint()) { return; }
            var b = this.routeState.DraggedVertexIndex;
            var x = GeometryHelper2.hlq(this.routeState);
            var d = 0.0;
            for (int i = 1; i < x.Count; i++) { d += (x[i] - x[i - 1]).Length; }
            var j = (a is VISSIMConnector ? ResourceStrings.GetString(752266253) : ResourceStrings.GetString(752231461));
            var n = this.routeState.DragTargetIndex;

            if (n >= 0) { var y = a.GetPolyline().Count - x.Count; this.pendingNote = string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752037832), j, a.ID, b + 1, n + 1, y > 1 ? string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752116475), y) : string.Empty, this.FormatDistance(d), this.FormatDistance(a.Length)); }
            else { var z = (this.routeState.DraggedVertexPosition - a.GetPolyline()[b]).Length; this.pendingNote = string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752037706), j, a.ID, b + 1, x.Count, this.FormatDistance(z), this.FormatDistance(d), this.FormatDistance(a.Length)); }
        }

        // ActivateInputAt (NetworkMapView.ConnectorAndInputModes.cs:524): NetworkEditor.mrb: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.mqi: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ActivateInputAtAside(System.Windows.Point a)
        {
            ActivateInputAtMoved(a);
        }

        private void ActivateInputAtMoved(System.Windows.Point a)
        {
            var b = this.focusedDecisionId;
            var d = this.FindLinkConnector(a, false);
            if (d.IsEmpty())
            {
                var x = this.GetRouteNetwork().mrb(new[] { b });
                if (x.IsValid()) { this.SetSelectedInputId(0L); }
                this.PublishMessage(x.IsValid() ? (x.GetMessage() + ResourceStrings.GetString(752337108)) : x.GetMessage());
                return;
            }
            if (!(d.GetLink() is LinkGeometry)) { this.PublishMessage(ResourceStrings.GetString(752124032)); return; }
            if (this.FindVehicleInputLink(b, out _)?.ID == d.GetLink().ID) { return; }
            this.PublishMessage(this.GetRouteNetwork().mqi(b, d.GetLink().ID).GetMessage());
        }

        // DeleteSelectedInput (NetworkMapView.ConnectorAndInputModes.cs:566): NetworkEditor.mrb: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void DeleteSelectedInputAside()
        {
            DeleteSelectedInputMoved();
        }

        internal void DeleteSelectedInputMoved()
        {
            if (this.focusedDecisionId == 0L || this.GetRouteNetwork() == null) { return; }
            var a = this.GetRouteNetwork().mrb(new[] { this.focusedDecisionId });
            if (a.IsValid()) { this.SetSelectedInputId(0L); }
            this.PublishMessage(a.IsValid() ? (a.GetMessage() + ResourceStrings.GetString(752337108)) : a.GetMessage());
        }

        // HandleViewDoubleClick (NetworkMapView.ConnectorAndInputModes.cs:577): NetworkEditor.mqj: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void HandleViewDoubleClickAside(System.Windows.Point a)
        {
            HandleViewDoubleClickMoved(a);
        }

        internal void HandleViewDoubleClickMoved(System.Windows.Point a)
        {
            var x = this.FindLinkConnector(a, true);
            if (this.GetRouteNetwork() == null || x.IsEmpty()) { this.PublishMessage(ResourceStrings.GetString(752036888)); return; }
            this.StartViewMode();
            var b = this.FindFirstInputForLink(x.GetLink().ID);
            if (b != 0L)
            {
                this.SetSelectedInputId(b);
                this.PublishMessage(string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752036946), x.GetLink().ID, b));
                return;
            }
            var d = this.GetRouteNetwork().mqj(x.GetLink().ID);
            if (d.IsValid()) { this.SetSelectedInputId((long)d.GetPayload()); }
            this.PublishMessage(d.GetMessage());
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class RsaScope
        {
        // ToRoutePoint (NetworkMapView.PointKindLoaders.xaml.cs:141): Argument 2: cannot convert from NetworkEditor.TravelTimeSample to NetworkEditor.TimeIntervalData
        partial void ToRoutePointAside(NetworkEditor.TravelTimeSample record, ref ActionResult result)
        {
            result = ToRoutePointMoved(record);
        }

			internal ActionResult ToRoutePointMoved(NetworkEditor.TravelTimeSample record)
			{
				return Context.Engine.Apply(AreaId, record);
			}
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class RouteComputation
        {
        // Run (NetworkMapView.PointKindLoaders.xaml.cs:212): No overload for method Apply takes 3 arguments
        partial void RunAside()
        {
            RunMoved();
        }

			internal void RunMoved()
			{
				NetworkEditor.RoadSegmentData route;
				try
				{
					route = Owner.GetRouteSolver()(Request, OnProgress ?? (OnProgress = Run));
				}
				finally
				{
					Owner.routeState.ActiveRequest = null;
					Owner.RefreshOverlay();
				}
				if (route == null)
				{
					Owner.PublishMessage(ResourceStrings.GetString(752016431));
				}
				else
				{
					Owner.ApplyActionResult(Model.Apply(Points, Key, route));
				}
			}
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class DescriptorContext
        {
        // BuildSignalHeadConnector (NetworkMapView.PointKindLoaders.xaml.cs:529): NetworkEditor.CreateSignalHead stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.SignalHeadSettings, ValidationResult>
        partial void BuildSignalHeadConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result)
        {
            result = BuildSignalHeadConnectorMoved(connector, lane, position, length);
        }

			internal ConnectorBundle BuildSignalHeadConnectorMoved(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				double arg = position;
				double arg2 = 0.0;
				NetworkEditor.SignalHeadSettings record = this.Engine.CreateSignalHead(connector.ID, lane, position);
				Func<NetworkEditor.SignalHeadSettings, ActionResult> arg3 = this.Engine.Apply;
				Func<NetworkEditor.SignalHeadSettings, object, NetworkEditor.SignalHeadSettings> arg4 = (Owner.GetSignalHeadMapper() != null) ? (this.SignalHeadFilter ?? (this.SignalHeadFilter = ApplySignalHeadFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, record, arg3, arg4);
			}

        // CreateSignalHeadLoader (NetworkMapView.PointKindLoaders.xaml.cs:544): SignalHeadClosure stands nowhere; NetworkEditor.FindSignalHead stands nowhere
        partial void CreateSignalHeadLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result)
        {
            result = CreateSignalHeadLoaderMoved(id);
        }

			internal Func<Tuple<ActionResult, long>> CreateSignalHeadLoaderMoved(long id)
			{
				SignalHeadClosure closure = new SignalHeadClosure();
				closure.Context = this;
				closure.Key = id;
				closure.SignalHead = this.Engine.FindSignalHead(closure.Key);
				Func<Tuple<ActionResult, long>> result;
				if (Owner.GetSignalHeadMapper() != null && closure.SignalHead != null)
				{
					result = NetworkMapView.CreateProjection(this.Engine.ToRecord(closure.SignalHead), closure.Apply, closure.Resolve, DelegateCache.SignalHeadKey ?? (DelegateCache.SignalHeadKey = DelegateCache.Instance.Map));
				}
				else
				{
					result = null;
				}
				return result;
			}

        // BuildSpeedDecisionConnector (NetworkMapView.PointKindLoaders.xaml.cs:572): NetworkEditor.CreateSpeedDecision stands nowhere; NetworkEditor.ApplySpeedDecision stands nowhere
        partial void BuildSpeedDecisionConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result)
        {
            result = BuildSpeedDecisionConnectorMoved(connector, lane, position, length);
        }

			internal ConnectorBundle BuildSpeedDecisionConnectorMoved(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				double arg = position;
				double arg2 = 0.0;
				NetworkEditor.ConnectorData record = this.Engine.CreateSpeedDecision(connector.ID, lane, position);
				Func<NetworkEditor.ConnectorData, ActionResult> arg3 = this.Engine.ApplySpeedDecision;
				Func<NetworkEditor.ConnectorData, object, NetworkEditor.ConnectorData> arg4 = (Owner.GetDesiredSpeedMapper() != null) ? (this.SpeedDecisionFilter ?? (this.SpeedDecisionFilter = ApplySpeedDecisionFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, record, arg3, arg4);
			}

        // CreateSpeedDecisionLoader (NetworkMapView.PointKindLoaders.xaml.cs:587): DetectorContext stands nowhere
        partial void CreateSpeedDecisionLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result)
        {
            result = CreateSpeedDecisionLoaderMoved(id);
        }

			internal Func<Tuple<ActionResult, long>> CreateSpeedDecisionLoaderMoved(long id)
			{
				DetectorContext context = new DetectorContext();
				context.Context = this;
				context.Key = id;
				if (Owner.GetDesiredSpeedMapper() != null && this.Network.DesiredSpeedDecisions.TryGetValue(context.Key, out context.Connector))
				{
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(context.Connector), context.Transform, context.Resolve, DelegateCache.SpeedDecisionKey ?? (DelegateCache.SpeedDecisionKey = DelegateCache.Instance.Map));
				}
				return null;
			}

        // BuildReducedSpeedAreaConnector (NetworkMapView.PointKindLoaders.xaml.cs:609): No overload for Apply matches delegate Func<NetworkEditor.TravelTimeSample, ValidationResult>
        partial void BuildReducedSpeedAreaConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result)
        {
            result = BuildReducedSpeedAreaConnectorMoved(connector, lane, position, length);
        }

			internal ConnectorBundle BuildReducedSpeedAreaConnectorMoved(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				NetworkEditor.TravelTimeSample record = this.Engine.CreateReducedSpeedArea(connector.ID, lane, position, length);
				double arg = record.position;
				double arg2 = record.length;
				NetworkEditor.TravelTimeSample arg3 = record;
				Func<NetworkEditor.TravelTimeSample, ActionResult> arg4 = this.Engine.Apply;
				Func<NetworkEditor.TravelTimeSample, object, NetworkEditor.TravelTimeSample> arg5 = (Owner.GetRsaMapper() != null) ? (this.ReducedSpeedAreaFilter ?? (this.ReducedSpeedAreaFilter = ApplyReducedSpeedAreaFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, arg3, arg4, arg5);
			}

        // CreateReducedSpeedAreaLoader (NetworkMapView.PointKindLoaders.xaml.cs:625): No overload for Map matches delegate Func<NetworkEditor.TravelTimeSample, long>; Argument 1: cannot convert from LaneSegment to VHelper.VISSIMStopSign
        partial void CreateReducedSpeedAreaLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result)
        {
            result = CreateReducedSpeedAreaLoaderMoved(id);
        }

			internal Func<Tuple<ActionResult, long>> CreateReducedSpeedAreaLoaderMoved(long id)
			{
				RsaScope scope = new RsaScope();
				scope.Context = this;
				scope.AreaId = id;
				if (Owner.GetRsaMapper() != null && this.Network.RSAs.TryGetValue(scope.AreaId, out scope.Area))
				{
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(scope.Area), scope.TransformArea, scope.ToRoutePoint, DelegateCache.ReducedSpeedAreaKey ?? (DelegateCache.ReducedSpeedAreaKey = DelegateCache.Instance.Map));
				}
				return null;
			}

        // BuildVehicleAttributeConnector (NetworkMapView.PointKindLoaders.xaml.cs:647): NetworkEditor.CreateVehicleAttribute stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.VehicleAttributeData, ValidationResult>
        partial void BuildVehicleAttributeConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result)
        {
            result = BuildVehicleAttributeConnectorMoved(connector, lane, position, length);
        }

			internal ConnectorBundle BuildVehicleAttributeConnectorMoved(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				double arg = position;
				double arg2 = 0.0;
				NetworkEditor.VehicleAttributeData record = this.Engine.CreateVehicleAttribute(connector.ID, lane, position);
				Func<NetworkEditor.VehicleAttributeData, ActionResult> arg3 = this.Engine.Apply;
				Func<NetworkEditor.VehicleAttributeData, object, NetworkEditor.VehicleAttributeData> arg4 = (Owner.GetVehicleAttributeMapper() != null) ? (this.VehicleAttributeFilter ?? (this.VehicleAttributeFilter = ApplyVehicleAttributeFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, record, arg3, arg4);
			}

        // CreateVehicleAttributeLoader (NetworkMapView.PointKindLoaders.xaml.cs:662): Argument 1: cannot convert from VHelper.VISSIMVehicleAttributeDecision to VHelper.VISSIMStopSign
        partial void CreateVehicleAttributeLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result)
        {
            result = CreateVehicleAttributeLoaderMoved(id);
        }

			internal Func<Tuple<ActionResult, long>> CreateVehicleAttributeLoaderMoved(long id)
			{
				VehicleAttributeBinder binder = new VehicleAttributeBinder();
				binder.Context = this;
				binder.LinkId = id;
				if (Owner.GetVehicleAttributeMapper() != null && this.Network.VehicleAttributeDecisions.TryGetValue(binder.LinkId, out binder.Decision))
				{
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(binder.Decision), binder.MapRecord, binder.Commit, DelegateCache.VehicleAttributeKey ?? (DelegateCache.VehicleAttributeKey = DelegateCache.Instance.Map));
				}
				return null;
			}

        // BuildPavementConnector (NetworkMapView.PointKindLoaders.xaml.cs:684): NetworkEditor.CreatePavementMarking stands nowhere; NetworkEditor.SignalHeadData.Length stands nowhere; No overload for Apply matches delegate Func<NetworkEditor.SignalHeadData, ValidationResult>
        partial void BuildPavementConnectorAside(VISSIMLinkConnector connector, int lane, double position, double length, ref ConnectorBundle result)
        {
            result = BuildPavementConnectorMoved(connector, lane, position, length);
        }

			internal ConnectorBundle BuildPavementConnectorMoved(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				NetworkEditor.SignalHeadData record = this.Engine.CreatePavementMarking(connector.ID, lane, position);
				double arg = record.position;
				double arg2 = record.Length;
				NetworkEditor.SignalHeadData arg3 = record;
				Func<NetworkEditor.SignalHeadData, ActionResult> arg4 = this.Engine.Apply;
				Func<NetworkEditor.SignalHeadData, object, NetworkEditor.SignalHeadData> arg5 = (Owner.GetPavementMarkingMapper() != null) ? (this.PavementFilter ?? (this.PavementFilter = ApplyPavementFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, arg3, arg4, arg5);
			}

        // CreatePavementLoader (NetworkMapView.PointKindLoaders.xaml.cs:700): Argument 1: cannot convert from LaneInfo to VHelper.VISSIMStopSign
        partial void CreatePavementLoaderAside(long id, ref Func<Tuple<ActionResult, long>> result)
        {
            result = CreatePavementLoaderMoved(id);
        }

			internal Func<Tuple<ActionResult, long>> CreatePavementLoaderMoved(long id)
			{
				ControlBinder binder = new ControlBinder();
				binder.Context = this;
				binder.Id = id;
				if (Owner.GetPavementMarkingMapper() != null && !(binder.Id > 2147483647L) && this.Network.PavementMarkings.TryGetValue((int)binder.Id, out binder.Control))
				{
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(binder.Control), binder.MapRecord, binder.Commit, DelegateCache.PavementKey ?? (DelegateCache.PavementKey = DelegateCache.Instance.Map));
				}
				return null;
			}
        }
    }

    public sealed partial class NetworkMapView
    {
        // ShowEditedRoads (NetworkMapView.ConflictsAndPriorityRules.cs:206): VISSIMNetwork.GetNewRoadIDs stands nowhere; VISSIMNetwork.StructureEditedRoadIDs stands nowhere; VISSIMNetwork.GeometryEditedRoadIDs stands nowhere; NetworkEditor.UpdateConflictAreas stands nowhere
        partial void ShowEditedRoadsAside()
        {
            ShowEditedRoadsMoved();
        }

        private void ShowEditedRoadsMoved()
        {
            var vissim = GetRouteNetwork();
            if (vissim == null || CurrentNetwork() == null) return;

            var gi = CurrentNetwork().StructureEditedRoadIDs.Concat(CurrentNetwork().GeometryEditedRoadIDs).Distinct().Concat(CurrentNetwork().GetNewRoadIDs()).Where(HasLinkConnector);
            var errs = vissim.UpdateConflictAreas(gi.ToList());
            if (errs != null)
                PublishMessage(errs.IsSuccess() ? (errs.GetMessage() + ResourceStrings.GetString(752337108)) : errs.GetMessage());
        }

        // GetConflictAreaInfo (NetworkMapView.ConflictsAndPriorityRules.cs:222): RoadGeometry.ComputeConflictSegments stands nowhere
        partial void GetConflictAreaInfoAside(LinkSettings area, ref ConflictAreaInfo result)
        {
            result = GetConflictAreaInfoMoved(area);
        }

        private ConflictAreaInfo GetConflictAreaInfoMoved(LinkSettings area)
        {
            if (conflictAreaCache == null) conflictAreaCache = new System.Collections.Generic.Dictionary<long, ConflictAreaInfo>();
            ConflictAreaInfo val;
            if (conflictAreaCache.TryGetValue(area.ID, out val))
                return val;
            val = new ConflictAreaInfo();
            val.FirstConnector = CurrentNetwork().GetRoad(area.Link1);
            val.SecondConnector = CurrentNetwork().GetRoad(area.Link2);
            if (val.FirstConnector != null && val.SecondConnector != null
                && val.FirstConnector.GetPolyline()?.Count >= 2
                && val.SecondConnector.GetPolyline()?.Count >= 2)
            {
                var segments = GeometryHelper.ComputeConflictSegments(val.FirstConnector, val.SecondConnector);
                for (int i = 0; i < segments.Item1.Count && i < val.FirstConnector.NumofLanes; i++)
                    if (segments.Item2[i] > segments.Item1[i])
                        val.FirstSegments.Add(System.Tuple.Create(i + 1, segments.Item1[i], segments.Item2[i]));
                for (int i = 0; i < segments.Item3.Count && i < val.SecondConnector.NumofLanes; i++)
                    if (segments.Item4[i] > segments.Item3[i])
                        val.SecondSegments.Add(System.Tuple.Create(i + 1, segments.Item3[i], segments.Item4[i]));
                foreach (var s in val.FirstSegments) { val.Bounds.Union(LanePosition.GetPoint(val.FirstConnector, s.Item2)); val.Bounds.Union(LanePosition.GetPoint(val.FirstConnector, s.Item3)); }
                foreach (var s in val.SecondSegments) { val.Bounds.Union(LanePosition.GetPoint(val.SecondConnector, s.Item2)); val.Bounds.Union(LanePosition.GetPoint(val.SecondConnector, s.Item3)); }
                if (!val.Bounds.IsEmpty) val.Bounds.Inflate(System.Math.Max(val.FirstConnector.GetTotalLaneWidth(), val.SecondConnector.GetTotalLaneWidth()), System.Math.Max(val.FirstConnector.GetTotalLaneWidth(), val.SecondConnector.GetTotalLaneWidth()));
            }
            conflictAreaCache[area.ID] = val;
            return val;
        }

        // HandleConflictClick (NetworkMapView.ConflictsAndPriorityRules.cs:275): NetworkEditor.EditConflictArea stands nowhere
        partial void HandleConflictClickAside(System.Windows.Input.MouseButtonEventArgs e)
        {
            HandleConflictClickMoved(e);
        }

        private void HandleConflictClickMoved(System.Windows.Input.MouseButtonEventArgs e)
        {
            var caID = FindConflictAreaAt(e.GetPosition(OverlayLayer));
            if (caID == 0)
                PublishMessage(ResourceStrings.GetString(752026530));
            else
            {
                SetSelectedConflictId(caID);
                var errs = GetRouteNetwork().EditConflictArea(caID);
                PublishMessage(errs.IsSuccess() ? (errs.GetMessage() + ResourceStrings.GetString(752337108)) : errs.GetMessage());
                this.UpdateConflictHover(e.GetPosition(OverlayLayer));
            }
        }

        // HandleConflictKeyDown (NetworkMapView.ConflictsAndPriorityRules.cs:344): NetworkEditor.RemoveMode stands nowhere; NetworkEditor.RemoveConflictAreas stands nowhere
        partial void HandleConflictKeyDownAside(System.Windows.Input.KeyEventArgs e, ref bool result)
        {
            result = HandleConflictKeyDownMoved(e);
        }

        private bool HandleConflictKeyDownMoved(System.Windows.Input.KeyEventArgs e)
        {
            if (!this.IsEditing3() || GetRouteNetwork() == null || this.InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None) 
                return false;

            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    if (this.focusedConflictAreaId != 0L) this.SetSelectedConflictId(0);
                    else this.StopEditing2();
                    break;

                case System.Windows.Input.Key.Delete:
                    if (this.focusedConflictAreaId == 0L) return false;
                    var errs = GetRouteNetwork().RemoveConflictAreas(new[] { focusedConflictAreaId }, SimulationService.RemoveMode.None);
                    PublishMessage(errs.IsSuccess() ? (errs.GetMessage() + ResourceStrings.GetString(752025748)) : errs.GetMessage() == ResourceStrings.GetString(752343727) ? (ResourceStrings.GetString(752026483) + focusedConflictAreaId.ToString() + ResourceStrings.GetString(752026472)) : errs.GetMessage());
                    break;
                default:
                    return false;
            }
            e.Handled = true;
            return true;
        }

        // BuildHighlightData (NetworkMapView.ConflictsAndPriorityRules.cs:368): NetworkEditor.GetAngle stands nowhere
        partial void BuildHighlightDataAside()
        {
            BuildHighlightDataMoved();
        }

        private void BuildHighlightDataMoved()
        {
            routeState.ConflictLines = null;
            if (focusedConflictAreaId == 0 || CurrentNetwork() == null || !CurrentNetwork().ConflictAreas.TryGetValue(focusedConflictAreaId, out var area)) return;

            var geo = this.GetConflictAreaInfo(area);
            System.Collections.Generic.List<System.Tuple<LanePosition, int, double>> locs = new System.Collections.Generic.List<Tuple<LanePosition, int, double>>();
            if (geo.FirstConnector != null)
                locs.AddRange(geo.FirstSegments.Select(s => Tuple.Create(new LanePosition(geo.FirstConnector, s.Item2, 0), s.Item1, SimulationService.GetAngle(geo.FirstConnector, s.Item2))));
            if (geo.SecondConnector != null)
                locs.AddRange(geo.SecondSegments.Select(s => Tuple.Create(new LanePosition(geo.SecondConnector, s.Item2, 0), s.Item1, SimulationService.GetAngle(geo.SecondConnector, s.Item2))));
            routeState.ConflictLines = locs.Count == 0 ? null : locs;
        }
    }

    public sealed partial class NetworkMapView
    {
        // GetBehaviorValue (NetworkMapView.LayoutAndLayers.cs:493): BehaviorHelper stands nowhere
        partial void GetBehaviorValueAside(object attribute, ref object result)
        {
            result = GetBehaviorValueMoved(attribute);
        }

        private object GetBehaviorValueMoved(object attribute) {
            return BehaviorHelper.hau(CurrentNetwork(), attribute, loadedFile);
        }

        // BuildBehaviorVisual (NetworkMapView.LayoutAndLayers.cs:496): VISSIMNetwork.acdg: an obfuscated member of another version of the type, several members could be it and nothing tells which; xpo stands nowhere; OverlayHost.xcs: an obfuscated member of another version of the type, several members could be it and nothing tells which; BehaviorBuilder stands nowhere; LinkColor stands nowhere; VISSIMVisualBuilder.acsh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void BuildBehaviorVisualAside(double renderResolution, ref System.Windows.Media.DrawingVisual result)
        {
            result = BuildBehaviorVisualMoved(renderResolution);
        }

        private System.Windows.Media.DrawingVisual BuildBehaviorVisualMoved(double renderResolution) {
            var network = CurrentNetwork();
            if (network == null) {
                return null;
            }

            if (!VHelper.Properties.Settings.Default.ShowBehaviorChanges || loadedFile == null) {
                network.acdg(null);
                xpo = null;
                return null;
            }

            var currentLinkDelta = OverlayLayer.xcs();
            if (!ReferenceEquals(currentLinkDelta, xpo) || network.acdg() == null) {
                var computedDelta = BehaviorBuilder.hbo(network, loadedFile.BehaviorChangeBaseline);
                network.acdg(computedDelta);
                linkConnectors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(network.LinkConnectorsDict.Values, computedDelta.adjv));
                xpo = currentLinkDelta;
            }

            var applyToBase = network.acdg();
            bool isCongestionMode = VHelper.Properties.Settings.Default.LinkColorMode == ResourceStrings.GetString(752227811) ||
                                    VHelper.Properties.Settings.Default.LinkColorMode == ResourceStrings.GetString(752227798);
            return VHelper.VISSIMVisualBuilder.acsh(linkConnectors, renderResolution, isCongestionMode ? new Func<VISSIMLinkConnector, LinkColor>(applyToBase.fsg) : null);
        }

        // BuildMainVisual (NetworkMapView.LayoutAndLayers.cs:529): Argument 2: cannot convert from DiagramType to ImportMode
        partial void BuildMainVisualAside(VHelper.VISSIMNetwork network, ViewOptions options, VHelper.VHelperFile file, bool suppressSelectionPathHighlights, ref System.Windows.Media.DrawingVisual result)
        {
            result = BuildMainVisualMoved(network, options, file, suppressSelectionPathHighlights);
        }

        public System.Windows.Media.DrawingVisual BuildMainVisualMoved(VHelper.VISSIMNetwork network, ViewOptions options, VHelper.VHelperFile file, bool suppressSelectionPathHighlights) {
            if (file == null) {
                throw new System.InvalidOperationException(ResourceStrings.GetString(752052897));
            }

            if (Builder() == null) {
                SetVisualBuilder(new VHelper.VISSIMVisualBuilder());
            }

            Builder().SuppressSelectionPathHighlights = suppressSelectionPathHighlights;
            Builder().CreateMainVisual(network, options, file, null, null, null, null);
            this.RebuildLegend(network);
            return Builder().MainVisual;
        }

        // RebuildLegend (NetworkMapView.LayoutAndLayers.cs:544): VISSIMVisualBuilder.LinkLegendItem stands nowhere; AppState.fae: an obfuscated member of another version of the type, several members could be it and nothing tells which; Resources stands nowhere; VISSIMVisualBuilder.abyw: an obfuscated member of another version of the type, several members could be it and nothing tells which; RunRecord.ProblemClass stands nowhere; ResourceExtensions stands nowhere; tx stands nowhere; VISSIMVisualBuilder.acsh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void RebuildLegendAside(VHelper.VISSIMNetwork network)
        {
            RebuildLegendMoved(network);
        }

        internal void RebuildLegendMoved(VHelper.VISSIMNetwork network) {
            List<VHelper.VISSIMVisualBuilder.LinkLegendItem> distinctClasses = AppState.fae && network != null
                ? network.RunErrorMessages
                    .Where(message => message != null)
                    .Select(message => new VHelper.VISSIMVisualBuilder.LinkLegendItem(
                        VHelper.VISSIMVisualBuilder.abyw.TryGetValue(message.ProblemClass, out var colorKey) ? colorKey : VHelper.Properties.Resources.Quill_Other,
                        ResourceExtensions.ToResourceString(Enum.Parse(typeof(tx), message.ProblemClass, true))))
                    .Where(item => item != null)
                    .GroupBy(item => item.acui)
                    .Select(group => group.First())
                    .OrderBy(classes => classes.acui)
                    .ToList()
                : new List<VHelper.VISSIMVisualBuilder.LinkLegendItem>();
            RouteInfoPanel.Children.Clear();
            foreach (VHelper.VISSIMVisualBuilder.LinkLegendItem classes in distinctClasses) {
                DrawingGroup glyph = new DrawingGroup();
                using (var context = glyph.Open())
                {
                    Pen pen = new Pen(new System.Windows.Media.SolidColorBrush(classes.acum), .8);
                    VHelper.VISSIMVisualBuilder.acsh(context, classes.acuk, new System.Windows.Point(8, 8), 5.5, new System.Windows.Media.SolidColorBrush(classes.acul), pen, true);
                }
                StackPanel row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
                row.Children.Add(new Image { Source = new DrawingImage(glyph), Width = 14, Height = 14, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center });
                row.Children.Add(new TextBlock { Text = classes.acun, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 31, 31)), VerticalAlignment = System.Windows.VerticalAlignment.Center });
                RouteInfoPanel.Children.Add(row);
            }
            RouteInfoBorder.Visibility = distinctClasses.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class DescriptorContext
        {
        // ParkingLotRoute (NetworkMapView.ParkingAndCounterLoaders.cs:33): NetworkEditor.aenw: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.aeon: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void ParkingLotRouteAside(VISSIMLinkConnector connector, int lane, double position, double offset, ref ConnectorBundle result)
        {
            result = ParkingLotRouteMoved(connector, lane, position, offset);
        }

            internal ConnectorBundle ParkingLotRouteMoved(VISSIMLinkConnector connector, int lane, double position, double offset)
            {
                SimulationService.ParkingLotData record = Engine.aenw(connector.ID, lane, position, offset);
                double x = record.position;
                double y = record.length;
                SimulationService.ParkingLotData item = record;
                Func<SimulationService.ParkingLotData, LayerData> commit = Engine.aeon;
                Func<SimulationService.ParkingLotData, object, SimulationService.ParkingLotData> filter;
                if (Owner.GetParkingLotMapper() != null)
                {
                    filter = ParkingLotFilter ?? (ParkingLotFilter = ApplyParkingLotFilter);
                }
                else
                {
                    filter = null;
                }

                {
                    return CreateConnectorBundle(x, y, item, commit, filter);
                }
            }

        // CreateParkingLotLoader (NetworkMapView.ParkingAndCounterLoaders.cs:61): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CreateParkingLotLoaderAside(long id, ref Func<System.Tuple<LayerData, long>> result)
        {
            result = CreateParkingLotLoaderMoved(id);
        }

            internal Func<System.Tuple<LayerData, long>> CreateParkingLotLoaderMoved(long id)
            {
                ParkingLotCaptureScope scope = new ParkingLotCaptureScope();
                scope.Context = this;
                scope.Id = id;
                return ((Owner.GetParkingLotMapper() == null || !Network.ParkingLots.TryGetValue(scope.Id, out scope.ParkingLot)) ? null : CreateProjection(Engine.mqh(scope.ParkingLot), new Func<SimulationService.ParkingLotData, SimulationService.ParkingLotData>(scope.MapRecord), new Func<SimulationService.ParkingLotData, LayerData>(scope.Commit), DelegateCache.ParkingLotKey ?? (DelegateCache.ParkingLotKey = new Func<SimulationService.ParkingLotData, long>(DelegateCache.Instance.Map))));
            }
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class VehicleAttributeBinder
        {
        // Commit (NetworkMapView.ParkingAndCounterLoaders.cs:181): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(NetworkEditor.VehicleAttributeData record, ref LayerData result)
        {
            result = CommitMoved(record);
        }

            internal LayerData CommitMoved(NetworkEditor.VehicleAttributeData record)
            {
                return Context.Engine.mqh(LinkId, record);
            }
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class ControlBinder
        {
        // Commit (NetworkMapView.ParkingAndCounterLoaders.cs:302): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(NetworkEditor.SignalHeadData record, ref LayerData result)
        {
            result = CommitMoved(record);
        }

            internal LayerData CommitMoved(NetworkEditor.SignalHeadData record)
            {
                return Context.Engine.mqh(Id, record);
            }
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class EditNodeState
        {
        // UpdateSelection (NetworkMapView.ParkingAndCounterLoaders.cs:332): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which; NetworkEditor.RouteOptions.nxm: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void UpdateSelectionAside()
        {
            UpdateSelectionMoved();
        }

            internal void UpdateSelectionMoved()
            {
                NetworkEditor.RouteOptions shape = Owner.GetNodeFactory().Invoke(Shape, Item);
                LayerData result;
                if (shape == null) return;
                result = Service.mqh(Id, shape);
                if (result.IsValid())
                {
                    Owner.SetSelectedNodeId(shape.nxm);
                    Owner.PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
                }
                else if (result.GetMessage() != ResourceStrings.GetString(752343727))
                {
                    Owner.PublishMessage(result.GetMessage());
                }
            }
        }
    }

    public sealed partial class NetworkMapView
    {
         partial class ParkingLotCaptureScope
        {
        // Commit (NetworkMapView.ParkingAndCounterLoaders.cs:520): NetworkEditor.mqh: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void CommitAside(SimulationService.ParkingLotData record, ref LayerData result)
        {
            result = CommitMoved(record);
        }

            internal LayerData CommitMoved(SimulationService.ParkingLotData record)
            {
                return Context.Engine.mqh(Id, record);
            }
        }
    }

    public sealed partial class NetworkMapView
    {
        // GetFromLabel (NetworkMapView.xaml.cs:556): NetworkEditor.aelx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void GetFromLabelAside(ref string result)
        {
            result = GetFromLabelMoved();
        }

		internal string GetFromLabelMoved()
		{
			return IsSaveEnabled() ? mapEngine.aelx().adqi() : null;
		}

        // GetToLabel (NetworkMapView.xaml.cs:561): NetworkEditor.aelx: an obfuscated member of another version of the type, several members could be it and nothing tells which
        partial void GetToLabelAside(ref string result)
        {
            result = GetToLabelMoved();
        }

		internal string GetToLabelMoved()
		{
			return IsUndoEnabled() ? mapEngine.aelx().adqm() : null;
		}

        // IsSaveEnabled (NetworkMapView.PolygonsAndRouteDecisions.cs:471): NetworkEditor.GetHistory stands nowhere
        partial void IsSaveEnabledAside(ref bool result)
        {
            result = IsSaveEnabledMoved();
        }

		internal bool IsSaveEnabledMoved()
		{
			if (mapEngine != null && mapEngine.GetNetwork() == CurrentNetwork())
			{
				return mapEngine.GetHistory().IsSaveEnabled();
			}
			return false;
		}

        // RemoveLastLink (NetworkMapView.PolygonsAndRouteDecisions.cs:795): NetworkEditor.ReplaceRoute stands nowhere
        partial void RemoveLastLinkAside()
        {
            RemoveLastLinkMoved();
        }

		private void RemoveLastLinkMoved()
		{
			ConnectorHolder holder = new ConnectorHolder();
			if (!TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd end) || end == null)
			{
				return;
			}
			List<ConnectorItem> list = GetCachedPaths(decision.ID, end.ID);
			if (list.Count == 0)
			{
				PublishMessage(ResourceStrings.Get(752033989));
				return;
			}
			holder.Connector = list[list.Count - 1];
			List<ConnectorItem> remaining = list.Take(list.Count - 1).ToList();
			ActionResult actionResult = null;
			if (TryGetRouteDistance(decision, end, holder.Connector, out double distance))
			{
				ConnectorSelection selection = ClassifyConnectors(decision, end, distance);
				List<ConnectorItem> candidates = selection.Candidates.Where(holder.IsCandidate).ToList();
				actionResult = GetRouteNetwork().ReplaceRoute(decision.ID, end.ID, selection.First, selection.Second, candidates, end.EndLinkID, end.EndDistance, null);
			}
			cachedPaths[Tuple.Create(decision.ID, end.ID)] = remaining;
			PublishMessage((actionResult != null && actionResult.IsSuccess()) ? actionResult.GetMessage() : ResourceStrings.Get(752033821));
			RefreshOverlay();
		}

        // AddDecisionAt (NetworkMapView.PolygonsAndRouteDecisions.cs:870): NetworkEditor.AddDecision stands nowhere
        partial void AddDecisionAtAside(Point point)
        {
            AddDecisionAtMoved(point);
        }

		internal void AddDecisionAtMoved(Point point)
		{
			EditedItemsProvider network = GetRouteNetwork();
			LanePosition result = FindLinkConnector(point, true);
			if (network == null || result.IsEmpty())
			{
				PublishMessage(ResourceStrings.Get(752034194));
				return;
			}
			ActionResult actionResult = network.AddDecision(result.GetLink().ID, result.Distance);
			if (actionResult.IsSuccess())
			{
				BeginEditMode(EditMode2.RouteDecisions);
				SelectRoute(((RoutingDecision)actionResult.GetValue()).ID, 0L);
				PublishMessage(actionResult.GetMessage() + ResourceStrings.Get(752034263));
			}
			else
			{
				PublishMessage(actionResult.GetMessage());
			}
		}

        // ShowRouteInfo (NetworkMapView.PolygonsAndRouteDecisions.cs:903): NetworkEditor.DescribeRoutes stands nowhere
        partial void ShowRouteInfoAside()
        {
            ShowRouteInfoMoved();
        }

		internal void ShowRouteInfoMoved()
		{
			if (GetRouteNetwork() != null)
			{
				PublishMessage(GetRouteNetwork().DescribeRoutes().GetMessage());
			}
		}

        // ShowRouteDecisionInfo (NetworkMapView.PolygonsAndRouteDecisions.cs:911): NetworkEditor.DescribeDecisions stands nowhere
        partial void ShowRouteDecisionInfoAside()
        {
            ShowRouteDecisionInfoMoved();
        }

		internal void ShowRouteDecisionInfoMoved()
		{
			if (GetRouteNetwork() != null)
			{
				PublishMessage(GetRouteNetwork().DescribeDecisions().GetMessage());
			}
		}
    }

}
