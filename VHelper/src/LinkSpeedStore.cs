/*
 * Keeps per-detector series of mean speed and vehicle count, keyed by measurement ID and then by
 * interval start time. The series are filled either from loaded result rows or by direct stores.
 * OnRowsLoaded links each row to its network measurement and, when the owner owns the network,
 * attaches the measurement and sets its run, position and link; OnRowsReset drops all series.
 * Readers get read-only views, or a shared empty view for unknown IDs. Two small classes follow: a
 * point paired with a distance, and a grid that registers two column value providers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

public sealed partial class LinkSpeedStore : FilteredRowList<DetectorSummary>
{
    /// <summary>
    /// Maps a measurement ID to a map from interval start time to arithmetic mean speed; a missing
    /// speed is stored as NaN.
    /// </summary>
    private Dictionary<long, Dictionary<int, float>> _speedArithmeticDictionary = new Dictionary<long, Dictionary<int, float>>();

    private Dictionary<long, Dictionary<int, long>> _vehiclesDictionary = new Dictionary<long, Dictionary<int, long>>();

    internal LinkSpeedStore(NetworkData r)
        : base(r, KeySelectorCache.CachedKeySelector ?? (KeySelectorCache.CachedKeySelector = new Func<DetectorSummary, string>(KeySelectorCache.Instance.GetRowKey)), new Func<IEnumerable<DetectorSummary>, List<DetectorSummary>>(LinkEvalIterators.SaveNetwork))
    {
    }

    /// <summary>
    /// Shared empty results for IDs with no data, so the getters never return null.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, float> ReadOnlySpeedDictionary = new Dictionary<int, float>();

    private static readonly IReadOnlyDictionary<int, long> ReadOnlyVehiclesDictionary = new Dictionary<int, long>();

    /// <summary>
    /// Returns the live inner dictionary, so later stores for that ID show up in it.
    /// </summary>
    public IReadOnlyDictionary<int, float> GetSpeedArithmetic(long dataCollectionId)
    {
        if (!_speedArithmeticDictionary.TryGetValue(dataCollectionId, out Dictionary<int, float> value))
        {
            return ReadOnlySpeedDictionary;
        }

        return value;
    }

    public IReadOnlyDictionary<int, long> GetVehicleCounts(long dataCollectionId)
    {
        if (!_vehiclesDictionary.TryGetValue(dataCollectionId, out Dictionary<int, long> value))
        {
            return ReadOnlyVehiclesDictionary;
        }

        return value;
    }

    /// <summary>
    /// Rows whose ID has no network measurement are reported and skipped. Rows for measurements
    /// without data collection points are skipped before anything is stored. A later row with the
    /// same ID and start time overwrites the earlier values.
    /// </summary>
    protected override void OnRowsLoaded(List<DetectorSummary> results)
    {
        foreach (DetectorSummary de in results)
        {
            int startTime = de.StartTime;
            if (!GetNetwork().DCMsDictionary.TryGetValue(de.ID, out DataCollectionMeasurement dcm))
            {
                GetOwner().ReportIssue(RuntimeGuard.Lookup(1924399888), string.Format(RuntimeGuard.Lookup(1924399990), de.ID));
                continue;
            }
            if (GetOwner().OwnsNetwork())
            {
                dcm.Attach(GetOwner());
                dcm.SimRun = de.SimRun;
            }
            if (!CollectionHelpers.HasItems(dcm.DCPIDsList))
            {
                continue;
            }

            if (GetOwner().OwnsNetwork())
            {
                // Position and link come from the first data collection point only.
                LanePosition lanePosition = GetNetwork().DCPsDictionary[dcm.DCPIDsList[0]];
                dcm.Position = lanePosition.PositionDistance;
                dcm.LinkID = lanePosition.LinkID;
            }

            if (!_speedArithmeticDictionary.TryGetValue(de.ID, out var value))
            {
                _speedArithmeticDictionary.Add(de.ID, value = new Dictionary<int, float>());
            }

            if (!_vehiclesDictionary.TryGetValue(de.ID, out var value2))
            {
                _vehiclesDictionary.Add(de.ID, value2 = new Dictionary<int, long>());
            }

            // Example: a row with SpeedArithmetic null, Vehicles 12 and StartTime 900 stores NaN
            // and 12 under key 900.
            value[startTime] = (float)(de.SpeedArithmetic ?? float.NaN);
            value2[startTime] = de.Vehicles;
        }
    }

    /// <summary>
    /// Replaces the maps rather than clearing them, so views returned earlier keep their old
    /// contents.
    /// </summary>
    protected override void OnRowsReset()
    {
        _speedArithmeticDictionary = new Dictionary<long, Dictionary<int, float>>();
        _vehiclesDictionary = new Dictionary<long, Dictionary<int, long>>();
    }

    /// <summary>
    /// Uses the same per-ID creation and overwrite as OnRowsLoaded, but attaches the measurement to
    /// the owner on every call, without the ownership check.
    /// </summary>
    internal void StoreSpeedAndVehicles(DataCollectionMeasurement dcm, int time, float speed, long vehicles)
    {
        if (!_speedArithmeticDictionary.TryGetValue(dcm.ID, out var value))
        {
            _speedArithmeticDictionary.Add(dcm.ID, value = new Dictionary<int, float>());
        }

        if (!_vehiclesDictionary.TryGetValue(dcm.ID, out var value2))
        {
            _vehiclesDictionary.Add(dcm.ID, value2 = new Dictionary<int, long>());
        }

        value[time] = speed;
        value2[time] = vehicles;
        dcm.Attach(GetOwner());
    }

    private sealed partial class KeySelectorCache
    {
        public static Func<DetectorSummary, string> CachedKeySelector;

        public static readonly KeySelectorCache Instance = new KeySelectorCache();

        /// <summary>
        /// One row per run, measurement and interval start, so the table keeps every interval.
        /// </summary>
        internal string GetRowKey(DetectorSummary row)
        {
            return row.SimRun + "#" + row.ID.ToString() + "#" + row.StartTime.ToString();
        }
    }
}

/// <summary>
/// Plain holder for a map point and a distance; the parameterless constructor leaves the point at
/// its default and the distance at 0.
/// </summary>
public sealed class LocationDistance
{
    private Point _location;

    private double _distance;

    public LocationDistance()
    {
    }

    public LocationDistance(double distance, Point location)
    {
        _distance = distance;
        _location = location;
    }

    public Point Location
    {
        get
        {
            return _location;
        }
        set
        {
            _location = value;
        }
    }

    public double Distance
    {
        get
        {
            return _distance;
        }
        set
        {
            _distance = value;
        }
    }
}

public sealed partial class RbcPreemptTable : GridBase<RBCPreempt>
{
    public RbcPreemptTable(string srcFile)
        : base(srcFile)
    {
    }

    /// <summary>
    /// Registers two column providers under looked-up column names; the delegates are created on
    /// the first call and cached in static fields.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider(RuntimeGuard.Lookup(1924354354), ColumnValueCache.CachedColumnOne ?? (ColumnValueCache.CachedColumnOne = new Func<RBCPreempt, object>(ColumnValueCache.Instance.GetColumnOne)));
        AddCellValueProvider(RuntimeGuard.Lookup(1924354351), ColumnValueCache.CachedColumnTwo ?? (ColumnValueCache.CachedColumnTwo = new Func<RBCPreempt, object>(ColumnValueCache.Instance.GetColumnTwo)));
    }

    private sealed partial class ColumnValueCache
    {
        public static Func<RBCPreempt, object> CachedColumnOne;

        public static Func<RBCPreempt, object> CachedColumnTwo;

        public static readonly ColumnValueCache Instance = new ColumnValueCache();

        internal object GetColumnOne(RBCPreempt row)
        {
            return row.Number;
        }

        internal object GetColumnTwo(RBCPreempt row)
        {
            return row.Enabled;
        }
    }
}
