/*
 * Hosts the network map and its distance measurement tool. The constructor hooks the map, layers,
 * overlay and event handlers. Turning the tool on first ends every other editing mode, so only
 * this tool handles map clicks. Each click on the input canvas turns the screen position into a
 * longitude/latitude point and adds the great-circle distance from the previous point to a running
 * total. The path is redrawn on the canvas as a solid line with markers, plus a dashed line to the
 * cursor. The total is shown in feet/miles or metres/kilometres, depending on the loaded network's
 * unit or, with no network, the current region.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MapControl;
using VHelper;

namespace Views
{
    // The map's option list items are the option view model (the global OptionItem is another class).
    using OptionItem = global::OptionViewModel;
    public sealed partial class NetworkMapView : UserControl
    {
        private Point? measureHoverPoint;
        private double measuredDistance;
        private bool measuring;
        private Point? pressPoint;
        private Point? cursorPoint;
        private bool dragged;
        private bool editing;
        private bool savedHitTest;
        private Cursor savedCursor;
        private EditedItemsProvider mapEngine;
        private long selectedDecisionId;
        private long selectedRouteId;
        private Point? mouseDownPoint;
        private bool mouseMoved;
        private object dragItem;
        private List<ConnectorItem> dragCandidates;
        private string lastInfoKey;
        private string pendingNote;
        private bool routeModeActive;
        private EventHandler<NetworkChangedArgs> networkChanged;
        private EventHandler<string> messageRaised;
        private EventHandler editingChanged;
        private EventHandler selectionChanged;
        private EventHandler modeChanged;
        private static Cursor crossCursor;
        private Point lastPointer;
        private Point? dragStart;
        private bool hasDragged;
        private VISSIMLinkConnector draggedConnector;
        private Point dragOffset;
        private bool isEditing;
        private EventHandler editingStarted;
        private long focusedDecisionId;
        private Point? pressPosition;
        private bool hasMoved;
        private bool isPanning;
        private string hoverText;
        private bool isViewMode;
        private EventHandler selectionChanged2;
        private EventHandler modeEntered;
        private EditKind activeLinkId;
        private long activeConnectionId;
        private Point? anchorPoint;
        private bool anchorMoved;
        private bool showObjectIds;
        private string statusText;
        private double trimLength;
        private LanePosition pressedLocation;
        private int pressedLane;
        private Point? pressedPoint;
        private bool isDragging;
        private EditKind currentEditKind;
        private EventHandler editKindChanged;
        private EventHandler editKindStarted;
        private Func<StopSignRecord, VISSIMStopSign, StopSignRecord> stopSignFactory;
        private Func<NetworkEditor.SignalHeadSettings, VISSIMSignalHead, NetworkEditor.SignalHeadSettings> signalHeadFactory;
        private Func<ReducedSpeedAreaRecord, ReducedSpeedArea2, ReducedSpeedAreaRecord> reducedSpeedAreaFactory;
        private Func<DetectorUpdate, DesiredSpeedDecision, DetectorUpdate> desiredSpeedFactory;
        private Func<VehicleAttributeRecord, VISSIMVehicleAttributeDecision, VehicleAttributeRecord> vehicleAttributeFactory;
        private Func<PavementRecord, PavementMarking, PavementRecord> pavementFactory;
        private Func<BusStopRecord, BusStop, BusStopRecord> busStopFactory;
        private Func<ParkingLotRecord, VISSIMParkingLot, ParkingLotRecord> parkingLotFactory;
        private Func<DecisionRecord, Detector, DecisionRecord> detectorFactory;
        private double draggedDistance;
        private EditKind pressedLinkId;
        private long focusedNodeId;
        private long endDecisionId;
        private long endRouteId;
        private Point? dragStart2;
        private Point dragCurrent;
        private Point? dragPivot;
        private bool isDragging2;
        private DrawMode activeNetwork;
        private Point? hoverPoint;
        private List<Point> committedPoints;
        private bool isVertexDragging;
        private Point vertexDragOrigin;
        private List<Point> vertexDragPoints;
        private Point? pressPoint2;
        private bool pressMoved;
        private string hoverMessage;
        private Point? highlightPoint;
        private EditMode editMode;
        private EventHandler NodeSelectionChanged;
        private EventHandler NodeEditStarted;
        private EventHandler SectionSelectionChanged;
        private EventHandler SectionEditStarted;
        private EventHandler ObstacleSelectionChanged;
        private EventHandler ObstacleEditStarted;
        private Func<ConflictRule, NodeInfo, IList<Point>, ConflictRule> conflictRuleFactory;
        private Func<NodeShape, Intersection, NodeShape> nodeShapeFactory;
        private long currentSelectionId;
        private LanePosition dataStore;
        private LanePosition linkAnchorEnd;
        private Point? linkMouseDownPosition;
        private bool linkDragExceeded;
        private bool isDraggingLinkAnchor;
        private bool dragAtStartAnchor;
        private LanePosition dragLinkAnchor;
        private string linkStatusText;
        private bool hasPendingChanges;
        private EventHandler linkSelectionChanged;
        private EventHandler linkModeChanged;
        private Func<RouteModel, PresetItem, RouteModel> routeResolver;
        private RouteModel pendingRoute;
        private long endDistance;
        private LanePosition busAnchorStart;
        private LanePosition busAnchorEnd;
        private ApplyRequest pendingBusRoute;
        private Point? busMouseDownPosition;
        private bool busDragExceeded;
        private bool isDraggingBusAnchor;
        private bool dragAtStartBusAnchor;
        private LanePosition dragBusAnchor;
        private string busStatusText;
        private bool isBusModeEnabled;
        private EventHandler busSelectionChanged;
        private EventHandler busModeChanged;
        private Func<ApplyRequest, ApplyItem, ApplyRequest> busRouteResolver;
        private long focusedConflictAreaId;
        private Dictionary<long, ConflictAreaInfo> conflictAreaCache;
        private string conflictTooltip;
        private bool isActive;
        private EventHandler SelectedConflictChanged;
        private EventHandler EditingStarted;
        private Point? dragStartPoint;
        private long focusedMarkerId;
        private LanePosition firstPosition;
        private int firstLaneIndex;
        private LanePosition pendingConflict;
        private int pendingLane;
        private PendingLinkRef pendingLinkRef;
        private Point? dragPoint;
        private bool isDragging3;
        private bool isMarkerDragging;
        private LanePosition dragPosition;
        private int draggedLane;
        private string ruleTooltip;
        private bool isPriorityEditing;
        private EventHandler PriorityRuleChanged;
        private EventHandler PriorityEditStarted;
        private Func<PendingLinkRef, VISSIMPriorityRule, PendingLinkRef> ruleFactory;
        private OverlayStyle activeOverlay;
        private Func<ActionResult> currentResultProvider;
        private Point? routeStartPoint;
        private bool isRouteModified;
        private Point lastRoutePoint;
        private LanePosition routeStartConflict;
        private string defaultText;
        private bool mouseHandled;
        private EventHandler<long> connectorSelected;
        private Func<RouteRequest, Action<IList<float>>, RouteRequest> routeSolver;
        private ConnectorSelection cachedRouteSearch;
        private DateTime lastToolTipTime;
        private EventHandler layersChanged;
        private EventHandler layersReset;
        private List<LayerEntry> layerEntries;
        private Dictionary<RadioButton, ButtonInfo> radioSettings;
        private DateTime lastLayerToggleReset;
        private LayerEntry activeLayerEntry;
        private bool layersReady;
        private VHelperFile loadedFile;
        private bool networkLoaded;
        private Point? selectionStart;
        private bool isSelecting;
        private MapTileLayer geoapifyLayer;
        private string lastApiKey;
        private bool wasGeoapifyActive;
        private bool legendVisible;
        private EventHandler legendVisibilityChanged;
        private bool infoVisible;
        private EventHandler visibilityChanged;
        private VISSIMVisualBuilder visualBuilder;
        private DrawingVisual mainVisual;
        private List<VISSIMLinkConnector> linkConnectors;
        private Point? panAnchor;
        private EventHandler<object> itemSelected;
        private readonly List<Point> measurePoints = new List<Point>();
        private readonly ListGuard listGuard = new ListGuard();
        private bool overlayEnabled = true;
        private readonly Dictionary<Tuple<long, long>, List<ConnectorItem>> cachedPaths = new Dictionary<Tuple<long, long>, List<ConnectorItem>>();
        private readonly RouteState routeState = new RouteState();
        private EditMode2 currentMode = default(EditMode2);
        private readonly List<Point> drawnPoints = new List<Point>();
        private int draggedVertexIndex = -1;
        private int conflictMarkerIndex = -1;
        private readonly List<Point> routePoints = new List<Point>();
        private readonly Dictionary<FrameworkElement, Func<ToolTip>> toolTipFactories = new Dictionary<FrameworkElement, Func<ToolTip>>();
        private readonly Dictionary<FrameworkElement, KeyValuePair<string, string>> toolTipSummaries = new Dictionary<FrameworkElement, KeyValuePair<string, string>>();
        private readonly Dictionary<Tuple<long, long>, List<ConnectorItem>> reverseRouteLinks = new Dictionary<Tuple<long, long>, List<ConnectorItem>>();
        private readonly List<OptionItem> optionItems = new List<OptionItem>();
        private SolidColorBrush mapBackground = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
        private bool autoRefresh = true;

        /// <summary>
        /// The order matters: InitializeComponent must run first, because every later step uses the
        /// named map, layers and menu elements it creates. Several separate handlers attach to
        /// Unloaded and SizeChanged, and each one does its own part of the cleanup or relayout.
        /// </summary>
        public NetworkMapView()
        {
            InitializeComponent();
            AttachGuard();
            // Smaller values give finer zoom steps for each mouse wheel notch.
            MapView.MouseWheelZoomDelta = 0.125;
            MapView.Background = mapBackground;
            InitializeLayers();
            // PropertyChangedEventManager subscribes weakly, so the application-wide settings
            // object does not keep this view alive after it is discarded.
            PropertyChangedEventManager.AddHandler(VHelper.Properties.Settings.Default, OnLayerPropertyChanged, ResourceStrings.GetString(752243588));
            OverlayLayer.HoverTarget = new HoverTarget(GetBehaviorValue);
            OverlayLayer.SetMarkerFactory(BuildBehaviorVisual);
            LayersMenu.ToggleMapOverlay(ScaleBar);
            Unloaded += OnResetRequested;
            AttachMapHandlers();
            DrawRouteVisuals();
            WireEventHandlers();
            MapView.PreviewMouseDown += OnPanMouseDown;
            MapView.PreviewMouseUp += OnPanMouseUp;
            AssignToolTips();
            InitializeBindings();
        }

        /// <summary>
        /// A fixed set of three button kinds shared by all instances.
        /// </summary>
        static readonly HashSet<ButtonInfo> defaultKinds = new HashSet<ButtonInfo> { ButtonInfo.VehicleInputs, ButtonInfo.Nodes, ButtonInfo.PavementMarkings };
        /// <summary>
        /// One HttpClient is shared by all instances, so connections are reused rather than opened
        /// per request. Any request slower than ten seconds is cancelled.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10d) };

        /// <summary>
        /// Every measurement handler checks this flag, so mouse events that arrive after the tool
        /// is turned off are ignored.
        /// </summary>
        bool IsMeasuring
        {
            get => measuring;
            set => measuring = value;
        }

        /// <summary>
        /// SizeChanged and Unloaded can each have several subscribers in this class; this method
        /// adds one handler to each.
        /// </summary>
        private void AttachMapHandlers()
        {
            MapView.SizeChanged += OnMapSizeChanged;
            Unloaded += OnLoadedReset;
        }

        /// <summary>
        /// Switches the distance measurement tool on or off to match its toggle button.
        /// </summary>
        private void OnMeasureToolClick(object sender, RoutedEventArgs e)
        {
            if (MeasureToggle.IsChecked == true) DistanceMeasurementToolActivate();
            else DistanceMeasurementToolDeactivate();
        }

        /// <summary>
        /// Ends every other tool and editing mode before showing the measurement canvas, so no
        /// other mode reacts to the same clicks. Setting IsChecked in code does not raise Click, so
        /// this does not call OnMeasureToolClick again.
        /// </summary>
        private void DistanceMeasurementToolActivate()
        {
            HideSelectionOverlay();
            GetListGuard().CancelDrawing();
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();

            // A new session always starts from zero points and zero distance, even if an earlier
            // session was cancelled part way.
            measurePoints.Clear();
            measuredDistance = 0;
            IsMeasuring = true;
            MeasureInputCanvas.Visibility = Visibility.Visible;
            MeasureToggle.IsChecked = true;
            MeasureText.Visibility = Visibility.Visible;
            UpdateMeasureText();
            // Focus goes to the input canvas so keyboard input goes to the measurement tool rather
            // than the map.
            MeasureInputCanvas.Focus();
            RefreshToolChecks();
        }

        private void DistanceMeasurementToolDeactivate()
        {
            // This guard makes the method safe to call twice, from the toggle and from the cancel
            // handler, without running RefreshToolChecks again.
            if (!IsMeasuring)
                return;

            IsMeasuring = false;
            measurePoints.Clear();
            measureHoverPoint = null;
            measuredDistance = 0;
            MeasureInputCanvas.Visibility = Visibility.Collapsed;
            MeasureToggle.IsChecked = false;
            MeasureText.Visibility = Visibility.Collapsed;
            // Removes the drawn line and markers; DrawMeasurement would do nothing now that the
            // flag is off.
            MeasureCanvas.Children.Clear();
            RefreshToolChecks();
        }

        /// <summary>
        /// Adds one vertex for each click. ViewToLocation returns null for points outside the map
        /// projection, and such clicks are ignored. The total grows one leg at a time: for clicks
        /// A, B, C it is d(A,B) after B and d(A,B) + d(B,C) after C.
        /// </summary>
        private void OnMeasureMouseDown(object sender, MouseButtonEventArgs e)
        {
            var location = MapView.ViewToLocation(e.GetPosition(MeasureInputCanvas));
            if (location == null)
                return;

            // Points store longitude in X and latitude in Y. The longitude is normalized so that
            // repeated world copies map to one range.
            var v = new Point(Location.NormalizeLongitude(location.Longitude), location.Latitude);
            if (measurePoints.Count > 0)
                measuredDistance += GetDistance(measurePoints[measurePoints.Count - 1], v);

            measurePoints.Add(v);
            // The dashed preview line is cleared after a click and comes back on the next mouse
            // move.
            measureHoverPoint = null;
            UpdateMeasureText();
            DrawMeasurement();
            MeasureInputCanvas.Focus();
            // Marking the event handled keeps the click from reaching the map's own mouse
            // handling, such as panning.
            e.Handled = true;
        }

        private void OnMeasureMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsMeasuring)
                return;

            var location = MapView.ViewToLocation(e.GetPosition(MeasureInputCanvas));
            // A position that cannot be projected clears the preview instead of keeping an old
            // cursor point.
            measureHoverPoint = location != null ? new Point(Location.NormalizeLongitude(location.Longitude), location.Latitude) : default(Point?);
            DrawMeasurement();
        }

        private void OnMeasureMouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsMeasuring)
                return;

            // Leaving the canvas removes the dashed preview, but the placed points stay.
            measureHoverPoint = null;
            DrawMeasurement();
        }

        private void OnMeasureCancelClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsMeasuring)
                return;

            DistanceMeasurementToolDeactivate();

            // Gives keyboard focus back to the view, because the input canvas it was on is now
            // collapsed.
            Focus();
            e.Handled = true;
        }

        private void UpdateMeasureText()
        {
            // With a network loaded, a ShortDistanceUnit of 1 selects imperial units. With no
            // network, a non-metric current region selects imperial.
            var imperial = CurrentNetwork() != null ? CurrentNetwork().ShortDistanceUnit == 1 : !RegionInfo.CurrentRegion.IsMetric;
            // The thresholds are one mile (1609.344 m) and one kilometre. For example, 800 m in
            // imperial shows as feet, 2000 m as miles; in metric, 999 m shows as metres and 1500 m
            // as kilometres.
            var displayMode = imperial
                ? (measuredDistance < 1609.344 ? DistanceUnit.Feet : DistanceUnit.Miles)
                : (measuredDistance < 1000d ? DistanceUnit.Meters : DistanceUnit.Kilometers);
            // Feet and metres are shown with no decimals; miles and kilometres with two.
            var distance = UnitConverter.FormatDistance(measuredDistance, displayMode, displayMode == DistanceUnit.Feet || displayMode == DistanceUnit.Meters ? 0 : 2);

            MeasureText.Inlines.Clear();
            // The distance is shown in semibold, followed by a second resource text in dim grey.
            MeasureText.Inlines.Add(new Run(ResourceStrings.GetString(751970538) + distance) { FontWeight = FontWeights.SemiBold });
            MeasureText.Inlines.Add(new Run(ResourceStrings.GetString(752034608)) { Foreground = Brushes.DimGray });
        }

        /// <summary>
        /// Rebuilds the whole canvas on each call, after every click, mouse move and mouse leave,
        /// so no old shapes stay behind. It returns early if the canvas is not available yet.
        /// </summary>
        private void DrawMeasurement()
        {
            if (MeasureCanvas == null)
                return;

            MeasureCanvas.Children.Clear();
            if (!IsMeasuring || measurePoints.Count == 0)
                return;

            // Each stored geographic point is projected to current view coordinates, so the
            // drawing is only right for the zoom and pan at the time of the call.
            var pc = new PointCollection(measurePoints.Select(ToScreenPoint));

            // If any point projects to NaN or infinity, nothing is drawn, so no shape gets invalid
            // coordinates.
            if (pc.Any(p => double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsInfinity(p.X) || double.IsInfinity(p.Y)))
                return;

            // A single point gets only its marker; a line needs at least two points.
            if (pc.Count > 1)
                MeasureCanvas.Children.Add(new Polyline { Points = pc, Stroke = Brushes.DodgerBlue, StrokeThickness = 3d });

            if (measureHoverPoint.HasValue)
            {
                var p = ToScreenPoint(measureHoverPoint.Value);
                // The dashed preview runs from the last placed point to the cursor and is left out
                // if the cursor does not project to finite coordinates.
                if (IsFinitePoint(p))
                    MeasureCanvas.Children.Add(new Polyline { Points = new PointCollection { pc[pc.Count - 1], p }, Stroke = Brushes.DodgerBlue, StrokeThickness = 2d, StrokeDashArray = new DoubleCollection { 4d, 3d } });
            }

            // Markers are 9 px circles. Offsetting by 4.5, half their width, centres each one on
            // its vertex.
            foreach (var v in pc)
            {
                var ellipse = new Ellipse { Width = 9d, Height = 9d, Fill = Brushes.White, Stroke = Brushes.DodgerBlue, StrokeThickness = 2d };
                Canvas.SetLeft(ellipse, v.X - 4.5d);
                Canvas.SetTop(ellipse, v.Y - 4.5d);
                MeasureCanvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// The haversine formula on a sphere. The factor is twice the Earth's mean radius in
        /// metres, so the result is in metres, which matches the metre thresholds in
        /// UpdateMeasureText.
        /// </summary>
        private static double GetDistance(Point a, Point b)
        {
            var lat1 = a.Y * (Math.PI / 180d);
            var lat2 = b.Y * (Math.PI / 180d);
            var dLat = (b.Y - a.Y) * (Math.PI / 180d);
            // Normalizing the longitude difference takes the short way across the antimeridian.
            // For example, 179 to -179 counts as 2 degrees, not -358.
            var dLon = Location.NormalizeLongitude(b.X - a.X) * (Math.PI / 180d);
            var sinLat = Math.Sin(dLat / 2d);
            var sinLon = Math.Sin(dLon / 2d);
            var h = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
            // Clamping h to the range 0 to 1 keeps Sqrt and Asin from returning NaN when rounding
            // pushes h slightly outside that range.
            return 12742017.6 * Math.Asin(Math.Min(1d, Math.Sqrt(Math.Max(0d, h))));
        }

        /// <summary>
        /// Returns the single guard created with the view; the field is readonly, so callers always
        /// get the same instance.
        /// </summary>
        internal ListGuard GetListGuard()
        {
            return listGuard;
        }

        internal bool IsOverlayEnabled()
        {
            return overlayEnabled;
        }

        /// <summary>
        /// Redraws the overlay at once, so the change shows without waiting for another event.
        /// </summary>
        internal void SetOverlayEnabled(bool a)
        {
            overlayEnabled = a;
            RedrawOverlay();
        }

        /// <summary>
        /// Called from the constructor right after InitializeComponent. Any change reported by the
        /// guard triggers ResetViews2.
        /// </summary>
        void AttachGuard()
        {
            GetListGuard().AddChangedHandler(ResetViews2);
            MapView.SizeChanged += OnPanelSizeChanged;
            Unloaded += OnFlushRequested;
        }

        /// <summary>
        /// Passes the polygons to the guard as given; its changed handler then refreshes the views.
        /// </summary>
        internal void SetDownloadPolygons(List<OsmDownloadPolygon> a)
        {
            GetListGuard().LoadPolygons(a);
        }
    }
}
