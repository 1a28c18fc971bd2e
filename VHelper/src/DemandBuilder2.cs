/*
 * Validates and exports per-link and per-connector demand volumes. ValidateDemandVolume gates
 * every path by returning an error message or null, and the row builders turn that message into an
 * exception before grouping connectors by their from link and to link. The report text writes one
 * comma-separated line per row and, when volumes are split by segment, one maximum line per ID;
 * the summary dictionary reads the same rows. LinkGeometry keeps a link's sections in a list
 * sorted by distance and maps any distance onto a section index, which EnsureDistanceMaps uses to
 * split the link's points into one map per section before end points are filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using VHelper;
using static Utils;
using Point = System.Windows.Point;

internal static partial class DemandBuilder2
{
    internal static string FormatFlag(bool aBool)
    {
        // Upper-case text is what the messages, the report's first column and the summary's
        // calculateBySegment entry all show.
        return aBool ? "TRUE" : "FALSE";
    }

    /// <summary>
    /// Returns null when export may go ahead, otherwise the message of the first failing check, in
    /// this order: disabled, no demand data, flag mismatch. For example, a network flag of true
    /// with false requested gives "The network demand flag is TRUE, but this exporter requires
    /// FALSE."
    /// </summary>
    internal static string ValidateDemandVolume(VISSIMNetwork aNetwork, bool requestedFlagState, bool isDemandDisabled)
    {
        if (isDemandDisabled) {
            return "Demand volume export is disabled.";
        }

        if (aNetwork == null || !aNetwork.HasValidDemandVolume) {
            return "No segment or connector demand volume is available.";
        }

        if (aNetwork.DemandVolumeCalculatedBySegment != requestedFlagState) {
            return "The network demand flag is " + FormatFlag(aNetwork.DemandVolumeCalculatedBySegment) +
                ", but this exporter requires " + FormatFlag(requestedFlagState) + ".";
        }

        return null;
    }

    /// <summary>
    /// Returns null instead of throwing when the item is null or validation fails. Without segments
    /// the result is the item's total; with segments it is the largest segment total, so totals of
    /// 120, 340 and 90 give 340.
    /// </summary>
    internal static double? GetLinkDemandVolume(VISSIMNetwork aNetwork, LinkModel aVolumeItem, bool calculateBySegment,
        bool isDemandDisabled)
    {
        if (aVolumeItem == null || ValidateDemandVolume(aNetwork, calculateBySegment, isDemandDisabled) != null) {
            return null;
        }

        if (!calculateBySegment) {
            return aVolumeItem.DemandVolumeByVehicleType.TotalVolume;
        }

        // A link with no keyed volumes has no maximum, and Max would throw on an empty sequence.
        if (aVolumeItem.GetVolumeByKey().Count == 0) {
            return null;
        }

        return aVolumeItem.GetVolumeByKey().Values.Max(aVolumes => aVolumes.TotalVolume);
    }

    internal static IReadOnlyList<DemandEntry> BuildConnectorDemandRows(VISSIMNetwork aNetwork, bool calculateBySegment, bool isDemandDisabled)
    {
        // A null network yields null items here, but BuildDemandRows throws from validation before
        // the items are read.
        return BuildDemandRows(aNetwork, calculateBySegment, isDemandDisabled, aNetwork?.LinkConnectorsDict.Values, true);
    }

    internal static IReadOnlyList<DemandEntry> BuildLinkDemandRows(VISSIMNetwork aNetwork, bool calculateBySegment, bool isDemandDisabled)
    {
        return BuildDemandRows(aNetwork, calculateBySegment, isDemandDisabled, aNetwork?.Links.Values, false);
    }

    /// <summary>
    /// Throws InvalidOperationException with the validation message, so callers of the two entry
    /// points get rows or an exception, never null.
    /// </summary>
    private static IReadOnlyList<DemandEntry> BuildDemandRows(VISSIMNetwork aNetwork, bool calculateBySegment, bool isDemandDisabled,
        IEnumerable<LinkModel> aItems, bool includeConnectors)
    {
        string flagError = ValidateDemandVolume(aNetwork, calculateBySegment, isDemandDisabled);
        if (flagError != null) {
            throw new InvalidOperationException(flagError);
        }

        var rows = new List<DemandEntry>();
        // A lookup returns an empty sequence for a link ID with no connectors, so every item gets
        // from and to lists even when it is unconnected.
        var fromConnectorsLookup = aNetwork.Connectors.Values.ToLookup(aConnector => aConnector.StartTick());
        var toConnectorsLookup = aNetwork.Connectors.Values.ToLookup(aConnector => aConnector.EndTick());

        // Ordering by ID gives the rows, and so the report lines, a stable order.
        foreach (LinkModel item in aItems.OrderBy(aLink => aLink.ID)) {
            rows.AddRange(CreateDemandRows(aNetwork, item, calculateBySegment, fromConnectorsLookup[item.ID], toConnectorsLookup[item.ID],
                includeConnectors));
        }

        return rows.AsReadOnly();
    }

    /// <summary>
    /// Lists, sorted ascending, the IDs of the first set whose start distance (where the connector
    /// leaves its from link) is not the given distance and the IDs of the second set whose end
    /// distance (where it joins its to link) is not it. For example, mismatched IDs 7
    /// and 3 on the first side and 12 on the second give "From: 3,7 / To: 12"; with no mismatches
    /// the result is "NA".
    /// </summary>
    internal static string DescribeConnectorMismatch(IEnumerable<SegmentProfile> aFromOrToConnectors, IEnumerable<SegmentProfile> aToConnectors,
        double aCalculationInterval)
    {
        long[] fromConnectorIds = aFromOrToConnectors.Where(aConnector => aConnector.StartDistance() != aCalculationInterval)
            .Select(aConnector => aConnector.ID).OrderBy(aId => aId).ToArray();
        long[] toConnectorIds = aToConnectors.Where(aConnector => aConnector.EndDistance() != aCalculationInterval)
            .Select(aConnector => aConnector.ID).OrderBy(aId => aId).ToArray();

        var values = new List<string>(2);
        if (fromConnectorIds.Length != 0) {
            values.Add("From: " + string.Join(",", fromConnectorIds));
        }

        if (toConnectorIds.Length != 0) {
            values.Add("To: " + string.Join(",", toConnectorIds));
        }

        return values.Count == 0 ? "NA" : string.Join(" / ", values);
    }

    internal static string BuildDemandReportText(VISSIMNetwork aNetwork, bool calculateBySegment, bool isDemandDisabled)
    {
        // Throws when validation fails, so nothing below runs on an invalid network.
        IReadOnlyList<DemandEntry> rows = BuildConnectorDemandRows(aNetwork, calculateBySegment, isDemandDisabled);
        // Sorting by ID keeps the header's vehicle columns in the same order as each row's
        // volume cells.
        VISSIMVehicleType[] vehicleTypes = aNetwork.VehicleTypes.OrderBy(aVehicleType => aVehicleType.ID).ToArray();
        string distanceUnit = UnitConverter.ShortDistanceLabel(aNetwork.ShortDistanceUnit);

        var aStringBuilder = new StringBuilder();
        // Thirteen fixed columns come first, then one column per vehicle type; AppendDemandRow
        // writes the same layout.
        AppendJoinedLine(aStringBuilder, new object[]
        {
            "Demand Type",
            "Calc. Interval (sec)",
            "Analysis Interval",
            "Data type",
            "Object Type",
            "Link ID",
            "Link Name",
            "Segment",
            "Start (" + distanceUnit + ")",
            "End (" + distanceUnit + ")",
            "# Lanes",
            "Distribution Type",
            "Connectors"
        }.Concat(vehicleTypes.Select(aVehicleType => VehicleTypeLabel(aVehicleType))));

        foreach (DemandEntry row in rows) {
            // The Data type column reads "Segment" when volumes are split by segment and "FALSE"
            // otherwise.
            AppendDemandRow(aStringBuilder, aNetwork, calculateBySegment, row, calculateBySegment ? "Segment" : "FALSE",
                vehicleTypes);
        }

        // Adds one extra line per ID after all normal rows. It copies the row with the highest
        // total, and equal totals go to the lowest VehicleClass.
        if (calculateBySegment) {
            foreach (IGrouping<long, DemandEntry> aggregateGroup in rows.GroupBy(aRow => aRow.ID)) {
                DemandEntry maximaTotal = aggregateGroup.OrderByDescending(aRow => aRow.DemandVolumeTotal)
                    .ThenBy(aRow => aRow.VehicleClass)
                    .First();
                AppendDemandRow(aStringBuilder, aNetwork, true, maximaTotal, "EdgeMaxima", vehicleTypes);
            }
        }

        return aStringBuilder.ToString();
    }

    private static void AppendDemandRow(StringBuilder stringBuilder, VISSIMNetwork network, bool calculateBySegment,
        DemandEntry row, string dataType, VISSIMVehicleType[] vehicleTypes)
    {
        // The columns must stay in the header order built in BuildDemandReportText. A vehicle type
        // absent from the row's volumes gives a null cell rather than zero.
        AppendJoinedLine(stringBuilder, new object[]
        {
            FormatFlag(calculateBySegment),
            network.DemandVolumeStartTime,
            network.DemandVolumeEndTime,
            dataType,
            row.GetKindLabel(),
            row.ID,
            row.Name,
            row.GetLaneConfigurationLabel(),
            row.Start,
            row.End,
            row.GetLaneCountValue(),
            row.GetFlowDistributionValue(),
            row.GetConnectorsValue()
        }.Concat(vehicleTypes.Select(aVehicleType =>
            row.VolumebyVehicleType.TryGetValue(aVehicleType.ID, out double volume) ? (object)volume : null)));
    }

    private static void AppendJoinedLine(StringBuilder stringBuilder, IEnumerable<object> values)
    {
        // Every value passes through CsvEscape before the values are comma-joined into one line.
        stringBuilder.AppendLine(string.Join(",", values.Select(CsvEscape)));
    }

    /// <summary>
    /// A non-null warning becomes the order entry and ends the summary after two entries. Otherwise
    /// order is "warning" only when the network has a demand warning and some row is an aggregate
    /// row, and empty in every other case.
    /// </summary>
    internal static Dictionary<string, object> BuildDemandSummary(VISSIMNetwork aNetwork, bool calculateBySegment, string warning,
        IReadOnlyList<DemandEntry> rows)
    {
        string demandWarning = warning ?? (aNetwork.DemandVolumeWarning == null ? "" :
            rows.Any(aRow => aRow.IsAggregateRow) ? "warning" : "");

        var output = new Dictionary<string, object> {
            ["order"] = demandWarning,
            ["calculateBySegment"] = FormatFlag(calculateBySegment)
        };

        if (warning != null) {
            return output;
        }

        // Value throws if either time is null, so both times must be set once validation has
        // passed.
        output["startTime"] = aNetwork.DemandVolumeStartTime.Value;
        output["endTime"] = aNetwork.DemandVolumeEndTime.Value;
        output["interval"] = "seconds";

        if (!calculateBySegment) {
            // Single throws unless exactly one row is given when volumes are not split by segment.
            DemandEntry row = rows.Single();
            output["end"] = row.GetConnectorsValue();
            output["speed"] = row.GetSpeedValue();
        } else {
            output["shortDistanceUnit"] = UnitConverter.ShortDistanceLabel(aNetwork.ShortDistanceUnit);
            output["data"] = rows.Select(aRow => aRow.ToJsonDictionary()).ToArray();
            // Picks the highest-total row with the same tie-break as the EdgeMaxima lines; with no
            // rows, both entries below are null.
            DemandEntry aggregateRow = rows.OrderByDescending(aRow => aRow.DemandVolumeTotal)
                .ThenBy(aRow => aRow.VehicleClass)
                .FirstOrDefault();
            output["carIdxAggregateData"] = aggregateRow?.GetConnectorsValue();
            output["EdgeMaxima"] = aggregateRow?.GetLaneConfigurationLabel();
        }

        return output;
    }

    internal sealed partial class DemandEntry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string kind;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int? rank;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double? start;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double? end;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string note;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<int, double> volumeByVehicleType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int laneCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double speed;

        /// <summary>
        /// Holds one report row. The volumes are copied into a new dictionary and wrapped
        /// read-only, so later changes to aVolumes do not reach the entry.
        /// </summary>
        internal DemandEntry(LinkModel aLink, VehicleVolumes aVolumes, int? aRank = null, double? aStart = null, double? aEnd = null,
            string aDescription = "", string aNote = "")
        {
            id = aLink.ID;
            name = aLink.Name ?? string.Empty;
            // Any SegmentProfile is reported as a connector, and every other link model as a link.
            kind = aLink is SegmentProfile ? "Connector" : "Link";
            rank = aRank;
            start = aStart;
            end = aEnd;
            description = aDescription;
            note = aNote;
            volumeByVehicleType = new ReadOnlyDictionary<int, double>(new Dictionary<int, double>(aVolumes.VolumebyVehicleType));
            laneCount = aLink.NumofLanes;
            speed = aLink.LinkEvalSpeed0;
        }

        public long ID => id;
        public string Name => name;
        public double? Start => start;
        public double? End => end;

        /// <summary>
        /// The segment index; null for a row that holds a whole link. Equal totals are ordered by it.
        /// </summary>
        public int? VehicleClass => rank;

        public IReadOnlyDictionary<int, double> VolumebyVehicleType => volumeByVehicleType;

        public double DemandVolumeTotal => volumeByVehicleType.Values.Sum();

        /// <summary>
        /// True for a row that holds a whole link rather than one of its segments.
        /// </summary>
        public bool IsAggregateRow => !rank.HasValue;

        public string GetKindLabel() => kind;

        public string GetLaneConfigurationLabel() => rank.HasValue ? rank.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";

        public int GetLaneCountValue() => laneCount;

        public string GetFlowDistributionValue() => note;

        public string GetConnectorsValue() => description;

        public double GetSpeedValue() => speed;

        /// <summary>
        /// One entry per report column, under the report's column names, with the volumes keyed by
        /// vehicle type ID.
        /// </summary>
        public Dictionary<string, object> ToJsonDictionary()
        {
            return new Dictionary<string, object> {
                ["Object Type"] = kind,
                ["Link ID"] = id,
                ["Link Name"] = name,
                ["Segment"] = GetLaneConfigurationLabel(),
                ["Start"] = start,
                ["End"] = end,
                ["# Lanes"] = laneCount,
                ["Distribution Type"] = note,
                ["Connectors"] = description,
                ["Volumes"] = volumeByVehicleType
            };
        }
    }
}

/// <summary>
/// A link whose geometry is split into sections keyed by distance along the link. It also keeps the
/// IDs of the connectors at its start and end.
/// </summary>
public sealed class LinkGeometry : LinkModel
{
    private double mLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<long> mStartConnectorIds = new List<long>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<long> mEndConnectorIds = new List<long>();
    /// <summary>
    /// Maps each section's start distance to its location. The list stays sorted, so a key's
    /// position acts as the section index.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SortedList<double, LocationDistance> mSections = new SortedList<double, LocationDistance>();

    public LinkGeometry()
    {
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller change this link.
    /// </summary>
    public List<long> GetStartConnectorIds()
    {
        return mStartConnectorIds;
    }

    public void SetStartConnectorIds(List<long> aStartConnectorIds)
    {
        mStartConnectorIds = aStartConnectorIds;
    }

    public List<long> GetEndConnectorIds()
    {
        return mEndConnectorIds;
    }

    public void SetEndConnectorIds(List<long> aEndConnectorIds)
    {
        mEndConnectorIds = aEndConnectorIds;
    }

    /// <summary>
    /// In the new XML format the length is the largest distance key in the point list, and that
    /// list must then be non-empty. The stored value is ignored in that format, although the setter
    /// still updates it.
    /// </summary>
    public override double Length {
        get {
            return GetNetwork().IsNewXMLFormat ? GetDistancePoints().Keys[GetDistancePoints().Count - 1] : mLength;
        }
        set {
            mLength = value;
        }
    }

    public Point3D GetFirstPoint()
    {
        // Throws if the link has no 3D points.
        Coordinate aFirstCoordinate = GetPoints3D()[0];
        return aFirstCoordinate.ToPoint3D();
    }

    public SortedList<double, LocationDistance> GetSections()
    {
        return mSections;
    }

    public void SetSections(SortedList<double, LocationDistance> aSections)
    {
        mSections = aSections;
    }

    /// <summary>
    /// Scans the section keys from the second-to-last down and returns the index of the section
    /// holding aDistance, from 0 to Count minus 2. With keys 0, 50, 120 and 200, distance 130 gives
    /// 2 and distance 200 also gives 2, because the last key is never compared. Distances below the
    /// first key, and lists with fewer than two keys, give 0.
    /// </summary>
    public override int GetConnectorIndex(double aDistance, bool aIsLower = true)
    {
        IList<double> aDistIndex = GetSections().Keys;

        int aResult = 0;
        for (int aDistanceIndex = aDistIndex.Count - 2; aDistanceIndex >= 0; aDistanceIndex--) {
            if (aDistance > aDistIndex[aDistanceIndex]) {
                aResult = aDistanceIndex;
                break;
            }

            // With keys 0, 50, 120 and 200, distance 120 gives 1 when aIsLower is true and 2 when
            // it is false; distance 0 gives 0 either way.
            if (aDistance == aDistIndex[aDistanceIndex]) {
                // aIsLower is a location a distribution starts applying, or isStart. Such that if the location is at the edge, 
                // the CalcInterval needs to look one segment earlier to calculate speed/volume/... of its last part.
                if (aIsLower) {
                    aResult = aDistanceIndex == 0 ? 0 : aDistanceIndex - 1;
                } else {
                    aResult = aDistanceIndex;
                }

                break;
            }
        }

        return aResult;
    }

    /// <summary>
    /// Runs only while the side maps are empty. It builds one map per pair of adjacent sections,
    /// seeds each with both boundary locations, then files each distance point into the section
    /// chosen by GetConnectorIndex. Indexing the maps assumes at least two sections whenever there
    /// are distance points.
    /// </summary>
    public override void EnsureDistanceMaps()
    {
        SortedList<double, Point> aDistancePoints = GetDistancePoints();
        if (!CollectionHelpers.HasItems(GetSideDistanceMaps())) {
            for (int aSectionIndex = 0; aSectionIndex < GetSections().Count - 1; aSectionIndex++) {
                var aSectionMap = new SortedList<double, Point>();
                aSectionMap.Add(GetSections().Keys[aSectionIndex], GetSections().Values[aSectionIndex].Location);
                aSectionMap.Add(GetSections().Keys[aSectionIndex + 1], GetSections().Values[aSectionIndex + 1].Location);
                GetSideDistanceMaps().Add(aSectionMap);
            }

            foreach (KeyValuePair<double, Point> aPair in aDistancePoints) {
                // Passing true sends a point that lies on a boundary into the earlier section; the
                // seeding has already put that boundary in both neighbouring maps.
                int aIndex = GetConnectorIndex(aPair.Key, true);
                SortedList<double, Point> aSectionMap = GetSideDistanceMaps()[aIndex];
                // Boundary points are already present, and SortedList.Add throws on a duplicate
                // key.
                if (!aSectionMap.ContainsKey(aPair.Key)) {
                    aSectionMap.Add(aPair.Key, aPair.Value);
                }
            }
        }
    }

    public override void EnsureEndPoints()
    {
        // End points are filled only once. The side maps must exist first because FillStartEndMaps
        // reads them.
        if (!GetEndPoints().Any()) {
            EnsureDistanceMaps();
            FillStartEndMaps(GetEndPoints(), GetEndVectors(), GetSideDistanceMaps());
        }
    }

    /// <summary>
    /// An exact key returns that section. Otherwise isLower picks the largest key at or below aDis,
    /// and the other case picks the smallest key above it; with keys 0, 50 and 120 and aDis 80,
    /// that is 50 or 120. When no key qualifies, Max or Min on an empty sequence throws.
    /// </summary>
    public LocationDistance GetSectionAt(double aDis, bool isLower)
    {
        if (GetSections().ContainsKey(aDis)) {
            return GetSections()[aDis];
        }

        IList<double> aSectionKeys = GetSections().Keys;
        IEnumerable<Pair<double, double>> aCalTimeIndex = aSectionKeys.Select(aSectionKey => new Pair<double, double>(aSectionKey, aDis));

        LocationDistance aResult;
        if (isLower) {
            Pair<double, double> aSelectedTime = aCalTimeIndex.Where(aPair => aPair.GetFirst() ==
                aCalTimeIndex.Where(aOther => aOther.GetFirst() <= aDis).Max(aOther => aOther.GetFirst())).First();
            aResult = GetSections()[aSelectedTime.GetFirst()];
        } else {
            Pair<double, double> aSelectedTime = aCalTimeIndex.Where(aPair => aPair.GetFirst() ==
                aCalTimeIndex.Where(aOther => aOther.GetFirst() > aDis).Min(aOther => aOther.GetFirst())).First();
            aResult = GetSections()[aSelectedTime.GetFirst()];
        }

        return aResult;
    }
}
