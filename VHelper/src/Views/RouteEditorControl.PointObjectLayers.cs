/*
 * Maintains a map-editor mode for point objects placed on network links. Each object kind gets a
 * lazily built overlay of delegates that list, remove, move, place and look up its items; overlays
 * are cached per editor and network pair. Mouse and key handlers hit-test items under the cursor,
 * select them, drag them along a link or drop them off-link, and report each result as a message.
 * The active object is tracked as a kind plus a nonzero id, and selection changes are broadcast
 * through a handler list that can be changed from any thread. Placement builds a marker that
 * either selects a feature at once or stores the pending edit and finishes it on a later
 * dispatcher turn.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using QuickGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace Views
{
	public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Returns false only when the link edit mode (which draws links) is not active, so the
		/// caller can handle the panel some other way. Otherwise it fills or hides the info panel
		/// and returns true.
		/// </summary>
		private bool RefreshInfoPanel()
		{
			if (!this.IsConnectorActive())
			{
				return false;
			}
			// With no vertices or no network there is nothing to describe, so the panel is hidden
			// but the call still counts as handled.
			if (this.editState.vertices == null || this.GetNetwork() == null)
			{
				this.InfoBorder.Visibility = Visibility.Collapsed;
				return true;
			}
			// When firstElement is set, the title is formatted from the polyline IDs of the first
			// and second elements; otherwise a fixed title is used.
			bool flag = !this.editState.firstElement.IsNull();
			// A null weights list is shown as a count of 1.
			int num = this.editState.weights?.Count ?? 1;
			this.LinkTitleText.Text = (flag ? string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924202258), new object[]
			{
				this.editState.firstElement.GetPolyline().ID,
				this.editState.secondElement.GetPolyline().ID
			}) : RuntimeGuard.Lookup(1924202285));
			this.LinkTypeText.Text = RuntimeGuard.Lookup(1924202336);
			this.CountText.Text = num.ToString(CultureInfo.CurrentCulture);
			this.LinkLabelText.Text = RuntimeGuard.Lookup(1924202327);
			this.LinkLengthText.Text = this.editState.vertices.Count.ToString(CultureInfo.CurrentCulture);
			this.DetailTitleText.Text = RuntimeGuard.Lookup(1924403372);
			this.DetailTitleText.Visibility = Visibility.Visible;
			this.DetailValueText.Visibility = Visibility.Visible;
			// The total path length is the last entry of the cumulative lengths over the vertices,
			// formatted by the network; for example, segment lengths 10 and 15 give cumulative
			// values ending in 25.
			this.DetailValueText.Text = this.GetNetwork().FormatLength(ConflictResult.GetCumulativeLengths(this.editState.vertices).Last<double>());
			this.InfoBorder.Visibility = Visibility.Visible;
			// Positioning runs after the panel is made visible.
			this.PositionInfoPanel();
			return true;
		}

		/// <summary>
		/// Returns None whenever the active mode handler is not a ConflictAreaTooltip, so every
		/// kind-based check below treats "no mode" as None.
		/// </summary>
		internal SignalTargetKind GetSelectedKind()
		{
			return (this.activeModeHandler as ConflictAreaTooltip)?.Kind ?? SignalTargetKind.None;
		}

		private bool IsLinkBased()
		{
			// Only data collection points and queue counters count as not link based; every other
			// kind, None included, returns true.
			return this.GetSelectedKind() != SignalTargetKind.DataCollectionPoints && this.GetSelectedKind() != SignalTargetKind.QueueCounters;
		}

		internal bool HasSelectedObject()
		{
			return this.activeModeHandler is ConflictAreaTooltip;
		}

		internal SignalTargetKind GetActiveKind()
		{
			// An id of zero means no active object, so the stored kind is reported only while an
			// id is held.
			if (this.currentItemId != 0L)
			{
				return this.currentKind;
			}
			return SignalTargetKind.None;
		}

		internal long GetActiveId()
		{
			return this.currentItemId;
		}

		/// <summary>
		/// Adds a handler without a lock: the combined delegate is written only if the field still
		/// holds the value that was read, and otherwise the loop retries with the newer value.
		/// </summary>
		internal void AddChangedHandler(EventHandler a)
		{
			EventHandler eventHandler = this.selectionChanged2;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, a);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged2, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same compare-and-swap loop as AddChangedHandler, but removing the handler.
		/// </summary>
		internal void RemoveChangedHandler(EventHandler a)
		{
			EventHandler eventHandler = this.selectionChanged2;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, a);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged2, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// The getters and setters below only store and return mapping delegates, one field per
		/// object kind; nothing in this class calls them.
		/// </summary>
		internal Func<NetworkEditor.TimeIntervalData, VHelper.VISSIMStopSign, NetworkEditor.TimeIntervalData> GetStopSignMapper()
		{
			return this.stopSignCombiner;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.TimeIntervalData, VHelper.VISSIMStopSign, NetworkEditor.TimeIntervalData> a)
		{
			this.stopSignCombiner = a;
		}

		internal Func<NetworkEditor.SignalHeadSettings, VHelper.VISSIMSignalHead, NetworkEditor.SignalHeadSettings> GetSignalHeadMapper()
		{
			return this.signalHeadCombiner;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.SignalHeadSettings, VHelper.VISSIMSignalHead, NetworkEditor.SignalHeadSettings> a)
		{
			this.signalHeadCombiner = a;
		}

		internal Func<NetworkEditor.TravelTimeSample, LaneSegment, NetworkEditor.TravelTimeSample> GetDetectorMapper()
		{
			return this.detectorMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.TravelTimeSample, LaneSegment, NetworkEditor.TravelTimeSample> a)
		{
			this.detectorMapper = a;
		}

		internal Func<NetworkEditor.ConnectorData, LaneSpeedRecord, NetworkEditor.ConnectorData> GetLinkMapper()
		{
			return this.laneSpeedMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.ConnectorData, LaneSpeedRecord, NetworkEditor.ConnectorData> a)
		{
			this.laneSpeedMapper = a;
		}

		internal Func<NetworkEditor.VehicleAttributeData, VHelper.VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> GetVehicleAttributeMapper()
		{
			return this.vehicleAttributeMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.VehicleAttributeData, VHelper.VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> a)
		{
			this.vehicleAttributeMapper = a;
		}

		internal Func<NetworkEditor.SignalHeadData, LaneInfo, NetworkEditor.SignalHeadData> GetConnectorMapper()
		{
			return this.connectorMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.SignalHeadData, LaneInfo, NetworkEditor.SignalHeadData> a)
		{
			this.connectorMapper = a;
		}

		internal Func<NetworkEditor.LinkData, LaneRecord, NetworkEditor.LinkData> GetQueueCounterMapper()
		{
			return this.queueCounterMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.LinkData, LaneRecord, NetworkEditor.LinkData> a)
		{
			this.queueCounterMapper = a;
		}

		internal Func<NetworkEditor.ParkingLotData, VHelper.VISSIMParkingLot, NetworkEditor.ParkingLotData> GetParkingLotMapper()
		{
			return this.parkingLotMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.ParkingLotData, VHelper.VISSIMParkingLot, NetworkEditor.ParkingLotData> a)
		{
			this.parkingLotMapper = a;
		}

		internal Func<NetworkEditor.DetectorData, Detector, NetworkEditor.DetectorData> GetPedestrianMapper()
		{
			return this.detectorDataMapper;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.DetectorData, Detector, NetworkEditor.DetectorData> a)
		{
			this.detectorDataMapper = a;
		}

		/// <summary>
		/// Activates the cached handler for the kind; an uncached kind is ignored.
		/// </summary>
		internal void InvokeLayerHandler(SignalTargetKind a)
		{
			if (this.handlerCache.TryGetValue(a, out ConflictAreaTooltip handler))
			{
				handler.Activate();
			}
		}

		internal void ReleaseSelection()
		{
			(this.activeModeHandler as ConflictAreaTooltip)?.Deactivate();
		}

		/// <summary>
		/// Returns null when there is no network, the id is zero, the kind has no catalog entry, or
		/// the rule does not contain the id; only after that check is FindItem called.
		/// </summary>
		internal object GetLayerObject(SignalTargetKind a, long b)
		{
			if (this.GetNetwork2() == null || b == 0L)
			{
				return null;
			}
			RuleBase kind = (LayerCatalog.FindLayerByLinkKind(a) != null) ? LayerCatalog.FindLayerByLinkKind(a).Kind : null;
			if (kind == null || !kind.ContainsId(this.GetNetwork2(), b))
			{
				return null;
			}
			return kind.FindItem(this.GetNetwork2(), b);
		}

		/// <summary>
		/// A zero id keeps the current kind, so clearing the selection never changes the recorded
		/// kind.
		/// </summary>
		internal void SetActiveObject(SignalTargetKind a, long b)
		{
			if (b == 0L)
			{
				a = this.currentKind;
			}
			// Setting the same kind and id again does nothing and raises no event.
			if (a == this.currentKind && b == this.currentItemId)
			{
				return;
			}
			this.currentKind = a;
			this.currentItemId = b;
			// The view is refreshed before listeners run, so they see the new state already drawn.
			this.RefreshView();
			// The handler list is copied to a local first, so a handler removed on another thread
			// between the null check and the call cannot cause a null call.
			EventHandler eventHandler = this.selectionChanged2;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds a marker over the given range. The max factory is left null when no transform is
		/// given, which ApplyPlacementWithOffset treats as "select the feature at once".
		/// </summary>
		private static ItemMarker CreateMarker<T>(double a, double b, T d, Func<T, ValidationResult> e, Func<T, object, T> i) where T : class
		{
			MarkerClosure<T> closure = new MarkerClosure<T>();
			closure.resolver = e;
			closure.value = d;
			closure.transform = i;
			return new ItemMarker
			{
				minValue = a,
				maxValue = b,
				minFactory = new Func<ValidationResult>(closure.ResolveValue),
				maxFactory = (closure.transform == null) ? null : new Func<ValidationResult>(closure.ResolveTransformedValue)
			};
		}

		/// <summary>
		/// Returns a deferred lookup: nothing is resolved until the returned function is called.
		/// </summary>
		private static Func<Tuple<ValidationResult, long>> CreateRoadLookup<T>(T a, Func<T, T> b, Func<T, ValidationResult> d, Func<T, long> e) where T : class
		{
			RoadLookupClosure<T> closure = new RoadLookupClosure<T>();
			closure.Resolve = b;
			closure.Source = a;
			closure.SegmentSelector = d;
			closure.IdSelector = e;
			return new Func<Tuple<ValidationResult, long>>(closure.Build);
		}

		/// <summary>
		/// Returns the overlay for a kind, or null when the editor or network is missing.
		/// </summary>
		private ConflictAreaOverlay GetLayer(SignalTargetKind a)
		{
			NetworkEditor editor = this.GetNetwork();
			VHelper.VISSIMNetwork vissimnetwork = this.GetNetwork2();
			if (editor == null || vissimnetwork == null)
			{
				return null;
			}
			// The cache is tied to one editor and one network instance; if either reference
			// changes, all cached overlays are dropped and rebuilt on demand. For example, after a
			// new network is loaded, the first call for StopSigns builds a fresh overlay.
			if (this.cachedModel != editor || vissimnetwork != this.network)
			{
				this.layerCache.Clear();
				this.cachedModel = editor;
				this.network = vissimnetwork;
			}
			ConflictAreaOverlay result;
			if (!this.layerCache.TryGetValue(a, out result))
			{
				this.layerCache[a] = (result = this.BuildLayer(a, editor, vissimnetwork));
			}
			return result;
		}

		/// <summary>
		/// Wires one overlay per kind. Brush delegates, and the lookups for data collection points
		/// and queue counters, are stored in static DelegateCache fields the first time they are
		/// needed and then shared by all instances; the other delegates are bound to this call's
		/// context.
		/// </summary>
		private ConflictAreaOverlay BuildLayer(SignalTargetKind a, NetworkEditor b, VHelper.VISSIMNetwork d)
		{
			LayerFactoryContext context = new LayerFactoryContext();
			context.Network = d;
			context.Editor = b;
			context.Owner = this;
			// The rule is null for a kind with no catalog entry; the context still carries it.
			context.Rule = LayerCatalog.FindLayerByLinkKind(a)?.Kind;
			switch (a)
			{
			case SignalTargetKind.StopSigns:
				return new ConflictAreaOverlay
				{
					brushFactory = DelegateCache.DefaultBrushA ?? (DelegateCache.DefaultBrushA = new Func<Brush>(DelegateCache.Instance.GetStopSignBrush)),
					itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetStopSignItems),
					awhFactory = new Func<long, ValidationResult>(context.RemoveStopSign),
					positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveStopSign),
					zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceStopSign),
					awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupStopSign)
				};
			case SignalTargetKind.SignalHeads:
			case SignalTargetKind.DesiredSpeedDecisions:
			case SignalTargetKind.ReducedSpeedAreas:
			case SignalTargetKind.VehicleAttributeDecisions:
			case SignalTargetKind.PavementMarkings:
			case SignalTargetKind.ParkingLots:
			{
				ConflictAreaOverlay recordLayer = null;
				this.BuildRecordLayer(a, context, ref recordLayer);
				return recordLayer;
			}
			case SignalTargetKind.PtStops:
				return new ConflictAreaOverlay
				{
					brushFactory = DelegateCache.DefaultBrushG ?? (DelegateCache.DefaultBrushG = new Func<Brush>(DelegateCache.Instance.GetPtStopBrush)),
					itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetPtStopItems),
					awhFactory = new Func<long, ValidationResult>(context.RemovePtStop),
					positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MovePtStop),
					zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlacePtStop),
					awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupPtStop)
				};
			case SignalTargetKind.DataCollectionPoints:
				return new ConflictAreaOverlay
				{
					brushFactory = DelegateCache.DefaultBrushI ?? (DelegateCache.DefaultBrushI = new Func<Brush>(DelegateCache.Instance.GetDataCollectionBrush)),
					itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetDataCollectionPointItems),
					awhFactory = new Func<long, ValidationResult>(context.RemoveDataCollectionPoint),
					positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveDataCollectionPoint),
					zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceDataCollectionPoint),
					awhTupleFactory = DelegateCache.LengthToTupleFactoryA ?? (DelegateCache.LengthToTupleFactoryA = new Func<long, Func<Tuple<ValidationResult, long>>>(DelegateCache.Instance.LookupDataCollectionPoint))
				};
			case SignalTargetKind.QueueCounters:
				return new ConflictAreaOverlay
				{
					brushFactory = DelegateCache.DefaultBrushJ ?? (DelegateCache.DefaultBrushJ = new Func<Brush>(DelegateCache.Instance.GetQueueCounterBrush)),
					itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetQueueCounterItems),
					awhFactory = new Func<long, ValidationResult>(context.RemoveQueueCounter),
					positionFactory = new Func<long, long, int, double, ValidationResult>(context.MoveQueueCounter),
					zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceQueueCounter),
					awhTupleFactory = DelegateCache.LengthToTupleFactoryB ?? (DelegateCache.LengthToTupleFactoryB = new Func<long, Func<Tuple<ValidationResult, long>>>(DelegateCache.Instance.LookupQueueCounter))
				};
			case SignalTargetKind.Detectors:
				return new ConflictAreaOverlay
				{
					brushFactory = DelegateCache.DefaultBrushK ?? (DelegateCache.DefaultBrushK = new Func<Brush>(DelegateCache.Instance.GetDetectorBrush)),
					itemsFactory = new Func<IEnumerable<RenderedItem>>(context.GetDetectorItems),
					awhFactory = new Func<long, ValidationResult>(context.RemoveDetector),
					positionFactory = new Func<long, long, int, double, ValidationResult>(context.Editor.MoveDetector),
					zoneFactory = new Func<LinkModel, int, double, double, ItemMarker>(context.PlaceDetector),
					awhTupleFactory = new Func<long, Func<Tuple<ValidationResult, long>>>(context.LookupDetector)
				};
			// A kind with no case gets no overlay, which GetItems and GetLayerBrush turn into
			// defaults.
			default:
				return null;
			}
		}

		/// <summary>
		/// The catalog is searched twice; a kind with no entry counts as disabled.
		/// </summary>
		private static bool IsLayerEnabled(SignalTargetKind a)
		{
			return LayerCatalog.FindLayerByLinkKind(a) != null && LayerCatalog.FindLayerByLinkKind(a).IsReady;
		}

		private IEnumerable<RenderedItem> GetItems(SignalTargetKind a)
		{
			ConflictAreaOverlay layer = this.GetLayer(a);
			// A missing overlay or a null items result both yield an empty sequence, so callers
			// can always enumerate.
			return ((layer != null) ? layer.itemsFactory() : null) ?? Enumerable.Empty<RenderedItem>();
		}

		/// <summary>
		/// Linear scan that matches the id against each item's timestamp field and returns the
		/// first match, or null when none matches.
		/// </summary>
		private RenderedItem? FindItemById(SignalTargetKind a, long b)
		{
			foreach (RenderedItem item in this.GetItems(a))
			{
				if (item.timestamp == b)
				{
					return new RenderedItem?(item);
				}
			}
			return null;
		}

		private static string GetKindName(SignalTargetKind a)
		{
			// Falls back to the stop-sign name when the kind has no catalog entry.
			return LayerCatalog.FindLayerByLinkKind(a)?.KindName ?? ConflictMarkerRules.StopSigns.Name;
		}

		private static string GetKindLabel(SignalTargetKind a)
		{
			return LayerCatalog.FindLayerByLinkKind(a)?.KindTag ?? ConflictMarkerRules.StopSigns.GetCategory();
		}

		private Brush GetLayerBrush(SignalTargetKind a)
		{
			ConflictAreaOverlay layer = this.GetLayer(a);
			// Falls back to the headway pen's brush when there is no overlay or it supplies no
			// brush.
			return ((layer != null) ? layer.brushFactory() : null) ?? NetworkPalette.GetHeadwayPen().Brush;
		}

		/// <summary>
		/// Runs the overlay's awhFactory, which BuildLayer binds to each kind's Remove method, so
		/// this call deletes the item. The overlay must exist.
		/// </summary>
		private ValidationResult GetItemTooltip(SignalTargetKind a, long b)
		{
			return this.GetLayer(a).awhFactory(b);
		}

		/// <summary>
		/// Runs the overlay's move delegate with item id, target link id, lane and distance.
		/// </summary>
		private ValidationResult GetItemTooltipAt(SignalTargetKind a, long b, long d, int e, double i)
		{
			return this.GetLayer(a).positionFactory(b, d, e, i);
		}

		/// <summary>
		/// Returns the id of the item under a screen point, or 0 when there is none. Items with a
		/// positive speed are tested along the link; all others are tested as a short segment
		/// across the road, in screen units.
		/// </summary>
		private long HitTestItem(Point a)
		{
			Point point = default(Point);
			// Pick radius for cross-road segments; it shrinks to each closer hit, so the nearest
			// segment wins.
			double num = 8.0;
			long result = 0L;
			Point point2;
			bool flag = this.hitTester.TryMapToContent(a, out point2);
			foreach (RenderedItem item in this.GetItems(this.GetSelectedKind()))
			{
				LinkModel road = this.GetNetwork2().GetRoad(item.vehicleId);
				// Extent test: the cursor, projected onto the link, must fall between position and
				// position plus speed with a 0.5 tolerance, lie within half the road width plus
				// 0.5 of the centreline, and be on the item's lane. For example, position 10 and
				// speed 5 accept distances 9.5 to 15.5. Any match replaces the result without
				// comparing distance, so the last match in the list wins.
				if (item.speed > 0.0)
				{
					bool flag2 = !flag || road?.GetDistancePoints() == null || road.GetDistancePoints().Count < 2;
					if (!flag2)
					{
						PolylinePosition position = PolylinePosition.Project(road, point2);
						if (!position.IsNull() && position.Distance >= item.position - 0.5 && position.Distance <= item.position + item.speed + 0.5 && position.GetOffset() <= (double)((float)road.GetTotalLaneWidth() / 2f) + 0.5 && NetworkEditor.GetLaneAt(road, position.Distance, point2) == item.laneIndex)
						{
							result = item.timestamp;
						}
					}
				}
				else
				{
					// Skips roads without geometry and lane indexes beyond the road's lane count.
					bool flag3 = road == null || road.GetDistancePoints() == null || road.GetDistancePoints().Count < 2 || item.laneIndex > road.GetLanewidths().Count;
					if (!flag3)
					{
						Vector vector;
						Point point3 = PolylinePosition.PointAtDistance(road, item.position, out vector);
						// Lane 0 or below uses the link centreline and the full road width; lane n
						// uses lane n's point and the width at index n minus 1.
						Point point4 = (item.laneIndex < 1) ? point3 : NetworkEditor.GetLanePoint(road, item.position, new int[]
						{
							item.laneIndex
						});
						// The perpendicular of the link direction, scaled to half the chosen
						// width, gives the two ends of the cross segment.
						Vector vector2 = new Vector(-vector.Y, vector.X) * ((item.laneIndex < 1) ? ((double)road.GetTotalLaneWidth()) : road.GetLanewidths()[item.laneIndex - 1]) / 2.0;
						Point point5;
						// Both ends must map; if either fails, this item cannot be hit.
						bool flag4 = this.hitTester.TryMapToContentRaw(point4 - vector2, out point5) && this.hitTester.TryMapToContentRaw(point4 + vector2, out point);
						if (flag4)
						{
							Point point6;
							double num2 = RoadGeometry.GetDistanceToSegment(a, point5, point, out point6);
							bool flag5 = num2 <= num;
							if (flag5)
							{
								num = num2;
								result = item.timestamp;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the nearest link position and, through the out lane, the lane under the cursor.
		/// The lane is 0 when the kind's layer ignores lanes, and the result is default with lane 0
		/// when no link is near or the point cannot be mapped.
		/// </summary>
		private PolylinePosition GetNearestPosition(Point a, out int b)
		{
			b = 0;
			PolylinePosition position = this.FindNearestLinkPosition(a, false);
			Point a2;
			if (position.IsNull() || !this.hitTester.TryMapToContent(a, out a2))
			{
				return default(PolylinePosition);
			}
			b = ((LayerCatalog.FindLayerByLinkKind(this.GetSelectedKind()) != null && LayerCatalog.FindLayerByLinkKind(this.GetSelectedKind()).IsHidden) ? 0 : NetworkEditor.GetLaneAt(position.GetPolyline(), position.Distance, a2));
			return position;
		}

		/// <summary>
		/// Returns false when no object mode is active or there is no network, leaving the event to
		/// other handlers.
		/// </summary>
		private bool HandleMouseDown(MouseButtonEventArgs a)
		{
			bool flag = !this.HasSelectedObject() || this.GetNetwork() == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				this.Focus();
				// The press point is kept in map's coordinates for the 5-unit drag threshold in
				// HandleMouseMove.
				this.mouseDownPoint = new Point?(a.GetPosition(this.map));
				this.isMouseDown = false;
				long num = this.HitTestItem(a.GetPosition(this.hitTester));
				bool flag2 = num != 0L;
				if (flag2)
				{
					this.SetActiveObject(this.GetSelectedKind(), num);
					int num2;
					PolylinePosition position = this.GetNearestPosition(a.GetPosition(this.hitTester), out num2);
					RenderedItem? item = this.FindItemById(this.GetSelectedKind(), num);
					// aglu keeps the grab offset along the link, so a drag keeps the same part of
					// the item under the cursor. For example, an item starting at 20 grabbed at 23
					// gives 3; a drop at 50 moves it to 47. Items without extent, or grabbed off
					// their own link, get 0.
					this.dragDistance = ((item != null && item.Value.speed > 0.0 && !position.IsNull() && position.GetPolyline().ID == item.Value.vehicleId) ? (position.Distance - item.Value.position) : 0.0);
					a.Handled = true;
					// A double-click requests selection of the item and skips capture, since
					// mouseDownPoint is cleared.
					bool flag3 = a.ClickCount == 2;
					if (flag3)
					{
						this.mouseDownPoint = null;
						this.RequestSelection(this.GetSelectedKind(), num);
					}
					else
					{
						// A single press captures the mouse so the drag keeps receiving events
						// outside the control.
						this.isDragging = true;
						this.map.CaptureMouse();
						this.UpdateSelectionHint();
					}
				}
				// Returns true even when nothing was hit, so the press is still treated as part of
				// this mode.
				result = true;
			}
			return result;
		}

		private bool HandleMouseMove(MouseEventArgs a)
		{
			bool flag = !this.HasSelectedObject() || this.GetNetwork() == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				Point point = a.GetPosition(this.hitTester);
				this.lastMousePosition = point;
				// A distance drag in progress takes priority over all other move handling.
				bool flag2 = this.dragOrigin != null;
				if (flag2)
				{
					this.UpdateDistanceDrag(a, point);
					result = true;
				}
				else
				{
					// Movement of 5 units or more from the press point turns the gesture into a
					// drag, and the flag stays set until the next press.
					bool flag3 = this.mouseDownPoint != null && (a.GetPosition(this.map) - this.mouseDownPoint.Value).Length >= 5.0;
					if (flag3)
					{
						this.isMouseDown = true;
					}
					// While an item is captured, the move status updates only once the gesture has
					// become a drag.
					bool flag4 = this.isDragging;
					if (flag4)
					{
						bool flag5 = this.isMouseDown;
						if (flag5)
						{
							this.UpdateMoveStatus(point);
						}
						result = true;
					}
					else
					{
						// A button held over empty space, such as while panning, resets the edit
						// state once it becomes a drag; with no button held, the hover status is
						// updated.
						bool flag6 = a.LeftButton == MouseButtonState.Pressed || a.RightButton == MouseButtonState.Pressed;
						if (flag6)
						{
							bool flag7 = this.isMouseDown;
							if (flag7)
							{
								this.ResetEditState();
							}
							result = true;
						}
						else
						{
							this.UpdateHoverStatus(point);
							result = true;
						}
					}
				}
			}
			return result;
		}

		private bool HandleMouseUp(MouseButtonEventArgs a)
		{
			bool flag = !this.HasSelectedObject() || this.GetNetwork() == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				// True only for a press followed by a release without crossing the drag threshold,
				// which makes it a plain click.
				bool flag2 = this.mouseDownPoint != null && !this.isMouseDown;
				this.mouseDownPoint = null;
				Point pt = a.GetPosition(this.hitTester);
				bool flag3 = this.isDragging;
				if (flag3)
				{
					// Capture is ended before the move is applied, so the view is reset whether or
					// not the move succeeds.
					this.EndCapture();
					a.Handled = true;
					// Only a real drag moves the item; a click on an item leaves it selected in
					// place.
					bool flag4 = !flag2;
					if (flag4)
					{
						this.ShowItemStatus(pt);
					}
					result = true;
				}
				else
				{
					bool flag5 = !flag2;
					if (flag5)
					{
						result = true;
					}
					else
					{
						// A plain click on empty space clears the active object, and a message is
						// raised when a link lies under the cursor.
						this.SetActiveObject(this.GetSelectedKind(), 0L);
						bool flag6 = !this.FindNearestLinkPosition(pt, false).IsNull();
						if (flag6)
						{
							this.RaiseMessage(RuntimeGuard.Lookup(1924202309) + RouteEditorControl.GetKindName(this.GetSelectedKind()) + RuntimeGuard.Lookup(1924186278));
						}
						this.UpdateHoverStatus(pt);
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finishes a drag of the active item. A drop away from any link deletes the item;
		/// otherwise the item moves to the link, lane and distance under the cursor, less the grab
		/// offset.
		/// </summary>
		private void ShowItemStatus(Point a)
		{
			SignalTargetKind kind = this.GetSelectedKind();
			long num = this.currentItemId;
			int num2;
			PolylinePosition point = this.GetNearestPosition(a, out num2);
			if (point.IsNull())
			{
				ValidationResult result = this.GetItemTooltip(kind, num);
				// The active id is cleared only when the delete succeeded; the message is extended
				// only on success.
				if (result.IsValid())
				{
					this.SetActiveObject(kind, 0L);
				}
				this.RaiseMessage(result.IsValid() ? (result.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result.GetMessage());
				return;
			}
			ValidationResult result2 = this.GetItemTooltipAt(kind, num, point.GetPolyline().ID, num2, point.Distance - this.dragDistance);
			this.RaiseMessage(result2.IsValid() ? (result2.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result2.GetMessage());
		}

		/// <summary>
		/// Does nothing unless an item is captured, so repeated calls are harmless.
		/// </summary>
		private void EndCapture()
		{
			bool flag = !this.isDragging;
			if (!flag)
			{
				this.isDragging = false;
				bool isMouseCaptured = this.map.IsMouseCaptured;
				if (isMouseCaptured)
				{
					this.map.ReleaseMouseCapture();
				}
				this.ResetEditState();
				this.RefreshView();
				this.UpdateSelectionHint();
			}
		}

		private bool HandleKeyDown(KeyEventArgs a)
		{
			// Keys are ignored while searchBox holds keyboard focus or any modifier is down, so typing
			// and shortcuts pass through.
			bool flag = !this.HasSelectedObject() || this.GetNetwork() == null || this.searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				// Delete and Escape act on the active object only when it belongs to the selected
				// kind.
				bool flag2 = this.currentItemId != 0L && this.currentKind == this.GetSelectedKind();
				Key key = a.Key;
				if (key != Key.Delete)
				{
					if (key != Key.Escape)
					{
						return false;
					}
					// Escape undoes one level at a time: a distance drag first, then a capture,
					// then the active object, and finally the mode itself.
					bool flag3 = this.dragOrigin != null;
					if (flag3)
					{
						this.ClearDrag();
					}
					else
					{
						bool flag4 = this.isDragging;
						if (flag4)
						{
							this.EndCapture();
						}
						else
						{
							bool flag5 = flag2;
							if (flag5)
							{
								this.SetActiveObject(this.GetSelectedKind(), 0L);
							}
							else
							{
								this.ReleaseSelection();
							}
						}
					}
				}
				else
				{
					// Delete with no matching active object is not handled, so the key passes on.
					bool flag6 = !flag2;
					if (flag6)
					{
						return false;
					}
					this.DeleteSelected();
				}
				a.Handled = true;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Deletes the active object through its layer; the selection is cleared only on success,
		/// and a message is raised either way.
		/// </summary>
		internal void DeleteSelected()
		{
			bool flag = this.currentItemId == 0L || this.GetNetwork() == null;
			if (!flag)
			{
				SignalTargetKind a = this.currentKind;
				ValidationResult result = this.GetItemTooltip(a, this.currentItemId);
				bool flag2 = result.IsValid();
				if (flag2)
				{
					this.SetActiveObject(a, 0L);
				}
				this.RaiseMessage(result.IsValid() ? (result.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result.GetMessage());
			}
		}

		/// <summary>
		/// Returns 0 outside an object mode, so callers need no mode check.
		/// </summary>
		internal long HitTestItemAt(Point a)
		{
			if (!this.HasSelectedObject())
			{
				return 0L;
			}
			return this.HitTestItem(a);
		}

		/// <summary>
		/// Places a new object of the selected kind at the link position under the point; when
		/// there is no network or no link, a message is raised instead.
		/// </summary>
		internal void ShowLocationInfo(Point a)
		{
			SignalTargetKind a2 = this.GetSelectedKind();
			int num;
			PolylinePosition point = this.GetNearestPosition(a, out num);
			bool flag = this.GetNetwork() == null || point.IsNull();
			if (flag)
			{
				this.RaiseMessage(RuntimeGuard.Lookup(1924186260) + RouteEditorControl.GetKindName(this.GetSelectedKind()) + RuntimeGuard.Lookup(1924186278));
				return;
			}
			this.ApplyPlacement(a2, point, num);
		}

		internal void ApplyPlacement(SignalTargetKind a, PolylinePosition b, int d)
		{
			// Uses the projected distance itself as the offset; a null position passes 0 but is
			// rejected in ApplyPlacementWithOffset.
			this.ApplyPlacementWithOffset(a, b, d, b.IsNull() ? 0.0 : b.Distance);
		}

		internal void ApplyPlacementWithOffset(SignalTargetKind a, PolylinePosition b, int d, double e)
		{
			ConnectionValidator validator = new ConnectionValidator();
			validator.Owner = this;
			validator.Connection = a;
			// Does nothing without a network, a position or a kind.
			bool flag = this.GetNetwork() == null || b.IsNull() || validator.Connection == SignalTargetKind.None;
			if (flag)
			{
				return;
			}
			// When the network saves as INP, placement is refused with a message whose kind label
			// starts with a capital letter.
			bool flag2 = this.GetNetwork2().SavesAsInp;
			if (flag2)
			{
				this.RaiseMessage(char.ToUpperInvariant(RouteEditorControl.GetKindLabel(validator.Connection)[0]).ToString() + RouteEditorControl.GetKindLabel(validator.Connection).Substring(1) + RuntimeGuard.Lookup(1924281081));
				return;
			}
			// The kind's mode is activated before the marker is built, so the handler is active
			// when the marker is applied.
			this.InvokeLayerHandler(validator.Connection);
			validator.Marker = this.GetLayer(validator.Connection).zoneFactory(b.GetPolyline(), d, b.Distance, e);
			// A marker with no max factory is resolved at once and its result selected.
			bool flag3 = validator.Marker.maxFactory == null;
			if (flag3)
			{
				this.SelectFeature(validator.Connection, validator.Marker.minFactory());
				return;
			}
			// Otherwise the pending edit is stored in editState (start position, lane, threshold)
			// and drawn, and ApplyMarker is queued on the dispatcher, so it runs after the current
			// handler returns and the refresh is in place.
			this.editState.markerElement = new PolylinePosition(b.GetPolyline(), validator.Marker.minValue, 0.0);
			this.editState.repeatCount = d;
			this.editState.threshold = validator.Marker.maxValue;
			this.RefreshView();
			base.Dispatcher.BeginInvoke(new Action(validator.ApplyMarker), Array.Empty<object>());
		}
	}
}
