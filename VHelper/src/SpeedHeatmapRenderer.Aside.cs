using Views;
using MapControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

// Moved aside unchanged (RenderAll's body, under the stand-in RenderAllMovedAside): RenderAll and the row builders call names that stand only obfuscated or
// nowhere (CorridorDiagram.aqxe, NetworkHelpers.qig, UTC.atp, SpeedHeatmapCell,
// SimulationRecord.RecordTimeMeasurements, DataCollectionMeasurement.zht/atfv) or a LaneAssignment
// constructor that takes other types.
public sealed partial class SpeedHeatmapRenderer
{
  partial void RenderAllMovedAside()
  {
    this.diagram.aqxe();

    int numOfSegments = GetNetwork().FreewaySegments.Count;

    // The label size must be measured here, before any rows are drawn, because DrawHeatmapRows
    // uses it for the grid's top offset.
    if (VHelper.Properties.Settings.Default.ShowExitSign)
    {
      var v = NetworkHelpers.qig(GetNetwork(), numOfSegments, TextFormatting.PrimaryTypeface, Convert.ToDouble(GetVHelperFile().SpeedHeatmapExitSignFontSize), NetworkPalette.GetLanePen().Brush, GetScale());
      this.labelWidth = v.Item1;
      this.labelHeight = v.Item2;
    }

    var lanePathSeq = GetVHelperFile().GetSelectedGeneralPurposePathSequence();
    int segCellWidth = ClockTimeHelper.GetStartMinute(GetNetwork(), GetVHelperFile());

    // Returns a label only for minutes that are an exact multiple of segCellWidth; with 15, minute
    // 30 gets a label and minute 35 gets null.
    Func<int, string> TimeLabelMethod = (minuteOfDay) =>
    {
      return minuteOfDay % segCellWidth == 0 ? UTC.atp(minuteOfDay)[0] : null;
    }; // end of Func TimeLabelMethod

    // Only one provider is drawn per call; Inrix is drawn only when its heatmap data exists, and
    // otherwise nothing is drawn.
    if (AppState.GetProvider() == DiagramDataSource.DataCollection)
    {

      DrawHeatmapRows(BuildDataCollectionSegments(), GetNetwork().SegmentMaxNumLanes, TimeLabelMethod, null);

    }
    else if (AppState.GetProvider() == DiagramDataSource.LinkEvaluation)
    {

      // Link evaluation offsets the grid by the largest lane count along the selected path, while
      // the other providers use the network-wide maximum.
      DrawHeatmapRows(BuildLinkEvalSegments(lanePathSeq), NetworkHelpers.GetMaxLaneCount(GetNetwork(), lanePathSeq), TimeLabelMethod, null);

    }
    else if (AppState.GetProvider() == DiagramDataSource.TravelTime)
    {

      DrawHeatmapRows(BuildTravelTimeSegments(), GetNetwork().SegmentMaxNumLanes, TimeLabelMethod, null);

    }
    else if (AppState.GetProvider() == DiagramDataSource.Inrix && GetNetwork().InrixSpeedHeatmap != null)
    {

      // Only the Inrix source passes caption lines, which end up below the legend.
      DrawHeatmapRows(BuildInrixSegments(GetNetwork().InrixSpeedHeatmap), GetNetwork().SegmentMaxNumLanes, (minuteOfDay) => minuteOfDay % segCellWidth == 0 ? UTC.atp(minuteOfDay)[0] : null, GetNetwork().InrixSpeedHeatmap.CaptionLines());

    }// end of if 
  }

