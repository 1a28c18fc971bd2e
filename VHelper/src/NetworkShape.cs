/// <summary>
/// Holds a polyline's vertices, key/value attributes, level, index and visibility, and caches its
/// bounding box as an RBush envelope. UpdateEnvelope builds that envelope from GetBounds, which
/// scans the current vertices, so vertices must be set first. The envelope is not recomputed when
/// vertices change.
/// </summary>
public sealed class NetworkShape
{
    private int level;

    private int index;

    private bool visible;

    /// <summary>
    /// Stays at its default until UpdateEnvelope runs.
    /// </summary>
    private RBush.Envelope envelope;

    private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> attributes =
        new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

    private System.Collections.Generic.List<System.Windows.Point> vertices = new System.Collections.Generic.List<System.Windows.Point>();

    public long ID { get; set; }

    public int GetLevel()
    {
        return level;
    }

    public void SetLevel(int value)
    {
        level = value;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public string Name { get; set; }

    public bool IsVisible()
    {
        return visible;
    }

    public void SetVisible(bool value)
    {
        visible = value;
    }

    /// <summary>
    /// Returns the live list, so callers add or remove attributes on it directly.
    /// </summary>
    internal System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetAttributes()
    {
        return attributes;
    }

    public System.Collections.Generic.List<System.Windows.Point> GetVertices()
    {
        return vertices;
    }

    /// <summary>
    /// Replaces the list reference; call UpdateEnvelope afterwards to refresh the envelope.
    /// </summary>
    public void SetVertices(System.Collections.Generic.List<System.Windows.Point> value)
    {
        vertices = value;
    }

    /// <summary>
    /// Returns the axis-aligned bounding box of the polyline.
    /// </summary>
    public VHelper.Bounds GetBounds()
    {
        // An empty list makes Enumerable.Min throw InvalidOperationException. For points (1,5) and
        // (3,2) the bounds are MinX 1, MinY 2, MaxX 3, MaxY 5.
        System.Collections.Generic.List<System.Windows.Point> points = GetVertices();
        return new VHelper.Bounds
        {
            MinX = System.Linq.Enumerable.Min(points, p => p.X),
            MinY = System.Linq.Enumerable.Min(points, p => p.Y),
            MaxX = System.Linq.Enumerable.Max(points, p => p.X),
            MaxY = System.Linq.Enumerable.Max(points, p => p.Y)
        };
    }

    /// <summary>
    /// Populates the bounding box envelope from polyline coordinates.
    /// Must be called after the vertices (<see cref="GetVertices"/>) are populated.
    /// </summary>
    public void UpdateEnvelope()
    {
        // Each GetBounds call rescans all vertices, giving four scans here.
        envelope = new RBush.Envelope(GetBounds().MinX, GetBounds().MinY, GetBounds().MaxX, GetBounds().MaxY);
    }
}
