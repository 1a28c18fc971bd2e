/*
 * Builds the zone set for a freeway corridor's demand matrix and keeps the StreetLight day
 * selections in step with the loaded data. Each Add* method takes the same zones dictionary, keyed
 * by zone id, and a shared nextZoneId counter passed by ref. Zones come from path endpoints, ramp
 * connectors and express-lane path connections, and every one is created or merged through
 * GetOrCreateZone. The Collect* helpers gather link and connector id sets from paths, and
 * IsConnectorInSelection and IsConnectorNearSelection decide whether a connector gets an external
 * zone, an internal transfer zone, or none. SplitExpressLaneZones turns each internal transfer
 * zone into a cross-paired destination and origin.
 */
using ActiproSoftware.Windows;
using ClosedXML.Excel;
using MapControl;
using MapUiTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ColorConverter = System.Windows.Media.ColorConverter;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridRow = System.Windows.Controls.DataGridRow;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow
    {
/// <summary>
/// Unions three sources into one set: the outer connectors of the drawn path, the ids from the
/// definition's link/connector sequence that ParseExistingLinkIds returns, and every segment LinkID
/// above zero. A null network or path gives an empty set.
/// </summary>
private static HashSet<long> CollectPathLinkIds(VHelper.VISSIMNetwork network, CorridorPath path)
        {
            var linkIds = new HashSet<long>();
            if (network == null || path == null)
                return linkIds;

            foreach (long id in FilterConnectorEndpoints(network, path.Path))
                linkIds.Add(id);

            if (path.GetDefinition() != null)
            {
                // GetDefinition() is called again here rather than cached, so each call must
                // return the same definition for the null check above to hold.
                foreach (long id in ParseExistingLinkIds(network, path.GetDefinition().LinkConnectorSequence))
                    linkIds.Add(id);
            }

            if (path.GetSegments() != null)
            {
                foreach (FreewaySegment segment in path.GetSegments() ?? Enumerable.Empty<FreewaySegment>())
                {
                    if (segment != null && segment.LinkID > 0)
                        linkIds.Add(segment.LinkID);
                }
            }

            return linkIds;
        }

        /// <summary>
        /// Gathers only the outer connectors of each path connection's sequence.
        /// CollectConnectionLinkIds below keeps the plain links instead.
        /// </summary>
        private static HashSet<long> CollectConnectorLinkIds(VHelper.VISSIMNetwork network, CorridorPathSet paths, bool expressLanesOnly)
        {
            var linkIds = new HashSet<long>();
            if (network == null || paths?.GetDefinition()?.PathConnections == null)
                return linkIds;

            foreach (FreewayPathConnectionDefinition connection in paths.GetDefinition().PathConnections)
            {
                // Connections with no sequence text, or whose text TryParseLinkIds rejects, add
                // nothing and don't stop the loop.
                if (connection == null || string.IsNullOrWhiteSpace(connection.LinkConnectorSequence))
                    continue;

                // With expressLanesOnly set, a connection counts only when one of its two paths is
                // an express-lanes path.
                if (expressLanesOnly && !IsExpressLaneConnection(paths.GetDefinition(), connection))
                    continue;

                if (!TryParseLinkIds(connection.LinkConnectorSequence, out var ids))
                    continue;

                foreach (long id in FilterConnectorEndpoints(network, ids))
                    linkIds.Add(id);
            }

            return linkIds;
        }

        /// <summary>
        /// Keeps only the ids the network reports as connectors, in order, and reduces them to the
        /// outermost pair. For example, [10, 500, 11, 600, 12, 700] with connectors 500, 600 and
        /// 700 gives [500, 700].
        /// </summary>
        private static List<long> FilterConnectorEndpoints(VHelper.VISSIMNetwork network, IList<long> ids)
        {
            var connectors = new List<long>();
            if (network == null || ids == null || ids.Count == 0)
                return connectors;

            foreach (long id in ids)
            {
                if (network.IsConnector(id))
                    connectors.Add(id);
            }

            // Zero or one connector is returned as found, so a single connector is not doubled
            // into a pair.
            if (connectors.Count <= 1)
                return connectors;

            return new List<long>
            {
                connectors.First(),
                connectors.Last()
            };
        }

        /// <summary>
        /// Same filtering as CollectConnectorLinkIds, but it keeps every id in the sequence that
        /// the network reports as a link, not the connectors.
        /// </summary>
        private static HashSet<long> CollectConnectionLinkIds(VHelper.VISSIMNetwork network, CorridorPathSet paths, bool expressLanesOnly)
        {
            var linkIds = new HashSet<long>();
            if (network == null || paths?.GetDefinition()?.PathConnections == null)
                return linkIds;

            foreach (FreewayPathConnectionDefinition connection in paths.GetDefinition().PathConnections)
            {
                if (connection == null || string.IsNullOrWhiteSpace(connection.LinkConnectorSequence))
                    continue;

                if (expressLanesOnly && !IsExpressLaneConnection(paths.GetDefinition(), connection))
                    continue;

                if (!TryParseLinkIds(connection.LinkConnectorSequence, out var ids))
                    continue;

                foreach (long id in ids)
                {
                    if (network.IsLink(id))
                        linkIds.Add(id);
                }
            }

            return linkIds;
        }

        /// <summary>
        /// True when either end of the connection is an express-lanes path. A path id that
        /// GetPathById can't resolve counts as not express.
        /// </summary>
        private static bool IsExpressLaneConnection(FreewayCorridorDefinition corridor, FreewayPathConnectionDefinition connection)
        {
            if (corridor == null || connection == null)
                return false;

            FreewayPathDefinition from = corridor.GetPathById(connection.FromPathId);
            FreewayPathDefinition to = corridor.GetPathById(connection.ToPathId);
            return from?.PathType == FreewayPathType.ExpressLanes || to?.PathType == FreewayPathType.ExpressLanes;
        }

        /// <summary>
        /// Merges the id-to-name lookups of all StreetLight records into one map. The first
        /// non-blank name for a key wins, and later duplicates are ignored. Names are trimmed
        /// because GetOrCreateZone parses them as integer zone ids.
        /// </summary>
        private static Dictionary<long, string> BuildStreetLightNames(VHelperFile file)
        {
            var names = new Dictionary<long, string>();
            Snapshot data = file?.StreetLightODData;
            if (data == null)
                return names;

            foreach (PatternItem record in data.Items())
            {
                if (record?.GetNameLookup() == null)
                    continue;

                foreach (KeyValuePair<long, string> pair in record.GetNameLookup())
                {
                    if (string.IsNullOrWhiteSpace(pair.Value) || names.ContainsKey(pair.Key))
                        continue;

                    names[pair.Key] = pair.Value.Trim();
                }
            }

            return names;
        }

        /// <summary>
        /// Expects a non-empty sequence, because First and Last throw on an empty one. The first
        /// element becomes an origin and the last a destination.
        /// </summary>
        private static void AddLinkEndpointZones(VHelper.VISSIMNetwork network, CorridorPath path, IList<long> sequence, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            long firstId = sequence.First();
            long lastId = sequence.Last();

            // A plain link with no connector reaching outside the group gets a zone on the link
            // itself. Anything else, including a connector id, goes through AddConnectorZone.
            if (network.IsLink(firstId) && !HasConnectedConnector(network, firstId, true, group.LinkIds()))
                GetOrCreateZone(network, path, firstId, firstId, EndpointRole.Origin, "FROM evaluation point", ConnectionScope.External, streetLightNames, zones, ref nextZoneId, null, LinkDirection.None);
            else
                AddConnectorZone(network, path, firstId, true, group, streetLightNames, zones, ref nextZoneId, ConnectionScope.External);

            if (network.IsLink(lastId) && !HasConnectedConnector(network, lastId, false, group.LinkIds()))
                GetOrCreateZone(network, path, lastId, lastId, EndpointRole.Destination, "TO evaluation point", ConnectionScope.External, streetLightNames, zones, ref nextZoneId, null, LinkDirection.None);
            else
                AddConnectorZone(network, path, lastId, false, group, streetLightNames, zones, ref nextZoneId, ConnectionScope.External);
        }

        /// <summary>
        /// Picks the zone kind for a connector at a path end. Near the subpath it becomes an
        /// internal transfer zone on the connector id. Inside the selection but away from the
        /// subpath it gets no zone. Outside the selection it becomes an external zone on the
        /// connector's outer link.
        /// </summary>
        private static void AddConnectorZone(VHelper.VISSIMNetwork network, CorridorPath path, long connectorId, bool isOrigin, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId, ConnectionScope scope)
        {
            if (!network.Connectors.TryGetValue(connectorId, out RoadSegment connector) || connector == null)
                return;

            // IsConnectorNearSelection already requires IsConnectorInSelection, so this test must
            // run first. Otherwise the else-branch would drop connectors that belong in an
            // internal zone.
            bool isInternal = IsConnectorNearSelection(connector, group);
            if (isInternal)
            {
                scope = ConnectionScope.InternalTransfer;
            }
            else if (IsConnectorInSelection(connector, group))
            {
                return;
            }

            // Internal zones use the connector id as their link id. External origins take
            // GetLinkId() and external destinations take GetSourceId().
            long linkId = scope == ConnectionScope.InternalTransfer
                ? connectorId
                : isOrigin ? connector.GetLinkId() : connector.GetSourceId();

            GetOrCreateZone(
                network,
                path,
                linkId,
                connectorId,
                isOrigin ? EndpointRole.Origin : EndpointRole.Destination,
                scope == ConnectionScope.InternalTransfer ? "To internal subpath link" : isOrigin ? "FROM evaluation point" : "TO evaluation point",
                scope,
                streetLightNames,
                zones,
                ref nextZoneId,
                null,
                LinkDirection.None);
        }

        /// <summary>
        /// Pairs each segment's RampIDs with RampTypes by index up to the shorter list, so
        /// unmatched extra entries are ignored. Entrance ramps become origins and exit ramps become
        /// destinations. Ramp ids that aren't known connectors, and ramp types that are neither
        /// kind, add nothing.
        /// </summary>
        private static void AddRampZones(VHelper.VISSIMNetwork network, CorridorPath path, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            if (path.GetSegments() == null)
                return;

            foreach (FreewaySegment segment in path.GetSegments())
            {
                if (segment?.RampIDs == null || segment.RampTypes == null)
                    continue;

                int count = Math.Min(segment.RampIDs.Count, segment.RampTypes.Count);
                for (int index = 0; index < count; index++)
                {
                    long rampId = segment.RampIDs[index];
                    if (!network.Connectors.TryGetValue(rampId, out RoadSegment connector) || connector == null)
                        continue;

                    RampType rampType = segment.RampTypes[index];
                    bool isInternal = IsConnectorNearSelection(connector, group);
                    // A ramp inside the selection but away from the subpath is internal to the
                    // group, so no zone is made for it.
                    if (!isInternal && IsConnectorInSelection(connector, group))
                        continue;

                    ConnectionScope scope = isInternal ? ConnectionScope.InternalTransfer : ConnectionScope.External;
                    if (RampClassifier.IsEntranceRamp(rampType))
                    {
                        RouteNode originZone = GetOrCreateZone(
                            network,
                            path,
                            isInternal ? rampId : connector.GetLinkId(),
                            rampId,
                            EndpointRole.Origin,
                            isInternal ? "To internal subpath link" : "Entrance ramp",
                            scope,
                            streetLightNames,
                            zones,
                            ref nextZoneId,
                            null,
                            LinkDirection.None);

                        // The ramp type is recorded only on external zones. Internal transfer
                        // zones stay untyped.
                        if (originZone != null && !isInternal)
                            originZone.Ramp(rampType);
                    }
                    else if (RampClassifier.IsExitRamp(rampType))
                    {
                        RouteNode destinationZone = GetOrCreateZone(
                            network,
                            path,
                            isInternal ? rampId : connector.GetSourceId(),
                            rampId,
                            EndpointRole.Destination,
                            isInternal ? "To internal subpath link" : "Exit ramp",
                            scope,
                            streetLightNames,
                            zones,
                            ref nextZoneId,
                            null,
                            LinkDirection.None);

                        if (destinationZone != null && !isInternal)
                            destinationZone.Ramp(rampType);
                    }
                }
            }
        }

        /// <summary>
        /// For every express-lane connection that lies in the selection, replaces any zones on its
        /// connectors with a cross-paired internal transfer pair. The destination zone belongs to
        /// the from-path and the origin zone to the to-path, and both are tagged with the
        /// connection id as their ordinal.
        /// </summary>
        private static void AddPathConnectionZones(VHelper.VISSIMNetwork network, CorridorPathSet paths, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            if (network?.Connectors == null || paths?.GetDefinition()?.PathConnections == null)
                return;

            foreach (FreewayPathConnectionDefinition connection in paths.GetDefinition().PathConnections)
            {
                if (connection == null || string.IsNullOrWhiteSpace(connection.LinkConnectorSequence))
                    continue;

                if (!IsExpressLaneConnection(paths.GetDefinition(), connection))
                    continue;

                CorridorPath fromPath = (paths.Paths ?? Enumerable.Empty<CorridorPath>()).FirstOrDefault(pii => pii?.GetDefinition()?.Id == connection.FromPathId);
                CorridorPath toPath = (paths.Paths ?? Enumerable.Empty<CorridorPath>()).FirstOrDefault(pii => pii?.GetDefinition()?.Id == connection.ToPathId);

                if (!TryParseLinkIds(connection.LinkConnectorSequence, out var ids))
                    continue;

                // Connections whose sequence has no connector are skipped, since the zones are
                // anchored on connector ids.
                List<long> connectors = ids.Where(network.IsConnector).ToList();
                if (connectors.Count == 0)
                    continue;

                bool singleConnector = connectors.Count == 1;
                long fromConnectorId = connectors.First();
                long toConnectorId = connectors.Last();
                // With several connectors, the from end is the first connector whose GetLinkId()
                // lies on the from-path, and the to end is the last whose GetSourceId() lies on
                // the to-path. FirstOrDefault yields 0 when nothing matches, which is why only
                // positive matches replace the first/last defaults.
                if (!singleConnector)
                {
                    HashSet<long> fromLinkIds = CollectPathLinkIds(network, fromPath);
                    HashSet<long> toLinkIds = CollectPathLinkIds(network, toPath);
                    long fromMatch = connectors.FirstOrDefault(id => network.Connectors.TryGetValue(id, out RoadSegment candidate) && candidate != null && fromLinkIds.Contains(candidate.GetLinkId()));
                    long toMatch = connectors.AsEnumerable().Reverse().FirstOrDefault(id => network.Connectors.TryGetValue(id, out RoadSegment candidate) && candidate != null && toLinkIds.Contains(candidate.GetSourceId()));
                    if (fromMatch > 0)
                        fromConnectorId = fromMatch;
                    if (toMatch > 0)
                        toConnectorId = toMatch;

                    // If both searches land on the same connector, the outermost pair is restored
                    // so that two distinct endpoints remain.
                    if (fromConnectorId == toConnectorId)
                    {
                        fromConnectorId = connectors.First();
                        toConnectorId = connectors.Last();
                    }
                }

                var endpoints = new List<long> { fromConnectorId };
                if (toConnectorId != fromConnectorId)
                    endpoints.Add(toConnectorId);

                // Any endpoint that is not a known connector, or not inside the selection, skips
                // the whole connection.
                if (endpoints.Any(id => !network.Connectors.TryGetValue(id, out RoadSegment candidate) || !IsConnectorInSelection(candidate, group)))
                    continue;

                // Drops zones already anchored on these connectors, for example ones made by
                // AddConnectorZone or AddRampZones, so the paired transfer zones replace them
                // instead of merging with them.
                RemoveZonesNotIn(zones, endpoints);
                // With a single connector, both zones share the same link id and connector id. The
                // FromLink/ToLink directions are what keep GetOrCreateZone's lookup from folding
                // them into one zone with role Both.
                RouteNode fromZone = GetOrCreateZone(network, fromPath, fromConnectorId, fromConnectorId, EndpointRole.Destination, "To internal subpath link", ConnectionScope.InternalTransfer, streetLightNames, zones, ref nextZoneId, connection.Id, singleConnector ? LinkDirection.FromLink : LinkDirection.None);
                RouteNode toZone = GetOrCreateZone(network, toPath, toConnectorId, toConnectorId, EndpointRole.Origin, "To internal subpath link", ConnectionScope.InternalTransfer, streetLightNames, zones, ref nextZoneId, connection.Id, singleConnector ? LinkDirection.ToLink : LinkDirection.None);
                LinkZonePair(fromZone, toZone);
            }
        }

        /// <summary>
        /// Removes every zone whose Span() is one of the given ids. The matching keys are copied to
        /// a list first because a dictionary can't be changed while it is being enumerated.
        /// </summary>
        private static void RemoveZonesNotIn(IDictionary<int, RouteNode> zones, IEnumerable<long> elementIds)
        {
            if (zones == null || elementIds == null)
                return;

            var idSet = new HashSet<long>(elementIds);
            List<int> zoneIds = zones
                .Where(pii => pii.Value != null && idSet.Contains(pii.Value.Span()))
                .Select(pii => pii.Key)
                .ToList();

            foreach (int id in zoneIds)
                zones.Remove(id);
        }

        /// <summary>
        /// Makes the pairing two-way. A null on either side leaves both zones untouched.
        /// </summary>
        private static void LinkZonePair(RouteNode first, RouteNode second)
        {
            if (first == null || second == null)
                return;

            first.PairedZone(second.ZoneId);
            second.PairedZone(first.ZoneId);
        }

        /// <summary>
        /// Splits each internal transfer zone that sits on a connector near the subpath into two
        /// zones. The existing zone becomes the FromLink destination, typed by the path on the
        /// connector's GetLinkId() side. A new ToLink origin under a fresh id is typed by the
        /// GetSourceId() side. The two are paired with each other.
        /// </summary>
        private static void SplitExpressLaneZones(VHelper.VISSIMNetwork network, CorridorPathSet paths, LinkSetGroup group, IDictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            if (network?.Connectors == null || group == null || zones == null)
                return;

            Dictionary<long, FreewayPathType> pathTypes = BuildLinkPathTypeMap(network, paths);
            // The list is a snapshot taken before new zones are added, so origins created in this
            // loop are not split again and the dictionary is not changed during enumeration.
            List<RouteNode> internalZones = zones.Values
                .Where(pii => pii.Kind == ConnectionScope.InternalTransfer)
                .ToList();

            foreach (RouteNode zone in internalZones)
            {
                if (!network.Connectors.TryGetValue(zone.Span(), out RoadSegment connector) || connector == null || !IsConnectorNearSelection(connector, group))
                    continue;

                int newZoneId = NextFreeZoneId(zones, ref nextZoneId);
                // If a side's link is on no path, that side keeps the zone's current path type.
                FreewayPathType fromType = GetPathTypeOrDefault(pathTypes, connector.GetLinkId(), zone.PathType);
                FreewayPathType toType = GetPathTypeOrDefault(pathTypes, connector.GetSourceId(), zone.PathType);
                RouteNode transfer = new RouteNode
                {
                    ZoneId = newZoneId,
                    Description = zone.Description,
                    Type = EndpointRole.Origin,
                    Kind = ConnectionScope.InternalTransfer,
                    LinkId = zone.LinkId
                };
                transfer.Span(zone.Span());
                transfer.Ordinal(zone.Ordinal());
                transfer.PairedZone(zone.ZoneId);
                transfer.Group(LinkDirection.ToLink);
                transfer.PathType = toType;
                transfer.StreetLightZoneId = zone.StreetLightZoneId;

                // The original zone's previous pairing is overwritten, so only the new transfer
                // zone stays paired with it.
                zone.Type = EndpointRole.Destination;
                zone.Group(LinkDirection.FromLink);
                zone.PathType = fromType;
                zone.PairedZone(transfer.ZoneId);
                zones[transfer.ZoneId] = transfer;
            }
        }

        /// <summary>
        /// Maps each link id to the type of a path that contains it. The first path seen wins,
        /// except that an express-lanes path always overrides. For example, link 42 on a general
        /// path and then an express path maps to express lanes, and in the reverse order it stays
        /// express lanes.
        /// </summary>
        private static Dictionary<long, FreewayPathType> BuildLinkPathTypeMap(VHelper.VISSIMNetwork network, CorridorPathSet paths)
        {
            var pathTypes = new Dictionary<long, FreewayPathType>();
            foreach (CorridorPath path in paths?.Paths ?? Enumerable.Empty<CorridorPath>())
            {
                FreewayPathDefinition definition = path?.GetDefinition();
                if (definition == null)
                    continue;

                foreach (long id in ParseExistingLinkIds(network, definition.LinkConnectorSequence))
                {
                    if (!pathTypes.TryGetValue(id, out _) || definition.PathType == FreewayPathType.ExpressLanes)
                        pathTypes[id] = definition.PathType;
                }
            }

            return pathTypes;
        }

        private static FreewayPathType GetPathTypeOrDefault(IDictionary<long, FreewayPathType> pathTypes, long linkId, FreewayPathType fallback)
        {
            return pathTypes != null && pathTypes.TryGetValue(linkId, out FreewayPathType pathType) ? pathType : fallback;
        }

        /// <summary>
        /// Adds internal transfer zones for the path's recorded start and end connectors. A missing
        /// id skips that end.
        /// </summary>
        private static void AddEndpointZones(VHelper.VISSIMNetwork network, CorridorPath path, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            if (path == null)
                return;

            if (path.GetStartConnectorId().HasValue)
                AddConnectorZoneForEndpoint(network, path, path.GetStartConnectorId().Value, EndpointRole.Origin, group, streetLightNames, zones, ref nextZoneId);

            if (path.GetEndConnectorId().HasValue)
                AddConnectorZoneForEndpoint(network, path, path.GetEndConnectorId().Value, EndpointRole.Destination, group, streetLightNames, zones, ref nextZoneId);
        }

        private static void AddConnectorZoneForEndpoint(VHelper.VISSIMNetwork network, CorridorPath path, long connectorId, EndpointRole role, LinkSetGroup group, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            // Only connectors near the subpath qualify, and an unknown id or a null network adds
            // nothing.
            if (network?.Connectors == null || !network.Connectors.TryGetValue(connectorId, out RoadSegment connector) || connector == null || !IsConnectorNearSelection(connector, group))
                return;

            GetOrCreateZone(network, path, connectorId, connectorId, role, "To internal subpath link", ConnectionScope.InternalTransfer, streetLightNames, zones, ref nextZoneId, null, LinkDirection.None);
        }

        /// <summary>
        /// A connector belongs to the selection when the group lists it, when both of its ends are
        /// group links, or when one end is a group link and the other a boundary link. For example,
        /// a connector from group link 5 to boundary link 9 counts, but one from boundary 9 to
        /// boundary 12 does not.
        /// </summary>
        private static bool IsConnectorInSelection(RoadSegment connector, LinkSetGroup group)
        {
            if (connector == null || group == null)
                return false;

            if (group.ConnectorIds().Contains(connector.ID))
                return true;

            bool fromInside = group.LinkIds().Contains(connector.GetLinkId());
            bool toInside = group.LinkIds().Contains(connector.GetSourceId());
            if (fromInside && toInside)
                return true;

            bool fromBoundary = group.BoundaryLinkIds().Contains(connector.GetLinkId());
            bool toBoundary = group.BoundaryLinkIds().Contains(connector.GetSourceId());
            return (fromInside && toBoundary) || (fromBoundary && toInside);
        }

        /// <summary>
        /// Narrows IsConnectorInSelection: the connector must also be a subpath connector or touch
        /// a subpath link or subpath boundary link at either end.
        /// </summary>
        private static bool IsConnectorNearSelection(RoadSegment connector, LinkSetGroup group)
        {
            if (!IsConnectorInSelection(connector, group))
                return false;

            if (group.SubpathConnectorIds().Contains(connector.ID))
                return true;

            bool fromSubpath = group.SubpathLinkIds().Contains(connector.GetLinkId());
            bool toSubpath = group.SubpathLinkIds().Contains(connector.GetSourceId());
            if (fromSubpath || toSubpath)
                return true;

            bool fromBoundary = group.SubpathBoundaryLinkIds().Contains(connector.GetLinkId());
            bool toBoundary = group.SubpathBoundaryLinkIds().Contains(connector.GetSourceId());
            return fromBoundary || toBoundary;
        }

        /// <summary>
        /// For an origin, looks for a connector whose GetSourceId() is this link and whose
        /// GetLinkId() is non-zero and outside the set. A destination checks the mirror case. A
        /// link that is not in the set always gives false.
        /// </summary>
        private static bool HasConnectedConnector(VHelper.VISSIMNetwork network, long linkId, bool isOrigin, HashSet<long> linkIds)
        {
            if (network == null || network.Connectors == null || !linkIds.Contains(linkId))
                return false;

            // Scans every connector in the network on each call, so the cost grows with network
            // size.
            return network.Connectors.Values.Any(pii => pii != null
                && (isOrigin
                    ? pii.GetSourceId() == linkId && pii.GetLinkId() != 0 && !linkIds.Contains(pii.GetLinkId())
                    : pii.GetLinkId() == linkId && pii.GetSourceId() != 0 && !linkIds.Contains(pii.GetSourceId())));
        }

        /// <summary>
        /// Returns the zone for the given scope, link, connector and direction, creating one if
        /// needed. A link id of zero or less returns null and adds nothing.
        /// </summary>
        private static RouteNode GetOrCreateZone(VHelper.VISSIMNetwork network, CorridorPath path, long linkId, long connectorId, EndpointRole role, string label, ConnectionScope scope, Dictionary<long, string> streetLightNames, Dictionary<int, RouteNode> zones, ref int nextZoneId, int? ordinal, LinkDirection direction)
        {
            if (linkId <= 0)
                return null;

            // All four keys must match for a zone to be reused. A zone reused from the other role
            // becomes Both, and a null ordinal leaves the stored one unchanged.
            RouteNode existing = zones.Values.FirstOrDefault(pii => pii.Kind == scope && pii.LinkId == linkId && pii.Span() == connectorId && pii.Group() == direction);
            if (existing != null)
            {
                existing.Type = MergeDirection(existing.Type, role);
                existing.Kind = scope;
                if (ordinal.HasValue)
                    existing.Ordinal(ordinal);
                existing.Group(direction);
                return existing;
            }

            // Only external zones take their id from StreetLight names, looked up by connector id
            // first and then by link id. Internal transfer zones always get a counter id and a
            // null StreetLightZoneId.
            string odCell = null;
            if (scope == ConnectionScope.External && !streetLightNames.TryGetValue(connectorId, out odCell))
                streetLightNames.TryGetValue(linkId, out odCell);

            // A name that doesn't parse as an integer, such as "Zone A", falls back to the next
            // free counter id.
            if (string.IsNullOrWhiteSpace(odCell) || !int.TryParse(odCell, out int zoneId))
                zoneId = NextFreeZoneId(zones, ref nextZoneId);

            FreewayPathDefinition definition = path?.GetDefinition();
            // A StreetLight-derived id that is already taken aborts the whole build with an
            // exception naming both candidate zones.
            if (!string.IsNullOrWhiteSpace(odCell) && zones.TryGetValue(zoneId, out RouteNode stored))
            {
                string storedDescription = string.IsNullOrWhiteSpace(stored.Description) ? "Link " + stored.LinkId : stored.Description;
                string newDescription = BuildZoneDescription(network, label, definition, linkId, scope);
                throw new DuplicateStreetLightZoneIdException(string.Format("StreetLight zone id {0} already exists in the VHelper file.{1}First candidate: {2} (Link {3}){1}Second candidate: {4} (Link {5}){1}Duplicate StreetLight TAZ reference values are rejected before import.", odCell, Environment.NewLine, storedDescription, stored.LinkId, newDescription, linkId));
            }

            // Merging into a zone stored under this id widens its role, makes it internal if
            // either side is internal, and appends the new description unless the label already
            // appears in it.
            if (zones.TryGetValue(zoneId, out stored))
            {
                stored.Type = MergeDirection(stored.Type, role);
                stored.Kind = stored.IsInternalTransfer() || scope == ConnectionScope.InternalTransfer ? ConnectionScope.InternalTransfer : ConnectionScope.External;
                if ((stored.Description ?? string.Empty).IndexOf(label, StringComparison.OrdinalIgnoreCase) < 0)
                    stored.Description = stored.Description + "; " + BuildZoneDescription(network, label, definition, linkId, scope);

                return stored;
            }

            RouteNode zone = new RouteNode
            {
                ZoneId = zoneId,
                Description = BuildZoneDescription(network, label, definition, linkId, scope),
                Type = role,
                Kind = scope,
                LinkId = linkId
            };
            zone.Span(connectorId);
            zone.Ordinal(ordinal);
            zone.Group(direction);
            zone.PathType = definition != null ? definition.PathType : default(FreewayPathType);
            zone.StreetLightZoneId = odCell;
            zones[zoneId] = zone;

            return zone;
        }

        /// <summary>
        /// Skips ids already in use, returns the first free one and leaves the counter one past it.
        /// For example, counter 3 with zones 3 and 4 returns 5 and leaves 6. A null dictionary
        /// returns the counter without checking.
        /// </summary>
        private static int NextFreeZoneId(IDictionary<int, RouteNode> zones, ref int nextZoneId)
        {
            while (zones != null && zones.ContainsKey(nextZoneId))
                nextZoneId++;

            return nextZoneId++;
        }

        /// <summary>
        /// Any two different roles combine to Both, so Both merged with Origin stays Both.
        /// </summary>
        private static EndpointRole MergeDirection(EndpointRole current, EndpointRole added)
        {
            if (current == added)
                return current;

            return EndpointRole.Both;
        }

        /// <summary>
        /// External example: path "I-5", label "Entrance ramp", link 42 named "Main St" gives "I-5
        /// Entrance ramp ramp link 42 (Main St)". Without a link name the parenthesis is left out.
        /// Internal zones use the "subpath link … as external zone" form instead.
        /// </summary>
        private static string BuildZoneDescription(VHelper.VISSIMNetwork network, string label, FreewayPathDefinition definition, long linkId, ConnectionScope scope)
        {
            string pathName = definition != null && !string.IsNullOrWhiteSpace(definition.Name) ? definition.Name : "Freeway";
            if (scope == ConnectionScope.InternalTransfer)
                return string.Format("{0} {1} subpath link {2} as external zone", pathName, label, linkId);

            string linkName = network?.Links != null && network.Links.TryGetValue(linkId, out Link3 link) && link != null ? link.Name?.Trim() : null;
            return string.Format(string.IsNullOrWhiteSpace(linkName) ? "{0} {1} ramp link {2}" : "{0} {1} ramp link {2} ({3})", pathName, label, linkId, linkName);
        }

        /// <summary>
        /// Rejects missing zones, a missing routeFinder, non-positive link ids and zones on the
        /// same link before asking the route finder. Any exception from CanConnect is reported as
        /// false.
        /// </summary>
        private bool CanPairZones(RouteNode first, RouteNode second)
        {
            if (routeFinder == null || first == null || second == null || first.LinkId <= 0 || second.LinkId <= 0 || first.LinkId == second.LinkId)
                return false;

            try
            {
                return routeFinder.CanConnect(first, second, SelectedCorridorDemandClass);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the day-type and day-part choices from the StreetLight outcomes. A blank or
        /// no-longer-listed selection falls back to the first available entry, which is null when
        /// the list is empty.
        /// </summary>
        public void RefreshDayOptions()
        {
            Snapshot data = VHelperFile?.StreetLightODData;
            List<ReportRow> records = data?.Outcomes().Where(pii => pii != null).ToList() ?? new List<ReportRow>();
            // isRefreshing stays raised while collections and selections change and is cleared in
            // the finally block even if an update throws. RebuildODMatrix then runs once after all
            // changes.
            isRefreshing = true;
            try
            {
                ReplaceItems(AvailableStreetLightODDayTypes, DistinctZoneIds(records.Select(pii => pii.Unit())));
                ReplaceItems(AvailableStreetLightODDayParts, DistinctZoneIds(records.Select(pii => pii.Description())));

                if (string.IsNullOrWhiteSpace(SelectedStreetLightODDayType) || !ContainsId(AvailableStreetLightODDayTypes, SelectedStreetLightODDayType))
                    SelectedStreetLightODDayType = AvailableStreetLightODDayTypes.FirstOrDefault();

                if (string.IsNullOrWhiteSpace(SelectedStreetLightODDayPart) || !ContainsId(AvailableStreetLightODDayParts, SelectedStreetLightODDayPart))
                    SelectedStreetLightODDayPart = AvailableStreetLightODDayParts.FirstOrDefault();
            }
            finally
            {
                isRefreshing = false;
            }

            RebuildODMatrix();
        }

        public void ReloadStreetLightOd()
        {
            // Clears count locations and the observed-flow snapshot first. UpdateViewState is
            // queued at DataBind priority, so it runs later on the dispatcher rather than before
            // this method returns.
            ClearCountLocations();
            ClearObservedFlowSnapshot();
            Dispatcher.BeginInvoke(new Action(UpdateViewState), System.Windows.Threading.DispatcherPriority.DataBind);
        }
    }
}