  /// <summary>
  /// Builds one row per Inrix segment and one member per aggregate interval, in interval order, so
  /// every row has as many members as there are intervals.
  /// </summary>
  private List<IntervalRange> BuildInrixSegments(InrixSpeedHeatmapData inrixSpeedHeatmap)
  {
    var aggregateData = inrixSpeedHeatmap.Aggregate;

    List<IntervalRange> heatMapSegments_atLanes3 = new List<IntervalRange>();

    foreach (var segment in inrixSpeedHeatmap.Segments)
    {
      var heatMapSegment = new IntervalRange(segment.Start, segment.End);

      // A segment whose label is missing from the speed table leaves measurements null, and each
      // of its intervals then gets an empty SpeedSample.
      aggregateData.GetSegmentSpeeds().TryGetValue(segment.GetLabel(), out var measurements);

      for (int i = 0; i < aggregateData.Intervals.Count; i++)
      {
        var measurement = (measurements != null ? measurements[i] : null) ?? new SpeedSample();

        // NaN is passed through unconverted, so such cells are later drawn grey without a value.
        var speed = double.IsNaN(measurement.Speed) ? double.NaN : UnitConverter.ToKilometersIfRequested(measurement.Speed, GetNetwork().SpeedUnit);

        var ttmRec = new SpeedHeatmapCell();
        ttmRec.SetLink(segment);
        ttmRec.SetRowIndex(aggregateData.Intervals[i].Item1);
        ttmRec.SetColumnIndex(aggregateData.Intervals[i].Item2);
        ttmRec.SetSample(measurement);
        ttmRec.SetHeatmapSettings(aggregateData.GetSettings());
        ttmRec.SetCustomLabel(aggregateData.GetName());

        // The interval's Item1, multiplied by 60, becomes the member's time key, which is what the
        // time-label function receives.
        heatMapSegment.GetMembers().Add(new ValueSnapshot(aggregateData.Intervals[i].Item1 * 60, speed, ttmRec));
      } // end of for i

      heatMapSegments_atLanes3.Add(heatMapSegment);
    }

    return heatMapSegments_atLanes3;
  }

  /// <summary>
  /// Builds one row per travel-time measurement along the path, spanning its cumulative start to
  /// end position, with results ordered by start time.
  /// </summary>
  private List<IntervalRange> BuildTravelTimeSegments()
  {
    var excludedIntervals = GetExcludedTimePeriods();

    List<IntervalRange> heatMapSegments_Stop = new List<IntervalRange>();
    foreach (var ttm in GetNetwork().Sorted_TTM_alongPath)
    {
      var heatMapSegment = new IntervalRange(ttm.CumulativeStartLinkPos, ttm.CumulativeEndLinkPos);

      foreach (var result in GetNetwork().TravelTimeResultsList.Where(result => result.RecordTimeMeasurements.ID == ttm.ID).OrderBy(result => result.StartTime))
      {
        // Skipped periods leave no gap, because cells are stacked by their position in the row
        // rather than by their time.
        if (excludedIntervals.Contains(result.StartTime)) continue;

        var speed = double.NaN;
        // A null or non-positive travel time leaves the speed NaN; a lifted comparison with null
        // is false.
        if (result.TravelTime > 0)
        {
          // If positions are in metres and times in seconds, 3.6 gives kilometres per hour: 1000 m
          // over 60 s is 16.67 m/s, which is 60 km/h.
          speed = (ttm.CumulativeEndLinkPos - ttm.CumulativeStartLinkPos) / result.TravelTime.Value * 3.6;

          speed = UnitConverter.ToMilesIfRequested(speed, GetNetwork().SpeedUnit);
        }

        heatMapSegment.GetMembers().Add(new ValueSnapshot(result.StartTime, speed, result));
      } // end of for each result

      heatMapSegments_Stop.Add(heatMapSegment);
    } // end of for each Run

    return heatMapSegments_Stop;
  }

  /// <summary>
  /// Builds one row per data-collection point along the path, each reaching to the next point's
  /// position.
  /// </summary>
  private List<IntervalRange> BuildDataCollectionSegments()
  {
    int i;
    PathDCM pathDCM, oldPathDCM;
    var pathDCMs = GetNetwork().DCMsAlongPath;

    int lastIndex = pathDCMs.Count;
    // The last point's row ends at the end of the final freeway segment.
    var endOfDataLinkPostion = GetNetwork().FreewaySegments[GetNetwork().FreewaySegments.Count - 1].EndPosition;

    var excludedIntervals = GetExcludedTimePeriods();

    List<IntervalRange> heatMapSegments_Lane = new List<IntervalRange>();

    for (i = 0; i < lastIndex; i++)  // for each FD
    {
      oldPathDCM = pathDCMs[i];
      var NOC_AND_BlockageDict = GetNetwork().DCMsDictionary[oldPathDCM.ID];

      // With points at 0, 500 and 1200 and an end of 2000, the rows are 0–500, 500–1200 and
      // 1200–2000.
      var endLinkPos = i < lastIndex - 1 ? pathDCMs[i + 1].PathPosition : endOfDataLinkPostion;

      var heatMapSegment = new IntervalRange(oldPathDCM.PathPosition, endLinkPos);

      foreach (var keyValueRec in NOC_AND_BlockageDict.zht())
      {
        if (excludedIntervals.Contains(keyValueRec.Key)) continue;

        // A fresh PathDCM per period keeps the ID, period, speed and throughput of each cell
        // separate; it becomes the cell's Tag.
        pathDCM = new PathDCM();
        pathDCM.ID = oldPathDCM.ID;
        pathDCM.TimePeriod = keyValueRec.Key;
        pathDCM.Speed = keyValueRec.Value;
        // Throughput is read from the second table with the same time key as the speed.
        pathDCM.Throughput = NOC_AND_BlockageDict.atfv()[keyValueRec.Key];
        heatMapSegment.GetMembers().Add(new ValueSnapshot(keyValueRec.Key, keyValueRec.Value, pathDCM));
      } // end of for kv-rec

      heatMapSegments_Lane.Add(heatMapSegment);
    } // end of for i

    return heatMapSegments_Lane;

  }

