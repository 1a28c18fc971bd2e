/*
 * Holds the diagram and speed heatmap display settings: left-hand traffic, hiding zero-value
 * turns, orientation, lane and node layout widths, freeway, stick, schematic and flow diagram
 * geometry, and heatmap font sizes and cell width. Only FromHelperFile fills the fields, which it
 * does directly through an object initializer; the public accessor methods then return the stored
 * values. Equals compares every setting, so two option sets built from identical helper files
 * compare equal.
 */
using System;
using System.Diagnostics;

internal sealed class DiagramOptions : IEquatable<DiagramOptions>
{
    /// <summary>
    /// Starts false, and only FromHelperFile gives it another value.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isUKLeftHand;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool hideZeroValueNodeTurns;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TravelDirection orientation = TravelDirection.North;
    /// <summary>
    /// Leaves every size at zero, every flag false and orientation North; FromHelperFile's
    /// initializer runs after this constructor and overwrites each field.
    /// </summary>
    public DiagramOptions() {}


    /// <summary>
    /// One shared instance is returned for every null helper file, so repeated calls with null hand
    /// back the same object, holding the constructor defaults.
    /// </summary>
    private static readonly DiagramOptions DefaultOptions = new DiagramOptions();
    /// <summary>
    /// Settings are exposed through methods rather than properties, and each returns its field
    /// exactly as stored, with no range check.
    /// </summary>
    public bool IsUKLeftHand() => isUKLeftHand;

    private void SetIsUKLeftHand(bool value)
    {
        isUKLeftHand = value;
    }
    public bool HideZeroValueNodeTurns() => hideZeroValueNodeTurns;

    private void SetHideZeroValueNodeTurns(bool value)
    {
        hideZeroValueNodeTurns = value;
    }
    public TravelDirection Orientation() => orientation;

    private void SetOrientation(TravelDirection value)
    {
        orientation = value;
    }
    /// <summary>
    /// The layout and heatmap sizes below are stored as the helper file supplies them, are zero
    /// until FromHelperFile sets them, and have no bounds enforced here.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int layoutLaneWidth;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int freewayDiagramLengthPixels;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int stickDiagramRampNodeRadius;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int stickDiagramRampLengthPercent;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int stickDiagramPathSpacing;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int schematicSegmentTargetLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int flowDiagramInterchangeDistance;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool flowDiagramEvenStationSpacing;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int speedHeatmapTimeLabelFontSize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int speedHeatmapRampLabelFontSize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int speedHeatmapExitSignFontSize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int speedHeatmapCellWidth;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int layoutTravelTimeWidth;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int nodeLayoutWidth;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool useCustomNodeDiagramLayout;
    public int LayoutLaneWidth() => layoutLaneWidth;

    private void SetLayoutLaneWidth(int value)
    {
        layoutLaneWidth = value;
    }

    public int FreewayDiagramLengthPixels() => freewayDiagramLengthPixels;

    private void SetFreewayDiagramLengthPixels(int value)
    {
        freewayDiagramLengthPixels = value;
    }

    public int StickDiagramRampNodeRadius() => stickDiagramRampNodeRadius;

    private void SetStickDiagramRampNodeRadius(int value)
    {
        stickDiagramRampNodeRadius = value;
    }

    public int StickDiagramRampLengthPercent() => stickDiagramRampLengthPercent;

    private void SetStickDiagramRampLengthPercent(int value)
    {
        stickDiagramRampLengthPercent = value;
    }

    public int StickDiagramPathSpacing() => stickDiagramPathSpacing;

    private void SetStickDiagramPathSpacing(int value)
    {
        stickDiagramPathSpacing = value;
    }

    public int SchematicSegmentTargetLength() => schematicSegmentTargetLength;

    private void SetSchematicSegmentTargetLength(int value)
    {
        schematicSegmentTargetLength = value;
    }

    public int FlowDiagramInterchangeDistance() => flowDiagramInterchangeDistance;

    private void SetFlowDiagramInterchangeDistance(int value)
    {
        flowDiagramInterchangeDistance = value;
    }

    public bool FlowDiagramEvenStationSpacing() => flowDiagramEvenStationSpacing;

    private void SetFlowDiagramEvenStationSpacing(bool value)
    {
        flowDiagramEvenStationSpacing = value;
    }

    public int SpeedHeatmapTimeLabelFontSize() => speedHeatmapTimeLabelFontSize;

    private void SetSpeedHeatmapTimeLabelFontSize(int value)
    {
        speedHeatmapTimeLabelFontSize = value;
    }

    public int SpeedHeatmapRampLabelFontSize() => speedHeatmapRampLabelFontSize;

    private void SetSpeedHeatmapRampLabelFontSize(int value)
    {
        speedHeatmapRampLabelFontSize = value;
    }

    public int SpeedHeatmapExitSignFontSize() => speedHeatmapExitSignFontSize;

    private void SetSpeedHeatmapExitSignFontSize(int value)
    {
        speedHeatmapExitSignFontSize = value;
    }

    public int SpeedHeatmapCellWidth() => speedHeatmapCellWidth;

    private void SetSpeedHeatmapCellWidth(int value)
    {
        speedHeatmapCellWidth = value;
    }

