/*
 * Mutable holder of an integer low and high bound with a double weight and bias, each read and set
 * through same-named method overloads. Setters store values as given, so nothing keeps low at or
 * below high.
 */
using System.Diagnostics;

internal sealed class CountRange
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int low;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int high;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double weight;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double bias;

    public int Low()
    {
        return low;
    }

    public void Low(int value)
    {
        low = value;
    }

    public int High()
    {
        return high;
    }

    public void High(int value)
    {
        high = value;
    }

    public double Weight()
    {
        return weight;
    }

    public void Weight(double value)
    {
        weight = value;
    }

    public double Bias()
    {
        return bias;
    }

    public void Bias(double value)
    {
        bias = value;
    }
}
