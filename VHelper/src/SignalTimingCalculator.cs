/*
 * Computes per-phase coordination offsets for rings of phases, and splits a row of the signal plan
 * into barrier-delimited phase groups. ComputeDelays first checks the pattern's force-off mode,
 * the per-phase force-off flags and a positive cycle length. It then gets per-play yellow end
 * values from iPhaseSequencesForTTPhases and walks each ring phase by phase, using GetLastPhase
 * and CalcMaxYellowEnd, to write ArrivalTimes and DepartureTimes. StopLineDistances and
 * ForceOffFlags are read as shared state, so they must be set before ComputeDelays runs.
 * BuildPhaseGroups does not touch that path and reorders each group with MoveFlaggedToFront.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper.LegacyRbc;

public sealed class SignalTimingCalculator : ResettableBase
{

    #region Fields
    /// <summary>
    /// The number of entries in each per-phase array. Default value 16.
    /// </summary>
    protected static int MaxPhases = 16;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the SignalTimingCalculator class.
    /// </summary>
    public SignalTimingCalculator()
    {
        PatternNumber = 0;

        // Every per-phase array is sized from MaxPhases here and indexed by phase number minus
        // one, so phase numbers run from 1 to MaxPhases.
        this.ArrivalTimes = new double[MaxPhases];
        this.DepartureTimes = new double[MaxPhases];
        this.CycleIndices = new int[MaxPhases];
        this.ForceOffFlags = new bool[MaxPhases];
        this.LaneOffsets = new double[MaxPhases];
        this.SpeedLimits = new double[MaxPhases];
        this.CallFlags = new bool[MaxPhases];
        this.RecallFlags = new bool[MaxPhases];
        this.GapOutFlags = new bool[MaxPhases];
        this.MaxOutFlags = new bool[MaxPhases];
        this.ExtensionFlags = new bool[MaxPhases];
        this.GreenTimes = new double[MaxPhases];
        this.BlockedLanes = new bool[MaxPhases];
        this.PhaseGreen = new bool[MaxPhases];
        this.ExtensionTimes = new double[MaxPhases];
        this.ActiveLanes = new bool[MaxPhases];
        this.ConflictFlags = new bool[MaxPhases];
        this.ProtectedFlags = new bool[MaxPhases];
        this.MinGreens = new double[MaxPhases];
        this.MaxGreens = new double[MaxPhases];
        this.StopLineDistances = new double[MaxPhases];
        this.ClearanceTimes = new double[MaxPhases];
        this.RedTimes = new double[MaxPhases];
        this.TurnAllowed = new bool[MaxPhases];
        this.LeftTurnFlags = new bool[MaxPhases];
        this.YellowFlags = new bool[MaxPhases];
        this.OverlapFlags = new bool[MaxPhases];
        this.QueueLengths = new double[MaxPhases];
        this.SplitTimes = new double[MaxPhases];
        this.YellowTimes = new double[MaxPhases];
        this.CycleTimes = new double[MaxPhases];

        // Split, yellow and cycle times start at 1 for every phase; all other arrays keep their
        // default of 0 or false.
        for (int i = 0; i < MaxPhases; i++)
        {
            this.SplitTimes[i]=1;
            this.YellowTimes[i]=1;
            this.CycleTimes[i]=1;
        }

        ScaleFactor = 0;
        Pattern = new VHelper.LegacyRbc.PatternSettings();
    }

    #endregion Constructors

    #region Attributes

    public ConflictMatrix SignalPlan { get; internal set; }

    public PriceSeries TimingModel { get; internal set; }

    /// <summary>
    /// Filled by ComputeDelays and rounded to whole numbers; it differs from DepartureTimes only in
    /// the end value added to the offset.
    /// </summary>
    public double[] ArrivalTimes { get; internal set; }

    public double[] DepartureTimes { get; internal set; }

    public int[] CycleIndices { get; internal set; }

    public double[] LaneOffsets { get; internal set; }

    public double[] SpeedLimits { get; internal set; }

    public bool[] BlockedLanes { get; internal set; }

    public bool[] PhaseGreen { get; internal set; }

    /// <summary>
    /// ComputeDelays reads entry phase-1 as a position within the cycle; the difference between two
    /// phases' entries is wrapped by the cycle length when negative.
    /// </summary>
    public double[] StopLineDistances { get; internal set; }

    public double[] ClearanceTimes { get; internal set; }

    public double[] RedTimes { get; internal set; }

    public double[] GreenTimes { get; internal set; }

    public double[] ExtensionTimes { get; internal set; }

    public bool[] ActiveLanes { get; internal set; }

    /// <summary>
    /// ComputeDelays returns at once unless at least one of the first MaxPhases entries is true.
    /// </summary>
    public bool[] ForceOffFlags { get; internal set; }

    public bool[] CallFlags { get; internal set; }

    public bool[] RecallFlags { get; internal set; }

    public bool[] GapOutFlags { get; internal set; }

    public bool[] MaxOutFlags { get; internal set; }

    public bool[] ExtensionFlags { get; internal set; }

    public bool[] ConflictFlags { get; internal set; }

    public bool[] ProtectedFlags { get; internal set; }

    public double[] MinGreens { get; internal set; }

    public double[] MaxGreens { get; internal set; }

    public bool[] TurnAllowed { get; internal set; }

    public bool[] LeftTurnFlags { get; internal set; }

    public bool[] YellowFlags { get; internal set; }

    public bool[] OverlapFlags { get; internal set; }

    public double[] QueueLengths { get; internal set; }

    public double[] SplitTimes { get; internal set; }

    public double[] YellowTimes { get; internal set; }

    public double[] CycleTimes { get; internal set; }

    /// <summary>
    /// The pattern settings.
    /// </summary>
    public VHelper.LegacyRbc.PatternSettings Pattern { get; internal set; }

    /// <summary>
    /// The pattern number.
    /// </summary>
    public int PatternNumber { get; internal set; }

    public double ScaleFactor { get; internal set; }
    #endregion Attributes

    /// <summary>
    /// Writes ArrivalTimes and DepartureTimes for every phase in PhaseSequences, which is indexed
    /// by ring, then play, then 1-based phase number. Each phase's offset is measured from the
    /// phase before it in the same ring, and the first phase wraps round to the ring's last phase,
    /// so rings share only the per-play values from iPhaseSequencesForTTPhases.
    /// </summary>
    public void ComputeDelays(List< List< List< int > > > PhaseSequences, PriceSeries timingModel)
    {
        try
        {
            // A cycle length that fails to parse leaves iCycLen at 0, and the check below then
            // returns without writing anything.
            int.TryParse(this.Pattern.CycleLength, out var iCycLen);
            var boolAdv = false;

            for (int i = 0; i < MaxPhases; i++)
            {
                if (this.ForceOffFlags[i])
                {
                    boolAdv = true;
                    break;
                }
            }

            // All four must hold: shifted explicit force-offs, at least one flagged phase, a
            // positive cycle length and at least one ring; otherwise both output arrays keep their
            // previous values.
            if (!(this.Pattern.ExplicitForceOffs == ForceOffKind.Shifted && boolAdv && iCycLen > 0 && PhaseSequences.Count > 0))
            {
                return;
            }

            // index comes back as 1 and iSumOrig as the 1-based number of the last play in which
            // any ring has phases; both dictionaries are keyed by 1-based play number.
            iPhaseSequencesForTTPhases(PhaseSequences, timingModel, out int iSumOrig, out int index, out Dictionary<int, List<double>> MaxYellowEndPhase, out Dictionary<int, double> MaxYellowEndPhase_2);

            for (int r = 0; r < PhaseSequences.Count; r++)
            {
                var PSingle = PhaseSequences[r];

                // GetLastPhase returns 0 when the ring's last play is empty; the first phase then
                // reaches the range check with ActualPhase 0 and throws InvalidDataException.
                int actPhaseRing = GetLastPhase(PSingle);
                int ActualPhase = -1;

                foreach (var Play in PSingle)
                {
                    foreach (var Phase in Play)
                    {

                        // The first phase of the ring is compared with the ring's last phase, so
                        // its offset wraps around the cycle.
                        if (ActualPhase == -1)
                        {
                            ActualPhase = actPhaseRing;
                        }

                        double PhaseStartCD                 = 0;
                        double PreviousActualPhaseEndCD     = 0;
                        // When the previous phase equals the current one, as for a ring holding a
                        // single phase, the start position and previous end both stay 0.
                        if (ActualPhase != Phase)
                        {
                            if (ActualPhase <= 0 || ActualPhase > this.StopLineDistances.Length)
                            {
                                throw new InvalidDataException("Phase number out of range for offset calculation.");
                            }

                            PhaseStartCD                    = this.StopLineDistances[ActualPhase - 1];
                            // Previous end value: in a later play, the play's first phase takes
                            // the previous play's cross-ring maximum when that key exists, and
                            // otherwise ComputeRange of the previous phase is used. In the first
                            // play, the wrap-around takes the maximum stored for play iSumOrig, or
                            // ComputeRange when the dictionary is empty.
                            PreviousActualPhaseEndCD = PSingle.IndexOf(Play) != 0 ?
                                (MaxYellowEndPhase_2.ContainsKey(index - 1) && Play.IndexOf(Phase) == 0) ? MaxYellowEndPhase_2[index - 1] : timingModel.ComputeRange(ActualPhase - 1) :
                                (MaxYellowEndPhase_2.Count > 0) ? MaxYellowEndPhase_2[iSumOrig] : timingModel.ComputeRange(ActualPhase - 1);
                        }
                        double PhaseEndCD                   = this.StopLineDistances[Phase - 1];
                        // Only the last phase of a play takes the play's cross-ring maximum;
                        // earlier phases in the play use their own ComputeRange value.
                        double NewPhaseMaxEndCD             = (Play.IndexOf(Phase) != Play.Count - 1) ? timingModel.ComputeRange(Phase - 1) : MaxYellowEndPhase_2[index];
                        // MaxYellowEndPhase[index] holds that play's per-ring values, and passing
                        // r makes CalcMaxYellowEnd ignore this ring's own entry.
                        double PhaseMaxEndCD                = CalcMaxYellowEnd(Phase - 1, r, MaxYellowEndPhase[index], timingModel);
                        double trialOffset                  = PhaseEndCD - PhaseStartCD;
                        // Example: cycle 100, previous phase at 80 and this phase at 10 give -70,
                        // which wraps to 30.
                        if (trialOffset < 0)
                        {
                            trialOffset                     = iCycLen + trialOffset;
                        }
                        // Example: trialOffset 30, previous end 25 and end value 20 give 25; the
                        // adjusted offset differs only by using PhaseMaxEndCD.
                        double PhaseOffs                    = trialOffset - PreviousActualPhaseEndCD + NewPhaseMaxEndCD;
                        double adjPhaseOffs                 = trialOffset - PreviousActualPhaseEndCD + PhaseMaxEndCD;

                        // Halves round to the even neighbour: 22.5 becomes 22 and 23.5 becomes 24.
                        this.ArrivalTimes[Phase - 1]        = Math.Round(PhaseOffs , MidpointRounding.ToEven);
                        this.DepartureTimes[Phase - 1]      = Math.Round(adjPhaseOffs , MidpointRounding.ToEven);

                        ActualPhase                         = Phase;
                        // index advances only after a play's last phase, so during a play it is 1
                        // plus the number of this ring's non-empty plays already finished.
                        if (Play.IndexOf(Phase) == Play.Count - 1 )
                        {
                            index++;
                        }
                    }
                }
                index = 1;
            }
        }

        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Calculates the maximum yellow end for a given phase, taking the values of the other rings into account.
    /// </summary>
    /// <param name="p">The zero-based index of the phase for which to calculate the maximum yellow end time.</param>
    /// <param name="ring">The index of the ring that is skipped in MaxYellowEndPhase.</param>
    /// <param name="MaxYellowEndPhase">The maximum yellow end times per ring.</param>
    /// <param name="timingModel">The timing data of the phases.</param>
    private double CalcMaxYellowEnd(int p, int ring, List< double> MaxYellowEndPhase, PriceSeries timingModel)
    {
        // Starts from Closes plus Volumes of phase p and raises it to any larger value from the
        // other rings. Example: 20 + 4 = 24 with ring values [30, 18]; skipping ring 0 gives 24,
        // and skipping ring 1 gives 30.
        double MaxEndVal                              = timingModel.Closes()[p] + timingModel.Volumes()[p];
        for (int i = 0; i < MaxYellowEndPhase.Count; i++)
        {
            if (i != ring)
            {
                MaxEndVal                             = Math.Max(MaxEndVal, MaxYellowEndPhase[i]);
            }
        }
        return MaxEndVal;
    }

    /// <summary>
    /// Prepares the per-play yellow end values used by the offset calculation.
    /// </summary>
    /// <param name="PhaseSequences">A list representing the sequence of traffic signal phases for each ring.</param>
    /// <param name="timingModel">The timing data of the phases.</param>
    /// <param name="iSumOrig">When the method returns, contains the index of the last play that holds phases.</param>
    /// <param name="index">When the method returns, contains the initial index value for phase calculations.</param>
    /// <param name="MaxYellowEndPhase">When the method returns, contains a dictionary mapping play indices to the yellow end values per ring.</param>
    /// <param name="MaxYellowEndPhase_2">When the method returns, contains a dictionary mapping play indices to the maximum yellow end value over all rings.</param>
    private void iPhaseSequencesForTTPhases(List<List<List<int>>> PhaseSequences, PriceSeries timingModel, out int iSumOrig, out int index, out Dictionary<int, List< double>> MaxYellowEndPhase, out Dictionary<int, double> MaxYellowEndPhase_2)
    {
        index                                               = 0;
        iSumOrig                                            = 0;
        MaxYellowEndPhase                                   = new Dictionary<int, List< double>>();
        MaxYellowEndPhase_2                                 = new Dictionary<int, double>();

        bool bExtendSequence                                = false;

        // The play count comes from ring 0, so every ring must have at least that many plays or
        // the indexing below throws.
        for (int j = 0; j < PhaseSequences[0].Count; j++)
        {
            var MaxPlay                                     = new List< double>();
            for(int ring = 0; ring < PhaseSequences.Count; ring++)
            {
                MaxPlay.Add(0);
            }

            for (int ringIndex = 0; ringIndex < PhaseSequences.Count; ringIndex++)
            {
                if (PhaseSequences[ringIndex][j].Count > 0)
                {
                    // A ring with phases in play j gets ComputeRange of the play's last phase;
                    // a ring without phases keeps 0.
                    MaxPlay[ringIndex]                      = timingModel.ComputeRange(PhaseSequences[ringIndex][j][PhaseSequences[ringIndex][j].Count-1] - 1);
                    bExtendSequence                         = true;
                }
            }
            if (MaxYellowEndPhase.ContainsKey(index + 1))
            {
                var LastPlay = MaxYellowEndPhase[index + 1];

                for (int laPl = 0; laPl < LastPlay.Count; laPl++)
                {
                    if (LastPlay[laPl] > MaxPlay[laPl])
                    {
                        LastPlay[laPl] = MaxPlay[laPl];
                    }
                }
            }
            else
            {
                var newList                                 = new List<double>(MaxPlay);
                MaxYellowEndPhase.Add(index + 1, newList);
            }

            // Only plays in which some ring has phases get a cross-ring maximum, which starts at 0
            // and so is never negative, and only they move iSumOrig. Example: three plays with
            // play 2 empty in every ring give keys 1 and 3, and iSumOrig 3.
            if (bExtendSequence)
            {
                var maxMax                                  = 0.0;
                foreach(var maxes in MaxPlay)
                {
                    maxMax                                  = Math.Max(maxMax, maxes);
                }

                index                                       = index + 1;
                MaxYellowEndPhase_2[index]                  = maxMax;
                iSumOrig                                    = index;

            }
            else
            {
                index                                       = index + 1;
            }
            bExtendSequence                                 = false;
        }
        // Callers count plays from 1, matching the dictionary keys.
        index                                               = 1;

    }


    /// <summary>
    /// Given a phase structure this function calculates the phase number of the last phase in the structure.
    /// </summary>
    /// <param name="PhaseSequence">
    /// A list structure like [1,7],[2,8],[3,4],[5,6]
    /// Where same numbers are concurrent phases/peds.
    /// </param>
    /// <returns></returns>
    private int GetLastPhase(List<List<int>> PhaseSequence)
    {
        var lastPhase                                           = 0;

        // Returns the last phase of the last play, or 0 when there are no plays or the last play
        // is empty; earlier plays are not searched.
        if (PhaseSequence.Count > 0 && PhaseSequence[PhaseSequence.Count-1].Count > 0)
        {
            lastPhase                                           = PhaseSequence[PhaseSequence.Count-1][PhaseSequence[PhaseSequence.Count - 1].Count-1];
        }

        return lastPhase;
    }

    /// <summary>
    /// Splits the phases of a row of the signal plan into groups that end at the flagged barrier positions,
    /// and moves the flagged phases of each group to its front.
    /// </summary>
    /// <param name="row">The row of the signal plan.</param>
    /// <param name="barriers">Flags marking the positions where a group ends.</param>
    /// <param name="leadFlags">Flags marking the phases that go first in their group.</param>
    /// <param name="signalPlan">The signal plan holding the phase numbers.</param>
    /// <returns>The phase groups.</returns>
    public List<List<int>> BuildPhaseGroups(int row, bool[] barriers, bool[] leadFlags, ConflictMatrix signalPlan)
    {
        // Example: barriers flagged at 1 and 3 over row cells [1, 2, 3, 4] give [1, 2] and [3, 4];
        // with leadFlags[1] set, the first group becomes [2, 1].
        var groups                                              = new List<List<int>>();
        var barrierPositions                                    = new List<int>();

        for (int i = 0; i < barriers.Length; i++)
        {
            if (barriers[i])
            {
                barrierPositions.Add(i);
            }
        }

        int start                                               = 0;
        // Each group spans from the column after the previous barrier up to and including this
        // barrier. Cells after the last barrier belong to no group, and a range with no positive
        // cell yields an empty group.
        foreach (var barrier in barrierPositions)
        {
            var group                                           = new List<int>();
            for (int j = start; j <= barrier; j++)
            {
                // Only positive cells are phase numbers; zero and negative cells are skipped.
                if (signalPlan.GetCells()[row, j] > 0)
                {
                    group.Add(signalPlan.GetCells()[row, j]);
                }
            }
            groups.Add(group);
            start                                               = barrier + 1;
        }

        foreach (var group in groups)
        {
            MoveFlaggedToFront(group, leadFlags);
        }

        return groups;
    }

    /// <summary>
    /// Moves the flagged phases of a group, sorted, to the front of the group.
    /// </summary>
    private void MoveFlaggedToFront(List<int> group, bool[] flags)
    {
        var flagged                                             = new List<int>();

        // flags is indexed by phase number minus one, so it must cover the largest phase in the
        // group.
        for (int i = 0; i < group.Count; i++)
        {
            int phase                                           = group[i];
            if (flags[phase - 1])
            {
                flagged.Add(phase);
                group.Remove(phase);
                // Removing an item shifts later items left, so i steps back to read the item that
                // now sits at the same position.
                i--;
            }
        }

        // Example: group [3, 1, 4] with phases 1 and 4 flagged becomes [1, 4, 3]; unflagged phases
        // keep their order.
        flagged.Sort();
        group.InsertRange(0, flagged);
    }
}
