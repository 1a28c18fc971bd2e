/// <summary>
/// Mutable holder of a left and a right index, each with its own weight. The setters store any
/// value without range checks, and nothing ties a weight to its index.
/// </summary>
internal sealed class NumericValues
{
    private int leftIndex;
    private int rightIndex;
    private double leftWeight;
    private double rightWeight;

    public int GetLeftIndex()
    {
        return leftIndex;
    }

    public void SetLeftIndex(int value)
    {
        leftIndex = value;
    }

    public int GetRightIndex()
    {
        return rightIndex;
    }

    public void SetRightIndex(int value)
    {
        rightIndex = value;
    }

    public double GetLeftWeight()
    {
        return leftWeight;
    }

    public void SetLeftWeight(double value)
    {
        leftWeight = value;
    }

    public double GetRightWeight()
    {
        return rightWeight;
    }

    public void SetRightWeight(double value)
    {
        rightWeight = value;
    }
}
