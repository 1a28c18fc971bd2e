/*
 * Row data linking a traffic composition entry's vehicle type, and optionally a desired speed
 * distribution, to an optional relative flow.
 */
namespace VHelper
{
    public sealed class TrafficCompositionRelativeFlowBrowserRow
    {
        public int CompositionID { get; set; }
        public int Number { get; set; }
        public int VehicleTypeID { get; set; }
        public string VehicleTypeDisplay { get; set; }
        public int? DesiredSpeedDistributionID { get; set; }
        public string DesiredSpeedDistributionDisplay { get; set; }
        public float? RelativeFlow { get; set; }
    }
}
