/*
 * Holds a colour and a stroke width for drawing a line. Both are fixed at construction, because
 * their setters are private.
 */
using System.Windows.Media;

internal sealed class LineStyle
{
    private Color _lineColor;
    private double _lineWidth;

    public LineStyle(Color lineColor, double lineWidth)
    {
        SetLineColor(lineColor);
        SetLineWidth(lineWidth);
    }

    public Color GetLineColor()
    {
        return _lineColor;
    }

    private void SetLineColor(Color lineColor)
    {
        _lineColor = lineColor;
    }

    public double GetLineWidth()
    {
        return _lineWidth;
    }

    private void SetLineWidth(double lineWidth)
    {
        _lineWidth = lineWidth;
    }
}
