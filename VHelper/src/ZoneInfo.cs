/*
 * Wraps a RouteNode with a zone id and label that are fixed at construction. Its position stays
 * the default Point until MoveTo sets it.
 */
using System.Windows;

public sealed class ZoneInfo
{
    private RouteNode _zone;

    private Point _location;

    /// <summary>
    /// False until the first MoveTo call and never reset, so IsEnabled tells whether a position has
    /// been assigned.
    /// </summary>
    private bool _loaded;

    public ZoneInfo(string zoneId, string label, RouteNode zone)
    {
        ZoneId = zoneId;
        Label = label;
        SetPayload(zone);
    }

    public string ZoneId { get; private set; }

    public string Label { get; private set; }

    public RouteNode GetPayload()
    {
        return _zone;
    }

    private void SetPayload(RouteNode v)
    {
        _zone = v;
    }

    public Point GetPosition()
    {
        return _location;
    }

    private void SetPosition(Point v)
    {
        _location = v;
    }

    public bool IsEnabled()
    {
        return _loaded;
    }

    private void SetEnabled(bool v)
    {
        _loaded = v;
    }

    public void MoveTo(Point location)
    {
        SetPosition(location);
        SetEnabled(true);
    }
}
