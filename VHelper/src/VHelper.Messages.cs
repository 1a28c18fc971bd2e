/// <summary>
/// Holds the drawing style of one text label: line width and fill brush are fixed at construction,
/// while alignment, typeface, wrapping, visibility, outline brush and line spacing can be changed
/// through setters. A new style is left-aligned, uses TextFormatting.PrimaryTypeface and a line
/// spacing of 2.5, and starts unwrapped, hidden and with no outline brush until the setters change
/// them.
/// </summary>
internal sealed class TextLabelStyle
{
    private readonly double lineWidth;
    private readonly System.Windows.Media.Brush fillBrush;
    private System.Windows.TextAlignment textAlignment;
    private System.Windows.Media.Typeface typeface;
    private bool wrapped;
    private bool visible;
    private System.Windows.Media.Brush outlineBrush;
    private double lineSpacing;

    /// <summary>
    /// The brush reference is kept exactly as given, so later changes to an unfrozen WPF brush show
    /// up in this style too.
    /// </summary>
    internal TextLabelStyle(double width, System.Windows.Media.Brush brush)
    {
        this.lineWidth = width;
        this.fillBrush = brush;
        this.textAlignment = System.Windows.TextAlignment.Left;
        this.typeface = TextFormatting.PrimaryTypeface;
        this.lineSpacing = 2.5;
    }

    internal double GetLineWidth()
    {
        return this.lineWidth;
    }

    internal System.Windows.Media.Brush GetFillBrush()
    {
        return this.fillBrush;
    }

    internal System.Windows.TextAlignment GetTextAlignment()
    {
        return this.textAlignment;
    }

    internal void SetTextAlignment(System.Windows.TextAlignment value)
    {
        this.textAlignment = value;
    }

    internal System.Windows.Media.Typeface GetTypeface()
    {
        return this.typeface;
    }

    internal void SetTypeface(System.Windows.Media.Typeface value)
    {
        this.typeface = value;
    }

    internal bool IsWrapped()
    {
        return this.wrapped;
    }

    internal void SetWrapped(bool value)
    {
        this.wrapped = value;
    }

    internal bool IsVisible()
    {
        return this.visible;
    }

    internal void SetVisible(bool value)
    {
        this.visible = value;
    }

    internal System.Windows.Media.Brush GetOutlineBrush()
    {
        return this.outlineBrush;
    }

    internal void SetOutlineBrush(System.Windows.Media.Brush value)
    {
        this.outlineBrush = value;
    }

    internal double GetLineSpacing()
    {
        return this.lineSpacing;
    }

    internal void SetLineSpacing(double value)
    {
        this.lineSpacing = value;
    }
}
