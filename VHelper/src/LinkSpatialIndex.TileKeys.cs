/*
 * Lists keys of every 32-unit cell a rectangle touches, with x in the high 32 bits and y cast to
 * uint so a negative y cannot overwrite x; because floor is used, a Right of 64 reaches cell 2.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal sealed partial class LinkSpatialIndex
{
    internal static IEnumerable<long> GetTileKeys(Rect bounds)
    {
        var minX = (int)Math.Floor(bounds.Left / 32d);
        var maxX = (int)Math.Floor(bounds.Right / 32d);
        var minY = (int)Math.Floor(bounds.Top / 32d);
        var maxY = (int)Math.Floor(bounds.Bottom / 32d);

        for (var x = minX; x <= maxX; x++)
            for (var y = minY; y <= maxY; y++)
                yield return (long)x << 32 | (uint)y;
    }
}
