/*
 * Turns a text sequence of link and connector IDs into a freeway plan and a list of detectors
 * along it, measuring distance from the start of the path. BuildPlanFromPath walks the IDs in
 * order and checks that each link sits between connectors it is joined to. For each link it adds a
 * segment with start and end positions, a lane alignment offset, related ramp connectors and a
 * segment type. TryBuildDcms walks the same sequence with the same position rules and maps each
 * detector's position on its link or connector to a path position. Both methods write their output
 * into the shared network object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;
using Views;

public sealed partial class FreewayPathBuilder
{
    /// <summary>
    /// Network that is read for links, connectors and detectors, and written with the resulting
    /// segments and path detectors.
    /// </summary>
    private readonly VISSIMNetwork _network;
    /// <summary>
    /// Optional; supplies the detector exclusion text and is passed through to connector
    /// collection.
    /// </summary>
    private readonly VHelperFile _vhFile;
    /// <summary>
    /// Optional; every use goes through ServiceLocator.ResolveOrDefault, so a null value here is
    /// passed to it as is.
    /// </summary>
    private readonly IAnalysisCommand _logger;

    public FreewayPathBuilder(VISSIMNetwork network, VHelperFile vhFile = null, IAnalysisCommand logger = null)
    {
        _network = network ?? throw new ArgumentNullException(nameof(network));
        _vhFile = vhFile;
        _logger = logger;
    }

    /// <summary>
    /// Builds the plan without a source definition and stores its segments on the network even when
    /// the plan is invalid. Segments added before an error stay, so the return value only tells
    /// whether at least one segment exists.
    /// </summary>
    public bool LoadFreewaySegments(string pathLinkConnectorIDs)
    {
        var result = BuildPlanFromPath(pathLinkConnectorIDs, null);

        // Log errors using existing logger if available
        if (!result.IsValid)
            ServiceLocator.ResolveOrDefault(_logger).LogError(result.GetLabel(), null);

        _network.FreewaySegments = result.GetSegments();

        if (DiagnosticLog.GetEnabled())
        {
            foreach (var seg in _network.FreewaySegments)
            {
                DiagnosticLog.Info($"LinkID: {seg.LinkID}, Type:{seg.SegmentType}, Lanes: {seg.NumLanes}, " +
                    $"Start: {seg.StartPosition:F1}, End: {seg.EndPosition:F1}");
            }
        }

        return _network.FreewaySegments.Count > 0;
    }

    public FreewayPathRecord BuildPlan(FreewayPathDefinition path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        return BuildPlanFromPath(path.LinkConnectorSequence, path);
    }

    /// <summary>
    /// Positions add up along the path: each link adds the distance from where the previous
    /// connector lands to where the next connector leaves, plus that next connector's length.
    /// Connectors inside the path add nothing, because the link before them has already counted
    /// their length. On an error the same record is returned with its message set and any segments
    /// built so far kept.
    /// </summary>
    public FreewayPathRecord BuildPlanFromPath(string pathLinkConnectorIDs, FreewayPathDefinition sourcePath)
    {
        var result = new FreewayPathRecord();
        result.SetEntryPath(sourcePath);
        result.Name = sourcePath != null ? sourcePath.Name : string.Empty;
        result.Path = pathLinkConnectorIDs ?? string.Empty;

        try
        {
            // A blank path gives an empty record with no error message and a lane count that is
            // never set.
            if (string.IsNullOrWhiteSpace(pathLinkConnectorIDs))
                return result;
            string[] ids = IdParser.SplitIds(pathLinkConnectorIDs);

            // Running distance along the path, in the network's length units, at the start of the
            // current element.
            double currentPosition = 0;

            for (int idIndex = 0; idIndex < ids.Length; idIndex++)
            {
                long currentID = IdParser.ParseId(ids[idIndex]);
                // -1 marks a missing neighbour at either end of the path, and every check below
                // treats IDs of 0 or less as having no neighbour.
                long prevID = idIndex > 0 ? IdParser.ParseId(ids[idIndex - 1]) : -1;
                long nextID = idIndex < ids.Length - 1 ? IdParser.ParseId(ids[idIndex + 1]) : -1;

                if (_network.IsLink(currentID))
                {
                    // ===== LINK =====
                    var currentLink = _network.Links[currentID];

                    // Validate continuity
                    if (prevID > 0 &&
                        (!_network.IsConnector(prevID) || !currentLink.GetEndConnectorIds().Contains(prevID)))
                    {
                        // The element before a link must be a connector listed in the link's
                        // GetEndConnectorIds. Otherwise the whole path is rejected.
                        return SetResultError(result, $"Path discontinuity: {prevID} does not connect to {currentID}");
                    }

                    if (nextID > 0 &&
                        (!_network.IsConnector(nextID) || !currentLink.GetStartConnectorIds().Contains(nextID)))
                    {
                        // The element after a link must be a connector listed in the link's
                        // GetStartConnectorIds.
                        return SetResultError(result, $"Path discontinuity: {currentID} does not connect to {nextID}");
                    }

                    var previousConnector = prevID > 0 ? _network.Connectors[prevID] : null;
                    var nextConnector = nextID > 0 ? _network.Connectors[nextID] : null;

                    // Create freeway segment
                    var segment = new FreewaySegment
                    {
                        StartPosition = currentPosition,
                        LinkID = currentID,
                        NumLanes = currentLink.NumofLanes,
                        LinkBehaviorTypeID = currentLink.LinkBehaviorTypeID
                    };

                    // The first link sets the lane reference. Each later link is offset against
                    // the link at previousConnector.StartTick.
                    if (idIndex == 0)
                    {
                        segment.AlignmentOffsetLanes = 0;
                    }
                    else
                    {
                        // Each side counts the lanes beyond the lowest positive lane index the
                        // connector uses, with 1 when it uses none. Example: a 3-lane from-link
                        // with lowest from-lane 1 gives lcA 2, and a 4-lane current link with
                        // lowest to-lane 1 gives lcB 3, so the offset is 1.
                        int lcA = _network.Links[previousConnector.StartTick()].NumofLanes -
                            previousConnector.GetFromLanes().Where(lane => lane > 0).DefaultIfEmpty(1).Min();
                        int lcB = currentLink.NumofLanes -
                            previousConnector.GetToLanes().Where(lane => lane > 0).DefaultIfEmpty(1).Min();
                        segment.AlignmentOffsetLanes = lcB - lcA;
                    }

                    // Record link entry/exit positions
                    double linkEntryDistance = GetLinkEntryDistance2(prevID);
                    double linkExitDistance = GetLinkExitDistance(currentLink, nextConnector);
                    // Example: entry 20, exit 180 and a 15 m next connector give 175, so the next
                    // link starts 175 further on.
                    double lengthInLink = linkExitDistance - linkEntryDistance + (nextConnector != null ? nextConnector.Length : 0);
                    segment.LinkEntryDistance = linkEntryDistance;
                    segment.LinkExitDistance = linkExitDistance;

                    // Classify segment type and find related connectors
                    var segmentRole = SegmentRole.Middle;
                    if (idIndex == 0)
                        segmentRole = SegmentRole.Start;
                    else if (idIndex == ids.Length - 1)
                        segmentRole = SegmentRole.End;

                    // The link's connectors are kept only if they lie inside the part of the link
                    // the path uses. A connector listed in GetStartConnectorIds must start at or
                    // after the entry point. Any other connector must end at or before the exit
                    // point.
                    var relatedConnectors = NetworkHelpers.CollectPathConnectors(_network, currentLink, ids, 0, currentLink.Length, segmentRole, _vhFile)
                        .Where(c => IsRelatedToAlignment(currentLink, c, linkEntryDistance, linkExitDistance))
                        .ToList();

                    segment.SegmentType = ResolveSegmentType(currentLink, relatedConnectors);

                    // Create ramps
                    foreach (var connector in relatedConnectors)
                    {
                        // Ramp positions are limited to this segment's span, from currentPosition
                        // to currentPosition plus lengthInLink.
                        CreateRamp(segment, currentLink, connector, currentPosition, linkEntryDistance, currentPosition + lengthInLink);
                    }

                    currentPosition += lengthInLink;

                    // Set end position
                    segment.EndPosition = currentPosition;

                    result.GetSegments().Add(segment);
                }
                else if (_network.IsConnector(currentID))
                {
                    // ===== CONNECTOR =====
                    var connector = _network.Connectors[currentID];

                    // Only add connector length at the start of path
                    if (idIndex == 0)
                        currentPosition += connector.Length;
                }
                else
                {
                    // An ID that is neither a link nor a connector stops the walk. Segments from
                    // earlier links stay in the record.
                    return SetResultError(result, $"Invalid path element: {ids[idIndex]}");
                }
            }

            // The plan's lane count is the widest segment, or 0 when no segment was built.
            result.SetLaneCount(result.GetSegments().Count == 0 ? 0 : result.GetSegments().Max(s => s.NumLanes));
            return result;
        }
        catch (Exception ex)
        {
            DiagnosticLog.Error(ex, $"Error evaluating path: {pathLinkConnectorIDs}");
            // Parse failures and network lookup failures end up here, with the exception text in
            // the message.
            return SetResultError(result, $"Path evaluation failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Stores the message with SetLabel and returns the same record, so callers can return it
    /// directly.
    /// </summary>
    private static FreewayPathRecord SetResultError(FreewayPathRecord result, string errorMessage)
    {
        result.SetLabel(errorMessage);
        return result;
    }

    /// <summary>
    /// startX and endX are the entry and exit distances on the link. The 0.01 tolerance keeps
    /// connectors that sit exactly on those points despite rounding.
    /// </summary>
    private static bool IsRelatedToAlignment(LinkGeometry link, SegmentProfile connector, double startX, double endX)
    {
        bool result;
        if (link.GetStartConnectorIds().Contains(connector.ID))
        {
            result = connector.StartDistance() >= startX - 0.01;
        }
        else
        {
            result = connector.EndDistance() <= endX + 0.01;
        }
        return result;
    }

    /// <summary>
    /// Works from the connector lists that passed the span filter in BuildPlanFromPath.
    /// </summary>
    private static FreewaySegmentType ResolveSegmentType(LinkGeometry link, IList<SegmentProfile> relatedConnectors)
    {
        if (!relatedConnectors.Any())
            return FreewaySegmentType.Basic;

        if (relatedConnectors.Count == 1)
        {
            long connectorId = relatedConnectors[0].ID;
            // A single connector from the link's start-connector list makes the segment a diverge.
            // Any other single connector makes it a merge.
            return link.GetStartConnectorIds().Contains(connectorId) ? FreewaySegmentType.Diverge : FreewaySegmentType.Merge;
        }

        if (relatedConnectors.Count == 2)
        {
            long connectorId1 = relatedConnectors[0].ID;
            long connectorId2 = relatedConnectors[1].ID;

            // For a weave, the first connector must come from the end-connector list and the
            // second from the start-connector list. If the order is reversed, or both come from
            // the same list, the result is Multiple.
            var isIndexed = link.GetEndConnectorIds().Contains(connectorId1) &&
                link.GetStartConnectorIds().Contains(connectorId2);

            return isIndexed ? FreewaySegmentType.Weave : FreewaySegmentType.Multiple;
        }
        else
        {
            return FreewaySegmentType.Multiple;
        }
    }

    /// <summary>
    /// Calculate the DCMs along the path.
    /// </summary>
    public bool TryBuildDcms(string pathLinkConnectorIDs)
    {
        // The network list is replaced before any work starts. On an early false it is empty or
        // holds only the detectors added so far.
        try
        {
            _network.DCMsAlongPath = new List<PathDCM>();
            string[] ids = IdParser.SplitIds(pathLinkConnectorIDs);
            double currentPosition = 0;
            // An exclusion text that cannot be parsed stops the run before any detector is added.
            if (!ParseExcludedDCMWindows(out var exclusions))
                return false;

            for (int idIndex = 0; idIndex < ids.Length; idIndex++)
            {
                long currentID = IdParser.ParseId(ids[idIndex]);
                // Detectors are fetched for every ID, before the code checks whether the ID is a
                // link or a connector.
                var localDCMs = _network.GetDCMsonLink(currentID);


                // Get previous and next IDs
                long prevID = idIndex > 0 ? IdParser.ParseId(ids[idIndex - 1]) : -1;
                long nextID = idIndex < ids.Length - 1 ? IdParser.ParseId(ids[idIndex + 1]) : -1;

                // Detect element type
                if (_network.IsLink(currentID))
                {
                    // ===== LINK =====
                    var currentLink = _network.Links[currentID];

                    // Unlike BuildPlanFromPath, no continuity check is made here. A next element
                    // that is not a connector is treated as no connector.
                    SegmentProfile nextConnector = nextID > 0 && _network.IsConnector(nextID) ?
                        _network.Connectors[nextID] : null;

                    // Record link entry/exit positions
                    double linkEntryDistance = GetLinkEntryDistance2(prevID);
                    double linkExitDistance = GetLinkExitDistance(currentLink, nextConnector);

                    // Add DCMs from this link
                    AddDCMsFromLink(localDCMs, exclusions, currentPosition - linkEntryDistance, linkEntryDistance, linkExitDistance);
                    // The position advances exactly as in BuildPlanFromPath, so detector positions
                    // and segment positions use the same scale.
                    currentPosition += linkExitDistance - linkEntryDistance + (nextConnector != null ? nextConnector.Length : 0);
                }
                else if (_network.IsConnector(currentID))
                {
                    // ===== CONNECTOR =====
                    var connector = _network.Connectors[currentID];

                    // Only add connector length at the start of path
                    if (idIndex == 0)
                        currentPosition += connector.Length;

                    // A connector that is not first in the path was already counted by the link
                    // before it, so it starts at currentPosition minus its length. Example:
                    // currentPosition 275 after a 15 m connector puts a detector at 5 on that
                    // connector at 265.
                    AddDCMsFromLink(localDCMs, exclusions, currentPosition - connector.Length, 0, connector.Length);
                }
                else
                {
                    ServiceLocator.ResolveOrDefault(_logger).LogError($"Unknown element ID: {ids[idIndex]}", null);
                    return false;
                }
            }
            // Detectors are added link by link, so this sort puts them in path order even where a
            // connector and its link overlap.
            _network.DCMsAlongPath = _network.DCMsAlongPath.OrderBy(d => d.PathPosition).ToList();

            // The method succeeds only when at least one detector survives the range filter and
            // the exclusions.
            return _network.DCMsAlongPath.Count > 0;
        }
        catch (Exception ex)
        {
            DiagnosticLog.Error(ex, $"Error evaluating path: {pathLinkConnectorIDs}");
            return false;
        }
    }

    /// <summary>
    /// Adds DCMs from a specific link to the path, if they fall within the segment range.
    /// </summary>
    private void AddDCMsFromLink(List<DataCollectionMeasurement> localDCMs,
    DcmExclusions exclusions,
    double pathStartOffset,
    double segmentStartOnLink,
    double segmentEndOnLink)
    {

        // Add to path
        foreach (var dcm in localDCMs)
        {
            // Skip excluded DCMs
            if (exclusions.IsExcluded(dcm.ID))
                continue;
            // Filter to keep only DCM points along the current segment. 
            if (dcm.Position < segmentStartOnLink - 0.001 || dcm.Position > segmentEndOnLink + 0.001)
                continue;
            // Calculate Path Position (depends on whether it's a Link or Connector)
            double rawPathPosition = pathStartOffset + dcm.Position;

            _network.DCMsAlongPath.Add(new PathDCM
            {
                ID = dcm.ID,
                PathPosition = rawPathPosition
            });
        }
    }

    /// <summary>
    /// Retrieve the distance from the starting point of the previous element (Connector) connected to the current Link.
    /// </summary>
    private double GetLinkEntryDistance2(long prevID)
    {
        // Where the previous connector lands on this link. The result is 0 for the first element
        // or when the previous element is not a connector.
        return prevID > 0 && _network.IsConnector(prevID) ? _network.Connectors[prevID].EndDistance() : 0;
    }

    private static double GetLinkExitDistance(LinkGeometry link, SegmentProfile nextConnector)
    {
        // Where the path leaves the link. It is the full link length when no next connector
        // exists.
        return nextConnector?.StartDistance() ?? link.Length;
    }

    /// <summary>
    /// Parse the list of DCM IDs/Ranges the user wants to exclude.
    /// </summary>
    private bool ParseExcludedDCMWindows(out DcmExclusions exclusions)
    {
        // Parses the exclusion text as entries separated by semicolons. Example: "3;10~7" gives
        // the windows (3,3) and (7,10).
        exclusions = new DcmExclusions();
        bool result;
        // Missing or blank settings give no windows and still count as a successful parse.
        var input = (_vhFile?.FreewayPathExcludeDCM ?? string.Empty).Trim();

        try
        {
            var segments = input.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var segment in segments)
            {
                var token = segment.Trim();
                if (token.Contains("~"))
                {
                    // Range ends are ordered with Min and Max, so reversed ranges work. An entry
                    // like "5~" leaves one part, and the index error it causes is caught below.
                    var rangeParts = token.Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                    long start = Convert.ToInt64(rangeParts[0].Trim(), CultureInfo.InvariantCulture);
                    long end = Convert.ToInt64(rangeParts[1].Trim(), CultureInfo.InvariantCulture);
                    exclusions.Windows.Add(new KeyValuePair<long, long>(Math.Min(start, end), Math.Max(start, end)));
                }
                else
                {
                    // A single ID is stored as a window that starts and ends on itself.
                    exclusions.Windows.Add(new KeyValuePair<long, long>(
                        Convert.ToInt64(token, CultureInfo.InvariantCulture), 
                        Convert.ToInt64(token, CultureInfo.InvariantCulture)));
                }
            }
            result = true;
        }
        catch (Exception ex)
        {
            // One bad entry rejects the whole exclusion list.
            ServiceLocator.ResolveOrDefault(_logger).LogError($"Failed to parse freeway_path_exclude_dcm: {ex.Message}", null);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Adds one ramp for the connector. Its position is the connector's point on the link mapped
    /// onto the path and limited to the span from segmentStartPosition to toEndX. fromStartX is the
    /// link entry distance that the position is measured from.
    /// </summary>
    private void CreateRamp(FreewaySegment currentSegment, LinkGeometry currentLink, SegmentProfile connector, double segmentStartPosition,
        double fromStartX, double toEndX)
    {
        var ramp = new TrackEntry { ID = connector.ID };
        // Index holds the connector's lane count.
        ramp.Index(connector.NumofLanes);
        Vector connectorStartDirection = connector.GetPointByIndex(1) - connector.GetPointByIndex(0);

        string connectorName;
        // Connectors in the start-connector list become off-ramps, and all others become on-ramps.
        if (currentLink.GetStartConnectorIds().Contains(connector.ID))
        {
            int linkEndIndex = currentLink.GetSegmentIndexAt(connector.StartDistance(), false);
            // Compares the link's heading at the connector's start point with the connector's
            // first leg.
            Vector theoreticalEndDirection = currentLink.GetPointAtDistance(connector.StartDistance()) - currentLink.GetPointByIndex(linkEndIndex);
            connectorName = (connector.Name ?? string.Empty).Trim();
            // An unnamed connector takes the name of the link at its EndTick.
            if (string.IsNullOrEmpty(connectorName))
                connectorName = (_network.Links[connector.EndTick()].Name ?? string.Empty).Trim();
            ramp.Position = segmentStartPosition + connector.StartDistance() - fromStartX;
            // On a one-lane link the side comes from the geometric turn test. Otherwise the ramp
            // is Right_Off when the connector uses from-lane 1.
            ramp.Type = (currentLink.NumofLanes == 1 ? RoadGeometry.IsLeftTurn(theoreticalEndDirection, connectorStartDirection) : connector.GetFromLanes().Contains(1)) ?
                TurnDirection.Right_Off : TurnDirection.Left_Off;
        }
        else
        {
            int linkStartIndex = currentLink.GetSegmentIndexAt(connector.EndDistance(), false);
            Vector theoreticalStartDirection = currentLink.GetPointAtDistance(connector.EndDistance()) - currentLink.GetPointByIndex(linkStartIndex);
            connectorName = (connector.Name ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(connectorName))
                connectorName = (_network.Links[connector.StartTick()].Name ?? string.Empty).Trim();
            ramp.Position = segmentStartPosition + connector.EndDistance() - fromStartX;
            // On multi-lane links, an on-ramp is Right_On when the connector feeds to-lane 1.
            ramp.Type = (currentLink.NumofLanes == 1 ? RoadGeometry.IsLeftTurn(connectorStartDirection, theoreticalStartDirection) : connector.GetToLanes().Contains(1)) ?
                TurnDirection.Right_On : TurnDirection.Left_On;
        }
        ramp.Position = Math.Max(segmentStartPosition, Math.Min(toEndX, ramp.Position));
        // The name is split on "]" with empty parts dropped. Example: "[A] Exit 5" gives "Exit 5".
        // With one part or three or more, the first part is used, and an empty name leaves Name
        // unset.
        var rampNameParts = connectorName.Split(new[] { "]" }, StringSplitOptions.RemoveEmptyEntries);
        if (rampNameParts.Length == 2)
        {
            ramp.Name = rampNameParts[1].Trim();
        }
        else if (rampNameParts.Length > 0)
        {
            ramp.Name = rampNameParts[0].Trim();
        }
        currentSegment.Ramps.Add(ramp);
    }

    internal sealed partial class DcmExclusions
    {
        /// <summary>
        /// Holds the ID windows from ParseExcludedDCMWindows, each stored as a pair of low and high
        /// IDs.
        /// </summary>
        public List<KeyValuePair<long, long>> Windows { get; } = new List<KeyValuePair<long, long>>();

        /// <summary>
        /// True when the ID lies inside one of the windows, both ends included.
        /// </summary>
        public bool IsExcluded(long id)
        {
            return Windows.Any(window => id >= window.Key && id <= window.Value);
        }
    }
}
