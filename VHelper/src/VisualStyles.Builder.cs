/*
 * VisualStyles' drawing callbacks as they stood in VisualStyles.cs, moved here unchanged: they call the
 * visual builder (VISSIMVisualBuilder*.cs). VisualStyles.cs forwards each callback to its partial
 * method here; this file builds with the visual builder.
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
    static partial void DrawNumberedLaneLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample)
    {
        if (!builder.GetCurrentContext().GetLegendEntry(item).IsLabelVisible())
        {
            return;
        }
        // The drawable must be both numbered and lane-referencing; if either cast gives null, no
        // label is drawn.
        INumberedItem numbered = drawable as INumberedItem;
        ILaneReference lane = drawable as ILaneReference;
        if (numbered != null && lane != null)
        {
            // The number is formatted with the invariant culture, so the label text does not
            // change with the user's locale. The distance comes from the element itself instead of
            // from sample.Distance.
            builder.DrawLaneLabel(visual, numbered.Number.ToString(CultureInfo.InvariantCulture), item.Key, item.GetLineColor(), builder.GetCurrentContext().GetLegendEntry(item).LabelColor, sample.Position, sample.Link, lane.Position, lane.LaneID, false);
        }
    }

    static partial void DrawNamedObjectLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample)
    {
        builder.AddNamedObjectLabel(item, visual, drawable as LaneRecord, sample);
    }

    static partial void DrawLabelWithBuilder<T>(Func<T, string> textSelector, bool isBold, VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) where T : class
    {
        // The target becomes null when labels are hidden for this item in the current context,
        // or when the drawable is not a T. Either way nothing is drawn.
        T target = builder.GetCurrentContext().GetLegendEntry(item).IsLabelVisible() ? drawable as T : null;
        if (target != null)
        {
            // The label uses the item's key and swatch colour, the context's label colour, and
            // the sample's position, link and distance.
            builder.DrawConflictLabel(visual, textSelector(target), item.Key, item.GetLineColor(), builder.GetCurrentContext().GetLegendEntry(item).LabelColor, sample.Position, sample.Link, sample.Distance, isBold);
        }
    }

    private sealed partial class BuilderHolder
    {
        partial void DrawSignalHeadLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => builder.BuildSignalHeadLabel(item, visual, drawable as VISSIMSignalHead, sample.Position, sample.Link);

        partial void DrawVehicleTypeLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => builder.BuildSpeedDistributionLabel(item, visual, drawable as LaneSpeedRecord, sample.Position, sample.Link);

        partial void DrawZoneLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => builder.AddLaneListLabel(item, visual, drawable as LaneSegment, sample);

        partial void DrawParkingLotLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => builder.AddParkingLotLabel(item, visual, drawable as VISSIMParkingLot, sample);

        partial void DrawDetectorLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample) => builder.AddSignalLabel(item, visual, drawable as Detector, sample);

        partial void BuildSignalHeadsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildSignalHeadDV();

        partial void BuildPhasesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildStopSignDV();

        partial void BuildPriorityRulesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildPriorityRuleDV();

        partial void BuildVehicleAttributeDecisionsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildVehicleAttributeDecisionDV();

        partial void BuildSectionsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildDCPDV();

        partial void BuildConnectorsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildConflictAreaDV();

        partial void BuildVehicleInputsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildInputDV();

        partial void BuildParkingLotsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildParkingLotDV();

        partial void BuildDetectorsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildDetectorDV();

        partial void BuildNodesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildNodePolygonDV();

        partial void BuildInputFlowsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildRoutingMarkerDV();

        partial void BuildRoutesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildBusStopDV();

        partial void BuildVehicleTypesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildDSDDV();

        partial void BuildZonesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildRSADV();

        partial void BuildStreetsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildObstaclePolygonDV();

        partial void BuildLanesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildPavementMarkingDV();

        partial void BuildVehicleCompositionsWithBuilder(VISSIMVisualBuilder builder) => builder.BuildSectionPolygonDV();

        partial void BuildLinksWithBuilder(VISSIMVisualBuilder builder) => builder.BuildQueueCounter_DV();

        partial void BuildTravelTimesWithBuilder(VISSIMVisualBuilder builder) => builder.BuildTTM_MarkerDV();

        partial void DrawSectionLabelWithBuilder(VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object drawable, TrafficSample sample)
        {
            LanePosition point = drawable as LanePosition;
            if (point != null)
            {
                builder.BuildDcpLabel(item, visual, point, sample.Position, sample.Link);
            }
        }
    }
}