    public int LayoutTravelTimeWidth() => layoutTravelTimeWidth;

    private void SetLayoutTravelTimeWidth(int value)
    {
        layoutTravelTimeWidth = value;
    }

    public int NodeLayoutWidth() => nodeLayoutWidth;

    private void SetNodeLayoutWidth(int value)
    {
        nodeLayoutWidth = value;
    }

    public bool UseCustomNodeDiagramLayout() => useCustomNodeDiagramLayout;

    private void SetUseCustomNodeDiagramLayout(bool value)
    {
        useCustomNodeDiagramLayout = value;
    }
    /// <summary>
    /// A null file yields DefaultOptions rather than a new object. Otherwise every field is copied
    /// one for one, and only orientation is converted, from the selected corridor orientation. A
    /// new setting must be added here, as a field and in Equals, or it keeps its default and is
    /// ignored when options are compared.
    /// </summary>
    public static DiagramOptions FromHelperFile(VHelper.VHelperFile file) => file == null ?
        DefaultOptions : new DiagramOptions
        {
            isUKLeftHand = file.IsUKLeftHand,
            hideZeroValueNodeTurns = file.HideZeroValueNodeTurns,
            orientation = TravelDirection.ParseOrDefault(file.GetSelectedCorridorOrientation()),
            layoutLaneWidth = file.LayoutLaneWidth,
            freewayDiagramLengthPixels = file.FreewayDiagramLengthPixels,
            stickDiagramRampNodeRadius = file.StickDiagramRampNodeRadius,
            stickDiagramRampLengthPercent = file.StickDiagramRampLengthPercent,
            stickDiagramPathSpacing = file.StickDiagramPathSpacing,
            schematicSegmentTargetLength = file.SchematicSegmentTargetLength,
            flowDiagramInterchangeDistance = file.FlowDiagramInterchangeDistance,
            flowDiagramEvenStationSpacing = file.FlowDiagramEvenStationSpacing,
            speedHeatmapTimeLabelFontSize = file.SpeedHeatmapTimeLabelFontSize,
            speedHeatmapRampLabelFontSize = file.SpeedHeatmapRampLabelFontSize,
            speedHeatmapExitSignFontSize = file.SpeedHeatmapExitSignFontSize,
            speedHeatmapCellWidth = file.SpeedHeatmapCellWidth,
            layoutTravelTimeWidth = file.LayoutTravelTimeWidth,
            nodeLayoutWidth = file.NodeLayoutWidth,
            useCustomNodeDiagramLayout = file.UseCustomNodeDiagramLayout,
        };
    /// <summary>
    /// Compares all eighteen settings, and null returns false. For the ints, == and Equals give the
    /// same result, so the mixed style changes nothing; a setting left out here would let options
    /// that differ only in it compare equal.
    /// </summary>
    public bool Equals(DiagramOptions other) => other != null &&
        IsUKLeftHand() == other.IsUKLeftHand() &&
        HideZeroValueNodeTurns() == other.HideZeroValueNodeTurns() &&
        Orientation() == other.Orientation() &&
        LayoutLaneWidth().Equals(other.LayoutLaneWidth()) &&
        FreewayDiagramLengthPixels().Equals(other.FreewayDiagramLengthPixels()) &&
        StickDiagramRampNodeRadius().Equals(other.StickDiagramRampNodeRadius()) &&
        StickDiagramRampLengthPercent().Equals(other.StickDiagramRampLengthPercent()) &&
        StickDiagramPathSpacing().Equals(other.StickDiagramPathSpacing()) &&
        SchematicSegmentTargetLength().Equals(other.SchematicSegmentTargetLength()) &&
        FlowDiagramInterchangeDistance() == other.FlowDiagramInterchangeDistance() &&
        FlowDiagramEvenStationSpacing() == other.FlowDiagramEvenStationSpacing() &&
        SpeedHeatmapTimeLabelFontSize().Equals(other.SpeedHeatmapTimeLabelFontSize()) &&
        SpeedHeatmapRampLabelFontSize().Equals(other.SpeedHeatmapRampLabelFontSize()) &&
        SpeedHeatmapExitSignFontSize().Equals(other.SpeedHeatmapExitSignFontSize()) &&
        SpeedHeatmapCellWidth().Equals(other.SpeedHeatmapCellWidth()) &&
        LayoutTravelTimeWidth().Equals(other.LayoutTravelTimeWidth()) &&
        NodeLayoutWidth().Equals(other.NodeLayoutWidth()) &&
        UseCustomNodeDiagramLayout() == other.UseCustomNodeDiagramLayout();
    /// <summary>
    /// Null, or any object that isn't a DiagramOptions, becomes null through the as cast and so
    /// compares unequal.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as DiagramOptions);
    
    /// <summary>
    /// Only orientation and lane width feed the hash. Equal options always share both, so the hash
    /// agrees with Equals, but options that differ only elsewhere collide: two North layouts with
    /// lane width 12 and different heatmap font sizes hash alike.
    /// </summary>
    public override int GetHashCode() => Orientation().GetHashCode() ^ LayoutLaneWidth().GetHashCode();
}
