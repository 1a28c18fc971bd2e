/// <summary>
/// Holds per-run settings: a tick count, enabled, marked and active flags, a weight, a count and a
/// scale. Each is a plain get and set pair that stores the value without checks.
/// </summary>
public sealed class RunParameters
{
    private long ticks;

    /// <summary>
    /// Enabled starts as true and scale starts at 1.0. Every other field starts at its type's zero
    /// default.
    /// </summary>
    private bool enabled = true;

    private bool marked;

    private double weight;

    private bool active;

    private int count;

    private double scale = 1.0;

    public RunParameters()
    {
    }

    public long GetTicks()
    {
        return ticks;
    }

    public void SetTicks(long value)
    {
        ticks = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool GetMarked()
    {
        return marked;
    }

    public void SetMarked(bool value)
    {
        marked = value;
    }

    public double GetWeight()
    {
        return weight;
    }

    public void SetWeight(double value)
    {
        weight = value;
    }

    public bool GetActive()
    {
        return active;
    }

    public void SetActive(bool value)
    {
        active = value;
    }

    public int GetCount()
    {
        return count;
    }

    public void SetCount(int value)
    {
        count = value;
    }

    public double GetScale()
    {
        return scale;
    }

    public void SetScale(double value)
    {
        scale = value;
    }
}
