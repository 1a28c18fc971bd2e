/*
 * Computes a bounding rectangle over a point list once and caches it.
 */
using System.Collections.Generic;
using System.Windows;

internal sealed class PathBounds
{
	internal IList<Point> Points;

	internal double Tolerance;

	internal bool IsClosed;

	private Rect? rect;

	internal Rect GetBounds()
	{
		// The rectangle is built only on the first call. A null or empty list gives Rect.Empty.
		if (!rect.HasValue)
		{
			Rect value = Rect.Empty;
			if (Points != null)
			{
				foreach (Point item in Points)
				{
					value.Union(item);
				}
			}
			rect = value;
		}
		return rect.Value;
	}
}
