/*
 * Maps a value in a min to max range to a line style whose colour blends from blue to red, and
 * whose scale grows linearly with the same clamped ratio.
 */
using System;
using System.Windows.Media;

internal sealed class ColorInterpolator
{
	private readonly StyleOptions options;

	public ColorInterpolator(StyleOptions options)
	{
		this.options = options ?? new StyleOptions();
	}

	public LineStyle CreateColorRange(double value, double min, double max)
	{
		double conflictRatio = GetRatio(value, min, max);
		Color low = Color.FromArgb(options.GetMinAlpha(), 68, 120, 194);
		Color high = Color.FromArgb(options.GetMaxAlpha(), 215, 48, 39);
		return new LineStyle(Lerp(low, high, conflictRatio), GetScale(conflictRatio));
	}

	private double GetScale(double ratio)
	{
		// The lower scale is at least 0.5 and the upper is never below it; min 0.2, max 3 and
		// ratio 0.5 give 0.5 + 2.5 × 0.5 = 1.75.
		double val = Math.Max(0.5, options.GetMinScale());
		double val2 = Math.Max(val, options.GetMaxScale());
		return val + (val2 - val) * ratio;
	}

	private static double GetRatio(double value, double min, double max)
	{
		// An empty or inverted range counts as the top, so min = max gives full red.
		if (max <= min)
		{
			return 1.0;
		}
		return Math.Max(0.0, Math.Min(1.0, (value - min) / (max - min)));
	}

	private static Color Lerp(Color from, Color to, double ratio)
	{
		return Color.FromArgb(Lerp(from.A, to.A, ratio), Lerp(from.R, to.R, ratio), Lerp(from.G, to.G, ratio), Lerp(from.B, to.B, ratio));
	}

	private static byte Lerp(byte from, byte to, double ratio)
	{
		return (byte)Math.Round(from + (to - from) * ratio);
	}
}
