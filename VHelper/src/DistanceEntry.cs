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
            double value = distance;
            return value;
        }
        set
        {
            distance = value;
        }
    }

    public long LinkId()
    {
        long value = linkId;
        return value;
    }

    public void SetLinkId(long value)
    {
        linkId = value;
    }
}
