/*
 * Computes demand volumes for one time period and writes them onto the network's connectors,
 * parking lots, vehicle inputs, routing decisions and routes. ExportDemandVolumes builds
 * RouteSettings from the segmentBased flag and the user settings, then runs
 * RouteFlowBuilder.AssignFlows to get a FlowResult. It reports a diagnostic for each flagged
 * source and builds a summary. Every new PassByComboVolume is created in local dictionaries first,
 * and only then is any network object updated, so a cancellation thrown during the build leaves
 * existing volumes untouched. CreateVolume is the shared helper that produces each
 * per-vehicle-type volume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using CorridorEditor;
using VHelper;

internal static partial class DemandExporter
{
    internal static void ExportDemandVolumes(VISSIMNetwork vissimNetwork, TimePeriod period, bool segmentBased, IProgress<int> progress, CancellationToken cancellationToken)
    {
        // The context carries the network, period and flow result so its hea member can be passed
        // as a selector to the LINQ calls below.
        ExportContext context = new ExportContext();
        context.network = vissimNetwork;
        context.options = period;

        RouteSettings settings = new RouteSettings();
        settings.SetCountWholeLinks(VHelper.Properties.Settings.Default.ConsiderPartialRoute);
        settings.SetIncludeReverseLinks(VHelper.Properties.Settings.Default.CalculateParkingDemand);
        settings.SetUnroutedPolicy(VHelper.Properties.Settings.Default.DiscardUndecidedVolumes ? UnroutedChoicePolicy.Discard : UnroutedChoicePolicy.Keep);
        // The segmentBased flag flips several options together: routing all vehicles, one-way
        // links and skipping external links apply only in whole-link mode, while turns,
        // per-segment counting and shortest paths apply only in segment mode.
        settings.SetRouteAllVehicles(!segmentBased);
        settings.SetAllowTurns(segmentBased);
        settings.SetCountingMode(segmentBased ? WholeLinkCountingMode.PerSegment : WholeLinkCountingMode.WholeLink);
        settings.SetAllowOneWay(!segmentBased);
        settings.SetSkipExternal(!segmentBased);
        settings.SetUseShortestPath(segmentBased);
        // Skipping internal links and the path-count ceiling do not depend on the mode.
        settings.SetSkipInternal(true);
        settings.SetMaxPathCount(2000000);

        if (progress != null)
        {
            // Progress is optional, and the milestones 4, 85 and 95 mark the end of setup, flow
            // assignment and volume building.
            progress.Report(4);
        }

        // Flow assignment receives the token, so a cancellation can throw here before any volume
        // is built.
        context.volumes = RouteFlowBuilder.AssignFlows(context.network, context.options, settings, cancellationToken);

        foreach (SourceDescriptor descriptor in context.volumes.tra().Where(DelegateCache.Instance.hds))
        {
            // The diagnostic is placed at the first connector, among the descriptor's codes mapped
            // through hea, that passes the hds filter; with no such connector the default Point is
            // used.
            LinkConnector connector = descriptor.GetCodes().Select<long, LinkConnector>(context.hea).FirstOrDefault(DelegateCache.Instance.hds);
            DiagnosticReporter.Report(
                context.network,
                StringTable.Lookup(114482474) + descriptor.Source,
                descriptor.GetPath(),
                descriptor.GetIsEnabled() ? StringTable.Lookup(114482462) : StringTable.Lookup(114482491),
                connector == null ? default(Point) : connector.uqb(),
                default(ParkingKind?),
                default(long?),
                default(long?),
                default(long?),
                default(PlacementIssue),
                false,
                default(VISSIMDiagnosticIssues),
                default(IssueSeverity),
                descriptor.GetCodes().Count == 0 ? null : descriptor.GetCodes());
        }

        // The summary stays null when trh() is true, and is later passed as null to
        // ApplyPeriodSettings.
        string summary = context.volumes.trh() ? null : BuildSummary(segmentBased, context.volumes);

        if (progress != null)
        {
            progress.Report(85);
        }

        // These dictionaries collect every result before anything is assigned to the network.
        Dictionary<long, Dictionary<int, PassByComboVolume>> segmentVolumes = new Dictionary<long, Dictionary<int, PassByComboVolume>>();
        Dictionary<long, Dictionary<int, Dictionary<string, double>>> segmentProfiles = new Dictionary<long, Dictionary<int, Dictionary<string, double>>>();
        Dictionary<long, PassByComboVolume> connectorVolumes = new Dictionary<long, PassByComboVolume>();
        Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> connectorProfiles = new Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>>();
        context.routeProfiles = new Dictionary<string, List<IReadOnlyDictionary<int, double>>>();

        if (segmentBased)
        {
            FillSegmentVolumes(context.network, context.volumes, cancellationToken, segmentVolumes, segmentProfiles);
        }
        else
        {
            foreach (LinkConnector connector in context.network.LinkConnectorsDict.Values)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Each connector gets a fresh volume from its tqt() entry, and this loop checks
                // for cancellation on every connector.
                connectorVolumes.Add(connector.ID, CreateVolume(context.network, context.volumes.tqt()[connector.ID]));

                IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>> profiles;
                // A connector with no tqv() entry gets an empty profile dictionary rather than
                // none, so the lookup in the assignment loop below finds a key for every
                // connector.
                connectorProfiles.Add(connector.ID, context.volumes.tqv().TryGetValue(connector.ID, out profiles)
                    ? profiles.ToDictionary<KeyValuePair<string, IReadOnlyDictionary<int, double>>, string, IReadOnlyDictionary<int, double>>(DelegateCache.Instance.hds, context.hea)
                    : new Dictionary<string, IReadOnlyDictionary<int, double>>());
            }
        }

        Dictionary<VehicleInput, PassByComboVolume> inputVolumes = context.network.VehicleInputs.Values.ToDictionary<VehicleInput, VehicleInput, PassByComboVolume>(DelegateCache.Instance.hds, context.hea);
        Dictionary<VISSIMParkingLot, PassByComboVolume> lotVolumes = context.network.ParkingLots.Values.ToDictionary<VISSIMParkingLot, VISSIMParkingLot, PassByComboVolume>(DelegateCache.Instance.hds, context.hea);
        Dictionary<RoutingDecision, PassByComboVolume> decisionVolumes = new Dictionary<RoutingDecision, PassByComboVolume>();
        Dictionary<RoutingDecision, PassByComboVolume> decisionTotals = new Dictionary<RoutingDecision, PassByComboVolume>();
        Dictionary<RouteEndMarker, PassByComboVolume> routeVolumes = new Dictionary<RouteEndMarker, PassByComboVolume>();
        Dictionary<string, PassByComboVolume> comboVolumes = new Dictionary<string, PassByComboVolume>();

        if (!segmentBased)
        {
            IReadOnlyDictionary<int, double> volume;
            foreach (RoutingDecision decision in context.network.StaticRoutingDecisions.Values)
            {
                // A decision missing from trd() or bkj() gets a volume reset to the vehicle types
                // with no values added.
                decisionVolumes.Add(decision, CreateVolume(context.network, context.volumes.trd().TryGetValue(decision.ID, out volume) ? volume : null));
                decisionTotals.Add(decision, CreateVolume(context.network, context.volumes.bkj().TryGetValue(decision.ID, out volume) ? volume : null));
            }

            foreach (RouteEndMarker route in context.network.LinkConnectorsDict.Values.SelectMany<LinkConnector, RouteEndMarker>(DelegateCache.Instance.uth))
            {
                IReadOnlyDictionary<int, double> routeVolume = null;
                // Only routes whose RoutingType equals the default value are looked up by a key
                // built from the decision ID and the route ID; other routes get a volume with no
                // values added.
                if (route.RoutingType == default)
                {
                    string key = StringTable.Lookup(114482545) + route.RouteDecisionID.ToString() + StringTable.Lookup(114315568) + route.RouteID.ToString();
                    context.volumes.tre().TryGetValue(key, out routeVolume);
                }

                routeVolumes.Add(route, CreateVolume(context.network, routeVolume));
            }

            foreach (KeyValuePair<string, IReadOnlyDictionary<int, double>> combo in context.volumes.tqw())
            {
                // The stored key drops its first character and turns dots into hyphens, so a key
                // like "k1.2" becomes "1-2"; two source keys that collapse to the same result
                // would make Add throw.
                comboVolumes.Add(combo.Key.Substring(1).Replace('.', '-'), CreateVolume(context.network, combo.Value));
            }
        }

        if (progress != null)
        {
            progress.Report(95);
        }

        // This is the last cancellation check, and the assignments below run to completion.
        cancellationToken.ThrowIfCancellationRequested();

        foreach (LinkConnector connector in context.network.LinkConnectorsDict.Values)
        {
            if (segmentBased)
            {
                // The lookups cannot miss, because FillSegmentVolumes added an entry for every
                // connector in the same LinkConnectorsDict.
                connector.gvt(segmentVolumes[connector.ID]);
                connector.gvt(segmentProfiles[connector.ID]);
            }
            else
            {
                connector.DemandVolumeByVehicleType = connectorVolumes[connector.ID];
                connector.gvt(connectorProfiles[connector.ID]);
                // In whole-link mode upk() and upq() are cleared, while uog() is cleared in both
                // modes.
                connector.upk().Clear();
                connector.upq().Clear();
            }

            connector.uog().Clear();
        }

        foreach (KeyValuePair<VISSIMParkingLot, PassByComboVolume> lot in lotVolumes)
        {
            lot.Key.DemandVolumeByVehicleType = lot.Value;
        }

        foreach (KeyValuePair<VehicleInput, PassByComboVolume> input in inputVolumes)
        {
            // Only the per-vehicle-type volume is copied into the input's vij() object, not the
            // PassByComboVolume itself.
            input.Key.vij().VolumebyVehicleType = input.Value.VolumebyVehicleType;
        }

        if (!segmentBased)
        {
            // The combo dictionary replaces the network's existing one as a whole rather than
            // being merged into it.
            context.network.PassByComboVolumeDict = comboVolumes;
            foreach (KeyValuePair<RoutingDecision, PassByComboVolume> decision in decisionVolumes)
            {
                decision.Key.btx(decision.Value);
            }

            foreach (KeyValuePair<RoutingDecision, PassByComboVolume> decision in decisionTotals)
            {
                decision.Key.bty(decision.Value);
            }

            foreach (KeyValuePair<RouteEndMarker, PassByComboVolume> route in routeVolumes)
            {
                route.Key.AvailableVolumebyVT = route.Value;
            }
        }

        // Parking demand is passed only when reverse links were included in the route settings;
        // otherwise null is passed.
        context.network.SetParkingDemand(settings.GetIncludeReverseLinks() ? context.volumes.tqz() : null);
        context.network.ApplyPeriodSettings(context.options, segmentBased, settings.GetIncludeReverseLinks(), summary, context.volumes.trb());
    }

    private static string BuildSummary(bool segmentBased, FlowResult volumes)
    {
        // Totals are summed over tqy() and trg() values, and the ratio falls back to 0 when the
        // total is 0 so there is no division by zero.
        double total = volumes.tqy().Values.Sum();
        double assigned = volumes.trg().Values.Sum();
        // At most three example lines are taken from the sources passing hdt.
        List<string> examples = volumes.tra()
            .Where(DelegateCache.Instance.hdt)
            .Select<SourceDescriptor, string>(DelegateCache.Instance.utg)
            .Take(3)
            .ToList();

        return (segmentBased ? StringTable.Lookup(114302550) : StringTable.Lookup(114482553))
            + StringTable.Lookup(114482504)
            + assigned.ToString(StringTable.Lookup(114296274), CultureInfo.CurrentCulture)
            + StringTable.Lookup(114344663)
            + total.ToString(StringTable.Lookup(114296274), CultureInfo.CurrentCulture)
            + StringTable.Lookup(114482858)
            + (total > 0d ? assigned / total : 0d).ToString(StringTable.Lookup(114482877), CultureInfo.CurrentCulture)
            + StringTable.Lookup(114482820)
            + (volumes.trb().Count > 0 ? StringTable.Lookup(114327192) + volumes.trb().Count.ToString() + StringTable.Lookup(114482694) : StringTable.Lookup(114482880))
            + Environment.NewLine + Environment.NewLine
            + string.Join(Environment.NewLine + Environment.NewLine, examples)
            + Environment.NewLine + Environment.NewLine
            + StringTable.Lookup(114483117);
    }

    private static void FillSegmentVolumes(VISSIMNetwork network, FlowResult volumes, CancellationToken cancellationToken, Dictionary<long, Dictionary<int, PassByComboVolume>> segmentVolumes, Dictionary<long, Dictionary<int, Dictionary<string, double>>> segmentProfiles)
    {
        foreach (LinkConnector connector in network.LinkConnectorsDict.Values)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Dictionary<int, PassByComboVolume> volumeBySegment = new Dictionary<int, PassByComboVolume>();
            Dictionary<int, Dictionary<string, double>> profileBySegment = new Dictionary<int, Dictionary<string, double>>();
            Link3 link = connector as Link3;
            // Segment bounds come from the keys of a Link3's tvd(), and any other connector is
            // treated as a single segment from 0 to its Length; n bounds give n-1 segments, so
            // fewer than two bounds give none.
            double[] bounds = link != null ? link.tvd().Keys.ToArray() : new double[] { 0d, connector.Length };
            IReadOnlyList<VolumeSlice> slices = volumes.tqx()[connector.ID];
            // sliceIndex only moves forward across segments, which relies on both bounds and
            // slices being in ascending distance order.
            int sliceIndex = 0;

            for (int segment = 0; segment < bounds.Length - 1; segment++)
            {
                double midpoint = (bounds[segment] + bounds[segment + 1]) / 2d;
                // Slices whose ciu() is at or before the midpoint are skipped. With bounds 0 and
                // 100 (midpoint 50) and slices (0, ciu 40) and (40, ciu 120), the first slice is
                // skipped and the second is chosen because its start, 40, is at or before 50.
                while (sliceIndex < slices.Count && slices[sliceIndex].ciu() <= midpoint)
                {
                    sliceIndex++;
                }

                // If the next slice starts after the midpoint, or no slice is left, the segment
                // gets a volume with no values added and an empty profile.
                VolumeSlice slice = sliceIndex < slices.Count && slices[sliceIndex].StartDistance <= midpoint ? slices[sliceIndex] : null;
                volumeBySegment.Add(segment, CreateVolume(network, slice?.tva()));
                profileBySegment.Add(segment, slice == null
                    ? new Dictionary<string, double>()
                    : slice.tvb().ToDictionary<KeyValuePair<string, double>, string, double>(DelegateCache.Instance.hds, DelegateCache.Instance.uti));
            }

            segmentVolumes.Add(connector.ID, volumeBySegment);
            segmentProfiles.Add(connector.ID, profileBySegment);
        }
    }

    /// <summary>
    /// The volume is first reset to every network vehicle type; vehicle types that are absent from
    /// values keep the reset value, and null values yields the reset volume alone.
    /// </summary>
    private static PassByComboVolume CreateVolume(VISSIMNetwork network, IEnumerable<KeyValuePair<int, double>> values)
    {
        PassByComboVolume volume = new PassByComboVolume();
        volume.ResetToVehicleTypes(network.VehicleTypes);
        if (values != null)
        {
            foreach (KeyValuePair<int, double> pair in values)
            {
                volume[pair.Key] = pair.Value;
            }
        }

        return volume;
    }

    /// <summary>
    /// Looks for a stored profile under the key that has the same count and for which every entry
    /// of the new profile satisfies candidate.hec; the first match is returned, otherwise the new
    /// profile is stored and returned.
    /// </summary>
    private static IReadOnlyDictionary<int, double> InternProfile(Dictionary<string, List<IReadOnlyDictionary<int, double>>> profiles, string key, IReadOnlyDictionary<int, double> profile)
    {
        List<IReadOnlyDictionary<int, double>> candidates;
        if (!profiles.TryGetValue(key, out candidates))
        {
            // The assignment inside Add gives the new list both to the dictionary and to
            // candidates.
            profiles.Add(key, candidates = new List<IReadOnlyDictionary<int, double>>());
        }

        foreach (IReadOnlyDictionary<int, double> existing in candidates)
        {
            ProfileCandidate candidate = new ProfileCandidate();
            candidate.profile = existing;
            if (candidate.profile.Count == profile.Count && profile.All(candidate.hec))
            {
                return candidate.profile;
            }
        }

        candidates.Add(profile);
        return profile;
    }

    private static PassByComboVolume ComputeInputVolume(VISSIMNetwork network, VehicleInput input, TimePeriod period)
    {
        PassByComboVolume volume = CreateVolume(network, null);
        SignalPlanEntry composition;
        // An input whose vik() has no composition, or a composition whose shares sum to 0 or less,
        // gets a volume with no values added.
        if (!network.VehicleCompositions.TryGetValue(input.vik(), out composition))
        {
            return volume;
        }

        double totalShare = composition.FloatValues().Values.Sum<float>(DelegateCache.Instance.hds);
        if (totalShare <= 0d)
        {
            return volume;
        }

        // Overlap is the length of the intersection of the period window and the input's time
        // window, clamped at 0 when the two do not meet.
        double overlap = Math.Max(0f, Math.Min((float)period.GetInputEnd(), input.EndTime) - Math.Max((float)period.GetWorkingStart(), input.StartTime));
        foreach (KeyValuePair<int, float> share in composition.FloatValues())
        {
            // The hourly volume is scaled by the overlap and split by share; for example, Volume
            // 1200 with an overlap of 900 and a share of 0.25 out of a total of 1 gives
            // 1200*900/3600*0.25 = 75.
            volume[share.Key] = input.Volume * overlap / 3600d * share.Value / totalShare;
        }

        return volume;
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// A single shared instance whose members serve as the predicates and selectors passed to
        /// the LINQ calls above.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed partial class ExportContext
    {
        public VISSIMNetwork network;
        public Dictionary<string, List<IReadOnlyDictionary<int, double>>> routeProfiles;
        public TimePeriod options;
        public FlowResult volumes;
    }

    private sealed partial class ProfileCandidate
    {
        public IReadOnlyDictionary<int, double> profile;
    }
}
