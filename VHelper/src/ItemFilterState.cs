/*
 * Keeps the segment list and filter mode for one filtered view. The list is shared by reference,
 * and IsDefaultMode holds only while the mode equals FilterMode.None.
 */
using System.Collections.Generic;

internal sealed class ItemFilterState
{
    private FilterMode mode;

    private List<Segment> items = new List<Segment>();

    internal List<Segment> GetItems()
    {
        return items;
    }

    internal void SetItems(List<Segment> value)
    {
        items = value;
    }

    internal FilterMode GetMode()
    {
        return mode;
    }

    internal void SetMode(FilterMode value)
    {
        mode = value;
    }

    internal bool IsDefaultMode()
    {
        return GetMode() == FilterMode.None;
    }
}
