/*
 * Mutable report row holding a code, category, unit and description as strings plus a numeric
 * amount. Each value is read through a parameterless method and set through a same-named overload,
 * with no validation.
 */
using System.Diagnostics;

public sealed partial class ReportRow
{
    /// <summary>
    /// The string fields start as null and amount starts at 0, so an unset row reads back null text
    /// and zero.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string code;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string category;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string unit;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string description;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double amount;

    public string Code()
    {
        return code;
    }

    public void Code(string value)
    {
        code = value;
    }

    public string Category()
    {
        return category;
    }

    public void Category(string value)
    {
        category = value;
    }

    public string Unit()
    {
        return unit;
    }

    public void Unit(string value)
    {
        unit = value;
    }

    public string Description()
    {
        return description;
    }

    public void Description(string value)
    {
        description = value;
    }

    public double Amount()
    {
        return amount;
    }

    public void Amount(double value)
    {
        amount = value;
    }
}
