/*
 * Holds one conflict marker: its link, lane and position, the vehicle classes it affects, and its
 * gap, clearance and speed settings. Three read-only properties format these values for display.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper
{
    public class VISSIMConflictMarker : ILaneReference, ILinkPosition
    {
        public int LaneID { get; set; } = 1;
        public bool AllVehicleTypes { get; set; } = true;
        public List<int> VehicleClasses { get; set; } = new List<int>();
        public string EffectDrivingDirection { get; set; } = string.Empty;
        public long PriorityRuleID { get; set; }
        public long LinkID { get; set; }
        public double Position { get; set; }
        public bool AllLanes { get; set; }
        public double MinGapTime { get; set; }
        public double MinClearance { get; set; }
        public double MaxSpeed { get; set; }
        public bool LookBeyondRedSignal { get; set; }
        /// <summary>
        /// Uses the current culture. Link 12 with lane 2 gives "12.2", and with AllLanes set it
        /// gives just "12".
        /// </summary>
        public string LaneDisplay => this.LinkID.ToString(CultureInfo.CurrentCulture) + (this.AllLanes ? "" : "." + this.LaneID.ToString(CultureInfo.CurrentCulture));

        /// <summary>
        /// The IDs are sorted ascending before joining, so classes 30 and 10 show as "10, 30".
        /// </summary>
        public string VehicleClassesDisplay => string.Join(", ", this.VehicleClasses.OrderBy(id => id));

        public string EffectDrivingDirectionDisplay => VHelper.VISSIMPriorityRule.Direction(this.EffectDrivingDirection);
    }
}
