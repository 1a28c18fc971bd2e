/*
 * Pairs a WPF Color with a double offset. Both are set only by the constructor, because the
 * setters are private.
 */
using System.Windows.Media;

internal sealed class ColorStop
{
    private Color color;
    private double offset;

    /// <summary>
    /// Stores both arguments unchanged, with no range check on the offset.
    /// </summary>
    public ColorStop(Color thresholdHighlightColor, double thresholdValue)
    {
        SetColor(thresholdHighlightColor);
        SetOffset(thresholdValue);
    }

    public Color GetColor()
    {
        return color;
    }

    private void SetColor(Color value)
    {
        color = value;
    }

    public double GetOffset()
    {
        return offset;
    }

    private void SetOffset(double value)
    {
        offset = value;
    }
}
