/*
 * Builds a fixed set of WPF pens once, as static fields. Freezing each brush and pen makes them
 * immutable, so all callers can share the same instances.
 */
using System.Windows.Media;

internal static class SignalPens
{
    private static Pen CreatePen(Color a, double b)
    {
        SolidColorBrush solidColorBrush = new SolidColorBrush(a);
        solidColorBrush.Freeze();
        Pen pen = new Pen(solidColorBrush, b);
        pen.Freeze();
        return pen;
    }

    private static Pen CreatePen(Color a, double b, double d, double e, double i)
    {
        SolidColorBrush solidColorBrush = new SolidColorBrush(a);
        solidColorBrush.Freeze();
        Pen pen = new Pen(solidColorBrush, b);
        // WPF dash lengths are multiples of pen thickness, so dividing by b turns d and e into
        // drawing units. For DashedPen, 8/0.5=16 and 24/0.5=48 give 8-unit dashes and 24-unit
        // gaps; the offset i is not divided.
        pen.DashStyle = new DashStyle(new double[]
        {
            d / b,
            e / b
        }, i);
        pen.StartLineCap = PenLineCap.Flat;
        pen.EndLineCap = PenLineCap.Flat;
        Pen pen2 = pen;
        pen2.Freeze();
        return pen2;
    }

    internal static readonly Pen BlackPen = SignalPens.CreatePen(Colors.Black, 1.0);

    internal static readonly Pen GrayPen = SignalPens.CreatePen(Color.FromArgb(128, 64, 64, 64), 0.5);

    internal static readonly Pen WhitePen = SignalPens.CreatePen(Colors.White, 1.0);

    internal static readonly Pen DashedPen = SignalPens.CreatePen(Colors.Black, 0.5, 8.0, 24.0, 0.0);

    internal static readonly Pen WideDashedPen = SignalPens.CreatePen(Colors.Black, 1.0, 8.0, 16.0, 2.0);
}
