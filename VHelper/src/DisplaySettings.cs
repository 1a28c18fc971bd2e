/*
 * Turns the user settings, plus an optional model file, into one snapshot that drawing code reads.
 * Create copies most values unchanged and derives a few: the link colour mode and measures, the
 * colour scales, the queue statistic kind, the conflict shapes, the colour-override maps and the
 * legend entries. GetSettingsInstance keeps two shared snapshots under a lock, one for no file and
 * one for the most recent file, and rebuilds a snapshot only when its stored version falls behind
 * a static counter or the file or its diagram options change. InvalidateSettingsCache raises that
 * counter and is hooked to the Settings.Default change and load events on first use. Clone gives a
 * copy with another link colour mode, and many getters read from the DiagramOptions taken from the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using VHelper;
using VHelper.Properties;
using Views;

internal sealed partial class DisplaySettings
{
	/// <summary>
	/// Private, so instances come only from Create, or from Clone through MemberwiseClone.
	/// </summary>
	private DisplaySettings()
	{
	}

	/// <summary>
	/// Set once in Create by passing the LinkDisplayMode string through ToLaneCategory.
	/// </summary>
	public LaneCategory LinkDisplay { get; private set; }

	/// <summary>
	/// Create sets this from ToConnectorDisplayMode applied to the LinkColorMode setting, and Clone replaces it with
	/// ToConnectorDisplayMode applied to the string Clone receives.
	/// </summary>
	public ConnectorDisplayMode GetLinkColorMode()
	{
		return this.linkColorMode;
	}

	private void SetLinkColorMode(ConnectorDisplayMode value)
	{
		this.linkColorMode = value;
	}

	public OutputMeasure GetLinkColorMeasure()
	{
		return this.linkColorMeasure;
	}

	private void SetLinkColorMeasure(OutputMeasure value)
	{
		this.linkColorMeasure = value;
	}

	public OutputMeasure GetLinkLabelMeasure()
	{
		return this.linkLabelMeasure;
	}

	private void SetLinkLabelMeasure(OutputMeasure value)
	{
		this.linkLabelMeasure = value;
	}

	/// <summary>
	/// Derived rather than copied: LabelVisibility.IsLinkLabelShown combines ShowLinkLabel with the
	/// label measure and the colour measure. Clone recomputes it because it changes the colour
	/// measure.
	/// </summary>
	public bool AreLinkLabelsVisible()
	{
		return this.linkLabelsVisible;
	}

	private void SetLinkLabelsVisible(bool value)
	{
		this.linkLabelsVisible = value;
	}

	public bool ShowLinkConnectors { get; private set; }

	public bool ShowLinkLabel { get; private set; }

	public bool ShowConnectorLabel { get; private set; }

	public bool ShowLaneMarkings { get; private set; }

	public bool ShowLaneClosures { get; private set; }

	public bool HighlightNonDefaultLC { get; private set; }

	public bool ShowLinkDirectionArrows { get; private set; }

	public bool ShowConnectorDirectionArrows { get; private set; }

	public double BaseDrawingLineWidth { get; private set; }

	public Color LaneMarkingColor { get; private set; }

	public double LaneMarkingWidth { get; private set; }

	public double LaneMarkingLineLength { get; private set; }

	public double LaneMarkingGapLength { get; private set; }

	public Color NetworkBackgroundColor { get; private set; }

	public bool UseUserDefinedVolumeForLabels { get; private set; }

	/// <summary>
	/// Each of the four scales is built in Create by its own ColorScale factory from the whole
	/// Settings object. MemberwiseClone is shallow, so a clone holds the same scale objects as the
	/// snapshot it came from.
	/// </summary>
	public ColorScale GetSpeedColorScale()
	{
		return this.speedColorScale;
	}

	private void SetSpeedColorScale(ColorScale value)
	{
		this.speedColorScale = value;
	}

	public ColorScale GetDensityColorScale()
	{
		return this.densityColorScale;
	}

	private void SetDensityColorScale(ColorScale value)
	{
		this.densityColorScale = value;
	}

	public ColorScale GetThroughputColorScale()
	{
		return this.throughputColorScale;
	}

	private void SetThroughputColorScale(ColorScale value)
	{
		this.throughputColorScale = value;
	}

	public ColorScale GetDemandCapacityColorScale()
	{
		return this.demandCapacityColorScale;
	}

	private void SetDemandCapacityColorScale(ColorScale value)
	{
		this.demandCapacityColorScale = value;
	}

	public int LinkLabelFontSize { get; private set; }

	public int ConnectorLabelFontSize { get; private set; }

	public bool UseCustomLinkLabelColor { get; private set; }

	public bool UseCustomConnectorLabelColor { get; private set; }

	public Color LinkLabelColor { get; private set; }

	public Color ConnectorLabelColor { get; private set; }

	public bool HideZeroValueLabels { get; private set; }

	public bool HideLabelsOnShortLinks { get; private set; }

	public bool PlaceLinkConnectorLabelsInside { get; private set; }

	public int NetworkObjectLabelFontSize { get; private set; }

	public bool ShowPassiveConflictArea { get; private set; }

	public bool GetShowDataCollectionPointLabels()
	{
		return this.showDataCollectionPointLabels;
	}

	private void SetShowDataCollectionPointLabels(bool value)
	{
		this.showDataCollectionPointLabels = value;
	}

	public bool ShowDataCollectionResultLabelsOnMap { get; private set; }

	/// <summary>
	/// Average only when the label mode setting equals one looked-up string; any other value, null
	/// included, gives Total.
	/// </summary>
	public TimeAggregation GetDataCollectionResultAggregation()
	{
		return this.dataCollectionResultAggregation;
	}

	private void SetDataCollectionResultAggregation(TimeAggregation value)
	{
		this.dataCollectionResultAggregation = value;
	}

	public bool GetShowTravelTimeMeasurements()
	{
		return this.showTravelTimeMeasurements;
	}

	private void SetShowTravelTimeMeasurements(bool value)
	{
		this.showTravelTimeMeasurements = value;
	}

	public bool GetShowTravelTimeMeasurementLabels()
	{
		return this.showTravelTimeMeasurementLabels;
	}

	private void SetShowTravelTimeMeasurementLabels(bool value)
	{
		this.showTravelTimeMeasurementLabels = value;
	}

	public bool HighlightRoute { get; private set; }

	public bool HighlightTTRoute { get; private set; }

	public bool HighlightDTAPath { get; private set; }

	public bool GetShowTransitLines()
	{
		return this.showTransitLines;
	}

	private void SetShowTransitLines(bool value)
	{
		this.showTransitLines = value;
	}

	public bool GetShowTransitLineLabels()
	{
		return this.showTransitLineLabels;
	}

	private void SetShowTransitLineLabels(bool value)
	{
		this.showTransitLineLabels = value;
	}

	public Color StaticRoutePathColor { get; private set; }

	public Color ShortestPathColor { get; private set; }

	public Color TravelTimePathColor { get; private set; }

	public Color TransitLinePathColor { get; private set; }

	public Color DtaPathColor { get; private set; }

	public Color SelectedCorridorPathColor { get; private set; }

	public bool ShowCorridorODZonesInMap { get; private set; }

	public bool ShowInternalCorridorODZonesInMap { get; private set; }

	public VolumeBandwidthMode VolumeBandwidthMode { get; private set; }

	public double VolumeBandwidthScale { get; private set; }

	public Color VolumeBandwidthColor { get; private set; }

	/// <summary>
	/// Derived by ToQueueLengthStatistic from the same setting whose raw text QueueLengthStatistic
	/// keeps, so both always come from one source value.
	/// </summary>
	public DrawSettings GetQueueLengthStatisticKind()
	{
		return this.queueLengthStatisticKind;
	}

	private void SetQueueLengthStatisticKind(DrawSettings value)
	{
		this.queueLengthStatisticKind = value;
	}

	public string QueueLengthStatistic { get; private set; }

	public bool UseQueueCounterResultsForQueueZones { get; private set; }

	public bool UseNodeEvaluationResultsForQueueZones { get; private set; }

	public bool DrawNodeQueueZonesByMovement { get; private set; }

	/// <summary>
	/// Custom only when ConflictColorType equals one looked-up string; any other value gives
	/// Default.
	/// </summary>
	public ColorMode GetConflictColorMode()
	{
		return this.conflictColorMode;
	}

	private void SetConflictColorMode(ColorMode value)
	{
		this.conflictColorMode = value;
	}

	public MarkerShape ConflictLaneChangeShape { get; private set; }

	public MarkerShape ConflictRearEndShape { get; private set; }

	public MarkerShape ConflictCrossingShape { get; private set; }

	public int ConflictLaneChangeShapeSize { get; private set; }

	public int ConflictRearEndShapeSize { get; private set; }

	public int ConflictCrossingShapeSize { get; private set; }

	public Color ConflictLaneChangeColor { get; private set; }

	public Color ConflictRearEndColor { get; private set; }

	public Color ConflictCrossingColor { get; private set; }

	public Color ConflictTTC0Color { get; private set; }

	public Color ConflictTTC1Color { get; private set; }

	public Color ConflictTTC2Color { get; private set; }

	public Color ConflictTTC3Color { get; private set; }

	/// <summary>
	/// Set by passing the NodeDiagramLabel setting through ToMetricKind, while GetNodeDiagramLabelText
	/// returns the same setting as raw text.
	/// </summary>
	public MetricKind NodeDiagramLabel { get; private set; }

	public string GetNodeDiagramLabelText()
	{
		return this.nodeDiagramLabelText;
	}

	private void SetNodeDiagramLabelText(string value)
	{
		this.nodeDiagramLabelText = value;
	}

	/// <summary>
	/// Built by DiagramDrawing.ResolveLabelText from the map turn source, the evaluation metric and
	/// the node diagram label setting.
	/// </summary>
	public string GetMapTurnLabel()
	{
		return this.mapTurnLabel;
	}

	private void SetMapTurnLabel(string value)
	{
		this.mapTurnLabel = value;
	}

	public bool ShowNodeResultLabelsOnMap { get; private set; }

	public bool ShowNodeResultsByApproach { get; private set; }

	public bool NodeOrthogonalize { get; private set; }

	public string NodeLabelPrecision { get; private set; }

	public int NodeLabelFontSize { get; private set; }

	public bool UseNodeSankeyDiagram { get; private set; }

	public bool UseSharedNodeSankeyScale { get; private set; }

	public bool GetCorridorDemandFlowBands()
	{
		return this.corridorDemandFlowBands;
	}

	private void SetCorridorDemandFlowBands(bool value)
	{
		this.corridorDemandFlowBands = value;
	}

	/// <summary>
	/// Create fills this from the CorridorFlowDiagramStyle setting.
	/// </summary>
	public string GetNodeLabelFormat()
	{
		return this.nodeLabelFormat;
	}

	private void SetNodeLabelFormat(string value)
	{
		this.nodeLabelFormat = value;
	}

	public int NodeDiagramSquareSize { get; private set; }

	public int NodeDiagramIDSquareSize { get; private set; }

	public int NodeDiagramNodesPerRow { get; private set; }

	public bool ShowGauge { get; private set; }

	public bool GaugeHalfCircle { get; private set; }

	public int GaugeSize { get; private set; }

	public int GaugeMinValue { get; private set; }

	public int GaugeMaxValue { get; private set; }

	public int GaugeMajorTicks { get; private set; }

	public int GaugeMinorTicks { get; private set; }

	public int GaugeFontSize { get; private set; }

	public Color LevelOfServiceAColor { get; private set; }

	public Color LevelOfServiceBColor { get; private set; }

	public Color LevelOfServiceCColor { get; private set; }

	public Color LevelOfServiceDColor { get; private set; }

	public Color LevelOfServiceEColor { get; private set; }

	public Color LevelOfServiceFColor { get; private set; }

	public bool ShowExitSign { get; private set; }

	public bool ShowSpeedHeatmapRampNames { get; private set; }

	public string SpeedHeatmapTimeLabelFormat { get; private set; }

	public string LabelTTPrecision { get; private set; }

	public int VehicleRecordDistanceScale { get; private set; }

	public int VehicleRecordTimeScale { get; private set; }

	public Color TimeSpacePath1Color { get; private set; }

	public Color GetTimeSpacePath2Color()
	{
		return this.timeSpacePath2Color;
	}

	private void SetTimeSpacePath2Color(Color value)
	{
		this.timeSpacePath2Color = value;
	}

	public int TSLabelTimeFontSize { get; private set; }

	public bool PlotVehicleRecordDown { get; private set; }

	public bool PlotVehicleRecordTraversedBegin2End { get; private set; }

	/// <summary>
	/// May be null, which marks the default snapshot. GetSettingsInstance compares it by reference
	/// with the file it is asked for.
	/// </summary>
	public VHelperFile GetHelperFile()
	{
		return this.helperFile;
	}

	private void SetHelperFile(VHelperFile value)
	{
		this.helperFile = value;
	}

	/// <summary>
	/// Built by DiagramOptions.FromHelperFile from the same file. GetSettingsInstance compares it
	/// with Equals against a fresh copy to tell whether the file's options have changed.
	/// </summary>
	public DiagramOptions GetDiagramOptions()
	{
		return this.diagramOptions;
	}

	private void SetDiagramOptions(DiagramOptions value)
	{
		this.diagramOptions = value;
	}

	/// <summary>
	/// This getter and the ones after it each return one value from the cached DiagramOptions, not
	/// from the user settings. Their values therefore follow the file passed to Create, and a clone
	/// shares them.
	/// </summary>
	public bool GetLaneMarkingsEnabled()
	{
		return this.GetDiagramOptions().IsUKLeftHand();
	}

	public bool GetNodeResultsEnabled()
	{
		return this.GetDiagramOptions().HideZeroValueNodeTurns();
	}

	public TravelDirection GetOrientation()
	{
		return this.GetDiagramOptions().Orientation();
	}

	public int GetLayoutLaneWidth()
	{
		return this.GetDiagramOptions().LayoutLaneWidth();
	}

	public int GetFreewayDiagramLengthPixels()
	{
		return this.GetDiagramOptions().FreewayDiagramLengthPixels();
	}

	public int GetStickDiagramRampNodeRadius()
	{
		return this.GetDiagramOptions().StickDiagramRampNodeRadius();
	}

	public int GetStickDiagramRampLengthPercent()
	{
		return this.GetDiagramOptions().StickDiagramRampLengthPercent();
	}

	public int GetStickDiagramPathSpacing()
	{
		return this.GetDiagramOptions().StickDiagramPathSpacing();
	}

	public int GetFlowDiagramInterchangeDistance()
	{
		return this.GetDiagramOptions().FlowDiagramInterchangeDistance();
	}

	public bool GetShowDataCollectionResultLabels()
	{
		return this.GetDiagramOptions().FlowDiagramEvenStationSpacing();
	}

	public int GetSchematicSegmentTargetLength()
	{
		return this.GetDiagramOptions().SchematicSegmentTargetLength();
	}

	public int GetSpeedHeatmapDecimals()
	{
		return this.GetDiagramOptions().SpeedHeatmapTimeLabelFontSize();
	}

	public int GetSpeedHeatmapRampLabelFontSize()
	{
		return this.GetDiagramOptions().SpeedHeatmapRampLabelFontSize();
	}

	public int GetSpeedHeatmapExitSignFontSize()
	{
		return this.GetDiagramOptions().SpeedHeatmapExitSignFontSize();
	}

	public int GetSpeedHeatmapCellWidth()
	{
		return this.GetDiagramOptions().SpeedHeatmapCellWidth();
	}

	public int GetConflictShapeSizeA()
	{
		return this.GetDiagramOptions().LayoutTravelTimeWidth();
	}

	public int GetConflictShapeSizeB()
	{
		return this.GetDiagramOptions().NodeLayoutWidth();
	}

	public bool GetTimeSpaceEnabled()
	{
		return this.GetDiagramOptions().UseCustomNodeDiagramLayout();
	}

	/// <summary>
	/// Created by RenderStyles.GetOrCreate on the first call and kept in the field. Clone copies
	/// the field, so a clone made after the first call shares the original's RenderStyles, while a
	/// clone made before builds its own.
	/// </summary>
	public RenderStyles GetLegendBuilder()
	{
		return this.renderStyles ?? (this.renderStyles = RenderStyles.GetOrCreate(this));
	}

	/// <summary>
	/// The dictionary holds exactly the items of VisualStyles.All, so an item outside that
	/// sequence throws KeyNotFoundException.
	/// </summary>
	public LinkStyle GetLegendEntry(LegendItem item)
	{
		return this.legendEntries[item];
	}

	public LinkStyle GetStyleSettings(LegendItem item) => GetLegendEntry(item);

	public LinkStyle GetLegendSettings(LegendItem item) => GetLegendEntry(item);

	/// <summary>
	/// Copies the node-related values into a new NodeDisplaySettings and takes the label from the
	/// caller instead of from NodeDiagramLabel. The show-labels and show-legend flags come from the
	/// DiagramOptions getters, not from user settings.
	/// </summary>
	public NodeDisplaySettings CreateNodeDiagram(string nodeDiagramLabel)
	{
		NodeDisplaySettings nodeDisplaySettings = new NodeDisplaySettings
		{
			NodeDiagramLabel = nodeDiagramLabel,
			ShowNodeResultsByApproach = this.ShowNodeResultsByApproach,
			NodeOrthogonalize = this.NodeOrthogonalize
		};
		nodeDisplaySettings.SetShowLabels(this.GetLaneMarkingsEnabled());
		nodeDisplaySettings.NodeLabelPrecision = this.NodeLabelPrecision;
		nodeDisplaySettings.NodeLabelFontSize = this.NodeLabelFontSize;
		nodeDisplaySettings.SetShowLegend(this.GetNodeResultsEnabled());
		return nodeDisplaySettings;
	}

	/// <summary>
	/// Shallow copy: dictionaries, colour scales, diagram options, the helper file and legend
	/// entries stay shared with this instance, so none of them should be changed in place. Only the
	/// link colour mode and colour measure are replaced, and label visibility is recomputed from
	/// the kept label measure. The clone is not stored in the cache.
	/// </summary>
	public DisplaySettings Clone(string linkColorMode)
	{
		DisplaySettings displaySettings = (DisplaySettings)base.MemberwiseClone();
		displaySettings.SetLinkColorMode(ToConnectorDisplayMode(linkColorMode));
		displaySettings.SetLinkColorMeasure(OutputMeasure.FindByName(linkColorMode));
		displaySettings.SetLinkLabelsVisible(LabelVisibility.IsLinkLabelShown(displaySettings.ShowLinkLabel, displaySettings.GetLinkLabelMeasure(), displaySettings.GetLinkColorMeasure()));
		return displaySettings;
	}

	/// <summary>
	/// Requires settings; file may be null. Order matters at the end: label visibility needs
	/// ShowLinkLabel and both measures already set, and the legend entries are built last so their
	/// callback sees a fully filled result.
	/// </summary>
	public static DisplaySettings Create(Settings settings, VHelperFile file)
	{
		if (settings == null)
		{
			throw new ArgumentNullException(RuntimeGuard.Lookup(1924523303));
		}
		DisplaySettings result = new DisplaySettings
		{
			LinkDisplay = ToLaneCategory(settings.LinkDisplayMode)
		};
		result.SetLinkColorMode(ToConnectorDisplayMode(settings.LinkColorMode));
		result.SetLinkColorMeasure(OutputMeasure.FindByName(settings.LinkColorMode));
		result.SetLinkLabelMeasure(OutputMeasure.FindByName(settings.LinkConnectorLabelMode));
		result.ShowLinkConnectors = settings.ShowLinkConnectors;
		result.ShowLinkLabel = settings.ShowLinkLabel;
		result.ShowConnectorLabel = settings.ShowConnectorLabel;
		result.ShowLaneMarkings = settings.ShowLaneMarkings;
		result.ShowLaneClosures = settings.ShowLaneClosures;
		result.HighlightNonDefaultLC = settings.HighlightNonDefaultLC;
		result.ShowLinkDirectionArrows = settings.ShowLinkDirectionArrows;
		result.ShowConnectorDirectionArrows = settings.ShowConnectorDirectionArrows;
		result.BaseDrawingLineWidth = settings.BaseDrawingLineWidth;
		result.LaneMarkingColor = settings.LaneMarkingColor;
		result.LaneMarkingWidth = settings.LaneMarkingWidth;
		result.LaneMarkingLineLength = settings.LaneMarkingLineLength;
		result.LaneMarkingGapLength = settings.LaneMarkingGapLength;
		result.NetworkBackgroundColor = settings.NetworkBackgroundColor;
		result.UseUserDefinedVolumeForLabels = settings.UseUserDefinedVolumeForLabels;
		result.SetSpeedColorScale(ColorScale.FromSpeedSettings(settings));
		result.SetDensityColorScale(ColorScale.FromDensitySettings(settings));
		result.SetThroughputColorScale(ColorScale.FromThroughputSettings(settings));
		result.SetDemandCapacityColorScale(ColorScale.FromDemandCapacitySettings(settings));
		result.LinkLabelFontSize = settings.LinkLabelFontSize;
		result.ConnectorLabelFontSize = settings.ConnectorLabelFontSize;
		result.UseCustomLinkLabelColor = settings.UseCustomLinkLabelColor;
		result.UseCustomConnectorLabelColor = settings.UseCustomConnectorLabelColor;
		result.LinkLabelColor = settings.LinkLabelColor;
		result.ConnectorLabelColor = settings.ConnectorLabelColor;
		result.HideZeroValueLabels = settings.HideZeroValueLabels;
		result.HideLabelsOnShortLinks = settings.HideLabelsOnShortLinks;
		result.PlaceLinkConnectorLabelsInside = settings.PlaceLinkConnectorLabelsInside;
		result.NetworkObjectLabelFontSize = settings.NetworkObjectLabelFontSize;
		result.ShowPassiveConflictArea = settings.ShowPassiveConflictArea;
		result.SetShowDataCollectionPointLabels(settings.ShowDataCollectionPointLabels);
		result.ShowDataCollectionResultLabelsOnMap = settings.ShowDataCollectionResultLabelsOnMap;
		// Exact string comparison with one looked-up value; see the aggregation getter for the
		// fallback.
		result.SetDataCollectionResultAggregation((settings.DataCollectionResultLabelMode == RuntimeGuard.Lookup(1924535357)) ? TimeAggregation.Average : TimeAggregation.Total);
		result.SetShowTravelTimeMeasurements(settings.ShowTravelTimeMeasurements);
		result.SetShowTravelTimeMeasurementLabels(settings.ShowTravelTimeMeasurementLabels);
		result.HighlightRoute = settings.HighlightRoute;
		result.HighlightTTRoute = settings.HighlightTTRoute;
		result.HighlightDTAPath = settings.HighlightDTAPath;
		result.SetShowTransitLines(settings.ShowTransitLines);
		result.SetShowTransitLineLabels(settings.ShowTransitLineLabels);
		result.StaticRoutePathColor = settings.StaticRoutePathColor;
		result.ShortestPathColor = settings.ShortestPathColor;
		result.TravelTimePathColor = settings.TravelTimePathColor;
		result.TransitLinePathColor = settings.TransitLinePathColor;
		result.DtaPathColor = settings.DtaPathColor;
		result.SelectedCorridorPathColor = settings.SelectedCorridorPathColor;
		result.ShowCorridorODZonesInMap = settings.ShowCorridorODZonesInMap;
		result.ShowInternalCorridorODZonesInMap = settings.ShowInternalCorridorODZonesInMap;
		result.VolumeBandwidthMode = settings.VolumeBandwidthMode;
		result.VolumeBandwidthScale = settings.VolumeBandwidthScale;
		result.VolumeBandwidthColor = settings.VolumeBandwidthColor;
		// The derived kind and the raw string on the next line come from the same setting.
		result.SetQueueLengthStatisticKind(ToQueueLengthStatistic(settings.QueueLengthStatistic));
		result.QueueLengthStatistic = settings.QueueLengthStatistic;
		result.UseQueueCounterResultsForQueueZones = settings.UseQueueCounterResultsForQueueZones;
		result.UseNodeEvaluationResultsForQueueZones = settings.UseNodeEvaluationResultsForQueueZones;
		result.DrawNodeQueueZonesByMovement = settings.DrawNodeQueueZonesByMovement;
		result.SetConflictColorMode((settings.ConflictColorType == RuntimeGuard.Lookup(1924625640)) ? ColorMode.Custom : ColorMode.Default);
		result.ConflictLaneChangeShape = ToConflictShape(settings.ConflictLaneChangeShape);
		result.ConflictRearEndShape = ToConflictShape(settings.ConflictRearEndShape);
		result.ConflictCrossingShape = ToConflictShape(settings.ConflictCrossingShape);
		result.ConflictLaneChangeShapeSize = settings.ConflictLaneChangeShapeSize;
		result.ConflictRearEndShapeSize = settings.ConflictRearEndShapeSize;
		result.ConflictCrossingShapeSize = settings.ConflictCrossingShapeSize;
		result.ConflictLaneChangeColor = settings.ConflictLaneChangeColor;
		result.ConflictRearEndColor = settings.ConflictRearEndColor;
		result.ConflictCrossingColor = settings.ConflictCrossingColor;
		result.ConflictTTC0Color = settings.ConflictTTC0Color;
		result.ConflictTTC1Color = settings.ConflictTTC1Color;
		result.ConflictTTC2Color = settings.ConflictTTC2Color;
		result.ConflictTTC3Color = settings.ConflictTTC3Color;
		result.NodeDiagramLabel = ToMetricKind(settings.NodeDiagramLabel);
		result.SetNodeDiagramLabelText(settings.NodeDiagramLabel);
		result.SetMapTurnLabel(DiagramDrawing.ResolveLabelText(settings.MapTurnSource, settings.MapTurnEvaluationMetric, settings.NodeDiagramLabel));
		result.ShowNodeResultLabelsOnMap = settings.ShowNodeResultLabelsOnMap;
		result.ShowNodeResultsByApproach = settings.ShowNodeResultsByApproach;
		result.NodeOrthogonalize = settings.NodeOrthogonalize;
		result.NodeLabelPrecision = settings.NodeLabelPrecision;
		result.NodeLabelFontSize = settings.NodeLabelFontSize;
		result.UseNodeSankeyDiagram = settings.UseNodeSankeyDiagram;
		result.UseSharedNodeSankeyScale = settings.UseSharedNodeSankeyScale;
		result.SetCorridorDemandFlowBands(settings.CorridorDemandFlowBands);
		result.SetNodeLabelFormat(settings.CorridorFlowDiagramStyle);
		result.NodeDiagramSquareSize = settings.NodeDiagramSquareSize;
		result.NodeDiagramIDSquareSize = settings.NodeDiagramIDSquareSize;
		result.NodeDiagramNodesPerRow = settings.NodeDiagramNodesPerRow;
		result.ShowGauge = settings.ShowGauge;
		result.GaugeHalfCircle = settings.GaugeHalfCircle;
		result.GaugeSize = settings.GaugeSize;
		result.GaugeMinValue = settings.GaugeMinValue;
		result.GaugeMaxValue = settings.GaugeMaxValue;
		result.GaugeMajorTicks = settings.GaugeMajorTicks;
		result.GaugeMinorTicks = settings.GaugeMinorTicks;
		result.GaugeFontSize = settings.GaugeFontSize;
		result.LevelOfServiceAColor = settings.LevelOfServiceAColor;
		result.LevelOfServiceBColor = settings.LevelOfServiceBColor;
		result.LevelOfServiceCColor = settings.LevelOfServiceCColor;
		result.LevelOfServiceDColor = settings.LevelOfServiceDColor;
		result.LevelOfServiceEColor = settings.LevelOfServiceEColor;
		result.LevelOfServiceFColor = settings.LevelOfServiceFColor;
		result.ShowExitSign = settings.ShowExitSign;
		result.ShowSpeedHeatmapRampNames = settings.ShowSpeedHeatmapRampNames;
		result.SpeedHeatmapTimeLabelFormat = settings.SpeedHeatmapTimeLabelFormat;
		result.LabelTTPrecision = settings.LabelTTPrecision;
		result.VehicleRecordDistanceScale = settings.VehicleRecordDistanceScale;
		result.VehicleRecordTimeScale = settings.VehicleRecordTimeScale;
		result.TimeSpacePath1Color = settings.TimeSpacePath1Color;
		result.SetTimeSpacePath2Color(settings.TimeSpacePath2Color);
		result.TSLabelTimeFontSize = (int)settings.TSLabelTimeFontSize;
		result.PlotVehicleRecordDown = settings.PlotVehicleRecordDown;
		result.PlotVehicleRecordTraversedBegin2End = settings.PlotVehicleRecordTraversedBegin2End;
		result.SetHelperFile(file);
		// This value is compared again on every GetSettingsInstance call for a non-null file, so
		// options that change in the file force a rebuild.
		result.SetDiagramOptions(DiagramOptions.FromHelperFile(file));
		result.SetLinkLabelsVisible(LabelVisibility.IsLinkLabelShown(result.ShowLinkLabel, result.GetLinkLabelMeasure(), result.GetLinkColorMeasure()));
		// The two colour maps and the type set parsed here feed GetObjectColor,
		// GetObjectLabelColor, IsCustomLabelColorType and GetLabelBrush.
		result.objectColorOverrides = NetworkPalette.ParseColorOverrides(settings.NetworkObjectColorOverrides);
		result.objectLabelColorOverrides = NetworkPalette.ParseColorOverrides(settings.NetworkObjectLabelColorOverrides);
		result.customLabelColorTypes = NetworkPalette.ParseTypeSet(settings.CustomNetworkObjectLabelColorTypes);
		// Bundles the settings and the new instance so that the callback BuildLegendEntry, passed on the next
		// line, receives both for each legend item.
		SettingsLoadContext context = new SettingsLoadContext
		{
			settings = settings,
			result = result
		};
		// One entry per item of VisualStyles.All. A repeated item would make ToDictionary throw,
		// and Create would then fail.
		result.legendEntries = VisualStyles.All.ToDictionary((LegendItem item) => item, new Func<LegendItem, LinkStyle>(context.BuildLegendEntry));
		return result;
	}

	/// <summary>
	/// Returns the parsed override for the key when there is one, otherwise the caller's default. A
	/// null key makes Dictionary.TryGetValue throw ArgumentNullException.
	/// </summary>
	public Color GetObjectColor(string colorKey, Color defaultColor)
	{
		Color color;
		return this.objectColorOverrides.TryGetValue(colorKey, out color) ? color : defaultColor;
	}

	public bool IsCustomLabelColorType(string labelKey)
	{
		return this.customLabelColorTypes.Contains(labelKey);
	}

	public Color GetObjectLabelColor(string labelKey, Color defaultColor)
	{
		Color color;
		return this.objectLabelColorOverrides.TryGetValue(labelKey, out color) ? color : defaultColor;
	}

	/// <summary>
	/// Keys in the custom type set use their label override, or the caller's default when no
	/// override exists. All other keys get NetworkPalette.GetContrastingTextColor for the
	/// background, so a custom key without an override does not fall back to contrast. The brush
	/// comes from NetworkPalette.GetCachedBrush.
	/// </summary>
	public SolidColorBrush GetLabelBrush(string colorKey, Color backgroundColor, Color defaultColor)
	{
		Color col = (this.IsCustomLabelColorType(colorKey) ? this.GetObjectLabelColor(colorKey, defaultColor) : NetworkPalette.GetContrastingTextColor(backgroundColor));
		return (SolidColorBrush)NetworkPalette.GetCachedBrush(col, 0.5);
	}

	/// <summary>
	/// Returns a shared snapshot, so callers that need other values should use Clone. Worked
	/// example: the stored versions start at -1 and the counter at 0, so the first call always
	/// builds. After one InvalidateSettingsCache the counter is 1 and a snapshot stored with 0 is
	/// rebuilt on its next request. Only one file snapshot is kept, so alternating between two
	/// files rebuilds on every call.
	/// </summary>
	public static DisplaySettings GetSettingsInstance(VHelperFile file)
	{
		DisplaySettings result;
		lock (DisplaySettings.syncRoot)
		{
			if (!DisplaySettings.handlersAttached)
			{
				// Attached once, under the lock, and never removed. The handlers ignore their
				// arguments, so any property change or settings load invalidates both snapshots.
				Settings.Default.PropertyChanged += (sender, args) => DisplaySettings.InvalidateSettingsCache();
				Settings.Default.SettingsLoaded += (sender, args) => DisplaySettings.InvalidateSettingsCache();
				DisplaySettings.handlersAttached = true;
			}
			DisplaySettings displaySettings = ((file == null) ? DisplaySettings.defaultInstance : DisplaySettings.fileInstance);
			int num = ((file == null) ? DisplaySettings.defaultInstanceVersion : DisplaySettings.fileInstanceVersion);
			// A snapshot is reused only if it exists, its version matches the counter, it was
			// built for this exact file reference and, for a non-null file, its diagram options
			// still equal those read fresh from the file.
			bool isCurrent = displaySettings != null && num == DisplaySettings.settingsVersion && object.ReferenceEquals(displaySettings.GetHelperFile(), file) && (file == null || displaySettings.GetDiagramOptions().Equals(DiagramOptions.FromHelperFile(file)));
			if (isCurrent)
			{
				result = displaySettings;
			}
			else
			{
				// The version is read before Create runs. If the counter rises during the build,
				// for example from a change event on this thread (the lock is re-entrant), the
				// stored version lags and the next call rebuilds.
				num = DisplaySettings.settingsVersion;
				displaySettings = DisplaySettings.Create(Settings.Default, file);
				if (file == null)
				{
					DisplaySettings.defaultInstance = displaySettings;
					DisplaySettings.defaultInstanceVersion = num;
				}
				else
				{
					DisplaySettings.fileInstance = displaySettings;
					DisplaySettings.fileInstanceVersion = num;
				}
				result = displaySettings;
			}
		}
		return result;
	}

	/// <summary>
	/// Only raises the counter. Snapshots are not discarded here; each is rebuilt on its next
	/// request, and instances already handed out keep their old values.
	/// </summary>
	public static void InvalidateSettingsCache()
	{
		lock (DisplaySettings.syncRoot)
		{
			DisplaySettings.settingsVersion++;
		}
	}

	/// <summary>
	/// A null key returns the default instead of throwing, as a direct TryGetValue would.
	/// </summary>
	private static T GetValueOrDefault<T>(Dictionary<string, T> map, string key, T defaultValue)
	{
		T t;
		return (key != null && map.TryGetValue(key, out t)) ? t : defaultValue;
	}

	/// <summary>
	/// Exact, case-sensitive match: "AverageQueueLength" gives AverageQueueLength,
	/// "MaximumQueueLength" gives MaximumQueueLength, and anything else, including null or
	/// "averagequeuelength", gives None.
	/// </summary>
	public static DrawSettings ToQueueLengthStatistic(string value)
	{
		return (value == "AverageQueueLength") ? DrawSettings.AverageQueueLength : ((value == "MaximumQueueLength") ? DrawSettings.MaximumQueueLength : DrawSettings.None);
	}

	/// <summary>
	/// "Arrow" and "Hollow arrow head" match exactly and give Triangle and Circle. Any other value,
	/// including null, an empty string or the default "square", falls back to Rectangle.
	/// </summary>
	public static MarkerShape ToConflictShape(string value)
	{
		return (value == "Arrow") ? MarkerShape.Triangle : ((value == "Hollow arrow head") ? MarkerShape.Circle : MarkerShape.Rectangle);
	}

	/// <summary>
	/// Reads the link display setting by name; an unknown name gives LaneCategory.Other.
	/// </summary>
	private static LaneCategory ToLaneCategory(string value)
	{
		return GetValueOrDefault(laneCategoryByName, value, LaneCategory.Other);
	}

	/// <summary>
	/// Reads a link colour mode by name; a name that is no measure (the default "Class") colours
	/// by dataset item.
	/// </summary>
	private static ConnectorDisplayMode ToConnectorDisplayMode(string value)
	{
		return GetValueOrDefault(connectorDisplayModeByName, value, ConnectorDisplayMode.DatasetItem);
	}

	private static MetricKind ToMetricKind(string value)
	{
		return GetValueOrDefault(metricKindByName, value, MetricKind.Other);
	}

	/// <summary>
	/// The six level-of-service colours are the six named brushes of RenderStyles.
	/// </summary>
	public Color GetPrimaryColor() => LevelOfServiceAColor;

	public Color GetSecondaryColor() => LevelOfServiceBColor;

	public Color GetTertiaryColor() => LevelOfServiceCColor;

	public Color GetQuaternaryColor() => LevelOfServiceDColor;

	public Color GetQuinaryColor() => LevelOfServiceEColor;

	public Color GetSenaryColor() => LevelOfServiceFColor;

	/// <summary>
	/// Guards all the static cache fields below, in both GetSettingsInstance and
	/// InvalidateSettingsCache.
	/// </summary>
	private static readonly object syncRoot = new object();

	/// <summary>
	/// Starts at 0 and only ever increases, so it compares unequal to the -1 initial versions
	/// below.
	/// </summary>
	private static int settingsVersion;

	private static bool handlersAttached;

	/// <summary>
	/// The snapshot for a null file, reused across calls while current.
	/// </summary>
	private static DisplaySettings defaultInstance;

	/// <summary>
	/// The snapshot for the most recent non-null file; a request for another file replaces it.
	/// </summary>
	private static DisplaySettings fileInstance;

	/// <summary>
	/// Set to -1 so the first request always builds a snapshot.
	/// </summary>
	private static int defaultInstanceVersion = -1;

	private static int fileInstanceVersion = -1;

	/// <summary>
	/// The keys are resolved once, when the type is initialized; two equal keys would make that
	/// initialization throw.
	/// </summary>
	private static readonly Dictionary<string, LaneCategory> laneCategoryByName = new Dictionary<string, LaneCategory>
	{
		{
			RuntimeGuard.Lookup(1924535748),
			LaneCategory.CenterLine
		},
		{
			RuntimeGuard.Lookup(1924535607),
			LaneCategory.Normal
		},
		{
			RuntimeGuard.Lookup(1924535610),
			LaneCategory.AllLanes
		}
	};

	/// <summary>
	/// Keys come from RuntimeGuard.Lookup at type initialization, and one of them is the same
	/// lookup that Create compares the data collection label mode against.
	/// </summary>
	private static readonly Dictionary<string, ConnectorDisplayMode> connectorDisplayModeByName = new Dictionary<string, ConnectorDisplayMode>
	{
		{
			RuntimeGuard.Lookup(1924535518),
			ConnectorDisplayMode.Speed
		},
		{
			RuntimeGuard.Lookup(1924535491),
			ConnectorDisplayMode.Density
		},
		{
			RuntimeGuard.Lookup(1924535357),
			ConnectorDisplayMode.Volume
		},
		{
			RuntimeGuard.Lookup(1924535329),
			ConnectorDisplayMode.Throughput
		},
		{
			RuntimeGuard.Lookup(1924535318),
			ConnectorDisplayMode.Delay
		},
		{
			RuntimeGuard.Lookup(1924535310),
			ConnectorDisplayMode.Occupancy
		},
		{
			RuntimeGuard.Lookup(1924535396),
			ConnectorDisplayMode.DemandCapacity
		},
		{
			RuntimeGuard.Lookup(1924535388),
			ConnectorDisplayMode.LevelOfService
		}
	};

	/// <summary>
	/// Keys must match exactly, unit suffixes included; "Delay" without " (s)" would not be found.
	/// </summary>
	private static readonly Dictionary<string, MetricKind> metricKindByName = new Dictionary<string, MetricKind>
	{
		{
			"Volume",
			MetricKind.Volume
		},
		{
			"Delay (s)",
			MetricKind.Delay
		},
		{
			"Count",
			MetricKind.Count
		},
		{
			"Average Queue Length (m)",
			MetricKind.AverageQueueLength
		},
		{
			"Maximum Queue Length (m)",
			MetricKind.MaxQueueLength
		}
	};

	/// <summary>
	/// Filled at the end of Create with one entry per legend item, and shared with clones.
	/// </summary>
	private Dictionary<LegendItem, LinkStyle> legendEntries;

	/// <summary>
	/// Null until GetLegendBuilder is first called.
	/// </summary>
	private RenderStyles renderStyles;

	private ConnectorDisplayMode linkColorMode;

	private OutputMeasure linkColorMeasure;

	private OutputMeasure linkLabelMeasure;

	private bool linkLabelsVisible;

	private ColorScale speedColorScale;

	private ColorScale densityColorScale;

	private ColorScale throughputColorScale;

	private ColorScale demandCapacityColorScale;

	private bool showDataCollectionPointLabels;

	private TimeAggregation dataCollectionResultAggregation;

	private bool showTravelTimeMeasurements;

	private bool showTravelTimeMeasurementLabels;

	private bool showTransitLines;

	private bool showTransitLineLabels;

	private DrawSettings queueLengthStatisticKind;

	private ColorMode conflictColorMode;

	private string nodeDiagramLabelText;

	private string mapTurnLabel;

	private bool corridorDemandFlowBands;

	private string nodeLabelFormat;

	private Color timeSpacePath2Color;

	private VHelperFile helperFile;

	private DiagramOptions diagramOptions;

	/// <summary>
	/// Parsed from a settings string in Create; read by GetObjectColor.
	/// </summary>
	private Dictionary<string, Color> objectColorOverrides;

	/// <summary>
	/// Parsed the same way; used only for keys that are also in customLabelColorTypes when going
	/// through GetLabelBrush.
	/// </summary>
	private Dictionary<string, Color> objectLabelColorOverrides;

	/// <summary>
	/// Membership decides whether GetLabelBrush uses an override or contrasting colour.
	/// </summary>
	private HashSet<string> customLabelColorTypes;

	private sealed partial class SettingsLoadContext
	{
		/// <summary>
		/// The settings that Create was called with, for the legend callback.
		/// </summary>
		public Settings settings;

		/// <summary>
		/// The instance Create is building; its fields are already filled when the legend callback
		/// runs.
		/// </summary>
		public DisplaySettings result;

		/// <summary>
		/// Builds the legend entry of one item: its colours go through the instance's overrides,
		/// keyed by the item's key, and its pen is drawn at the base line width. The item's third
		/// text names the setting that shows its labels; an item with no such setting keeps the
		/// visibility it was built with.
		/// </summary>
		public LinkStyle BuildLegendEntry(LegendItem item)
		{
			Color objectColor = result.GetObjectColor(item.Key, item.GetLineColor());
			Color labelColor = result.GetObjectLabelColor(item.Key, item.LabelColor);
			string visibilityName = item.GetYAxisLabel();
			bool isVisible = (visibilityName != null && settings.Properties[visibilityName] != null ? settings[visibilityName] as bool? : null) ?? item.IsShownAsCurrent();
			return new LinkStyle(isVisible, false, objectColor, labelColor, NetworkPalette.GetCachedPen(objectColor, result.BaseDrawingLineWidth));
		}
	}
}
