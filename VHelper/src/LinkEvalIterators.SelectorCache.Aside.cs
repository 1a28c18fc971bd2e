/*
 * LinkEvalIterators' cache of projection delegates, moved here unchanged from LinkEvalIterators.cs.
 * Nothing reads its slots, and two of them are typed with key classes that stand nowhere
 * (TimeRange<int, int>, a two-argument key) or only in a file out of the build (LaneStartKey).
 */
using System;
using System.Text.RegularExpressions;
using VHelper;

internal static partial class LinkEvalIterators
{
    /// <summary>
    /// Holds one static delegate slot for each projection used when grouping and summarising
    /// records. Each slot starts as null and is shared across the process once it is assigned.
    /// </summary>
    [System.Serializable]
    private sealed class SelectorCache
    {
        public static readonly SelectorCache Instance = new SelectorCache();
        public static System.Func<DemandBuilder2.DemandEntry, long> KeyByLink;
        public static System.Func<System.Windows.Point, GeoJSON.Net.Geometry.Position> ToPosition;
        public static System.Func<System.Windows.Point, GeoJSON.Net.Geometry.Position> ToGeoPosition;
        public static System.Func<QueueCounterRecord, LinkRecord5<long, long, double, long, double, int, int>> GroupKeyLong;
        public static System.Func<QueueCounterRecord, double> NumberOfVehicles;
        public static System.Func<QueueCounterRecord, double> AverageSpeed;
        public static System.Func<QueueCounterRecord, long> TotalTime;
        public static System.Func<QueueCounterRecord, System.Nullable<double>> OptionalSpeed;
        public static System.Func<System.Linq.IGrouping<LinkRecord5<long, long, double, long, double, int, int>, QueueCounterRecord>, QueueCounterRecord> FirstOfGroup;
        public static System.Func<VHelper.NodeEval, System.ValueTuple<string, string>> NodeKey;
        public static System.Func<System.Linq.IGrouping<System.ValueTuple<string, string>, VHelper.NodeEval>, System.ValueTuple<string, string>> NodeKeyGroup;
        public static System.Func<System.Linq.IGrouping<System.ValueTuple<string, string>, VHelper.NodeEval>, VHelper.NodeEval> FirstNodeOfGroup;
        public static System.Func<VHelper.VehNetPerformanceEval, bool> IsPerformanceRecord;
        public static System.Func<VHelper.VehNetPerformanceEval, string> PerformanceKey;
        public static System.Func<System.Linq.IGrouping<string, VHelper.VehNetPerformanceEval>, string> PerformanceGroupKey;
        public static System.Func<System.Linq.IGrouping<string, VHelper.VehNetPerformanceEval>, VHelper.VehNetPerformanceEval> FirstPerformanceOfGroup;
        public static System.Func<SimulationSummary, TimeRange<int, int>> LinkCellKey;
        public static System.Func<SimulationSummary, System.Nullable<double>> OptionalFlow;
        public static System.Func<SimulationSummary, System.Nullable<double>> OptionalDensity;
        public static System.Func<SimulationSummary, System.Nullable<double>> OptionalQueue;
        public static System.Func<SimulationSummary, System.Nullable<double>> OptionalDelay;
        public static System.Func<SimulationSummary, double> Flow;
        public static System.Func<SimulationSummary, double> Density;
        public static System.Func<SimulationSummary, double> Queue;
        public static System.Func<SimulationSummary, double> Delay;
        public static System.Func<SimulationSummary, double> Speed;
        public static System.Func<SimulationSummary, long> CountLong;
        public static System.Func<SimulationSummary, long> TimeLong;
        public static System.Func<SimulationSummary, double> Length;
        public static System.Func<SimulationSummary, double> Width;
        public static System.Func<System.Linq.IGrouping<TimeRange<int, int>, SimulationSummary>, SimulationSummary> FirstCellRecord;
        public static System.Func<RunSummary, TimeRangeKey<long, int, int>> RecordKey;
        public static System.Func<RunSummary, double> RecordValue;
        public static System.Func<RunSummary, double> RecordWeight;
        public static System.Func<RunSummary, long> RecordCount;
        public static System.Func<System.Linq.IGrouping<TimeRangeKey<long, int, int>, RunSummary>, RunSummary> FirstRecordOfGroup;
        public static System.Func<LinkEvalIterators.FieldRecord, System.Func<string[], RunSummary>> CreateRecordParser;
        public static System.Func<DetectorSummary, LinkTimeKey<long, int, int>> ResultKey;
        public static System.Func<DetectorSummary, long> ResultCount;
        public static System.Func<DetectorSummary, System.Nullable<double>> ResultSpeed;
        public static System.Func<DetectorSummary, System.Nullable<double>> ResultFlow;
        public static System.Func<DetectorSummary, System.Nullable<double>> ResultDensity;
        public static System.Func<DetectorSummary, System.Nullable<double>> ResultDelay;
        public static System.Func<System.Linq.IGrouping<LinkTimeKey<long, int, int>, DetectorSummary>, DetectorSummary> FirstResultOfGroup;
        public static System.Func<System.Nullable<double>, bool> HasValue;
        public static System.Func<System.Nullable<double>, double> ValueOrZero;
        public static System.Func<LinkEvalIterators.FieldRecord, System.Func<string[], LaneSampleRecord>> CreateEntryParser;
        public static System.Func<LaneSampleRecord, LaneStartKey<long, int, int, int>> EntryKey;
        public static System.Func<LaneSampleRecord, double> EntryFlow;
        public static System.Func<LaneSampleRecord, double> EntryDensity;
        public static System.Func<LaneSampleRecord, double> EntrySpeed;
        public static System.Func<LaneSampleRecord, System.Nullable<double>> EntryOptionalSpeed;
        public static System.Func<System.Linq.IGrouping<LaneStartKey<long, int, int, int>, LaneSampleRecord>, LaneSampleRecord> FirstEntryOfGroup;
        public static System.Func<SimulationRecord, LinkTimeKey<long, int, int>> SegmentKey;
        public static System.Func<SimulationRecord, long> SegmentCount;
        public static System.Func<SimulationRecord, System.Nullable<double>> SegmentSpeed;
        public static System.Func<SimulationRecord, System.Nullable<double>> SegmentFlow;
        public static System.Func<System.Linq.IGrouping<LinkTimeKey<long, int, int>, SimulationRecord>, SimulationRecord> FirstSegmentOfGroup;
        public static System.Func<System.Text.RegularExpressions.Match, string> MatchValue;
        public static System.Func<System.Text.RegularExpressions.Match, string> MatchName;
        public static System.Func<string, bool> IsNonEmpty;
        public static System.Func<DataCollectionMeasurement, bool> IsActiveSignal;
        public static System.Func<DataCollectionMeasurement, long> SignalCount;
        public static System.Func<long, string> FormatTime;
        public static System.Func<int, int> IncrementIndex;
        public static System.Func<int, string> FormatIndex;
        public static System.Func<int, string> FormatId;
    }
}
