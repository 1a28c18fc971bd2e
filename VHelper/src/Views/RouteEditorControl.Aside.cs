/*
 * Moved aside unchanged from the route editor control's parts (out of the build): pieces that call
 * members which stand nowhere, or members of another version of a type where several members fit
 * and nothing tells which. Each piece says why; where the rest of the control calls a piece, a
 * partial-method stand-in is declared in RouteEditorControl.StandIns.cs (so the call does nothing
 * until the piece can be built).
 */
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl.Caching;
using MapControl.UiTools;
using MapControl;
using MatrixLib;
using Microsoft.Win32;
using Newtonsoft.Json;
using QuickGraph;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows;
using System;
using VHelper.Properties;
using VHelper;

namespace Views
{
public sealed partial class RouteEditorControl
{
    // Moved aside: the placing and properties lookups of these six layers (LayerFactoryContext.PlaceSignalHead,
    // LookupSignalHead ... PlaceParkingLot, LookupParkingLot) are lost: each goes through a record (SignalHeadSettings,
    // ConnectorData, TravelTimeSample, VehicleAttributeData, SignalHeadData, ParkingLotData) whose fields fit several
    // model fields, and NetworkEditor.Apply/Create/ToRecord for them stand nowhere. The cases stand unchanged below.
    partial void BuildRecordLayer(SignalTargetKind a, LayerFactoryContext context, ref ConflictAreaOverlay result)
    {
        result = BuildRecordLayerCases(a, context);
    }

