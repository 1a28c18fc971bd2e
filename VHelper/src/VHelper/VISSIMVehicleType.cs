/*
 * Holds a vehicle type's ID, name, category and capacity, with nullable IDs for its model, color
 * and occupancy distributions.
 */
namespace VHelper
{
    public class VISSIMVehicleType {
        public VISSIMVehicleType() {
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public int? Model2D3DDistributionID { get; set; }

        public int? ColorDistributionID { get; set; }

        public int? OccupancyDistributionID { get; set; }

        public int Capacity { get; set; }
    }
}
