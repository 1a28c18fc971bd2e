/*
 * Holds two data models: a driving-behaviour entry whose number, name and capacity are read
 * through the wrapped Behavior object while its other fields are set directly, and a map of flow
 * values for one link.
 */
using System.Collections.Generic;
using System.Windows;
using VHelper;

/// <summary>
/// VISSIM Driving behavior
/// </summary>
public sealed class DrivingBehaviorInfo
{
    private VISSIMDrivingBehavior _doc;
    /// <summary>
    /// Driving Behavior Data
    /// </summary>
    public VISSIMDrivingBehavior Behavior
    {
        get { return this._doc; }
        set { this._doc = value; }
    }
    /// <summary>
    /// Driving behavior number
    /// </summary>
    public int ID
    {
        // Reads through Behavior, so Behavior must be set before this is read; the same holds for
        // Name and Capacity.
        get { return this.Behavior.ID; }
    }
    /// <summary>
    /// Driving behavior name
    /// </summary>
    public string Name
    {
        get { return this.Behavior.Name; }
    }
    /// <summary>
    /// Driving model
    /// </summary>
    public string Model { get; set; }

    public string Description { get; set; }

    public int Capacity
    {
        get { return this.Behavior.Capacity; }
    }

    public string Category { get; set; }

    public int Links { get; set; }

    public string Usage { get; set; }
}

public sealed class LinkFlow
{
    /// <summary>
    /// ID
    /// </summary>
    public long LinkId { get; set; }

    /// <summary>
    /// Starts empty rather than null, so callers can add flows at once.
    /// </summary>
    public Dictionary<int, double> Flows { get; set; } = new Dictionary<int, double>();
}
