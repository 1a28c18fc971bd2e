/*
 * Estimates one corridor's hourly origin–destination demand, one slice per requested start time,
 * and collects every outcome in a RoutingContext. A non-null Name on that context marks failure:
 * Fail sets it, and EstimateCorridor, BuildCorridorResult and ReportLinkCountMismatches all check
 * it. RunEstimation builds the corridor profile and a balanced Fratar matrix for each slice. It
 * then maps each OD pair to the schedule segments it crosses, scales each slice's matrices toward
 * measured flow changes, and can add a preceding primary slice and bottleneck calibration.
 * BuildCorridorResult turns a successful context into a CorridorSection, and CreateSliceResults
 * turns each slice into result records. ReportLinkCountMismatches reruns the estimate with
 * per-slice calibration switched off and warns where link counts differ from the first run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;
using Views;

internal static partial class CorridorOdmeEstimator
{
    /// <summary>
    /// Limit used by CalibrateSlice: a calibrated shift is rejected when its magnitude exceeds this
    /// factor times the larger of the output change it produced and the tolerance. For example,
    /// with 4.0 a shift of 2,000 that moves the output by only 100 is rejected, because 2,000 &gt;
    /// 400. The field is static and mutable, so one value applies to every estimation in the
    /// process.
    /// </summary>
    internal static double MaxDeviationFactor = 4.0;

    /// <summary>
    /// When false, GetSlowSegmentMask always returns null. FirstFlaggedSegment then yields
    /// int.MaxValue for every path, so demand accumulation and matrix scaling treat every segment
    /// as upstream of any slowdown.
    /// </summary>
    internal static bool BottleneckAdjustmentsEnabled = true;

    /// <summary>
    /// Entry point. Null or incomplete input throws; every other failure is reported through the
    /// returned context's Name and Warnings rather than by throwing.
    /// </summary>
    internal static RoutingContext EstimateCorridor(AnalysisContext2 a)
    {
        if (a == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924576994));
        }


        bool flag = a.GetNetwork() == null || a.GetCorridor() == null;
        if (flag)
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924576983), RuntimeGuard.Lookup(1924576805));
        }


        // True when any corridor path satisfies the cached IsAnyPathEnabledCore predicate. In that
        // case link connectors are never used, and the value also picks the wording of the warning
        // added after estimation.
        bool flag2 = Enumerable.Any<FreewayPathDefinition>(a.GetCorridor().Paths, DelegateCache.IsAnyPathEnabled ?? (DelegateCache.IsAnyPathEnabled = new Func<FreewayPathDefinition, bool>(DelegateCache.Instance.IsAnyPathEnabledCore)));
        bool useConnectors = !flag2 && LinkConnectorQueries.HasLinkConnectors(a.GetNetwork());
        // A connector view is created only when connectors are in use and the context is complete.
        // RunEstimation reverts and reapplies it around demand collection, and the finally block
        // disposes it whether estimation returns or throws.
        LinkCountOverride network = ((useConnectors && a.GetIsComplete()) ? LinkConnectorQueries.CreateConnectorView(a.GetNetwork(), false) : null);
        RoutingContext result;
        try
        {
            result = RunEstimation(a, useConnectors, network);

            // The warning goes first in the list and only after a successful run with a complete
            // context but no connector view, meaning connectors were not used for this corridor.
            bool flag3 = result.Name() == null && a.GetIsComplete() && network == null;
            if (flag3)
            {
                result.Warnings().Insert(0, flag2 ? RuntimeGuard.Lookup(1924576874) : RuntimeGuard.Lookup(1924576814));
            }
        }
        finally
        {
            network?.Dispose();
        }


        return result;
    }

    /// <summary>
    /// The connector flag becomes the context's IsLocked and the presence of the override becomes
    /// IsComplete; both steer later branches. Each early Fail returns the partly filled context, so
    /// callers must check Name before reading results.
    /// </summary>
    private static RoutingContext RunEstimation(AnalysisContext2 a, bool b, LinkCountOverride d)
    {
        EstimationRun run = new EstimationRun();
        RoutingContext context = new RoutingContext();
        context.SetIsLocked(b);
        context.SetIsComplete(d != null);
        context.SetMode(a.GetReporter() ?? QueueModel.Default);
        run.Context = context;
        run.Network = a.GetNetwork();
        FreewayCorridorDefinition corridor = a.GetCorridor();
        List<FreewaySegment> list;

        // An empty file stands in when none is supplied, so profile building and date description
        // always receive a non-null file.
        VHelperFile val = a.GetFile() ?? new VHelperFile();

        // The requested values become slice start times: duplicates are removed and the rest
        // ordered, so [3600, 7200, 3600] gives two slices. Slices are later added to Zones in this
        // order, which makes Zones()[0] the earliest slice.
        List<int> list3 = Enumerable.ToList<int>(Enumerable.OrderBy<int, int>(Enumerable.Distinct<int>(a.GetZoneIds() ?? new List<int>()), DelegateCache.OrderedKey ?? (DelegateCache.OrderedKey = new Func<int, int>(DelegateCache.Instance.OrderedKeyCore))));
        // The labeler turns a slice start into display text for every warning;
        // CorridorSection.FormatTimeRange is the default.
        run.SliceLabeler = a.GetFormatter() ?? new Func<int, string>(CorridorSection.FormatTimeRange);
        bool flag = list3.Count == 0;
        RoutingContext result;
        if (flag)
        {
            // With no start times there is nothing to estimate, so the run fails before any
            // network work.
            result = Fail(run.Context, RuntimeGuard.Lookup(1924577270));
        }
        else
        {

            // IsPartial is set when any path is active. It switches on express-lane handling:
            // general-purpose vehicle class only, measured-flow preparation, an early HOT result,
            // and a second OD-to-segment index.
            run.Context.SetIsPartial(Enumerable.Any<FreewayPathDefinition>(corridor.Paths, DelegateCache.IsPathActive ?? (DelegateCache.IsPathActive = new Func<FreewayPathDefinition, bool>(DelegateCache.Instance.IsPathActiveCore))));
            run.Context.SetProfile(FratarRunner.BuildCorridorProfile(run.Network, val, corridor));
            bool flag2 = run.Context.Profile().GetZoneEntries() == null || run.Context.Profile().GetOptions() == null;
            if (flag2)
            {
                // The failure text takes the first non-null error among load, build and general
                // errors. If all are null, ?.Message yields null and only the prefix remains.
                result = Fail(run.Context, RuntimeGuard.Lookup(1924577258) + (run.Context.Profile().GetLoadError() ?? run.Context.Profile().GetBuildError() ?? run.Context.Profile().GetError())?.Message);
            }
            else
            {
                // The schedule is the first path record that matches the cached predicate. Every
                // segment index used later (masks, flow arrays, OD index) refers to positions in
                // this schedule's segment list.
                run.Context.SetSchedule(run.Context.Profile().GetPathSet()?.Paths?.FirstOrDefault(DelegateCache.IsFirstPathMatch ?? (DelegateCache.IsFirstPathMatch = new Func<FreewayPathRecord, bool>(DelegateCache.Instance.IsFirstPathMatchCore))));
                bool flag3 = run.Context.Schedule() == null;
                if (flag3)
                {
                    result = Fail(run.Context, RuntimeGuard.Lookup(1924577083));
                }
                else
                {
                    list = run.Context.Schedule().GetSegments();
                    // Measured data counts as present only when intervals exist, the link list is
                    // non-empty and GetMaxIterations has a value; that value is the base offset
                    // for interval keys in BuildFlowProfile. Without all three, flow profiles, the
                    // bottleneck mask, minute readings, the turn graph and bottleneck adjustments
                    // are all skipped.
                    bool flag4 = a.GetParameters()?.Intervals != null && a.GetLinks() != null && a.GetLinks().Count > 0 && a.GetMaxIterations().HasValue;
                    bool flag5 = !flag4;
                    if (flag5)
                    {
                        // The message depends on which input is missing: one text when
                        // GetMaxIterations has a value or parameters are null, another otherwise.
                        run.Context.Warnings().Add(a.GetMaxIterations().HasValue || a.GetParameters() == null ? RuntimeGuard.Lookup(1924577525) : RuntimeGuard.Lookup(1924577035));
                    }

                    Dictionary<int, SegmentFlowProfile> dictionary = new Dictionary<int, SegmentFlowProfile>();
                    bool flag6 = flag4;
                    if (flag6)
                    {
                        foreach (int key in list3)
                        {
                            // One measured flow profile per slice start, keyed by that start so
                            // later loops can look it up with TryGetValue. Missing intervals add
                            // warnings to the shared list rather than failing.
                            dictionary[key] = BuildFlowProfile(a, list, key, run.SliceLabeler, run.Context.Warnings());
                        }
                    }

                    // The bottleneck mask, or null. A null mask later suppresses the HasFlowCount
                    // warning and the per-segment density in BuildCorridorResult.
                    run.Context.SetEnabledFlags(flag4 ? GetBottleneckMask(corridor, run.Context) : null);
                    string text = (flag4 ? CountStationDates.DescribeDates(a.GetParameters(), val) : null);
                    bool flag7 = text != null;
                    if (flag7)
                    {
                        run.Context.Warnings().Add(text);
                    }


                    // Always set, possibly to an empty dictionary. GetSlowSegmentMask reads it for
                    // each slice.
                    run.Context.SetCompositionsById(GetBottleneckAdjustments(corridor, run.Context));


                    // When the file lists corridors, demand is applied across all of them;
                    // otherwise only across this corridor.
                    IEnumerable<FreewayCorridorDefinition> list4 = ((val.FreewayCorridors == null || val.FreewayCorridors.Count <= 0) ? new List<FreewayCorridorDefinition> { corridor } : val.FreewayCorridors);
                    VehicleClass val2 = (run.Context.IsPartial() ? VehicleClass.GeneralPurpose : VehicleClass.All);
                    foreach (int startTime in list3)
                    {
                        var i = new SegmentTimeLookup
                        {
                            Run = run,
                            StartTime = startTime
                        };
                        var val3 = new AdjustedDemandSet();
                        // Cancellation is checked once per slice, before that slice touches the
                        // network.
                        a.GetCancelToken().ThrowIfCancellationRequested();
                        SignalParameters val7 = new SignalParameters();
                        // The phase count holds the slice start time and serves as the slice's key
                        // everywhere after this: profile lookup, labels, capacity queries and the
                        // record's time range.
                        val7.SetPhaseCount(i.StartTime);
                        Dictionary<string, double> dictionary2 = null;
                        CorridorODMEResultRecord val8 = null;
                        bool flag8 = i.Run.Context.IsPartial();
                        if (flag8)
                        {
                            // A non-null return is an error message and fails the whole run with
                            // the slice label. On success, dictionary2 carries measured flows into
                            // the demand application further down.
                            string text2 = PrepareMeasuredFlows(a, i.Run.Context, list4, val7, out dictionary2);
                            var flag9 = text2 != null;
                            if (flag9)
                            {
                                return Fail(i.Run.Context, RuntimeGuard.Lookup(1924577486) + i.Run.SliceLabeler(i.StartTime) + RuntimeGuard.Lookup(1924562068) + text2);
                            }


                            // The HOT record is created before the Fratar run, with an empty
                            // status, and travels to FratarRunner through the CorridorContext
                            // result slot.
                            val8 = CreateHotResult(i.Run.Context, val7, corridor, a.GetDestination(), val7.GetFlowMatrix(), string.Empty);
                        }

                        val3.BaseDemands = null;
                        val3.AdjustedDemands = null;
                        // In locked mode, two demand snapshots are taken while the override is
                        // reverted. Apply runs in the finally block, so the override is back in
                        // place even if collection throws.
                        bool flag10 = i.Run.Context.IsLocked();
                        if (flag10)
                        {
                            d?.Revert();

                            try
                            {
                                bool flag11 = d != null;
                                if (flag11)
                                {
                                    // Taken only when an override exists: zone demand with the
                                    // override reverted, plus each segment's link capacity at the
                                    // slice start as raw values.
                                    val3.AdjustedDemands = CollectZoneDemands(i.Run.Network, i.Run.Context, corridor, list4, i.StartTime, val2);
                                    val7.SetRawValues(Enumerable.ToArray<double?>(Enumerable.Select<FreewaySegment, double?>((IEnumerable<FreewaySegment>)list, new Func<FreewaySegment, double?>(i.GetSegmentLaneCount))));
                                }

                                // A second, temporary connector view (argument true) exists only
                                // while base demands are collected and is disposed straight
                                // afterwards.
                                LinkCountOverride connectorView = LinkConnectorQueries.CreateConnectorView(i.Run.Network, true);
                                try
                                {
                                    val3.BaseDemands = CollectZoneDemands(i.Run.Network, i.Run.Context, corridor, list4, i.StartTime, val2);
                                }
                                finally
                                {
                                    if (connectorView != null)
                                    {
                                        ((IDisposable)connectorView).Dispose();
                                    }
                                }

                                // Each segment's connector value at the slice start; a segment
                                // without one gets null.
                                val7.SetUpperBounds(Enumerable.ToArray<double?>(Enumerable.Select<FreewaySegment, double?>((IEnumerable<FreewaySegment>)list, new Func<FreewaySegment, double?>(i.GetSegmentRoadCount))));
                            }
                            finally
                            {
                                d?.Apply();
                            }
                        }

                        // The final demand application for this slice. It must follow the
                        // snapshots because CollectZoneDemands calls the same method and
                        // overwrites zone-entry demand.
                        DemandFlowHelper.ApplyCorridorDemand(i.Run.Network, (IList<NetworkElement>)i.Run.Context.Profile().GetZoneEntries(), corridor, list4, i.StartTime, CorridorDemandClass.GeneralPurpose, val2, i.Run.Context.IsPartial(), dictionary2);
                        // The selected entries fix row and column order for this slice's matrices
                        // and for every per-entry array set below.
                        List<NetworkElement> list5 = DemandFlowHelper.SelectCorridorPaths((IEnumerable<NetworkElement>)i.Run.Context.Profile().GetZoneEntries(), CorridorDemandClass.GeneralPurpose, true);
                        // The first slice's selection is passed to SetRoutes. Later slices must
                        // equal Routes() element by element, because all slice matrices are read
                        // with one shared zone order; any difference fails the run.
                        bool flag12 = i.Run.Context.Routes() == null;
                        if (flag12)
                        {
                            i.Run.Context.SetRoutes(list5);
                        }
                        else
                        {
                            bool flag13 = !Enumerable.SequenceEqual<NetworkElement>((IEnumerable<NetworkElement>)i.Run.Context.Routes(), (IEnumerable<NetworkElement>)list5);
                            if (flag13)
                            {
                                return Fail(i.Run.Context, RuntimeGuard.Lookup(1924577321));
                            }
                        }

                        bool flag14 = val3.BaseDemands != null;
                        if (flag14)
                        {
                            // Base demand for each selected entry, null where the snapshot has
                            // none; set only in locked mode.
                            val7.SetScaledValues(Enumerable.ToArray<double?>(Enumerable.Select<NetworkElement, double?>((IEnumerable<NetworkElement>)list5, new Func<NetworkElement, double?>(val3.GetBaseDemand))));
                        }

                        bool flag15 = val3.AdjustedDemands != null;
                        if (flag15)
                        {
                            val7.SetLastValues(Enumerable.ToArray<double?>(Enumerable.Select<NetworkElement, double?>((IEnumerable<NetworkElement>)list5, new Func<NetworkElement, double?>(val3.GetAdjustedDemandValue))));
                        }

                        // Target and enabled arrays follow list5's order, so index k in each
                        // refers to the same zone entry.
                        val7.SetTargetValues(Enumerable.ToArray<double?>(Enumerable.Select<NetworkElement, double?>((IEnumerable<NetworkElement>)list5, DelegateCache.ToNullableDemand ?? (DelegateCache.ToNullableDemand = new Func<NetworkElement, double?>(DelegateCache.Instance.ToNullableDemandCore)))));
                        val7.SetEnabledFlags(Enumerable.ToArray<bool>(Enumerable.Select<NetworkElement, bool>((IEnumerable<NetworkElement>)list5, DelegateCache.IsSegmentFlagged ?? (DelegateCache.IsSegmentFlagged = new Func<NetworkElement, bool>(DelegateCache.Instance.IsSegmentFlaggedCore)))));
                        List<NetworkElement> list6 = Enumerable.ToList<NetworkElement>(Enumerable.Where<NetworkElement>((IEnumerable<NetworkElement>)list5, DelegateCache.IsPositiveDemand ?? (DelegateCache.IsPositiveDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsPositiveDemandCore))));
                        bool flag16 = list6.Count > 0;
                        if (flag16)
                        {
                            // Lists at most six entry labels and adds a suffix when there are
                            // more. For example, 8 entries give six labels plus the suffix, and
                            // the singular or plural text follows the count.
                            i.Run.Context.Warnings().Add(i.Run.SliceLabeler(i.StartTime) + RuntimeGuard.Lookup(1924562068) + list6.Count.ToString((IFormatProvider)CultureInfo.CurrentCulture) + (list6.Count == 1 ? RuntimeGuard.Lookup(1924577355) : RuntimeGuard.Lookup(1924577379)) + string.Join(RuntimeGuard.Lookup(1924560001), Enumerable.Select<NetworkElement, string>(Enumerable.Take<NetworkElement>((IEnumerable<NetworkElement>)list6, 6), DelegateCache.ZoneLabel ?? (DelegateCache.ZoneLabel = new Func<NetworkElement, string>(DelegateCache.Instance.ZoneLabelCore)))) + ((list6.Count > 6) ? RuntimeGuard.Lookup(1924577681) : string.Empty) + RuntimeGuard.Lookup(1924545334));
                        }

                        // The sum of the slice's per-segment flow deltas, or 0 when no measured
                        // profile exists. BalanceZoneTotals subtracts it when averaging origin and
                        // destination totals.
                        double insufficientReleaseTarget = (dictionary.TryGetValue(i.StartTime, out var value) ? Enumerable.Sum((IEnumerable<double>)value.FlowDeltas) : 0.0);
                        BalanceZoneTotals((IList<NetworkElement>)list5, val7, i.Run.Context.IsPartial(), insufficientReleaseTarget, i.Run.SliceLabeler, i.Run.Context.Warnings());
                        // Bundles everything FratarRunner needs for this slice: selected and full
                        // zone entries, options, vehicle class, slice start as index, and the HOT
                        // record (null unless partial).
                        CorridorContext val9 = new CorridorContext();
                        val9.SetNetwork(i.Run.Network);
                        val9.SetCorridorDefinition(corridor);
                        val9.SetDemandClass(CorridorDemandClass.GeneralPurpose);
                        val9.SetSettings(a.GetOrigin());
                        val9.SetRecords((IList<NetworkElement>)list5);
                        val9.SetSecondaryRecords((IList<NetworkElement>)i.Run.Context.Profile().GetZoneEntries());
                        val9.SetOptions(i.Run.Context.Profile().GetOptions());
                        val9.SetIsEnabled(i.Run.Context.IsPartial());
                        val9.SetMode(val2);
                        val9.SetState(a.GetSelection());
                        val9.SetIndex(i.StartTime);
                        val9.SetResult(val8);
                        ContextHolder holder = FratarRunner.BuildDemandResult(val9, a.GetCancelToken(), (IProgress<Dimensions>)null);
                        // Any mode other than zero from the Fratar run fails the whole estimation,
                        // with the slice label and the holder's settings name in the message.
                        bool flag17 = !holder.IsModeZero();
                        if (flag17)
                        {
                            return Fail(i.Run.Context, RuntimeGuard.Lookup(1924577668) + i.Run.SliceLabeler(i.StartTime) + RuntimeGuard.Lookup(1924562068) + holder.GetSettingsName());
                        }

                        // The slice gets its own copy of the balanced values, so later changes to
                        // the slice do not reach the holder's import options.
                        val7.SetDemandMatrix((double[,])holder.GetImportOptions().Values.Clone());
                        val7.SetLabel(holder.GetSettingsName());
                        val7.SetProfile(holder);
                        i.Run.Context.Zones().Add(val7);
                    }

                    // A sample-count summary goes to the top of the warnings for complete
                    // contexts.
                    bool flag18 = run.Context.IsComplete();
                    if (flag18)
                    {
                        run.Context.Warnings().Insert(0, BuildSampleSummary(run.Context, run.SliceLabeler));
                    }

                    // Maps each link id to the first segment index where it appears; a link
                    // repeated in the schedule keeps its earliest position.
                    Dictionary<long, int> dictionary3 = new Dictionary<long, int>();
                    for (int i2 = 0; i2 < list.Count; i2++)
                    {
                        bool flag19 = !dictionary3.ContainsKey(list[i2].LinkID);
                        if (flag19)
                        {
                            dictionary3.Add(list[i2].LinkID, i2);
                        }
                    }

                    // Fills ForwardIndex with segment lists for general-purpose OD pairs; every
                    // slice's demand matrix is read through it in EvaluateSlice.
                    BuildOdSegmentIndex(run.Context, corridor, dictionary3, (IList<NetworkElement>)run.Context.Routes(), CorridorDemandClass.GeneralPurpose, DelegateCache.GetOdMatrix ?? (DelegateCache.GetOdMatrix = new Func<SignalParameters, double[,]>(DelegateCache.Instance.GetOdMatrixCore)), run.Context.ForwardIndex);

                    bool useHOT = run.Context.IsPartial();
                    if (useHOT)
                    {
                        // ReverseIndex is built only in partial mode, from FallbackRoutes and each
                        // slice's flow matrix.
                        BuildOdSegmentIndex(run.Context, corridor, dictionary3, (IList<NetworkElement>)run.Context.FallbackRoutes(), CorridorDemandClass.HOT, DelegateCache.GetHotOdMatrix ?? (DelegateCache.GetHotOdMatrix = new Func<SignalParameters, double[,]>(DelegateCache.Instance.GetHotOdMatrixCore)), run.Context.ReverseIndex);
                    }

                    foreach (SignalParameters slice in run.Context.Zones())
                    {
                        var j = new SliceSegmentLookup
                        {
                            Run = run,
                            Slice = slice
                        };
                        // A missing profile leaves value2 null, so Minimum, Maximum and Threshold
                        // stay null and the residuals are null.
                        dictionary.TryGetValue(j.Slice.GetPhaseCount(), out var value2);
                        // Minimum is the weighted base-hour flow, Maximum the weighted
                        // next-interval flow, and Threshold the unweighted sum of next-interval
                        // flows.
                        j.Slice.SetMinimum(value2?.BaseFlows != null ? new double?(j.Run.Context.WeightedSum((IList<double>)value2.BaseFlows)) : null);
                        j.Slice.SetMaximum(value2?.ScenarioFlows != null ? new double?(j.Run.Context.WeightedSum((IList<double>)value2.ScenarioFlows)) : null);
                        j.Slice.SetThreshold(value2?.ScenarioFlows != null ? new double?(Enumerable.Sum((IEnumerable<double>)value2.ScenarioFlows)) : null);
                        j.Slice.SetSampleValues(value2?.ScenarioSpeeds);
                        j.Slice.SetEntries(flag4 ? CollectMinuteReadings(a, list, j.Slice.GetPhaseCount()) : null);
                        j.Slice.SetResiduals(value2?.FlowDeltas);
                        double[] array = value2?.FlowDeltas;
                        if (array == null)
                        {
                            // Without measured deltas the slice is evaluated against zeros, one
                            // per segment, so the coefficient array still matches the segment
                            // count.
                            array = new double[list.Count];
                        }

                        EvaluateSlice(j.Run.Context, j.Slice, array);
                        // Records the coefficient total from EvaluateSlice before any calibration.
                        // Calibration later reports its shift as TimeStep minus this value.
                        j.Slice.SetStartTime(j.Slice.GetTimeStep());
                        j.Slice.SetLowerBounds(Enumerable.ToArray<double?>(Enumerable.Select<FreewaySegment, double?>((IEnumerable<FreewaySegment>)list, new Func<FreewaySegment, double?>(j.GetSegmentLaneCountForSlice))));
                    }

                    // Lists the slices that match HasSliceResultsCore, each shown as its Discount
                    // total and label.
                    List<SignalParameters> list7 = Enumerable.ToList<SignalParameters>(Enumerable.Where<SignalParameters>((IEnumerable<SignalParameters>)run.Context.Zones(), DelegateCache.HasSliceResults ?? (DelegateCache.HasSliceResults = new Func<SignalParameters, bool>(DelegateCache.Instance.HasSliceResultsCore))));
                    bool flag20 = list7.Count > 0;
                    if (flag20)
                    {
                        run.Context.Warnings().Add(RuntimeGuard.Lookup(1924577787) + string.Join(RuntimeGuard.Lookup(1924542309), Enumerable.Select<SignalParameters, string>((IEnumerable<SignalParameters>)list7, new Func<SignalParameters, string>(run.FormatSliceHeader))) + RuntimeGuard.Lookup(1924577636));
                    }

                    bool flag21 = flag4;
                    if (flag21)
                    {
                        // Route links use the mode's slow-speed and minimum-minute thresholds; the
                        // turn graph then covers every slice start. BuildCorridorResult reads this
                        // graph through Network().
                        List<RouteLink> times = FreewayAnalysis.BuildRouteLinks(a.GetLinks(), a.GetParameters(), run.Context.Mode().SlowSpeedMph(), run.Context.Mode().MinimumMinutes());
                        run.Context.SetNetwork(ConnectionBuilder.BuildTurnGraph((IList<FreewaySegment>)list, a.GetLinks(), a.GetParameters(), (IList<RouteLink>)times, (IList<int>)Enumerable.ToList<int>(Enumerable.Select<SignalParameters, int>((IEnumerable<SignalParameters>)run.Context.Zones(), DelegateCache.SliceIndexOf ?? (DelegateCache.SliceIndexOf = new Func<SignalParameters, int>(DelegateCache.Instance.SliceIndexOfCore)))), a.GetMaxIterations(), run.Context.Mode(), null));
                        run.Context.SetDescription(RuntimeGuard.Lookup(1924577981) + string.Join(RuntimeGuard.Lookup(1924560001), Enumerable.Select<SignalParameters, string>((IEnumerable<SignalParameters>)run.Context.Zones(), new Func<SignalParameters, string>(run.FormatSliceDemand))) + RuntimeGuard.Lookup(1924578045));

                        bool flag22 = run.Context.IsLocked();
                        if (flag22)
                        {
                            // Bottleneck records and their summary exist only for locked runs with
                            // measured data.
                            run.Context.SetEntries(BottleneckHelper.BuildRecords((IList<FreewaySegment>)list, (IEnumerable<SignalParameters>)run.Context.Zones(), run.Context.Network()));
                            run.Context.SetOutputPath(BottleneckHelper.BuildSummary((IList<DetectorReading>)run.Context.Entries()));
                        }
                    }

                    // Only considered when a bottleneck mask exists; each listed slice is shown as
                    // Threshold minus Maximum.
                    List<SignalParameters> list8 = ((run.Context.EnabledFlags() == null) ? new List<SignalParameters>() : Enumerable.ToList<SignalParameters>(Enumerable.Where<SignalParameters>((IEnumerable<SignalParameters>)run.Context.Zones(), DelegateCache.HasFlowCount ?? (DelegateCache.HasFlowCount = new Func<SignalParameters, bool>(DelegateCache.Instance.HasFlowCountCore)))));
                    bool flag23 = list8.Count > 0;
                    if (flag23)
                    {
                        var formatter = new SliceDeltaFormatter
                        {
                            Run = run,
                            Culture = CultureInfo.CurrentCulture
                        };
                        formatter.Run.Context.Warnings().Add(RuntimeGuard.Lookup(1924578176) + string.Join(RuntimeGuard.Lookup(1924542309), Enumerable.Select<SignalParameters, string>((IEnumerable<SignalParameters>)list8, new Func<SignalParameters, string>(formatter.FormatDeltaLabel))) + RuntimeGuard.Lookup(1924578111));
                    }

                    // Zones is non-empty here: the start list is non-empty and every loop pass
                    // either adds a slice or returns.
                    SignalParameters val11 = run.Context.Zones()[0];
                    double[] marginalWeights = (dictionary.TryGetValue(val11.GetPhaseCount(), out var value3) ? value3.BaseFlows : null);
                    // A primary slice is considered only when the first slice's base flows total
                    // at least 1, meaning traffic is already on the corridor when the first slice
                    // starts.
                    bool flag24 = marginalWeights != null && Enumerable.Sum((IEnumerable<double>)marginalWeights) >= 1.0;
                    if (flag24)
                    {
                        // The primary slice covers the hour before the first slice, so that slice
                        // must start at 3600 or later; for example, a first slice at 25200 gives a
                        // primary slice at 21600.
                        bool flag25 = val11.GetPhaseCount() >= 3600;
                        if (flag25)
                        {
                            RoutingContext runContext = run.Context;
                            SignalParameters obj11 = new SignalParameters();
                            obj11.SetPhaseCount(val11.GetPhaseCount() - 3600);
                            obj11.SetIsActive(true);
                            // Reuses copies of the first slice's matrices. Maximum takes the first
                            // slice's Minimum, so the primary hour is compared with the base-hour
                            // flow.
                            obj11.SetDemandMatrix((double[,])val11.GetDemandMatrix().Clone());
                            obj11.SetLabel(RuntimeGuard.Lookup(1924578363) + run.SliceLabeler(val11.GetPhaseCount()) + RuntimeGuard.Lookup(1924578327));
                            obj11.SetProfile(val11.GetProfile());
                            obj11.SetFlowMatrix((double[,])val11.GetFlowMatrix()?.Clone());
                            obj11.SetNetwork(val11.GetNetwork());
                            obj11.SetMinimum((double?)null);
                            obj11.SetMaximum(val11.GetMinimum());
                            obj11.SetSampleValues(value3?.BaseSpeeds);
                            obj11.SetEntries(flag4 ? CollectMinuteReadings(a, list, val11.GetPhaseCount() - 3600) : null);
                            runContext.SetPrimaryZone(obj11);
                            // The primary slice is evaluated against the first slice's base flows
                            // rather than against flow deltas.
                            EvaluateSlice(run.Context, run.Context.PrimaryZone(), marginalWeights);
                            run.Context.PrimaryZone().SetStartTime(run.Context.PrimaryZone().GetTimeStep());
                            // All-null lower bounds, sized to the segment count, since no capacity
                            // is queried for this slice.
                            run.Context.PrimaryZone().SetLowerBounds(new double?[list.Count]);
                            run.Context.Warnings().Add(RuntimeGuard.Lookup(1924578421) + Enumerable.Sum((IEnumerable<double>)marginalWeights).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924578406) + run.SliceLabeler(val11.GetPhaseCount()) + RuntimeGuard.Lookup(1924578395) + run.SliceLabeler(run.Context.PrimaryZone().GetPhaseCount()) + RuntimeGuard.Lookup(1924578723));
                        }
                        else
                        {
                            // When the first slice starts before 3600 no primary slice can be
                            // created, and only the warning is added.
                            run.Context.Warnings().Add(RuntimeGuard.Lookup(1924578421) + Enumerable.Sum((IEnumerable<double>)marginalWeights).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924578406) + run.SliceLabeler(val11.GetPhaseCount()) + RuntimeGuard.Lookup(1924578570));
                        }
                    }

                    bool flag26 = a.GetIsEnabled() && flag4;
                    if (flag26)
                    {
                        // Bottleneck adjustment needs both the enable flag and measured data.
                        // GetIsActive separately decides whether each regular slice is also
                        // calibrated.
                        ApplyBottleneckAdjustments(run.Network, corridor, run.Context, dictionary, a.GetIsActive(), run.SliceLabeler);
                    }

                    List<SignalParameters> obj4 = Enumerable.ToList<SignalParameters>(Enumerable.Where<SignalParameters>((IEnumerable<SignalParameters>)run.Context.Zones(), DelegateCache.HasNegativeBalance ?? (DelegateCache.HasNegativeBalance = new Func<SignalParameters, bool>(DelegateCache.Instance.HasNegativeBalanceCore))));
                    foreach (SignalParameters item in obj4)
                    {
                        // Reports the magnitude of Horizon, the coefficient total on segments that
                        // no modelled demand crosses, for each slice matching
                        // HasNegativeBalanceCore.
                        run.Context.Warnings().Add(RuntimeGuard.Lookup(1924579004) + run.SliceLabeler(item.GetPhaseCount()) + RuntimeGuard.Lookup(1924542309) + Math.Abs(item.GetHorizon()).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924578982));
                    }
                    result = run.Context;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Needs a successful context with a schedule, and throws ArgumentException otherwise. The
    /// first out list gets one lane set per schedule segment, to which each slice in AllZones adds
    /// a lane; the second receives the facility analysis.
    /// </summary>
    internal static CorridorSection BuildCorridorResult(VISSIMNetwork a, FreewayCorridorDefinition b, RoutingContext d, out List<SegmentLaneSet> e, out IList<CorridorSegmentInfo> i)
    {
        if (d?.Schedule() == null || d.Name() != null)
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924579010), RuntimeGuard.Lookup(1924578852));
        }

        // A connector view exists only for complete contexts and is disposed in the finally block.
        LinkCountOverride val = d.IsComplete() ? LinkConnectorQueries.CreateConnectorView(a, false) : null;
        CorridorSection result;
        try
        {
            e = Enumerable.ToList<SegmentLaneSet>(Enumerable.Select<FreewaySegment, SegmentLaneSet>((IEnumerable<FreewaySegment>)d.Schedule().GetSegments(), DelegateCache.ToSegmentRecord ?? (DelegateCache.ToSegmentRecord = new Func<FreewaySegment, SegmentLaneSet>(DelegateCache.Instance.ToSegmentRecordCore))));


            foreach (SignalParameters item in d.AllZones())
            {
                AppendSliceDemandLanes(a, b, d, item, e);
            }

            Dictionary<int, FactorSet> dictionary = GetBottleneckAdjustments(b, d);
            // Analysis uses the mode's per-lane congestion capacity and discharge headway, the
            // network's link capacities and the bottleneck adjustments, starting at index 0.
            i = new FreewayAnalyzer(d.Mode().CongestionCapacityPerLane(), d.Mode().DischargeHeadway(), CapacityCalculator.GetLinkCapacities(a), dictionary, (ControlMode?)null).AnalyzeFacility((IList<SegmentLaneSet>)e, 0);

            IList<CorridorSegmentInfo> val2 = SegmentPathBuilder.ExpandPaths((IList<SegmentLaneSet>)e, (IReadOnlyDictionary<int, FactorSet>)dictionary, d.Mode().DischargeHeadway());
            // The last argument but one tells the section whether any bottleneck adjustments
            // exist.
            CorridorSection val3 = CorridorSection.Build(a, b, d.Schedule(), (IList<SegmentLaneSet>)e, i, val2, false, dictionary.Count > 0, d.Mode());
            // With a bottleneck mask, each segment state that has assigned links gets the
            // context's weighted sum of its flows as density.
            bool flag = d.EnabledFlags() != null;
            if (flag)
            {
                foreach (LinkState item2 in Enumerable.Where<LinkState>((IEnumerable<LinkState>)val3.GetSegments(), DelegateCache.HasAssignedLinks ?? (DelegateCache.HasAssignedLinks = new Func<LinkState, bool>(DelegateCache.Instance.HasAssignedLinksCore))))
                {
                    item2.SetDensity(d.WeightedSum((IList<double>)item2.GetFlows()));
                }
            }

            bool flag2 = d.Network() != null;
            if (flag2)
            {
                foreach (LinkState item3 in val3.GetSegments())
                {
                    foreach (ControlRecord entry in item3.GetVehicles())
                    {
                        var j = new LinkEntryMatcher
                        {
                            LinkEntry = entry
                        };
                        // Records whose control name equals one fixed lookup text use
                        // OffsetSeconds as an index into the turn graph's links, with out-of-range
                        // offsets giving null. All other records are matched by key against
                        // StartTime among the candidates. With no match the record's demand state
                        // is set to null.
                        SimulationState val14 = ((j.LinkEntry.ControlName() == RuntimeGuard.Lookup(1924578857)) ? ((j.LinkEntry.OffsetSeconds() >= 0 && j.LinkEntry.OffsetSeconds() < d.Network().GetLinks().Count) ? d.Network().GetLinks()[j.LinkEntry.OffsetSeconds()] : null) : Enumerable.FirstOrDefault<SimulationState>((IEnumerable<SimulationState>)d.Network().GetCandidates(), new Func<SimulationState, bool>(j.MatchesEntryId)));
                        j.LinkEntry.DemandState(val14?.FindByIndex(item3.GetStartTime())?.GetDemandState());
                    }
                }
            }

            result = val3;
        }
        finally
        {
            if (val != null)
            {
                ((IDisposable)val).Dispose();
            }
        }


        return result;
    }

    /// <summary>
    /// Builds a corridor flow bag for one slice over [start, start+3600): a general-purpose matrix,
    /// plus a HOT matrix when the slice has a speed matrix. It then adds to each segment lane set
    /// the first lane of the matching check. Segment k takes check k, so checks must line up with
    /// the schedule's segments. First throws when no bundle's plan is this schedule.
    /// </summary>
    private static void AppendSliceDemandLanes(VISSIMNetwork a, FreewayCorridorDefinition b, RoutingContext d, SignalParameters e, List<SegmentLaneSet> i)
    {
        var j = new ContextMatcher
        {
            Context = d
        };
        List<CorridorDemandMatrix> list = new List<CorridorDemandMatrix>
        {
            new CorridorDemandMatrix(CorridorDemandClass.GeneralPurpose, j.Context.Routes(), e.GetCapacityMatrix())
        };
        bool flag = e.GetSpeedMatrix() != null;
        if (flag)
        {
            list.Add(new CorridorDemandMatrix(CorridorDemandClass.HOT, j.Context.FallbackRoutes(), e.GetSpeedMatrix()));
        }

        ScenarioResults val = CorridorFlowBuilder.BuildCorridorBag(a, b, j.Context.Profile().GetPathSet(), j.Context.Profile().GetOptions(), (IEnumerable<CorridorDemandMatrix>)list, e.GetPhaseCount(), e.GetPhaseCount() + 3600);
        RoutePlanBundle val5 = Enumerable.First<RoutePlanBundle>((IEnumerable<RoutePlanBundle>)val.GetEntries(), new Func<RoutePlanBundle, bool>(j.MatchesContext));
        for (int k = 0; k < i.Count; k++)
        {
            i[k].GetLanes().Add(val5.GetChecks()[k].GetLanes()[0]);
        }
    }

    /// <summary>
    /// Flags each in-range segment whose factor set has an optional factor. Returns null when none
    /// is flagged, or when any unflagged segment still needs adjustment. For example, {2: optional
    /// factor, 5: secondary scale 0.8 only} returns null because segment 5 is unresolved.
    /// </summary>
    private static bool[] GetBottleneckMask(FreewayCorridorDefinition a, RoutingContext b)
    {
        var filter = new BottleneckFilter();
        Dictionary<int, FactorSet> adjustments = GetBottleneckAdjustments(a, b);
        filter.FlaggedSegments = new bool[b.Schedule().GetSegments().Count];
        foreach (KeyValuePair<int, FactorSet> item in adjustments)
        {
            bool hasFactor = item.Value != null && item.Value.GetOptionalFactor().HasValue;
            bool flag = hasFactor && item.Key >= 0 && item.Key < filter.FlaggedSegments.Length;
            if (flag)
            {
                filter.FlaggedSegments[item.Key] = true;
            }
        }

        bool[] result;
        bool flag2 = !Enumerable.Any<bool>((IEnumerable<bool>)filter.FlaggedSegments, DelegateCache.IsTrue ?? (DelegateCache.IsTrue = new Func<bool, bool>(DelegateCache.Instance.IsTrueCore)));
        if (flag2)
        {
            result = null;
        }
        else
        {
            bool flag3 = Enumerable.Any<KeyValuePair<int, FactorSet>>((IEnumerable<KeyValuePair<int, FactorSet>>)adjustments, new Func<KeyValuePair<int, FactorSet>, bool>(filter.IsUnresolvedBottleneck));
            result = flag3 ? null : filter.FlaggedSegments;
        }

        return result;
    }

    private static Dictionary<int, FactorSet> GetBottleneckAdjustments(FreewayCorridorDefinition a, RoutingContext b)
    {
        // Missing corridor settings fall back to defaults. Keys are positions in the schedule's
        // segment list, resolved through its entry path id.
        return (a.Bottleneck ?? new CorridorBottleneckSettings()).AdjustmentsBySegmentIndex(b.Schedule().GetEntryPath().Id, b.Schedule().GetSegments());
    }

    /// <summary>
    /// Calibrates and applies slices in start order. Each ApplySliceToNetwork adds that slice's
    /// lanes to the model's base segments, so every later slice is evaluated on top of the demand
    /// already applied.
    /// </summary>
    private static void ApplyBottleneckAdjustments(VISSIMNetwork a, FreewayCorridorDefinition b, RoutingContext d, Dictionary<int, SegmentFlowProfile> e, bool i, Func<int, string> j)
    {
        Dictionary<int, FactorSet> val = GetBottleneckAdjustments(b, d);
        // Returns without any change unless at least one factor set satisfies the cached
        // HasNoAdjustmentsCore predicate.
        bool flag = !Enumerable.Any<FactorSet>((IEnumerable<FactorSet>)val.Values, DelegateCache.HasNoAdjustments ?? (DelegateCache.HasNoAdjustments = new Func<FactorSet, bool>(DelegateCache.Instance.HasNoAdjustmentsCore)));
        if (flag)
        {
            return;
        }

        var k = new CorridorModel(a, b, d, val);
        bool flag3 = d.PrimaryZone() != null;
        if (flag3)
        {
            // The primary slice is calibrated whenever it exists, regardless of the per-slice
            // flag, and is applied before any regular slice.
            CalibratePrimarySlice(k, d, j);
            k.ApplySliceToNetwork(d.PrimaryZone());
        }

        foreach (SignalParameters item in d.Zones())
        {
            e.TryGetValue(item.GetPhaseCount(), out var value);
            bool flag2 = i;
            if (flag2)
            {
                // A slice without a measured profile gets a null profile, and CalibrateSlice then
                // returns straight away; the slice is still applied.
                CalibrateSlice(k, d, item, value, j);
            }

            k.ApplySliceToNetwork(item);
        }
    }

    /// <summary>
    /// Searches for a demand multiplier between 1 and 4 that brings the evaluated output up to the
    /// target. Growth stops short of the target by at most the tolerance, and the bisection that
    /// follows works to a width of 0.002. Changes the slice's multiplier and EndTime only on
    /// success; otherwise only a warning is added.
    /// </summary>
    private static void CalibratePrimarySlice(CorridorModel a, RoutingContext b, Func<int, string> d)
    {
        var j = new SliceScaler
        {
            Context = b,
            Model = a
        };
        j.Slice = j.Context.PrimaryZone();
        j.Demands = (double[])j.Slice.GetCoefficients().Clone();
        // The target is the context's weighted sum of the slice's coefficients, which are the
        // base-hour flows from EvaluateSlice.
        double num = j.Context.WeightedSum((IList<double>)j.Demands);
        Func<double, double> func = new Func<double, double>(j.EvaluateScale);
        CultureInfo currentCulture = CultureInfo.CurrentCulture;
        // Tolerance is 0.5% of the target but never less than 1; for example, a target of 1,000
        // gives 5 and a target of 100 gives 1.
        double b2 = Math.Max(1.0, 0.005 * num);
        double low = 1.0;
        double num2 = 1.0;
        double num3 = func(1.0);
        // Already within tolerance at the unscaled multiplier, so nothing is changed.
        if (num3 >= num - b2)
        {
            return;
        }

        // Grows the multiplier by half each step, capped at 4: 1, 1.5, 2.25, 3.375, 4.0. low keeps
        // the last value that fell short.
        while (num3 < num - b2 && num2 < 4.0)
        {
            low = num2;
            num2 = Math.Min(4.0, num2 * 1.5);
            num3 = func(num2);
        }

        bool flag = num3 < num - b2;
        if (flag)
        {
            // Evaluates once more at 1.0, so the last evaluation before the warning is at the
            // unscaled multiplier.
            func(1.0);
            j.Context.Warnings().Add(RuntimeGuard.Lookup(1924578846) + 4.0.ToString(RuntimeGuard.Lookup(1924554142), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924578818) + num3.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924578882) + d(j.Slice.GetPhaseCount() + 3600) + RuntimeGuard.Lookup(1924579260) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924562068) + d(j.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924579216));
        }
        else
        {
            int num4 = 0;
            // Bisects the bracket: midpoints below the target raise low, others lower num2. The
            // accepted value is the upper end, which reached the target at or within tolerance.
            while (num4 < 30 && num2 - low > 0.002)
            {
                double num5 = (low + num2) / 2.0;
                bool flag2 = func(num5) < num;
                if (flag2)
                {
                    low = num5;
                }
                else
                {
                    num2 = num5;
                }

                num4++;
            }

            // The final evaluation is at the accepted multiplier, so the reported output and the
            // slice's TimeStep both reflect it.
            double num6 = func(num2);
            j.Slice.SetMultiplier(num2);
            // EndTime becomes the change in coefficient total since the slice was first evaluated.
            j.Slice.SetEndTime(j.Slice.GetTimeStep() - j.Slice.GetStartTime());
            j.Context.Warnings().Add(d(j.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924579109) + num2.ToString(RuntimeGuard.Lookup(1924573067), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563114) + j.Slice.GetTimeStep().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563080) + num6.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924578882) + d(j.Slice.GetPhaseCount() + 3600) + RuntimeGuard.Lookup(1924563143) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563007));
        }
    }

    /// <summary>
    /// Shifts slice demand, spread over segments by measured-flow weights, until the model residual
    /// meets the weighted next-interval flow. Returns early without any change when profile data is
    /// missing, the residual is already within tolerance, or the weights total under 1. A search
    /// that fails, or a shift out of proportion to its effect, is reverted and reported.
    /// </summary>
    private static void CalibrateSlice(CorridorModel a, RoutingContext b, SignalParameters d, SegmentFlowProfile e, Func<int, string> i)
    {
        var j = new SliceCalibrationState
        {
            Context = b,
            Slice = d,
            Model = a
        };
        double[] marginalWeights = e?.ScenarioFlows;
        bool flag = marginalWeights == null;
        if (flag)
        {
            return;
        }

        double num = j.Context.WeightedSum((IList<double>)marginalWeights);
        double num2 = Math.Max(1.0, 0.005 * num);
        j.OriginalDemands = (double[])j.Slice.GetCoefficients().Clone();
        // The model residual at the slice's current demand, with all previously applied slices
        // already in the base segments.
        double num3 = j.Model.EvaluateDemandResidual(j.Slice);
        bool flag2 = Math.Abs(num3 - num) <= num2;
        if (flag2)
        {
            return;
        }

        j.Weights = new double[j.OriginalDemands.Length];
        for (int k = 0; k < j.Weights.Length; k++)
        {
            // Segments the context marks enabled are weighted by next-interval plus base flow; all
            // other segments get zero weight.
            j.Weights[k] = (j.Context.IsEnabledAt(k) ? (e.ScenarioFlows[k] + (e.BaseFlows?[k] ?? 0.0)) : 0.0);
        }

        double num4 = Enumerable.Sum((IEnumerable<double>)j.Weights);
        bool flag3 = num4 < 1.0;
        if (flag3)
        {
            return;
        }

        for (int l = 0; l < j.Weights.Length; l++)
        {
            // Normalizing makes the weights sum to 1, so a total shift of 300 with weights 0.25
            // and 0.75 gives 75 and 225.
            j.Weights[l] /= num4;
        }

        Func<double, double> func = new Func<double, double>(j.EvaluateShift);
        CultureInfo currentCulture = CultureInfo.CurrentCulture;
        // The shift is capped at a quarter of GrowthRate, the slice's unscaled matrix total.
        double val = 0.25 * j.Slice.GetGrowthRate();
        bool flag4 = num3 < num;
        // The first step is the gap, raised to at least 50 and capped, and signed toward the
        // target. For example, a gap of 300 with a cap of 2,000 gives steps 300, 600, 1,200, 2,000
        // while the target is not yet reached.
        double num5 = Math.Min(val, Math.Max(50.0, Math.Abs(num - num3)));
        double num6 = 0.0;
        double num7 = (flag4 ? num5 : (0.0 - num5));
        double num8 = func(num7);
        while ((flag4 ? (num8 < num) : (num8 > num)) && Math.Abs(num7) < val)
        {
            num6 = num7;
            num7 = (flag4 ? 1.0 : (-1.0)) * Math.Min(val, Math.Abs(num7) * 2.0);
            num8 = func(num7);
        }

        // Even at the cap the output is still short of the target beyond tolerance, in the search
        // direction.
        bool flag5 = (flag4 ? (num8 < num - num2) : (num8 > num + num2));
        if (flag5)
        {
            // Evaluates at zero shift so the last evaluation is at the unshifted slice before
            // warning. The warning adds an extra note when the search was upward and the output
            // reached 95% of the model's last assigned-flow total.
            func(0.0);
            j.Context.Warnings().Add(RuntimeGuard.Lookup(1924562958) + i(j.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924563058) + num3.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563009) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563371) + Math.Abs(num7).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + (flag4 ? RuntimeGuard.Lookup(1924563341) : RuntimeGuard.Lookup(1924563358)) + RuntimeGuard.Lookup(1924563441) + num8.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563398) + ((flag4 && j.Model.GetLastResidual() > 0.0 && num8 >= 0.95 * j.Model.GetLastResidual()) ? RuntimeGuard.Lookup(1924563308) + j.Model.GetLastResidual().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563692) : RuntimeGuard.Lookup(1924563224)));
            return;
        }

        // Orders the bracket so num9 is the shift whose output is below the target and num10 the
        // one above it, for either search direction.
        double num9 = (flag4 ? num6 : num7);
        double num10 = (flag4 ? num7 : num6);
        int num11 = 0;
        // At most 40 bisection steps, stopping when the bracket is 0.5 wide or less.
        while (num11 < 40 && num10 - num9 > 0.5)
        {
            double num12 = (num9 + num10) / 2.0;
            bool flag6 = func(num12) < num;
            if (flag6)
            {
                num9 = num12;
            }
            else
            {
                num10 = num12;
            }

            num11++;
        }

        double num13 = func(num9);
        double num14 = func(num10);
        // When the lower end is closer to the target it is evaluated again. This matters because
        // the previous call was at the upper end, and the last evaluation decides the slice's
        // final state.
        bool flag7 = num - num13 < num14 - num;
        if (flag7)
        {
            num14 = func(num9);
        }

        // num15 is the coefficient-total change the chosen shift caused; num16 is how far the
        // residual moved from its starting value.
        double num15 = j.Slice.GetTimeStep() - j.Slice.GetStartTime();
        double num16 = Math.Abs(num14 - num3);
        // Rejects shifts that are large compared with their effect, using MaxDeviationFactor; the
        // slice is reset to zero shift and a warning explains the ratio.
        bool flag8 = Math.Abs(num15) > MaxDeviationFactor * Math.Max(num16, num2);
        if (flag8)
        {
            func(0.0);
            j.Context.Warnings().Add(RuntimeGuard.Lookup(1924562958) + i(j.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924563058) + num3.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563009) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563513) + Math.Abs(num15).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + (flag4 ? RuntimeGuard.Lookup(1924563341) : RuntimeGuard.Lookup(1924563358)) + RuntimeGuard.Lookup(1924563486) + num16.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + (flag4 ? RuntimeGuard.Lookup(1924563341) : RuntimeGuard.Lookup(1924563358)) + RuntimeGuard.Lookup(1924563577) + (flag4 ? RuntimeGuard.Lookup(1924563900) : RuntimeGuard.Lookup(1924563534)) + RuntimeGuard.Lookup(1924563872) + ((flag4 && j.Model.GetLastResidual() > 0.0 && num14 >= 0.95 * j.Model.GetLastResidual()) ? RuntimeGuard.Lookup(1924563308) + j.Model.GetLastResidual().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563692) : RuntimeGuard.Lookup(1924563224)));
            return;
        }

        // EndTime records the accepted shift, and the warning reports its sign and size.
        j.Slice.SetEndTime(num15);
        j.Context.Warnings().Add(RuntimeGuard.Lookup(1924563927) + num3.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924578882) + i(j.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924563732) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563723) + Math.Abs(j.Slice.GetEndTime()).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + ((j.Slice.GetEndTime() >= 0.0) ? RuntimeGuard.Lookup(1924563341) : RuntimeGuard.Lookup(1924563358)) + RuntimeGuard.Lookup(1924563817) + num14.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563007));
    }

    /// <summary>
    /// Does nothing unless the context succeeded and some slice matches NeedsDiagnosticsCore. It
    /// reruns the estimate with IsActive off, builds the rerun's corridor result, and warns for
    /// each real slice whose vehicle-record counts differ between the two sections.
    /// </summary>
    internal static void ReportLinkCountMismatches(AnalysisContext2 a, RoutingContext b, CorridorSection d)
    {
        if (a == null || b == null || b.Name() != null || d == null || !Enumerable.Any<SignalParameters>((IEnumerable<SignalParameters>)b.Zones(), DelegateCache.NeedsDiagnostics ?? (DelegateCache.NeedsDiagnostics = new Func<SignalParameters, bool>(DelegateCache.Instance.NeedsDiagnosticsCore))))
        {
            return;
        }

        bool flag = a.GetIsActive();
        RoutingContext rerunContext;
        try
        {
            // IsActive is restored in the finally block, so the caller's setting survives even
            // when the rerun throws.
            a.SetIsActive(false);
            rerunContext = EstimateCorridor(a);
        }
        finally
        {
            a.SetIsActive(flag);
        }

        // A failed rerun ends the check silently; BuildCorridorResult would throw on it.
        bool flag2 = rerunContext.Name() != null;
        if (!flag2)
        {
            List<SegmentLaneSet> segments;
            IList<CorridorSegmentInfo> operatingPoints;
            CorridorSection val2 = BuildCorridorResult(a.GetNetwork(), a.GetCorridor(), rerunContext, out segments, out operatingPoints);

            Func<int, string> intIdToVehicleName = a.GetFormatter() ?? new Func<int, string>(CorridorSection.FormatTimeRange);
            CultureInfo currentCulture = CultureInfo.CurrentCulture;

            foreach (SignalParameters item in Enumerable.Where<SignalParameters>((IEnumerable<SignalParameters>)b.Zones(), DelegateCache.IsRealSlice ?? (DelegateCache.IsRealSlice = new Func<SignalParameters, bool>(DelegateCache.Instance.IsRealSliceCore))))
            {
                var i = new SliceHolder
                {
                    Slice = item
                };
                LinkState original = Enumerable.FirstOrDefault<LinkState>((IEnumerable<LinkState>)d.GetSegments(), new Func<LinkState, bool>(i.MatchesOriginalSegment));
                LinkState rerun = Enumerable.FirstOrDefault<LinkState>((IEnumerable<LinkState>)val2.GetSegments(), new Func<LinkState, bool>(i.MatchesRerunSegment));
                // A slice is skipped when either section lacks its segment or the original segment
                // has no vehicle records.
                bool flag3 = original == null || rerun == null || original.GetVehicles().Count == 0;
                if (!flag3)
                {
                    // The original is counted with the CountsAllLinksCore predicate and the rerun
                    // with CountsLinkEntriesCore. The warning includes both counts, the original
                    // total, the rerun density and the slice Maximum when present.
                    int num = Enumerable.Count<ControlRecord>((IEnumerable<ControlRecord>)original.GetVehicles(), DelegateCache.CountsAllLinks ?? (DelegateCache.CountsAllLinks = new Func<ControlRecord, bool>(DelegateCache.Instance.CountsAllLinksCore)));
                    int num2 = Enumerable.Count<ControlRecord>((IEnumerable<ControlRecord>)rerun.GetVehicles(), DelegateCache.CountsLinkEntries ?? (DelegateCache.CountsLinkEntries = new Func<ControlRecord, bool>(DelegateCache.Instance.CountsLinkEntriesCore)));
                    bool flag4 = num == num2;
                    if (!flag4)
                    {
                        b.Warnings().Add(intIdToVehicleName(i.Slice.GetPhaseCount()) + RuntimeGuard.Lookup(1924564156) + num.ToString((IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924564104) + original.GetVehicles().Count.ToString((IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924564198) + num2.ToString((IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924564021) + rerun.GetDensity().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924563992) + (i.Slice.GetMaximum().HasValue ? (RuntimeGuard.Lookup(1924563982) + i.Slice.GetMaximum().Value.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture)) : string.Empty) + RuntimeGuard.Lookup(1924545334));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the HOT record first, when the slice has a speed matrix, followed by the
    /// general-purpose record; both carry the same status text.
    /// </summary>
    internal static List<CorridorODMEResultRecord> CreateSliceResults(RoutingContext a, SignalParameters b, FreewayCorridorDefinition d, SignalSettings e, SignalSettings i)
    {
        List<CorridorODMEResultRecord> list = new List<CorridorODMEResultRecord>();
        string text = BuildStatus(a, b);
        bool flag = b.GetSpeedMatrix() != null;
        if (flag)
        {
            list.Add(CreateHotResult(a, b, d, i, b.GetSpeedMatrix(), text));
        }

        list.Add(CreateGeneralResult(a, b, d, e));
        return list;
    }

    /// <summary>
    /// Converged is always true here; iteration and error figures come from the Fratar import
    /// result held by the slice profile. The matrix uses Routes() order and the scaled capacity
    /// matrix.
    /// </summary>
    internal static CorridorODMEResultRecord CreateGeneralResult(RoutingContext a, SignalParameters b, FreewayCorridorDefinition d, SignalSettings e)
    {
        FratarResult val = b.GetProfile().GetImportOptions();
        CorridorODMEResultRecord val2 = CreateResultRecord(d, CorridorDemandClass.GeneralPurpose, b.GetPhaseCount(), e, BuildStatus(a, b));
        val2.Converged = true;
        val2.Iterations = val.Iterations();
        val2.MaximumRowError = val.MaxRowDifference();
        val2.MaximumColumnError = val.MaxColumnDifference();
        val2.MaximumRelativeError = val.MaxRelativeDifference();
        val2.RowTargets = val.RowTargets().ToList();
        val2.ColumnTargets = val.ColumnTargets().ToList();
        FillResultMatrix(val2, (IList<NetworkElement>)a.Routes(), b.GetCapacityMatrix());
        return val2;
    }

    private static CorridorODMEResultRecord CreateHotResult(RoutingContext a, SignalParameters b, FreewayCorridorDefinition d, SignalSettings e, double[,] i, string j)
    {
        // Figures come from the slice's GetNetwork object, and the matrix uses FallbackRoutes
        // order with the supplied matrix. Partial runs create this record before the Fratar run
        // with an empty status.
        CorridorODMEResultRecord val = CreateResultRecord(d, CorridorDemandClass.HOT, b.GetPhaseCount(), e, j);
        val.Converged = b.GetNetwork().GetHasErrors();
        val.Iterations = b.GetNetwork().GetCount();
        val.MaximumRowError = b.GetNetwork().GetMinimum();
        val.MaximumColumnError = b.GetNetwork().GetMinimum();
        val.MaximumRelativeError = b.GetNetwork().GetMaximum();
        val.RowTargets = b.GetNetwork().GetWeights().ToList();
        val.ColumnTargets = b.GetNetwork().GetOffsets().ToList();
        FillResultMatrix(val, (IList<NetworkElement>)a.FallbackRoutes(), i);
        return val;
    }

    private static CorridorODMEResultRecord CreateResultRecord(FreewayCorridorDefinition a, CorridorDemandClass b, int d, SignalSettings e, string i)
    {
        // Every record spans exactly one slice, [start, start+3600). Missing vehicle-class
        // settings give id 0 and an empty name, and the timestamp is taken at creation in UTC.
        return new CorridorODMEResultRecord
        {
            CorridorId = a.Id,
            CorridorName = (a.Name ?? string.Empty),
            DemandClass = b,
            StartTime = d,
            EndTime = d + 3600,
            VehicleClassId = (e?.ID ?? 0),
            VehicleClassName = (e?.Name ?? string.Empty),
            EstimatedAtUtc = DateTime.UtcNow,
            Status = i
        };
    }

    /// <summary>
    /// Appends zone ids (invariant culture), names and street-light ids, then the matrix row by
    /// row: 3 zones give 9 values, d[0,0], d[0,1], d[0,2], d[1,0] and so on. The matrix must be at
    /// least n by n for n entries.
    /// </summary>
    private static void FillResultMatrix(CorridorODMEResultRecord a, IList<NetworkElement> b, double[,] d)
    {
        foreach (NetworkElement item in b)
        {
            bool flag = string.IsNullOrWhiteSpace(item.GetName());
            if (flag)
            {
                // A blank entry name throws; entries before it have already been appended to the
                // record.
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924564070));
            }

            a.ZoneIds.Add(item.ZoneId.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            a.ZoneKeys.Add(item.GetName());
            a.StreetLightZoneIdsAtRun.Add(item.StreetLightZoneId ?? string.Empty);
        }

        for (int i = 0; i < b.Count; i++)
        {
            for (int j = 0; j < b.Count; j++)
            {
                a.Values.Add(d[i, j]);
            }
        }
    }

    private static string BuildStatus(RoutingContext a, SignalParameters b)
    {
        // The status is the slice description, with a suffix added for complete contexts.
        return DescribeSlice(b) + (a.IsComplete() ? RuntimeGuard.Lookup(1924564409) : string.Empty);
    }

    /// <summary>
    /// Uses invariant culture so status text does not depend on machine settings. The text has
    /// three forms. Active slices show GrowthRate and TimeStep, plus the multiplier and Maximum
    /// when the multiplier exceeds 1.001. Inactive slices with TimeStep and EndTime both under 0.5
    /// in magnitude show only CapacityTotal. All other slices also show GrowthRate and signed
    /// StartTime and EndTime parts. A HOT suffix follows when a speed matrix exists.
    /// </summary>
    private static string DescribeSlice(SignalParameters a)
    {
        CultureInfo invariantCulture = CultureInfo.InvariantCulture;
        return RuntimeGuard.Lookup(1924564376) + (a.GetIsActive() ? (RuntimeGuard.Lookup(1924564677) + a.GetGrowthRate().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564522) + ((a.GetMultiplier() > 1.001) ? (a.GetTimeStep().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924542309) + a.GetMultiplier().ToString(RuntimeGuard.Lookup(1924573067), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564565) + a.GetMaximum().GetValueOrDefault().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564551)) : (a.GetTimeStep().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564480)))) : ((Math.Abs(a.GetTimeStep()) < 0.5 && Math.Abs(a.GetEndTime()) < 0.5) ? (RuntimeGuard.Lookup(1924562068) + a.GetCapacityTotal().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564649)) : (RuntimeGuard.Lookup(1924562068) + a.GetCapacityTotal().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564476) + a.GetGrowthRate().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + ((Math.Abs(a.GetStartTime()) < 0.5 && Math.Abs(a.GetEndTime()) >= 0.5) ? string.Empty : (((a.GetStartTime() >= 0.0) ? RuntimeGuard.Lookup(1924564417) : RuntimeGuard.Lookup(1924564434)) + Math.Abs(a.GetStartTime()).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + ((!(a.GetStartTime() >= 0.0)) ? RuntimeGuard.Lookup(1924564276) : RuntimeGuard.Lookup(1924564255)))) + ((Math.Abs(a.GetEndTime()) < 0.5) ? RuntimeGuard.Lookup(1924545334) : (((a.GetEndTime() >= 0.0) ? RuntimeGuard.Lookup(1924564417) : RuntimeGuard.Lookup(1924564434)) + Math.Abs(a.GetEndTime()).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)invariantCulture) + RuntimeGuard.Lookup(1924564320)))))) + ((a.GetSpeedMatrix() != null) ? RuntimeGuard.Lookup(1924564985) : string.Empty);
    }

    /// <summary>
    /// Reads measured flows for one slice. The base interval must match the start key exactly; the
    /// next interval is the exact key 60 later, or else the latest key strictly between them.
    /// FlowDeltas stays all zeros unless both intervals exist and the later one follows the base in
    /// the interval list.
    /// </summary>
    private static SegmentFlowProfile BuildFlowProfile(AnalysisContext2 a, List<FreewaySegment> b, int d, Func<int, string> e, List<string> i)
    {
        SegmentFlowProfile val = new SegmentFlowProfile();
        val.FlowDeltas = new double[b.Count];
        SegmentFlowProfile val2 = val;
        // Interval key = GetMaxIterations value + slice start / 60; a slice starting at 3600 with
        // offset 0 looks up key 60 and, for its next interval, key 120.
        int start = a.GetMaxIterations().Value + d / 60;

        int end = FindIntervalIndex(a.GetParameters(), start);
        int end2 = FindIntervalIndex(a.GetParameters(), start + 60);
        bool flag = end2 < 0;
        if (flag)
        {
            end2 = FindLatestIntervalBetween(a.GetParameters(), start, start + 60);
        }

        bool flag2 = end >= 0;
        if (flag2)
        {
            val2.BaseFlows = FreewayAnalysis.ComputeSegmentFlows((IList<FreewaySegment>)b, (IEnumerable<MeasurementSegment>)a.GetLinks(), a.GetParameters(), end, a.GetReporter());
            val2.BaseSpeeds = FreewayAnalysis.ComputeSegmentSpeeds((IList<FreewaySegment>)b, (IEnumerable<MeasurementSegment>)a.GetLinks(), a.GetParameters(), end);
        }

        bool flag3 = end2 >= 0;
        if (flag3)
        {
            val2.ScenarioFlows = FreewayAnalysis.ComputeSegmentFlows((IList<FreewaySegment>)b, (IEnumerable<MeasurementSegment>)a.GetLinks(), a.GetParameters(), end2, a.GetReporter());
            val2.ScenarioSpeeds = FreewayAnalysis.ComputeSegmentSpeeds((IList<FreewaySegment>)b, (IEnumerable<MeasurementSegment>)a.GetLinks(), a.GetParameters(), end2);
        }

        bool flag4 = val2.BaseFlows != null && val2.ScenarioFlows != null && end2 > end;
        if (flag4)
        {
            // The per-hour rate divides each flow difference by the key gap over 60. Keys 420 and
            // 465 give 0.75 hours, so a difference of 90 becomes 120, and the shorter-than-an-hour
            // gap adds a warning.
            double hours = (a.GetParameters().Intervals[end2].Item1 - a.GetParameters().Intervals[end].Item1) / 60.0;
            for (int i2 = 0; i2 < val2.FlowDeltas.Length; i2++)
            {
                val2.FlowDeltas[i2] = (val2.ScenarioFlows[i2] - val2.BaseFlows[i2]) / hours;
            }

            bool flag5 = hours < 0.999999999;
            if (flag5)
            {
                i.Add(RuntimeGuard.Lookup(1924565160) + ClockTimeHelper.FormatMinutesAsClock(a.GetParameters().Intervals[end2].Item2) + RuntimeGuard.Lookup(1924562068) + e(d) + RuntimeGuard.Lookup(1924565127));
            }
        }
        else
        {
            // One warning covers every case where a delta could not be formed, including a missing
            // base interval.
            i.Add(RuntimeGuard.Lookup(1924565212) + e(d) + RuntimeGuard.Lookup(1924565041));
        }

        return val2;
    }

    /// <summary>
    /// Stores the origin-side and adjusted totals on the slice. When they disagree, rescales every
    /// entry's volume so both sides meet at a common target. The slice is then marked locked with
    /// the target as its precision, and one warning explains the result.
    /// </summary>
    private static void BalanceZoneTotals(IList<NetworkElement> a, SignalParameters b, bool d, double e, Func<int, string> i, List<string> j)
    {
        double num = Enumerable.Sum<NetworkElement>(Enumerable.Where<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.IsSelectedDemand ?? (DelegateCache.IsSelectedDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsSelectedDemandCore))), DelegateCache.DemandValue ?? (DelegateCache.DemandValue = new Func<NetworkElement, double>(DelegateCache.Instance.DemandValueCore)));
        double num2 = Enumerable.Sum<NetworkElement>(Enumerable.Where<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.IsAdjustedDemand ?? (DelegateCache.IsAdjustedDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsAdjustedDemandCore))), DelegateCache.AdjustedValue ?? (DelegateCache.AdjustedValue = new Func<NetworkElement, double>(DelegateCache.Instance.AdjustedValueCore)));
        b.SetScale(num);
        b.SetShift(num2);
        // Skipped in partial mode, when either total is not positive, when the totals already
        // agree within max(0.01, 0.1% of the larger), or when any entry is fixed. For example,
        // 1,000 and 1,000.5 agree because 0.5 ≤ 1.0.
        bool flag = d || num <= 0.0 || num2 <= 0.0 || Math.Abs(num - num2) <= Math.Max(0.01, 0.001 * Math.Max(num, num2)) || Enumerable.Any<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.IsFixedDemand ?? (DelegateCache.IsFixedDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsFixedDemandCore)));
        if (flag)
        {
            return;
        }

        double num3 = Enumerable.Sum<NetworkElement>(Enumerable.Where<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.IsSourceDemand ?? (DelegateCache.IsSourceDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsSourceDemandCore))), new Func<NetworkElement, double>(GetAdjustedDemand));
        double num4 = Enumerable.Sum<NetworkElement>(Enumerable.Where<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.IsSinkDemand ?? (DelegateCache.IsSinkDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.IsSinkDemandCore))), new Func<NetworkElement, double>(GetAdjustedDemand));
        bool flag2 = Enumerable.Any<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.HasBalancedDemand ?? (DelegateCache.HasBalancedDemand = new Func<NetworkElement, bool>(DelegateCache.Instance.HasBalancedDemandCore))) && Math.Abs(num3 - num4) <= Math.Max(0.01, 0.001 * Math.Max(num3, num4));
        // When balanced entries exist and adjusted source and sink sums agree, the target is the
        // plain mean. Otherwise the flow-delta total is removed first: origins 1,000, destinations
        // 900 and e 40 give 930.
        double num5 = (flag2 ? ((num + num2) / 2.0) : ((num + num2 - e) / 2.0));
        bool flag3 = num5 <= 0.0;
        if (!flag3)
        {
            foreach (NetworkElement item in a)
            {
                double? volume = item.GetVolume();
                // Each entry is scaled by the target over its own side's total. From 930: origin
                // entries ×0.93, others ×1.0333. Null volumes stay null.
                double num6 = num5 / (item.AcceptsOrigin() ? num : num2);
                item.SetOrder(volume.HasValue ? new double?(volume.GetValueOrDefault() * num6) : null);
            }

            b.SetIsLocked(true);
            b.SetPrecision(num5);
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            string text = RuntimeGuard.Lookup(1924562068) + num5.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924564997) + (num5 / num).ToString(RuntimeGuard.Lookup(1924565114), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565102) + (num5 / num2).ToString(RuntimeGuard.Lookup(1924565114), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924556868);
            j.Add(!flag2 ? (i(b.GetPhaseCount()) + RuntimeGuard.Lookup(1924565081) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565433) + num2.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565394) + ((Math.Abs(e) < 0.5) ? RuntimeGuard.Lookup(1924565379) : (RuntimeGuard.Lookup(1924565279) + ((e >= 0.0) ? RuntimeGuard.Lookup(1924565371) : RuntimeGuard.Lookup(1924565367)) + Math.Abs(e).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565353))) + text) : (RuntimeGuard.Lookup(1924565747) + ((Enumerable.Count<NetworkElement>((IEnumerable<NetworkElement>)a, DelegateCache.CountsZoneEntries ?? (DelegateCache.CountsZoneEntries = new Func<NetworkElement, bool>(DelegateCache.Instance.CountsZoneEntriesCore))) == 1) ? RuntimeGuard.Lookup(1924565727) : RuntimeGuard.Lookup(1924565737)) + RuntimeGuard.Lookup(1924542309) + i(b.GetPhaseCount()) + RuntimeGuard.Lookup(1924565698) + num.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565558) + num2.ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924565524) + text));
        }
    }

    /// <summary>
    /// Returns the volume, with 0 for null. For one-way entries with both demand and speed present,
    /// the speed minus demand difference is subtracted: volume 500, speed 120, demand 100 gives
    /// 480.
    /// </summary>
    private static double GetAdjustedDemand(NetworkElement a)
    {
        double num = a.GetVolume().GetValueOrDefault();
        double result;
        if (!a.GetIsOneWay() || !a.GetDemand().HasValue || !a.GetSpeed().HasValue)
        {
            result = num;
        }
        else
        {
            result = num - (a.GetSpeed().Value - a.GetDemand().Value);
        }

        return result;
    }

    /// <summary>
    /// For every ordered pair of entries whose selected matrix cell exceeds 0.01 in any slice,
    /// stores the schedule segment indices its corridor links map to. Links absent from the map are
    /// dropped, duplicates removed and the rest ordered. A null link set gives an empty array.
    /// Pairs without demand get no key, so later accumulation never visits them.
    /// </summary>
    private static void BuildOdSegmentIndex(RoutingContext a, FreewayCorridorDefinition b, Dictionary<long, int> d, IList<NetworkElement> e, CorridorDemandClass i, Func<SignalParameters, double[,]> j, Dictionary<ValueTuple<int, int>, int[]> n)
    {
        var mapper = new LinkIndexMapper
        {
            MatrixSelector = j,
            LinkIndexMap = d
        };
        var x = new OdLinkContext();
        x.LinkMap = mapper;
        for (x.FromIndex = 0; x.FromIndex < e.Count; x.FromIndex++)
        {
            var t = new OdPairFilter();
            t.PathContext = x;
            for (t.LinkIndex = 0; t.LinkIndex < e.Count; t.LinkIndex++)
            {
                if (!Enumerable.Any<SignalParameters>((IEnumerable<SignalParameters>)a.Zones(), new Func<SignalParameters, bool>(t.IsPathFlagged)))
                {
                    continue;
                }

                HashSet<long> linkIds = CorridorFlowBuilder.ResolveCorridorLinks(a.Profile().GetOptions(), b, e[t.PathContext.FromIndex], e[t.LinkIndex], i);
                n[new ValueTuple<int, int>(t.PathContext.FromIndex, t.LinkIndex)] = ((linkIds == null) ? new int[0] : Enumerable.ToArray<int>(Enumerable.OrderBy<int, int>(Enumerable.Distinct<int>(Enumerable.Select<long, int>(Enumerable.Where<long>((IEnumerable<long>)linkIds, new Func<long, bool>(t.PathContext.LinkMap.LinkIndexMap.ContainsKey)), t.PathContext.LinkMap.LinkIndexLookup ?? (t.PathContext.LinkMap.LinkIndexLookup = new Func<long, int>(t.PathContext.LinkMap.GetLinkIndex)))), DelegateCache.ReduceKey ?? (DelegateCache.ReduceKey = new Func<int, int>(DelegateCache.Instance.ReduceKeyCore)))));
            }
        }
    }

    /// <summary>
    /// Sets Weights to all modelled demand crossing each segment, adding HOT flow when present.
    /// Each covered segment's ratio is its coefficient over that load, or over the upstream-only
    /// load when the segment is restricted. It then builds scaled copies of the matrices, and
    /// records the coefficient totals (TimeStep, Discount, Horizon) and the original and scaled
    /// matrix totals.
    /// </summary>
    private static void EvaluateSlice(RoutingContext a, SignalParameters b, double[] d)
    {
        int num = a.Schedule().GetSegments().Count;
        bool[] slowMask = GetSlowSegmentMask(a, b.GetPhaseCount());
        b.SetCoefficients(d);
        b.SetTimeStep(0.0);
        b.SetHorizon(0.0);
        b.SetDiscount(0.0);
        b.SetWeights(new double[num]);
        double[] array = new double[num];
        // array receives only the demand that reaches each segment at or before the first slow
        // segment on its path; with no slow mask, array equals Weights.
        AccumulateSegmentDemand(b.GetWeights(), array, a.ForwardIndex, b.GetDemandMatrix(), slowMask);
        if (b.GetFlowMatrix() != null)
        {
            AccumulateSegmentDemand(b.GetWeights(), array, a.ReverseIndex, b.GetFlowMatrix(), slowMask);
        }

        double[] array2 = new double[num];
        bool[] array3 = new bool[num];
        for (int i = 0; i < num; i++)
        {
            if (b.GetWeights()[i] >= 1.0)
            {
                // A segment is restricted when upstream-only demand is at least 1 and more than
                // half a vehicle below the full load.
                array3[i] = array[i] >= 1.0 && array[i] < b.GetWeights()[i] - 0.5;
                // Ratio = coefficient / load: a coefficient of 120 on a load of 1,200 gives 0.1,
                // which later raises each crossing OD cell by 10%.
                array2[i] = d[i] / (array3[i] ? array[i] : b.GetWeights()[i]);
                b.SetTimeStep(b.GetTimeStep() + d[i]);
                if (array3[i])
                {
                    b.SetDiscount(b.GetDiscount() + d[i]);
                }
            }
            else
            {
                // Segments with load under 1 cannot take a ratio; their coefficients build up in
                // Horizon.
                b.SetHorizon(b.GetHorizon() + d[i]);
            }
        }

        b.SetOffsets(new double[num]);
        b.SetCapacityMatrix(ScaleOdMatrix(b.GetDemandMatrix(), a.ForwardIndex, array2, array3, slowMask, b.GetOffsets()));
        // GrowthRate holds original matrix totals and CapacityTotal scaled totals; HOT totals are
        // added to both when a flow matrix exists.
        b.SetGrowthRate(SumMatrix(b.GetDemandMatrix()));
        b.SetCapacityTotal(SumMatrix(b.GetCapacityMatrix()));
        if (b.GetFlowMatrix() != null)
        {
            b.SetSpeedMatrix(ScaleOdMatrix(b.GetFlowMatrix(), a.ReverseIndex, array2, array3, slowMask, b.GetOffsets()));
            b.SetMinGap(SumMatrix(b.GetFlowMatrix()));
            b.SetMaxGap(SumMatrix(b.GetSpeedMatrix()));
            b.SetGrowthRate(b.GetGrowthRate() + b.GetMinGap());
            b.SetCapacityTotal(b.GetCapacityTotal() + b.GetMaxGap());
        }
    }

    /// <summary>
    /// Flags segments whose bottleneck profile value at the slice start is below 0.999999. Returns
    /// null when the feature is off, there are no compositions, or nothing is flagged.
    /// </summary>
    private static bool[] GetSlowSegmentMask(RoutingContext a, int b)
    {
        bool[] result;
        if (!BottleneckAdjustmentsEnabled || a.CompositionsById() == null)
        {
            result = null;
        }
        else
        {
            bool[] array = new bool[a.Schedule().GetSegments().Count];
            bool flag = false;
            foreach (KeyValuePair<int, FactorSet> item in a.CompositionsById())
            {
                bool flag2 = item.Key >= 0 && item.Key < array.Length && FreewayAnalyzer.ProfileValueAt(item.Value, b) < 0.999999;
                if (flag2)
                {
                    flag = (array[item.Key] = true);
                }
            }

            result = (flag ? array : null);
        }

        return result;
    }

    /// <summary>
    /// Returns the first index in path order whose flag is set. Returns int.MaxValue when there is
    /// no mask or no flagged index, so every index then counts as upstream.
    /// </summary>
    private static int FirstFlaggedSegment(int[] a, bool[] b)
    {
        if (b != null)
        {
            foreach (int num in a)
            {
                bool flag = b[num];
                if (flag)
                {
                    return num;
                }
            }
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Adds each OD cell's value to every segment on its path in a, but to b only for index values
    /// up to the first slow segment's index.
    /// </summary>
    private static void AccumulateSegmentDemand(double[] a, double[] b, Dictionary<ValueTuple<int, int>, int[]> d, double[,] e, bool[] i)
    {
        foreach (KeyValuePair<ValueTuple<int, int>, int[]> item in d)
        {
            double value = e[item.Key.Item1, item.Key.Item2];
            int limit = FirstFlaggedSegment(item.Value, i);
            foreach (int index in item.Value)
            {
                a[index] += value;
                if (index <= limit)
                {
                    b[index] += value;
                }
            }
        }
    }

    /// <summary>
    /// Returns a scaled copy of the matrix; the input matrix is left unchanged. Each cell is
    /// multiplied by 1 plus the sum of ratios on its path segments, floored at 0, and the scaled
    /// value is added to every path segment's offset. Ratios count for segments at or before the
    /// first slow segment, and for later segments that are not restricted.
    /// </summary>
    private static double[,] ScaleOdMatrix(double[,] a, Dictionary<ValueTuple<int, int>, int[]> b, double[] d, bool[] e, bool[] i, double[] j)
    {
        var mask = new SegmentValueMask
        {
            SegmentMask = e,
            SegmentValues = d
        };
        double[,] array = (double[,])a.Clone();
        foreach (KeyValuePair<ValueTuple<int, int>, int[]> item in b)
        {
            var filter = new SegmentPathFilter
            {
                SegmentFilter = mask,
                MaxPassIndex = FirstFlaggedSegment(item.Value, i)
            };
            Func<int, double> selector = filter.SegmentFilter.SegmentValueSelector ?? (filter.SegmentFilter.SegmentValueSelector = new Func<int, double>(filter.SegmentFilter.GetSegmentValue));
            // Example: path [3, 4, 7], slow segment 4, segment 7 restricted, ratios 0.1 and 0.05
            // on 3 and 4. The factor is 1.15, so a cell of 200 becomes 230. The floor at 0 keeps
            // cells non-negative when ratios sum below −1.
            double num3 = Math.Max(0.0, 1.0 + Enumerable.Sum<int>(Enumerable.Where<int>((IEnumerable<int>)item.Value, new Func<int, bool>(filter.IsIncludedSegment)), selector));
            double num4 = a[item.Key.Item1, item.Key.Item2] * num3;
            array[item.Key.Item1, item.Key.Item2] = num4;
            foreach (int key in item.Value)
            {
                j[key] += num4;
            }
        }

        return array;
    }

    /// <summary>
    /// Honours each dimension's lower and upper bounds, so arrays not based at zero are summed
    /// fully.
    /// </summary>
    private static double SumMatrix(double[,] a)
    {
        int lowerBound = a.GetLowerBound(0);
        int upperBound = a.GetUpperBound(0);
        int lowerBound2 = a.GetLowerBound(1);
        int upperBound2 = a.GetUpperBound(1);
        double num = 0.0;
        for (int i = lowerBound; i <= upperBound; i++)
        {
            for (int j = lowerBound2; j <= upperBound2; j++)
            {
                double num2 = a[i, j];
                num += num2;
            }
        }

        return num;
    }


    private static Dictionary<NetworkElement, double?> CollectZoneDemands(VISSIMNetwork a, RoutingContext b, FreewayCorridorDefinition d, IEnumerable<FreewayCorridorDefinition> e, int i, VehicleClass j)
    {
        // Applies general-purpose demand without measured flows and snapshots each non-null
        // entry's resulting demand. The zone entries keep this demand until the next application
        // overwrites it.
        DemandFlowHelper.ApplyCorridorDemand(a, (IList<NetworkElement>)b.Profile().GetZoneEntries(), d, e, i, CorridorDemandClass.GeneralPurpose, j, b.IsPartial(), (IReadOnlyDictionary<string, double>)null);
        Dictionary<NetworkElement, double?> dictionary = new Dictionary<NetworkElement, double?>();
        foreach (NetworkElement item in b.Profile().GetZoneEntries())
        {
            bool flag = item != null;
            if (flag)
            {
                dictionary[item] = item.GetDemand();
            }
        }

        return dictionary;
    }


    /// <summary>
    /// For each slice, counts entries with both target and scaled values against entries with a
    /// target. Identical lines collapse into one, with an extra suffix when there are several
    /// slices. Otherwise each line is labelled with its slice.
    /// </summary>
    private static string BuildSampleSummary(RoutingContext a, Func<int, string> b)
    {
        var builder = new SummaryBuilder
        {
            SliceLabeler = b
        };
        CultureInfo currentCulture = CultureInfo.CurrentCulture;
        builder.Lines = new List<string>();
        foreach (SignalParameters slice in a.Zones())
        {
            var filter = new SliceBinFilter
            {
                Slice = slice
            };
            double?[] targets = filter.Slice.GetTargetValues();
            int num = ((targets == null) ? 0 : Enumerable.Count<double?>((IEnumerable<double?>)targets, DelegateCache.HasValue ?? (DelegateCache.HasValue = new Func<double?, bool>(DelegateCache.Instance.HasValueCore))));
            int num2 = ((filter.Slice.GetScaledValues() == null || filter.Slice.GetTargetValues() == null) ? 0 : Enumerable.Count<int>(Enumerable.Range(0, filter.Slice.GetTargetValues().Length), new Func<int, bool>(filter.IsValidSegment)));
            builder.Lines.Add(num2.ToString((IFormatProvider)currentCulture) + RuntimeGuard.Lookup(1924530603) + num.ToString((IFormatProvider)currentCulture));
        }

        return ((Enumerable.Count<string>(Enumerable.Distinct<string>((IEnumerable<string>)builder.Lines)) == 1) ? (RuntimeGuard.Lookup(1924566005) + builder.Lines[0] + RuntimeGuard.Lookup(1924565972) + ((a.Zones().Count > 1) ? RuntimeGuard.Lookup(1924565814) : string.Empty)) : (RuntimeGuard.Lookup(1924565942) + string.Join(RuntimeGuard.Lookup(1924542309), Enumerable.Select<SignalParameters, string>((IEnumerable<SignalParameters>)a.Zones(), new Func<SignalParameters, int, string>(builder.FormatSummaryLine))))) + RuntimeGuard.Lookup(1924565805);
    }

    /// <summary>
    /// Looks up the road's capacity entry keyed by the slice start and converts its default
    /// capacity to double. A missing road, map or entry gives null.
    /// </summary>
    private static double? GetLinkCapacity(VISSIMNetwork a, long b, int d)
    {
        LinkModel road = a.GetRoad(b);
        CapacityByVehicleType val;
        int? num;
        if (road?.GetMapItems() == null || !road.GetMapItems().TryGetValue(d, out val))
        {
            num = null;
        }
        else
        {
            num = val?.GetDefaultCapacity();
        }

        double? result;
        if (!num.HasValue)
        {
            result = null;
        }
        else
        {
            result = new double?((double)num.GetValueOrDefault());
        }

        return result;
    }

    /// <summary>
    /// Collects a speed reading for every interval whose key lies in the inclusive range start to
    /// start + 60, using the same key formula as BuildFlowProfile. Readings are sorted with the
    /// cached key; null is returned when none fall in range.
    /// </summary>
    private static List<OptionalValueSet> CollectMinuteReadings(AnalysisContext2 a, List<FreewaySegment> b, int d)
    {
        int elapsedSeconds = a.GetMaxIterations().Value + d / 60;

        var obj = new List<OptionalValueSet>();
        for (int i = 0; i < a.GetParameters().Intervals.Count; i++)
        {
            int segIdx = a.GetParameters().Intervals[i].Item1;
            if (segIdx >= elapsedSeconds && segIdx <= elapsedSeconds + 60)
            {
                OptionalValueSet reading = new OptionalValueSet();
                reading.SetRowIndex(segIdx);
                reading.SetValues(FreewayAnalysis.ComputeSegmentSpeeds((IList<FreewaySegment>)b, (IEnumerable<MeasurementSegment>)a.GetLinks(), a.GetParameters(), i));
                obj.Add(reading);
            }
        }


        return (obj.Count > 0) ? Enumerable.ToList<OptionalValueSet>((IEnumerable<OptionalValueSet>)Enumerable.OrderBy<OptionalValueSet, int>((IEnumerable<OptionalValueSet>)obj, DelegateCache.OrderByIndex ?? (DelegateCache.OrderByIndex = new Func<OptionalValueSet, int>(DelegateCache.Instance.OrderByIndexCore)))) : null;
    }

    /// <summary>
    /// Exact key match; List.FindIndex returns −1 when none matches.
    /// </summary>
    private static int FindIntervalIndex(InrixHeatmapState a, int b)
    {
        var matcher = new TimeMatcher
        {
            TargetTime = b
        };
        return a.Intervals.FindIndex(new Predicate<ValueTuple<int, int>>(matcher.MatchesTime));
    }

    /// <summary>
    /// Picks the largest key strictly between the bounds, so neither bound itself is chosen;
    /// returns −1 when none exists.
    /// </summary>
    private static int FindLatestIntervalBetween(InrixHeatmapState a, int b, int d)
    {
        int result = -1;
        for (int i = 0; i < a.Intervals.Count; i++)
        {
            if (a.Intervals[i].Item1 > b && a.Intervals[i].Item1 < d && (result < 0 || a.Intervals[i].Item1 > a.Intervals[result].Item1))
            {
                result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Marks the context as failed by giving it a name; callers treat any non-null Name as failure.
    /// </summary>
    private static RoutingContext Fail(RoutingContext a, string b)
    {
        a.SetName(b);
        return a;
    }

    private sealed class SegmentPathFilter
    {
        public int MaxPassIndex;

        public SegmentValueMask SegmentFilter;

        internal bool IsIncludedSegment(int a)
        {
            // Compares index values: a segment counts when it is at or before the first slow
            // segment, or is not restricted.
            return a <= MaxPassIndex || !SegmentFilter.SegmentMask[a];
        }
    }

    private sealed class SegmentFlowProfile
    {
        /// <summary>
        /// Weighted later by the context; filled only when the base interval was found.
        /// </summary>
        internal double[] BaseFlows;

        internal double[] ScenarioFlows;

        /// <summary>
        /// Per-hour change from base to next interval; stays all zeros when either interval is
        /// missing.
        /// </summary>
        internal double[] FlowDeltas;

        internal double?[] ScenarioSpeeds;

        internal double?[] BaseSpeeds;
    }

    private sealed class OdPairFilter
    {
        public int LinkIndex;

        public OdLinkContext PathContext;

        internal bool IsPathFlagged(SignalParameters a)
        {
            // A pair counts when the cell picked by the selector exceeds 0.01 for the current row
            // and column.
            return PathContext.LinkMap.MatrixSelector(a)[PathContext.FromIndex, LinkIndex] > 0.01;
        }
    }

    private sealed partial class SliceCalibrationState
    {
        public RoutingContext Context;

        public SignalParameters Slice;

        /// <summary>
        /// Copy of the slice coefficients taken before calibration starts.
        /// </summary>
        public double[] OriginalDemands;

        /// <summary>
        /// Per-segment share of the shift; sums to 1 after normalisation, with zero for segments
        /// the context does not enable.
        /// </summary>
        public double[] Weights;

        public CorridorModel Model;
    }

    private sealed class SummaryBuilder
    {
        public List<string> Lines;

        public Func<int, string> SliceLabeler;

        /// <summary>
        /// The index comes from Select's position, so Lines must follow the same order as Zones.
        /// </summary>
        internal string FormatSummaryLine(SignalParameters a, int b)
        {
            return Lines[b] + RuntimeGuard.Lookup(1924576896) + SliceLabeler(a.GetPhaseCount());
        }
    }

    private sealed partial class CorridorModel
    {
        private readonly VISSIMNetwork network;

        private readonly FreewayCorridorDefinition corridor;

        private readonly RoutingContext context;

        private readonly Dictionary<int, FactorSet> adjustments;

        private readonly IReadOnlyDictionary<int, double> capacities;

        /// <summary>
        /// Grows as each slice is applied, so every later evaluation includes the demand of all
        /// slices applied before it.
        /// </summary>
        private readonly List<SegmentLaneSet> baseSegments;

        /// <summary>
        /// The assigned-flow total from the most recent residual evaluation; CalibrateSlice
        /// compares it with the search output when writing warnings.
        /// </summary>
        private double lastResidual;

        internal CorridorModel(VISSIMNetwork a, FreewayCorridorDefinition b, RoutingContext d, Dictionary<int, FactorSet> e)
        {
            network = a;
            corridor = b;
            context = d;
            adjustments = e;
            // Capacities are read once, when the model is built, and reused for every evaluation.
            capacities = CapacityCalculator.GetLinkCapacities(a);
            baseSegments = CreateSegments();
        }

        /// <summary>
        /// Builds fresh segments that copy the lanes already applied, adds this slice's lanes, and
        /// analyses the facility. It stores the counted segments' assigned-flow sum and returns
        /// their assigned-error sum; the shared base segments are left unchanged.
        /// </summary>
        internal double EvaluateDemandResidual(SignalParameters a)
        {
            List<SegmentLaneSet> segments = CreateSegments();
            for (int i = 0; i < segments.Count; i++)
            {
                segments[i].GetLanes().AddRange((IEnumerable<TimeWindowSettings>)baseSegments[i].GetLanes());
            }

            AppendSliceDemandLanes(network, corridor, context, a, segments);
            List<CorridorSegmentInfo> counted = Enumerable.ToList<CorridorSegmentInfo>(Enumerable.Where<CorridorSegmentInfo>((IEnumerable<CorridorSegmentInfo>)new FreewayAnalyzer(context.Mode().CongestionCapacityPerLane(), context.Mode().DischargeHeadway(), capacities, adjustments, (ControlMode?)null).AnalyzeFacility((IList<SegmentLaneSet>)segments, 0), new Func<CorridorSegmentInfo, bool>(IsCountedSegment)));
            SetLastResidual(Enumerable.Sum<CorridorSegmentInfo>((IEnumerable<CorridorSegmentInfo>)counted, SelectorCache.AssignedFlowSelector ?? (SelectorCache.AssignedFlowSelector = new Func<CorridorSegmentInfo, double>(SelectorCache.Instance.AssignedFlowCore))));
            return Enumerable.Sum<CorridorSegmentInfo>((IEnumerable<CorridorSegmentInfo>)counted, SelectorCache.AssignedErrorSelector ?? (SelectorCache.AssignedErrorSelector = new Func<CorridorSegmentInfo, double>(SelectorCache.Instance.AssignedErrorCore)));
        }

        internal double GetLastResidual()
        {
            return lastResidual;
        }

        private void SetLastResidual(double a)
        {
            lastResidual = a;
        }

        internal void ApplySliceToNetwork(SignalParameters a)
        {
            AppendSliceDemandLanes(network, corridor, context, a, baseSegments);
        }

        private List<SegmentLaneSet> CreateSegments()
        {
            return Enumerable.ToList<SegmentLaneSet>(Enumerable.Select<FreewaySegment, SegmentLaneSet>((IEnumerable<FreewaySegment>)context.Schedule().GetSegments(), SelectorCache.SegmentFactory ?? (SelectorCache.SegmentFactory = new Func<FreewaySegment, SegmentLaneSet>(SelectorCache.Instance.SegmentFactoryCore))));
        }

        private bool IsCountedSegment(CorridorSegmentInfo a)
        {
            // Passes the segment info's LaneCount value to the context's IsEnabledAt.
            return context.IsEnabledAt(a.LaneCount());
        }

        internal sealed partial class SelectorCache
        {
            /// <summary>
            /// Static delegates created on first use and reused by every CorridorModel.
            /// </summary>
            public static Func<CorridorSegmentInfo, double> AssignedFlowSelector;

            public static Func<CorridorSegmentInfo, double> AssignedErrorSelector;

            public static Func<FreewaySegment, SegmentLaneSet> SegmentFactory;

            public static readonly SelectorCache Instance = new SelectorCache();
        }
    }

    /// <summary>
    /// Per-call state reached by the label helpers and segment lookups of one RunEstimation.
    /// </summary>
    private sealed class EstimationRun
    {
        public VISSIMNetwork Network;

        public Func<int, string> SliceLabeler;

        public RoutingContext Context;

        internal string FormatSliceHeader(SignalParameters a)
        {
            // Shows the slice's Discount total, followed by its label.
            return a.GetDiscount().ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924576896) + SliceLabeler(a.GetPhaseCount());
        }

        internal string FormatSliceDemand(SignalParameters a)
        {
            return SliceLabeler(a.GetPhaseCount()) + RuntimeGuard.Lookup(1924540373) + LinkSelection.DescribeStatuses((IEnumerable<DemandKind>)Context.EvaluateValues(a));
        }
    }

    private sealed class SliceBinFilter
    {
        public SignalParameters Slice;

        internal bool IsValidSegment(int a)
        {
            // Counts a position only when both its target and its scaled value are present.
            return Slice.GetTargetValues()[a].HasValue && Slice.GetScaledValues()[a].HasValue;
        }
    }

    private sealed class SegmentTimeLookup
    {
        public int StartTime;

        public EstimationRun Run;

        internal double? GetSegmentLaneCount(FreewaySegment a)
        {
            // Link capacity of the segment's link at the slice start, or null.
            return GetLinkCapacity(Run.Network, a.LinkID, StartTime);
        }

        internal double? GetSegmentRoadCount(FreewaySegment a)
        {
            // The road's connector value at the slice start, converted to double; null when there
            // is none.
            int? value = LinkConnectorQueries.GetConnectorValue(Run.Network.GetRoad(a.LinkID), StartTime);
            return value.HasValue ? new double?((double)value.GetValueOrDefault()) : null;
        }
    }

    private sealed class TimeMatcher
    {
        public int TargetTime;

        internal bool MatchesTime(ValueTuple<int, int> a)
        {
            // Exact equality on the interval key.
            return a.Item1 == TargetTime;
        }
    }

    private sealed class SliceSegmentLookup
    {
        public SignalParameters Slice;

        public EstimationRun Run;

        internal double? GetSegmentLaneCountForSlice(FreewaySegment a)
        {
            // Same capacity lookup, keyed by the slice's own start.
            return GetLinkCapacity(Run.Network, a.LinkID, Slice.GetPhaseCount());
        }
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Static delegates created on first use and shared by all calls; the Instance object
        /// supplies the predicate and selector methods they wrap.
        /// </summary>
        public static Func<FreewayPathDefinition, bool> IsAnyPathEnabled;

        public static Func<int, int> OrderedKey;

        public static Func<FreewayPathDefinition, bool> IsPathActive;

        public static Func<FreewayPathRecord, bool> IsFirstPathMatch;

        public static Func<NetworkElement, double?> ToNullableDemand;

        public static Func<NetworkElement, bool> IsSegmentFlagged;

        public static Func<NetworkElement, bool> IsPositiveDemand;

        public static Func<NetworkElement, string> ZoneLabel;

        public static Func<SignalParameters, double[,]> GetOdMatrix;

        public static Func<SignalParameters, double[,]> GetHotOdMatrix;

        public static Func<SignalParameters, bool> HasSliceResults;

        public static Func<SignalParameters, int> SliceIndexOf;

        public static Func<SignalParameters, bool> HasFlowCount;

        public static Func<SignalParameters, bool> HasNegativeBalance;

        public static Func<FreewaySegment, SegmentLaneSet> ToSegmentRecord;

        public static Func<LinkState, bool> HasAssignedLinks;

        public static Func<bool, bool> IsTrue;

        public static Func<double, bool> IsPositiveValue;

        public static Func<FactorSet, bool> HasNoAdjustments;

        public static Func<SignalParameters, bool> NeedsDiagnostics;

        public static Func<SignalParameters, bool> IsRealSlice;

        public static Func<ControlRecord, bool> CountsAllLinks;

        public static Func<ControlRecord, bool> CountsLinkEntries;

        public static Func<NetworkElement, bool> IsSelectedDemand;

        public static Func<NetworkElement, double> DemandValue;

        public static Func<NetworkElement, bool> IsAdjustedDemand;

        public static Func<NetworkElement, double> AdjustedValue;

        public static Func<NetworkElement, bool> IsFixedDemand;

        public static Func<NetworkElement, bool> IsSourceDemand;

        public static Func<NetworkElement, bool> IsSinkDemand;

        public static Func<NetworkElement, bool> HasBalancedDemand;

        public static Func<NetworkElement, bool> CountsZoneEntries;

        public static Func<int, int> ReduceKey;

        public static Func<double?, bool> HasValue;

        public static Func<OptionalValueSet, int> OrderByIndex;

        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed class SliceDeltaFormatter
    {
        public CultureInfo Culture;

        public EstimationRun Run;

        internal string FormatDeltaLabel(SignalParameters a)
        {
            // Threshold minus Maximum: the raw next-interval flow total less its weighted sum.
            return (a.GetThreshold().Value - a.GetMaximum().Value).ToString(RuntimeGuard.Lookup(1924548024), (IFormatProvider)Culture) + RuntimeGuard.Lookup(1924577013) + Run.SliceLabeler(a.GetPhaseCount()) + RuntimeGuard.Lookup(1924577022);
        }
    }

    private sealed class ContextMatcher
    {
        public RoutingContext Context;

        internal bool MatchesContext(RoutePlanBundle a)
        {
            // Reference equality, so only the bundle built from this exact schedule object
            // matches.
            return (object)a.GetPlan() == (object)Context.Schedule();
        }
    }

    private sealed class LinkIndexMapper
    {
        public Func<SignalParameters, double[,]> MatrixSelector;

        public Dictionary<long, int> LinkIndexMap;

        public Func<long, int> LinkIndexLookup;

        internal int GetLinkIndex(long a)
        {
            // The dictionary indexer throws for unknown links; BuildOdSegmentIndex filters with
            // ContainsKey first.
            return LinkIndexMap[a];
        }
    }

    private sealed partial class SliceHolder
    {
        public SignalParameters Slice;
    }

    private sealed class LinkEntryMatcher
    {
        public ControlRecord LinkEntry;

        internal bool MatchesEntryId(SimulationState a)
        {
            // Matches a candidate whose key equals the record's StartTime.
            return a.GetKey() == LinkEntry.StartTime();
        }
    }

    private sealed class AdjustedDemandSet
    {
        public Dictionary<NetworkElement, double?> BaseDemands;

        public Dictionary<NetworkElement, double?> AdjustedDemands;

        internal double? GetBaseDemand(NetworkElement a)
        {
            // An entry missing from the snapshot gives null rather than throwing.
            return BaseDemands.TryGetValue(a, out var value) ? value : null;
        }

        internal double? GetAdjustedDemandValue(NetworkElement a)
        {
            return AdjustedDemands.TryGetValue(a, out var value) ? value : null;
        }
    }

    private sealed partial class SliceScaler
    {
        public RoutingContext Context;

        public SignalParameters Slice;

        public double[] Demands;

        public CorridorModel Model;
    }

    private sealed class SegmentValueMask
    {
        public bool[] SegmentMask;

        public double[] SegmentValues;

        public Func<int, double> SegmentValueSelector;

        internal double GetSegmentValue(int a)
        {
            // The ratio computed by EvaluateSlice for the given segment index.
            return SegmentValues[a];
        }
    }

    private sealed class BottleneckFilter
    {
        public bool[] FlaggedSegments;

        /// <summary>
        /// True for an in-range, unflagged segment that still needs adjustment: its secondary scale
        /// is below 0.999999, or any secondary factor is positive. One such segment makes
        /// GetBottleneckMask return null.
        /// </summary>
        internal bool IsUnresolvedBottleneck(KeyValuePair<int, FactorSet> a)
        {
            bool result;
            if (a.Value != null && a.Key >= 0 && a.Key < FlaggedSegments.Length && !FlaggedSegments[a.Key])
            {
                if (!(a.Value.GetSecondaryScale() < 0.999999))
                {
                    Dictionary<int, double> factors = a.Value.GetSecondaryFactors();
                    result = factors != null && Enumerable.Any<double>((IEnumerable<double>)factors.Values, DelegateCache.IsPositiveValue ?? (DelegateCache.IsPositiveValue = new Func<double, bool>(DelegateCache.Instance.IsPositiveValueCore)));
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }
    }

    private sealed class OdLinkContext
    {
        /// <summary>
        /// The current row index, shared with the OdPairFilter that walks the columns.
        /// </summary>
        public int FromIndex;

        public LinkIndexMapper LinkMap;
    }
}
