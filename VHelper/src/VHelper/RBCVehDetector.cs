/*
 * Holds one vehicle detector's settings. Delay, extend and carry-over times are doubles. Queue
 * limit and balance call IDs are ints. Mode, call, lock and phase selections are unparsed strings.
 * Nothing here checks ranges or ties the IDs to other records.
 */
namespace VHelper
{
    public class RBCVehDetector
    {
        public RBCVehDetector() { }

        public int Number { get; set; }
        public double Delay { get; set; }
        public double Extend { get; set; }
        public double CarryOver { get; set; }
        public int QueueLimit { get; set; }
        public int BalanceCallID { get; set; }
        public int BalanceSubCallID { get; set; }
        public string DetectorMode { get; set; }
        public string InitialMode { get; set; }
        public string Call { get; set; }
        public string YellowLock { get; set; }
        public string RedLock { get; set; }
        public string ExtendPhases { get; set; }
        public string XSwitchPhases { get; set; }
    }
}
