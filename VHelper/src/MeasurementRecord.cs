/// <summary>
/// Holds a label, a list of long IDs and three optional numeric values for one measurement row, all
/// read and written through plain accessors with no checks.
/// </summary>
internal sealed class MeasurementRecord
{
    private string label;

    /// <summary>
    /// GetIds returns the live list, so a caller's edits show in this record. SetIds swaps in
    /// another list.
    /// </summary>
    private System.Collections.Generic.List<long> ids = new System.Collections.Generic.List<long>();

    /// <summary>
    /// The three values are nullable, so an unset value stays distinct from a measured zero.
    /// </summary>
    private double? primaryValue;

    private double? secondaryValue;

    private double? tertiaryValue;

    public MeasurementRecord()
    {
    }

    internal string GetLabel()
    {
        return label;
    }

    internal void SetLabel(string value)
    {
        label = value;
    }

    internal System.Collections.Generic.List<long> GetIds()
    {
        return ids;
    }

    internal void SetIds(System.Collections.Generic.List<long> value)
    {
        ids = value;
    }

    internal double? GetPrimaryValue()
    {
        return primaryValue;
    }

    internal void SetPrimaryValue(double? value)
    {
        primaryValue = value;
    }

    internal double? GetSecondaryValue()
    {
        return secondaryValue;
    }

    internal void SetSecondaryValue(double? value)
    {
        secondaryValue = value;
    }

    internal double? GetTertiaryValue()
    {
        return tertiaryValue;
    }

    internal void SetTertiaryValue(double? value)
    {
        tertiaryValue = value;
    }
}
