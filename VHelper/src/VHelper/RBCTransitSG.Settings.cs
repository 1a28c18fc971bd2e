/*
 * Holds one record of settings as public auto-properties with no validation or logic, so any
 * value, including negative numbers or null strings, is stored exactly as assigned.
 */
namespace VHelper
{
    public partial class RBCTransitSG
    {
        /// <summary>
        /// Numeric and boolean properties start at zero and false until set.
        /// </summary>
        public int Number { get; set; }
        public bool UseAsSG { get; set; }
        /// <summary>
        /// These three timing values are doubles, while the other numeric settings are ints and
        /// hold only whole numbers.
        /// </summary>
        public double MinGreen { get; set; }
        public double Yellow { get; set; }
        public double RedClearance { get; set; }
        public int AdvancedCallTime { get; set; }
        public int Extension { get; set; }
        /// <summary>
        /// String settings start as null, so readers may see null for any that were never assigned.
        /// </summary>
        public string CallMode { get; set; }
        public int Priority { get; set; }
        public int ReserviceSame { get; set; }
        public int ReserviceAll { get; set; }
        public string NoCallPhase { get; set; }
        public string ParentPhase { get; set; }
        public string PriorityPhase { get; set; }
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
