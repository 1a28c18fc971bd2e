/// <summary>
/// Pairs a distance, readable and writable through a property, with a link id exposed through
/// LinkId() and SetLinkId(); constructors that omit either value leave it at zero.
/// </summary>
internal sealed class DistanceEntry
{
    private double distance;
    private long linkId;

    public DistanceEntry()
    {
    }

    public DistanceEntry(double distance)
    {
        this.distance = distance;
    }

    public DistanceEntry(double distance, long linkId)
    {
        this.distance = distance;
        this.linkId = linkId;
    }

    public double Distance
    {
        get
        {
            return distance;
        }
        set
        {
            distance = value;
        }
    }

    public long LinkId()
    {
        return linkId;
    }

    public void SetLinkId(long value)
    {
        linkId = value;
    }
}
