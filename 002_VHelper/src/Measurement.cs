/*
 * A speed heatmap segment's count of valid readings, keyed by the segment's ID.
 */
public sealed class Measurement
{
    private long longValue;

    public string Id { get; set; }

    public long GetLongValue() => longValue;

    public void SetLongValue(long value) => longValue = value;
}
