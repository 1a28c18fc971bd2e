/// <summary>
/// Holds one report row: an integer id, a name, a label and three double values, with no logic
/// beyond storing them.
/// </summary>
public sealed class ReportEntry
{
    private int id;
    private string name;
    private string label;
    private double firstValue;
    private double secondValue;
    private double thirdValue;

    public int ID
    {
        get { return id; }
        set { id = value; }
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    /// <summary>
    /// Only ID and Name are properties; the label and the three values use get and set methods,
    /// which a WPF binding cannot reach by property path.
    /// </summary>
    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public double GetFirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(double value)
    {
        firstValue = value;
    }

    public double GetSecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(double value)
    {
        secondValue = value;
    }

    public double GetThirdValue()
    {
        return thirdValue;
    }

    public void SetThirdValue(double value)
    {
        thirdValue = value;
    }
}
