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
        public double tuy()
        {
            return volumesByType.Values.Sum();
        }

        public IReadOnlyDictionary<int, double> tux()
        {
            return volumesByType;
        }

        public int? tuw()
        {
            return order;
        }

        public string cij()
        {
            return startLabel;
        }

        public string cik()
        {
            return endLabel;
        }
    }
}
