/*
 * Holds one transit signal group's settings: timings, call and reservice values, and phase and
 * omit selections kept as unparsed strings. UseAsSG is only stored and nothing here acts on it, so
 * clearing it leaves every other value in place.
 */
namespace VHelper
{
    public class RBCTransitSG
    {
        public RBCTransitSG() { }

        public int Number { get; set; }
        public bool UseAsSG { get; set; }
        public double MinGreen { get; set; }
        public double Yellow { get; set; }
        public double RedClearance { get; set; }
        public int AdvancedCallTime { get; set; }
        public int Extension { get; set; }
        public string CallMode { get; set; }
        public int Priority { get; set; }
        public int ReserviceSame { get; set; }
        public int ReserviceAll { get; set; }
        public string NoCallPhase { get; set; }
        public string ParentPhase { get; set; }
        public string PriorityPhase { get; set; }
        /// <summary>
        /// Coordinated and free operation each have their own omits, priority mode and extend
        /// limit. Free operation also has a recovery mode.
        /// </summary>
        public string CoordVehiclePhaseOmits { get; set; }
        public string CoordPedPhaseOmits { get; set; }
        public string CoordPriorityMode { get; set; }
        public int CoordExtendLimit { get; set; }
        public string FreeVehiclePhaseOmits { get; set; }
        public string FreePedPhaseOmits { get; set; }
        public string FreePriorityMode { get; set; }
        public string FreeRecoveryMode { get; set; }
        public int FreeExtendLimit { get; set; }
    }
}
