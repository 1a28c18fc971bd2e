/*
 * Provides small helpers for a network diagram and its demand report. VisualHitTester gathers
 * every distinct DrawingVisual under a point, and Cycle then steps through that list, so HitTest
 * must run first to fill it. The value holders (LookupTable, StringPair, TimedRecord,
 * ImportOption, NetworkSnapshot2, NodeDiagramOptions) mostly use paired get/set methods over one
 * private field. DemandReportBuilder turns network state and connector lists into report text,
 * with DemandVolumeIssue using BoolText for its flags. ReportRow snapshots one link and its
 * volumes at construction.
 */
using OsmSharp;
using QuickGraph;
using RBush;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using VISSIMLIB;
using System.Text;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal sealed partial class VisualHitTester
{
    /// <summary>
    /// Position of the currently selected visual within drawingsUnderCursor; Reset sets it to 0 and
    /// Cycle moves it.
    /// </summary>
    private int index;
    /// <summary>
    /// Holds the hits in the order the hit-test callback reported them, with each visual at most
    /// once.
    /// </summary>
    private readonly List<DrawingVisual> drawingsUnderCursor = new List<DrawingVisual>();

    public VisualHitTester()
    {

    }

    internal void Reset()
    {
        this.drawingsUnderCursor.Clear();
        this.index = 0;
    }

    /// <summary>
    /// Clears earlier results and then collects all DrawingVisuals under the point that pass
    /// filterCallback; it returns the first one, or null when nothing was hit.
    /// </summary>
    internal DrawingVisual HitTest(Visual visual, Point point, HitTestFilterCallback filterCallback)
    {
        this.Reset();
        HashSet<object> visited = new HashSet<object>();

        // ensure that we don't double-add elements
        VisualTreeHelper.HitTest(visual, filterCallback, hit =>
        {
            // HashSet.Add returns false for a visual that was already recorded, so a repeated hit
            // is skipped.
            if (hit.VisualHit is DrawingVisual result && visited.Add(result))
            {
                this.drawingsUnderCursor.Add(result);
            }

            // Continue lets the walk go past the first hit, so every visual under the point is
            // gathered for Cycle.
            return HitTestResultBehavior.Continue;
        },
        new PointHitTestParameters(point));

        // Index is 0 after Reset, so the returned visual matches the position Cycle starts from.
        return this.drawingsUnderCursor.Count == 0 ? null : this.drawingsUnderCursor[0];
    }

    /// <summary>
    /// Steps one place forward or back with wrap-around. With three hits and index 0, going
    /// backwards gives (0+2)%3 = 2, and going forward from 2 gives 3%3 = 0.
    /// </summary>
    internal DrawingVisual Cycle(bool backwards)
    {
        if (this.drawingsUnderCursor.Count == 0)
        {
            return null;
        }

        // Adding Count-1 instead of subtracting 1 keeps the sum non-negative, so the remainder is
        // always a valid index.
        this.index = (this.index + (backwards ? this.drawingsUnderCursor.Count - 1 : 1))
            % this.drawingsUnderCursor.Count;

        return this.drawingsUnderCursor[this.index];
    }
}

/// <summary>
/// Maps double keys to double values, and the position methods are derived from the keys alone.
/// </summary>
public sealed class LookupTable
{
    private Dictionary<double, double> latitudeLongitude = new Dictionary<double, double>();

    public LookupTable()
    {

    }

    public string Name { get; set; }

    public int ID { get; set; }

    /// <summary>
    /// Returns the stored dictionary itself, so a caller that edits it changes this table.
    /// </summary>
    public Dictionary<double, double> Volumes()
    {
        return this.latitudeLongitude;
    }

    public void Volumes(Dictionary<double, double> value)
    {
        this.latitudeLongitude = value;
    }

    /// <summary>
    /// LINQ Min on an empty double sequence throws InvalidOperationException, so MinPosition,
    /// MaxPosition and MidPosition all need at least one entry.
    /// </summary>
    public double MinPosition()
    {
        return this.Volumes().Keys.Min();
    }

    public double MaxPosition()
    {
        return this.Volumes().Keys.Max();
    }

    /// <summary>
    /// Midpoint of the key range; keys 2 and 10 give 6.
    /// </summary>
    public double MidPosition()
    {
        return (this.MinPosition() + this.MaxPosition()) / 2.0;
    }
}

/// <summary>
/// Both fields stay null until the setter overloads are called.
/// </summary>
public sealed class StringPair
{
    private string key;
    private string value;

    public StringPair()
    {

    }

    public string Key()
    {
        return this.key;
    }

    public void Key(string value)
    {
        this.key = value;
    }

