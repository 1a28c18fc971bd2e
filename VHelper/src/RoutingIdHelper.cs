/*
 * Picks ids for new elements that avoid existing ids and ids the change cache records as removed.
 */
using Clipper2Lib;
using OsmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// Helpers for finding unused ids
/// </summary>
internal static class RoutingIdHelper {
    /// <summary>
    /// Existing {3, 7} with removed {9} gives 10; no ids at all gives 0 + 1 = 1.
    /// </summary>
    internal static long NextIdAfterMax(IEnumerable<long> existingIds, ChangeTrackingCache cache) => (existingIds.Concat(cache?.GetRemovedKeys() ?? Enumerable.Empty<long>()).DefaultIfEmpty(0).Max()) + 1;

    /// <summary>
    /// Scans upward from start one id at a time and returns start itself if it is free; a null
    /// cache or reserved set is skipped.
    /// </summary>
    internal static long FindNextId(Func<long, bool> isTaken, ChangeTrackingCache cache, long start, ICollection<long> reserved) {
        long i = start;
        while (isTaken(i) || (cache != null && cache.IsRemoved(i)) || (reserved != null && reserved.Contains(i))) {
            i++;
        }
        return i;
    }
}
