/*
 * Pairs an entry collection with a case-insensitive sorted key set and clears both together.
 */
using System;
using System.Collections.Generic;

public sealed class NamedItemStore
{
    private readonly BodCollection entries = new BodCollection();
    /// <summary>
    /// OrdinalIgnoreCase makes keys that differ only in letter case count as one key.
    /// </summary>
    private readonly SortedSet<string> sortedKeys = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

    public BodCollection GetEntries()
    {
        return entries;
    }

    public SortedSet<string> GetSortedKeys()
    {
        return sortedKeys;
    }

    /// <summary>
    /// Clearing both collections together keeps the entries and the keys in step.
    /// </summary>
    public void ClearAll()
    {
        GetEntries().Clear();
        GetSortedKeys().Clear();
    }
}
