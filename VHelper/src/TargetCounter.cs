/*
 * Holds a labelled counter with a sequence number, an inverted flag, a count and an offset, and
 * derives a target value and a display name from them.
 */
using System.Globalization;

internal sealed class TargetCounter
{
    private string label;
    private long sequence;
    private bool inverted;
    private double count;
    private double offset;

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public long GetSequence()
    {
        return sequence;
    }

    public void SetSequence(long value)
    {
        sequence = value;
    }

    public bool IsInverted()
    {
        return inverted;
    }

    public void SetInverted(bool value)
    {
        inverted = value;
    }

    public double Count
    {
        get { return count; }
        set { count = value; }
    }

    public double GetOffset()
    {
        return offset;
    }

    public void SetOffset(double value)
    {
        offset = value;
    }

    /// <summary>
    /// For example, a Count of 12 with an offset of 2 gives a Target of 10; an offset larger than
    /// the count gives a negative target.
    /// </summary>
    public double Target
    {
        get { return Count - GetOffset(); }
    }

    public string Name
    {
        get
        {
            // The inverted flag picks one of two prefixes, followed by the sequence written in
            // invariant-culture digits, a separator and the label. A null label adds nothing to
            // the name.
            return (IsInverted() ? RuntimeGuard.Lookup(1924635058) : RuntimeGuard.Lookup(1924634702))
                + GetSequence().ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924530603)
                + GetLabel();
        }
    }
}
