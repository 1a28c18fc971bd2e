/*
 * Holds display data for a matrix grid. Each row carries its origin label, its cells and a total
 * that the caller sets. Each cell works out its background brush once, in the constructor, from
 * its value relative to a maximum, and summary cells get a fixed ivory background instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace VHelper {
  public sealed class DTAMatrixBrowserCell {
    public DTAMatrixBrowserCell(int matrixRow, int matrixColumn, string originZone, string destinationZone,
                                double value, double maximum, bool isSummary) {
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

    /// <summary>
    /// Non-summary cells shade linearly from WhiteSmoke (245,245,245) toward (44,142,84). For
    /// example, value 50 with maximum 100 gives ratio 0.5, and Math.Round's default
    /// midpoint-to-even rounding then gives RGB (144,194,164).
    /// </summary>
    private static Brush CreateBackground(double value, double maximum, bool isSummary) {
      double ratio;

      Brush returns;
      if (isSummary) { returns = Brushes.Ivory; } else {
        // The ratio is clamped to 0..1, so negative values get WhiteSmoke and values above the
        // maximum get the full green. A maximum of zero or less gives ratio 0.
        ratio = maximum <= 0d ? 0d : Math.Max(0d, Math.Min(1d, value / maximum));

        Color low = Colors.WhiteSmoke;
        Color high = Color.FromRgb(44, 142, 84);

        var brush = new SolidColorBrush(Color.FromRgb(
          Interpolate(low.R, high.R, ratio),
          Interpolate(low.G, high.G, ratio),
          Interpolate(low.B, high.B, ratio)));
        // Freezing makes the brush immutable, so WPF can share it across threads.
        brush.Freeze();

        returns = brush;
      }
      return returns;
    }

    private static byte Interpolate(byte start, byte end, double ratio) {
      return (byte)Math.Round(start + (end - start) * ratio);
    }
  }

  public sealed class DTAMatrixBrowserRow {
    public DTAMatrixBrowserRow(int matrixRow, string originLabel, bool isDemandRow) {
      MatrixRow = matrixRow;
      OriginLabel = originLabel;
      IsDemandRow = isDemandRow;
      Cells = new List<DTAMatrixBrowserCell>();
    }

    public int MatrixRow { get; private set; }
    public string OriginLabel { get; private set; }
    public bool IsDemandRow { get; private set; }
    public List<DTAMatrixBrowserCell> Cells { get; private set; }
    /// <summary>
    /// Sum is not computed from Cells here, so whoever builds the row must set it.
    /// </summary>
    public double Sum { get; set; }
  }
}
