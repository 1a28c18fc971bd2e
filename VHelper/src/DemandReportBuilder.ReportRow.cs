/*
 * The accessors the volume details window reads from a demand report row: its total over the vehicle
 * types, the volumes by vehicle type, its order along the segment and the labels of its start and end.
 */
using System.Collections.Generic;
using System.Linq;

internal static partial class DemandReportBuilder
{
    internal sealed partial class ReportRow
    {
        public double GetTotal()
        {
            return volumesByType.Values.Sum();
        }

        public IReadOnlyDictionary<int, double> GetVolumesByType()
        {
            return volumesByType;
        }

        public int? GetOrder()
        {
            return order;
        }

        public string GetStartLabel()
        {
            return startLabel;
        }

        public string GetEndLabel()
        {
            return endLabel;
        }
    }
}
