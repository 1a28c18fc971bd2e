/*
 * One zone-to-zone volume of a corridor flow diagram: the origin zone (lower), the destination
 * zone (upper) and the volume between them.
 */
public sealed class VolumeEntry
{
    private readonly ZoneMarker lower;
    private readonly ZoneMarker upper;

    public VolumeEntry(ZoneMarker lower, ZoneMarker upper, double volume)
    {
        this.lower = lower;
        this.upper = upper;
        Volume = volume;
    }

    public double Volume { get; }

    public ZoneMarker GetLower()
    {
        return lower;
    }

    public ZoneMarker GetUpper()
    {
        return upper;
    }
}
