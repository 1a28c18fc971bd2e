/// <summary>
/// Mutable record of a named measurement: volume, ratio, lane, phase and cycle counts, and a
/// weight. Only Name is a property; the other values use get and set method pairs without
/// validation, so zero or negative inputs are stored as given.
/// </summary>
internal sealed class Measurements
{
    /// <summary>
    /// Name starts as null until it is set.
    /// </summary>
    private string name;
    private long volume;
    private double ratio;
    private int lanes;
    private int phases;
    private int cycles;
    private double weight;

    internal string Name
    {
        get { return name; }
        set { name = value; }
    }

    internal long GetVolume()
    {
        return volume;
    }

    internal void SetVolume(long value)
    {
        volume = value;
    }

    internal double GetRatio()
    {
        return ratio;
    }

    internal void SetRatio(double value)
    {
        ratio = value;
    }

    internal int GetLanes()
    {
        return lanes;
    }

    internal void SetLanes(int value)
    {
        lanes = value;
    }

    internal int GetPhases()
    {
        return phases;
    }

    internal void SetPhases(int value)
    {
        phases = value;
    }

    internal int GetCycles()
    {
        return cycles;
    }

    internal void SetCycles(int value)
    {
        cycles = value;
    }

    internal double GetWeight()
    {
        return weight;
    }

    internal void SetWeight(double value)
    {
        weight = value;
    }
}
