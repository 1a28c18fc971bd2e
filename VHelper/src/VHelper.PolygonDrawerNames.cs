/// <summary>
/// The names another version of the polygon drawer gave its members; they forward to the ones in
/// PolygonDrawer.cs.
/// </summary>
internal sealed partial class PolygonDrawer
{
    /// <summary>
    /// Returns whatever list GetVertices returns, so both names give callers the same result.
    /// </summary>
    internal System.Collections.Generic.List<System.Windows.Point> GetPoints() => GetVertices();

    internal bool IsActive() => IsDrawing();

    internal void AddPoint(System.Windows.Point point) => AddVertex(point);

    internal void RemoveLastPoint() => UndoVertex();

    internal string BuildPolygonString() => ExportPolygons();

    /// <summary>
    /// Static like the method it wraps, so points can be checked without a drawer instance.
    /// </summary>
    internal static string ValidatePoints(System.Collections.Generic.IList<System.Windows.Point> points) => ValidateRing(points);
}
internal sealed partial class SignalPhase
{
    /// <summary>
    /// Hidden from debugger windows so each value shows once, through its property.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string sgName;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int brpPosition;
    /// <summary>
    /// Stores and returns the value unchanged with no check, so a null or empty name is kept as
    /// given.
    /// </summary>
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
    /// <summary>
    /// Unchecked like SGName, so zero or negative positions are stored as given.
    /// </summary>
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
