/*
 * CorridorBuilder.BuildSegments, moved unchanged out of FreewayCorridorBuilderDialog.cs: it calls
 * FreewayRouting.SnapPaths, which exists nowhere, so it stays out of the build (its one caller,
 * CorridorAnalysisWindow, is not built either).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;
using Views;

internal static partial class CorridorBuilder
{
    /// <summary>
    /// For each snapped path, pairs its segments with its checks index by index and adds a record
    /// for the mainline link, then one for each ramp whose value resolves on the ramp link or its
    /// connector link. Records take their offset from the snapped slot and, when a matching source
    /// path exists, a served value from it.
    /// </summary>
    internal static List<CountComparison2> BuildSegments(VISSIMNetwork network, FreewayCorridorDefinition corridor, IList<RoutePlanBundle> snappedPaths, int coordinateCode, IList<RoutePlanBundle> sourcePaths)
    {
        var pathLinks = new List<CountComparison2>();
        // Express lane links plus the links of express-lane path connections; a ramp touching any
        // of them is counted in the express class.
        var excludedConnectorCarriers = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
        foreach (var connection in corridor.PathConnections ?? Enumerable.Empty<FreewayPathConnectionDefinition>())
        {
            if (connection != null && CorridorZoneBuilder.IsExpressLaneConnection(corridor, connection)) CorridorLinkCollector.AddLinksFromSequence(excludedConnectorCarriers, connection.LinkConnectorSequence);
        }
        // Links already on corridor paths: passed to snapping, and a connector link in this set is
        // never used as a ramp fallback.
        var alreadyIncludedLinks = CollectLinkIds(corridor);
        foreach (var snappedPath in snappedPaths ?? Enumerable.Empty<RoutePlanBundle>())
        {
            var rawPath = snappedPath.GetPlan();
            // Re-snapping this one path supplies the optional link ids read below.
            var laneSets = FreewayRouting.SnapPaths(network, new[] { rawPath }, alreadyIncludedLinks, coordinateCode, out _, excludedConnectorCarriers);
            // Only indices present in both lists are used: 5 segments and 4 checks give 4
            // sections.
            var sectionCount = Math.Min(rawPath.GetSegments().Count, snappedPath.GetChecks().Count);
            var sourcePath = sourcePaths?.FirstOrDefault(path => path.GetPlan() == rawPath);
            for (var i = 0; i < sectionCount; i++)
            {
                var linkSegment = rawPath.GetSegments()[i];
                var laneSet = snappedPath.GetChecks()[i];
                // A section without lanes is skipped entirely, ramps included.
                if (laneSet?.GetLanes() == null || laneSet.GetLanes().Count == 0) continue;
                var slot = laneSet.GetLanes()[0];
                var sourceSlot = FindSourceSlot(sourcePath, i, linkSegment.LinkID);
                var isExpressLane = rawPath.GetEntryPath().PathType == FreewayPathType.ExpressLanes;
                int length;
                if (DemandFlowHelper.TryResolveNetworkValue(network, linkSegment.LinkID, coordinateCode, isExpressLane ? VehicleClass.Express : VehicleClass.GeneralPurpose, isExpressLane, out length))
                {
                    // When the re-snapped path is shorter than i, the id is null and ResolveOffset
                    // falls back to the slot itself.
                    var optionalId = i < laneSets.Count ? laneSets[i].GetLanes()[0].GetOptionalId() : null;
                    var manualLink = new CountComparison2(rawPath.GetEntryPath().Name, linkSegment.LinkID, "Manual", length, ResolveOffset(slot, optionalId));
                    // The served value is set only when the source path has a check at the same
                    // index for the same link.
                    if (sourceSlot != null) manualLink.UpdateServed(ResolveOffset(sourceSlot, optionalId));
                    pathLinks.Add(manualLink);
                }
                foreach (var ramp in linkSegment.Ramps)
                {
                    var linkId = ramp.ID;
                    // A ramp with no offset in the slot gets offset 0.
                    if (!slot.GetOffsets().TryGetValue(linkId, out var rampOffset)) rampOffset = 0;
                    var hasConnectorLink = TryGetConnectorLink(network, ramp, out var connectorLinkId);
                    // Express when the path is express, the ramp link is excluded, or its
                    // connector link is excluded; && binds tighter than ||.
                    var isExpress = isExpressLane || excludedConnectorCarriers.Contains(linkId) || hasConnectorLink && excludedConnectorCarriers.Contains(connectorLinkId);
                    var vehicleClass = isExpress ? VehicleClass.Express : VehicleClass.GeneralPurpose;
                    // This runs after the express test, so an already-included connector can still
                    // mark the ramp express but is never tried for a value.
                    if (hasConnectorLink && alreadyIncludedLinks.Contains(connectorLinkId)) hasConnectorLink = false;
                    var resolved = DemandFlowHelper.TryResolveNetworkValue(network, linkId, coordinateCode, vehicleClass, isExpress, out length);
                    var usedConnectorLink = false;
                    // The connector link is tried only when the ramp link itself does not resolve.
                    if (!resolved && hasConnectorLink)
                    {
                        resolved = usedConnectorLink = DemandFlowHelper.TryResolveNetworkValue(network, connectorLinkId, coordinateCode, vehicleClass, isExpress, out length);
                    }
                    if (resolved)
                    {
                        // With the fallback the record carries the connector link id, but its
                        // offset and served value are still looked up by the ramp id.
                        var rampLink = new CountComparison2(rawPath.GetEntryPath().Name, usedConnectorLink ? connectorLinkId : linkId, "Manual", length, rampOffset);
                        if (sourceSlot != null && sourceSlot.GetOffsets().TryGetValue(linkId, out var sourceOffset)) rampLink.UpdateServed(sourceOffset);
                        pathLinks.Add(rampLink);
                    }
                }
            }
        }
        return pathLinks;
    }
}
