/*
 * Phase values that the phase exports (PhaseGrid, RbcPhaseGrid, RbcPhaseTable) show as columns and
 * that the controller loaders do not fill: they stand empty until a loader sets them.
 */
namespace VHelper
{
    public partial class RBCPhase
    {
        public string Anlage { get; set; }
        public double MinimumRed { get; set; }
        public double AfcRelativeGreenStart { get; set; }
        public double MaxAddOnTime { get; set; }
        public double MaxSwitchOffTime { get; set; }
        public double Stagger { get; set; }
        public double MaxPayment { get; set; }
        public string VehicleDetector { get; set; }
        public string BicycleDetector { get; set; }
        public double Duration { get; set; }
        public string FullDescription { get; set; }
    }
}
