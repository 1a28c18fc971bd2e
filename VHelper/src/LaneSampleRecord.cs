/// <summary>
/// Holds one lane sample with its run, link, lane, segment and time keys and its measured values.
/// ToString joins them with a looked-up separator in its own order, leaves out SegLength, and
/// writes an empty field for a missing Speed.
/// </summary>
public sealed class LaneSampleRecord
{
    public string SimRun { get; set; }
    public long LinkID { get; set; }
    public int LaneID { get; set; }
    public int SegStartDistance { get; set; }
    public double SegLength { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public double Density { get; set; }
    public double Volume { get; set; }
    public double? Speed { get; set; }

    public override string ToString()
    {
        string separator = RuntimeGuard.Lookup(1924639647);

        return SimRun + separator + LinkID.ToString() + separator + LaneID + separator + StartTime + separator + SegStartDistance + separator + Volume + separator + Speed.ToString() + separator + Density;
    }
}
