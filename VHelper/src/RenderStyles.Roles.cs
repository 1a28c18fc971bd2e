/*
 * More pens the visual builder asks for by their drawing role. Like the ones in
 * RenderStyles.Builder.cs, each hands out a pen for its role: a lane area
 * is filled with the lane pen NetworkPalette.GetLanePen gives (black); a link whose vehicles are
 * hidden gets the drawing styles' hidden pen, which draws nothing.
 */
using System.Windows.Media;

internal sealed partial class RenderStyles
{
    public Pen GetLaneFillPen()
    {
        return blackPen;
    }

    public Pen GetHiddenPen()
    {
        return Views.DrawingStyles.HiddenPen;
    }
}