    public string Value()
    {
        return this.value;
    }

    public void Value(string value)
    {
        this.value = value;
    }
}

/// <summary>
/// Immutable triple with value equality, so it can serve as a dictionary or set key.
/// </summary>
internal sealed class TimedRecord<T0, T1, T2>
{
    private readonly T0 qcid;
    private readonly T1 startTime;
    private readonly T2 endTime;

    [System.Diagnostics.DebuggerHidden]
    public TimedRecord(T0 qcid, T1 startTime, T2 endTime)
    {
        this.qcid = qcid;
        this.startTime = startTime;
        this.endTime = endTime;
    }

    public T0 QCID => this.qcid;

    public T1 StartTime => this.startTime;

    public T2 EndTime => this.endTime;

    #region Equals and GetHashCode

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        TimedRecord<T0, T1, T2> other = obj as TimedRecord<T0, T1, T2>;
        // && binds tighter than ||, so the same instance is equal at once, while null or another
        // type gives false before any field is compared.
        return ReferenceEquals(this, other) || other != null
            && EqualityComparer<T0>.Default.Equals(this.qcid, other.qcid)
            && EqualityComparer<T1>.Default.Equals(this.startTime, other.startTime)
            && EqualityComparer<T2>.Default.Equals(this.endTime, other.endTime);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Uses the same default comparers as Equals, so equal records give equal hashes; the
        // multiply-add makes the field order matter.
        return ((1672179558 + EqualityComparer<T0>.Default.GetHashCode(qcid)) * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(startTime)) * -1521134295
            + EqualityComparer<T2>.Default.GetHashCode(endTime);
    }

    #endregion

    #region ToString

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        // Null fields appear as empty text between the separators.
        return "(" + this.qcid + ", " + this.startTime + ", " + this.endTime + ")";
    }

    #endregion
}

public sealed class ImportOption
{

    /// <summary>
    /// The key argument becomes Value and the value argument becomes DisplayName; the private
    /// setters fix both after construction.
    /// </summary>
    public ImportOption(VHelper.CountImportType key, string value)
    {
        Value = key;
        DisplayName = value;
    }

    public VHelper.CountImportType Value { get; private set; }

    public string DisplayName { get; private set; }
}

internal sealed class NetworkSnapshot2
{
    private VHelper.VISSIMNetwork vissimNetwork;
    /// <summary>
    /// Backs the Timestamp method pair.
    /// </summary>
    private long id;

    public NetworkSnapshot2()
    {

    }

    internal VHelper.VISSIMNetwork Network()
    {
        return this.vissimNetwork;
    }

    internal void Network(VHelper.VISSIMNetwork value)
    {
        this.vissimNetwork = value;
    }

    internal long Timestamp()
    {
        return this.id;
    }

    internal void Timestamp(long value)
    {
        this.id = value;
    }
}

public sealed class NodeDiagramOptions
{
    /// <summary>
    /// Gets or sets the name of the diagram label.
    /// </summary>
    /// <value>The name of the node diagram label.</value>
    public string NodeDiagramLabel { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [show node volumes by approach].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show node volumes by approach]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowNodeResultsByApproach { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [node orthogonalize].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [node orthogonalize]; otherwise, <c>false</c>.
    /// </value>
    public bool NodeOrthogonalize { get; set; }

    /// <summary>
    /// Backs the NodeResultsVisible method pair.
    /// </summary>
    private bool npsMode;

    public bool NodeResultsVisible()
    {
        return this.npsMode;
    }

    public void NodeResultsVisible(bool value)
    {
        this.npsMode = value;
    }

    /// <summary>
    /// 1.1 times the label font size, clamped to 8..32; 10 gives 11, 40 gives 32 and 5 gives 8.
    /// </summary>
    public double ScaledLabelFontSize()
    {
        return Math.Max(8.0, Math.Min(32.0, this.NodeLabelFontSize * 1.1));
    }

    public double LabelPadding()
    {
        // 0.3 times the font size with a floor of 3; 20 gives 6 and 8 gives 3.
        return Math.Max(3.0, NodeLabelFontSize * 0.3);
    }

    public double LabelMargin()
    {
        // 0.4 times the font size with a floor of 4; 20 gives 8 and 5 gives 4.
        return Math.Max(4.0, NodeLabelFontSize * 0.4);
    }

    /// <summary>
    /// Gets or sets the node label decimals.
    /// </summary>
    /// <value>The node label decimals.</value>
    public string NodeLabelPrecision { get; set; }

    /// <summary>
    /// Gets or sets the font size of the node label.
    /// </summary>
    public double NodeLabelFontSize { get; set; }

    /// <summary>
    /// Backs the ShowNodeLabels method pair.
    /// </summary>
    private bool shortcutsEnabled;

    public bool ShowNodeLabels()
    {
        return this.shortcutsEnabled;
    }

    public void ShowNodeLabels(bool value)
    {
        this.shortcutsEnabled = value;
    }
}

internal static partial class DemandReportBuilder
{
    internal static string BoolText(bool value)
    {
        // True renders as "1", and false uses a string-table entry.
        return value ? "1" : StringTable.Lookup(114302840);
    }

