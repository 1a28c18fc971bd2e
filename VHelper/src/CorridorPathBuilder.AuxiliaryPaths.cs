/*
 * Builds the ordered path set for a freeway corridor. It starts with the general-purpose path,
 * then walks the corridor's definitions depth-first to attach each auxiliary path under its
 * parent. For each child, the ramps on the parent's segments are gathered into a map keyed by ramp
 * id. The child's entry and exit connectors are then taken from explicit ids or inferred from its
 * semicolon-separated coordinate text. A shared set of handled definition ids and a shared order
 * counter run through the whole recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// Builds the paths of a freeway corridor and links each auxiliary path to the ramps of its parent path.
/// </summary>
public sealed class CorridorPathBuilder
{
    /// <summary>
    /// One builder is created per instance and reused for the general-purpose path and every
    /// auxiliary path.
    /// </summary>
    private readonly PathTravelTimeBuilder pathBuilder;

    public CorridorPathBuilder(VISSIMNetwork network)
    {
        if (network == null)
        {
            throw new ArgumentNullException(nameof(network));
        }

        this.pathBuilder = new PathTravelTimeBuilder(network, null);
    }

    /// <summary>
    /// The returned set always carries the corridor definition, and holds no paths when the
    /// corridor has no general-purpose path. The general-purpose path gets order 0.
    /// </summary>
    public CorridorPathSet BuildCorridor(FreewayCorridorDefinition corridor)
    {
        CorridorPathSet exportCorridor;

        if (corridor == null)
            throw new ArgumentNullException(nameof(corridor));

        exportCorridor = new CorridorPathSet();
        exportCorridor.SetDefinition(corridor);

        FreewayPathDefinition gpDefinition = corridor.GetGeneralPurposePath();

        if (gpDefinition == null)
            return exportCorridor;

        CorridorPath gpPath = pathBuilder.BuildPath(gpDefinition);
        // Unlike auxiliary paths, the general-purpose path is added even when the built path is
        // reported as invalid or has no segments.
        exportCorridor.ReportInvalidPath(gpPath);

        gpPath.SetPathOrder(0);
        exportCorridor.Paths.Add(gpPath);

        // The counter is passed by ref, so numbering continues across recursion levels instead of
        // restarting for each parent.
        int nextPathOrder = 1;
        HashSet<int> processedDefinitionIds = new HashSet<int>();
        // The set is shared through the recursion, so each definition id is built at most once. If
        // parent ids form a cycle, the repeat is skipped and the recursion stops.
        processedDefinitionIds.Add(gpDefinition.Id);

        AppendAuxiliaryPaths(
            corridor,
            gpDefinition,
            gpPath,
            exportCorridor,
            processedDefinitionIds,
            ref nextPathOrder);

        return exportCorridor;
    }

    /// <summary>
    /// Each child's own subtree is appended right after it, so list position and order numbers
    /// follow a pre-order walk of the parent tree.
    /// </summary>
    private void AppendAuxiliaryPaths(
        FreewayCorridorDefinition corridor,
        FreewayPathDefinition parentDefinition,
        CorridorPath parentPath,
        CorridorPathSet exportCorridor,
        HashSet<int> processedDefinitionIds,
        ref int nextPathOrder)
    {
        CorridorPath childPath;
        Dictionary<long, RampConnector> rampMap;

        if (corridor?.Paths == null ||
            parentDefinition == null ||
            parentPath == null)
        {
            return;
        }

        // Child ramps can resolve only against ramps on the parent's own segments, not against
        // ramps elsewhere in the corridor.
        rampMap = BuildRampMap(parentPath.GetSegments());

        foreach (FreewayPathDefinition childDefinition in corridor.Paths)
        {
            bool belongsUnderParent = IsChildOf(
                childDefinition,
                parentDefinition,
                corridor.GetGeneralPurposePath());

            if (!belongsUnderParent)
                continue;

            // The id is marked before building, so a definition whose build yields no segments
            // stays marked and is never retried under another parent.
            if (!processedDefinitionIds.Add(childDefinition.Id))
                continue;

            childPath = pathBuilder.BuildPath(childDefinition);

            exportCorridor.ReportInvalidPath(childPath);

            // An empty child is reported but not added, and its own children are never visited
            // from here.
            if (childPath.GetSegments().Count == 0)
                continue;

            childPath.SetParentDefinition(parentDefinition);
            childPath.ParentPathId = parentDefinition.Id;

            AssignPathRamps(childPath, rampMap, parentPath.IsMainPath());

            // Orders step by 4 in visit order: the first child gets 4, the second 8 and the third
            // 12, wherever each sits in the tree.
            childPath.SetPathOrder(nextPathOrder * 4);
            nextPathOrder++;

            exportCorridor.Paths.Add(childPath);

            AppendAuxiliaryPaths(
                corridor,
                childDefinition,
                childPath,
                exportCorridor,
                processedDefinitionIds,
                ref nextPathOrder);
        }
    }

    /// <summary>
    /// A definition whose ParentPathId is set belongs only under the parent with that id. Without a
    /// ParentPathId it belongs only under the general-purpose path, and a general-purpose
    /// definition is never anyone's child.
    /// </summary>
    private static bool IsChildOf(
        FreewayPathDefinition childDefinition,
        FreewayPathDefinition parentDefinition,
        FreewayPathDefinition generalPurposePath)
    {
        if (childDefinition == null ||
            parentDefinition == null ||
            childDefinition.PathType == FreewayPathType.GeneralPurpose)
        {
            return false;
        }

        if (childDefinition.ParentPathId.HasValue)
        {
            return childDefinition.ParentPathId.Value == parentDefinition.Id;
        }

        return generalPurposePath != null &&
               parentDefinition.Id == generalPurposePath.Id;
    }

    /// <summary>
    /// RampIDs, RampPositions and RampTypes are read as parallel lists. An index past the end of a
    /// shorter list is skipped; for example, three ids with two positions drops the third. For a
    /// repeated id, the first segment seen wins.
    /// </summary>
    private static Dictionary<long, RampConnector> BuildRampMap(IEnumerable<FreewaySegment> segments)
    {
        Dictionary<long, RampConnector> result;
        long rampId;

        result = new Dictionary<long, RampConnector>();

        if (segments == null)
            return result;

        foreach (FreewaySegment segment in segments)
        {
            for (int i = 0; i < segment.RampIDs.Count; i++)
            {
                if (i >= segment.RampPositions.Count || i >= segment.RampTypes.Count)
                    continue;

                rampId = segment.RampIDs[i];

                if (result.ContainsKey(rampId))
                    continue;

                result.Add(
                    rampId,
                    new RampConnector
                    {
                        Id = rampId,
                        Position = segment.RampPositions[i],
                        RampType = segment.RampTypes[i],
                        Segment = segment
                    });
            }
        }

        return result;
    }

    /// <summary>
    /// Explicit connector ids take precedence and inference fills whatever is still missing. Ids
    /// and positions are recorded for any parent, but boundary distances are set only under the
    /// main path. With an empty ramp map nothing is set.
    /// </summary>
    private static void AssignPathRamps(
        CorridorPath path,
        IDictionary<long, RampConnector> rampMap,
        bool parentIsMainPath)
    {
        RampConnector entryRamp;
        RampConnector exitRamp;
        List<ConnectorPoint> coordTable;

        if (path == null || rampMap == null || rampMap.Count == 0)
            return;

        // An explicit id that names no ramp on the parent's segments resolves to null and falls
        // through to inference.
        entryRamp = ResolveRamp(path.GetDefinition()?.ParentEntryConnectorID, rampMap);
        exitRamp = ResolveRamp(path.GetDefinition()?.ParentExitConnectorID, rampMap);

        coordTable = ParseCoordinateTable(path.Path, rampMap);

        InferMissingRamps(
            coordTable,
            ref entryRamp,
            ref exitRamp);

        if (entryRamp != null)
        {
            path.SetParentEntryConnectorId(entryRamp.Id);
            path.SetParentEntryConnectorPosition(entryRamp.Position);

            if (parentIsMainPath)
            {
                path.SetEntryBoundaryDistance(entryRamp.Position);
            }
        }

        if (exitRamp != null)
        {
            path.SetParentExitConnectorId(exitRamp.Id);
            path.SetParentExitConnectorPosition(exitRamp.Position);

            if (parentIsMainPath)
            {
                path.SetExitBoundaryDistance(exitRamp.Position);
            }
        }
    }

    private static RampConnector ResolveRamp(long? rampId, IDictionary<long, RampConnector> rampMap)
    {
        RampConnector ramp;

        if (!rampId.HasValue)
            return null;

        return rampMap.TryGetValue(rampId.Value, out ramp)
            ? ramp
            : null;
    }

    /// <summary>
    /// Unparsable entries and ids absent from the map are skipped, but CoordinateIndex keeps the
    /// entry's place among all split parts, and TotalCoordinateCount counts every part. For "5;x;7"
    /// with both ids known, the result has indices 0 and 2, each with a total of 3.
    /// </summary>
    private static List<ConnectorPoint> ParseCoordinateTable(
        string coordinatesText,
        IDictionary<long, RampConnector> rampMap)
    {
        int index;
        string[] parts;
        List<ConnectorPoint> result;

        result = new List<ConnectorPoint>();

        if (string.IsNullOrWhiteSpace(coordinatesText))
            return result;

        parts = coordinatesText.Split(
            new[] { ';' },
            StringSplitOptions.RemoveEmptyEntries);

        for (index = 0; index < parts.Length; index++)
        {
            long rampId;
            RampConnector ramp;

            if (!long.TryParse(parts[index], out rampId))
                continue;

            if (!rampMap.TryGetValue(rampId, out ramp))
                continue;

            result.Add(new ConnectorPoint
            {
                Ramp = ramp,
                CoordinateIndex = index,
                TotalCoordinateCount = parts.Length
            });
        }

        return result;
    }

    /// <summary>
    /// Entry is the first coordinate that qualifies as an entry, and exit is the last that
    /// qualifies as an exit. Failing that, the first and last coordinates are used.
    /// </summary>
    private static void InferMissingRamps(
        IList<ConnectorPoint> coordinates,
        ref RampConnector entryRamp,
        ref RampConnector exitRamp)
    {
        RampConnector lastKnown;
        ConnectorPoint firstCandidate;
        ConnectorPoint lastCandidate;

        if (coordinates == null || coordinates.Count == 0)
            return;

        if (entryRamp == null)
        {
            firstCandidate = coordinates.FirstOrDefault(IsEntryCoordinateCandidate);

            if (firstCandidate != null)
            {
                entryRamp = firstCandidate.Ramp;
            }
        }

        if (exitRamp == null)
        {
            lastCandidate = coordinates.LastOrDefault(IsExitCoordinateCandidate);

            if (lastCandidate != null)
            {
                exitRamp = lastCandidate.Ramp;
            }
        }

        // With a single coordinate, an endpoint already found stays alone; the other end is left
        // null rather than reusing the same ramp.
        if (coordinates.Count == 1)
        {
            ConnectorPoint singleCoordinate = coordinates[0];

            // With no known endpoint, the ramp type of the single coordinate decides which end it marks.
            if (entryRamp == null && exitRamp == null)
            {
                if (RampClassifier.IsExit(singleCoordinate.Ramp.RampType))
                {
                    exitRamp = singleCoordinate.Ramp;
                }
                else
                {
                    entryRamp = singleCoordinate.Ramp;
                }
            }

            return;
        }

        if (entryRamp == null)
        {
            entryRamp = coordinates[0].Ramp;
        }

        if (exitRamp == null)
        {
            lastKnown = coordinates[coordinates.Count - 1].Ramp;

            // Map entries are single shared instances, so reference equality detects when the last
            // coordinate is the same ramp already used as entry, and the exit is then left null.
            if (!ReferenceEquals(lastKnown, entryRamp))
            {
                exitRamp = lastKnown;
            }
        }
    }

    /// <summary>
    /// Exit-type ramps are never entry candidates and entry-type ramps always are. Ramps of any
    /// other type qualify only at coordinate index 0 or 1.
    /// </summary>
    private static bool IsEntryCoordinateCandidate(ConnectorPoint coordinate)
    {
        if (coordinate == null)
            return false;

        if (RampClassifier.IsExit(coordinate.Ramp.RampType))
            return false;

        if (RampClassifier.IsEntry(coordinate.Ramp.RampType))
            return true;

        return coordinate.CoordinateIndex <= 1;
    }

    private static bool IsExitCoordinateCandidate(ConnectorPoint coordinate)
    {
        if (coordinate == null)
            return false;

        if (RampClassifier.IsEntry(coordinate.Ramp.RampType))
            return false;

        if (RampClassifier.IsExit(coordinate.Ramp.RampType))
            return true;

        // This mirrors the entry rule: with five parts, an untyped ramp qualifies only at index 3
        // or 4.
        return coordinate.CoordinateIndex >= coordinate.TotalCoordinateCount - 2;
    }

    /// <summary>
    /// One instance exists per distinct ramp id in a parent's map, and every lookup of that id
    /// returns it.
    /// </summary>
    private sealed class RampConnector
    {
        public long Id { get; set; }
        public double Position { get; set; }
        public RampType RampType { get; set; }
        public FreewaySegment Segment { get; set; }
    }

    /// <summary>
    /// CoordinateIndex and TotalCoordinateCount are positions among the raw split parts, not among
    /// the matched ramps.
    /// </summary>
    private sealed class ConnectorPoint
    {
        public RampConnector Ramp { get; set; }
        public int CoordinateIndex { get; set; }
        public int TotalCoordinateCount { get; set; }
    }
}
