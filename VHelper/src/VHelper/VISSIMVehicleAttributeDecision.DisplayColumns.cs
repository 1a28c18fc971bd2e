/*
 * Holds one vehicle attribute assignment row and formats its values for display columns. Numbers
 * use the current culture. Vehicle classes are sorted ascending and joined with a resource
 * separator. A zero distribution shows as empty. The end time shows a resource text when
 * ReducedSpeedArea2.mcs accepts it, and otherwise a resource format string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    /// <summary>
    /// Row value model for Vehicle Attribute Assignment.
    /// </summary>
    public class VISSIMVehicleAttributeDecision
    {
        public string Name { get; set; } = string.Empty;
        public bool AllVehicleTypes { get; set; } = true;
        /// <summary>
        /// Starts empty rather than null, so VehicleClassesDisplay yields an empty string for a new
        /// row.
        /// </summary>
        public List<int> VehicleClasses { get; set; } = new List<int>();
        public string Filter { get; set; } = string.Empty;
        public string TargetAttribute { get; set; } = string.Empty;
        public string ValueAssignType { get; set; } = string.Empty;
        public string AttributeComputation { get; set; } = string.Empty;
        public int LaneID { get; set; } = 1;

        public long ID { get; set; }
        public double FromTime { get; set; }
        public double ToTime { get; set; }
        public long Distribution { get; set; }
        public long LinkID { get; set; }
        public double Position { get; set; }

        public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752228610) + LaneID.ToString(CultureInfo.CurrentCulture);
        /// <summary>
        /// OrderBy sorts a copy for display, so the stored list keeps its order; for example, 7, 2,
        /// 5 shows as 2, 5, 7 around the separator.
        /// </summary>
        public string VehicleClassesDisplay => string.Join(ResourceStrings.GetString(752226830), VehicleClasses.OrderBy(i => i));
        public string DistributionDisplay => Distribution == 0 ? string.Empty : Distribution.ToString(CultureInfo.CurrentCulture);
        public string ToTimeDisplay => ReducedSpeedArea2.mcs(ToTime) ? ResourceStrings.GetString(752134273) : ToTime.ToString(ResourceStrings.GetString(752250264), CultureInfo.CurrentCulture);
        /// <summary>
        /// Keeps the first character as stored and lowercases the rest, so "FORMULA" shows as
        /// "Formula"; null or empty gives an empty string.
        /// </summary>
        public string ValueAssignTypeDisplay => string.IsNullOrEmpty(ValueAssignType) ? string.Empty
            : ValueAssignType.Substring(0, 1) + ValueAssignType.Substring(1).ToLowerInvariant();
    }
}
