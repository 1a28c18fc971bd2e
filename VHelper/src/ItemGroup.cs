/*
 * Names a list of QueueCounterRecord items and gives null-tolerant access to its ends. The
 * constructor installs an empty list, but SetItems may store null, so HasItems checks for both
 * null and a zero count. The first and last getters return null instead of throwing when there are
 * no items.
 */
using System.Collections.Generic;

public sealed class ItemGroup
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<QueueCounterRecord> items;

    public ItemGroup()
    {
        SetItems(new List<QueueCounterRecord>());
    }

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string value)
    {
        this.name = value;
    }

    public List<QueueCounterRecord> GetItems()
    {
        return this.items;
    }

    public void SetItems(List<QueueCounterRecord> value)
    {
        this.items = value;
    }

    public bool HasItems()
    {
        return GetItems() != null && GetItems().Count > 0;
    }

    public QueueCounterRecord GetFirstItem()
    {
        return (HasItems() ? GetItems()[0] : null);
    }

    public QueueCounterRecord GetLastItem()
    {
        // With a single item, the first and last records are the same.
        return (HasItems() ? GetItems()[GetItems().Count - 1] : null);
    }
}
