/// <summary>
/// Plain holder for a label, a count, a scale, a maximum and a threshold. Each is stored and
/// returned unchanged with no validation, so they read null, zero and 0.0 until set.
/// </summary>
public sealed partial class ParameterSet
{
    private string label;
    private int count;
    private double scale;
    private int max;
    private double threshold;

    public ParameterSet()
    {
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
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

    public int Max
    {
        get => max;
        set => max = value;
    }

    public double GetThreshold()
    {
        return threshold;
    }

    public void SetThreshold(double value)
    {
        threshold = value;
    }
}
