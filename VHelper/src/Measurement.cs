/*
 * A speed heatmap segment's count of valid readings, keyed by the segment's ID, and its mean speed
 * where a reader works it out (NaN until set).
 */
public sealed class Measurement
{
    private long longValue;

    public string Id { get; set; }

    public long GetLongValue() => longValue;

    public void SetLongValue(long value) => longValue = value;

    private double average = double.NaN;

    public double GetAverage() => average;

    internal void SetAverage(double value) => average = value;
}
