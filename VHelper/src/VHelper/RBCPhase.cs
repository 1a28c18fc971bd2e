/*
 * Holds one controller phase's settings as plain mutable properties: timings as doubles, recall,
 * lock and pedestrian options as flags, and a fixed block of eight pattern records reached by a
 * 1-based number. Nothing here checks or links values. Callers read and write the properties
 * directly, and GetPattern is the only logic: it turns a pattern number into an array slot.
 */
using System;
using System.Linq;

namespace VHelper
{
    public partial class RBCPhase
    {
        public RBCPhase() { }
        public int Number { get; set; }
        public string SGName { get; set; }
        public double MinGreen { get; set; }
        public double VehExtension { get; set; }
        public double Max1 { get; set; }
        public double Yellow { get; set; }
        public double RedClearance { get; set; }
        public int PedSGNumber { get; set; }
        public double Walk { get; set; }
        public double FDW { get; set; }
        public int BalanceMaxSpeed { get; set; }
        public bool IsStartUp { get; set; }
        public bool IsMinRecalls { get; set; }
        public bool IsMaxRecalls { get; set; }
        public bool IsPedRecalls { get; set; }
        public bool IsSoftRecall { get; set; }
        public bool IsNSETypeRecall { get; set; }
        public bool IsDualEntry { get; set; }
        public double Max2 { get; set; }
        public double Max3 { get; set; }
        public double MaxExt { get; set; }
        public double RedRevert { get; set; }
        public double CSMinGreen { get; set; }
        public double AddedInitial { get; set; }
        public double MaxInitial { get; set; }
        public double MinGap { get; set; }
        public double ReduceAfter { get; set; }
        public double TTReduce { get; set; }
        public bool WalkExpand { get; set; }
        public bool WalkRest { get; set; }
        public double DelayWalk { get; set; }
        public bool PedRecycle { get; set; }
        public bool PedScramble { get; set; }
        public bool YelLock { get; set; }
        public bool RedLock { get; set; }
        public bool NoTermCall { get; set; }
        public bool CondService { get; set; }
        public bool CNA { get; set; }

        /// <summary>
        /// The PatternTime0 values are separate properties, not a slot of Patterns, so GetPattern
        /// never reaches them, and changing one leaves every RBCPhasePattern untouched.
        /// </summary>
        public double PatternTime0Splits { get; set; }
        public double PatternTime0MinGreen { get; set; }
        public bool PatternTime0FloatForceOff { get; set; }
        public bool PatternTime0Coordinated { get; set; }
        public bool PatternTime0PedRecall { get; set; }
        public bool PatternTime0MinRecall { get; set; }
        public bool PatternTime0MaxRecall { get; set; }
        public bool PatternTime0MaxInhibit { get; set; }


        /// <summary>
        /// Eight distinct default patterns are created with the phase, so GetPattern never returns
        /// null for numbers 1 to 8. The property has no setter, so the array can't be replaced,
        /// though its slots can. GetPattern(1) reads Patterns[0] and GetPattern(8) reads
        /// Patterns[7]; 0 or 9 throws IndexOutOfRangeException.
        /// </summary>
        public RBCPhasePattern[] Patterns { get; } = Enumerable.Range(0, 8).Select(i => new RBCPhasePattern()).ToArray();

        /// <summary>
        /// Get phase pattern
        /// </summary>
        /// <param name="number">1-based pattern number</param>
        public RBCPhasePattern GetPattern(int number) => Patterns[number - 1];

        public int TSPCoordinationMinGreen { get; set; }
        public int TSPCoordinationRecoveryMinGreen { get; set; }
        public bool TSPCoordinationPriorityProgression { get; set; }
        public int TSPFreeMinGreen { get; set; }
    }
}
