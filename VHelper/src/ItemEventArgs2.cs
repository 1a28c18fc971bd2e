/*
 * Event data carrying one SimulationRecord, fixed at construction.
 */
using System;

public sealed class ItemEventArgs2 : EventArgs
{
    public ItemEventArgs2(SimulationRecord item)
    {
        Item = item;
    }

    public SimulationRecord Item { get; private set; }
}
