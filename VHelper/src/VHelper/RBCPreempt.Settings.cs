/*
 * Holds the settings of one numbered preempt as plain settable properties: integers for times and
 * counts, strings for modes and permit fields, and one boolean. Nothing here checks values or ties
 * fields together, so callers must fill the object themselves.
 */
namespace VHelper
{
    public partial class RBCPreempt
    {
        /// <summary>
        /// The empty constructor leaves every property at its default: zero for integers, false for
        /// CallingPoint and null for every string.
        /// </summary>
        public RBCPreempt()
        {

        }
        public int Number { get; set; }
        /// <summary>
        /// String-typed settings are stored exactly as assigned, with no parsing or trimming.
        /// </summary>
        public string Enabled { get; set; }
        public string ExitMode { get; set; }
        public string ChangePhaseNext { get; set; }
        public string EnablePhases { get; set; }
        public string PreemptInputs { get; set; }
        public int StartGreen { get; set; }
        public int StartWalk { get; set; }
        public int StartPedClr { get; set; }
        public string ZeroPhaseWalk { get; set; }
        public string ZeroPhasePedClr { get; set; }
        public string ZeroPhaseGreen { get; set; }
        public string ZeroOVLGreen { get; set; }
        public int ReserviceInSame { get; set; }
        public int ReserviceInAll { get; set; }
        public int ServicePriority { get; set; }
        /// <summary>
        /// Paired by name with the three TC1 permit strings below; none of the setters links or
        /// checks them.
        /// </summary>
        public int TrackClearance1 { get; set; }
        public string TC1VehPermit { get; set; }
        public string TC1PedPermit { get; set; }
        public string TC1OvlPermit { get; set; }
        public int TrackClearance2 { get; set; }
        public string TC2VehPermit { get; set; }
        public string TC2PedPermit { get; set; }
        public string TC2OvlPermit { get; set; }
        public string DwellVehPermit { get; set; }
        public string DwellPedPermit { get; set; }
        public string DwellOvlPermit { get; set; }
        public string ExitVehPermit { get; set; }
        public string ExitPedPermit { get; set; }
        public string DetectorType { get; set; }
        public int Presence { get; set; }
        public int CheckIn { get; set; }
        public int CheckOut { get; set; }
        public bool CallingPoint { get; set; }
        public int Lateness { get; set; }
        public int DelayCallTime { get; set; }
        public int CheckOutLimitTime { get; set; }
        public string LockedCall { get; set; }
    }
}
