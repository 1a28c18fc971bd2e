/*
 * Plans lane records for a corridor in two stages: the general-purpose path first, then its
 * dependent paths, visited depth-first through one shared FreewayPathBuilder. A visited-id set and
 * a lane counter are passed through the recursion. As a result, each path id is planned at most
 * once, and children are numbered in visit order. For each child, the ramps on its parent's
 * segments form a lookup. The child's entry and exit ramps come from its entry-path connector ids
 * or, when those don't resolve, from ramp ids found in its serialized path. A child whose plan has
 * no segments is dropped, and each of its descendants is reported as a validation message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public sealed class CorridorPathBuilder
{
    /// <summary>
    /// Shared by BuildCorridor and ExpandChildPaths, so the general path and every child are
    /// planned against the same network and project settings.
    /// </summary>
    private readonly FreewayPathBuilder pathBuilder;

    /// <summary>
    /// 初始化匝道车道展开操作。
    /// </summary>
    /// <param name="network">当前 VISSIM 匝道网络。</param>
    public CorridorPathBuilder(VISSIMNetwork network)
    {
        if (network == null)
        {
            throw new ArgumentNullException(nameof(network));
        }

        pathBuilder = new FreewayPathBuilder(network, network.ProjectSettings, null);
    }

    /// <summary>
    /// 根据分段 Corridor 生成可供后续车道模型构建使用的 VISSIM 匝道车道。
    /// </summary>
    /// <param name="corridor">已完成连接和编号的分段 Corridor。</param>
    /// <returns>生成结果。</returns>
    public CorridorPathSet BuildCorridor(FreewayCorridorDefinition corridor)
    {
        if (corridor == null)
        {
            throw new ArgumentNullException(nameof(corridor));
        }

        // The result always carries the corridor, even when there is no general-purpose path and
        // Paths stays empty.
        var result = new CorridorPathSet { Corridor = corridor };
        var generalPath = corridor.GetGeneralPurposePath();
        if (generalPath == null)
        {
            return result;
        }

        var generalLane = pathBuilder.BuildPlan(generalPath);
        result.ValidatePath(generalLane);
        // The general lane takes priority 0. Children start at 4, so they never collide with it.
        generalLane.SetPriority(0);
        result.Paths.Add(generalLane);

        // Passed by reference through the whole recursion, so numbering runs across depths: the
        // first child visited gets 1*4=4, the second 8, the third 12.
        int nextLaneNumber = 1;
        // Each id is added to this set before it is built, so a duplicate id in corridor.Paths is
        // only expanded at its first occurrence.
        var visitedPathIds = new HashSet<int> { generalPath.Id };
        ExpandChildPaths(corridor, generalPath, generalLane, result, visitedPathIds, ref nextLaneNumber);
        return result;
    }

    private void ExpandChildPaths(
        FreewayCorridorDefinition corridor,
        FreewayPathDefinition parentPath,
        FreewayPathRecord parentLane,
        CorridorPathSet result,
        HashSet<int> visitedPathIds,
        ref int nextLaneNumber)
    {
        if (corridor?.Paths == null || parentPath == null || parentLane == null)
        {
            return;
        }

        // Built from the parent's segments only, so a child's endpoints can resolve only to ramps
        // that lie on its parent's lane.
        Dictionary<long, CorridorPathBuilder.RampConnector> rampLookup = BuildRampLookup(parentLane.GetSegments());

        foreach (FreewayPathDefinition childPath in corridor.Paths)
        {
            if (!IsChildOf(childPath, parentPath, corridor.GetGeneralPurposePath()))
            {
                continue;
            }

            // HashSet.Add returns false for ids already built here or already marked by
            // SkipDescendants, so those paths are passed over.
            if (!visitedPathIds.Add(childPath.Id))
            {
                continue;
            }

            FreewayPathRecord childLane = pathBuilder.BuildPlan(childPath);
            result.ValidatePath(childLane);
            // An empty plan leaves the child out of Paths. Its descendants are then marked visited
            // and reported, and none of them are built.
            if (childLane.GetSegments().Count == 0)
            {
                SkipDescendants(corridor, childPath, result, visitedPathIds);
                continue;
            }

            childLane.SetExitPath(parentPath);
            childLane.ParentPathId = parentPath.Id;
            // The mirror flag is true only when the parent lane is the general-purpose one.
            ApplyRampEndpoints(childLane, rampLookup, parentLane.IsGeneralPurpose());

            // Example: if the counter is 3, this lane gets priority 12 and the next child visited
            // gets 16.
            childLane.SetPriority(nextLaneNumber * 4);
            nextLaneNumber++;
            result.Paths.Add(childLane);

            // Recursing here numbers a child's whole subtree before its later siblings.
            ExpandChildPaths(corridor, childPath, childLane, result, visitedPathIds, ref nextLaneNumber);
        }
    }

    /// <summary>
    /// Walks the subtree recursively and adds one message per descendant. The child is named by
    /// Name or "Path {Id}", and the parent by Name or bare Id. Because ids are added to the visited
    /// set, these paths are never built later in the walk.
    /// </summary>
    private static void SkipDescendants(FreewayCorridorDefinition corridor, FreewayPathDefinition parentPath, CorridorPathSet result, HashSet<int> visitedPathIds)
    {
        foreach (FreewayPathDefinition childPath in corridor.Paths)
        {
            if (!IsChildOf(childPath, parentPath, corridor.GetGeneralPurposePath()) ||
                !visitedPathIds.Add(childPath.Id))
            {
                continue;
            }

            result.GetValidationMessages().Add(
                (string.IsNullOrWhiteSpace(childPath.Name) ? "Path " + childPath.Id.ToString() : childPath.Name) +
                " depends on unavailable ramp connection from " +
                (string.IsNullOrWhiteSpace(parentPath.Name) ? parentPath.Id.ToString() : parentPath.Name) +
                "; descendants were skipped.");
            SkipDescendants(corridor, childPath, result, visitedPathIds);
        }
    }

    /// <summary>
    /// General-purpose paths are never children. A path with ParentPathId is a child only of that
    /// id. A path without one is a child only of the general path, e.g. with general Id 7, parent 7
    /// gives true and parent 9 gives false.
    /// </summary>
    private static bool IsChildOf(
        FreewayPathDefinition childPath,
        FreewayPathDefinition parentPath,
        FreewayPathDefinition generalPath)
    {
        if (childPath == null || parentPath == null || childPath.PathType == FreewayPathType.GeneralPurpose)
        {
            return false;
        }

        return childPath.ParentPathId.HasValue
            ? childPath.ParentPathId.Value == parentPath.Id
            : generalPath != null && parentPath.Id == generalPath.Id;
    }

    /// <summary>
    /// When a ramp ID appears on several segments, the first one keeps it, along with its segment.
    /// Null segments give an empty lookup, which makes ApplyRampEndpoints return early.
    /// </summary>
    private static Dictionary<long, CorridorPathBuilder.RampConnector> BuildRampLookup(IEnumerable<FreewaySegment> segments)
    {
        Dictionary<long, CorridorPathBuilder.RampConnector> lookup = new Dictionary<long, CorridorPathBuilder.RampConnector>();
        if (segments == null)
        {
            return lookup;
        }

        foreach (FreewaySegment segment in segments)
        {
            foreach (TrackEntry ramp in segment.Ramps)
            {
                if (lookup.ContainsKey(ramp.ID))
                {
                    continue;
                }

                lookup.Add(ramp.ID, new CorridorPathBuilder.RampConnector
                {
                    Id = ramp.ID,
                    Position = ramp.Position,
                    Type = ramp.Type,
                    Segment = segment
                });
            }
        }

        return lookup;
    }

    /// <summary>
    /// Connector ids from the lane's entry path take precedence, and the serialized path only fills
    /// ends that are still missing. When mirroring, the entry and exit positions also go to
    /// SetMinSpeed/SetMaxSpeed, the record's inter-lane endpoint positions.
    /// </summary>
    private static void ApplyRampEndpoints(FreewayPathRecord lane, IDictionary<long, CorridorPathBuilder.RampConnector> lookup, bool mirrorAsInterLaneEndpoint)
    {
        if (lane == null || lookup == null || lookup.Count == 0)
        {
            return;
        }

        CorridorPathBuilder.RampConnector entryRamp = FindRamp(lane.GetEntryPath()?.ParentEntryConnectorID, lookup);
        CorridorPathBuilder.RampConnector exitRamp = FindRamp(lane.GetEntryPath()?.ParentExitConnectorID, lookup);
        List<CorridorPathBuilder.ConnectorMatch> serializedRamps = FindRampsInPath(lane.Path, lookup);
        ResolveEndpoints(serializedRamps, ref entryRamp, ref exitRamp);

        if (entryRamp != null)
        {
            // The entry ramp's Id goes to SetMinLength(long?) and its Position goes to
            // SetAverageSpeed. The exit branch below does the same with SetMaxLength and
            // SetSpeedLimit.
            lane.SetMinLength(new long?(entryRamp.Id));
            lane.SetAverageSpeed(new double?(entryRamp.Position));
            if (mirrorAsInterLaneEndpoint)
            {
                lane.SetMinSpeed(new double?(entryRamp.Position));
            }
        }

        if (exitRamp != null)
        {
            lane.SetMaxLength(new long?(exitRamp.Id));
            lane.SetSpeedLimit(new double?(exitRamp.Position));
            if (mirrorAsInterLaneEndpoint)
            {
                lane.SetMaxSpeed(new double?(exitRamp.Position));
            }
        }
    }

    /// <summary>
    /// Returns null for a missing id or for an id not on the parent's segments, which leaves that
    /// end to be resolved from the serialized path.
    /// </summary>
    private static CorridorPathBuilder.RampConnector FindRamp(long? rampId, IDictionary<long, CorridorPathBuilder.RampConnector> lookup)
    {
        if (!rampId.HasValue)
        {
            return null;
        }

        return lookup.TryGetValue(rampId.Value, out CorridorPathBuilder.RampConnector information) ? information : null;
    }

    /// <summary>
    /// Candidates checked by type fill missing ends first: the first entry candidate and the last
    /// exit candidate. Then, with one match and both ends still null, Type decides the end. With
    /// several matches, entry falls back to the first match, and exit falls back to the last match
    /// unless that is the same connector as entry.
    /// </summary>
    private static void ResolveEndpoints(IList<CorridorPathBuilder.ConnectorMatch> serializedRamps, ref CorridorPathBuilder.RampConnector entryRamp, ref CorridorPathBuilder.RampConnector exitRamp)
    {
        if (serializedRamps == null || serializedRamps.Count == 0)
        {
            return;
        }

        if (entryRamp == null)
        {
            CorridorPathBuilder.ConnectorMatch first = serializedRamps.FirstOrDefault(IsEntryCandidate);
            if (first != null)
            {
                entryRamp = first.Connector;
            }
        }

        if (exitRamp == null)
        {
            CorridorPathBuilder.ConnectorMatch last = serializedRamps.LastOrDefault(IsExitCandidate);
            if (last != null)
            {
                exitRamp = last.Connector;
            }
        }

        if (serializedRamps.Count == 1)
        {
            CorridorPathBuilder.ConnectorMatch single = serializedRamps[0];
            if (entryRamp == null && exitRamp == null)
            {
                // 单个匝道点既可能是起点合流点，也可能是终点分流点；用类型区分，避免字符串顺序误判。
                if (SignalStateChecks.IsOn(single.Connector.Type))
                {
                    exitRamp = single.Connector;
                }
                else
                {
                    entryRamp = single.Connector;
                }
            }
        }
        else
        {
            if (entryRamp == null)
            {
                entryRamp = serializedRamps[0].Connector;
            }

            if (exitRamp == null)
            {
                CorridorPathBuilder.RampConnector lastEndpoint = serializedRamps[serializedRamps.Count - 1].Connector;
                // This is a reference comparison, which works because the lookup returns one
                // shared instance per id. For example, if ramp 42 is the only id matched twice,
                // entry becomes 42 and exit stays null.
                if (lastEndpoint != entryRamp)
                {
                    exitRamp = lastEndpoint;
                }
            }
        }
    }

    /// <summary>
    /// Types where IsOn is true are rejected and types where IsOff is true are accepted. Any other
    /// type counts only at token index 0 or 1.
    /// </summary>
    private static bool IsEntryCandidate(CorridorPathBuilder.ConnectorMatch information)
    {
        if (information == null)
        {
            return false;
        }

        if (SignalStateChecks.IsOn(information.Connector.Type))
        {
            return false;
        }

        if (SignalStateChecks.IsOff(information.Connector.Type))
        {
            return true;
        }

        return information.Index <= 1;
    }

    /// <summary>
    /// The mirror of IsEntryCandidate. Other types count only in the last two token positions: with
    /// Count 10, only index 8 or 9.
    /// </summary>
    private static bool IsExitCandidate(CorridorPathBuilder.ConnectorMatch information)
    {
        if (information == null)
        {
            return false;
        }

        if (SignalStateChecks.IsOff(information.Connector.Type))
        {
            return false;
        }

        if (SignalStateChecks.IsOn(information.Connector.Type))
        {
            return true;
        }

        return information.Index >= information.Count - 2;
    }

    /// <summary>
    /// Index and Count are taken over all tokens, including ones that fail to parse or aren't
    /// ramps, so the positional checks measure position within the whole path string. String order
    /// is kept, and a repeated id yields repeated matches.
    /// </summary>
    private static List<CorridorPathBuilder.ConnectorMatch> FindRampsInPath(string serializedPath, IDictionary<long, CorridorPathBuilder.RampConnector> lookup)
    {
        List<CorridorPathBuilder.ConnectorMatch> rampIndexes = new List<CorridorPathBuilder.ConnectorMatch>();
        if (string.IsNullOrWhiteSpace(serializedPath))
        {
            return rampIndexes;
        }

        string[] tokens = IdParser.SplitIds(serializedPath);
        for (int index = 0; index < tokens.Length; index++)
        {
            if (!IdParser.TryParseId(tokens[index], out long rampId))
            {
                continue;
            }

            if (lookup.TryGetValue(rampId, out CorridorPathBuilder.RampConnector information))
            {
                rampIndexes.Add(new CorridorPathBuilder.ConnectorMatch
                {
                    Connector = information,
                    Index = index,
                    Count = tokens.Length
                });
            }
        }

        return rampIndexes;
    }

    /// <summary>
    /// Holds a ramp entry's fields together with the segment where it was first found. Instances
    /// are shared between the lookup and the matches, which the identity check in ResolveEndpoints
    /// depends on.
    /// </summary>
    private sealed class RampConnector
    {
        public long Id { get; set; }

        public double Position { get; set; }

        public RoutingEnums.TurnDirection Type { get; set; }

        public FreewaySegment Segment { get; set; }
    }

    /// <summary>
    /// A ramp found in a serialized path, together with its token index and the path's total token
    /// count.
    /// </summary>
    private sealed class ConnectorMatch
    {
        public CorridorPathBuilder.RampConnector Connector { get; set; }

        public int Index { get; set; }

        public int Count { get; set; }
    }
}
