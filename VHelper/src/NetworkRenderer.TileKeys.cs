/*
 * Uses the same key packing on a 64-unit grid; Rect(10, 40, 30, 10) spans x from 10 to 40 and y
 * from 40 to 50, so it yields only cell (0, 0).
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal static class NetworkRenderer
{
    private sealed class LabelOccupancy
    {
        internal static IEnumerable<long> GetCellKeys(Rect bounds)
        {
            var minX = (int)Math.Floor(bounds.Left / 64d);
            var maxX = (int)Math.Floor(bounds.Right / 64d);
            var minY = (int)Math.Floor(bounds.Top / 64d);
            var maxY = (int)Math.Floor(bounds.Bottom / 64d);

            for (var x = minX; x <= maxX; x++)
                for (var y = minY; y <= maxY; y++)
                    yield return (long)x << 32 | (uint)y;
        }
    }
}