  /// <summary>
  /// Builds rows from the link-evaluation segments of each link or connector in the path, clipped
  /// to the part actually driven and shifted to path-wide positions.
  /// </summary>
  private List<IntervalRange> BuildLinkEvalSegments(string pathSeq)
  {
    IntervalRange heatMapSegment;
    ValueSnapshot heatMapData;
    double value;

    var tokens = pathSeq.Trim().Split(new[] { RuntimeGuard.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);

    // Gives, for each token, the cumulative path length before it; this is added to local
    // positions.
    var speedAlongPath = PathProfile.Create(GetNetwork(), (IEnumerable<string>)tokens).GetLengthPrefixes();

    List<IntervalRange> heatMapSegments_Lane = new List<IntervalRange>();

    for (var i = 0; i < tokens.Length; i++)
    {
      var id = Convert.ToInt64(tokens[i]);
      var road = GetNetwork().GetRoad(id);

      var cumEvalPos = road.GetStartLaneDistances(GetVHelperFile().LinkEvalStartTime);
      var linkLengths = road.GetSegmentLengths(GetVHelperFile().LinkEvalStartTime);

      // By default the whole road is used; a link is trimmed to run from where the previous
      // connector ends to where the next connector starts.
      var x = 0d;
      var y = road.Length;
      if (GetNetwork().IsLink(id))
      {
        if (i > 0)
        {
          var c = GetNetwork().Connectors[Convert.ToInt64(tokens[i - 1])];
          x = c.EndDistance();
        }

        if (i < tokens.Length - 1)
        {
          var c = GetNetwork().Connectors[Convert.ToInt64(tokens[i + 1])];
          y = c.StartDistance();
        }
      }

      // Roads without evaluation segments contribute no rows.
      if (cumEvalPos == null)
      {
        continue;      // for dirty cells
      }

      var offsetK = speedAlongPath[i];

      // For starts [0, 100, 250] with x = 120 and y = 240, the loop covers index 1 only.
      var startIndex = FindStartIndex(cumEvalPos, x);
      var lastStartIndex = FindLastStartIndex(cumEvalPos, y);

      for (var j = startIndex; j <= lastStartIndex; j++)  // for each FD
      {
        // Clipping then shifting: with offset 1000, a segment starting at 100 with length 150, x =
        // 120 and y = 240, the span is 1120–1240.
        var truncStart = Math.Max(x, cumEvalPos[j]) + offsetK;

        var truncEnd = Math.Min(y, cumEvalPos[j] + linkLengths[j]) + offsetK;

        heatMapSegment = new IntervalRange(truncStart, truncEnd);

        var cumPos = cumEvalPos[j];
        // When ShortDistanceUnit is 1, the segment start is converted to feet and rounded before
        // it is used as the lookup position.
        if (GetNetwork().ShortDistanceUnit == 1)
          cumPos = Math.Round(UnitConverter.MetersToFeet(cumPos));

        foreach (var linkEvalIntervalStartTime in GetVHelperFile().LinkEvalStartTimes)
        {
          if (GetExcludedTimePeriods().Contains(linkEvalIntervalStartTime)) continue;

          value = road.GetMetricValue(EvalMetric.Speed, (int)cumPos, linkEvalIntervalStartTime, 0);

          // The LaneAssignment records the road, the segment index and the time, and becomes the
          // cell's Tag.
          heatMapData = new ValueSnapshot(linkEvalIntervalStartTime, value, new LaneAssignment(road, j, ConnectorKind.Speed, 0, linkEvalIntervalStartTime));

          heatMapSegment.GetMembers().Add(heatMapData);
        } // for each time

        heatMapSegments_Lane.Add(heatMapSegment);
      } // for for j (ItemDatas)
    } // end of for i tokens

    return heatMapSegments_Lane;
  }
}
