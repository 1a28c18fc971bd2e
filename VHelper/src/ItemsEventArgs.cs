/*
 * Event data carrying the SimulationRecords selected in a grid, fixed at construction.
 */
using System;
using System.Collections.Generic;

public sealed class ItemsEventArgs : EventArgs
{
    private readonly List<SimulationRecord> items;

    public ItemsEventArgs(List<SimulationRecord> items)
    {
        this.items = items;
    }

    public List<SimulationRecord> GetItems()
    {
        return items;
    }
}
