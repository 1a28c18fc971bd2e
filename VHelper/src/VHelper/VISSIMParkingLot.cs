/*
 * Plain data record for one parking lot, holding its IDs, placement, size, flow, capacity,
 * LotType, lane and a Volume of demand.
 */
namespace VHelper
{
    public class VISSIMParkingLot
    {

        public long ID { get; set; }
        public long ZoneID { get; set; }
        public string Name { get; set; }
        public double Position { get; set; }
        public double Length { get; set; }

        public double LengthPerSpace { get; set; }
        public long LinkID { get; set; }

        public double RelativeFlow { get; set; }
        public int Capacity { get; set; }

        public ParkingLotType LotType { get; set; } = ParkingLotType.ZONECONNECTOR;

        public int LaneID { get; set; } = 0;

        /// <summary>
        /// Starts as a new Volume, so a freshly built lot never holds null here until a caller
        /// assigns one.
        /// </summary>
        public Volume DemandVolumeByVehicleType { get; set; } = new Volume();

    }
}
