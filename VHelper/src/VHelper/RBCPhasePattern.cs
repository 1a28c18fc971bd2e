/*
 * Holds the settings of one pattern of a phase: timing values as doubles and pattern options as
 * flags. RBCPhase creates these eight at a time and hands them out through GetPattern. Every
 * property starts at zero or false, so an untouched pattern reads as all timings zero and no
 * options set.
 */
namespace VHelper
{
    public class RBCPhasePattern
    {
        public RBCPhasePattern() { }
        public double Splits { get; set; }
        public double SplitsExt { get; set; }
        public double FloatingGreen { get; set; }
        public double PermMinGreen { get; set; }
        public double ForceOff { get; set; }
        public double PermStart { get; set; }
        public double PermEnd { get; set; }
        public double MinGreen { get; set; }
        public double AlternativeMax { get; set; }
        public double VehExt { get; set; }
        public double TransitionMin { get; set; }
        public double TransitionMax { get; set; }
        public double BalanceWFDelay { get; set; }
        public double BalanceWFNumStops { get; set; }
        public double BalanceWFQueueLen { get; set; }
        /// <summary>
        /// Max2 and Max3 here are flags, while RBCPhase holds Max2 and Max3 as double values. They
        /// are separate properties, and nothing keeps them in step.
        /// </summary>
        public bool Max2 { get; set; }
        public bool Max3 { get; set; }
        public bool FloatForceOff { get; set; }
        public bool Coordinated { get; set; }
        public bool WalkRest { get; set; }
        public bool PedRecall { get; set; }
        public bool MinRecall { get; set; }
        public bool MaxRecall { get; set; }
        public bool NSEMaxRecall { get; set; }
        public bool VehOmit { get; set; }
        public bool PedOmit { get; set; }
        public bool MaxInhibit { get; set; }
        public bool Lead { get; set; }
        public bool CNA { get; set; }
        public bool VehPedPermissive { get; set; }
    }
}
