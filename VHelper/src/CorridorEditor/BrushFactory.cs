/*
 * Makes the drawing brushes of a loaded network. InitializeBrushes gives each display type a fill
 * brush from its fill colour and an outline pen of that brush at the base drawing line width,
 * where the reader left none, and freezes both so that they can be used from any thread.
 */
using System.Windows.Media;
using VHelper;
using VHelper.Properties;

namespace CorridorEditor
{
    internal static partial class BrushFactory
    {
        internal static void InitializeBrushes(VISSIMNetwork network)
        {
            foreach (DisplayStyle style in network.DisplayTypes.Values)
            {
                Brush fillBrush = style.GetFillBrush();
                if (fillBrush == null)
                {
                    fillBrush = new SolidColorBrush(style.GetFillColor());
                }
                if (!fillBrush.IsFrozen)
                {
                    fillBrush.Freeze();
                }
                style.SetFillBrush(fillBrush);

                Pen outlinePen = style.GetOutlinePen();
                if (outlinePen == null)
                {
                    outlinePen = new Pen(fillBrush, Settings.Default.BaseDrawingLineWidth);
                }
                if (!outlinePen.IsFrozen)
                {
                    outlinePen.Freeze();
                }
                style.SetOutlinePen(outlinePen);
            }
        }
    }
}
