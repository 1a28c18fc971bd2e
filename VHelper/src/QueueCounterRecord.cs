/// <summary>
/// Holds one queue counter result: run, node and link identifiers, the time window, queue length
/// and its maximum, volume and an optional delay. It also carries drawing geometry for the from and
/// to ends as points, offsets, vectors and a direction label. Some values are auto-properties and
/// others are Get/Set pairs around private fields, and all setters store values without any checks.
/// ToString writes a subset of the values as one text row.
/// </summary>
public sealed class QueueCounterRecord {
    private System.Windows.Point fromPoint;
    private System.Windows.Vector fromOffset;
    private System.Windows.Vector fromVector;
    private string toDirectionLabel;
    private System.Windows.Vector toOffset;
    private System.Windows.Vector toVector;
    /// <summary>
    /// A scalar offset kept apart from the from/to offset vectors, reachable only through GetOffset
    /// and SetOffset.
    /// </summary>
    private double offset;

    public string SimRun {
        get;
        set;
    }

    public bool IsDisabled {
        get;
        set;
    }

    /// <summary>
    /// Null when no delay is known, and ToString then writes an empty string in its place.
    /// </summary>
    public double? Delay {
        get;
        set;
    }

    public int EndTime {
        get;
        set;
    }

    public string FromDirectionLabel {
        get;
        set;
    }

    public long FromLink {
        get;
        set;
    }

    public System.Windows.Point GetFromPoint() {
        return fromPoint;
    }

    public void SetFromPoint(System.Windows.Point value) {
        fromPoint = value;
    }

    public double FromPosition {
        get;
        set;
    }

    public System.Windows.Vector GetFromOffset() {
        return fromOffset;
    }

    public void SetFromOffset(System.Windows.Vector value) {
        fromOffset = value;
    }

    public System.Windows.Vector GetFromVector() {
        return fromVector;
    }

    public void SetFromVector(System.Windows.Vector value) {
        fromVector = value;
    }

    public long NodeID {
        get;
        set;
    }

    public double QueueLength {
        get;
        set;
    }

    public double QueueLengthMax {
        get;
        set;
    }

    public int StartTime {
        get;
        set;
    }

    /// <summary>
    /// False for the "total" row, which the reader gives StartTime -1.
    /// </summary>
    public bool HasData() {
        return StartTime > -1;
    }

    public string ToDirectionLabel {
        get => toDirectionLabel;
        set => toDirectionLabel = value;
    }

    public long ToLink {
        get;
        set;
    }

    public double ToPosition {
        get;
        set;
    }

    public System.Windows.Vector GetToOffset() {
        return toOffset;
    }

    public void SetToOffset(System.Windows.Vector value) {
        toOffset = value;
    }

    public System.Windows.Vector GetToVector() {
        return toVector;
    }

    public void SetToVector(System.Windows.Vector value) {
        toVector = value;
    }

    public double GetOffset() {
        return offset;
    }

    public void SetOffset(double value) {
        offset = value;
    }

    public long Volume {
        get;
        set;
    }

    /// <summary>
    /// Joins SimRun, NodeID, FromLink, ToLink, StartTime, QueueLength, QueueLengthMax, Volume and
    /// Delay in that fixed order, with the result of CDS16D8C7Q8("") between each pair. EndTime,
    /// positions, labels and geometry are not written. Numbers are formatted with the current
    /// culture.
    /// </summary>
    public override string ToString() {
        return SimRun.ToString()
            + CDS16D8C7Q8("")
            + NodeID.ToString()
            + CDS16D8C7Q8("")
            + FromLink.ToString()
            + CDS16D8C7Q8("")
            + ToLink.ToString()
            + CDS16D8C7Q8("")
            + StartTime.ToString()
            + CDS16D8C7Q8("")
            + QueueLength.ToString()
            + CDS16D8C7Q8("")
            + QueueLengthMax.ToString()
            + CDS16D8C7Q8("")
            + Volume.ToString()
            + CDS16D8C7Q8("")
            + Delay.ToString();
    }

    // Stands in for the obfuscated separator accessor: it decodes nothing and returns its argument.
    private static string CDS16D8C7Q8(string text) {
        return text;
    }
}
