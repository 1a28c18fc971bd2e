/*
 * Holds one overlap phase's settings. Green, yellow and red-clearance times are doubles in seconds.
 * Parent, negative and enable phase selections are unparsed lists of phase numbers.
 */
namespace VHelper
{
    public class RBCOverlapPhase
    {
        public RBCOverlapPhase() { }

        public int Number { get; set; }
        public string ParentPhase { get; set; }
        public double DelayGreen { get; set; }
        public double TrailGreen { get; set; }
        public double YellowClr { get; set; }
        public double RedClr { get; set; }
        public string NegativeGreen { get; set; }
        public string NegativeVehicle { get; set; }
        public string NegativeOverlap { get; set; }
        public string DelayEnable { get; set; }
        public string TrailEnable { get; set; }
    }
}
