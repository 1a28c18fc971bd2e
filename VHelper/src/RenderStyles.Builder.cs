/*
 * The pens and brushes the visual builder asks for by their drawing role. Each hands out one of
 * the objects this instance built in its constructor: connectors and links draw with the same
 * pens NetworkPalette gives NetworkRenderer for them (GetConnectorPen, GetCenterLinePen), and the
 * label brushes are the ones made from the key's link and connector label colours.
 */
using System.Windows.Media;

internal sealed partial class RenderStyles
{
    public Pen GetConnectorPen()
    {
        return namedPenB;
    }

    public Pen GetLinkPen()
    {
        return darkBluePen;
    }

    public SolidColorBrush GetLinkLabelBrush()
    {
        return septenaryBrush;
    }

    public SolidColorBrush GetConnectorLabelBrush()
    {
        return octonaryBrush;
    }

    public SolidColorBrush GetDefaultLabelBrush()
    {
        return labelBrush;
    }
}
