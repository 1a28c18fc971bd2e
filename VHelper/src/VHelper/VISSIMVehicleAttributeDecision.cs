/*
 * Represents a vehicle attribute decision at a position on a lane of a link, active between
 * FromTime and ToTime, and applied to all vehicle types or to a list of classes. Backing fields
 * start as empty strings and an empty list, so the display getters do not meet null unless a
 * caller assigns it. Explicit interface members expose the ID, name, link, position and lane to
 * shared code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    public class VISSIMVehicleAttributeDecision : INumberedItem, ILaneReference, ILinkPosition
    {
        private string name = string.Empty;
        private List<int> vehicleClasses = new List<int>();
        private string filter = string.Empty;
        private string targetAttribute = string.Empty;
        private string valueAssignType = string.Empty;
        private string attributeComputation = string.Empty;
        private int laneID = 1;

        public string Name { get => name; set => name = value; }
        public bool AllVehicleTypes { get; set; } = true;
        public List<int> VehicleClasses { get => vehicleClasses; set => vehicleClasses = value; }
        public string Filter { get => filter; set => filter = value; }
        public string TargetAttribute { get => targetAttribute; set => targetAttribute = value; }
        public string ValueAssignType { get => valueAssignType; set => valueAssignType = value; }
        public string AttributeComputation { get => attributeComputation; set => attributeComputation = value; }
        public int LaneID { get => laneID; set => laneID = value; }
        public long ID { get; set; }
        public double FromTime { get; set; }
        public double ToTime { get; set; }
        public long Distribution { get; set; }
        public long LinkID { get; set; }
        public double Position { get; set; }

        public string LaneDisplay =>
            LinkID.ToString(CultureInfo.CurrentCulture) + " " + LaneID.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Sorts only the output and not the list itself, so {30, 10, 20} shows "10, 20, 30". A
        /// null list would throw here.
        /// </summary>
        public string VehicleClassesDisplay
        {
            get
            {
                return string.Join(", ", VehicleClasses.OrderBy(c => c));
            }
        }

        /// <summary>
        /// 0 is shown as blank.
        /// </summary>
        public string DistributionDisplay =>
            Distribution == 0 ? string.Empty : Distribution.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Times that LaneSegment.IsInfiniteTime accepts show "Unlimited". Other times show at most
        /// one decimal, so 3600 gives "3600" and 12.34 gives "12.3".
        /// </summary>
        public string ToTimeDisplay =>
            global::LaneSegment.IsInfiniteTime(ToTime) ? "Unlimited" : ToTime.ToString("0.#", CultureInfo.CurrentCulture);

        /// <summary>
        /// Keeps the first character and lowercases the rest, so "FIXED" becomes "Fixed". A null or
        /// empty value gives an empty string.
        /// </summary>
        public string ValueAssignTypeDisplay =>
            string.IsNullOrEmpty(ValueAssignType) ? string.Empty : ValueAssignType.Substring(0, 1) + ValueAssignType.Substring(1).ToLowerInvariant();

        long INumberedItem.Number => ID;
        string INumberedItem.Name => Name;
        long ILinkPosition.LinkID { get => LinkID; set => LinkID = value; }
        double ILinkPosition.Position { get => Position; set => Position = value; }
        int ILaneReference.LaneID { get => LaneID; set => LaneID = value; }
    }
}
