/*
 * Builds a one-hour summary of a freeway corridor from a routing context and signal parameters.
 * Each freeway segment becomes a measurement placed in miles from the first segment's start. Input
 * entries, profile averages and simulated flows become labelled rows, and bottleneck and
 * adjustment locations become notes sorted by position. The rest are small helpers: ramp-side turn
 * predicates, optional vehicle part dimensions, four fixed compass directions that map main and
 * cross coordinates onto WPF points and vectors, and a loader that reads a size-limited file fully
 * into memory before parsing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed class CorridorResult
{
    /// <summary>
    /// Multiplies positions taken as meters into miles, so a segment ending 3218.688 beyond the
    /// first segment's start gets an end value of 2.0.
    /// </summary>
    private const double MetersToMiles = 0.0006213712121212121;

    /// <summary>
    /// Computed once when the type loads and kept as the starting total length until Build replaces
    /// it.
    /// </summary>
    internal static readonly double defaultLength = FreewayAnalysis.ComputeDensity(0d, 1d, null);

    private int entryId;
    private bool isClosed;
    private bool isLinear;
    private string summary;
    private double totalLength = defaultLength;
    private readonly List<TrafficMeasurement> segments = new List<TrafficMeasurement>();
    private readonly List<ResultRecord> rows = new List<ResultRecord>();
    private readonly List<ValueTag> lines = new List<ValueTag>();

    internal double GetTotalLength() => totalLength;
    private void SetTotalLength(double value) => totalLength = value;
    internal int GetEntryId() => entryId;
    private void SetEntryId(int value) => entryId = value;
    internal bool GetIsClosed() => isClosed;
    private void SetIsClosed(bool value) => isClosed = value;
    internal bool GetIsLinear() => isLinear;
    private void SetIsLinear(bool value) => isLinear = value;
    internal string GetSummary() => summary;
    private void SetSummary(string value) => summary = value;
    internal List<TrafficMeasurement> GetSegments() => segments;
    internal List<ResultRecord> GetRows() => rows;
    internal List<ValueTag> GetLines() => lines;

    /// <summary>
    /// Build stores each segment's end mile through Occupancy, so this is the corridor's end mile,
    /// or 0 when there are no segments.
    /// </summary>
    internal double GetLastSegmentEnd()
    {
        return segments.Count > 0 ? segments[segments.Count - 1].Occupancy() : 0d;
    }

    /// <summary>
    /// Headway holds the per-segment weight, with 0 where none was given; the empty check is needed
    /// because Max throws on an empty sequence.
    /// </summary>
    internal double GetMaxSegmentValue()
    {
        return segments.Count == 0 ? 0d : segments.Max(x => x.Headway());
    }

    /// <summary>
    /// Each segment covers the half-open range from its start mile up to, but not including, its
    /// end mile. With segments [0, 0.5) and [0.5, 1.2), the value 0.5 gives 1, and 1.2 or any
    /// negative value gives -1.
    /// </summary>
    internal int FindSegmentIndex(double xValue)
    {
        for (int i = 0; i < segments.Count; i++)
        {
            if (xValue >= segments[i].Volume() && xValue < segments[i].Occupancy())
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Requires the context's schedule segments and the parameters; the section, the optional id
    /// and the profile may all be absent. Segments are filled first because the notes built at the
    /// end read each segment's start mile by index.
    /// </summary>
    internal static CorridorResult Build(FreewayCorridorDefinition definition, RoutingContext context, SignalParameters parameters, CorridorSection section, int? optionalId, SpeedProfile2 profile)
    {
        // The exception names context when any link of the schedule chain is null, and names
        // parameters otherwise.
        if (context?.Schedule()?.GetSegments() == null || parameters == null)
            throw new ArgumentNullException(context?.Schedule()?.GetSegments() == null ? nameof(context) : nameof(parameters));

        var freewaySegments = context.Schedule().GetSegments();
        var startSec = parameters.GetPhaseCount();
        // The phase count is treated as a start in seconds and the window spans one hour. A start
        // of 25200 gives 28800, and formatTime turns these into clock labels for minutes 420 and
        // 480. The integer division drops any leftover seconds.
        var endSec = startSec + 3600;
        Func<int, string> formatTime = seconds => ClockTimeHelper.FormatMinutesAsClock(seconds / 60);
        var result = new CorridorResult();
        result.SetEntryId(startSec);
        result.SetIsClosed(parameters.GetIsActive());
        result.SetIsLinear(context.IsComplete());
        result.SetTotalLength((context.Mode() ?? QueueModel.Default).CriticalDensity());
        result.SetSummary($"{formatTime(startSec)} - {formatTime(endSec)}{(parameters.GetIsActive() ? " R" : string.Empty)}");

        double?[] bounds = parameters.GetEffectiveBounds();
        var demandEntry = section != null ? section.GetSegments().FirstOrDefault(x => x.GetStartTime() == optionalId) : null;
        // A profile is used only when it has exactly one entry per freeway segment. A mismatched
        // profile adds neither per-segment speeds nor profile rows.
        if (profile != null && profile.SegmentCount != freewaySegments.Count)
            profile = null;
        var mergedSpeeds = profile?.GetMergedSpeeds(startSec);
        // Positions are taken relative to the first segment's start, so the corridor always begins
        // at mile 0.
        double baseMile = freewaySegments.Count > 0 ? freewaySegments[0].StartPosition : 0d;
        for (int i = 0; i < freewaySegments.Count; i++)
        {
            var seg = freewaySegments[i];
            var measurement = new TrafficMeasurement();
            measurement.Tick(seg.LinkID);
            measurement.Volume((seg.StartPosition - baseMile) * MetersToMiles);
            measurement.Occupancy((seg.EndPosition - baseMile) * MetersToMiles);
            measurement.Lanes(seg.NumLanes);
            measurement.AverageSpeed(bounds == null || i >= bounds.Length ? null : bounds[i]);
            measurement.Quality(context.Network() == null || i >= context.Network().GetLinks().Count || parameters.GetIsActive() ? null : context.Network().GetLinks()[i].FindByIndex(startSec)?.State);
            measurement.Density(parameters.GetUpperBounds() == null || i >= parameters.GetUpperBounds().Length ? null : parameters.GetUpperBounds()[i]);
            // Weights and offsets shorter than the segment list give 0 for the missing segments,
            // while the nullable fields get null.
            measurement.Headway(parameters.GetWeights() != null && i < parameters.GetWeights().Length ? parameters.GetWeights()[i] : 0d);
            measurement.Gap(parameters.GetOffsets() != null && i < parameters.GetOffsets().Length ? parameters.GetOffsets()[i] : 0d);
            // Speeds that are zero, negative or missing are stored as null rather than as a value.
            measurement.Travel(demandEntry?.GetSpeeds() == null || i >= demandEntry.GetSpeeds().Length || !(demandEntry.GetSpeeds()[i] > 0d) ? null : demandEntry.GetSpeeds()[i]);
            measurement.Delay(mergedSpeeds == null ? null : mergedSpeeds[i]);
            result.GetSegments().Add(measurement);
        }

        // Rows are added in a fixed order: input entries, then profile rows after the start, then
        // one simulated row.
        foreach (var entry in parameters.GetEntries() ?? new List<OptionalValueSet>())
        {
            var row = new ResultRecord();
            // The entry's row index is passed straight to the clock formatter as minutes, not
            // divided like the second-based labels.
            row.SetLabel("Entry " + ClockTimeHelper.FormatMinutesAsClock(entry.GetRowIndex()));
            row.SetMode(ResultStatus.Input);
            row.SetValues(entry.GetValues());
            result.GetRows().Add(row);
        }
        foreach (int id in profile?.GetIdsAfter(startSec) ?? new List<int>())
        {
            var row = new ResultRecord();
            row.SetLabel("Profile " + formatTime(id));
            row.SetMode(ResultStatus.Profile);
            row.SetValues(profile.GetAverages(id));
            result.GetRows().Add(row);
        }
        if (demandEntry?.GetFlows() != null)
        {
            var row = new ResultRecord();
            row.SetLabel("Sim " + formatTime(endSec));
            row.SetMode(ResultStatus.Measured);
            // The row always has one value per segment. When there are fewer flows than segments,
            // the rest are padded with null, and extra flows are dropped.
            row.SetValues(Enumerable.Range(0, freewaySegments.Count).Select(index => index < demandEntry.GetFlows().Length ? demandEntry.GetFlows()[index] : (double?)null).ToArray());
            result.GetRows().Add(row);
        }

        int controlId = context.Schedule().GetEntryPath()?.Id ?? 0;
        var settings = definition?.Bottleneck;
        // At most one note is kept per segment. Bottlenecks are processed first, so an adjustment
        // on a segment that already has a bottleneck note is skipped.
        var usedIndices = new HashSet<int>();
        var culture = CultureInfo.CurrentCulture;
        foreach (var bottleneck in (settings?.Bottlenecks ?? new List<CorridorBottleneck>()).Where(x => x != null))
        {
            // Bottlenecks whose link is not among the freeway segments are ignored, as are repeats
            // on the same segment.
            int index = freewaySegments.FindIndex(s => s.LinkID == bottleneck.LinkId);
            if (index < 0 || !usedIndices.Add(index))
                continue;
            var line = new ValueTag();
            line.SetNumericValue(result.GetSegments()[index].Volume());
            // The text is the segment's milepost, followed by the per-lane discharge rate when one
            // is set, for example " - 1800 veh/h/ln".
            line.SetTextValue(FreewayAnalysis.FormatMilepost(freewaySegments[index]) + (bottleneck.DischargeRatePerLane.HasValue ? " - " + bottleneck.DischargeRatePerLane.Value.ToString("0", culture) + " veh/h/ln" : string.Empty));
            result.GetLines().Add(line);
        }
        if (settings != null)
        {
            // Adjustment keys outside the segment range are dropped, and the rest are visited in
            // index order so that lower segments claim their note first.
            foreach (var adjustment in settings.AdjustmentsBySegmentIndex(controlId, freewaySegments).Where(x => x.Key >= 0 && x.Key < freewaySegments.Count).OrderBy(x => x.Key))
            {
                if (!usedIndices.Add(adjustment.Key))
                    continue;
                var line = new ValueTag();
                line.SetNumericValue(result.GetSegments()[adjustment.Key].Volume());
                line.SetTextValue(FreewayAnalysis.FormatMilepost(freewaySegments[adjustment.Key]) + " - " + adjustment.Value.GetSecondaryScale().ToString("0.00", culture));
                result.GetLines().Add(line);
            }
        }
        // Sorting by each note's start mile puts bottleneck and adjustment notes in corridor
        // order, whatever order they were added in.
        result.GetLines().Sort((a, b) => a.GetNumericValue().CompareTo(b.GetNumericValue()));
        return result;
    }
}

/// <summary>
/// Each predicate is true for exactly two turn values; any other value makes all four return false.
/// </summary>
public static class SignalStateChecks
{
    public static bool IsOn(RoutingEnums.TurnDirection d) => d == RoutingEnums.TurnDirection.Right_On || d == RoutingEnums.TurnDirection.Left_On;
    public static bool IsOff(RoutingEnums.TurnDirection d) => d == RoutingEnums.TurnDirection.Right_Off || d == RoutingEnums.TurnDirection.Left_Off;
    public static bool IsRight(RoutingEnums.TurnDirection d) => d == RoutingEnums.TurnDirection.Right_On || d == RoutingEnums.TurnDirection.Right_Off;
    public static bool IsLeft(RoutingEnums.TurnDirection d) => d == RoutingEnums.TurnDirection.Left_On || d == RoutingEnums.TurnDirection.Left_Off;
}

/// <summary>
/// Every dimension is nullable, so an unset value can be told apart from zero.
/// </summary>
public sealed class PartGeometry
{
    private double? height;

    public string File3D { get; set; }
    public double? Length { get; set; }
    public double? Width { get; set; }
    public double? GetHeight() => height;
    public void SetHeight(double? value) => height = value;
    public double? ShaftLen { get; set; }
    public double? JointFront { get; set; }
    public double? AxleFront { get; set; }
    public double? AxleRear { get; set; }
    public double? JointRear { get; set; }
    public double? PartWOutPassFront { get; set; }
    public double? PartWOutPassRear { get; set; }
    public double? PosRelXOffset { get; set; }
    public double? PosRelYOffset { get; set; }
    public double? PosRelZOffset { get; set; }
    public double? Scale { get; set; }
    public double? YawAngle { get; set; }
}

/// <summary>
/// Only the four static instances exist because the constructor is private, so instances can be
/// compared by reference. North's forward vector is (0, -1), which means Y grows downward as in WPF
/// screen space. Left and Right are the forward vector turned a quarter turn each way.
/// </summary>
internal sealed class TravelDirection
{
    private readonly Heading code;
    private readonly Vector forward;

    private TravelDirection(Heading code, string name, Vector forward, Vector left, Vector right)
    {
        this.code = code;
        Name = name;
        this.forward = forward;
        Left = left;
        Right = right;
    }

    public static readonly TravelDirection East = new TravelDirection(Heading.East, "EAST", new Vector(1, 0), new Vector(0, -1), new Vector(0, 1));
    public static readonly TravelDirection West = new TravelDirection(Heading.West, "WEST", new Vector(-1, 0), new Vector(0, 1), new Vector(0, -1));
    public static readonly TravelDirection North = new TravelDirection(Heading.North, "NORTH", new Vector(0, -1), new Vector(-1, 0), new Vector(1, 0));
    public static readonly TravelDirection South = new TravelDirection(Heading.South, "SOUTH", new Vector(0, 1), new Vector(1, 0), new Vector(-1, 0));

    public Heading GetCode() => code;
    public string Name { get; }
    public Vector GetForward() => forward;
    public Vector Left { get; }
    public Vector Right { get; }
    /// <summary>
    /// Only East and West have a zero Y component in their forward vector.
    /// </summary>
    public bool IsHorizontal() => GetForward().Y == 0;
    /// <summary>
    /// True for East (1, 0) and South (0, 1), false for West and North.
    /// </summary>
    public bool IsPositive() => GetForward().X + GetForward().Y > 0;
    /// <summary>
    /// True for East, whose right is (0, 1), and for North, whose right is (1, 0). False for West
    /// and South.
    /// </summary>
    public bool IsRightPositive() => Right.X + Right.Y > 0;

    public TravelDirection Opposite()
    {
        switch (GetCode())
        {
            case Heading.East: return West;
            case Heading.West: return East;
            case Heading.North: return South;
            // The default branch covers South and any other code value.
            default: return North;
        }
    }

    public bool IsSameAxis(TravelDirection other) => other != null && IsHorizontal() == other.IsHorizontal();
    public double GetMainCoordinate(Point p) => IsHorizontal() ? p.X : p.Y;
    public double GetCrossCoordinate(Point p) => IsHorizontal() ? p.Y : p.X;
    public double GetMainComponent(Vector v) => IsHorizontal() ? v.Y : v.X;
    /// <summary>
    /// For East and West the main coordinate becomes X; for North and South it becomes Y.
    /// </summary>
    public Point ToPoint(double main, double cross) => IsHorizontal() ? new Point(main, cross) : new Point(cross, main);
    public Vector ToVector(double distance) => IsHorizontal() ? new Vector(distance, 0) : new Vector(0, distance);
    public Vector ToCrossVector(double distance) => IsHorizontal() ? new Vector(0, distance) : new Vector(distance, 0);

    /// <summary>
    /// For West and North the output endpoints are passed in swapped order, so the mapping runs
    /// from the width end toward 0.
    /// </summary>
    public double Interpolate(double value, double range, double width)
    {
        return IsPositive() ? RoadGeometry.InterpolateClamped(value, 0, range, 0, width, false) : RoadGeometry.InterpolateClamped(value, 0, range, width, 0, false);
    }

    public static TravelDirection Parse(string text)
    {
        // Trimming and invariant upper-casing let " east " match. Null text gives a null value,
        // which falls to the default case and returns null.
        var value = text?.Trim().ToUpperInvariant();
        switch (value)
        {
            case "EAST": return East;
            case "WEST": return West;
            case "NORTH": return North;
            case "SOUTH": return South;
            default: return null;
        }
    }

    /// <summary>
    /// Null, empty or unrecognised text falls back to North.
    /// </summary>
    public static TravelDirection ParseOrDefault(string text) => Parse(text) ?? North;
    public override string ToString() => Name;
}

public static partial class CorridorFileLoader
{
    /// <summary>
    /// Reads the whole file into memory, parses it, and sets the title to the absolute path.
    /// </summary>
    public static GridCellIndex LoadFromFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Path is required.", nameof(path));
        var fullPath = Path.GetFullPath(path);
        using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.SequentialScan))
        {
            // Files must be from 4 bytes to 4 MiB. The upper limit also keeps the cast of the
            // length to int below within range.
            if (stream.Length < 4 || stream.Length > 4 * 1024 * 1024) throw new InvalidDataException("GeneratedVehicleClasses input_file is not a supported size.");
            var data = new byte[(int)stream.Length];
            int offset = 0;
            while (offset < data.Length)
            {
                // Read may return fewer bytes than asked for, so the loop repeats until the buffer
                // is full. A return of 0 means the file ended early.
                int read = stream.Read(data, offset, data.Length - offset);
                if (read == 0) throw new EndOfStreamException("GeneratedVehicleClasses input_file ended before all bytes were read.");
                offset += read;
            }

            var result = Parse(data);
            result.Title = fullPath;
            return result;
        }
    }

    /// <summary>
    /// Reads a whole controller database: the header first (it sets the revision flags the other
    /// reads depend on), then every table into the data set of its kind, then the eight timing
    /// patterns.
    /// </summary>
    internal static GridCellIndex Parse(byte[] data)
    {
        var index = new GridCellIndex();
        using (var reader = new BinaryTableReader(data))
        {
            reader.ReadHeader(index);
            reader.ReadWordTable(index.Demand);
            reader.ReadTimingTable(index.Demand);
            reader.ReadChannelTable(index.Discharge);
            reader.ReadSdTable(index.Storage);
            reader.ReadAtkTable(index.Corridors);
            reader.ReadIdentifier(index.Crossings);
            reader.ReadMatrix(index.Signals);
            reader.ReadKmTable(index.Forecasts);
            reader.ReadNvhTable(index.Tolerances);
            reader.ReadAdfTable(index.Traffic);
            reader.ReadXiTable(index.Incidents);
            reader.ReadQlTable(index.Vehicles);
            reader.ReadWdTable(index.Speeds);
            reader.ReadQeTable(index.Routes);
            reader.ReadAbnTable(index.Weather);
            reader.ReadKzTable(index.Lanes);
            reader.ReadYegTable(index.Costs);
            reader.ReadZwTable(index.Reports);
            reader.ReadUhtTable(index.Sensors);
            reader.ReadGqTable(index.Signs);
            reader.ReadSwTable(index.Events);
            reader.ReadHyTable(index.Timing);
            for (int pattern = 1; pattern <= 8; pattern++)
            {
                reader.ReadPatternSet(index.GetPattern(pattern));
            }
        }
        return index;
    }

    /// <summary>
    /// The item is reset before the action runs, so the action always starts from a cleared state.
    /// </summary>
    private static void ResetAndApply<T>(T item, Action<T> action) where T : ResettableBase
    {
        item.Reset();
        action(item);
    }
}
