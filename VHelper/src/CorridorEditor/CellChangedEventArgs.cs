/*
 * Event data of an edited demand matrix cell: its origin and destination zone, the new value and
 * whether the cell is locked; all fixed at construction.
 */
using System;

namespace CorridorEditor
{
    public sealed class CellChangedEventArgs : EventArgs
    {
        public CellChangedEventArgs(string originZone, string destinationZone, double value, bool isLocked)
        {
            OriginZone = originZone;
            DestinationZone = destinationZone;
            Value = value;
            IsLocked = isLocked;
        }

        public string OriginZone { get; }

        public string DestinationZone { get; }

        public double Value { get; }

        public bool IsLocked { get; }
    }
}
