/*
 * Holds car-following parameters for one vehicle class, identified by VehClass, with defaults from
 * the initializers, including -1 for w99cc1Distr.
 */
namespace VHelper
{
    public class VISSIMVehClassFollowingBehavior
    {
        public double SafetyDistanceAddPart { get; set; } = 2.00;
        public double w74bxAdd { get; set; } = 2.00;
        public double w74bxMult { get; set; } = 3.00;
        public double Wiedemann99StandstillDistance { get; set; } = 1.50;
        public int w99cc1Distr { get; set; } = -1;
        public double incrsAccel { get; set; } = 1.00;
        public int VehClass { get; set; }
    }
}
