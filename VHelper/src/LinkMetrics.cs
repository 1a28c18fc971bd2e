/*
 * Holds five independent values, a long duration and four doubles, each read and written through a
 * plain Get/Set pair. Setters do no validation, so negatives, zero, NaN or infinities are stored
 * exactly as given. Every backing field is hidden from the debugger's variable view, so read the
 * values through the getters while debugging.
 */
using System.Diagnostics;

public sealed class LinkMetrics
{
    public long GetDuration()
    {
        return this.duration;
    }

    public void SetDuration(long a)
    {
        this.duration = a;
    }

    public double GetRate()
    {
        return this.rate;
    }

    public void SetRate(double a)
    {
        this.rate = a;
    }

    public double GetWeight()
    {
        return this.weight;
    }

    public void SetWeight(double a)
    {
        this.weight = a;
    }

    public double GetOffset()
    {
        return this.offset;
    }

    public void SetOffset(double a)
    {
        this.offset = a;
    }

    public double GetScale()
    {
        return this.scale;
    }

    public void SetScale(double a)
    {
        this.scale = a;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long duration;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double rate;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double weight;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double offset;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double scale;
}