    /// <summary>
    /// Returns the first message that applies, or null when there is nothing to report. The checks
    /// run in order: standardDirection wins even when the network is null, then a missing or
    /// invalid demand, then a mismatch between the segment-equation flags.
    /// </summary>
    internal static string DemandVolumeIssue(VHelper.VISSIMNetwork vissimNetwork, bool calculateDemandBySegment,
        bool standardDirection)
    {
        if (standardDirection)
        {
            return StringTable.Lookup(114299046);
        }
        if (vissimNetwork == null || !vissimNetwork.HasValidDemandVolume)
        {
            return "The demand volumes are invalid because there is no diagram-defined demand volume to apportion";
        }
        if (vissimNetwork.DemandVolumeCalculatedBySegment != calculateDemandBySegment)
        {
            return ("The demand volume was calculated using the $"
                + DemandReportBuilder.BoolText(vissimNetwork.DemandVolumeCalculatedBySegment)
                + " equation (segment demand = True), but the supplied values used the $"
                + DemandReportBuilder.BoolText(calculateDemandBySegment) + " equation.");
        }
        return null;
    }

    internal static string DescribeConnectorSelection(IEnumerable<RoadSegment> fromConnectors,
        IEnumerable<RoadSegment> toConnectors, double threshold)
    {
        // Only connectors strictly longer than threshold are kept, so one exactly at the threshold
        // is left out; the IDs are sorted so the text is stable.
        long[] fromIds = fromConnectors.Where(connector => connector.Length > threshold)
            .Select(connector => connector.ID)
            .OrderBy(id => id)
            .ToArray();
        long[] toIds = toConnectors.Where(connector => connector.Length > threshold)
            .Select(connector => connector.ID)
            .OrderBy(id => id)
            .ToArray();

        // At most two parts, one for each side.
        List<string> parts = new List<string>(2);
        if (fromIds.Length != 0)
        {
            parts.Add(StringTable.Lookup(114298949) + string.Join(StringTable.Lookup(114315561), fromIds));
        }
        if (toIds.Length != 0)
        {
            parts.Add(StringTable.Lookup(114298954) + string.Join(StringTable.Lookup(114315561), toIds));
        }

        // When neither side has qualifying connectors, a fixed string-table text is returned
        // instead of an empty join.
        return parts.Count == 0 ? StringTable.Lookup(114302817) : string.Join(StringTable.Lookup(114322132), parts);
    }

    private static void AppendJoined(StringBuilder tsv, IEnumerable<object> values)
    {
        // Writes one tab-separated line; a null value becomes an empty field because string.Join
        // treats null elements as empty.
        tsv.AppendLine(string.Join('\t'.ToString(), values.Select(value => value?.ToString())));
    }

    internal sealed partial class ReportRow
    {
        private readonly long id;
        private readonly string name;
        private readonly string kind;
        private readonly int? order;
        private readonly double? start;
        private readonly double? end;
        private readonly string startLabel;
        private readonly string endLabel;
        private readonly IReadOnlyDictionary<int, double> volumesByType;

        /// <summary>
        /// Copies what it needs from link and volume, so the row does not follow later changes to
        /// them.
        /// </summary>
        internal ReportRow(LinkConnector link, PassByComboVolume volume, int? order = null, double? start = null,
            double? end = null, string startLabel = "", string endLabel = "")
        {
            this.id = link.ID;
            // A null link name is stored as an empty string.
            this.name = link.Name ?? string.Empty;
            // A link that is a RoadSegment is labelled Origin, and any other LinkConnector is
            // labelled Destination.
            this.kind = link is RoadSegment ? "Origin" : "Destination";
            this.order = order;
            this.start = start;
            this.end = end;
            this.startLabel = startLabel;
            this.endLabel = endLabel;
            // Copies the volume entries into a new dictionary behind a read-only wrapper, so later
            // edits to the source volume do not change the row.
            this.volumesByType = new System.Collections.ObjectModel.ReadOnlyDictionary<int, double>(
                new Dictionary<int, double>(volume.VolumebyVehicleType));
        }

        public long ID => id;

        public string Name => name;

        public double? Start => start;

        public double? End => end;
    }
}
