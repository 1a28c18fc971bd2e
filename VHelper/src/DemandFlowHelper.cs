/*
 * Works out per-vehicle-class values for freeway corridor paths and writes them back onto each
 * path as a total, a general-purpose share and an express share, then sets order and comment text
 * from those values. Values come from the network's links first and its connectors second, with
 * fallbacks to adjacent links for transfer connectors and to the path's own link. The entry points
 * are ApplyCorridorDemand and ProcessCorridorPaths. ApplyPathDemand must fill all three values
 * before SyncPathDemand derives one from the others. SetPathStatus, ClearExpressDemand and
 * AssignGeneralDemand then read those stored values to set order and comment. Paths are mutated in
 * place, and per-path results depend on the call order of these passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;
using Views;

internal static partial class DemandFlowHelper
{
    /// <summary>
    /// Total-mode shortcut: only the Total entry of the class record is read, and there is never a
    /// fallback.
    /// </summary>
    internal static int ResolveLinkValue<TLink>(IReadOnlyDictionary<long, TLink> links, long linkId, int vehicleClassNumber, out bool hasValue)
        where TLink : LinkModel
    {
        return ResolveLinkValueCore(links, linkId, vehicleClassNumber, VehicleClass.Total, false, out hasValue);
    }

    /// <summary>
    /// Looks up the capacity record for one vehicle class on one link and picks a value by
    /// selection mode, falling back to Total only where the mode and the path kind agree. hasValue
    /// tells a real zero apart from a missing entry, because both return 0.
    /// </summary>
    internal static int ResolveLinkValueCore<TLink>(IReadOnlyDictionary<long, TLink> links, long linkId, int vehicleClassNumber, VehicleClass selectionMode, bool expressPath, out bool hasValue)
        where TLink : LinkModel
    {
        hasValue = false;

        CapacityByVehicleType classValues = null;
        // Any missing piece (dictionary, link, class map or class entry) ends the lookup with 0
        // and hasValue false rather than throwing.
        if (links == null || !links.TryGetValue(linkId, out var link) || link?.GetMapItems() == null ||
            !link.GetMapItems().TryGetValue(vehicleClassNumber, out classValues) || classValues == null)
        {
            return 0;
        }

        if (classValues.TryGetCapacity(selectionMode, out var selectionValue))
        {
            hasValue = true;
            return selectionValue;
        }

        // Express mode falls back to Total only on an express path, and GeneralPurpose mode only
        // on a non-express path. Total mode never falls back because Total was already tried.
        // Example: GeneralPurpose on an express path with only a Total of 800 gives 0 and no
        // value.
        var fallBackToTotal = selectionMode == VehicleClass.Express
            ? expressPath
            : selectionMode == VehicleClass.GeneralPurpose && !expressPath;
        if (fallBackToTotal && classValues.TryGetCapacity(VehicleClass.Total, out var totalValue))
        {
            hasValue = true;
            return totalValue;
        }

        return 0;
    }

    /// <summary>
    /// Resolves an id that may name either a link or a connector. Ids of zero or below are rejected
    /// before any lookup.
    /// </summary>
    internal static bool TryResolveNetworkValue(
        VISSIMNetwork network,
        long linkOrConnectorId,
        int vehicleClassNumber,
        VehicleClass selectionMode,
        bool expressPath,
        out int value)
    {
        value = 0;
        if (network == null || linkOrConnectorId <= 0)
        {
            return false;
        }

        // Links are tried before connectors, so an id present in both dictionaries always resolves
        // from the link.
        value = ResolveLinkValueCore<LinkGeometry>(network.Links, linkOrConnectorId, vehicleClassNumber, selectionMode, expressPath, out var hasValue);
        if (hasValue)
        {
            return true;
        }

        value = ResolveLinkValueCore<SegmentProfile>(network.Connectors, linkOrConnectorId, vehicleClassNumber, selectionMode, expressPath, out hasValue);
        return hasValue;
    }

    /// <summary>
    /// Resolves one class value for a path by trying several sources in turn. First it tries the
    /// path's connector or link id, adding in the values of its members. Next, for internal
    /// transfers, it tries the link adjoining the connector. Last it tries the path's own LinkId.
    /// The first source that yields a value wins.
    /// </summary>
    internal static bool TryResolvePathValue(
        VISSIMNetwork network,
        NetworkElement path,
        int vehicleClassNumber,
        VehicleClass selectionMode,
        HashSet<long> expressLinkNumbers,
        out int value,
        HashSet<long> suppressedLinkIds)
    {
        value = 0;
        if (network == null || path == null)
        {
            return false;
        }

        var linkOrConnectorId = CorridorZoneBuilder.GetConnectorLinkId(path);
        // The express flag decides which fallbacks ResolveLinkValueCore allows for the whole path.
        // Later steps may switch it on for a specific adjacent link, but never off.
        var expressPath = IsBlockedPath(path, linkOrConnectorId, expressLinkNumbers);
        if (TryResolveNetworkValue(network, linkOrConnectorId, vehicleClassNumber, selectionMode, expressPath, out value))
        {
            // Member values are added only when the primary id resolved. A member without a value
            // adds nothing, so a primary of 400 with members of 100 and none yields 500.
            foreach (var memberId in path.GetMembers())
            {
                if (TryResolveNetworkValue(network, memberId, vehicleClassNumber, selectionMode, expressPath, out var memberValue))
                {
                    value = value + memberValue;
                }
            }

            return true;
        }

        SegmentProfile connector = null;
        if (path.IsInternalTransfer() &&
            network.Connectors != null &&
            network.Connectors.TryGetValue(linkOrConnectorId, out connector) &&
            connector != null)
        {
            long adjacentLinkId = 0;
            // For an origin-only transfer the connector's start link is used; for a
            // destination-only transfer, its end link. A path accepting both or neither leaves the
            // id at 0, and this step is skipped.
            if (path.AcceptsDestination() && !path.AcceptsOrigin())
            {
                adjacentLinkId = connector.EndTick();
            }
            else if (path.AcceptsOrigin() && !path.AcceptsDestination())
            {
                adjacentLinkId = connector.StartTick();
            }

            // Links in suppressedLinkIds are never used as the adjacent source. They still count
            // if they are the path's own LinkId in the final fallback.
            if (adjacentLinkId > 0 && !ContainsLink(adjacentLinkId, suppressedLinkIds))
            {
                value = ResolveLinkValueCore<LinkGeometry>(
                    network.Links,
                    adjacentLinkId,
                    vehicleClassNumber,
                    selectionMode,
                    expressPath || IsBlockedPath(path, adjacentLinkId, expressLinkNumbers),
                    out var hasAdjacentValue);
                if (hasAdjacentValue)
                {
                    return true;
                }
            }
        }

        // The last fallback is skipped when the path's LinkId equals the id already tried, so the
        // same lookup is not repeated.
        return path.LinkId > 0 &&
            path.LinkId != linkOrConnectorId &&
            TryResolveNetworkValue(
                network,
                path.LinkId,
                vehicleClassNumber,
                selectionMode,
                expressPath || IsBlockedPath(path, path.LinkId, expressLinkNumbers),
                out value);
    }

    /// <summary>
    /// Treats a path as express when its type is ExpressLanes, or when the given link id is in the
    /// express set. A null path is checked only against the set.
    /// </summary>
    internal static bool IsBlockedPath(NetworkElement path, long linkId, HashSet<long> expressLinkNumbers)
    {
        return path?.PathType == FreewayPathType.ExpressLanes ||
            (expressLinkNumbers != null && expressLinkNumbers.Contains(linkId));
    }

    /// <summary>
    /// Resolves a connector that crosses the express boundary, always with expressPath true, so
    /// Express mode can fall back to Total. The order is: the connector's own id, then the path's
    /// connector/link id if it differs, then the link on the general-purpose side of the crossing.
    /// </summary>
    internal static bool TryResolveConnectorPath(
        VISSIMNetwork network,
        NetworkElement path,
        SegmentProfile connector,
        int vehicleClassNumber,
        VehicleClass selectionMode,
        HashSet<long> expressLinkNumbers,
        bool entering,
        out int value,
        HashSet<long> suppressedLinkIds)
    {
        value = 0;
        if (network == null || connector == null)
        {
            return false;
        }

        if (TryResolveNetworkValue(network, connector.ID, vehicleClassNumber, selectionMode, true, out value))
        {
            return true;
        }

        var linkOrConnectorId = CorridorZoneBuilder.GetConnectorLinkId(path);
        if (linkOrConnectorId > 0 &&
            linkOrConnectorId != connector.ID &&
            TryResolveNetworkValue(network, linkOrConnectorId, vehicleClassNumber, selectionMode, true, out value))
        {
            return true;
        }

        // Yields 0 when the connector's side does not match the entering flag or the link is
        // suppressed, and the final lookup is then skipped.
        var targetLinkId = GetConnectorTargetLink(connector, expressLinkNumbers, entering, suppressedLinkIds);
        return targetLinkId > 0 &&
            TryResolveNetworkValue(network, targetLinkId, vehicleClassNumber, selectionMode, true, out value);
    }

    /// <summary>
    /// Picks the non-express link of a boundary connector. An entering Entry connector gives its
    /// start link, and an exiting Exit connector gives its end link. Any other combination gives 0,
    /// and so does a link in suppressedLinkIds.
    /// </summary>
    internal static long GetConnectorTargetLink(
        SegmentProfile connector,
        HashSet<long> expressLinkNumbers,
        bool entering,
        HashSet<long> suppressedLinkIds)
    {
        var side = GetConnectorSide(connector, expressLinkNumbers);
        var linkId = entering && side == ConnectionKind.Entry
            ? connector.StartTick()
            : !entering && side == ConnectionKind.Exit
                ? connector.EndTick()
                : 0L;
        return ContainsLink(linkId, suppressedLinkIds) ? 0L : linkId;
    }

    /// <summary>
    /// Ids of zero or below never match, so a 0 from GetConnectorTargetLink passes through
    /// unchanged.
    /// </summary>
    private static bool ContainsLink(long linkId, HashSet<long> linkIds)
    {
        return linkId > 0 && linkIds != null && linkIds.Contains(linkId);
    }

    /// <summary>
    /// Classifies a connector by whether its start and end links are in the express set. A null
    /// connector is None.
    /// </summary>
    internal static ConnectionKind GetConnectorSide(SegmentProfile connector, HashSet<long> expressLinkNumbers)
    {
        if (connector == null)
        {
            return ConnectionKind.None;
        }

        return ToFlowDirection(
            IsLinkInSet(connector.StartTick(), expressLinkNumbers),
            IsLinkInSet(connector.EndTick(), expressLinkNumbers));
    }

    /// <summary>
    /// Only a change of express membership counts. General-purpose to express is Entry, express to
    /// general-purpose is Exit, and express to express or general-purpose to general-purpose is
    /// None.
    /// </summary>
    internal static ConnectionKind ToFlowDirection(bool sourceExpress, bool targetExpress)
    {
        if (!sourceExpress && targetExpress)
        {
            return ConnectionKind.Entry;
        }

        if (sourceExpress && !targetExpress)
        {
            return ConnectionKind.Exit;
        }

        return ConnectionKind.None;
    }

    /// <summary>
    /// Resolves the express value of a path. A transfer connector that crosses the express boundary
    /// goes through TryResolveConnectorPath first. Otherwise, optionally gated on
    /// HasExpressRestriction, it falls back to the generic path lookup in Express mode.
    /// </summary>
    internal static bool TryResolveDirectPath(
        VISSIMNetwork network,
        NetworkElement path,
        int vehicleClassNumber,
        HashSet<long> expressLinkNumbers,
        bool requireExpressRestriction,
        out int value,
        HashSet<long> suppressedLinkIds)
    {
        value = 0;
        if (network == null || path == null)
        {
            return false;
        }

        SegmentProfile connector = null;
        if (path.IsInternalTransfer() &&
            network.Connectors != null &&
            network.Connectors.TryGetValue(CorridorZoneBuilder.GetConnectorLinkId(path), out connector) &&
            connector != null)
        {
            // The entering flag is derived from the side itself, so GetConnectorTargetLink always
            // sees a matching side here and picks the start link for Entry and the end link for
            // Exit.
            var side = GetConnectorSide(connector, expressLinkNumbers);
            if (side != ConnectionKind.None &&
                TryResolveConnectorPath(
                    network,
                    path,
                    connector,
                    vehicleClassNumber,
                    VehicleClass.Express,
                    expressLinkNumbers,
                    side == ConnectionKind.Entry,
                    out value,
                    suppressedLinkIds))
            {
                return true;
            }
        }

        // Reached only when the connector route gave no value. value is reset because the failed
        // attempt may have left it written.
        if (requireExpressRestriction && !HasExpressRestriction(path, expressLinkNumbers))
        {
            value = 0;
            return false;
        }

        return TryResolvePathValue(network, path, vehicleClassNumber, VehicleClass.Express, expressLinkNumbers, out value, suppressedLinkIds);
    }

    /// <summary>
    /// True when the path type is ExpressLanes, or when either its LinkId or its GetLinkNumber() is
    /// in the express set.
    /// </summary>
    internal static bool HasExpressRestriction(NetworkElement path, HashSet<long> expressLinkNumbers)
    {
        if (path == null)
        {
            return false;
        }

        if (path.PathType == FreewayPathType.ExpressLanes)
        {
            return true;
        }

        return IsLinkInSet(path.LinkId, expressLinkNumbers) || IsLinkInSet(path.GetLinkNumber(), expressLinkNumbers);
    }

    internal static bool IsLinkInSet(long linkId, HashSet<long> linkIds)
    {
        return linkId > 0 && linkIds != null && linkIds.Contains(linkId);
    }

    /// <summary>
    /// Skips null collections, missing values and negatives, so 0 is kept but -1 is dropped.
    /// </summary>
    internal static void AddIfNonNegative(ICollection<double> values, double? value)
    {
        if (values != null && value.HasValue && value.Value >= 0d)
        {
            values.Add(value.Value);
        }
    }

    /// <summary>
    /// Derives the general-purpose value, held in MinSpeed, from the total returned by GetSpeed()
    /// and the express value held in MaxSpeed. This must run after both have been set.
    /// </summary>
    internal static void SyncPathDemand(NetworkElement path, bool useExpressRules, HashSet<long> expressLinkNumbers)
    {
        if (path == null)
        {
            return;
        }

        if (!path.GetSpeed().HasValue)
        {
            // With no total, only an express-restricted path that has an express value is forced
            // to a general-purpose value of 0. Every other path keeps what it had.
            if (useExpressRules && path.MaxSpeed.HasValue && HasExpressRestriction(path, expressLinkNumbers))
            {
                path.MinSpeed = 0d;
            }

            return;
        }

        // Without express rules, the whole total is treated as general-purpose regardless of any
        // express value.
        if (!useExpressRules)
        {
            path.MinSpeed = path.GetSpeed().Value;
            return;
        }

        // A missing express value counts as 0. Example: total 1200 and express 300 give 900, but
        // express 1500 exceeds the total and the general-purpose value becomes null.
        var expressValue = path.MaxSpeed.HasValue ? path.MaxSpeed.Value : 0d;
        path.MinSpeed = expressValue <= path.GetSpeed().Value
            ? path.GetSpeed().Value - expressValue
            : null;
    }

    /// <summary>
    /// Runs the per-path pipeline for a corridor. For each path it fills demand values, attaches a
    /// connector/link mismatch warning, then either marks excluded transfer and express-lane paths
    /// or sets a status. Paths whose status counts as a placeholder also get their signal list
    /// appended.
    /// </summary>
    internal static void ProcessCorridorPaths(
        VISSIMNetwork network,
        IEnumerable<NetworkElement> paths,
        int vehicleClassNumber,
        HashSet<long> expressLinkNumbers,
        VehicleClass selectionMode,
        bool includeExpressPaths,
        bool useExpressRules,
        IEnumerable<FreewayCorridorDefinition> corridorDefinitions,
        Func<NetworkElement, int, double?> demandResolver)
    {
        var setup = new CorridorSetupState
        {
            Network = network,
            ExcludedLinks = expressLinkNumbers,
            DemandClass = selectionMode,
            UseExpressRules = useExpressRules,
        };
        // The vehicle class number is passed as the signal group filter, and the list is computed
        // once and shared by every path.
        var signalIds = GetLinkConnectorIds(setup.Network, vehicleClassNumber);
        // Links of the filtered corridor definitions serve both as suppressed adjacent links in
        // ApplyPathDemand and as excluded targets in BuildFlowWarning.
        setup.CorridorLinkIds = new HashSet<long>(
            (corridorDefinitions ?? Enumerable.Empty<FreewayCorridorDefinition>())
                .Where(CachedDelegates.Instance.FilterCorridor)
                .SelectMany<FreewayCorridorDefinition, long>(CorridorBuilder.CollectLinkIds));

        foreach (var current in paths)
        {
            var iteration = new PathIterationState
            {
                Setup = setup,
                Path = current,
            };

            // Via ids are cleared first so a path that is not a placeholder this run carries no
            // signal list from an earlier run.
            if (iteration.Path != null)
            {
                iteration.Path.SetViaIds(null);
            }

            ApplyPathDemand(
                iteration.Setup.Network,
                iteration.Path,
                vehicleClassNumber,
                iteration.Setup.ExcludedLinks,
                iteration.Setup.UseExpressRules,
                iteration.Setup.CorridorLinkIds,
                demandResolver);

            if (iteration.Path != null)
            {
                // BuildFlowWarning returns null when there is nothing to report, which also clears
                // any earlier warning.
                iteration.Path.SetUnit(BuildFlowWarning(iteration.Setup.Network, iteration.Path, vehicleClassNumber, iteration.Setup.CorridorLinkIds));
            }

            // When express paths are excluded, transfers and express-lane paths get a fixed
            // comment and no order, and they skip the status and signal steps.
            if (!includeExpressPaths &&
                iteration.Path != null &&
                (iteration.Path.IsInternalTransfer() || iteration.Path.PathType == FreewayPathType.ExpressLanes))
            {
                iteration.Path.SetOrder((double?)null);
                iteration.Path.SetComment(RuntimeGuard.Lookup(1924647509));
                continue;
            }

            SetPathStatus(iteration.Path, iteration.Setup.DemandClass);
            // This must follow SetPathStatus, because IsPlaceholderPath inspects the comment that
            // SetPathStatus just wrote.
            if (IsPlaceholderPath(iteration.Path))
            {
                SetFilteredSignals(iteration.Path, signalIds, iteration.FilterSignal);
                iteration.Path.SetComment(AppendSignalList(iteration.Path, iteration.Path.GetComment()));
            }
        }
    }

    /// <summary>
    /// Reports a disagreement between a connector's value and its adjoining link's value, using the
    /// GEH statistic. It applies only to non-transfer paths open at exactly one end, where the
    /// connector is the link's only adjoining connector and sits at the link's end. Any unmet
    /// condition returns null.
    /// </summary>
    internal static string BuildFlowWarning(
        VISSIMNetwork network,
        NetworkElement path,
        int vehicleClassNumber,
        ICollection<long> corridorLinkIds)
    {
        var context = new ConnectorContext
        {
            Path = path,
        };

        // A path accepting both origin and destination, or neither, has no single side to compare,
        // so it is skipped.
        if (network?.Connectors == null ||
            context.Path == null ||
            context.Path.IsInternalTransfer() ||
            context.Path.AcceptsOrigin() == context.Path.AcceptsDestination())
        {
            return null;
        }

        var connectorId = CorridorZoneBuilder.GetConnectorLinkId(context.Path);
        if (!network.Connectors.TryGetValue(connectorId, out var connector) || connector == null)
        {
            return null;
        }

        // The origin side compares against the connector's start link, and the destination side
        // against its end link.
        context.TargetLinkId = context.Path.AcceptsOrigin() ? connector.StartTick() : connector.EndTick();
        LinkGeometry targetLink = null;
        // Targets inside the corridor, or targets matched by any vehicle input through
        // context.MatchesTarget, are not checked.
        if (network.Links == null ||
            !network.Links.TryGetValue(context.TargetLinkId, out targetLink) ||
            targetLink == null ||
            (corridorLinkIds != null && corridorLinkIds.Contains(context.TargetLinkId)) ||
            network.VehicleInputs.Values.Any<VehicleInput>(context.MatchesTarget))
        {
            return null;
        }

        var adjoiningConnectors = network.Connectors.Values.Where<SegmentProfile>(context.MatchesTarget).ToList();
        // Positions are allowed a 1-unit tolerance. For a 250-long link, an origin connector must
        // start at 249 or later, and a destination connector must end at 1 or earlier.
        var atLinkEnd = context.Path.AcceptsOrigin()
            ? connector.StartDistance() >= targetLink.Length - 1d
            : connector.EndDistance() <= 1d;
        if (adjoiningConnectors.Count != 1 || !atLinkEnd)
        {
            return null;
        }

        // Both sides use Total mode without express fallback, so only explicit Total entries are
        // compared.
        if (!TryResolveNetworkValue(network, connectorId, vehicleClassNumber, VehicleClass.Total, false, out var connectorValue))
        {
            return null;
        }

        var linkValue = ResolveLinkValueCore<LinkGeometry>(network.Links, context.TargetLinkId, vehicleClassNumber, VehicleClass.Total, false, out var hasLinkValue);
        if (!hasLinkValue)
        {
            return null;
        }

        // GEH is sqrt(2·(c−l)²/(c+l)). A combined value of 0 gives 0. Example: 300 against 200
        // gives sqrt(20000/500) ≈ 6.32, which is reported; 120 against 80 gives 4, which is not.
        double sum = connectorValue + linkValue;
        var deviation = sum <= 0d
            ? 0d
            : Math.Sqrt(2d * (connectorValue - linkValue) * (connectorValue - linkValue) / sum);
        if (deviation < 5d)
        {
            return null;
        }

        return string.Format(
            CultureInfo.InvariantCulture,
            RuntimeGuard.Lookup(1924647871),
            connectorId,
            connectorValue,
            context.TargetLinkId,
            linkValue,
            deviation);
    }

    /// <summary>
    /// Builds a summary sentence from the filtered, ordered path names. The looked-up pieces switch
    /// between singular and plural on the count, and no matching path gives an empty string.
    /// </summary>
    internal static string BuildPathSummary(IEnumerable<NetworkElement> paths)
    {
        var names = (paths ?? Enumerable.Empty<NetworkElement>())
            .Where(CachedDelegates.Instance.FilterPath)
            .OrderBy(CachedDelegates.Instance.GetPathPriority)
            .Select(CachedDelegates.Instance.GetPathName)
            .ToList();
        if (names.Count == 0)
        {
            return string.Empty;
        }

        return RuntimeGuard.Lookup(1924647899) +
            (names.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)) +
            RuntimeGuard.Lookup(1924588622) +
            names.Count.ToString() +
            RuntimeGuard.Lookup(1924647729) +
            (names.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)) +
            RuntimeGuard.Lookup(1924647717) +
            string.Join(RuntimeGuard.Lookup(1924560001), names) +
            RuntimeGuard.Lookup(1924545334);
    }

    /// <summary>
    /// Recomputes all demand values of one path from scratch. It sets the total, records the
    /// demand, lets the callback override the total, then sets the general-purpose and express
    /// values and derives the remaining share. The order matters because SyncPathDemand reads the
    /// values set before it.
    /// </summary>
    internal static void ApplyPathDemand(
        VISSIMNetwork network,
        NetworkElement path,
        int vehicleClassNumber,
        HashSet<long> expressLinkNumbers,
        bool useExpressRules,
        HashSet<long> suppressedLinkIds,
        Func<NetworkElement, int, double?> demandResolver)
    {
        if (path == null)
        {
            return;
        }

        // All three values are cleared first, so a class that fails to resolve ends up null rather
        // than keeping a stale number.
        path.SetCapacityLimit(null);
        path.MinSpeed = null;
        path.MaxSpeed = null;

        if (TryResolvePathValue(network, path, vehicleClassNumber, VehicleClass.Total, expressLinkNumbers, out var value, suppressedLinkIds))
        {
            path.SetCapacityLimit(value);
        }

        // The demand is recorded from the network-derived total before any callback override, and
        // one-way starts false.
        path.SetDemand(path.GetSpeed());
        path.SetIsOneWay(false);

        // A non-negative callback result replaces the total and sets the one-way flag. Null or
        // negative results leave the network value in place.
        var resolvedDemand = demandResolver == null ? null : demandResolver(path, vehicleClassNumber);
        if (resolvedDemand.HasValue && resolvedDemand.Value >= 0d)
        {
            path.SetCapacityLimit(resolvedDemand.Value);
            path.SetIsOneWay(true);
        }

        if (TryResolvePathValue(network, path, vehicleClassNumber, VehicleClass.GeneralPurpose, expressLinkNumbers, out value, suppressedLinkIds))
        {
            path.MinSpeed = value;
        }

        // The express value comes from TryResolveDirectPath without the restriction gate, so any
        // path may receive one.
        if (TryResolveDirectPath(network, path, vehicleClassNumber, expressLinkNumbers, false, out value, suppressedLinkIds))
        {
            path.MaxSpeed = value;
        }

        SyncPathDemand(path, useExpressRules, expressLinkNumbers);
    }

    /// <summary>
    /// Sets order and comment from the value of the chosen class. Paths open at neither end get a
    /// fixed comment and no order. A missing value leaves the order null and writes the text that
    /// IsPlaceholderPath later recognises.
    /// </summary>
    internal static void SetPathStatus(NetworkElement path, VehicleClass demandClass)
    {
        if (path == null)
        {
            return;
        }

        path.SetOrder((double?)null);
        if (!path.AcceptsOrigin() && !path.AcceptsDestination())
        {
            path.SetComment(RuntimeGuard.Lookup(1924647710));
            return;
        }

        var classValue = GetClassValue(path, demandClass);
        if (classValue.HasValue)
        {
            path.SetOrder(classValue.Value);
            path.SetComment(RuntimeGuard.Lookup(1924647695) + GetClassLabel(demandClass) + RuntimeGuard.Lookup(1924536465));
        }
        else
        {
            path.SetComment(RuntimeGuard.Lookup(1924647792) + GetClassLabel(demandClass));
        }
    }

    /// <summary>
    /// GeneralPurpose reads MinSpeed and Express reads MaxSpeed. Every other class, Truck included,
    /// reads the total from GetSpeed().
    /// </summary>
    private static double? GetClassValue(NetworkElement path, VehicleClass demandClass)
    {
        switch (demandClass)
        {
            case VehicleClass.GeneralPurpose:
                return path.MinSpeed;
            case VehicleClass.Express:
                return path.MaxSpeed;
            default:
                return path.GetSpeed();
        }
    }

    /// <summary>
    /// Collects distinct, ordered signal ids from the network's link connectors for one signal
    /// group. A missing dictionary gives an empty list rather than null.
    /// </summary>
    internal static List<int> GetLinkConnectorIds(VISSIMNetwork network, int signalGroup)
    {
        var filter = new SignalFilter
        {
            SignalGroup = signalGroup,
        };

        if (network?.LinkConnectorsDict == null)
        {
            return new List<int>();
        }

        return network.LinkConnectorsDict.Values
            .Where<LinkModel>(CachedDelegates.Instance.FilterLinkConnector)
            .SelectMany<LinkModel, int>(CachedDelegates.Instance.GetLinkConnectorSignals)
            .Where(filter.Matches)
            .Distinct()
            .OrderBy(CachedDelegates.Instance.GetSignalOrder)
            .ToList();
    }

    /// <summary>
    /// True only for paths open at one or both ends whose comment starts, ignoring case, with one
    /// of two looked-up prefixes. One of those prefixes is the missing-value text from
    /// SetPathStatus.
    /// </summary>
    internal static bool IsPlaceholderPath(NetworkElement path)
    {
        if (path != null &&
            (path.AcceptsOrigin() || path.AcceptsDestination()) &&
            !string.IsNullOrWhiteSpace(path.GetComment()))
        {
            return path.GetComment().StartsWith(RuntimeGuard.Lookup(1924647792), StringComparison.OrdinalIgnoreCase) ||
                path.GetComment().StartsWith(RuntimeGuard.Lookup(1924536926), StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    /// <summary>
    /// An empty filtered result is stored as null, so AppendSignalList adds nothing for that path.
    /// </summary>
    internal static void SetFilteredSignals(NetworkElement path, IEnumerable<int> signalIds, Func<int, bool> filter)
    {
        var filtered = signalIds.Where(filter).ToList();
        path.SetViaIds(filtered.Count > 0 ? filtered : null);
    }

    /// <summary>
    /// The signal list is appended only when via ids are set, and null text otherwise passes
    /// through unchanged.
    /// </summary>
    internal static string AppendSignalList(NetworkElement path, string text)
    {
        if (path?.GetViaIds() == null)
        {
            return text;
        }

        return text + RuntimeGuard.Lookup(1924536494) + FormatIdList(path.GetViaIds()) + RuntimeGuard.Lookup(1924536465);
    }

    /// <summary>
    /// Builds a warning naming how many active paths are affected and which signals they use, over
    /// the window from startTime to startTime + 3600. No active path gives null.
    /// </summary>
    internal static string BuildSignalWarning(IEnumerable<NetworkElement> paths, int startTime)
    {
        var activePaths = (paths ?? Enumerable.Empty<NetworkElement>())
            .Where(CachedDelegates.Instance.FilterActivePath)
            .ToList();
        if (activePaths.Count == 0)
        {
            return null;
        }

        var signalIds = activePaths
            .SelectMany<NetworkElement, int>(CachedDelegates.Instance.GetPathSignals)
            .Distinct()
            .OrderBy(CachedDelegates.Instance.GetSignalSortKey)
            .ToList();

        return string.Format(
            CultureInfo.InvariantCulture,
            RuntimeGuard.Lookup(1924647777),
            activePaths.Count == 1 ? RuntimeGuard.Lookup(1924648174) : activePaths.Count.ToString() + RuntimeGuard.Lookup(1924654780),
            activePaths.Count == 1 ? RuntimeGuard.Lookup(1924648134) : RuntimeGuard.Lookup(1924648157),
            startTime,
            startTime + 3600,
            FormatIdList(signalIds));
    }

    /// <summary>
    /// Lists at most the first four ids and then the count of the rest. With six ids, four are
    /// shown followed by 2.
    /// </summary>
    internal static string FormatIdList(IReadOnlyCollection<int> ids)
    {
        var text = RuntimeGuard.Lookup(1924648136) + string.Join(RuntimeGuard.Lookup(1924542309), ids.Take(4)) + RuntimeGuard.Lookup(1924544811);
        if (ids.Count <= 4)
        {
            return text;
        }

        return text + RuntimeGuard.Lookup(1924559995) + (ids.Count - 4).ToString() + RuntimeGuard.Lookup(1924563341);
    }

    /// <summary>
    /// Tests whether a fresh recompute, without the demand callback, would give the path a value
    /// for the class. The path's five stored values are saved first and put back in the finally
    /// block, so the probe leaves no trace even when it throws.
    /// </summary>
    private static bool HasClassValue(
        VISSIMNetwork network,
        NetworkElement path,
        int vehicleClassNumber,
        HashSet<long> expressLinkNumbers,
        VehicleClass demandClass,
        bool useExpressRules,
        HashSet<long> suppressedLinkIds)
    {
        var total = path.GetSpeed();
        var generalPurpose = path.MinSpeed;
        var express = path.MaxSpeed;
        var demand = path.GetDemand();
        var oneWay = path.GetIsOneWay();
        try
        {
            ApplyPathDemand(network, path, vehicleClassNumber, expressLinkNumbers, useExpressRules, suppressedLinkIds, null);
            return GetClassValue(path, demandClass).HasValue;
        }
        finally
        {
            // The saved total is written back through SetCapacityLimit, which ApplyPathDemand also
            // uses to set the total.
            path.SetCapacityLimit(total);
            path.MinSpeed = generalPurpose;
            path.MaxSpeed = express;
            path.SetDemand(demand);
            path.SetIsOneWay(oneWay);
        }
    }

    /// <summary>
    /// Maps a class to its display label. Total and any unlisted class share the default label.
    /// </summary>
    internal static string GetClassLabel(VehicleClass demandClass)
    {
        switch (demandClass)
        {
            case VehicleClass.Truck:
                return RuntimeGuard.Lookup(1924647995);
            case VehicleClass.GeneralPurpose:
                return RuntimeGuard.Lookup(1924647956);
            case VehicleClass.Express:
                return RuntimeGuard.Lookup(1924647940);
            default:
                return RuntimeGuard.Lookup(1924648055);
        }
    }

    /// <summary>
    /// Sets order from the express value for paths open at either end. Without an express value,
    /// ordinary paths get one fixed comment, while transfers and express-lane paths get another
    /// with their signal list.
    /// </summary>
    internal static void ClearExpressDemand(IEnumerable<NetworkElement> paths)
    {
        foreach (var path in paths)
        {
            if (path == null || (!path.AcceptsOrigin() && !path.AcceptsDestination()))
            {
                continue;
            }

            if (path.MaxSpeed.HasValue)
            {
                path.SetOrder(path.MaxSpeed);
                path.SetComment(RuntimeGuard.Lookup(1924648032));
                continue;
            }

            path.SetOrder((double?)null);
            path.SetComment(!path.IsInternalTransfer() && path.PathType != FreewayPathType.ExpressLanes
                ? RuntimeGuard.Lookup(1924648379)
                : AppendSignalList(path, RuntimeGuard.Lookup(1924648030)));
        }
    }

    /// <summary>
    /// Sets order from the general-purpose value on ordinary paths open at either end. Transfers
    /// and express-lane paths are skipped.
    /// </summary>
    internal static void AssignGeneralDemand(IEnumerable<NetworkElement> paths)
    {
        foreach (var path in paths)
        {
            if (path == null ||
                (!path.AcceptsOrigin() && !path.AcceptsDestination()) ||
                path.IsInternalTransfer() ||
                path.PathType == FreewayPathType.ExpressLanes)
            {
                continue;
            }

            if (path.MinSpeed.HasValue)
            {
                path.SetOrder(path.MinSpeed.Value);
                path.SetComment(RuntimeGuard.Lookup(1924648327));
                continue;
            }

            path.SetOrder((double?)null);
            // The comparison is false when either value is null, so a missing total or express
            // value selects the signal-list comment.
            path.SetComment(path.MaxSpeed > path.GetSpeed()
                ? RuntimeGuard.Lookup(1924648426)
                : AppendSignalList(path, RuntimeGuard.Lookup(1924648434)));
        }
    }

    /// <summary>
    /// Filters paths through a state object that holds the inactive flag and whether the class is
    /// high-occupancy, then sorts them by path order.
    /// </summary>
    internal static List<NetworkElement> SelectCorridorPaths(IEnumerable<NetworkElement> paths, CorridorDemandClass demandClass, bool includeInactive)
    {
        var selection = new CorridorSelectionState
        {
            IncludeInactive = includeInactive,
            IsCorridorDemand = HighOccupancyClassifier.IsHighOccupancyClass(demandClass),
        };

        return paths
            .Where(selection.IsSelected)
            .OrderBy(CachedDelegates.Instance.GetPathOrder)
            .ToList();
    }

    /// <summary>
    /// Runs the full corridor pass, then a final pass for the selection mode. That final pass may
    /// overwrite orders and comments written by earlier steps. Corridor links serve as the express
    /// set, and high-occupancy classes keep express paths in the per-path pipeline.
    /// </summary>
    internal static void ApplyCorridorDemand(
        VISSIMNetwork network,
        IList<NetworkElement> paths,
        FreewayCorridorDefinition corridor,
        IEnumerable<FreewayCorridorDefinition> corridorDefinitions,
        int vehicleClassNumber,
        CorridorDemandClass demandClass,
        VehicleClass selectionMode,
        bool useExpressRules,
        IReadOnlyDictionary<string, double> measuredFlows)
    {
        var isHighOccupancy = HighOccupancyClassifier.IsHighOccupancyClass(demandClass);
        ProcessCorridorPaths(
            network,
            paths,
            vehicleClassNumber,
            CorridorLinkCollector.CollectAllLinks(corridor),
            selectionMode,
            isHighOccupancy,
            useExpressRules,
            corridorDefinitions,
            CreateDemandCallback(corridor));
        // This runs after ProcessCorridorPaths because it overrides express values on paths that
        // already hold a full set of demand values.
        TryApplyCorridorDemand(network, paths, corridor, vehicleClassNumber, demandClass, useExpressRules, measuredFlows);

        if (selectionMode == VehicleClass.Express && isHighOccupancy)
        {
            ClearExpressDemand(paths);
        }
        else if (selectionMode == VehicleClass.GeneralPurpose)
        {
            AssignGeneralDemand(paths);
        }
    }

    /// <summary>
    /// Wraps the corridor in a state object whose ResolveDemand method becomes the per-path demand
    /// callback.
    /// </summary>
    internal static Func<NetworkElement, int, double?> CreateDemandCallback(FreewayCorridorDefinition corridor)
    {
        var state = new CorridorCallbackState
        {
            Corridor = corridor,
        };
        return state.ResolveDemand;
    }

    /// <summary>
    /// Applies assigner results to the selected paths and then measured flows to every path. It
    /// returns false, with no measured flows applied, when the assigner reports failure or there
    /// are no measured flows. The assigner still runs when measuredFlows is null, because the left
    /// operand is evaluated first.
    /// </summary>
    internal static bool TryApplyCorridorDemand(
        VISSIMNetwork network,
        IList<NetworkElement> paths,
        FreewayCorridorDefinition corridor,
        int vehicleClassNumber,
        CorridorDemandClass demandClass,
        bool useExpressRules,
        IReadOnlyDictionary<string, double> measuredFlows)
    {
        var selectedPaths = SelectCorridorPaths(paths, demandClass, false);
        if (!new CorridorResultAssigner(network, corridor, vehicleClassNumber).ApplyLinkResults(selectedPaths, useExpressRules) ||
            measuredFlows == null)
        {
            return false;
        }

        // Measured flows go to all paths rather than only the selected ones, with corridor links
        // as the express set.
        ApplyMeasuredFlows(paths, measuredFlows, useExpressRules, CorridorLinkCollector.CollectAllLinks(corridor));
        if (demandClass == CorridorDemandClass.GeneralPurpose)
        {
            AssignGeneralDemand(paths);
        }
        else
        {
            ClearExpressDemand(paths);
        }

        return true;
    }

    /// <summary>
    /// Writes each ordinary path's measured flow as its express value and re-derives the
    /// general-purpose share. measuredFlows must not be null, because it is read without a check.
    /// </summary>
    internal static void ApplyMeasuredFlows(
        IEnumerable<NetworkElement> paths,
        IReadOnlyDictionary<string, double> measuredFlows,
        bool useExpressRules,
        HashSet<long> expressLinkNumbers)
    {
        foreach (var path in paths)
        {
            if (path == null ||
                path.IsInternalTransfer() ||
                path.PathType == FreewayPathType.ExpressLanes ||
                (!path.AcceptsOrigin() && !path.AcceptsDestination()))
            {
                continue;
            }

            // Paths without a measured entry under their zone key keep their current values.
            if (!measuredFlows.TryGetValue(CorridorRuleLookup.ZoneKeyOf(path), out var measuredFlow))
            {
                continue;
            }

            // Negative measurements are clamped to 0. Example with express rules: a total of 1000
            // and a measurement of 250 leave 750 as general-purpose.
            path.MaxSpeed = Math.Max(0d, measuredFlow);
            SyncPathDemand(path, useExpressRules, expressLinkNumbers);
        }
    }

    private sealed partial class PathIterationState
    {
        /// <summary>
        /// The path handled in the current loop step of ProcessCorridorPaths.
        /// </summary>
        public NetworkElement Path;
        public CorridorSetupState Setup;

        /// <summary>
        /// Keeps a signal group for which a fresh recompute would give the path a value for the
        /// run's class.
        /// </summary>
        public bool FilterSignal(int signalGroup)
        {
            return HasClassValue(Setup.Network, Path, signalGroup, Setup.ExcludedLinks, Setup.DemandClass, Setup.UseExpressRules, Setup.CorridorLinkIds);
        }
    }

    private sealed partial class ConnectorContext
    {
        /// <summary>
        /// The link checked for a mismatch, set only after the connector is found and read by the
        /// MatchesTarget predicates.
        /// </summary>
        public long TargetLinkId;
        public NetworkElement Path;

        public bool MatchesTarget(VehicleInput input)
        {
            return input != null && input.LinkID == TargetLinkId;
        }

        /// <summary>
        /// On the origin side a connector adjoins the target link when it leaves it, on the
        /// destination side when it arrives on it.
        /// </summary>
        public bool MatchesTarget(SegmentProfile connector)
        {
            return connector != null && (Path.AcceptsOrigin() ? connector.StartTick() : connector.EndTick()) == TargetLinkId;
        }
    }

    private sealed partial class SignalFilter
    {
        /// <summary>
        /// The group that GetLinkConnectorIds keeps signals for.
        /// </summary>
        public int SignalGroup;

        /// <summary>
        /// Keeps the other groups, the ones a path may fall back to.
        /// </summary>
        public bool Matches(int signalGroup)
        {
            return signalGroup != SignalGroup;
        }
    }

    private sealed partial class CorridorCallbackState
    {
        public FreewayCorridorDefinition Corridor;

        /// <summary>
        /// The corridor's typed target total for the path's zone key and this start time, or null
        /// when the corridor has none.
        /// </summary>
        public double? ResolveDemand(NetworkElement path, int startTime)
        {
            if (path == null || Corridor?.TypedZoneTargets == null)
            {
                return null;
            }

            string zoneKey = CorridorRuleLookup.ZoneKeyOf(path);
            return Corridor.TypedZoneTargets
                .FirstOrDefault(target => target != null && target.StartTime == startTime && string.Equals(target.ZoneKey, zoneKey, StringComparison.Ordinal))
                ?.Total;
        }
    }

    private sealed partial class CachedDelegates
    {
        /// <summary>
        /// One shared instance whose members serve as LINQ predicates and sort keys throughout this
        /// class.
        /// </summary>
        public static readonly CachedDelegates Instance = new CachedDelegates();

        public bool FilterCorridor(FreewayCorridorDefinition corridor) => corridor != null;

        /// <summary>
        /// The summary names the paths still waiting for a value.
        /// </summary>
        public bool FilterPath(NetworkElement path) => IsPlaceholderPath(path);

        public int GetPathPriority(NetworkElement path) => path.ZoneId;

        public string GetPathName(NetworkElement path) => CorridorRuleLookup.ZoneKeyOf(path);

        /// <summary>
        /// Every link or connector with a class map takes part; its map keys are its signal groups.
        /// </summary>
        public bool FilterLinkConnector(LinkModel link) => link?.GetMapItems() != null;

        public IEnumerable<int> GetLinkConnectorSignals(LinkModel link) => link.GetMapItems().Keys;

        public int GetSignalOrder(int signalGroup) => signalGroup;

        /// <summary>
        /// Active paths are those SetFilteredSignals left a signal list on.
        /// </summary>
        public bool FilterActivePath(NetworkElement path) => path?.GetViaIds() != null;

        public IEnumerable<int> GetPathSignals(NetworkElement path) => path.GetViaIds();

        public int GetSignalSortKey(int signalGroup) => signalGroup;

        public int? GetPathOrder(NetworkElement path) => path.GetOrder();
    }

    private sealed partial class CorridorSelectionState
    {
        public bool IncludeInactive;
        public bool IsCorridorDemand;

        /// <summary>
        /// Disabled paths count only with IncludeInactive, and express-lane paths only for a
        /// high-occupancy class.
        /// </summary>
        public bool IsSelected(NetworkElement path)
        {
            return path != null && (IncludeInactive || path.IsEnabled) && (IsCorridorDemand || path.PathType != FreewayPathType.ExpressLanes);
        }
    }

    /// <summary>
    /// Per-call settings shared by every PathIterationState in one ProcessCorridorPaths run.
    /// ExcludedLinks is the express link set, and CorridorLinkIds is the suppressed set.
    /// </summary>
    private sealed class CorridorSetupState
    {
        public VISSIMNetwork Network;
        public HashSet<long> ExcludedLinks;
        public VehicleClass DemandClass;
        public bool UseExpressRules;
        public HashSet<long> CorridorLinkIds;
    }
}
