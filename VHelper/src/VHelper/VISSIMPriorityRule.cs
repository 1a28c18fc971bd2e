/*
 * Describes a priority rule at a position on a link. It carries lane, vehicle-class, signal and
 * conflict-marker data, with defaults of lane 1, all vehicle types and empty strings and lists.
 * The display properties build text for views from these values using culture-aware number
 * formatting and resource-string separators. Direction is shared internal helper logic that
 * normalizes letter case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    public class VISSIMPriorityRule
    {
        public string Name { get; set; } = string.Empty;
        public int LaneID { get; set; } = 1;
        public bool AllVehicleTypes { get; set; } = true;
        public List<int> VehicleClasses { get; set; } = new List<int>();
        public string SignalState { get; set; } = string.Empty;
        public string AffectDrivingDirection { get; set; } = string.Empty;
        public List<VISSIMConflictMarker> ConflictMarkers { get; set; } = new List<VISSIMConflictMarker>();

        public long ID { get; set; }
        public long LinkID { get; set; }
        public double Position { get; set; }
        public bool AllLanes { get; set; }
        public long SignalControllerID { get; set; }
        public long SignalGroupID { get; set; }

        /// <summary>
        /// With AllLanes set, LaneID is left out and one resource string follows the link ID.
        /// Otherwise a separator and the lane number follow it.
        /// </summary>
        public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture)
            + (AllLanes ? ResourceStrings.GetString(752137265) : ResourceStrings.GetString(752228610) + LaneID.ToString(CultureInfo.CurrentCulture));
        /// <summary>
        /// Sorts only the output, not the stored list. A null VehicleClasses would throw.
        /// </summary>
        public string VehicleClassesDisplay => string.Join(ResourceStrings.GetString(752226830), VehicleClasses.OrderBy(i => i));
        /// <summary>
        /// A controller ID of 0 means no signal condition and yields an empty string, whatever the
        /// group or state hold.
        /// </summary>
        public string SignalConditionDisplay => SignalControllerID == 0 ? string.Empty
            : SignalControllerID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752228610) + SignalGroupID.ToString(CultureInfo.CurrentCulture)
            + ResourceStrings.GetString(752235934) + Direction(SignalState);
        public int ConflictMarkerCount => ConflictMarkers.Count;
        public string AffectDrivingDirectionDisplay => Direction(AffectDrivingDirection);

        /// <summary>
        /// Keeps the first character as it is and lowercases the rest, so "RED" becomes "Red". Null
        /// or empty input gives an empty string.
        /// </summary>
        internal static string Direction(string direction)
        {
            return string.IsNullOrEmpty(direction) ? string.Empty : direction.Substring(0, 1) + direction.Substring(1).ToLowerInvariant();
        }
    }
}
