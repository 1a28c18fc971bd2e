/*
 * Represents a named map geometry with an id, display type, level, visibility flag and point list.
 * It serves INumberedItem code by giving ID as the number and its Name. Its bounds come from
 * RoadGeometry.ComputeBounds applied to its points.
 */
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// A geometry object shown on the map
/// </summary>
public sealed class MapElement : INumberedItem
{
    private long id;

    private int displayTypeID;

    private int level;

    private string name;

    private bool visible;

    /// <summary>
    /// Starts as an empty list rather than null, though the Points setter can replace it with any
    /// list.
    /// </summary>
    private List<Point> points = [];

    public MapElement()
    {
    }

    long INumberedItem.Number => ID;

    string INumberedItem.Name => Name;

    public long ID
    {
        get => id;
        set => id = value;
    }

    public int DisplayTypeID
    {
        get => displayTypeID;
        set => displayTypeID = value;
    }

    public int Level
    {
        get => level;
        set => level = value;
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public bool IsVisible() => visible;

    public void SetVisible(bool value) => visible = value;

    public List<Point> Points
    {
        get => points;
        set => points = value;
    }

    /// <summary>
    /// Returns the bounds of this object
    /// </summary>
    public FitMetrics ToGeometry()
    {
        // Computed from the current Points on each call, so the result follows later changes to
        // the list.
        return RoadGeometry.ComputeBounds(Points);
    }
}
