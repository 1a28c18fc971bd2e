/*
 * One vehicle type row of a vehicle composition in the data browser: the type, its desired speed
 * distribution and its relative flow, with the labels shown for both.
 */
namespace CorridorEditor
{
    public sealed class VehicleTypeInput
    {
        public int Number { get; set; }
        public int VehicleTypeID { get; set; }
        public string VehicleTypeLabel { get; set; }
        public int? DesiredSpeedDistributionID { get; set; }
        public string DesiredSpeedDistributionLabel { get; set; }
        public float? RelativeFlow { get; set; }
    }
}
