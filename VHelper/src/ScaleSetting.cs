/// <summary>
/// Mutable pair of a scale factor and a step count with plain accessors; both start at zero.
/// </summary>
public sealed class ScaleSetting
{
    private double scale;
    private int steps;

    public double GetScale()
    {
        return scale;
    }

    public void SetScale(double value)
    {
        scale = value;
    }

    public int GetSteps()
    {
        return steps;
    }

    public void SetSteps(int value)
    {
        steps = value;
    }
}
