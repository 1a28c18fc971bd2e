/// <summary>
/// Holds a minimum, a median and a maximum as three unchecked doubles. Nothing here keeps them
/// ordered, so minimum &lt;= median &lt;= maximum holds only if the caller sets them that way.
/// </summary>
internal sealed class ThresholdValues
{
    private double minimum;

    private double median;

    private double maximum;

    internal double GetMinimum()
    {
        return this.minimum;
    }

    internal void SetMinimum(double value)
    {
        this.minimum = value;
    }

    internal double GetMedian()
    {
        return this.median;
    }

    internal void SetMedian(double value)
    {
        this.median = value;
    }

    internal double GetMaximum()
    {
        return this.maximum;
    }

    internal void SetMaximum(double value)
    {
        this.maximum = value;
    }
}
