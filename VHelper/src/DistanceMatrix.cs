/*
 * Holds small value and result types: a pair with value equality, a fixed lookup result that can
 * be copied with a filter attached, a zone-to-zone matrix, and mutable styling settings.
 * DistanceMatrix.Build carries the main logic. It reads NetworkElement volumes into arrays indexed
 * by element position. It then requires a snapshot with data plus a unit and description. Finally
 * it sums matching snapshot rows into a square matrix over the same positions. The matrix setters
 * are private, so only Build fills its fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class LabeledPair<T0, T1>(T0 label, T1 start)
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 labelValue = label;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 startValue = start;

    public T0 Label => labelValue;
    public T1 Start => startValue;

    /// <summary>
    /// Two pairs are equal when both components match under their types' default comparers.
    /// GetHashCode combines the same two values, so equal pairs hash alike.
    /// </summary>
    public override bool Equals(object other)
        => ReferenceEquals(this, other) ||
            (other is LabeledPair<T0, T1> pair &&
                EqualityComparer<T0>.Default.Equals(
                    labelValue,
                    pair.labelValue) &&
                EqualityComparer<T1>.Default.Equals(
                    startValue,
                    pair.startValue));

    public override int GetHashCode()
        => (2138521514 +
            EqualityComparer<T0>.Default.GetHashCode(labelValue))
            * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(startValue);

    public override string ToString() =>
        string.Format(
            null,
            RuntimeGuard.Lookup(1924538720),
            labelValue?.ToString(),
            startValue?.ToString());
}

/// <summary>
/// The results are fixed at construction. Only the filter can differ, and WithFilter attaches it to
/// a copy.
/// </summary>
public sealed class LookupState(
    bool hasResults,
    bool isTruncated,
    System.Collections.Generic.IReadOnlyList<NetworkElement> items)
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool resultsFound = hasResults;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool truncated = isTruncated;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.IReadOnlyList<NetworkElement> elements = items;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CorridorSection filter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly LookupState empty = new(false, false, null);

    public bool HasResults() => resultsFound;
    public bool IsTruncated() => truncated;
    public System.Collections.Generic.IReadOnlyList<NetworkElement> GetItems() => elements;

    /// <summary>
    /// Gives null instead of the list whenever there are no results, even if a list was supplied.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<NetworkElement> GetItemsOrNull()
        => HasResults() ? GetItems() : null;

    internal CorridorSection GetFilter() => filter;

    private void SetFilter(CorridorSection section) => filter = section;

    /// <summary>
    /// The copy shares the same items list reference and leaves this instance unchanged, so the
    /// shared Empty instance never gains a filter.
    /// </summary>
    internal LookupState WithFilter(CorridorSection section)
    {
        var copy = new LookupState(
            HasResults(),
            IsTruncated(),
            GetItems());

        copy.SetFilter(section);
        return copy;
    }

    public static LookupState Empty() => empty;
}

internal sealed class DistanceMatrix
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MatrixStatus status;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private System.Collections.Generic.List<string> zoneNames;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double[,] matrix;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double?[] durations;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double?[] distances;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int linkCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int zoneCount;

    internal MatrixStatus GetStatus() => status;
    private void SetStatus(MatrixStatus value) => status = value;

    internal System.Collections.Generic.List<string> GetZoneNames() => zoneNames;
    private void SetZoneNames(System.Collections.Generic.List<string> value) => zoneNames = value;

    internal double[,] GetMatrix() => matrix;
    private void SetMatrix(double[,] value) => matrix = value;

    internal double?[] GetDurations() => durations;
    private void SetDurations(double?[] value) => durations = value;

    internal double?[] GetDistances() => distances;
    private void SetDistances(double?[] value) => distances = value;

    internal int GetLinkCount() => linkCount;
    private void SetLinkCount(int value) => linkCount = value;

    internal int GetZoneCount() => zoneCount;
    private void SetZoneCount(int value) => zoneCount = value;

    internal static DistanceMatrix Build(
        System.Collections.Generic.IList<NetworkElement> elements,
        Snapshot snapshot,
        string unit,
        string description)
    {
        var result = new DistanceMatrix();
        // Names keep element order, and null ids become empty strings, so names[i] labels matrix
        // row and column i.
        var names = elements.Select(
            (f) => Normalize(f.StreetLightZoneId)).ToList();

        result.SetZoneNames(names);
        result.SetMatrix(new double[elements.Count, elements.Count]);
        result.SetDurations(new double?[elements.Count]);
        result.SetDistances(new double?[elements.Count]);

        // Volumes are filled before the status checks, so NoData and NoSelection results still
        // carry them. An element that doesn't accept origin or destination leaves null in that
        // array.
        for (int position, index = 0; index < elements.Count; index++)
        {
            var element = elements[index];
            if (element.AcceptsOrigin())
                result.GetDurations()[index] = element.GetVolume();

            if (element.AcceptsDestination())
                result.GetDistances()[index] = element.GetVolume();
        }

        // A null snapshot or a zero total stops here and leaves the matrix all zero.
        if (snapshot == null || snapshot.GetTotal() == 0)
        {
            result.SetStatus(MatrixStatus.NoData);
            return result;
        }

        if (string.IsNullOrWhiteSpace(unit) ||
            string.IsNullOrWhiteSpace(description))
        {
            result.SetStatus(MatrixStatus.NoSelection);
            return result;
        }

        result.SetStatus(MatrixStatus.Ready);

        var rows = snapshot.GetLanes()
            .Where((f) => f != null)
            .ToList();
        var zoneIndices = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>(
            System.StringComparer.OrdinalIgnoreCase);

        // Element positions are grouped by trimmed zone id, ignoring case, so " A" and "a" share
        // one group. Blank ids join no group.
        for (int position = 0; position < elements.Count; position++)
        {
            var zone = Normalize(elements[position].StreetLightZoneId);

            if (string.IsNullOrWhiteSpace(zone))
                continue;

            if (!zoneIndices.TryGetValue(zone, out var indices))
            {
                indices = [];
                zoneIndices[zone] = indices;
            }
            indices.Add(position);
        }

        // Only a zone held by exactly one element can be placed in the matrix. The zone count
        // records how many zones are shared by two or more elements.
        var uniqueZones = zoneIndices
            .Where((f) => f.Value.Count == 1)
            .ToDictionary(
                f => f.Key,
                f => f.Value[0],
                System.StringComparer.OrdinalIgnoreCase);

        result.SetZoneCount(zoneIndices.Count((f) => f.Value.Count > 1));

        // A row must match both unit and description, ignoring case. Code gives the origin zone
        // and Category the destination. Example: elements "A", "a" and "B" make A ambiguous, so an
        // A-to-B row is skipped. A B-to-B row with amount -5 adds 0 to its cell but still raises
        // the link count.
        foreach (var row in rows)
        {
            if (!string.Equals(
                    row.Unit(),
                    unit,
                    StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(
                    row.Description(),
                    description,
                    StringComparison.OrdinalIgnoreCase))
                continue;

            var originZone = Normalize(row.Code());
            var destinationZone = Normalize(row.Category());

            if (!uniqueZones.TryGetValue(originZone, out var origin) ||
                !uniqueZones.TryGetValue(destinationZone, out var destination))
                continue;

            result.GetMatrix()[origin, destination] += Math.Max(0d, row.Amount());
            result.SetLinkCount(result.GetLinkCount() + 1);
        }
        return result;
    }

    /// <summary>
    /// Null becomes empty and whitespace at the ends is removed, so grouping and lookups ignore
    /// padding.
    /// </summary>
    internal static string Normalize(string value)
        => (value?.Trim()) ?? string.Empty;
}

public sealed class StyleOptions
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double minScale;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double maxScale;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private byte minAlpha;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private byte maxAlpha;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double fillRatio;

    /// <summary>
    /// The setters store values without range checks, so nothing keeps each minimum below its
    /// maximum after construction.
    /// </summary>
    public StyleOptions()
    {
        SetMinScale(1d);
        SetMaxScale(12d);
        SetMinAlpha(55);
        SetMaxAlpha(225);
        SetFillRatio(0.25);
    }

    public double GetMinScale() => minScale;
    public void SetMinScale(double value) => minScale = value;

    public double GetMaxScale() => maxScale;
    public void SetMaxScale(double value) => maxScale = value;

    public byte GetMinAlpha() => minAlpha;
    public void SetMinAlpha(byte value) => minAlpha = value;

    public byte GetMaxAlpha() => maxAlpha;
    public void SetMaxAlpha(byte value) => maxAlpha = value;

    public double GetFillRatio() => fillRatio;
    public void SetFillRatio(double value) => fillRatio = value;
}
