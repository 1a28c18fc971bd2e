/*
 * Data collection point placed at a distance on one lane of a link; measurements list the points
 * they read by ID. Points sort by link, lane, distance and then ID.
 */
using System;

namespace VHelper
{
    public partial class VISSIMDataCollectionPoint : IComparable<VISSIMDataCollectionPoint>, INumberedItem
    {
        long INumberedItem.Number => ID;
        public long ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public long LinkID { get; set; }
        public int LaneID { get; set; } = 1;
        public double PositionDistance { get; set; }

        public double Distance
        {
            get => PositionDistance;
            set => PositionDistance = value;
        }


        public int CompareTo(VISSIMDataCollectionPoint other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = LinkID.CompareTo(other.LinkID);
            if (result == 0)
            {
                result = LaneID.CompareTo(other.LaneID);
            }
            if (result == 0)
            {
                result = PositionDistance.CompareTo(other.PositionDistance);
            }
            return result != 0 ? result : ID.CompareTo(other.ID);
        }
    }
}
