/*
 * More pens the visual builder asks for by their drawing role. Like the ones in
 * RenderStyles.Builder.cs, each hands out a pen this instance built in its constructor: a lane area
 * is filled with the lane pen NetworkPalette.GetLanePen gives (black), a link whose vehicles are
 * hidden is drawn red, and evaluation text gets a white outline so it reads over the lanes.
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
        return redPen;
    }

    public Pen GetEvaluationTextBackgroundPen()
    {
        return whitePen;
    }
}
