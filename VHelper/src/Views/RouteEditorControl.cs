/*
 * Hosts the map-based network editor and handles picking conflict areas on it. The constructor
 * wires up the map, the hit-testing host, the rectangle zoom selector, a settings listener and the
 * editing modes. A click is mapped to content coordinates and tested against every conflict area,
 * using lane spans and bounds cached per area, and the first hit becomes the selected id. Changing
 * the selection refreshes the view and raises the selection-changed event, and validation results
 * from the network editor are reported through RaiseMessage. Cached area geometry stays in place
 * until ClearConflictAreaCache drops the whole cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MapControl;
using MapControl.UiTools;
using VHelper;

namespace Views
{
	public sealed partial class RouteEditorControl : UserControl
	{
		/// <summary>
		/// Id of the selected conflict area, where 0 means none, matching what FindConflictAreaAt
		/// returns on a miss; SetSelectedId is the only method here that changes it and raises the
		/// event.
		/// </summary>
		private long conflictAreaId;
		/// <summary>
		/// Per-area hit-test geometry keyed by conflict area ID; it is null until
		/// GetConflictAreaState first runs, and ClearConflictAreaCache sets it back to null so
		/// every entry is rebuilt on next use.
		/// </summary>
		private Dictionary<long, ConflictAreaState> conflictAreaCache;
		private string hoverText;
		/// <summary>
		/// Backing delegate for the selection event, changed only through the compare-exchange
		/// loops in AddSelectionChangedHandler and RemoveSelectionChangedHandler.
		/// </summary>
		private EventHandler selectionChanged;
		/// <summary>
		/// Last mouse-down position in map coordinates, recorded by HandleMouseDown2 before its hit
		/// test.
		/// </summary>
		private Point? lastClickPoint;
		private NetworkEditor.ValidationReport currentDetails;
		private Func<ValidationResult> detailsSource;
		private Point? pendingEndPoint;
		private double pendingValue;
		private bool hasPendingEdit;
		private Point? pendingStartPoint;
		private bool isPending;
		private Point lastDragPoint;
		private PolylinePosition hoverPosition;
		private string defaultHint;
		private bool isHintVisible;
		private EventHandler<long> idChanged;
		private Point? linkDragPoint;
		private Func<NetworkEditor.RoadSegmentData, Action<IList<float>>, NetworkEditor.RoadSegmentData> segmentDataCombiner;
		private SignalTargetKind currentKind;
		private long currentItemId;
		private Point? mouseDownPoint;
		private bool isMouseDown;
		private bool isDragging;
		private string statusLabel;
		private double dragDistance;
		private PolylinePosition dragStartHit;
		private int dragStartLane;
		private Point? dragOrigin;
		private bool isDragActive;
		private EventHandler selectionChanged2;
		private Func<NetworkEditor.TimeIntervalData, VISSIMStopSign, NetworkEditor.TimeIntervalData> stopSignCombiner;
		private Func<NetworkEditor.SignalHeadSettings, VISSIMSignalHead, NetworkEditor.SignalHeadSettings> signalHeadCombiner;
		private Func<NetworkEditor.TravelTimeSample, LaneSegment, NetworkEditor.TravelTimeSample> detectorMapper;
		private Func<NetworkEditor.ConnectorData, LaneSpeedRecord, NetworkEditor.ConnectorData> laneSpeedMapper;
		private Func<NetworkEditor.VehicleAttributeData, VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> vehicleAttributeMapper;
		private Func<NetworkEditor.SignalHeadData, LaneInfo, NetworkEditor.SignalHeadData> connectorMapper;
		private Func<NetworkEditor.LinkData, LaneRecord, NetworkEditor.LinkData> queueCounterMapper;
		private Func<NetworkEditor.ParkingLotData, VISSIMParkingLot, NetworkEditor.ParkingLotData> parkingLotMapper;
		private Func<NetworkEditor.DetectorData, Detector, NetworkEditor.DetectorData> detectorDataMapper;
		private NetworkEditor cachedModel;
		private VISSIMNetwork network;
		private double cachedScale;
		private SignalTargetKind lastKind;
		private Point? lastPanPoint;
		private bool isMovingLink;
		private LinkModel movingLink;
		private Point movingLinkOffset;
		private DateTime lastToggleTime;
		private EventHandler Confirmed;
		private EventHandler Cancelled;
		private List<LayerMenuState> groups;
		private DateTime lastGroupTime;
		private LayerMenuState activeGroup;
		private bool isGroupOpen = false;
		private long selectedNodeId;
		private long selectedSectionId;
		private long selectedObstacleId;
		private Point? sectionStartPoint;
		private Point sectionAnchor;
		private Point? sectionEndPoint;
		private bool isCapturingDrag;
		private DrawMode drawMode;
		private Point? polygonHoverPoint;
		private List<Point> polygonPoints;
		private bool isPolygonClosed;
		private Point vertexDragStart;
		private List<Point> pathPoints;
		private Point? mouseDownPoint2;
		private bool isPathActive;
		private string pathHint;
		private Point? pathHoverPoint;
		private EventHandler NodesChanged;
		private EventHandler SectionsChanged;
		private EventHandler ObstaclesChanged;
		private Func<NetworkEditor.SignalData, ElevatedObstacle, IList<Point>, NetworkEditor.SignalData> nodeBuilder;
		private Func<NetworkEditor.RouteOptions, Intersection, NetworkEditor.RouteOptions> routeOptionsCombiner;
		private Point? obstacleStartPoint;
		private Point? obstacleEndPoint;
		private bool isObstacleDrag;
		private bool isObstacleHover;
		private bool isObstacleActive;
		private Cursor currentCursor;
		private long conflictMarkerId;
		private PolylinePosition selectedLane;
		private int selectedLaneIndex;
		private PolylinePosition targetLane;
		private int targetLaneIndex;
		private NetworkEditor.PriorityRuleData priorityRule;
		private Point? conflictDragPoint;
		private bool isConflictHover;
		private bool isDraggingConflict;
		private PolylinePosition conflictPosition;
		private int conflictLaneIndex;
		private string conflictHint;
		private EventHandler PriorityRulesChanged;
		private Func<NetworkEditor.PriorityRuleData, VISSIMPriorityRule, NetworkEditor.PriorityRuleData> priorityRuleMapper;
		private long ruleId;
		private PolylinePosition ruleStart;
		private PolylinePosition ruleEnd;
		private NetworkEditor.TravelRouteData travelRoute;
		private Point? routeDragPoint;
		private bool isRouteDragging;
		private bool isRouteHover;
		private bool isRouteLocked;
		private PolylinePosition routeHoverPosition;
		private string routeHint;
		private EventHandler busLineChanged;
		private Func<NetworkEditor.TravelRouteData, VehicleRoute, NetworkEditor.TravelRouteData> busLineResolver;
		private NetworkEditor planner;
		private long decisionId;
		private long routeId;
		private Point? routeMouseDownPoint;
		private bool isRouteMouseDown;
		private object hoveredTarget;
		private List<SegmentPoint> pendingCandidates;
		private string routeStatus;
		private string labelText;
		private EventHandler<NotificationArgs> RouteChanged;
		private EventHandler<string> MessageRaised;
		private EventHandler RoutesChanged;
		private EventHandler DecisionsChanged;
		private EventHandler refreshRequested;
		private static Cursor defaultCursor;
		private Point lastMousePosition;
		private LaneLayer searchContext;
		private ComponentBinder activeModeHandler;
		private LinkEditMode rootConnector;
		private AnalysisMode inputMode;
		private DefaultMode routingMode;
		private DetectorLayer travelTimeMode;
		private MeasurementMode rulesHandler;
		private ConflictEditMode conflictMode;
		private BusModeHandler busHandler;
		private EventHandler<RouteState> SelectionChanged;
		private long signalId;
		private PolylinePosition selectedPosition;
		private PolylinePosition anchorPosition;
		private Point? measureDragPoint;
		private bool isMeasuring;
		private bool isMeasureHover;
		private bool isMeasureLocked;
		private PolylinePosition measureHoverPosition;
		private string statusText2;
		private EventHandler ViewChanged;
		private Func<NetworkEditor.TravelTimeData, TravelTimeMeasurement, NetworkEditor.TravelTimeData> timeCombiner;
		private NetworkEditor.TravelTimeData travelTimeData;
		private long measurementId;
		private Point? measurementPoint;
		private bool isMeasurementDrag;
		private bool isMeasurementHover;
		private string measurementHint;
		private EventHandler MeasurementsChanged;
		private VHelperFile currentFile;
		private bool isLoaded;
		private RectangleSelector rectangleSelector;
		private bool isTileLayerVisible;
		private MapTileLayer tileLayer;
		private string tileLayerName;
		private bool isMapReady;
		private bool isRefreshing;
		private EventHandler NetworkLoaded;
		private EventHandler NetworkClosed;
		private NetworkSession networkSession;
		private VISSIMVisualBuilder visualBuilder;
		private DrawingVisual overlayVisual;
		private List<LinkModel> highlightedRoads;
		private static int instanceCount;
		private Point? contextMenuPoint;
		private EventHandler<object> MapMouseDown;


		private readonly List<Point> polygonVertices = new List<Point>();
		private readonly List<Point> extraPoints = new List<Point>();
		private readonly Dictionary<SignalTargetKind, ConflictAreaOverlay> layerCache = new Dictionary<SignalTargetKind, ConflictAreaOverlay>();
		private readonly List<OptionViewModel> optionNodes = new List<OptionViewModel>();
		private readonly List<Point> pendingPoints = new List<Point>();
		private int selectedVertexIndex = -1;
		private readonly PolygonDrawer uiScheduler = new PolygonDrawer();
		private bool isFirstMove = true;
		private int hoveredLaneIndex = -1;
		private readonly Dictionary<Tuple<long, long>, List<SegmentPoint>> routeSegments = new Dictionary<Tuple<long, long>, List<SegmentPoint>>();
		private readonly DrawingToolState editState = new DrawingToolState();
		private readonly Dictionary<Tuple<long, long>, List<SegmentPoint>> routeCache = new Dictionary<Tuple<long, long>, List<SegmentPoint>>();
		private List<ComponentBinder> options = new List<ComponentBinder>();
		private readonly Dictionary<SignalTargetKind, ConflictAreaTooltip> handlerCache = new Dictionary<SignalTargetKind, ConflictAreaTooltip>();
		private readonly Dictionary<SelectableKind, SectionsOrObstaclesMode> kindLookup = new Dictionary<SelectableKind, SectionsOrObstaclesMode>();
		private readonly Dictionary<FrameworkElement, Func<ToolTip>> tooltipFactories = new Dictionary<FrameworkElement, Func<ToolTip>>();
		/// <summary>
		/// Built once from the saved NetworkBackgroundColor setting and assigned to the map
		/// background in the constructor.
		/// </summary>
		private SolidColorBrush backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
		private bool autoRefresh = true;

		private static readonly HashSet<NetworkObjectKind> editableKinds = new HashSet<NetworkObjectKind>
		{
			NetworkObjectKind.VehicleInputs,
			NetworkObjectKind.Nodes,
			NetworkObjectKind.PavementMarkings
		};

		/// <summary>
		/// The wiring order matters here because most later steps use elements or objects set up by
		/// earlier ones.
		/// </summary>
		public RouteEditorControl()
		{
			// Must run first, because the named elements used below (viewportCanvas,
			// selectionRectangle, map, hitTester, mapLayersMenu) are created by it and are null
			// before it runs.
			InitializeComponent();
			// The selector draws on viewportCanvas and passes each pointer position through
			// ClampToCanvas; the two callbacks below receive the finished rectangle for
			// ZoomToViewRect and an active flag for ResetAndFocus.
			rectangleSelector = new RectangleSelector(viewportCanvas, selectionRectangle, new Func<Point, Point>(ClampToCanvas));
			rectangleSelector.AddActiveChanged(new Action<Rect>(ZoomToViewRect));
			rectangleSelector.AddActiveChanged(new Action<bool>(ResetAndFocus));
			SubscribeEvents2();
			// Sets the zoom change per mouse-wheel step to 0.125 of a zoom level.
			map.MouseWheelZoomDelta = 0.125;
			map.Background = backgroundBrush;
			InitializeLayers();
			// PropertyChangedEventManager subscribes weakly, so the shared settings object does
			// not keep this control alive; OnMapLayerPropertyChanged runs only for the property
			// name returned by the lookup.
			PropertyChangedEventManager.AddHandler(VHelper.Properties.Settings.Default, OnMapLayerPropertyChanged, RuntimeGuard.Lookup(1924630034));
			hitTester.hoverOwner = new TooltipProvider(ResolveWithNetwork);
			hitTester.SetAnnotationFactory(new Func<double, DrawingVisual>(BuildLinkVisual));
			mapLayersMenu.ToggleMapOverlay(mapScale);
			Unloaded += OnResetClicked;
			HookMeasureEvents();
			RedrawOverlay2();
			SubscribeEvents();
			// Preview events are used so the middle-button handlers run before child elements of
			// the map can handle the same mouse events.
			map.PreviewMouseDown += OnMiddleButtonDown;
			map.PreviewMouseUp += OnMiddleButtonUp;
			map.LostMouseCapture += OnMouseMoved;
			BuildModes();
			RefreshTooltips();
			WireEvents();
		}

		/// <summary>
		/// Returns true only while the active mode handler is a ConflictEditMode; HandleMouseDown2
		/// uses it to decide whether to claim a click.
		/// </summary>
		internal bool IsSimulationRunning()
		{
			return activeModeHandler is ConflictEditMode;
		}

		internal long GetSelectedId()
		{
			return conflictAreaId;
		}

		/// <summary>
		/// Combines and swaps in a loop: if another thread replaced selectionChanged between the
		/// read and CompareExchange, the exchange returns the newer value, the loop retries with
		/// it, and no handler is lost.
		/// </summary>
		internal void AddSelectionChangedHandler(EventHandler handler)
		{
			EventHandler current = selectionChanged;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref selectionChanged, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Same loop with Delegate.Remove; removing a handler that is not attached leaves the
		/// delegate unchanged, so the exchange succeeds and the loop ends after one pass.
		/// </summary>
		internal void RemoveSelectionChangedHandler(EventHandler handler)
		{
			EventHandler current = selectionChanged;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler reduced = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref selectionChanged, reduced, previous);
			} while (current != previous);
		}

		internal void StartSimulationHost()
		{
			conflictMode.Activate();
		}

		internal void StopSimulationHost()
		{
			conflictMode.Deactivate();
		}

		internal void SetSelectedId(long id)
		{
			// Returning on an unchanged id avoids a redundant refresh and event, so repeated
			// clicks on the same area raise nothing.
			if (id == conflictAreaId)
				return;

			conflictAreaId = id;
			// The view is refreshed before the event, so handlers that call GetSelectedId see the
			// new id with an updated view.
			RefreshView();
			selectionChanged?.Invoke(this, EventArgs.Empty);
		}


		private void ClearConflictAreaCache()
		{
			conflictAreaCache = null;
		}

		/// <summary>
		/// Builds and caches hit-test geometry for one conflict area: the roads for Link1 and
		/// Link2, the per-lane distance spans along each road, and a rectangle around the span
		/// endpoints.
		/// </summary>
		private ConflictAreaState GetConflictAreaState(LinkSettings area)
		{
			if (conflictAreaCache == null)
				conflictAreaCache = new Dictionary<long, ConflictAreaState>();

			if (conflictAreaCache.TryGetValue(area.ID, out ConflictAreaState state))
				return state;

			state = new ConflictAreaState
			{
				LeftRoad = GetNetwork2().GetRoad(area.Link1),
				RightRoad = GetNetwork2().GetRoad(area.Link2)
			};

			// Both roads must exist and have at least two polyline points; otherwise the state is
			// cached with no spans and empty bounds, so FindConflictAreaAt never matches that area
			// until the cache is cleared.
			bool hasGeometry = state.LeftRoad != null && state.RightRoad != null
				&& state.LeftRoad.GetPolyline()?.Count >= 2
				&& state.RightRoad.GetPolyline()?.Count >= 2;

			if (hasGeometry)
			{
				// Item1 and Item2 give the start and end distance per lane on the first road, and
				// Item3 and Item4 give them on the second, as the loops below read them.
				var spans = RoadGeometry.GetLaneSpanBounds(state.LeftRoad, state.RightRoad);

				// Lanes are stored 1-based and only when the end lies past the start. With starts
				// [10, 20] and ends [15, 20], lane 1 becomes (1, 10, 15) and lane 2 is skipped as
				// empty; the loop also stops at NumofLanes.
				for (int lane = 0; lane < spans.Item1.Count && lane < state.LeftRoad.NumofLanes; lane++)
				{
					if (spans.Item2[lane] > spans.Item1[lane])
						state.LeftOffsets.Add(Tuple.Create(lane + 1, spans.Item1[lane], spans.Item2[lane]));
				}

				for (int lane = 0; lane < spans.Item3.Count && lane < state.RightRoad.NumofLanes; lane++)
				{
					if (spans.Item4[lane] > spans.Item3[lane])
						state.RightOffsets.Add(Tuple.Create(lane + 1, spans.Item3[lane], spans.Item4[lane]));
				}

				// Bounds grows to include the road point at each span's start and end distance.
				foreach (Tuple<int, double, double> span in state.LeftOffsets)
				{
					state.Bounds.Union(PolylinePosition.PointAtDistance(state.LeftRoad, span.Item2));
					state.Bounds.Union(PolylinePosition.PointAtDistance(state.LeftRoad, span.Item3));
				}

				foreach (Tuple<int, double, double> span in state.RightOffsets)
				{
					state.Bounds.Union(PolylinePosition.PointAtDistance(state.RightRoad, span.Item2));
					state.Bounds.Union(PolylinePosition.PointAtDistance(state.RightRoad, span.Item3));
				}

				// Inflating by the larger GetTotalLaneWidth() of the two roads keeps clicks near the lane edges
				// inside the rectangle; empty bounds stay empty, so the area stays unmatched.
				if (!state.Bounds.IsEmpty)
				{
					double margin = Math.Max(state.LeftRoad.GetTotalLaneWidth(), state.RightRoad.GetTotalLaneWidth());
					state.Bounds.Inflate(margin, margin);
				}
			}

			// The state is cached even when geometry is missing, so such areas are not recomputed
			// on every click.
			conflictAreaCache[area.ID] = state;
			return state;
		}

		/// <summary>
		/// Returns the ID of the first conflict area under the point. It returns 0 when there is no
		/// network, when the point cannot be mapped to content, or when nothing matches.
		/// </summary>
		private long FindConflictAreaAt(Point point)
		{
			if (GetNetwork2() == null || !hitTester.TryMapToContent(point, out Point contentPoint))
				return 0L;

			bool showPassive = VHelper.Properties.Settings.Default.ShowPassiveConflictArea;
			IEnumerable<LinkSettings> areas = GetNetwork2().ConflictAreas.Values;

			// Areas are tested in GetRoadSortKey order and the first hit wins, so that order
			// decides which of several overlapping areas is selected.
			foreach (LinkSettings area in areas.OrderBy(GetRoadSortKey))
			{
				// Areas whose Status equals the looked-up value are skipped unless the
				// ShowPassiveConflictArea setting is on.
				if (!showPassive && area.Status == RuntimeGuard.Lookup(1924632252))
					continue;

				ConflictAreaState state = GetConflictAreaState(area);
				// The cheap rectangle test runs first; the lane test then accepts a point lying in
				// a span of either road.
				if (!state.Bounds.IsEmpty && state.Bounds.Contains(contentPoint)
					&& (IsPointInLanes(state.LeftRoad, state.LeftOffsets, contentPoint) || IsPointInLanes(state.RightRoad, state.RightOffsets, contentPoint)))
					return area.ID;
			}

			return 0L;
		}

		/// <summary>
		/// No spans means false. Otherwise the point is projected onto the road, and the projection
		/// and the lane index derived from it are checked against each span by the filter.
		/// </summary>
		private static bool IsPointInLanes(LinkModel road, List<Tuple<int, double, double>> spans, Point point)
		{
			DistanceFilter filter = new DistanceFilter();
			if (spans.Count == 0)
				return false;

			filter.Measure = PolylinePosition.Project(road, point);
			// Rejects the point when the projection is null or lies farther off the road than half
			// of GetTotalLaneWidth() plus 0.3; with a total width of 7 the limit is 3.8.
			if (filter.Measure.IsNull() || filter.Measure.GetOffset() > road.GetTotalLaneWidth() / 2f + 0.3)
				return false;

			// TargetIndex is the editor's lane nearest the point at the projected distance; each span is then passed to filter.IsInRange, which sees both
			// Measure and TargetIndex.
			filter.TargetIndex = NetworkEditor.GetLaneAt(road, filter.Measure.Distance, point);
			return spans.Any(filter.IsInRange);
		}

		/// <summary>
		/// On a miss, a looked-up message is reported and the selection is left unchanged. On a
		/// hit, the area is selected, validated through OnNetworkChanged(areaId) and the outcome
		/// reported, then auhm gets the same click position.
		/// </summary>
		private void OnMapMouseSelect(MouseButtonEventArgs e)
		{
			long areaId = FindConflictAreaAt(e.GetPosition(hitTester));
			if (areaId == 0L)
			{
				RaiseMessage(RuntimeGuard.Lookup(1924201636));
				return;
			}

			SetSelectedId(areaId);
			// GetNetwork() is not checked for null here, so this path requires a loaded network.
			this.ApplySelectedConflictArea(areaId);
			UpdateConflictHover(e.GetPosition(hitTester));
		}

		/// <summary>
		/// Returns false when conflict editing is not active or no network is loaded, which leaves
		/// the click to other handlers; otherwise it returns true even when no area was hit.
		/// </summary>
		private bool HandleMouseDown2(MouseButtonEventArgs e)
		{
			if (!IsSimulationRunning() || GetNetwork() == null)
				return false;

			Focus();
			// Stored relative to map, while the hit test below uses hitTester coordinates.
			lastClickPoint = e.GetPosition(map);
			long areaId = FindConflictAreaAt(e.GetPosition(hitTester));
			if (areaId != 0L)
			{
				SetSelectedId(areaId);
				// The event is marked handled only on a hit, so a click on empty map still reaches
				// other handlers.
				e.Handled = true;
			}

			return true;
		}
	}
}
