/*
 * Groups what a chart series is drawn with: its data, a pen selector keyed by display settings and
 * conflict type, visibility, settings, style and a legend model. Line width defaults to 1 and
 * opacity to 0.5.
 */
using System;
using System.Windows.Media;

internal sealed class ChartRenderOptions
{
    public ChartData chartData;
    public Func<DisplaySettings, ConflictDisplayType, Pen> colorSelector;
    public bool isVisible;
    public ChartSettings settings;
    public ChartStyle style;
    private LegendItem model;
    public double lineWidth = 1;
    public double opacity = 0.5;

    public LegendItem GetModel()
    {
        return model;
    }

    internal void SetModel(LegendItem value)
    {
        model = value;
    }
}
