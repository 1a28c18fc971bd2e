public sealed class SignalIndexBuffers : ComponentBase
{
    private int[] starts;
    private int[] ends;
    private int[] durations;
    private int[] index;
    public SignalIndexBuffers()
    {
        starts = new int[16];
        ends = new int[16];
        durations = new int[16];
        index = new int[16];
    }
    public int[] Starts()
    {
        return starts;
    }
    internal void Starts(int[] value)
    {
        starts = value;
    }
    public int[] Ends()
    {
        return ends;
    }
    internal void Ends(int[] value)
    {
        ends = value;
    }
    public int[] Durations()
    {
        return durations;
    }
    internal void Durations(int[] value)
    {
        durations = value;
    }
    public int[] Index
    {
        get
        {
            return index;
        }
        internal set
        {
            index = value;
        }
    }
    internal override void Initialize()
    {
        System.Array.Clear(starts, 0, starts.Length);
        System.Array.Clear(ends, 0, ends.Length);
        System.Array.Clear(durations, 0, durations.Length);
        System.Array.Clear(index, 0, index.Length);
    }
}
/// <summary>
/// The names another version of the polygon drawer gave its members; they forward to the ones in
/// PolygonDrawer.cs.
/// </summary>
internal sealed partial class PolygonDrawer
{
    internal System.Collections.Generic.List<System.Windows.Point> GetPoints() => GetVertices();

    internal bool IsActive() => IsDrawing();

    internal void AddPoint(System.Windows.Point point) => AddVertex(point);

    internal void RemoveLastPoint() => UndoVertex();

    internal string BuildPolygonString() => ExportPolygons();

    internal static string ValidatePoints(System.Collections.Generic.IList<System.Windows.Point> points) => ValidateRing(points);
}
internal sealed partial class SignalPhase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string sgName;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int brpPosition;
    public string SGName
    {
        get
        {
            return sgName;
        }
        set
        {
            sgName = value;
        }
    }
    public int BRPPosition
    {
        get
        {
            return brpPosition;
        }
        set
        {
            brpPosition = value;
        }
    }
}
