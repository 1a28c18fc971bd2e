/*
 * The evaluation and browser row types that stood beside the visual builder's tools in
 * Methods.VisualTools.cs (moved unchanged; the builder's part waits for the rest of the builder).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    /// <summary>
    /// Name and ID pair for a zone, stored in backing fields hidden from the debugger.
    /// </summary>
    public class VISSIMZone
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;
        public string Name { get => name; set => name = value; }
        public int ID { get => id; set => id = value; }
    }
    /// <summary>
    /// One network performance result row, keyed by time interval and object ID and carrying latent
    /// delay and demand values.
    /// </summary>
    public class VehNetPerformanceEval
    {
        public string ARG_TIMEINTERVAL { get; set; }
        public string OBJECT_ID { get; set; }
        public double DELAYLATENT { get; set; }
        public double DEMANDLATENT { get; set; }
        public double DEMANDLATENTBASE { get; set; }
    }

    public class VehNetPerformanceEvalVehClass
    {
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        /// <summary>
        /// The averages are nullable, so a missing average stays distinct from a real 0, while the
        /// totals and counts always hold a number.
        /// </summary>
        public double? DELAYAVG { get; set; }
        public double? STOPSAVG { get; set; }
        public double? SPEEDAVG { get; set; }
        public double? DELAYSTOPAVG { get; set; }
        public double DISTTOT { get; set; }
        public double TRAVTMTOT { get; set; }
        public double DELAYTOT { get; set; }
        public long STOPSTOT { get; set; }
        public double DELAYSTOPTOT { get; set; }
        public long VEHACT { get; set; }
        public long VEHARR { get; set; }
    }

    public class VehicleDetector
    {
        public List<int> CalledSGs { get; set; }
        public List<int> ExtendedSGs { get; set; }
        public int ID { get; set; }
    }

    public sealed class VehicleInputBrowserGroup
    {
        public string ID { get; set; }
        public long Number { get; set; }
        public int SortNumber { get; set; }
        public string Name { get; set; }
        public long LinkID { get; set; }
        public string LinkDisplay { get; set; }
        public VehicleInput RepresentativeInput { get; set; }
        public IList<VehicleInputIntervalBrowserRow> Intervals { get; set; }
    }

    public sealed class VehicleTypeRow : UsageRowBase
    {
        public int UsedBy { get; set; }
        public string Usage { get; set; }
        public int Number { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Model2D3DDistribution { get; set; }
        public string ColorDistribution { get; set; }
        public string OccupancyDistribution { get; set; }
        public int Capacity { get; set; }

        /// <summary>
        /// Copies the vehicle type's scalar fields and resolves its three distribution IDs into
        /// display text using the network's dictionaries.
        /// </summary>
        public static VehicleTypeRow FromVehicleType(int number, VISSIMVehicleType vehicleType, VISSIMNetwork network)
        {
            return new VehicleTypeRow
            {
                Number = number,
                ID = vehicleType.ID,
                Name = vehicleType.Name,
                Category = vehicleType.Category,
                Model2D3DDistribution = FormatReference(vehicleType.Model2D3DDistributionID, network.Model2D3DDistributions, x => x.Name),
                ColorDistribution = FormatReference(vehicleType.ColorDistributionID, network.ColorDistributions, x => x.Name),
                OccupancyDistribution = FormatReference(vehicleType.OccupancyDistributionID, network.OccupancyDistributions, x => x.Name),
                Capacity = vehicleType.Capacity
            };
        }

        /// <summary>
        /// No ID gives an empty string, and an ID missing from items gives just the number. A found
        /// item with a non-blank name gives "id::name", so 3 and "Red" make "3::Red"; a blank name
        /// falls back to the number.
        /// </summary>
        private static string FormatReference<T>(int? id, IDictionary<int, T> items, Func<T, string> nameOf)
        {
            if (!id.HasValue) return string.Empty;
            if (!items.TryGetValue(id.Value, out var item)) return id.Value.ToString();
            var name = nameOf(item);
            return !string.IsNullOrWhiteSpace(name) ? string.Format("{0}::{1}", id.Value, name) : id.Value.ToString();
        }
    }

}
