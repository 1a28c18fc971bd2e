/*
 * Holds one set of selection criteria as plain state: an index, an enabled flag, an identifier, an
 * optional threshold, minimum and maximum bounds, a name and a set of selected IDs. No member
 * checks or combines these values, and callers read and write them directly.
 */
using System.Collections.Generic;

internal sealed class SelectionCriteria
{
    private int index;
    private bool enabled;
    private long identifier;
    private double? threshold;
    private HashSet<long> selectedIds;
    /// <summary>
    /// Minimum and maximum start at -1 until they are set.
    /// </summary>
    private int minimum = -1;
    private int maximum = -1;

    public SelectionCriteria()
    {
        this.SetSelectedIds(new HashSet<long>());
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public int GetMinimum()
    {
        return minimum;
    }

    public void SetMinimum(int value)
    {
        minimum = value;
    }

    public int GetMaximum()
    {
        return maximum;
    }

    public void SetMaximum(int value)
    {
        maximum = value;
    }

    public long GetIdentifier()
    {
        return identifier;
    }

    public void SetIdentifier(long value)
    {
        identifier = value;
    }

    public double? GetThreshold()
    {
        return threshold;
    }

    public void SetThreshold(double? value)
    {
        threshold = value;
    }

    public string Name { get; set; }

    /// <summary>
    /// The set is created in the constructor and its setter is private, so this never returns null.
    /// Callers change the selection by editing the returned set.
    /// </summary>
    public HashSet<long> GetSelectedIds()
    {
        return selectedIds;
    }

    private void SetSelectedIds(HashSet<long> value)
    {
        selectedIds = value;
    }
}
