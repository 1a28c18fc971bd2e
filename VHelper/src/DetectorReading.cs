/// <summary>
/// Mutable record of one detector reading, with every value read and written through get/set method
/// pairs that store it unchecked. Excess is not stored: each call computes demand minus capacity,
/// so it follows any later SetDemand or SetCapacity. Demand 1800 and capacity 1600 give 200, and a
/// negative result means demand is below capacity. Ratio is stored on its own and never recomputed
/// from demand and capacity here, so it matches them only if the caller sets it to match. Validity
/// is nullable, so it can be unset apart from true and false.
/// </summary>
internal sealed class DetectorReading
{
    private int index;

    private int lane;

    private long timestamp;

    private double speed;

    private DemandKind source;

    private double demand;

    private double capacity;

    private double ratio;

    private bool? validity;

    private string label;

    internal int GetIndex()
    {
        return this.index;
    }

    internal void SetIndex(int value)
    {
        this.index = value;
    }

    internal int GetLane()
    {
        return this.lane;
    }

    internal void SetLane(int value)
    {
        this.lane = value;
    }

    internal long GetTimestamp()
    {
        return this.timestamp;
    }

    internal void SetTimestamp(long value)
    {
        this.timestamp = value;
    }

    internal double GetSpeed()
    {
        return this.speed;
    }

    internal void SetSpeed(double value)
    {
        this.speed = value;
    }

    internal DemandKind GetSource()
    {
        return this.source;
    }

    internal void SetSource(DemandKind value)
    {
        this.source = value;
    }

    internal double GetDemand()
    {
        return this.demand;
    }

    internal void SetDemand(double value)
    {
        this.demand = value;
    }

    internal double GetCapacity()
    {
        return this.capacity;
    }

    internal void SetCapacity(double value)
    {
        this.capacity = value;
    }

    internal double GetExcess()
    {
        return this.GetDemand() - this.GetCapacity();
    }

    internal double GetRatio()
    {
        return this.ratio;
    }

    internal void SetRatio(double value)
    {
        this.ratio = value;
    }

    internal bool? GetValidity()
    {
        return this.validity;
    }

    internal void SetValidity(bool? value)
    {
        this.validity = value;
    }

    internal string GetLabel()
    {
        return this.label;
    }

    internal void SetLabel(string value)
    {
        this.label = value;
    }
}
