/*
 * Turns a signal controller's timing file into editable phase, ring-sequence, overlap, detector,
 * preemption and transit tables, and pushes the chosen pattern's cycle length, offset and
 * coordination flag onto the controller. Ring-barrier controllers are read from JSON into a
 * VisualSource object model. Actuated and adaptive controllers are read through CorridorFileLoader
 * into a GridCellIndex, and the Legacy methods copy its indexed arrays. LoadControllerCached is
 * the single entry point that reads files. It keeps one parsed result per controller, and on a
 * repeat request it only re-applies pattern timing. The Build and Apply methods are pure copies
 * from the loaded model onto the row objects the caller supplies or receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VHelper;
using static LabelExtensions;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// Counterpart of LoadRbcController for actuated and adaptive controllers. It returns
    /// ControllerData, which is null for a ring-barrier controller. Any failure is logged and gives
    /// null.
    /// </summary>
    public static GridCellIndex LoadLegacyController(VISSIMSignalController controller, string simFileFolder)
    {
        string resolvedVapPath = GetControllerFilePath(controller, simFileFolder);
        if (string.IsNullOrEmpty(resolvedVapPath))
        {
            return null;
        }

        try
        {
            // Passing null for the pattern applies the default timing on a fresh load and never
            // triggers a re-application on a cache hit.
            return LoadControllerCached(controller, simFileFolder, null).ControllerData;
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, LocalizationHelper.GetLocalizedString("ApplyLegacyTiming.ErrorMajor") + Path.Combine(simFileFolder ?? string.Empty, resolvedVapPath));
            return null;
        }
    }

    /// <summary>
    /// Copies the active pattern's per-phase values at this phase's slot. Pattern numbers outside 1
    /// to 8 leave the PatternTime0 fields untouched.
    /// </summary>
    public static void ApplyLegacyPatternPhase(RBCPhase p, GridCellIndex majorTiming, int index, int pattern)
    {
        if (pattern >= 1 && pattern <= 8)
        {
            SignalTimingCalculator settings = majorTiming.GetPattern(pattern);
            p.PatternTime0Splits = settings.ArrivalTimes()[index];
            p.PatternTime0MinGreen = settings.GreenTimes()[index];
            p.PatternTime0Coordinated = settings.ForceOffFlags()[index];
            p.PatternTime0PedRecall = settings.RecallFlags()[index];
            p.PatternTime0MinRecall = settings.GapOutFlags()[index];
            p.PatternTime0MaxRecall = settings.MaxOutFlags()[index];
        }
    }

    /// <summary>
    /// The legacy model has sixteen fixed phase slots. Only slots with a positive tsa entry become
    /// phases, so unused slots are skipped and the list can be shorter than sixteen.
    /// </summary>
    public static List<RBCPhase> BuildLegacyPhases(GridCellIndex majorTiming)
    {
        List<RBCPhase> list = new List<RBCPhase>();
        if (majorTiming != null)
        {
            int pattern = GetDefaultPatternNumber(majorTiming);
            for (int i = 0; i < 16; i++)
            {
                if (majorTiming.Discharge().tsa()[i] > 0)
                {
                    RBCPhase rBCPhase = new RBCPhase();
                    ApplyLegacyPhaseBasics(rBCPhase, majorTiming, i);
                    ApplyLegacyPatternPhase(rBCPhase, majorTiming, i, pattern);
                    list.Add(rBCPhase);
                }
            }
        }

        return list;
    }

    public static void ApplyLegacyPhaseBasics(RBCPhase p, GridCellIndex majorTiming, int index)
    {
        // The phase number comes from the same tsa array that JoinActiveIndices uses elsewhere to
        // turn slot bits into phase numbers.
        p.Number = majorTiming.Discharge().tsa()[index];
        p.SGName = majorTiming.Discharge().asez()[index];
        p.MinGreen = majorTiming.Discharge().asfa()[index];
        p.VehExtension = majorTiming.Discharge().tsb()[index];
        p.Max1 = majorTiming.Discharge().tsc()[index];
        p.Yellow = majorTiming.Discharge().tsd()[index];
        p.RedClearance = majorTiming.Discharge().tse()[index];
        p.PedSGNumber = majorTiming.Discharge().asfc()[index];
        p.Walk = majorTiming.Discharge().tsf()[index];
        p.FDW = majorTiming.Discharge().tsg()[index];
        p.BalanceMaxSpeed = majorTiming.Discharge().asff()[index];
        p.IsStartUp = majorTiming.Discharge().asfb()[index];
        p.IsMinRecalls = majorTiming.Discharge().asfd()[index];
        p.IsMaxRecalls = majorTiming.Discharge().asfe()[index];
        p.IsPedRecalls = majorTiming.Discharge().asfg()[index];
        p.IsSoftRecall = majorTiming.Discharge().asfh()[index];
        p.IsNSETypeRecall = majorTiming.Discharge().asfj()[index];
        p.IsDualEntry = majorTiming.Discharge().asfi()[index];
    }

    public static void ApplyLegacyPhaseExtras(RBCPhase p, GridCellIndex majorTiming, int index)
    {
        p.Max2 = majorTiming.Storage().sdh()[index];
        p.Max3 = majorTiming.Storage().sdi()[index];
        p.MaxExt = majorTiming.Storage().sdj()[index];
        p.RedRevert = majorTiming.Storage().sdq()[index];
        p.CSMinGreen = majorTiming.Storage().sdr()[index];
        p.AddedInitial = majorTiming.Storage().sdk()[index];
        p.MaxInitial = majorTiming.Storage().sdl()[index];
        p.MinGap = majorTiming.Storage().sdm()[index];
        p.ReduceAfter = majorTiming.Storage().sdn()[index];
        p.TTReduce = majorTiming.Storage().sdo()[index];
        p.WalkExpand = majorTiming.Storage().arwx()[index];
        p.WalkRest = majorTiming.Storage().arwy()[index];
        p.DelayWalk = majorTiming.Storage().sdp()[index];
        p.PedRecycle = majorTiming.Storage().arwz()[index];
        p.PedScramble = majorTiming.Storage().arxa()[index];
        p.YelLock = majorTiming.Storage().arxb()[index];
        p.RedLock = majorTiming.Storage().arxc()[index];
        p.NoTermCall = majorTiming.Storage().arxd()[index];
        p.CondService = majorTiming.Storage().arxe()[index];
        p.CNA = majorTiming.Storage().arxg()[index];
    }

    /// <summary>
    /// Unlike ApplyLegacyPatternPhase, pattern is not range-checked here. It is passed straight to
    /// both GetPattern calls.
    /// </summary>
    public static void ApplyLegacyPatternSettings(RBCPhase p, GridCellIndex majorTiming, int index, int pattern)
    {
        RBCPhasePattern pattern2 = p.GetPattern(pattern);
        SignalTimingCalculator timingPlanSettings = majorTiming.GetPattern(pattern);
        pattern2.Splits = timingPlanSettings.ArrivalTimes()[index];
        pattern2.SplitsExt = timingPlanSettings.ArrivalTimes()[index];
        pattern2.FloatingGreen = timingPlanSettings.LaneOffsets()[index];
        pattern2.PermMinGreen = timingPlanSettings.SpeedLimits()[index];
        pattern2.ForceOff = timingPlanSettings.StopLineDistances()[index];
        pattern2.PermStart = timingPlanSettings.ClearanceTimes()[index];
        pattern2.PermEnd = timingPlanSettings.RedTimes()[index];
        pattern2.MinGreen = timingPlanSettings.GreenTimes()[index];
        pattern2.AlternativeMax = timingPlanSettings.QueueLengths()[index];
        pattern2.VehExt = timingPlanSettings.__nbea4e8de76c96a536df281f5()[index];
        pattern2.TransitionMin = timingPlanSettings.MinGreens()[index];
        pattern2.TransitionMax = timingPlanSettings.MaxGreens()[index];
        pattern2.BalanceWFDelay = timingPlanSettings.SplitTimes()[index];
        pattern2.BalanceWFNumStops = timingPlanSettings.__n4da583703491736acee853c9()[index];
        pattern2.BalanceWFQueueLen = timingPlanSettings.CycleTimes()[index];
        pattern2.Max2 = timingPlanSettings.BlockedLanes()[index];
        pattern2.Max3 = timingPlanSettings.PhaseGreen()[index];
        pattern2.FloatForceOff = timingPlanSettings.ActiveLanes()[index];
        pattern2.Coordinated = timingPlanSettings.ForceOffFlags()[index];
        pattern2.WalkRest = timingPlanSettings.CallFlags()[index];
        pattern2.PedRecall = timingPlanSettings.RecallFlags()[index];
        pattern2.MinRecall = timingPlanSettings.GapOutFlags()[index];
        pattern2.MaxRecall = timingPlanSettings.MaxOutFlags()[index];
        pattern2.NSEMaxRecall = timingPlanSettings.__nbea4e8de76c96a536df281f5()[index];
        pattern2.VehOmit = timingPlanSettings.TurnAllowed()[index];
        pattern2.PedOmit = timingPlanSettings.LeftTurnFlags()[index];
        pattern2.MaxInhibit = timingPlanSettings.ConflictFlags()[index];
        pattern2.Lead = timingPlanSettings.ProtectedFlags()[index];
        pattern2.CNA = timingPlanSettings.__n4da583703491736acee853c9()[index];
        pattern2.VehPedPermissive = timingPlanSettings.OverlapFlags()[index];
    }

    /// <summary>
    /// Copies the transit-priority minimum greens at this phase's slot, three from Signs and one
    /// from Sensors.
    /// </summary>
    public static void ApplyTspPhaseSettings(RBCPhase p, GridCellIndex majorTiming, int index)
    {
        p.TSPCoordinationMinGreen = majorTiming.Signs().gqf()[index];
        p.TSPCoordinationRecoveryMinGreen = majorTiming.Signs().gqg()[index];
        p.TSPCoordinationPriorityProgression = majorTiming.Signs().apqt()[index];
        p.TSPFreeMinGreen = majorTiming.Sensors().uht()[index];
    }

    /// <summary>
    /// Overlap membership is stored as sixteen bit flags per overlap. These are turned into
    /// space-separated numbers, with most lists mapped through tsa and the negative-overlap list
    /// mapped through atkg.
    /// </summary>
    public static void ApplyLegacyOverlap(RBCOverlapPhase p, GridCellIndex majorTiming, int index)
    {
        p.Number = majorTiming.Corridors().atkg()[index];
        p.DelayGreen = majorTiming.Corridors().aagc()[index];
        p.TrailGreen = majorTiming.Corridors().aagd()[index];
        p.YellowClr = majorTiming.Corridors().aage()[index];
        p.RedClr = majorTiming.Corridors().aagf()[index];
        p.ParentPhase = JoinActiveIndices(majorTiming.Corridors().atkh()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.NegativeGreen = JoinActiveIndices(majorTiming.Corridors().atki()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.DelayEnable = JoinActiveIndices(majorTiming.Corridors().atkj()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.TrailEnable = JoinActiveIndices(majorTiming.Corridors().atkk()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.NegativeVehicle = JoinActiveIndices(majorTiming.Corridors().aagg()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.NegativeOverlap = JoinActiveIndices(majorTiming.Corridors().aagh()[index], majorTiming.Corridors().atkg(), 16, 1);
    }

    /// <summary>
    /// Mode fields become display labels through the LabelExtensions lookups. The phase sets are
    /// sixteen bit flags per detector, mapped to phase numbers through tsa.
    /// </summary>
    public static void ApplyLegacyVehDetector(RBCVehDetector v, GridCellIndex majorTiming, int index)
    {
        v.Number = majorTiming.Demand().ovd()[index];
        v.Delay = majorTiming.Demand().Delay[index];
        v.Extend = majorTiming.Demand().argw()[index];
        v.CarryOver = majorTiming.Demand().ove()[index];
        v.QueueLimit = majorTiming.Demand().argz()[index];
        v.BalanceCallID = majorTiming.Demand().arhd()[index];
        v.BalanceSubCallID = majorTiming.Demand().ovi()[index];
        v.DetectorMode = AskPrimaryLabel(majorTiming.Demand(), majorTiming.Demand().ovf()[index]);
        v.InitialMode = AskSecondaryLabel(majorTiming.Demand(), majorTiming.Demand().ovg()[index]);
        v.Call = JoinActiveIndices(majorTiming.Demand().argx()[index], majorTiming.Discharge().tsa(), 16, 1);
        v.YellowLock = JoinActiveIndices(majorTiming.Demand().arha()[index], majorTiming.Discharge().tsa(), 16, 1);
        v.RedLock = JoinActiveIndices(majorTiming.Demand().arhb()[index], majorTiming.Discharge().tsa(), 16, 1);
        v.ExtendPhases = JoinActiveIndices(majorTiming.Demand().arhc()[index], majorTiming.Discharge().tsa(), 16, 1);
        v.XSwitchPhases = JoinActiveIndices(majorTiming.Demand().ovh()[index], majorTiming.Discharge().tsa(), 16, 1);
    }

    /// <summary>
    /// Called phases are mapped through asfc and not tsa, so the list shows the numbers from that
    /// array.
    /// </summary>
    public static void ApplyLegacyPedDetector(RBCPedDetector p, GridCellIndex majorTiming, int index)
    {
        p.Number = majorTiming.Tolerances().nvh()[index];
        p.Call = JoinActiveIndices(majorTiming.Tolerances().arcb()[index], majorTiming.Discharge().asfc(), 16, 1);
    }

    /// <summary>
    /// Queue detectors are numbered from one by slot. When GetAskValueAt gives no positive
    /// detector, only Number is written and every other field keeps its previous value.
    /// </summary>
    public static void ApplyLegacyQueueDetector(RBCQueueDetector v, GridCellIndex majorTiming, int index)
    {
        v.Number = index + 1;
        int who = GetAskValueAt(majorTiming.Demand(), majorTiming.Traffic().adfg()[index]);
        if (who > 0)
        {
            v.DetectorNumber = who;
            v.DelayOn = majorTiming.Traffic().adfh()[index];
            v.DelayOff = majorTiming.Traffic().adfi()[index];
            v.Control = DatPrimaryLabel(majorTiming.Traffic(), majorTiming.Traffic().adfj()[index]);
            v.Action = DatSecondaryLabel(majorTiming.Traffic(), majorTiming.Traffic().adfk()[index]);
            // The action's label decides how the raw value is rendered; see FormatPhaseToken for
            // the cases.
            v.ActionIndex = FormatPhaseToken(v.Action, majorTiming.Traffic().adfl()[index], index, majorTiming.Discharge().tsa());
        }
    }

    /// <summary>
    /// Rows are numbered from one by slot. The Index column depends on the hyz kind: kind 0 or a
    /// raw index of 0 or less gives an empty cell, and kind 1 shows the raw index. Any other kind
    /// is mapped through asfk. Example: kind 1 with index 3 shows "3".
    /// </summary>
    public static void ApplyLegacyScComm(RBCSCCommunication c, GridCellIndex majorTiming, int index)
    {
        c.Number = index + 1;
        c.ChannelNumber = majorTiming.Timing().hyx()[index];
        c.ConnectTo = ObPrimaryLabel(majorTiming.Timing(), majorTiming.Timing().hyz()[index]);
        c.InOut = ObSecondaryLabel(majorTiming.Timing(), majorTiming.Timing().hyy()[index]);
        int num = majorTiming.Timing().hyz()[index];
        int num2 = majorTiming.Timing().Index[index];
        c.Index = ((num == 0 || num2 <= 0) ? string.Empty : ((num != 1) ? majorTiming.Discharge().asfk(num2).ToString() : num2.ToString()));
    }

    /// <summary>
    /// Preempt rows are numbered from one by slot. Bit-flag sets are mapped through tsa, asfc or
    /// atkg according to their column.
    /// </summary>
    public static void ApplyLegacyPreempt(RBCPreempt p, GridCellIndex majorTiming, int index)
    {
        p.Number = index + 1;
        p.Enabled = CdbPrimaryLabel(majorTiming.Incidents(), majorTiming.Incidents().xiu()[index]);
        p.ExitMode = CdbSecondaryLabel(majorTiming.Incidents(), majorTiming.Incidents().xis()[index]);
        p.ChangePhaseNext = CdbToggleLabel(majorTiming.Incidents(), majorTiming.Incidents().xit()[index]);
        p.StartGreen = majorTiming.Incidents().xiw()[index];
        p.StartWalk = majorTiming.Incidents().xix()[index];
        p.StartPedClr = majorTiming.Incidents().xiy()[index];
        p.ReserviceInSame = majorTiming.Incidents().xiz()[index];
        p.ReserviceInAll = majorTiming.Incidents().xja()[index];
        p.ServicePriority = majorTiming.Incidents().xiv()[index];
        p.EnablePhases = JoinActiveIndices(majorTiming.Incidents().aswb()[index], majorTiming.Discharge().tsa(), 16, 1);
        // Inputs have no number map, so bit i is shown as i+1. For example, bits 0 and 2 give "1
        // 3".
        p.PreemptInputs = JoinActiveIndices(majorTiming.Incidents().aswd()[index], null, 10, 1);
        p.ZeroPhaseWalk = JoinActiveIndices(majorTiming.Incidents().aswf()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.ZeroPhasePedClr = JoinActiveIndices(majorTiming.Incidents().aswg()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.ZeroPhaseGreen = JoinActiveIndices(majorTiming.Incidents().aswh()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.ZeroOVLGreen = JoinActiveIndices(majorTiming.Incidents().aswi()[index], majorTiming.Corridors().atkg(), 16, 1);
        p.TrackClearance1 = majorTiming.Routes().qeu()[index];
        p.TC1VehPermit = JoinActiveIndices(majorTiming.Routes().arnt()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.TC1PedPermit = JoinActiveIndices(majorTiming.Routes().qev()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.TC1OvlPermit = JoinActiveIndices(majorTiming.Routes().qew()[index], majorTiming.Corridors().atkg(), 16, 1);
        p.TrackClearance2 = majorTiming.Routes().arnv()[index];
        p.TC2VehPermit = JoinActiveIndices(majorTiming.Routes().qex()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.TC2PedPermit = JoinActiveIndices(majorTiming.Routes().qey()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.TC2OvlPermit = JoinActiveIndices(majorTiming.Routes().qez()[index], majorTiming.Corridors().atkg(), 16, 1);
        p.DwellVehPermit = JoinActiveIndices(majorTiming.Vehicles().qlx()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.DwellPedPermit = JoinActiveIndices(majorTiming.Vehicles().qly()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.DwellOvlPermit = JoinActiveIndices(majorTiming.Vehicles().qlz()[index], majorTiming.Corridors().atkg(), 16, 1);
        p.ExitVehPermit = JoinActiveIndices(majorTiming.Vehicles().qma()[index], majorTiming.Discharge().tsa(), 16, 1);
        p.ExitPedPermit = JoinActiveIndices(majorTiming.Vehicles().qmb()[index], majorTiming.Discharge().asfc(), 16, 1);
        p.DetectorType = BybPrimaryLabel(majorTiming.Speeds(), majorTiming.Speeds().wdx()[index]);
        p.DelayCallTime = majorTiming.Speeds().wdy()[index];
        p.CheckOutLimitTime = majorTiming.Speeds().wdz()[index];
        p.Lateness = majorTiming.Speeds().web()[index];
        p.CallingPoint = majorTiming.Speeds().asra()[index];
        p.LockedCall = BybSecondaryLabel(majorTiming.Speeds(), majorTiming.Speeds().wea()[index]);
        p.Presence = majorTiming.Speeds().wdu()[index];
        p.CheckIn = majorTiming.Speeds().wdv()[index];
        p.CheckOut = majorTiming.Speeds().wdw()[index];
    }

    /// <summary>
    /// Both alternate-sequence settings are labelled with the same BjhPrimaryLabel lookup.
    /// </summary>
    public static void ApplyLegacyTransitGlobal(RBCTransitGlobal p, GridCellIndex majorTiming)
    {
        p.DetectorSlack = majorTiming.Events().swq();
        p.DetectorThreshold = majorTiming.Events().swr();
        p.FreeAltSequence = BjhPrimaryLabel(majorTiming.Events(), majorTiming.Events().sws());
        p.CoordAltSequence = BjhPrimaryLabel(majorTiming.Events(), majorTiming.Events().swt());
    }

    /// <summary>
    /// Transit signal groups are numbered from 301 upward by slot, so slot 0 is 301. They are used
    /// as a signal group only when abnl is positive.
    /// </summary>
    public static void ApplyLegacyTransitSg(RBCTransitSG item, GridCellIndex majorTiming, int index)
    {
        item.Number = index + 301;
        item.UseAsSG = (majorTiming.Weather().abnl()[index] > 0) ? true : false;
        item.MinGreen = majorTiming.Weather().atqp()[index];
        item.Yellow = majorTiming.Weather().atqq()[index];
        item.RedClearance = majorTiming.Weather().atqs()[index];
        item.AdvancedCallTime = majorTiming.Weather().atqr()[index];
        item.Extension = majorTiming.Weather().atqt()[index];
        item.AdvancedCallTime = majorTiming.Weather().atqr()[index];
        item.CallMode = CtyPrimaryLabel(majorTiming.Weather(), majorTiming.Weather().abno()[index]);
        item.Priority = majorTiming.Weather().abnp()[index];
        item.ReserviceSame = majorTiming.Weather().abnq()[index];
        item.ReserviceAll = majorTiming.Weather().abnr()[index];
        item.ParentPhase = JoinActiveIndices(majorTiming.Weather().atqo()[index], majorTiming.Discharge().tsa(), 16, 1);
        item.NoCallPhase = JoinActiveIndices(majorTiming.Weather().abnm()[index], majorTiming.Discharge().tsa(), 16, 1);
        item.PriorityPhase = JoinActiveIndices(majorTiming.Weather().abnn()[index], majorTiming.Discharge().tsa(), 16, 1);
        item.CoordExtendLimit = majorTiming.Lanes().aqmc()[index];
        item.CoordPriorityMode = AcmPrimaryLabel(majorTiming.Lanes(), majorTiming.Lanes().aqmb()[index]);
        item.CoordPedPhaseOmits = JoinActiveIndices(majorTiming.Lanes().kzr()[index], majorTiming.Discharge().asfc(), 16, 1);
        item.CoordVehiclePhaseOmits = JoinActiveIndices(majorTiming.Lanes().kzq()[index], majorTiming.Discharge().tsa(), 16, 1);
        item.FreeExtendLimit = majorTiming.Costs().ataf()[index];
        item.FreePriorityMode = CglPrimaryLabel(majorTiming.Costs(), majorTiming.Costs().atae()[index]);
        item.FreeRecoveryMode = CglSecondaryLabel(majorTiming.Costs(), majorTiming.Costs().yei()[index]);
        item.FreePedPhaseOmits = JoinActiveIndices(majorTiming.Costs().yeh()[index], majorTiming.Discharge().asfc(), 16, 1);
        item.FreeVehiclePhaseOmits = JoinActiveIndices(majorTiming.Costs().yeg()[index], majorTiming.Discharge().tsa(), 16, 1);
    }

    /// <summary>
    /// Rows are numbered from one by slot. The phase call set maps through tsa, while the two sets
    /// without a map use fixed offsets.
    /// </summary>
    public static void ApplyLegacyTransitDetector(RBCTransitDetector p, GridCellIndex majorTiming, int index)
    {
        p.Number = index + 1;
        p.DetectorType = CncPrimaryLabel(majorTiming.Reports(), majorTiming.Reports().zwd()[index]);
        p.CheckoutMode = CncSecondaryLabel(majorTiming.Reports(), majorTiming.Reports().atiu()[index]);
        p.DelayTime = majorTiming.Reports().atip()[index];
        p.ExtendTime = majorTiming.Reports().atis()[index];
        p.TravelTime = majorTiming.Reports().TravelTime[index];
        p.TravelTimeSlack = majorTiming.Reports().atiq()[index];
        p.AdjustStep = majorTiming.Reports().zwe()[index];
        p.AdjustMax = majorTiming.Reports().zwf()[index];
        p.Lateness = majorTiming.Reports().zwg()[index];
        p.CheckoutLimit = majorTiming.Reports().atit()[index];
        p.CallingPoint = majorTiming.Reports().atir()[index];
        p.PresenceNumber = majorTiming.Reports().zwh()[index];
        p.CheckinNumber = majorTiming.Reports().zwi()[index];
        p.CheckoutNumber = majorTiming.Reports().zwj()[index];
        p.Call = JoinActiveIndices(majorTiming.Reports().zwa()[index], majorTiming.Discharge().tsa(), 16, 1);
        // Eight bits offset by 301, so bit 2 appears as "303" and matches the transit signal-group
        // numbering above.
        p.CallLRV = JoinActiveIndices(majorTiming.Reports().zwb()[index], null, 8, 301);
        // A zero offset shows the raw bit position, so bit 2 appears as "2".
        p.CheckOut = JoinActiveIndices(majorTiming.Reports().zwc()[index], null, 8, 0);
    }

    /// <summary>
    /// Fills the sixteen sequence columns from row index of the signal table. A value of 0 or less
    /// gives an empty cell, and a positive value is mapped through asfk.
    /// </summary>
    public static void ApplyLegacySequence(RBCSequence p, GridCellIndex majorTiming, int index)
    {
        p.P1 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 0] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 0]).ToString() : string.Empty);
        p.P2 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 1] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 1]).ToString() : string.Empty);
        p.P3 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 2] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 2]).ToString() : string.Empty);
        p.P4 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 3] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 3]).ToString() : string.Empty);
        p.P5 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 4] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 4]).ToString() : string.Empty);
        p.P6 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 5] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 5]).ToString() : string.Empty);
        p.P7 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 6] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 6]).ToString() : string.Empty);
        p.P8 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 7] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 7]).ToString() : string.Empty);
        p.P9 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 8] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 8]).ToString() : string.Empty);
        p.P10 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 9] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 9]).ToString() : string.Empty);
        p.P11 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 10] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 10]).ToString() : string.Empty);
        p.P12 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 11] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 11]).ToString() : string.Empty);
        p.P13 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 12] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 12]).ToString() : string.Empty);
        p.P14 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 13] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 13]).ToString() : string.Empty);
        p.P15 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 14] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 14]).ToString() : string.Empty);
        p.P16 = ((majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 15] > 0) ? majorTiming.Discharge().asfk(majorTiming.Signals().__nc4ab5376b4a28209e4276b59()[index, 15]).ToString() : string.Empty);
    }

    /// <summary>
    /// Normalises one schedule row by comparing it with localized marker strings. A pattern equal
    /// to the maximum marker becomes the normal marker. A row with the normal pattern and the
    /// maximum start time is then cleared, but only when the scheduler has at least one entry.
    /// Because the two checks run in order, a row whose pattern and start time both hold the
    /// maximum marker is cleared.
    /// </summary>
    public static void ClampPatternSchedule(RBCPatternSchedule p, int patternSchedulerCount)
    {
        if (p.PatternNumber == LocalizationHelper.GetLocalizedString("ExtractPatternSchedules.PatternMaxValue"))
        {
            p.PatternNumber = LocalizationHelper.GetLocalizedString("ExtractPatternSchedules.PatternNormal");
        }

        if (p.PatternNumber == LocalizationHelper.GetLocalizedString("ExtractPatternSchedules.PatternNormal") && p.PatternStartTime == LocalizationHelper.GetLocalizedString("ExtractPatternSchedules.PatternMaxValue") && patternSchedulerCount > 0)
        {
            p.PatternStartTime = string.Empty;
            p.PatternNumber = string.Empty;
        }
    }

    /// <summary>
    /// Renders a queue-detector action value for a slot. A slot outside 0 to 15 or an empty label
    /// gives an empty string.
    /// </summary>
    public static string FormatPhaseToken(string value, int rawInterval, int zeroBasedIndex, int[] map)
    {
        if (zeroBasedIndex < 0 || zeroBasedIndex >= 16 || string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        string text = value;
        string result;
        switch (text)
        {
            case "PHASESIGNALGROUP":
            case "PHASEINTERVALNO":
                {
                    // rawInterval is one-based into map. Example: 3 gives map[2], and 0 or values
                    // beyond the map give an empty string. map must be non-null for these labels.
                    if (rawInterval <= 0 || rawInterval > map.Length)
                    {
                        result = string.Empty;
                        break;
                    }

                    int num = map[rawInterval - 1];
                    result = num.ToString() ?? "";
                    break;
                }
            case "DYNAMICPRESENCE":
                {
                    // Dynamic presence numbers follow the 301-based transit numbering, so 2 gives
                    // "303".
                    int num2 = rawInterval + 301;
                    result = num2.ToString() ?? "";
                    break;
                }
            case "DETECTORPHASE":
                // Chooses one of three fixed text values: one for 1, one for 2 and a third for
                // anything else.
                switch (rawInterval)
                {
                    case 1:
                        result = RuntimeGuard.Lookup(1924353347);
                        break;
                    case 2:
                        result = RuntimeGuard.Lookup(1924353715);
                        break;
                    default:
                        result = RuntimeGuard.Lookup(1924631050);
                        break;
                }

                break;
            default:
                result = string.Empty;
                break;
        }

        return result;
    }

    /// <summary>
    /// Lists the set bit positions among the first length entries of bits, separated by single
    /// spaces. Each position is mapped through decodeMap when one is given, and otherwise has
    /// reportIndexOffset added. Example: bits set at 0 and 3 with no map and offset 1 give "1 4".
    /// No set bits give an empty string. bits, and decodeMap when present, must hold at least
    /// length entries.
    /// </summary>
    public static string JoinActiveIndices(bool[] bits, int[] decodeMap, int length, int reportIndexOffset)
    {
        string text = string.Empty;
        List<int> list = new List<int>();
        for (int i = 0; i < length; i++)
        {
            if (bits[i])
            {
                list.Add(i);
            }
        }

        foreach (int item in list)
        {
            if (decodeMap != null)
            {
                text = text + decodeMap[item] + " ";
            }
            else
            {
                text = text + (item + reportIndexOffset) + " ";
            }
        }

        // Removes the trailing space that every appended item leaves.
        if (text.EndsWith(" "))
        {
            text = text.Substring(0, text.Length - 1);
        }

        return text;
    }
}
