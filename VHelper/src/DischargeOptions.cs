/*
 * A plain mutable holder for a discharge source, a rate, two text values and an enabled flag, read
 * and written only through get/set methods that do no checks.
 */
using VHelper;

/// <summary>
/// Holds info about a bottleneck discharge point's source.
/// </summary>
internal sealed class DischargeOptions
{
    private BottleneckDischargeSource dischargeSource;
    /// <summary>
    /// No range is enforced, so zero, negative or NaN rates are stored and returned unchanged.
    /// </summary>
    private double dischargeRate;
    private string primaryText;
    private string secondaryText;
    /// <summary>
    /// Like the other fields, starts at its type default (false, zero, null) until a setter runs.
    /// </summary>
    private bool isEnabled;

    internal BottleneckDischargeSource GetDischargeSource()
    {
        return dischargeSource;
    }

    internal void SetDischargeSource(BottleneckDischargeSource value)
    {
        dischargeSource = value;
    }

    internal double GetDischargeRate()
    {
        return dischargeRate;
    }

    internal void SetDischargeRate(double value)
    {
        dischargeRate = value;
    }

    internal string GetPrimaryText()
    {
        return primaryText;
    }

    internal void SetPrimaryText(string value)
    {
        primaryText = value;
    }

    internal string GetSecondaryText()
    {
        return secondaryText;
    }

    internal void SetSecondaryText(string value)
    {
        secondaryText = value;
    }

    internal bool IsEnabled()
    {
        return isEnabled;
    }

    internal void SetEnabled(bool value)
    {
        isEnabled = value;
    }
}
