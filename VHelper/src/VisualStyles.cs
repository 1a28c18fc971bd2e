/*
 * Defines the map legend's fixed catalogue of network-element styles and the label and pen
 * callbacks they use. The static constructor builds each LegendItem with looked-up texts, swatch
 * and label colours, a conflict-marker kind, a build action and zero or more ChartRenderOptions.
 * It then lists all items in All and indexes every render option by its ChartData for FindStyle.
 * Label callbacks check the current context's legend state before drawing anything, and instance
 * callbacks come from the single BuilderHolder instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using VHelper;
using Views;

internal static partial class VisualStyles
{
    public static readonly LegendItem StreetStyle;
    public static readonly LegendItem LaneStyle;
    public static readonly LegendItem VehicleCompositionStyle;
    public static readonly LegendItem InputFlowStyle;
    public static readonly LegendItem LinkStyle;
    public static readonly LegendItem VehicleTypeStyle;
    public static readonly LegendItem ZoneStyle;
    public static readonly LegendItem SignalHeadStyle;
    public static readonly LegendItem PhaseStyle;
    public static readonly LegendItem PriorityRuleStyle;
    public static readonly LegendItem VehicleAttributeDecisionStyle;
    public static readonly LegendItem SectionStyle;
    public static readonly LegendItem ConnectorStyle;
    public static readonly LegendItem VehicleInputStyle;
    public static readonly LegendItem ParkingLotStyle;
    public static readonly LegendItem DetectorStyle;
    public static readonly LegendItem NodeStyle;
    public static readonly LegendItem RouteStyle;
    public static readonly LegendItem TravelTimeStyle;
    /// <summary>
    /// Holds the nineteen style items in legend order; the array is assigned only after every
    /// individual style field has been set.
    /// </summary>
    public static readonly IReadOnlyList<LegendItem> All;
    /// <summary>
    /// Maps each ChartData value to the one render option that draws it. The map is built from All,
    /// so only items that carry render options contribute keys.
    /// </summary>
    private static readonly Dictionary<ChartData, ChartRenderOptions> stylesByData;

    /// <summary>
    /// Every static field here is assigned in this constructor, and All and stylesByData must come
    /// last so they see the finished items. If anything throws in here, the first use of
    /// VisualStyles fails with a TypeInitializationException.
    /// </summary>
    static VisualStyles()
    {
        // The streets, lanes and vehicle-composition items carry no render options, so they add no
        // entries to stylesByData and FindStyle never returns them.
        LegendItem streets = new LegendItem(RuntimeGuard.Lookup(1924543303), RuntimeGuard.Lookup(1924314994), RuntimeGuard.Lookup(1924314979), Array.Empty<ChartRenderOptions>());
        streets.SetLineColor(NetworkPalette.Gray);
        streets.LabelColor = Color.FromRgb(69, 90, 100);
        streets.Kind = ConflictMarkerRules.Streets;
        // Only these first three items call SetShownAsCurrent(true); the other items keep whatever
        // visibility a new LegendItem starts with.
        streets.SetShownAsCurrent(true);
        streets.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildStreets);
        StreetStyle = streets;

        // Lanes get no swatch colour or label colour. They set the same looked-up key as both the
        // resource key and the alternate resource key.
        LegendItem lanes = new LegendItem(RuntimeGuard.Lookup(1924466535), RuntimeGuard.Lookup(1924314974), RuntimeGuard.Lookup(1924314952), Array.Empty<ChartRenderOptions>());
        lanes.SetLinkPattern(RuntimeGuard.Lookup(1924315296));
        lanes.SetAuxiliaryText(RuntimeGuard.Lookup(1924315296));
        lanes.Kind = ConflictMarkerRules.Lanes;
        lanes.SetShownAsCurrent(true);
        lanes.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildLanes);
        LaneStyle = lanes;

        LegendItem compositions = new LegendItem(RuntimeGuard.Lookup(1924466516), RuntimeGuard.Lookup(1924315293), RuntimeGuard.Lookup(1924315278), Array.Empty<ChartRenderOptions>());
        compositions.SetLineColor(NetworkPalette.Gray);
        compositions.LabelColor = Color.FromRgb(69, 90, 100);
        compositions.Kind = ConflictMarkerRules.VehicleCompositions;
        compositions.SetShownAsCurrent(true);
        compositions.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildVehicleCompositions);
        VehicleCompositionStyle = compositions;

        // Input flows are drawn with two options, the flow itself and its path. Only the flow
        // option has a label, and it is not bold. This item is given no Kind.
        LegendItem inputFlows = new LegendItem(RuntimeGuard.Lookup(1924314612), RuntimeGuard.Lookup(1924315361), RuntimeGuard.Lookup(1924315347), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.RoutingDecision,
                colorSelector = BuilderHolder.Instance.InputFlowPen,
                isVisible = true,
                style = CreateLabelStyle<VehicleInput2>(BuilderHolder.Instance.InputFlowText, false)
            },
            new ChartRenderOptions
            {
                chartData = ChartData.RouteEndMarker,
                colorSelector = BuilderHolder.Instance.InputFlowPathPen,
                isVisible = true
            }
        });
        inputFlows.SetLineColor(NetworkPalette.Violet);
        inputFlows.LabelColor = Color.FromRgb(123, 31, 162);
        inputFlows.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildInputFlows);
        InputFlowStyle = inputFlows;

        // Links get one visible option whose label text comes from BuilderHolder.LinkText, drawn
        // in the normal weight.
        LegendItem links = new LegendItem(RuntimeGuard.Lookup(1924314433), RuntimeGuard.Lookup(1924315339), RuntimeGuard.Lookup(1924315168), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.QueueCounter,
                colorSelector = BuilderHolder.Instance.LinkPen,
                isVisible = true,
                style = CreateLabelStyle<LinkConnector>(BuilderHolder.Instance.LinkText, false)
            }
        });
        links.SetLineColor(NetworkPalette.Purple);
        links.LabelColor = Color.FromRgb(106, 61, 154);
        links.Kind = ConflictMarkerRules.Links;
        links.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildLinks);
        LinkStyle = links;

        // Vehicle types, zones, signal heads and sections use BuilderHolder's own label drawers
        // instead of CreateLabelStyle, and their options do not set isVisible.
        LegendItem vehicleTypes = new LegendItem(RuntimeGuard.Lookup(1924314813), RuntimeGuard.Lookup(1924315143), RuntimeGuard.Lookup(1924315239), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.DesiredSpeedDecisions,
                colorSelector = BuilderHolder.Instance.VehicleTypePen,
                style = BuilderHolder.Instance.DrawVehicleTypeLabel
            }
        });
        vehicleTypes.SetLineColor(NetworkPalette.MidnightBlue);
        vehicleTypes.LabelColor = Color.FromRgb(25, 25, 112);
        vehicleTypes.Kind = ConflictMarkerRules.VehicleTypes;
        vehicleTypes.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildVehicleTypes);
        VehicleTypeStyle = vehicleTypes;

        // Zones are drawn as outlines, not filled shapes.
        LegendItem zones = new LegendItem(RuntimeGuard.Lookup(1924314769), RuntimeGuard.Lookup(1924315202), RuntimeGuard.Lookup(1924315558), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.ReducedSpeedArea,
                colorSelector = BuilderHolder.Instance.ZonePen,
                settings = ChartSettings.Outline,
                style = BuilderHolder.Instance.DrawZoneLabel
            }
        });
        zones.SetLineColor(NetworkPalette.RoyalBlue);
        zones.LabelColor = Color.FromRgb(65, 105, 225);
        zones.Kind = ConflictMarkerRules.Zones;
        zones.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildZones);
        ZoneStyle = zones;

        LegendItem signalHeads = new LegendItem(RuntimeGuard.Lookup(1924314761), RuntimeGuard.Lookup(1924315521), RuntimeGuard.Lookup(1924315644), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.SignalHead,
                colorSelector = BuilderHolder.Instance.SignalHeadPen,
                style = BuilderHolder.Instance.DrawSignalHeadLabel
            }
        });
        signalHeads.SetLineColor(NetworkPalette.Maroon);
        signalHeads.LabelColor = Color.FromRgb(128, 0, 0);
        signalHeads.Kind = ConflictMarkerRules.SignalHeads;
        signalHeads.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildSignalHeads);
        SignalHeadStyle = signalHeads;

        // This item draws ChartData.StopSign elements with the phase pen and labels each one with
        // its number at its lane position.
        LegendItem phases = new LegendItem(RuntimeGuard.Lookup(1924314875), RuntimeGuard.Lookup(1924315601), RuntimeGuard.Lookup(1924315597), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.StopSign,
                colorSelector = BuilderHolder.Instance.PhasePen,
                style = DrawNumberedLaneLabel
            }
        });
        phases.SetLineColor(NetworkPalette.Crimson);
        phases.Kind = ConflictMarkerRules.StopSigns;
        phases.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildPhases);
        PhaseStyle = phases;

        // The conflict option has no style, so priority-rule conflicts get a pen but never a
        // label. Only the rule option is labelled by number.
        LegendItem priorityRules = new LegendItem(RuntimeGuard.Lookup(1924314859), RuntimeGuard.Lookup(1924315428), RuntimeGuard.Lookup(1924315420), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.PriorityRule,
                colorSelector = BuilderHolder.Instance.PriorityRulePen,
                style = DrawNumberedLaneLabel
            },
            new ChartRenderOptions
            {
                chartData = ChartData.ConflictMarker,
                colorSelector = BuilderHolder.Instance.PriorityRuleConflictPen
            }
        });
        priorityRules.SetLineColor(NetworkPalette.BrightRed);
        priorityRules.Kind = ConflictMarkerRules.PriorityRules;
        priorityRules.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildPriorityRules);
        PriorityRuleStyle = priorityRules;

        LegendItem attributeDecisions = new LegendItem(RuntimeGuard.Lookup(1924314823), RuntimeGuard.Lookup(1924315507), RuntimeGuard.Lookup(1924315487), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.VehicleAttributeDecisions,
                colorSelector = BuilderHolder.Instance.VehicleAttributeDecisionPen,
                style = DrawNumberedLaneLabel
            }
        });
        attributeDecisions.SetLineColor(NetworkPalette.DarkOrange);
        attributeDecisions.Kind = ConflictMarkerRules.VehicleAttributeDecisions;
        attributeDecisions.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildVehicleAttributeDecisions);
        VehicleAttributeDecisionStyle = attributeDecisions;

        LegendItem sections = new LegendItem(RuntimeGuard.Lookup(1924314586), RuntimeGuard.Lookup(1924315814), RuntimeGuard.Lookup(1924315783), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.DataCollectionPoint,
                colorSelector = BuilderHolder.Instance.SectionPen,
                style = BuilderHolder.Instance.DrawSectionLabel
            }
        });
        sections.SetLineColor(NetworkPalette.Brown);
        sections.LabelColor = Color.FromRgb(127, 89, 63);
        sections.Kind = ConflictMarkerRules.Sections;
        sections.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildSections);
        SectionStyle = sections;

        // The connector item renders ChartData.ConflictArea as filled shapes, with the pen chosen per
        // conflict type by GetConflictPen. Its swatch colour is given as a literal RGB value
        // instead of a palette entry.
        LegendItem connectors = new LegendItem(RuntimeGuard.Lookup(1924314431), RuntimeGuard.Lookup(1924315875), RuntimeGuard.Lookup(1924315864), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.ConflictArea,
                colorSelector = GetConflictPen,
                settings = ChartSettings.Fill
            }
        });
        connectors.SetLineColor(Color.FromRgb(191, 0, 0));
        connectors.Kind = ConflictMarkerRules.Connectors;
        connectors.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildConnectors);
        ConnectorStyle = connectors;

        // Vehicle inputs use a bold label and, like input flows, are given no Kind.
        LegendItem vehicleInputs = new LegendItem(RuntimeGuard.Lookup(1924541686), RuntimeGuard.Lookup(1924315711), RuntimeGuard.Lookup(1924315671), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.VehicleInput,
                colorSelector = BuilderHolder.Instance.VehicleInputPen,
                isVisible = true,
                style = CreateLabelStyle<VehicleInput>(BuilderHolder.Instance.VehicleInputText, true)
            }
        });
        vehicleInputs.SetLineColor(NetworkPalette.Black);
        vehicleInputs.LabelColor = Color.FromRgb(0, 0, 0);
        vehicleInputs.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildVehicleInputs);
        VehicleInputStyle = vehicleInputs;

        // Parking lots are the only option here with an explicit line width (0.5); the others
        // leave lineWidth at its default.
        LegendItem parkingLots = new LegendItem(RuntimeGuard.Lookup(1924314455), RuntimeGuard.Lookup(1924315658), RuntimeGuard.Lookup(1924315745), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.ParkingLot,
                colorSelector = BuilderHolder.Instance.ParkingLotPen,
                lineWidth = 0.5,
                settings = ChartSettings.Outline,
                style = BuilderHolder.Instance.DrawParkingLotLabel
            }
        });
        parkingLots.SetLineColor(NetworkPalette.Navy);
        parkingLots.LabelColor = Color.FromRgb(0, 0, 128);
        parkingLots.Kind = ConflictMarkerRules.ParkingLots;
        parkingLots.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildParkingLots);
        ParkingLotStyle = parkingLots;

        LegendItem detectors = new LegendItem(RuntimeGuard.Lookup(1924466640), RuntimeGuard.Lookup(1924315738), RuntimeGuard.Lookup(1924316087), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.Detector,
                colorSelector = BuilderHolder.Instance.DetectorPen,
                settings = ChartSettings.Outline,
                style = BuilderHolder.Instance.DrawDetectorLabel
            }
        });
        detectors.SetLineColor(NetworkPalette.SecondaryNavy);
        detectors.LabelColor = Color.FromRgb(0, 0, 128);
        detectors.Kind = ConflictMarkerRules.Detectors;
        detectors.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildDetectors);
        DetectorStyle = detectors;

        // Nodes are filled at 0.7 opacity and have no label style.
        LegendItem nodes = new LegendItem(RuntimeGuard.Lookup(1924314377), RuntimeGuard.Lookup(1924316078), RuntimeGuard.Lookup(1924316032), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.Node,
                colorSelector = BuilderHolder.Instance.NodePen,
                settings = ChartSettings.Fill,
                opacity = 0.7
            }
        });
        nodes.SetLineColor(NetworkPalette.Teal);
        nodes.Kind = ConflictMarkerRules.Nodes;
        nodes.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildNodes);
        NodeStyle = nodes;

        // Both route options use DrawNamedObjectLabel, the decision drawn as an outline and the
        // segment as a fill.
        LegendItem routes = new LegendItem(RuntimeGuard.Lookup(1924314470), RuntimeGuard.Lookup(1924316128), RuntimeGuard.Lookup(1924316114), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.BusStop,
                colorSelector = BuilderHolder.Instance.RouteDecisionPen,
                settings = ChartSettings.Outline,
                style = DrawNamedObjectLabel
            },
            new ChartRenderOptions
            {
                chartData = ChartData.ActiveBusStop,
                colorSelector = BuilderHolder.Instance.RouteSegmentPen,
                settings = ChartSettings.Fill,
                style = DrawNamedObjectLabel
            }
        });
        routes.SetLineColor(NetworkPalette.SecondaryMaroon);
        routes.LabelColor = Color.FromRgb(128, 0, 0);
        routes.Kind = ConflictMarkerRules.Routes;
        routes.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildRoutes);
        RouteStyle = routes;

        // The swatch is light pink but the label colour is dark blue, so travel-time labels do not
        // take the swatch colour. Only the measurement option has a bold label.
        LegendItem travelTimes = new LegendItem(RuntimeGuard.Lookup(1924314663), RuntimeGuard.Lookup(1924316106), RuntimeGuard.Lookup(1924315925), new[]
        {
            new ChartRenderOptions
            {
                chartData = ChartData.TravelTimeStart,
                colorSelector = BuilderHolder.Instance.TravelTimePen,
                isVisible = true,
                style = CreateLabelStyle<TravelTimeMeasurement>(BuilderHolder.Instance.TravelTimeText, true)
            },
            new ChartRenderOptions
            {
                chartData = ChartData.TravelTimeEnd,
                colorSelector = BuilderHolder.Instance.TravelTimeSectionPen,
                isVisible = true
            }
        });
        travelTimes.SetLineColor(NetworkPalette.LightPink);
        travelTimes.LabelColor = Color.FromRgb(0, 51, 102);
        travelTimes.Kind = ConflictMarkerRules.TravelTimeMeasurements;
        travelTimes.SetSeriesFeatureBuilder(BuilderHolder.Instance.BuildTravelTimes);
        TravelTimeStyle = travelTimes;

        // The order of this array is the order of the legend entries. A new style field must also
        // be added here, or it stays out of both the legend list and the lookup map.
        All = new LegendItem[]
        {
            StreetStyle, LaneStyle, VehicleCompositionStyle, InputFlowStyle, LinkStyle, VehicleTypeStyle, ZoneStyle,
            SignalHeadStyle, PhaseStyle, PriorityRuleStyle, VehicleAttributeDecisionStyle, SectionStyle, ConnectorStyle,
            VehicleInputStyle, ParkingLotStyle, DetectorStyle, NodeStyle, RouteStyle, TravelTimeStyle
        };
        // SelectMany flattens every item's render options, and ToDictionary keys them by
        // ChartData. If two options share a ChartData, ToDictionary throws ArgumentException,
        // which breaks the static constructor. For example, BusStop and ActiveBusStop are
        // separate keys, so they can coexist.
        stylesByData = All
            .SelectMany<LegendItem, ChartRenderOptions>(BuilderHolder.Instance.GetOptions)
            .ToDictionary<ChartRenderOptions, ChartData>(BuilderHolder.Instance.GetChartData);
    }

    /// <summary>
    /// Returns null for a ChartData that no render option declares, rather than throwing.
    /// </summary>
    public static ChartRenderOptions FindStyle(ChartData chartData)
    {
        ChartRenderOptions options;
        return stylesByData.TryGetValue(chartData, out options) ? options : null;
    }

    /// <summary>
    /// Builds a label callback for elements of type T. The bold flag is fixed when the style is
    /// created: the vehicle-input and travel-time labels pass true, and the input-flow and link
    /// labels pass false.
    /// </summary>
    private static ChartStyle CreateLabelStyle<T>(Func<T, string> textSelector, bool isBold) where T : class
    {
        return (builder, item, visual, drawable, sample) => DrawLabelWithBuilder(textSelector, isBold, builder, item, visual, drawable, sample);
    }

    static partial void DrawLabelWithBuilder<T>(Func<T, string> textSelector, bool isBold, VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) where T : class;

    /// <summary>
    /// Draws an element's number as a lane label, unlike CreateLabelStyle, which takes its text
    /// from a selector.
    /// </summary>
    private static void DrawNumberedLaneLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawNumberedLaneLabelWithBuilder(builder, item, visual, drawable, sample);

    static partial void DrawNumberedLaneLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);

    /// <summary>
    /// Does not check label visibility itself. The drawable is passed as a LaneRecord, which is
    /// null when it is some other type.
    /// </summary>
    private static void DrawNamedObjectLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawNamedObjectLabelWithBuilder(builder, item, visual, drawable, sample);

    static partial void DrawNamedObjectLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);

    /// <summary>
    /// Rear-end, lane-change and crossing conflicts get the legend builder's dark red, dark green
    /// and dark yellow pens.
    /// </summary>
    private static Pen GetConflictPen(DisplaySettings settings, ConflictDisplayType type)
    {
        switch (type)
        {
            case ConflictDisplayType.RearEnd:
                return settings.GetLegendBuilder().GetDarkRedPen();
            case ConflictDisplayType.LaneChange:
                return settings.GetLegendBuilder().GetDarkGreenPen();
            case ConflictDisplayType.Crossing:
                return settings.GetLegendBuilder().GetDarkYellowPen();
            // Any other conflict type borrows the pen from the detector style's legend state, so
            // changing the detector pen also changes these conflicts.
            default:
                return settings.GetLegendEntry(DetectorStyle).GetPen();
        }
    }

    [Serializable]
    private sealed partial class BuilderHolder
    {
        /// <summary>
        /// The single instance whose methods are bound as build actions, pens, texts and label
        /// drawers throughout the static constructor. It is created when BuilderHolder is first
        /// accessed, which happens the first time the static constructor reads Instance.
        /// </summary>
        public static readonly BuilderHolder Instance = new BuilderHolder();

        // Each pen is the one its item's legend entry holds in the given settings.
        internal Pen InputFlowPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(InputFlowStyle).GetPen();
        internal Pen InputFlowPathPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(InputFlowStyle).GetPen();
        internal Pen LinkPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(LinkStyle).GetPen();
        internal Pen VehicleTypePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(VehicleTypeStyle).GetPen();
        internal Pen ZonePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(ZoneStyle).GetPen();
        internal Pen SignalHeadPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(SignalHeadStyle).GetPen();
        internal Pen PhasePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(PhaseStyle).GetPen();
        internal Pen PriorityRulePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(PriorityRuleStyle).GetPen();
        internal Pen PriorityRuleConflictPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(PriorityRuleStyle).GetPen();
        internal Pen VehicleAttributeDecisionPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(VehicleAttributeDecisionStyle).GetPen();
        internal Pen SectionPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(SectionStyle).GetPen();
        internal Pen VehicleInputPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(VehicleInputStyle).GetPen();
        internal Pen ParkingLotPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(ParkingLotStyle).GetPen();
        internal Pen DetectorPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(DetectorStyle).GetPen();
        internal Pen NodePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(NodeStyle).GetPen();
        internal Pen RouteDecisionPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(RouteStyle).GetPen();
        internal Pen RouteSegmentPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(RouteStyle).GetPen();
        internal Pen TravelTimePen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(TravelTimeStyle).GetPen();
        internal Pen TravelTimeSectionPen(DisplaySettings settings, ConflictDisplayType type) => settings.GetLegendEntry(TravelTimeStyle).GetPen();

        // Labels show the element's number, in the invariant culture.
        internal string InputFlowText(VehicleInput2 input) => input.ID.ToString(CultureInfo.InvariantCulture);
        internal string LinkText(LinkConnector link) => link.ID.ToString(CultureInfo.InvariantCulture);
        internal string VehicleInputText(VehicleInput input) => input.ID.ToString(CultureInfo.InvariantCulture);
        internal string TravelTimeText(TravelTimeMeasurement measurement) => measurement.ID.ToString(CultureInfo.InvariantCulture);

        internal void DrawSignalHeadLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawSignalHeadLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void DrawVehicleTypeLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawVehicleTypeLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void DrawSectionLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawSectionLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void DrawZoneLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawZoneLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void DrawParkingLotLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawParkingLotLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void DrawDetectorLabel(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => DrawDetectorLabelWithBuilder(builder, item, visual, drawable, sample);

        internal void BuildSignalHeads(VISSIMVisualBuilder builder) => BuildSignalHeadsWithBuilder(builder);
        internal void BuildPhases(VISSIMVisualBuilder builder) => BuildPhasesWithBuilder(builder);
        internal void BuildPriorityRules(VISSIMVisualBuilder builder) => BuildPriorityRulesWithBuilder(builder);
        internal void BuildVehicleAttributeDecisions(VISSIMVisualBuilder builder) => BuildVehicleAttributeDecisionsWithBuilder(builder);
        internal void BuildSections(VISSIMVisualBuilder builder) => BuildSectionsWithBuilder(builder);
        internal void BuildConnectors(VISSIMVisualBuilder builder) => BuildConnectorsWithBuilder(builder);
        internal void BuildVehicleInputs(VISSIMVisualBuilder builder) => BuildVehicleInputsWithBuilder(builder);
        internal void BuildParkingLots(VISSIMVisualBuilder builder) => BuildParkingLotsWithBuilder(builder);
        internal void BuildDetectors(VISSIMVisualBuilder builder) => BuildDetectorsWithBuilder(builder);
        internal void BuildNodes(VISSIMVisualBuilder builder) => BuildNodesWithBuilder(builder);
        internal void BuildInputFlows(VISSIMVisualBuilder builder) => BuildInputFlowsWithBuilder(builder);
        internal void BuildRoutes(VISSIMVisualBuilder builder) => BuildRoutesWithBuilder(builder);
        internal void BuildVehicleTypes(VISSIMVisualBuilder builder) => BuildVehicleTypesWithBuilder(builder);
        internal void BuildZones(VISSIMVisualBuilder builder) => BuildZonesWithBuilder(builder);
        internal void BuildStreets(VISSIMVisualBuilder builder) => BuildStreetsWithBuilder(builder);
        internal void BuildLanes(VISSIMVisualBuilder builder) => BuildLanesWithBuilder(builder);
        internal void BuildVehicleCompositions(VISSIMVisualBuilder builder) => BuildVehicleCompositionsWithBuilder(builder);
        internal void BuildLinks(VISSIMVisualBuilder builder) => BuildLinksWithBuilder(builder);
        internal void BuildTravelTimes(VISSIMVisualBuilder builder) => BuildTravelTimesWithBuilder(builder);

        partial void DrawSignalHeadLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);
        partial void DrawVehicleTypeLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);
        partial void DrawZoneLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);
        partial void DrawParkingLotLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);
        partial void DrawDetectorLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);
        partial void BuildSignalHeadsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildPhasesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildPriorityRulesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildVehicleAttributeDecisionsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildSectionsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildConnectorsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildVehicleInputsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildParkingLotsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildDetectorsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildNodesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildInputFlowsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildRoutesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildVehicleTypesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildZonesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildStreetsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildLanesWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildVehicleCompositionsWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildLinksWithBuilder(VISSIMVisualBuilder builder);
        partial void BuildTravelTimesWithBuilder(VISSIMVisualBuilder builder);
        partial void DrawSectionLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample);

        internal IEnumerable<ChartRenderOptions> GetOptions(LegendItem item) => item.GetModels();

        internal ChartData GetChartData(ChartRenderOptions options) => options.chartData;
    }
}
