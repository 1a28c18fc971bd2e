/*
 * Builds WPF drawing visuals for a traffic network and its diagrams. CreateMainVisual stores the
 * network and file, makes a fresh root visual, reads the display DPI and applies display settings
 * for the duration of the build; BuildDiagram then hands a shared render context to the renderer
 * chosen by the diagram kind. For the network map, BuildVISSIMNetworkVisuals clears the per-build
 * state and runs the static stage list in order. Each stage is gated by its predicate, and a
 * failing stage is logged and skipped. Every stage appends frozen drawings to the same root
 * visual, so stages that run later draw on top, except the volume band layer, which is inserted at
 * a stored index. Road visuals carry their link in Tag so they can be identified later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OsmSharp;
using OsmSharp.Streams;
using NLog;
using System.Runtime.CompilerServices;
using Views;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Attached property registered with this builder type as its owner. Its value type is
        /// DrawingVisual.
        /// </summary>
        internal static readonly DependencyProperty DrawingVisualProperty = DependencyProperty.RegisterAttached(RuntimeGuard.Lookup(1924172995), typeof(DrawingVisual), typeof(VISSIMVisualBuilder));

        /// <summary>
        /// Root visual that every build step adds to. CreateMainVisual replaces it on each call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DrawingVisual rootVisual;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMNetwork _network;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _suppressSelectionPathHighlights;
        /// <summary>
        /// Child position in the root visual where the volume band layer is inserted.
        /// CreateMainVisual resets it to 0, so the bands sit beneath every child already present
        /// and draw under them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _mainVisualInsertIndex;

        private VHelperFile _vHelperFile;
        /// <summary>
        /// When null, GetCurrentContext falls back to the file's shared settings instance.
        /// UseContext swaps this field for the length of a build.
        /// </summary>
        private DisplaySettings _displaySettings;
        /// <summary>
        /// Reset to null at the start of every BuildVISSIMNetworkVisuals run.
        /// </summary>
        private NetworkEvaluationContext _evaluationContext;
        private Dictionary<long, DataCollectionMeasurement> _measurements;
        /// <summary>
        /// Both lists are cleared at the start of every BuildVISSIMNetworkVisuals run, so they only
        /// ever hold visuals from the current build.
        /// </summary>
        private readonly List<DrawingVisual> segmentVisuals = new List<DrawingVisual>();
        private readonly List<DrawingVisual> connectorVisuals = new List<DrawingVisual>();
        /// <summary>
        /// Pixels per DIP used when measuring text. It keeps the 1.25 default until
        /// CreateMainVisual reads the DPI of the root visual.
        /// </summary>
        private double dipScale = 1.25;
        /// <summary>
        /// Measured text sizes keyed by text, font size and alignment. The brush is not part of the
        /// key, so the same text measured with another brush reuses the first result. Cleared at
        /// the start of each network build.
        /// </summary>
        private readonly Dictionary<Tuple<string, double, TextAlignment>, Tuple<double, double>> textMeasureCache = new Dictionary<Tuple<string, double, TextAlignment>, Tuple<double, double>>();
        #region VISSIM Network Visual

        public VISSIMVisualBuilder()
        {

        }


        /// <summary>
        /// Weakly keyed table: an entry lives only as long as its key pen is still referenced
        /// somewhere else.
        /// </summary>
        private static readonly ConditionalWeakTable<Pen, Pen> PenCache = new ConditionalWeakTable<Pen, Pen>();

        internal static readonly Color ReturnMainlineOriginColor = Color.FromRgb(208, 31, 158);

        /// <summary>
        /// True only when the demand is calculated by segment and the mode is Calculated. For
        /// example, calculated-by-segment with Difference mode gives false, so whole-link bands are
        /// drawn.
        /// </summary>
        internal static bool ShouldUseCalculatedBandwidth(bool calculatedBySegment, VolumeBandwidthMode bandwidthMode)
        {
            return calculatedBySegment &&
                   bandwidthMode == VolumeBandwidthMode.Calculated;
        }

        /// <summary>
        /// Builds the volume band layer as one child visual. In segment mode the navigation graph
        /// and each link's distance maps are prepared before any band is computed.
        /// </summary>
        internal void BuildVolumeBandwidthVisual()
        {
            var segmentMode = VISSIMVisualBuilder.ShouldUseCalculatedBandwidth(
                this.Network.DemandVolumeCalculatedBySegment,
                this.GetCurrentContext().VolumeBandwidthMode);

            if (segmentMode)
            {
                this.Network.EnsureNavigationGraphBuilt();
                foreach (LinkModel linkConnector in this.Network.LinkConnectorsDict.Values)
                {
                    linkConnector.EnsureDistanceMaps();
                }
            }

            var visual = new DrawingVisual();
            this.BuildLinkBandwidth(visual, segmentMode);

            // Adds the layer only if at least one band was drawn. Math.Min clamps the insert
            // position: a stored index of 5 with 3 children inserts at 3, the end, instead of
            // throwing.
            if (visual.Children.Count > 0)
            {
                this.MainVisual.Children.Insert(Math.Min(this._mainVisualInsertIndex, this.MainVisual.Children.Count), visual);
            }
        }

        private void BuildLinkBandwidth(DrawingVisual visual, bool calculatedBySegment)
        {
            if (this.Network.Links.Count == 0)
            {
                return;
            }

            // Picks the volume that maps to full band width: the largest absolute demand
            // difference in Difference mode, otherwise the largest segment or whole-link demand.
            var normalizedMaximum = this.GetCurrentContext().VolumeBandwidthMode == VolumeBandwidthMode.Difference
                ? this.Network.GetMaxAbsDifference_Demand_UserDefined()
                : calculatedBySegment
                    ? this.Network.GetMaxDemandVolume_Segment()
                    : this.Network.GetMaxDemandVolume();
            // No positive maximum means there is no demand to draw, and it also keeps the division
            // on the next lines away from zero or negative values.
            if (normalizedMaximum <= 0)
            {
                return;
            }

            // Largest per-link value returned by the callback, taken over all links.
            var maximumBandwidth = this.Network.Links.Values.Max(new Func<LinkGeometry, float>(DelegateCache.Callbacks.GetRect));
            // Scale factor passed to each band. For example, a maximum of 20, a normalized maximum
            // of 4000 and a user scale of 1.5 give 20 / 4000 * 1.5 = 0.0075.
            var normalizingDenominator = maximumBandwidth / normalizedMaximum * this.GetCurrentContext().VolumeBandwidthScale;
            this.BuildLinkBandwidthVisuals(visual, normalizingDenominator, calculatedBySegment);
        }

        private void BuildLinkBandwidthVisuals(DrawingVisual visual, double normalizingDenominator, bool calculatedBySegment)
        {
            foreach (var link in this.AllVehicleContainers)
            {
                // In segment mode a LinkGeometry gets one band per key of its volume map. Any
                // other model, such as a connector, gets a single band with segment id 0, while
                // the segment-mode flag is still passed through.
                if (calculatedBySegment && link is LinkGeometry calculatedLink)
                {
                    foreach (var segmentId in calculatedLink.GetVolumeByKey().Keys)
                    {
                        this.DrawLinkBandwidth(
                            visual,
                            calculatedLink,
                            normalizingDenominator,
                            calculatedBySegment: true,
                            segmentId: segmentId);
                    }
                }
                else
                {
                    this.DrawLinkBandwidth(visual, link, normalizingDenominator, calculatedBySegment, segmentId: 0);
                }
            }
        }

        /// <summary>
        /// Asks the link to compute its band outline, draws it as one closed, filled polygon,
        /// freezes it and adds it to the layer.
        /// </summary>
        private void DrawLinkBandwidth(
            DrawingVisual visual,
            LinkModel link,
            double normalizingDenominator,
            bool calculatedBySegment,
            int segmentId)
        {
            var drawing = new DrawingVisual();
            var drawingContext = drawing.RenderOpen();
            var streamGeometry = new StreamGeometry();
            var geometryContext = streamGeometry.Open();
            // Fills the point list that GetVolumeBandPoints reads on the following lines. It must
            // run before that list is read.
            link.BuildVolumeBand(normalizingDenominator, calculatedBySegment, segmentId);

            // An empty outline produces no child. The drawing context is closed so the unused
            // drawing is finished.
            if (link.GetVolumeBandPoints().Count == 0)
            {
                drawingContext.Close();
                return;
            }

            geometryContext.BeginFigure(link.GetVolumeBandPoints()[0], isFilled: true, isClosed: true);
            for (var i = 1; i < link.GetVolumeBandPoints().Count; i++)
            {
                geometryContext.LineTo(link.GetVolumeBandPoints()[i], isStroked: true, isSmoothJoin: true);
            }

            geometryContext.Close();
            streamGeometry.Freeze();

            Brush fill;
            Pen outline;
            this.GetBandwidthBrushAndPen(link, out fill, out outline);
            drawingContext.DrawGeometry(fill, outline, streamGeometry);
            drawingContext.Close();
            drawing.Drawing.Freeze();

            // In segment mode the Tag holds a LaneAssignment with the link, the segment id and the
            // Split kind; otherwise it holds the link itself. This lets each band be identified at
            // segment or link level.
            if (calculatedBySegment)
            {
                drawing.SetValue(FrameworkElement.TagProperty, new LaneAssignment(link, segmentId, ConnectorKind.Split));
            }
            else
            {
                drawing.SetValue(FrameworkElement.TagProperty, link);
            }

            visual.Children.Add(drawing);
        }

        /// <summary>
        /// Calculated mode always uses the legend's band brush and halo pen. Other modes colour by
        /// the sign of the vehicle-type total minus the link's own total: 1200 - 1000 = 200 gives
        /// green, while equal totals or a negative result give red.
        /// </summary>
        private void GetBandwidthBrushAndPen(LinkModel link, out Brush fill, out Pen outline)
        {
            if (this.GetCurrentContext().VolumeBandwidthMode == VolumeBandwidthMode.Calculated)
            {
                fill = this.GetRenderPens().GetBandwidthBrush();
                outline = this.GetRenderPens().GetHaloPen();
                return;
            }

            var balance = link.GetTotalVolumeOfVehicleTypes() - link.GetOwnTotalVolume();
            if (balance > 0)
            {
                fill = NetworkPalette.GreenBrushFaint;
                outline = NetworkPalette.GreenPen;
            }
            else
            {
                fill = NetworkPalette.RedBrushSoft;
                outline = NetworkPalette.RedPenSoft;
            }
        }

        public DrawingVisual MainVisual
        {
            get
            {
                return this.rootVisual;
            }
        }

        private void SetMainVisual(DrawingVisual visual)
        {
            this.rootVisual = visual;
        }

        public VISSIMNetwork Network
        {
            get
            {
                return this._network;
            }
            set
            {
                this._network = value;
            }
        }

        public bool SuppressSelectionPathHighlights
        {
            get
            {
                return this._suppressSelectionPathHighlights;
            }
            set
            {
                this._suppressSelectionPathHighlights = value;
            }
        }

        internal int GetInsertIndex()
        {
            return this._mainVisualInsertIndex;
        }

        private void SetInsertIndex(int index)
        {
            this._mainVisualInsertIndex = index;
        }

        /// <summary>
        /// Uses the settings set by UseContext if there are any, otherwise the shared instance for
        /// the current file.
        /// </summary>
        internal DisplaySettings GetCurrentContext()
        {
            return this._displaySettings ?? DisplaySettings.GetSettingsInstance(this._vHelperFile);
        }

        internal RenderStyles GetRenderPens()
        {
            return this.GetCurrentContext().GetLegendBuilder();
        }

        /// <summary>
        /// The restorer is created with the settings in place before the swap, so a caller can
        /// limit the change to a using block, as CreateMainVisual does.
        /// </summary>
        internal IDisposable UseContext(DisplaySettings settings)
        {
            var restorer = new BuilderStateRestorer(this, this._displaySettings);
            this._displaySettings = settings;
            return restorer;
        }

        /// <summary>
        /// Node diagram settings for the node key currently selected in the display settings.
        /// </summary>
        private NodeDisplaySettings GetVehicleDataSource()
        {
            return this.GetCurrentContext().CreateNodeDiagram(this.GetCurrentContext().GetNodeDiagramLabelText());
        }

        /// <summary>
        /// On a miss, the size is measured with the current dipScale and stored. Later calls with
        /// the same text, size and alignment skip the measurement.
        /// </summary>
        private Tuple<double, double> MeasureText(string text, double fontSize, Brush brush, TextAlignment alignment)
        {
            var key = Tuple.Create(text, fontSize, alignment);
            Tuple<double, double> size;
            if (!this.textMeasureCache.TryGetValue(key, out size))
            {
                this.textMeasureCache.Add(key, size = DrawingHelper.MeasureText(text, fontSize, brush, alignment, this.dipScale));
            }

            return size;
        }

        /// <summary>
        /// Entry point for one diagram. A null network returns at once and leaves the previous root
        /// visual in place. A null file throws after the network has already been assigned.
        /// </summary>
        public void CreateMainVisual(VISSIMNetwork network, ImportMode vType, VHelperFile vHelperFile, IList<FreewaySegment> segments = null, IReadOnlyList<SegmentLaneSet> segmentVolumeData = null, IReadOnlyList<CorridorSegmentInfo> congestionData = null, ItemCollection2 odArcData = null, LookupState diagramRequest = null)
        {
            this.Network = network;
            if (this.Network == null)
            {
                return;
            }

            this._vHelperFile = vHelperFile ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924173076));
            // A new root visual and insert index 0 for every diagram. The DPI is read from the new
            // visual so that text measurement matches the display.
            this.SetMainVisual(new DrawingVisual());
            this.SetInsertIndex(0);
            this.dipScale = VisualTreeHelper.GetDpi(this.MainVisual).PixelsPerDip;
            // The current settings are reused only when they belong to this exact file object
            // (reference identity); otherwise new settings are made from the application defaults.
            var settings = this._displaySettings != null && ReferenceEquals(this._displaySettings.GetHelperFile(), this._vHelperFile)
                ? this._displaySettings
                : DisplaySettings.Create(VHelper.Properties.Settings.Default, this._vHelperFile);
            using (this.UseContext(settings))
            {
                // A missing diagram request is replaced by an empty LookupState, so the renderers
                // never receive null.
                this.BuildDiagram(vType, segments, segmentVolumeData, congestionData, odArcData, diagramRequest ?? LookupState.Empty());
            }
        }

        private void BuildDiagram(ImportMode vType, IList<FreewaySegment> segments, IReadOnlyList<SegmentLaneSet> segmentVolumeData, IReadOnlyList<CorridorSegmentInfo> congestionData, ItemCollection2 odArcData, LookupState diagramRequest)
        {
            // One shared context gives every renderer the same network, root visual, DPI scale,
            // builder, file, settings and request.
            var context = new NetworkRenderContext(this.Network, this.MainVisual, this.dipScale, this, this._vHelperFile, this.GetCurrentContext(), diagramRequest);
            this._vHelperFile.GetSelectedGeneralPurposePathSequence();
            switch (vType)
            {
                case ImportMode.Network:
                    new MapRefreshAction(context).RenderAll();
                    break;
                case ImportMode.TimeSpaceDiagram:
                    new TimeSpaceDiagramRenderer(context).RenderAll();
                    break;
                case ImportMode.SpeedContourDiagram:
                    var diagram = new CorridorDiagram(context);
                    new SpeedHeatmapRenderer(context, diagram).RenderAll();
                    break;
                case ImportMode.TravelTimeDiagram:
                    new TravelTimeRenderer(context).RenderAll();
                    break;
                default:
                    this.BuildCorridorDiagram(vType, context, segments, segmentVolumeData, congestionData, odArcData);
                    break;
            }
        }

        // The other diagram kinds, in VISSIMVisualBuilder.Aside.cs until their renderers build.
        partial void BuildCorridorDiagram(ImportMode vType, NetworkRenderContext context, IList<FreewaySegment> segments, IReadOnlyList<SegmentLaneSet> segmentVolumeData, IReadOnlyList<CorridorSegmentInfo> congestionData, ItemCollection2 odArcData);

        /// <summary>
        /// Turns one legend item into a stage: the item key becomes the stage name, and the holder
        /// supplies both the predicate and the action.
        /// </summary>
        private static NamedRule CreateVisualBuilderStep(LegendItem item)
        {
            var holder = new CommandHolder();
            holder.Source = item;
            return new NamedRule(holder.Source.Key, holder.Evaluate, holder.Execute);
        }

        /// <summary>
        /// Runs the full network map build. Caches and per-build lists are reset first so that
        /// nothing from a previous network leaks in.
        /// </summary>
        public void BuildVISSIMNetworkVisuals()
        {
            this.segmentVisuals.Clear();
            this.connectorVisuals.Clear();
            this._evaluationContext = null;
            this._measurements = null;
            this.textMeasureCache.Clear();

            foreach (var stage in VISSIMVisualBuilder.VisualBuildStages)
            {
                // A stage whose predicate returns false for this builder is skipped without
                // running.
                if (!stage.GetPredicate()(this)) continue;

                try
                {
                    stage.GetAction()(this);
                }
                catch (Exception ex)
                {
                    // A failing stage is logged under its name and the loop goes on. The result
                    // can therefore be a partial map in which only the failing stage's visuals are
                    // missing.
                    LogBroker.PublishError(this, RuntimeGuard.Lookup(1924173506) + stage.Name + RuntimeGuard.Lookup(1924545334), ex);
                }
            }
        }



        /// <summary>
        /// The LinkDisplay setting chooses the drawing. CenterLine with per-segment volume builds
        /// graph segment visuals: SegmentProfile items go to the connector builder and all others
        /// are cast to LinkGeometry, a cast that throws for any other type. A LinkDisplay value not
        /// handled here draws nothing.
        /// </summary>
        private void BuildLinkDisplayVisuals()
        {
            var useBatched = this.Network.ProjectSettings.CalcVolumeBySegment;
            if (this.GetCurrentContext().LinkDisplay == LaneCategory.CenterLine)
            {
                if (useBatched)
                {
                    foreach (var alink in this.AllVehicleContainers)
                    {
                        if (alink is SegmentProfile connector)
                        {
                            this.BuildConnectorGraphSegmentDV(connector);
                        }
                        else
                        {
                            this.BuildLinkGraphSegmentDV((LinkGeometry)alink);
                        }
                    }
                }
                else
                {
                    this.BuildLC_CenterLineDV();
                }
            }
            else if (this.GetCurrentContext().LinkDisplay == LaneCategory.Normal)
            {
                this.BuildLC_NormalDV();
            }
            else if (this.GetCurrentContext().LinkDisplay == LaneCategory.AllLanes)
            {
                this.BuildLC_AllLanesDV();
            }
        }

        /// <summary>
        /// Each highlight is independent. They are drawn in this order, so a later highlight covers
        /// an earlier one where they overlap.
        /// </summary>
        private void BuildHighlightPaths()
        {
            if (this.GetCurrentContext().HighlightRoute)
            {
                this.BuildRouteHighlightPathDV();
            }

            if (this.GetCurrentContext().HighlightTTRoute)
            {
                this.BuildTTHighlightPathDV();
            }

            if (this.Network.HighlightBusLineIDs.Count > 0)
            {
                this.BuildBusLineHighlightDV();
            }

            if (this.GetCurrentContext().HighlightDTAPath)
            {
                this.BuildDTAHighlightPathDV();
            }
        }



        /// <summary>
        /// Non-finite bounds draw nothing.
        /// </summary>
        internal void BuildNetworkBoundsVisual()
        {
            var bounds = this.Network.Bounds;
            if (RoadGeometry.IsBoundsFinite(bounds))
            {
                // The four bounds values act as the left, top, right and bottom edges. For
                // example, 100, 200, 400 and 500 give a rectangle at (100, 200) of size 300 by
                // 300.
                var rect = new Rect(new Point(bounds.GetBias(), bounds.GetMeanAbsoluteError()), new Size(bounds.GetRootMeanSquaredError() - bounds.GetBias(), bounds.GetCorrelation() - bounds.GetMeanAbsoluteError()));
                var drawing = new DrawingVisual();
                var dc = drawing.RenderOpen();
                // Stroked with a transparent pen, so the network extent becomes part of the
                // drawing without showing a visible line.
                var borderPen = NetworkPalette.TransparentPen;
                dc.DrawRectangle(null, borderPen, rect);
                dc.Close();
                drawing.Drawing.Freeze();
                this.MainVisual.Children.Add(drawing);
            }
        }

        #region Link/Connector Volume Polylines Visual

        /// <summary>
        /// Creates cumulative distance list from segment length data.
        /// </summary>
        internal static List<double> ComputeCumulativeSums(IList<double?> segmentLengthDataList)
        {
            // The list always starts at 0 and holds one more entry than the input, with null
            // lengths counted as 0. For example, [100, null, 50] gives [0, 100, 100, 150], and a
            // null input gives [0].
            List<double> distList = new List<double> { 0 };
            double distCum = 0;

            if (segmentLengthDataList != null)
            {
                foreach (double? segment in segmentLengthDataList)
                {
                    distCum += segment ?? 0;
                    distList.Add(distCum);
                }
            }

            return distList;
        }

        /// <summary>
        /// Builds lane drawing visual with all lane geometries and annotations.
        /// </summary>
        public void BuildLC_NormalDV()
        {
            // First pass: lane-change shapes are built for every link and connector before any
            // visual, because BuildLinkConnectorVisual reads them for the lane markings. Connector
            // alignment is requested only in the old XML format.
            foreach (var item in this.Network.LinkConnectorsDict)
            {
                var isConnector = this.Network.IsConnector(item.Key);
                var alignConnectorToThisLink = isConnector && !this.Network.IsNewXMLFormat;
                item.Value.BuildLaneChangeShapes(alignConnectorToThisLink, isConnector);
            }

            foreach (var alink in this.AllVehicleContainers)
            {
                this.BuildLinkConnectorVisual(alink);
            }
        }

        /// <summary>
        /// Draws one link or connector as a filled outline, then adds speed zones, lane areas,
        /// closures and lane markings in the same drawing, so later items draw over earlier ones.
        /// </summary>
        private void BuildLinkConnectorVisual(LinkModel alink)
        {
            DrawingContext dc;
            int i;
            var isConnector = alink is SegmentProfile;
            var road = new DrawingVisual();
            dc = road.RenderOpen();
            var roadGeometry = new StreamGeometry();
            var ctx = roadGeometry.Open();
            // Only connectors in the old XML format get the alignment flag when their outline is
            // built.
            if (!isConnector)
            {
                alink.BuildOutlinePoints(false, false);
            }
            else
            {
                alink.BuildOutlinePoints(!this.Network.IsNewXMLFormat, true);
            }

            // The outline is taken to have at least one point, since the figure starts at index 0.
            ctx.BeginFigure(alink.GetOutlinePoints()[0], isFilled: true, isClosed: true);
            for (i = 1; i < alink.GetOutlinePoints().Count; ++i)
            {
                ctx.LineTo(alink.GetOutlinePoints()[i], true, true);
            }

            ctx.Close();
            roadGeometry.Freeze();

            var lt = this.Network.DisplayTypes[alink.DisplayTypeID];
            var pen = this.SelectLinkConnectorPen(lt.GetOutlinePen(), alink, -1, 0);
            // A display type marked invisible is shown only as a dashed black outline with a
            // transparent fill, and speed zones and the clipped outline are left out.
            if (!lt.IsVisible)
            {
                dc.DrawGeometry(System.Windows.Media.Brushes.Transparent, this.GetRenderPens().GetBlackDashedPen(), roadGeometry);
            }
            else
            {
                dc.DrawGeometry(pen.Brush, null, roadGeometry);
                this.DrawSpeedZones(dc, alink);
                this.DrawClippedOutline(dc, roadGeometry, lt);
            }

            // When this highlight is on, a connector gets a red outline if its lane change
            // distance is not 200, if the distance is set per lane or if a distribution id is set.
            if (isConnector && this.GetCurrentContext().HighlightNonDefaultLC)
            {
                if (alink.LaneChangeDistance != 200 || alink.IsLaneChangeDistancePerLane || alink.LaneChangeDistanceDistributionID > 0)
                {
                    dc.DrawGeometry(Brushes.Transparent, this.GetRenderPens().GetRedPen(), roadGeometry);
                }
            }
            // Lane types in the map are keyed from 1, so lane j is looked up as j + 1. Lanes
            // without an entry keep the link's fill.
            if (this.GetCurrentContext().GetLinkColorMode() == ConnectorDisplayMode.New)
            {
                for (int j = 0; j < alink.NumofLanes; ++j)
                {
                    if (alink.GetTypeIdMap().ContainsKey(j + 1))
                    {
                        var typeID = alink.GetTypeIdMap()[j + 1];
                        DisplayStyle lt2 = this.Network.DisplayTypes[typeID];
                        this.DrawLaneArea(dc, alink, j, lt2.GetOutlinePen(), lt2);
                    }
                }

            }

            if (this.GetCurrentContext().ShowLaneClosures)
            {
                for (int j = 0; j < alink.NumofLanes; ++j)
                {
                    // Closed lanes are also stored 1-based. Their area is drawn with a null pen
                    // and style.
                    if (alink.LaneClosuresClass.HasLane(j + 1))
                    {
                        this.DrawLaneArea(dc, alink, j, null, null);
                    }
                }
            }

            if (this.GetCurrentContext().ShowLaneMarkings)
            {
                Dictionary<int, System.Windows.Media.Pen> system_pen = NetworkPalette.GetPensForNetwork(this.Network);
                // A link with n lanes has n - 1 separators, and separator i lies between lanes i +
                // 1 and i + 2. The left rule checks lane i + 1 and the right rule checks lane i +
                // 2.
                for (i = 0; i < alink.NumofLanes - 1; ++i)
                {
                    var pen_laneSeparator = this.GetRenderPens().GetLaneMarkingPen();
                    bool leftDefaultRule = alink.NoLeftLaneChangeVehicleClassbyLane.HasLane(i + 1) || alink.IsNoLeftLaneChange(i + 1);
                    bool rightDefaultRule = alink.NoRightLaneChangeVehicleClassbyLane.HasLane(i + 2) || alink.IsNoRightLaneChange(i + 2);

                    if (alink.GetLaneAttributeIds().Count > i)
                    {
                        int marking_colorId = alink.GetLaneAttributeIds()[i];
                        // Colour id 0 skips this separator entirely; no marking is drawn.
                        if (marking_colorId == 0)
                        {
                            continue;
                        }

                        if (system_pen.TryGetValue(marking_colorId, out Pen pen_default))
                        {
                            pen_laneSeparator = pen_default;
                        }
                    }

                    // Lane changes barred from both sides give a solid line. When only one side is
                    // barred, the separator is drawn as two half lines taken from LaneChangeShapes
                    // under key i + 1, and only the barred side is solid. For example, with 3
                    // lanes and i = 0, if lane 1 bars left changes and lane 2 allows right
                    // changes, Item1 is solid and Item2 uses the normal pen.
                    if (leftDefaultRule && rightDefaultRule)
                    {
                        pen_laneSeparator = this.GetRenderPens().GetLaneMarkingSolidPen();
                    }

                    if (leftDefaultRule != rightDefaultRule)
                    {
                        var pair = alink.LaneChangeShapes[i + 1];
                        this.DrawLinkGeometry(dc, alink, pair.Item1, leftDefaultRule ? this.GetRenderPens().GetLaneMarkingSolidPen() : pen_laneSeparator, ZoneMode.LaneMarking, 0);
                        this.DrawLinkGeometry(dc, alink, pair.Item2, rightDefaultRule ? this.GetRenderPens().GetLaneMarkingSolidPen() : pen_laneSeparator, ZoneMode.LaneMarking, 0);
                    }
                    else
                    {
                        this.DrawLinkGeometry(dc, alink, alink.GetLaneChangeShapes()[i], pen_laneSeparator, ZoneMode.LaneMarking, 0);
                    }

                }
            }

            // The drawing is closed and frozen before the Tag and hit-test properties are set.
            // Labels are added as children before the visual joins the root.
            dc.Close();
            road.Drawing.Freeze();
            road.SetValue(FrameworkElement.TagProperty, alink);
            road.SetValue(VisualHitTester.HitVisualProperty, MainVisual);
            this.AddLinkLabels(road, alink, !isConnector);
            this.MainVisual.Children.Add(road);
        }

        /// <summary>
        /// Builds normal lanes drawing visual when LinkDisplay is AllLanes.
        /// </summary>
        public void BuildLC_AllLanesDV()
        {
            // When lane evaluation cuts exist, each lane is drawn as evaluation segments, using
            // 1-based lane numbers up to the smaller of the lane count and the number of lane
            // geometries. Otherwise plain lane lines are drawn.
            foreach (var road in this.AllVehicleContainers)
            {
                if (this.ShouldUseSpecialRendering(road, true))
                {
                    int max = Math.Min(road.NumofLanes, road.GetLaneGeometries().Count);
                    for (int i = 0; i < max; ++i)
                    {
                        this.BuildLC_EvalSegmentDV(road, i + 1);
                    }
                }
                else
                {
                    this.BuildRoadLineDV(road, true);
                }
            }
        }

        /// <summary>
        /// Builds center line drawing visual for all roads and connectors.
        /// </summary>
        public void BuildLC_CenterLineDV()
        {
            foreach (var road in this.AllVehicleContainers)
            {
                this.BuildCenterLineVisual(road);
            }
        }

        /// <summary>
        /// Builds road drawing visual (center line or all lanes).
        /// </summary>
        public void BuildRoadLineDV(LinkModel road, bool drawAllLanes)
        {
            int i;
            var road_visual = new DrawingVisual();
            Pen pen;
            var dc = road_visual.RenderOpen();
            // The connector or dark blue pen applies only to the centre-line case; the all-lanes
            // branch replaces it with the display type stroke.
            pen = this.GetRoadLinePen(road);
            if (drawAllLanes)
            {
                pen = this.Network.DisplayTypes[road.DisplayTypeID].GetOutlinePen();
                for (i = 0; i < road.NumofLanes; ++i)
                {
                    // In New connector mode each lane takes its own type stroke if its 1-based
                    // number is in the type map, and the link's type stroke otherwise.
                    if (this.GetCurrentContext().GetLinkColorMode() == ConnectorDisplayMode.New)
                    {
                        if (road.GetTypeIdMap().ContainsKey(i + 1))
                        {
                            int typeID = road.GetTypeIdMap()[i + 1];
                            pen = this.Network.DisplayTypes[typeID].GetOutlinePen();
                        }
                        else
                        {
                            pen = this.Network.DisplayTypes[road.DisplayTypeID].GetOutlinePen();
                        }
                    }

                    this.DrawLinkGeometry(dc, road, road.GetLaneShapes()[i], pen, ZoneMode.Lane, i + 1);
                }
            }
            else
            {
                this.DrawLinkGeometry(dc, road, road.GetPolyline(), pen, ZoneMode.CenterLine, 0);
            }

            this.AddLinkLabels(road_visual, road, !(road is SegmentProfile));
            dc.Close();
            road_visual.Drawing.Freeze();
            road_visual.SetValue(FrameworkElement.TagProperty, road);
            road_visual.SetValue(VisualHitTester.HitVisualProperty, MainVisual);
            this.MainVisual.Children.Add(road_visual);
        }

        private Pen GetRoadLinePen(LinkModel road)
        {
            return road is SegmentProfile
                ? this.GetRenderPens().GetNamedPenB()
                : this.GetRenderPens().GetDarkBluePen();
        }

        internal void BuildCenterLineVisual(LinkModel road)
        {
            if (this.ShouldUseSpecialRendering(road, false))
            {
                this.BuildLC_EvalSegmentDV(road, 0);
                return;
            }

            this.BuildRoadLineDV(road, false);
        }

        /// <summary>
        /// Special rendering needs lane evaluation to be shown and the evaluator to report cuts for
        /// this road: lane boundary cuts when all lanes are drawn, centre-line cuts otherwise.
        /// </summary>
        private bool ShouldUseSpecialRendering(LinkModel road, bool drawAllLanes)
        {
            return this.GetCurrentContext().AreLinkLabelsVisible()
                && (drawAllLanes
                    ? this.GetEvalCache().GetLinkEvaluator().HasLaneOne(road)
                    : this.GetEvalCache().GetLinkEvaluator().HasTrackedLanes(road));
        }

        private bool ShouldDrawDirectionArrow(LinkModel road, int laneIndex)
        {
            var showDirection = road is SegmentProfile
                ? this.GetCurrentContext().ShowConnectorDirectionArrows
                : this.GetCurrentContext().ShowLinkDirectionArrows;
            // Links always pass this check. A connector lane shows an arrow only if it ends on a
            // lane of the to-link (to-lane above 0; 0 marks an unconnected lane end); lane index 0
            // or an index past the to-lane list also passes. For example, lane 2 with to-lanes
            // [1, 0] reads 0 and gets no arrow.
            var visibleDirection = !(road is SegmentProfile) || laneIndex <= 0 || laneIndex > ((SegmentProfile)road).GetToLanes().Count || ((SegmentProfile)road).GetToLanes()[laneIndex - 1] > 0;
            return showDirection && visibleDirection;
        }

        private void DrawArrowHead(StreamGeometryContext ctx, LinkModel road, List<Point> line)
        {
            // Fewer than two points give no direction, so no arrow is drawn.
            int n = line.Count;
            if (n < 2)
            {
                return;
            }

            // The arrow always sits at the last point. For old-format connectors its direction
            // comes from the second-to-last segment instead of the last: with 5 points the vector
            // is line[3] - line[2] rather than line[4] - line[3].
            int i = road is SegmentProfile && this.Network.IsOldFormat(n) ? n - 2 : n - 1;
            Vector v = line[i] - line[i - 1];
            DrawingHelper.AddScaledArrowHead(ctx, line[n - 1], v, RoadGeometry.GetPolylineLength(line));
        }

        /// <summary>
        /// The lane index is 1-based, and 0 selects the centre line.
        /// </summary>
        private static List<Point> GetLanePoints(LinkModel road, int laneIndex)
        {
            return laneIndex > 0 ? road.GetLaneShapes()[laneIndex - 1] : road.GetPolyline();
        }

        /// <summary>
        /// Strokes one polyline onto the given drawing context. Lane markings try the dashed
        /// drawing first and stop there if it succeeds. Other lines may get a direction arrow and a
        /// re-selected pen, and vehicle zones are drawn last, on top.
        /// </summary>
        internal void DrawLinkGeometry(DrawingContext dc, LinkModel road, List<Point> line, Pen pen, ZoneMode type, int laneIndex)
        {
            if (type == ZoneMode.LaneMarking && VISSIMVisualBuilder.DrawDashedLine(dc, road.GetPolyline(), line, pen))
            {
                return;
            }

            StreamGeometryContext ctx;
            int i;
            var geometry = new StreamGeometry();
            ctx = geometry.Open();
            var n = line.Count;
            // The polyline figure is open and unfilled, so the pen's brush passed as fill only
            // affects figures marked as filled.
            ctx.BeginFigure(line[0], false, false);
            for (i = 1; i < n; ++i)
            {
                ctx.LineTo(line[i], isStroked: true, isSmoothJoin: true);
            }

            // Lane markings get an extra zero-length closed figure at the first point.
            if (type == ZoneMode.LaneMarking)
            {
                ctx.BeginFigure(line[0], isFilled: true, isClosed: true);
                ctx.LineTo(line[0], isStroked: true, isSmoothJoin: true);
            }

            if (type != ZoneMode.LaneMarking && this.ShouldDrawDirectionArrow(road, laneIndex))
            {
                this.DrawArrowHead(ctx, road, line);
            }

            ctx.Close();
            geometry.Freeze();
            // Lane markings keep the pen they were given. All other lines have their pen
            // re-selected for the link and lane.
            if (type != ZoneMode.LaneMarking)
            {
                pen = this.SelectLinkConnectorPen(pen, road, -1, laneIndex);
            }

            dc.DrawGeometry(pen.Brush, pen, geometry);
            this.DrawVehicleZones(dc, road, line, laneIndex, type);
        }
        #endregion

        #endregion
    }
}
