/*
 * Cell and row models for a demand matrix grid. Each cell keeps its matrix position, zone pair and
 * value, plus a frozen background brush shaded from WhiteSmoke toward green in proportion to the
 * value over the maximum. Summary cells always get ivory instead. Rows collect their cells and
 * carry a Sum that callers set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public sealed class DTAMatrixBrowserCell
    {
        public DTAMatrixBrowserCell(int matrixRow, int matrixColumn, string originZone,
            string destinationZone, double value, double maximum, bool isSummary)
        {
            MatrixRow = matrixRow;
            MatrixColumn = matrixColumn;
            OriginZone = originZone;
            DestinationZone = destinationZone;
            Value = value;
            Background = CreateBackground(value, maximum, isSummary);
        }

        public int MatrixRow { get; private set; }
        public int MatrixColumn { get; private set; }
        public string OriginZone { get; private set; }
        public string DestinationZone { get; private set; }
        public double Value { get; private set; }
        public Brush Background { get; private set; }

        private static Brush CreateBackground(double value, double maximum, bool isSummary)
        {
            if (isSummary)
                return Brushes.Ivory;
            // The ratio is clamped to 0..1, and a non-positive maximum gives 0. Negative values
            // and a zero maximum therefore fall back to the low color.
            double ratio = maximum <= 0 ? 0 : System.Math.Max(0, System.Math.Min(1, value / maximum));
            Color low = Colors.WhiteSmoke;
            Color high = Color.FromRgb(0x2c, 0x8e, 0x54);
            var color = Color.FromRgb(Interpolate(low.R, high.R, ratio), Interpolate(low.G, high.G, ratio), Interpolate(low.B, high.B, ratio));
            var brush = new SolidColorBrush(color);
            // Freezing makes the brush immutable, which lets WPF share it across threads.
            brush.Freeze();
            return brush;
        }

        private static byte Interpolate(byte start, byte end, double ratio)
        {
            // Per-channel linear blend. For red at ratio 0.5 from 245 to 44, the value is 144.5,
            // which Math.Round takes to 144.
            return (byte)System.Math.Round(start + ((end - start) * ratio));
        }
    }

    public sealed class DTAMatrixBrowserRow
    {
        public DTAMatrixBrowserRow(int matrixRow, string originLabel, bool isDemandRow)
        {
            MatrixRow = matrixRow;
            OriginLabel = originLabel;
            IsDemandRow = isDemandRow;
            Cells = new List<DTAMatrixBrowserCell>();
        }

        public int MatrixRow { get; private set; }
        public string OriginLabel { get; private set; }
        public bool IsDemandRow { get; private set; }
        public List<DTAMatrixBrowserCell> Cells { get; private set; }
        public double Sum { get; set; }
    }
}
