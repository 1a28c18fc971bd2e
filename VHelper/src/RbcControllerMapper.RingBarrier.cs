/*
 * The ring-barrier half of RbcControllerMapper: a ring-barrier controller's JSON model
 * (VisualSource) turned into phase, sequence, detector and overlap rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// Returns only the ring-barrier model, so for actuated or adaptive controllers the result is
    /// null even when loading succeeds. A missing file path also gives null. Any load or parse
    /// failure is logged and turned into null instead of being thrown.
    /// </summary>
    public static VisualSource LoadRbcController(VISSIMSignalController controller, string simFileFolder, int? patternNumber)
    {
        // This path is resolved here only for the early exit and the error message.
        // LoadControllerCached resolves it again and makes it absolute.
        string resolvedVapPath = GetControllerFilePath(controller, simFileFolder);
        if (string.IsNullOrEmpty(resolvedVapPath))
        {
            return null;
        }

        try
        {
            return LoadControllerCached(controller, simFileFolder, patternNumber).ControllerConfig;
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, LocalizationHelper.GetLocalizedString("ApplyLegacyTiming.Error") + resolvedVapPath);
            return null;
        }
    }

    /// <summary>
    /// Always returns exactly four sequences, one per ring, even when the controller has no barrier
    /// groups. Within each barrier group, every ring is padded with zero entries to the same width,
    /// so the barriers line up across all four rings.
    /// </summary>
    public static List<RBCSequence> BuildRbcSequences(VisualSource pRBC)
    {
        List<RBCSequence> list = new List<RBCSequence>();
        for (int i = 1; i <= 4; i++)
        {
            RBCSequence item = new RBCSequence(string.Format(LocalizationHelper.GetLocalizedString("ExtractSequence.SeqName"), i));
            list.Add(item);
        }

        // A missing controller, sequence or barrier list leaves the four sequences empty. They
        // still get their phase strings filled below.
        if (pRBC?.Controller?.Sequence?.BarrierGroups is List<BarrierGroup> barrierGroups)
        {
            // Presentation data is optional and matched to barrier groups by position. A barrier
            // group without a presentation entry gets zero offsets.
            List<BarrierGroupPresentation> barrierGroupPresentations = pRBC?.GUI?.SequencePresentation?.BarrierGroupPresentations;
            for (int i = 0; i < barrierGroups.Count; i++)
            {
                BarrierGroup barrierGroup = barrierGroups[i];
                // num2 becomes the barrier's width: the widest ring counted as its signal groups
                // plus their leading gap slots. Example: ring 0 holds [1,2] with no offsets, and
                // ring 1 holds [5,6] with offset 1 on its first group. That gives widths 2 and 3,
                // so num2 = 3.
                int num = barrierGroup.RingGroups?.Count ?? 0;
                BarrierGroupPresentation barrierGroupPresentation = barrierGroupPresentations != null && i < barrierGroupPresentations.Count ? barrierGroupPresentations[i] : null;
                int num2 = 0;
                // All ring groups count toward the width, including any past the fourth. Only the
                // first four are written out below.
                for (int j = 0; j < num; j++)
                {
                    if (barrierGroup.RingGroups[j].VehicleSignalGroups is List<int> vehicleSignalGroups)
                    {
                        int num3 = vehicleSignalGroups.Count;
                        for (int k = 0; k < vehicleSignalGroups.Count; k++)
                        {
                            num3 += GetSignalGroupOffset(barrierGroupPresentation, j, k);
                        }

                        num2 = Math.Max(num2, num3);
                    }
                }

                // Continuing the example, ring 0 gets [1,2,0] and ring 1 gets [0,5,6]. Rings 2 and
                // 3 get [0,0,0] because the barrier has no ring group for them.
                for (int l = 0; l < 4; l++)
                {
                    List<int> phases = list[l].Phases;
                    // count is the ring's length before this barrier, so the padding below is
                    // measured from the barrier's start and not from the start of the whole
                    // sequence.
                    int count = phases.Count;
                    if (l < num && barrierGroup.RingGroups[l].VehicleSignalGroups is List<int> vehicleSignalGroups2)
                    {
                        for (int m = 0; m < vehicleSignalGroups2.Count; m++)
                        {
                            int num5 = GetSignalGroupOffset(barrierGroupPresentation, l, m);
                            // The offset is placed as zero entries before the signal group, which
                            // shifts that group later within its ring.
                            while (num5 > 0)
                            {
                                phases.Add(0);
                                num5--;
                            }

                            int num6 = vehicleSignalGroups2[m];
                            phases.Add(num6);
                            // Only the first signal group of each ring in a barrier is recorded as
                            // its entry point, together with the barrier's index.
                            if (m == 0)
                            {
                                list[l].AtBarrierEntry.Add(num6, i);
                            }
                        }
                    }

                    // Pads the ring out to the barrier width. A ring with no ring group in this
                    // barrier becomes all zeros for the barrier's span.
                    while (phases.Count < count + num2)
                    {
                        phases.Add(0);
                    }
                }
            }
        }

        foreach (RBCSequence item2 in list)
        {
            // Phase strings are built once, after every barrier has been appended, so they show
            // the padded layout.
            item2.FillPhaseString();
        }

        return list;
    }

    /// <summary>
    /// Missing presentation, ring-group or offset entries all give 0, and negative stored offsets
    /// are clamped to 0. The padding loops therefore never run a negative number of times.
    /// </summary>
    private static int GetSignalGroupOffset(BarrierGroupPresentation barrierGroupPresentation, int ringGroupIndex, int signalGroupIndex)
    {
        List<RingGroupPresentation> ringGroupPresentations = barrierGroupPresentation?.RingGroupPresentations;
        List<int> list = ((ringGroupPresentations != null && ringGroupIndex < ringGroupPresentations.Count) ? ringGroupPresentations[ringGroupIndex]?.SignalGroupOffsets : null);
        return ((list != null && signalGroupIndex < list.Count) ? Math.Max(0, list[signalGroupIndex]) : 0);
    }

    /// <summary>
    /// Builds one phase per vehicle signal group in file order. It then merges pedestrian data and
    /// the time-0 pattern values into those phases by number. A forceKeepPattern of -1 means that
    /// the pattern scheduled at time 0 is used instead of a fixed one.
    /// </summary>
    public static List<RBCPhase> BuildRbcPhases(VisualSource rbc, int forceKeepPattern)
    {
        List<RBCPhase> list = new List<RBCPhase>();
        if (rbc != null)
        {
            foreach (VehicleSignalGroup vehicleSignalGroup in rbc.Controller.VehicleSignalGroups ?? new List<VehicleSignalGroup>())
            {
                RBCPhase rBCPhase = new RBCPhase();
                ApplyVehicleSignalGroup(rBCPhase, vehicleSignalGroup);
                list.Add(rBCPhase);
            }

            foreach (PedestrianSignalGroup pedestrianSignalGroup in rbc.Controller.PedestrianSignalGroups ?? new List<PedestrianSignalGroup>())
            {
                // A pedestrian group is merged into the first phase whose PedSGNumber equals the
                // group's ID. Pedestrian groups with no matching phase are dropped.
                int num = list.FindIndex((RBCPhase a) => a.PedSGNumber == pedestrianSignalGroup.ID);
                if (num >= 0)
                {
                    RBCPhase phase = list[num];
                    ApplyPedSignalGroup(phase, pedestrianSignalGroup);
                }
            }

            int num2 = GetInitialPattern(rbc);
            if (forceKeepPattern != -1)
            {
                num2 = forceKeepPattern;
            }

            if (rbc.Controller.Patterns != null)
            {
                // If the chosen pattern number is not among the patterns, the phases keep only
                // their base timings and get no PatternTime0 values.
                int num3 = rbc.Controller.Patterns.FindIndex((Pattern a) => a.PatternNumber == num2);
                if (num3 >= 0)
                {
                    Pattern pattern = rbc.Controller.Patterns[num3];
                    foreach (VehicleSignalGroupsInPattern item in pattern.VehicleSignalGroupsInPattern ?? new List<VehicleSignalGroupsInPattern>())
                    {
                        // Pattern entries are matched to phases by vehicle signal-group number.
                        // Entries for numbers with no phase are skipped.
                        int num4 = list.FindIndex((RBCPhase a) => a.Number == item.VehicleSignalGroup);
                        if (num4 >= 0)
                        {
                            RBCPhase phase2 = list[num4];
                            ApplyVehiclePatternTime0(phase2, item);
                        }
                    }

                    foreach (PedestrianSignalGroupsInPattern item2 in pattern.PedestrianSignalGroupsInPattern ?? new List<PedestrianSignalGroupsInPattern>())
                    {
                        int num5 = list.FindIndex((RBCPhase a) => a.PedSGNumber == item2.PedestrianSignalGroup);
                        if (num5 >= 0)
                        {
                            RBCPhase phase3 = list[num5];
                            ApplyPedPatternTime0(phase3, item2);
                        }
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Fills only the PatternTime0 fields that the phase grid shows for the active pattern. Times
    /// are divided by ten, as in GetPatternTiming.
    /// </summary>
    public static void ApplyVehiclePatternTime0(RBCPhase p, VehicleSignalGroupsInPattern item)
    {
        p.PatternTime0Splits = item.Split / 10.0;
        p.PatternTime0MinGreen = item.OverridingMinGreen / 10.0;
        p.PatternTime0Coordinated = item.Coordinated;
        p.PatternTime0MaxRecall = item.MaxRecall;
        p.PatternTime0MinRecall = item.MinRecall;
    }

    public static void ApplyPedPatternTime0(RBCPhase p, PedestrianSignalGroupsInPattern item)
    {
        p.PatternTime0PedRecall = item.PedRecall;
    }

    /// <summary>
    /// Only slots 1 to 8 exist on a phase, so any other index is silently ignored. All time fields
    /// are divided by ten, while the flags are copied as they are.
    /// </summary>
    public static void ApplyVehiclePatternSettings(RBCPhase p, VehicleSignalGroupsInPattern item, int index)
    {
        if (index >= 1 && index <= 8)
        {
            RBCPhasePattern pattern = p.GetPattern(index);
            pattern.Coordinated = item.Coordinated;
            pattern.ForceOff = item.ForceOff / 10.0;
            pattern.MaxInhibit = item.InhibitMaxGreen;
            pattern.Lead = item.Lead;
            pattern.MaxRecall = item.MaxRecall;
            pattern.MinRecall = item.MinRecall;
            pattern.AlternativeMax = item.OverridingMaxGreen / 10.0;
            pattern.MinGreen = item.OverridingMinGreen / 10.0;
            pattern.VehExt = item.OverridingVehExtension / 10.0;
            pattern.PermEnd = item.PermissivePeriodEnd / 10.0;
            pattern.PermStart = item.PermissivePeriodStart / 10.0;
            pattern.Splits = item.Split / 10.0;
            pattern.Max2 = item.UseMaxGreen2;
            pattern.Max3 = item.UseMaxGreen3;
        }
    }

    /// <summary>
    /// Signal-group lists become comma-separated text, such as "2,6". string.Join throws on a null
    /// list, so CalledSGs and ExtendedSGs must be present.
    /// </summary>
    public static void ApplyVehicleDetector(RBCVehDetector item, VehicleDetector detector)
    {
        item.Number = detector.ID;
        item.Call = string.Join(",", detector.CalledSGs);
        item.ExtendPhases = string.Join(",", detector.ExtendedSGs);
    }

    /// <summary>
    /// The JSON path joins lists with commas, while the legacy overlap path below uses
    /// JoinActiveIndices and gets space-separated lists.
    /// </summary>
    public static void ApplyOverlapSignalGroup(RBCOverlapPhase item, VehicleOverlapSignalGroup overlap)
    {
        item.DelayEnable = string.Join(",", overlap.DelayEnable);
        item.DelayGreen = overlap.DelayGreen / 10.0;
        item.Number = overlap.ID;
        item.ParentPhase = string.Join(",", overlap.Parents);
        item.RedClr = overlap.RedClearance / 10.0;
        item.TrailEnable = string.Join(",", overlap.TrailEnable);
        item.TrailGreen = overlap.TrailGreen / 10.0;
        item.YellowClr = overlap.Yellow / 10.0;
    }

    public static void ApplyPedDetector(RBCPedDetector item, PedestrianDetector detector)
    {
        item.Number = detector.ID;
        item.Call = string.Join(",", detector.CalledSGs);
    }
}
