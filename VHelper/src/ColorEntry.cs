/// <summary>
/// Wraps one legend colour for display: Create reads the LegendEntry's colour once and fills a
/// brush, a text form of that colour and the entry's share from it. The other members are plain
/// get/set storage with no checks, so an instance built with the parameterless constructor has a
/// null brush and text and a zero number and share until they are set.
/// </summary>
public sealed class ColorEntry
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int number;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Windows.Media.SolidColorBrush colorBrush;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string colorText;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double share;

    public ColorEntry()
    {

    }

    public int Number
    {
        get
        {
            return this.number;
        }
        set
        {
            this.number = value;
        }
    }

    public System.Windows.Media.SolidColorBrush ColorBrush
    {
        get
        {
            return this.colorBrush;
        }
        set
        {
            this.colorBrush = value;
        }
    }

    public string ColorText
    {
        get
        {
            return this.colorText;
        }
        set
        {
            this.colorText = value;
        }
    }

    public double Share
    {
        get
        {
            return this.share;
        }
        set
        {
            this.share = value;
        }
    }

    public static ColorEntry Create(int number, LegendEntry entry)
    {
        System.Windows.Media.Color color = entry.GetColor();
        ColorEntry result = new ColorEntry();
        result.Number = number;
        result.ColorBrush = new System.Windows.Media.SolidColorBrush(color);
        // The channels go to the format in the order alpha, red, green, blue, all from the one
        // Color read above, so the text always matches the brush.
        result.ColorText = string.Format(RuntimeGuard.Lookup(1924629994), color.A, color.R, color.G, color.B);
        result.Share = entry.Share;
        return result;
    }
}