    private ConflictAreaOverlay BuildRecordLayerCases(SignalTargetKind a, LayerFactoryContext context)
    {
        switch (a)
        {
        case SignalTargetKind.SignalHeads:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushB ?? (DelegateCache.DefaultBrushB = new Func<Brush>(DelegateCache.Instance.GetSignalHeadBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetSignalHeadItems),
                awhFactory = new Func<long, ValidationResult>(context.RemoveSignalHead),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveSignalHead),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceSignalHead),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupSignalHead)
            };
        case SignalTargetKind.DesiredSpeedDecisions:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushC ?? (DelegateCache.DefaultBrushC = new Func<Brush>(DelegateCache.Instance.GetDesiredSpeedBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetDesiredSpeedItems),
                awhFactory = new Func<long, ValidationResult>(context.RemoveDesiredSpeed),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveDesiredSpeedDecision),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceDesiredSpeed),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupDesiredSpeed)
            };
        case SignalTargetKind.ReducedSpeedAreas:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushD ?? (DelegateCache.DefaultBrushD = new Func<Brush>(DelegateCache.Instance.GetReducedSpeedBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetReducedSpeedAreaItems),
                awhFactory = new Func<long, ValidationResult>(context.RemoveReducedSpeedArea),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveReducedSpeedArea),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceReducedSpeedArea),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupReducedSpeedArea)
            };
        case SignalTargetKind.VehicleAttributeDecisions:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushE ?? (DelegateCache.DefaultBrushE = new Func<Brush>(DelegateCache.Instance.GetVehicleAttributeBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetVehicleAttributeItems),
                awhFactory = new Func<long, ValidationResult>(context.RemoveVehicleAttribute),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveVehicleAttributeDecision),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceVehicleAttribute),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupVehicleAttribute)
            };
        case SignalTargetKind.PavementMarkings:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushF ?? (DelegateCache.DefaultBrushF = new Func<Brush>(DelegateCache.Instance.GetPavementMarkingBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetPavementMarkingItems),
                awhFactory = new Func<long, ValidationResult>(context.RemovePavementMarking),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MovePavementMarking),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlacePavementMarking),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupPavementMarking)
            };
        case SignalTargetKind.ParkingLots:
            return new ConflictAreaOverlay
            {
                brushFactory = DelegateCache.DefaultBrushH ?? (DelegateCache.DefaultBrushH = new Func<Brush>(DelegateCache.Instance.GetParkingLotBrush)),
                itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetParkingLotItems),
                awhFactory = new Func<long, ValidationResult>(context.RemoveParkingLot),
                positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveParkingLot),
                zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceParkingLot),
                awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupParkingLot)
            };
        default:
            return null;
        }
    }

    // Moved aside: deleting a conflict area: NetworkEditor.ifw(ids, ConflictFilter) stands nowhere, nor does the filter
    partial void DeleteSelectedConflictArea()
    {
                                // The selected id is passed as a one-element array with the ModifyRoad
                                // filter.
                                var mwResult = this.GetNetwork().ifw(new long[1] { this.conflictAreaId }, NetworkEditor.ConflictFilter.ModifyRoad);
                                // The message is chosen in three ways. A valid result gives its own
                                // message with a suffix. A warning gives a text built around the
                                // selected id. Anything else gives the result's message unchanged.
                                this.RaiseMessage(mwResult.IsValid() ? mwResult.GetMessage() + RuntimeGuard.Lookup(1924201902) : (mwResult.IsWarning() ? (RuntimeGuard.Lookup(1924201591) + this.conflictAreaId.ToString() + RuntimeGuard.Lookup(1924201570)) : mwResult.GetMessage()));
    }

    // Moved aside: the link deletion preview (NetworkEditor.apzj, ValidationReport.jwl) and its apply (ApplyLinkPath) stand nowhere
    partial void SetItemsAside(System.Collections.Generic.IEnumerable<long>? linkIds)
    {
        var pathBuilder = new RoutePathBuilder { Network = GetNetwork() };
        if (pathBuilder.Network == null)
            return;
        this.CloseDetails();
        pathBuilder.LinkIds = (linkIds ?? Enumerable.Empty<long>()).ToList<long>();
        var operation = pathBuilder.Network.apzj((IEnumerable<long>)pathBuilder.LinkIds);
        Func<ValidationResult> applyOperation = new Func<ValidationResult>(pathBuilder.Build);
        if (this.GetNetwork2().SavesAsInp || operation.activeLinkIds.Count == 0 || operation.jwl())
            this.RunOperation(applyOperation);
        else
            this.ShowDetails(operation, applyOperation);
    }

    // Moved aside: lane conflicts: NetworkEditor.ifw(IDictionary) and ApplyLaneConflicts stand nowhere; nothing calls it
    /// <summary>
    /// The outer dictionary is copied into a new Dictionary, but the lane lists inside it are
    /// still the caller's objects. The edit is applied at once when jme is set or the report
    /// jmc is not valid. Only a valid report with no jme is shown for confirmation. As with
    /// SetItems, any earlier pending report is closed first.
    /// </summary>
    internal void SubmitConflictLanes(
      System.Collections.Generic.IDictionary<long, System.Collections.Generic.IList<int>>? linkLanes)
    {
        var conflictRequest = new ConflictRequest { Network = GetNetwork() };
        if (conflictRequest.Network == null)
            return;
        this.CloseDetails();
        conflictRequest.LinkLanes = new System.Collections.Generic.Dictionary<long, System.Collections.Generic.IList<int>>(linkLanes ?? (System.Collections.Generic.IDictionary<long, System.Collections.Generic.IList<int>>)new System.Collections.Generic.Dictionary<long, System.Collections.Generic.IList<int>>());
        var mwResult = conflictRequest.Network.ifw((System.Collections.Generic.IDictionary<long, System.Collections.Generic.IList<int>>)conflictRequest.LinkLanes);
        Func<ValidationResult> applyMapEdit = new Func<ValidationResult>(conflictRequest.Build);
        if (mwResult.jme != null || !mwResult.jmc.isValid)
            this.RunOperation(applyMapEdit);
        else
            this.ShowDetails(mwResult.jmc, applyMapEdit);
    }

    // Moved aside: VISSIMNetwork.avlu and its zpp stand nowhere
    partial void MarkStartPointSet()
    {
                GetNetwork2().avlu().zpp(NetworkFeature.StartPointSet);
    }

    // Moved aside: creating a link: NetworkEditor.ifw(link, distance, point, link, distance, point, vias), ifw(points, link, RoadSegmentData) and ifw(points, link) stand nowhere
    /// <summary>
    /// When both ends lie on existing links, the link is built between those two positions.
    /// Otherwise the end point is appended and the link is built from the free vertex list.
    /// </summary>
    partial void CreateLinkFromPoints(
      System.Collections.Generic.List<System.Windows.Point> points,
      PolylinePosition start,
      PolylinePosition end,
      System.Windows.Point endPoint)
    {
        var textViewPreviewMarker = new PointInsertion
        {
            Owner = this,
            Points = points,
            Converter = GetNetwork()
        };
        if (!start.IsNull() && !end.IsNull())
        {
            // Points[0] is the press point and is passed separately; Skip(1) leaves the
            // clicked intermediate vertices, and endPoint is passed on its own.
            this.ReportLinkResult(textViewPreviewMarker.Converter.ifw(start.GetPolyline().ID, start.Distance, textViewPreviewMarker.Points[0], end.GetPolyline().ID, end.Distance, endPoint, (System.Collections.Generic.IList<System.Windows.Point>)new System.Collections.Generic.List<System.Windows.Point>(System.Linq.Enumerable.Skip<System.Windows.Point>((System.Collections.Generic.IEnumerable<System.Windows.Point>)textViewPreviewMarker.Points, 1))));
        }
        else
        {
            textViewPreviewMarker.Points.Add(endPoint);
            var roadId = this.hitTester.GetTicks();
            // The id from hitTester.GetTicks() is passed on only when the network confirms it
            // is a link; otherwise 0 is used.
            textViewPreviewMarker.LinkId = this.GetNetwork2().IsLink(roadId) ? roadId : 0L;
            if (this.GetLinkBuilder() == null)
            {
                this.ReportLinkResult(textViewPreviewMarker.Converter.ifw((System.Collections.Generic.IList<System.Windows.Point>)textViewPreviewMarker.Points, textViewPreviewMarker.LinkId, (NetworkEditor.RoadSegmentData?)null));
            }
            else
            {
                textViewPreviewMarker.Request = textViewPreviewMarker.Converter.ifw((System.Collections.Generic.IList<System.Windows.Point>)textViewPreviewMarker.Points, textViewPreviewMarker.LinkId);
                // The preview uses the request's laneWidths as lane widths. LoadSection is
                // queued on the dispatcher, so it runs after this input handler has returned.
                this.editState.vertices = textViewPreviewMarker.Points;
                this.editState.weights = textViewPreviewMarker.Request.laneWidths;
                this.RefreshView();
                this.Dispatcher.BeginInvoke((System.Delegate)new System.Action(textViewPreviewMarker.LoadSection));
            }
        }
    }

    // Moved aside: closure of SetItems (aside)
    /// <summary>
    /// Holds the editor and a sequence of link ids. Build only forwards that sequence to
    /// ApplyLinkPath, so both fields must be set before it is called.
    /// </summary>
    private sealed class RoutePathBuilder
    {
    	public NetworkEditor Network;

    	public List<long> LinkIds;

    	internal ValidationResult Build()
    	{
    		return Network.ApplyLinkPath((IEnumerable<long>)LinkIds);
    	}
    }

    // Moved aside: closure of the desired speed layer lookup (lost): NetworkEditor.Apply(id, ConnectorData) stands nowhere
    /// <summary>
    /// Works in two steps: ApplyRouteFilter passes connector data through the owner's link
    /// mapper together with the stored Route, then PlanRoute applies the result to the editor
    /// under VehicleId.
    /// </summary>
    private sealed class RoutePlanner
    {
    	public LaneSpeedRecord Route;

    	public long VehicleId;

    	public LayerFactoryContext Context;

    	internal NetworkEditor.ConnectorData ApplyRouteFilter(NetworkEditor.ConnectorData a)
    	{
    		return Context.Owner.GetLinkMapper()(a, Route);
    	}

    	internal ValidationResult PlanRoute(NetworkEditor.ConnectorData a)
    	{
    		return Context.Editor.Apply(VehicleId, a);
    	}
    }

    // Moved aside: closure of CreateLinkFromPoints (aside)
    private sealed class PointInsertion
    {
    	public RouteEditorControl Owner;

    	public NetworkEditor.RoadSegmentData Request;

    	public NetworkEditor Converter;

    	public List<Point> Points;

    	public long LinkId;

    	public Action<IList<float>> ProgressCallback;

    	/// <summary>
    	/// Same pattern as the other loaders, except that it passes a progress callback and
    	/// clears editState.vertices (the drawn points the preview shows) rather than a field on the owner.
    	/// </summary>
    	internal void LoadSection()
    	{
    		NetworkEditor.RoadSegmentData val;
    		try
    		{
    			// The ?? assignment creates the OnProgress delegate only once and caches it,
    			// so repeated calls pass the same callback instance.
    			val = Owner.GetLinkBuilder()(Request, ProgressCallback ?? (ProgressCallback = new Action<IList<float>>(OnProgress)));
    		}
    		finally
    		{
    			Owner.editState.vertices = null;
    			Owner.RefreshView();
    		}
    		if (val == null)
    		{
    			Owner.RaiseMessage(RuntimeGuard.Lookup(1924201332));
    		}
    		else
    		{
    			Owner.ReportLinkResult(Converter.ifw(Points, LinkId, val));
    		}
    	}

    	/// <summary>
    	/// Each progress report replaces the stored list and refreshes the view at once. The
    	/// list is stored as passed, not merged with earlier reports.
    	/// </summary>
    	internal void OnProgress(IList<float> a)
    	{
    		Owner.editState.weights = a;
    		Owner.RefreshView();
    	}
    }

    // Moved aside: closure of SubmitConflictLanes (aside)
    private sealed class ConflictRequest
    {
    	public NetworkEditor Network;

    	public Dictionary<long, IList<int>> LinkLanes;

    	/// <summary>
    	/// LinkLanes maps each link id to its list of lane indices and is passed to
    	/// ApplyLaneConflicts unchanged.
    	/// </summary>
    	internal ValidationResult Build()
    	{
    		return Network.ApplyLaneConflicts((IDictionary<long, IList<int>>)LinkLanes);
    	}
    }

    // Moved aside: closure of the reduced speed area layer lookup (lost): NetworkEditor.Apply(id, TravelTimeSample) stands nowhere
    private sealed class SignalPlanner
    {
    	public LaneSegment Signal;

    	public long Id;

    	public LayerFactoryContext Context;

    	/// <summary>
    	/// Same two-step shape as RoutePlanner: the owner's detector mapper reshapes the sample
    	/// using Signal, then PlanSignal applies it under Id.
    	/// </summary>
    	internal NetworkEditor.TravelTimeSample ApplySignalFilter(NetworkEditor.TravelTimeSample a)
    	{
    		return Context.Owner.GetDetectorMapper()(a, Signal);
    	}

    	internal ValidationResult PlanSignal(NetworkEditor.TravelTimeSample a)
    	{
    		return Context.Editor.Apply(Id, a);
    	}
    }

    // Moved aside: closure of the vehicle attribute layer lookup (lost): NetworkEditor.Apply(id, VehicleAttributeData) stands nowhere
    private sealed class AttributeDecisionPlanner
    {
    	public VISSIMVehicleAttributeDecision Decision;

    	public long Id;

    	public LayerFactoryContext Context;

    	internal NetworkEditor.VehicleAttributeData ApplyAttributeFilter(NetworkEditor.VehicleAttributeData a)
    	{
    		// Same mapper-then-apply pattern as the other planners, here for a vehicle
    		// attribute decision.
    		return Context.Owner.GetVehicleAttributeMapper()(a, Decision);
    	}

    	internal ValidationResult PlanDecision(NetworkEditor.VehicleAttributeData a)
    	{
    		return Context.Editor.Apply(Id, a);
    	}
    }

    // Moved aside: the address search: LoadDataAsync (a look-up against an outside service) is lost
    /// <summary>
    /// Backs an async void handler. It awaits LoadDataAsync, and any exception goes to the
    /// async void builder, which raises it on the captured context instead of returning it to
    /// the caller.
    /// </summary>
    private sealed class AsyncSwitchHandler : IAsyncStateMachine
    {
    	public int State;

    	public AsyncVoidMethodBuilder Builder;

    	public object Sender;

    	public RoutedEventArgs EventArgs;

    	public RouteEditorControl Owner;

    	private TaskAwaiter pendingAwaiter;

    	void IAsyncStateMachine.MoveNext()
    	{
    		int num = State;
    		try
    		{
    			TaskAwaiter awaiter;
    			if (num != 0)
    			{
    				awaiter = Owner.LoadDataAsync().GetAwaiter();
    				if (!awaiter.IsCompleted)
    				{
    					State = (num = 0);
    					pendingAwaiter = awaiter;
    					AsyncSwitchHandler stateMachine = this;
    					Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    					return;
    				}
    			}
    			else
    			{
    				awaiter = pendingAwaiter;
    				pendingAwaiter = default(TaskAwaiter);
    				State = (num = -1);
    			}
    			// GetResult rethrows any failure from LoadDataAsync into the catch below.
    			awaiter.GetResult();
    		}
    		catch (Exception exception)
    		{
    			State = -2;
    			Builder.SetException(exception);
    			return;
    		}
    		State = -2;
    		Builder.SetResult();
    	}

    	[DebuggerHidden]
    	void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine a)
    	{
    	}
    }

    // Moved aside: DistanceThreshold.ToItem is lost and an INumberedItem carries no link, lane or position; nothing calls it
    /// <summary>
    /// The projection is lazy: items are converted only as the sequence is enumered, and every
    /// item shares the same threshold object.
    /// </summary>
    private static IEnumerable<RenderedItem> ProjectItems(RuleBase a, VHelper.VISSIMNetwork b, double? d)
    {
    	DistanceThreshold threshold = new DistanceThreshold();
    	threshold.Value = d;
    	return from item in a.GetItems(b)
    	select threshold.ToItem(item);
    }

    // Moved aside: closure of SubmitPath (aside)
    private sealed class RouteRequestContext
    {
    	public RouteEditorControl Owner;

    	public NetworkEditor.RouteOptions Request;

    	public NetworkEditor Builder;

    	public IList<Point> Points;

    	internal void Execute()
    	{
    		NetworkEditor.RouteOptions canProhibit;
    		try
    		{
    			canProhibit = Owner.GetSectionBuilder().Invoke(Request, null);
    		}
    		finally
    		{
    			Owner.pendingRequest = null;
    			Owner.RefreshView();
    		}
    		if (canProhibit == null)
    		{
    			Owner.RaiseMessage(LocalizedStrings.GetString(1924201385));
    		}
    		else
    		{
    			Owner.ReportSectionResult(Builder.BuildSection(Points, canProhibit));
    		}
    	}
    }

    // Moved aside: moving a link vertex: NetworkEditor.OnNetworkChanged(link, index, index) and (link, index, point) stand nowhere (the name collides with the editor's event handler)
    partial void CommitVertexMove(bool moved, LinkModel link, int selectedIndex, int hoverIndex, System.Windows.Point anchor)
    {
                    if (moved && link != null && GetNetwork() != null)
                    {
                        RaiseMessage(((hoverIndex >= 0) ? GetNetwork().OnNetworkChanged(link.ID, selectedIndex, hoverIndex) : GetNetwork().OnNetworkChanged(link.ID, selectedIndex, anchor)).GetMessage());
                    }
    }

    // Moved aside: moving a link: NetworkEditor.OnNetworkChanged(link, offset) stands nowhere
    partial void CommitLinkMove(bool moved, LinkModel link, Vector offset)
    {
        if (moved && link != null && GetNetwork() != null)
        {
            ValidationResult result = GetNetwork().OnNetworkChanged(link.ID, offset);
            RaiseMessage(result.IsValid() ? (result.GetMessage() + LocalizedStrings.GetString(1924430770)) : result.GetMessage());
        }
    }

    // Moved aside: the lane dialog: NetworkEditor.OnNetworkChanged(link, distance, out message) and its apply stand nowhere
    partial void OpenLinkEditorAside(LinkGeometry link, System.Windows.Point position)
    {
        if (link == null || GetNetwork() == null || GetNetwork2() == null)
        {
            return;
        }
        double distance = (hitTester.TryMapToContent(position, out Point point) ? PolylinePosition.Project(link, point).Distance : (link.Length / 2.0));
        NetworkEditor.LaneGeometryMath geometry = GetNetwork().OnNetworkChanged(link.ID, distance, out string message);
        if (geometry == null)
        {
            RaiseMessage(message);
            return;
        }

        // The dialog gets the unit flag and the connector dictionary's ContainsKey as a
        // predicate for its entries.
        VolumeEditDialog dialog = new VolumeEditDialog(geometry, (GetNetwork2().ShortDistanceUnit == 1) ? 1 : 0, GetNetwork2().LinkConnectorsDict.ContainsKey);
        dialog.Owner = System.Windows.Window.GetWindow(this);
        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        // The dialog's values are applied, and the link is reselected only on success. The
        // message is reported either way.
        ValidationResult result = GetNetwork().OnNetworkChanged(link.ID, dialog.GetCurrentValue(), dialog.GetCount(), dialog.IsOverrideChecked());
        if (result.IsValid())
        {
            SelectFeatureById(link.ID);
        }

        RaiseMessage(result.GetMessage());
    }

    // Moved aside: adding a vertex: NetworkEditor.OnNetworkChanged(link, point) stands nowhere
    partial void ApplyAtLinkPoint(LinkModel link, System.Windows.Point point)
    {
        RaiseMessage(GetNetwork().OnNetworkChanged(link.ID, point).GetMessage());
    }

    // Moved aside: a node from an outline: NetworkEditor.apyu, ifw(points, RouteOptions) and BuildSection stand nowhere, and RouteOptions fits several node fields
    partial void SubmitPathAside(IList<Point> a)
    {
      RouteRequestContext context = new RouteRequestContext();
      context.Owner = this;
      context.Points = a;
      context.Builder = this.GetNetwork();
      if (context.Builder == null)
        return;
      if (this.GetNetwork2().SavesAsInp)
      {
        this.RaiseMessage(LocalizedStrings.GetString(1924283896));
      }
      else
      {
        this.SelectNodes();
        context.Request = context.Builder.apyu();
        if (this.GetSectionBuilder() == null)
        {
          this.ReportSectionResult(context.Builder.ifw(context.Points, context.Request));
        }
        else
        {
          this.polygonPoints = context.Points.ToList<Point>();
          this.RefreshView();
          this.Dispatcher.BeginInvoke((Delegate) new Action(context.Execute), Array.Empty<object>());
        }
      }
    }

    // Moved aside: a node's options: NetworkEditor.ifw(Intersection) and Apply(id, RouteOptions) stand nowhere, and RouteOptions fits several node fields
    partial void RefreshNodeAside(long a)
    {
      DetectorApplier applier = new DetectorApplier();
      applier.view = this;
      applier.linkId = a;
      applier.host = this.GetNetwork();
      // Returns silently unless a network, a section builder and a node with id a in Nodes all
      // exist; only applying the request is deferred.
      if (applier.host == null || this.GetSectionBuilder() == null || this.GetNetwork2() == null || !this.GetNetwork2().Nodes.TryGetValue(applier.linkId, out applier.detector))
        return;
      applier.request = applier.host.ifw(applier.detector);
      this.Dispatcher.BeginInvoke((Delegate) new Action(applier.ApplyDetector), Array.Empty<object>());
    }

    // Moved aside: NetworkEditor.TravelRouteData.Color stands nowhere
    partial void ReadTravelRouteColor(NetworkEditor.TravelRouteData travelRoute, ref string color)
    {
    			color = travelRoute.Color;
    }

    // Moved aside: AlignmentMode.Model stands nowhere; nothing calls it
    internal AlignmentMode GetCurrentMode()
    {
    	if (!IsRoutingEditing())
    	{
    		return AlignmentMode.Model;
    	}
    	return AlignmentMode.Routings;
    }

    // Moved aside: NetworkEditor.UpdateRoute (eight arguments) stands nowhere
    partial void RebuildRouteWithout(VehicleInput2 decision, RouteChoice route, SegmentPoint last, ref ValidationResult result)
    {
        if (TryLocateOnRoute2(decision, route, last, out var distance))
        {
            LaneLayer layer = ClassifyRoutes(decision, route, distance);
            result = GetNetwork().UpdateRoute(decision.ID, route.ID, layer.startLane, layer.endLane, layer.rightLanes.Where((SegmentPoint A) => A != last).ToList(), route.EndLinkID, route.EndDistance, null);
        }
    }

    // Moved aside: closure of the parking lot layer lookup (lost): NetworkEditor.Apply(id, ParkingLotData) stands nowhere
    private sealed class ParkingLotContext
    {
    	public VISSIMParkingLot parkingLot;

    	public long linkId;

    	public LayerFactoryContext host;

    	/// <summary>
    	/// Maps the edit data through the owner's parking-lot mapper, paired with the captured
    	/// lot.
    	/// </summary>
    	internal NetworkEditor.ParkingLotData ApplyParkingLotFilter(NetworkEditor.ParkingLotData a)
    	{
    		return host.Owner.GetParkingLotMapper().Invoke(a, parkingLot);
    	}

    	/// <summary>
    	/// Applies the data to the captured link id through the host's editor.
    	/// </summary>
    	internal RoutePlanResult ComputeParkingSnapshot(NetworkEditor.ParkingLotData a)
    	{
    		return host.Editor.Apply(linkId, a);
    	}
    }

    // Moved aside: closure of RefreshNode (aside)
    private sealed class DetectorApplier
    {
    	public RouteEditorControl view;

    	public NetworkEditor.RouteOptions request;

    	public Intersection detector;

    	public NetworkEditor host;

    	public long linkId;

    	/// <summary>
    	/// Same pattern as the priority-rule applier. A valid result stores the new id through
    	/// SetNodeId and shows the message with the localized suffix. A non-warning failure
    	/// shows only the message, and a null section result is ignored.
    	/// </summary>
    	internal void ApplyDetector()
    	{
    		NetworkEditor.RouteOptions data = view.GetSectionBuilder().Invoke(request, detector);
    		bool flag = data == null;
    		if (!flag)
    		{
    			RoutePlanResult result = host.Apply(linkId, data);
    			bool flag2 = result.IsValid();
    			if (flag2)
    			{
    				view.SetNodeId(data.id);
    				view.RaiseMessage(result.GetMessage() + LocalizedStrings.GetString(1924430770));
    			}
    			else
    			{
    				bool flag3 = !result.IsWarning();
    				if (flag3)
    				{
    					view.RaiseMessage(result.GetMessage());
    				}
    			}
    		}
    	}
    }

    // Moved aside: closure of the pavement marking layer lookup (lost): NetworkEditor.Apply(id, SignalHeadData) stands nowhere
    private sealed class TrafficSignalContext
    {
    	public LaneInfo signal;

    	public long linkId;

    	public LayerFactoryContext host;

    	internal NetworkEditor.SignalHeadData ApplySignalFilter(NetworkEditor.SignalHeadData a)
    	{
    		// Maps the signal data through the owner's connector mapper, paired with the
    		// captured lane info.
    		return host.Owner.GetConnectorMapper().Invoke(a, signal);
    	}

    	internal RoutePlanResult ComputeSignalSnapshot(NetworkEditor.SignalHeadData a)
    	{
    		return host.Editor.Apply(linkId, a);
    	}
    }

    // Moved aside: closure of the signal head layer lookup (lost): NetworkEditor.Apply(id, SignalHeadSettings) stands nowhere
    private sealed class SignalHeadContext
    {
    	public VISSIMSignalHead signalHead;

    	public long linkId;

    	public LayerFactoryContext host;

    	internal NetworkEditor.SignalHeadSettings ApplySignalHeadFilter(NetworkEditor.SignalHeadSettings a)
    	{
    		// Maps the settings through the owner's signal-head mapper, paired with the
    		// captured head.
    		return host.Owner.GetSignalHeadMapper().Invoke(a, signalHead);
    	}

    	internal RoutePlanResult ComputeSignalHeadSnapshot(NetworkEditor.SignalHeadSettings a)
    	{
    		return host.Editor.Apply(linkId, a);
    	}
    }

    // Moved aside: NetworkEditor.PlaceConnector stands nowhere; nothing calls it
    private sealed class ConnectorPositionFinder
    {
    	public RoadElement link;

    	public int lane;

    	public double offset;

    	public LayerFactoryContext host;

    	internal RoutePlanResult FindPosition()
    	{
    		// Places a connector on the captured link at the given lane and offset. link must
    		// be non-null.
    		return this.host.Editor.PlaceConnector(this.link.ID, this.lane, this.offset);
    	}
    }

    // Moved aside: the address search: LoadDataAsync (a look-up against an outside service) is lost
    private sealed class KeyDownStateMachine : IAsyncStateMachine
    {
    	/// <summary>
    	/// Tracks the Enter-key load. Any state other than 0 means a fresh start, 0 means it is
    	/// waiting on the load, -1 means it resumed, and -2 means it is done.
    	/// </summary>
    	public int state;

    	public AsyncVoidMethodBuilder builder;

    	public object sender;

    	public KeyEventArgs keyArgs;

    	public RouteEditorControl host;

    	private TaskAwaiter awaiter;

    	void IAsyncStateMachine.MoveNext()
    	{
    		int num = this.state;
    		try
    		{
    			bool flag = num != 0;
    			TaskAwaiter awaiter;
    			if (flag)
    			{
    				// Only Return starts a load. Any other key ends at once without marking
    				// the event handled.
    				bool flag2 = this.keyArgs.Key == Key.Return;
    				if (flag2)
    				{
    					// The key is marked handled before the await, so the flag is set while
    					// the handler is still on the stack.
    					this.keyArgs.Handled = true;
    					awaiter = this.host.LoadDataAsync().GetAwaiter();
    					bool isCompleted = awaiter.IsCompleted;
    					// If the load is still running, the awaiter is stored and state 0 is
    					// set. MoveNext is then entered again when the task completes.
    					if (!isCompleted)
    					{
    						this.state = (num = 0);
    						this.awaiter = awaiter;
    						KeyDownStateMachine stateMachine = this;
    						this.builder.AwaitUnsafeOnCompleted<TaskAwaiter, KeyDownStateMachine>(ref awaiter, ref stateMachine);
    						return;
    					}
    					awaiter.GetResult();
    				}
    			}
    			else
    			{
    				// On resumption the stored awaiter is taken and cleared. GetResult
    				// rethrows any exception from the load.
    				awaiter = this.awaiter;
    				this.awaiter = default(TaskAwaiter);
    				this.state = (num = -1);
    				awaiter.GetResult();
    			}
    		}
    		catch (System.Exception exception)
    		{
    			this.state = -2;
    			// For an async void builder, an exception set here is raised on the captured
    			// synchronization context rather than returned to a caller.
    			this.builder.SetException(exception);
    			return;
    		}
    		this.state = -2;
    		this.builder.SetResult();
    	}

    	[DebuggerHidden]
    	void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    	{
    	}
    }

    // Moved aside: NetworkStateTracker.atgx/athc and NetworkEditor.OnNetworkChanged(list) stand nowhere
    /// <summary>
    /// Validates the links touched by edits: ids from the edit tracker's two collections and
    /// from GetTouchedLinkIds are merged, duplicates are removed and ids failing HasRoad are
    /// dropped before the list goes to OnNetworkChanged.
    /// </summary>
    partial void UpdateConflictSelection()
    {
    	NetworkEditor editor = GetNetwork();
    	if (editor == null || GetNetwork2() == null)
    		return;

    	IEnumerable<long> linkIds = GetNetwork2().GetEditTracker().atgx().asos()
    		.Concat(GetNetwork2().GetEditTracker().athc())
    		.Concat(GetNetwork2().GetTouchedLinkIds())
    		.Distinct()
    		.Where(HasRoad);

    	// A null result means nothing is reported; a valid result gets a fixed looked-up
    	// suffix appended to its message, and an invalid one is reported as is.
    	ValidationResult result = editor.OnNetworkChanged(linkIds.ToList());
    	if (result != null)
    		RaiseMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage());
    }

    // Moved aside: NetworkEditor.OnNetworkChanged(area id) stands nowhere
    partial void ApplySelectedConflictArea(long areaId)
    {
    			ValidationResult result = GetNetwork().OnNetworkChanged(areaId);
    			RaiseMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage());
    }

    // Moved aside: DrawingToolState.MarkerPosition/IsCompleted: a member of another version of the type, with several members that fit and nothing telling which; nothing calls it
    /// <summary>Updates the info panel shown next to the mouse pointer.</summary>
    private void UpdateInfoPanel()
    {
        // When the active mode has filled the info panel itself (its UpdateDetails), the panel
        // is left exactly as that mode set it.
        bool skip = InfoBorder == null || (activeModeHandler?.UpdateDetails() ?? false);
        if (skip)
        {
            return;
        }

        // The boolean result is ignored; decision and route may each be null, which is why
        // every branch below tests them itself.
        TryResolveRoute(out RoutingDecision decision, out Route route);
        NetworkEditor editor = GetNetwork();
        string title = null;
        // Defaults to the hover position; only the junction-marker branch switches the panel's
        // link data to the marker position.
        LinkPosition position = editState.hoverElement;

        if (hoveredTarget is RoutingDecision && decision != null)
        {
            title = LocalizedStrings.GetString(1924520026) + decision.ID;
        }
        else if (hoveredTarget is VISSIMRouteEndMarker && decision != null && route != null)
        {
            // The extra trailing string is appended only when searchContext exists and has a
            // startLane; otherwise an empty string is concatenated.
            title = string.Concat(
                LocalizedStrings.GetString(1924192496),
                decision.ID.ToString(),
                LocalizedStrings.GetString(1924544803),
                route.ID.ToString(),
                searchContext != null && searchContext.startLane != null ? LocalizedStrings.GetString(1924192479) : string.Empty);
        }
        else if (hoveredTarget is JunctionMarker && decision != null && route != null)
        {
            title = string.Concat(
                LocalizedStrings.GetString(1924192317),
                decision.ID.ToString(),
                LocalizedStrings.GetString(1924544803),
                route.ID.ToString(),
                DescribeChoices(searchContext));
            // For junction markers the link type, ID and length rows describe the marker's
            // link, not the link under the pointer.
            position = editState.MarkerPosition;
        }
        else if (hoveredTarget == null && IsRoutingEditing())
        {
            // With nothing hovered during routing editing, the title depends only on whether a
            // decision could be resolved.
            title = decision != null
                ? LocalizedStrings.GetString(1924192285) + decision.ID
                : LocalizedStrings.GetString(1924192378);
        }

        // A hover case that matched no branch above leaves title null and hides the panel, as
        // does a missing editor, a null position or a selected vertex.
        if (title == null || editor == null || position.IsNull() || IsVertexSelected())
        {
            InfoBorder.Visibility = Visibility.Collapsed;
            return;
        }

        // Detail rows need an unfinished edit that has a route, a via position and a resolved
        // decision; all four must hold.
        bool showDetail = !editState.IsCompleted && editState.selection != null && !editState.startElement.IsNull() && decision != null;
        if (showDetail && !(hoveredTarget is JunctionMarker))
        {
            // Rebuilds the position at the via link and via distance with zero lateral offset,
            // so the type, ID and length rows below describe the via point instead of the
            // pointer.
            position = new LinkPosition(editState.startElement.GetPolyline(), editState.scale, 0d);
        }

        LinkTitleText.Text = title;
        // The type text is chosen only by whether the polyline is a SegmentProfile.
        LinkTypeText.Text = position.GetPolyline() is SegmentProfile
            ? LocalizedStrings.GetString(1924186411)
            : LocalizedStrings.GetString(1924186426);

        RoadElement road = position.GetPolyline();
        // With a non-blank name the text is the ID, a separator and the name; otherwise just
        // the ID, both in the current culture.
        CountText.Text = !string.IsNullOrWhiteSpace(road.Name)
            ? road.ID.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924562068) + road.Name
            : road.ID.ToString(CultureInfo.CurrentCulture);

        LinkLabelText.Text = LocalizedStrings.GetString(1924403429);
        LinkLengthText.Text = editor.FormatDistance(position.Distance);
        DetailTitleText.Text = LocalizedStrings.GetString(1924192351);

        // Both detail rows share one visibility, so text left over from an earlier detailed
        // hover stays hidden when showDetail is false.
        Visibility detailVisibility = showDetail ? Visibility.Visible : Visibility.Collapsed;
        DetailTitleText.Visibility = detailVisibility;
        DetailValueText.Visibility = detailVisibility;

        if (showDetail)
        {
            // The distance along the route is computed from the decision ID, the edited route,
            // the via link's ID and the via distance, then formatted by the editor.
            DetailValueText.Text = editor.FormatRouteDistance(
                editor.ComputeRouteDistance(decision.ID, editState.selection, editState.startElement.GetPolyline().ID, editState.scale));
        }

        InfoBorder.Visibility = Visibility.Visible;
        // Positioning runs after the text and visibility are set so the measure pass inside
        // sees the final content size.
        PositionInfoPanel();
    }

    // Moved aside: the element layerMenuPanel stands nowhere in the page (several panels could be it)
    partial void CollapseLayerMenuPanel()
    {
        layerMenuPanel.Visibility = Visibility.Collapsed;
    }

    // Moved aside: the element searchPanel stands nowhere in the page (searchBorder, resultsScroller ...)
    partial void CollapseSearchPanel()
    {
        searchPanel.Visibility = Visibility.Collapsed;
    }

    // Moved aside: NetworkEditor.AddVehicleInput stands nowhere (an input needs its time intervals and volumes)
    partial void AddVehicleInputAt(NetworkEditor network, PolylinePosition position)
    {
                    var vehicleInput = network.AddVehicleInput(position.GetPolyline().ID);
                    if (vehicleInput.IsValid())
                    {
                        // On success the payload is the new input's id and is cast straight to long.
                        this.SetSelectedMeasurement((long)vehicleInput.GetPayload());
                    }
                    this.RaiseMessage(vehicleInput.GetMessage());
    }

    // Moved aside: RunRecord.Status and BehaviorChangeLegendVisualHelper stand nowhere
    partial void UpdateLegendAside(VISSIMNetwork network)
    {
        // Only errors with status 2 are listed, and only in debug mode; entries are
        // deduplicated by key, keeping the first per key, and sorted by key. Outside debug
        // mode, or without a network, the list is empty.
        var lgItems = AppState.DebugMode && network != null
            ? network.RunErrorMessages.Where(r => r.Status == 2).Select(r => BehaviorChangeLegendVisualHelper.GetLegendItem(r)).Where(r => r != null).GroupBy(r => r.Key).Select(r => r.First()).OrderBy(r => r.Key).ToList()
            : new List<VISSIMVisualBuilder.ColoredSymbol>();
        legendPanel.Children.Clear();
        foreach (var item in lgItems)
        {
            var drawingGroup = new DrawingGroup();
            // Each marker is drawn into a 16 by 16 drawing centered at (8, 8) with radius 5.5,
            // then shown scaled to a 14 by 14 image.
            using (var dc = drawingGroup.Open())
            {
                var pen = new Pen(new SolidColorBrush(item.BorderColor), 0.8);
                VISSIMVisualBuilder.DrawMarker(dc, item.ColorType, new Point(8, 8), 5.5, new SolidColorBrush(item.Color), pen, true);
            }
            var legendRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 1, 0, 1)
            };
            legendRow.Children.Add(new System.Windows.Controls.Image
            {
                Source = new DrawingImage(drawingGroup),
                Width = 14,
                Height = 14,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            legendRow.Children.Add(new TextBlock
            {
                Text = item.Text,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 31, 31)),
                VerticalAlignment = VerticalAlignment.Center
            });
            legendPanel.Children.Add(legendRow);
        }
        // The legend frame is collapsed when there are no items, so an empty legend takes no
        // space.
        legendBorder.Visibility = lgItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // Moved aside: VHelper.Properties.Resources (its KeyAuthenticationDescription text) stands nowhere
    partial void SetTileLayerDescription()
    {
        this.tileLayer.Description = (HasGeoapifyKey() ? string.Empty : VHelper.Properties.Resources.KeyAuthenticationDescription) + "Maps v1 API by Geoapify";
    }

    // Moved aside: NetworkReportFormatter stands nowhere (its returns now set result)
    partial void ResolveWithNetworkAside(object context, ref object result)
            {
                // Builds the selection report from whatever network is current at call time, so the
                // result follows provider or builder changes made after setup.
                { result = NetworkReportFormatter.BuildSelectionReport(GetNetwork2(), context, currentFile); return; }
            }

    // Moved aside: ElementDescriptionExporter is passed where NetworkSource is held (two versions), and LinkColorMode and NetworkSource.GetBehaviorForLink stand nowhere (its returns now set result)
    partial void BuildLinkVisualAside(double thickness, ref DrawingVisual result)
            {
                // Returns null, meaning no behavior-change overlay, when there is no network or when
                // the setting or helper file is missing.
                var network = GetNetwork2();
                if (network == null)
                    { result = null; return; }

                if (!VHelper.Properties.Settings.Default.ShowBehaviorChanges || currentFile == null)
                {
                    // Clearing the network source and the cached visual here makes the comparison
                    // rebuild when the feature is turned back on.
                    network.SetNetworkSource(null);
                    _cachedBehaviorChangeVisual = null;
                    { result = null; return; }
                }

                var visual = hitTester.GetContentVisual();
                // The comparison is cached per content visual; reloading a network installs a new
                // visual, so the reference check forces a rebuild, and so does a source that was
                // cleared elsewhere.
                if (!ReferenceEquals(visual, _cachedBehaviorChangeVisual) ||
                    network.GetNetworkSource() == null)
                {
                    var comparison = DrivingBehaviorHelper.BuildComparison(network, currentFile.BehaviorChangeBaseline);
                    network.SetNetworkSource(comparison);
                    // Only links for which the comparison has rows are kept, so the polygons drawn
                    // below cover just the links whose behavior changed.
                    _cachedBehaviorChangeLinks = network.LinkConnectorsDict.Values
                        .Where(comparison.HasRows)
                        .ToList();
                    _cachedBehaviorChangeVisual = visual;
                }

                var source = network.GetNetworkSource();
                // Behavior colors apply only in the two color modes that include behavior changes; in
                // other modes the changed links are still drawn, but a null color function is passed.
                bool supportsBehaviorColors =
                    VHelper.Properties.Settings.Default.LinkColorMode == LinkColorMode.WithBehaviorChanges ||
                    VHelper.Properties.Settings.Default.LinkColorMode ==
                    LinkColorMode.WithBehaviorChangesAndMeasurements;
                return VISSIMVisualBuilder.DrawLinkPolygons(
                    _cachedBehaviorChangeLinks,
                    thickness,
                    supportsBehaviorColors ? new Func<LinkModel, RouteIdentifier>(source.GetBehaviorForLink) : null);
            }

    // Moved aside: NetworkEditor.FindRoute (eight arguments) stands nowhere; nothing calls it
    /// <summary>Tries every insert position of the new via point and returns the cheapest valid route.</summary>
    private PathSearchResult BuildRouteCandidate(RoutingDecision decision, Route route, LaneLayer layer, RouteConnector connector, out List<RouteConnector> bestVias, out double distance)
    {
        bestVias = null;
        distance = 0d;
        PathSearchResult best = null;

        // Tries all Count + 1 insert positions: right lanes A and B with new connector c give
        // [c, A, B], [A, c, B] and [A, B, c].
        for (int index = 0; index <= layer.rightLanes.Count; index++)
        {
            List<RouteConnector> vias = new List<RouteConnector>(layer.rightLanes);
            vias.Insert(index, connector);

            // Each search is bounded by the layer's startLane and endLane and ends at the
            // route's end link and distance.
            PathSearchResult result = GetNetwork().FindRoute(decision.ID, route.ID, layer.startLane, layer.endLane, vias, route.EndLinkID, route.EndDistance, out double length);
            // Keeps the valid result with the lowest cost; the strict comparison keeps the
            // earlier insert position on ties. If none is valid, the method returns null with
            // bestVias null and distance 0.
            if (result.GetIsValid() && (best == null || result.GetCost() < best.GetCost()))
            {
                best = result;
                bestVias = vias;
                distance = length;
            }
        }

        return best;
    }

    // Moved aside: the address search: its state machine awaits LoadDataAsync (a look-up against an outside service), which is lost
    partial void StartSearchOnKey(object sender, KeyEventArgs e)
    {
    	KeyDownStateMachine stateMachine = new KeyDownStateMachine();
    	stateMachine.builder = AsyncVoidMethodBuilder.Create();
    	stateMachine.host = this;
    	stateMachine.sender = sender;
    	stateMachine.keyArgs = e;
    	stateMachine.state = -1;
    	stateMachine.builder.Start(ref stateMachine);
    }

    // Moved aside: the address search: its state machine awaits LoadDataAsync (a look-up against an outside service), which is lost
    partial void StartSearchOnClick(object sender, RoutedEventArgs e)
    {
    	AsyncSwitchHandler stateMachine = new AsyncSwitchHandler();
    	stateMachine.Builder = AsyncVoidMethodBuilder.Create();
    	stateMachine.Owner = this;
    	stateMachine.Sender = sender;
    	stateMachine.EventArgs = e;
    	stateMachine.State = -1;
    	stateMachine.Builder.Start(ref stateMachine);
    }

    private sealed partial class LinkEditMode
    {
        // Moved aside: HandleLinkSelect: lost: nothing shows its body, and several members of the control could stand for it (e.g. the link drawing handlers TryBeginLinkDrawing, TryEndLinkDrawing that nothing calls)
        public override bool OnClick(MouseButtonEventArgs a)
        {
        	return view.HandleLinkSelect(a);
        }
    }

    private sealed partial class DefaultMode
    {
        // Moved aside: UpdateRouteStatus: lost: nothing shows its body, and several members of the control could stand for it
        public override bool OnClick(MouseButtonEventArgs a)
        {
        	view.UpdateRouteStatus(a.GetPosition((IInputElement)view.hitTester));
        	return true;
        }
    }
}
}
