/*
 * Per-vehicle-class parameters with preset defaults, such as AccelerationFactor 2,
 * StandstillDistance 1.5 and w99cc1Distr -1. VehClass alone starts at 0.
 */
namespace VHelper
{
    public class VISSIMVehClassFollowingBehavior
    {

        public int VehClass { get; set; }

        public double AccelerationFactor { get; set; } = 2;
        public double w74bxAdd { get; set; } = 2;
        public double w74bxMult { get; set; } = 3;

        public double StandstillDistance { get; set; } = 1.5;
        public int w99cc1Distr { get; set; } = -1;
        public double incrsAccel { get; set; } = 1;
    }
}
