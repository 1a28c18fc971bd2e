/*
 * Holds one detector's settings as plain get/set properties. Counts, timing and limit values are
 * numbers, and the modes, locks and phase lists stay strings. The class does no checking or
 * conversion of its own.
 */
namespace VHelper
{
    public class RBCVehDetector
    {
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
