/*
 * Holds the geometry of one approach as WPF vectors and a stop point, together with a lane width,
 * a direction label, a tag and a note. Every value is stored exactly as given, with no checks and
 * nothing derived from the others.
 */
using System.Windows;

public sealed class ApproachGeometry
{
    /// <summary>
    /// Vector and Point are structs, so each getter returns a copy. Changing a returned value
    /// leaves the stored one as it was until the matching setter is called. Any vector or point
    /// never set stays at its zero default.
    /// </summary>
    private Vector approachVector;

    private Vector leftVector;

    private Vector rightVector;

    private Vector stopVector;

    private Point stopPoint;

    /// <summary>
    /// No unit or range is enforced, and the width stays 0 until it is set.
    /// </summary>
    private double laneWidth;

    private string tag;

    private string note;

    public Vector GetApproachVector()
    {
        return this.approachVector;
    }

    public void SetApproachVector(Vector value)
    {
        this.approachVector = value;
    }

    public Vector GetLeftVector()
    {
        return this.leftVector;
    }

    public void SetLeftVector(Vector value)
    {
        this.leftVector = value;
    }

    public Vector GetRightVector()
    {
        return this.rightVector;
    }

    public void SetRightVector(Vector value)
    {
        this.rightVector = value;
    }

    public Vector GetStopVector()
    {
        return this.stopVector;
    }

    public void SetStopVector(Vector value)
    {
        this.stopVector = value;
    }

    public Point GetStopPoint()
    {
        return this.stopPoint;
    }

    public void SetStopPoint(Point value)
    {
        this.stopPoint = value;
    }

    /// <summary>
    /// Unlike the other values, this is an auto-property rather than a field with get/set methods.
    /// It starts as null.
    /// </summary>
    public string FromDirectionLabel { get; set;   }

    public double GetLaneWidth()
    {
        return this.laneWidth;
    }

    public void SetLaneWidth(double value)
    {
        this.laneWidth = value;
    }

    public string GetTag()
    {
        return this.tag;
    }

    public void SetTag(string value)
    {
        this.tag = value;
    }

    public string GetNote()
    {
        return this.note;
    }

    public void SetNote(string value)
    {
        this.note = value;
    }
}
