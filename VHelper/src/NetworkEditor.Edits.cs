/*
 * The edits the API's edit_network applies: move a desired speed decision or a signal head,
 * change detectors, set connectors' lane change distance, add a reduced speed area, set routes'
 * relative flows and the queue evaluation settings. Each one checks what it addresses, records its
 * changes as one ChangeCommand in the editor's history, with what it touches queued on the
 * command's link set for the network's edit tracker (so that a save writes it), and applies it. A
 * null result means the edit was applied; otherwise the Invalid result says why nothing was changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal sealed partial class NetworkEditor
{
    /// <summary>
    /// A reduced speed area to be added: where it lies and one lane setting per vehicle class
    /// (lane = vehicle class, value = speed distribution, width = deceleration).
    /// </summary>
    internal sealed partial class TravelTimeSample
    {
        public long linkId;
        public int lane = 1;
        public double position;
        public double length;
        public List<LaneSetting> laneSettings = new List<LaneSetting>();
    }

    internal ValidationResult MoveDesiredSpeedDecision(long id, long linkId, int lane, double position)
    {
        LaneSpeedRecord decision;
        if (network.DesiredSpeedDecisions == null || !network.DesiredSpeedDecisions.TryGetValue(id, out decision))
            return ValidationResult.Invalid("Desired speed decision " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move desired speed decision " + FormatId(id));
        command.AddValueChange(value => decision.LinkID = value, decision.LinkID, linkId);
        command.AddValueChange(value => decision.LaneID = value, decision.LaneID, lane);
        command.AddValueChange(value => decision.Distance = value, decision.Distance, (float)position);
        TrackObjects(command, new object[] { decision });
        return Commit(command);
    }

    internal ValidationResult MoveSignalHead(long id, long linkId, int lane, double position)
    {
        VISSIMSignalHead head = network.AllSignalHeads.FirstOrDefault(item => item.ID == id);
        if (head == null)
            return ValidationResult.Invalid("Signal head " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move signal head " + FormatId(id));
        command.AddValueChange(value => head.LinkConnectorID = value, head.LinkConnectorID, linkId);
        command.AddValueChange(value => head.LaneID = value, head.LaneID, lane);
        command.AddValueChange(value => head.Distance = value, head.Distance, position);
        TrackObjects(command, new object[] { head });
        return Commit(command);
    }

    /// <summary>
    /// update writes the wanted values into the detector's data and returns whether they differ
    /// from the detector's; detectors it leaves unchanged get no step.
    /// </summary>
    internal ValidationResult ChangeDetectors(IEnumerable<long> ids, string description, Func<Detector, DetectorData, bool> update)
    {
        var command = new ChangeCommand(description);
        return AddBatchChanges(command, network.Detectors, ids, "Detector", detector => new DetectorData
            {
                id = detector.ID,
                name = detector.Name ?? string.Empty,
                portNumber = detector.PortNumber,
                controllerNumber = detector.SCID,
                type = detector.DetectorType,
                linkId = detector.LinkID,
                laneNumber = detector.LaneID,
                position = detector.Position,
                length = detector.Length
            }, update,
            data => CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length),
            (changes, detector, data) =>
            {
                changes.AddValueChange(value => detector.PortNumber = value, detector.PortNumber, data.portNumber);
                changes.AddValueChange(value => detector.LaneID = value, detector.LaneID, data.laneNumber);
                changes.AddValueChange(value => detector.Position = value, detector.Position, data.position);
                changes.AddValueChange(value => detector.Length = value, detector.Length, data.length);
            })
            ?? Commit(command);
    }

    internal ValidationResult SetLaneChangeDistance(IEnumerable<long> ids, double distance)
    {
        var command = new ChangeCommand("Set lane change distance");
        foreach (long id in ids)
        {
            VISSIMConnector connector;
            if (!network.Connectors.TryGetValue(id, out connector))
                return ValidationResult.Invalid("Connector " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => connector.LaneChangeDistance = value, connector.LaneChangeDistance, distance);
        }
        command.GetLinkSet().ExcludeIds(ids.ToList());
        return Commit(command);
    }

    /// <summary>
    /// A new area template on the link's lane from one distance to another, with no lane settings
    /// yet.
    /// </summary>
    internal TravelTimeSample CreateReducedSpeedArea(long linkId, int lane, double from, double to)
    {
        return new TravelTimeSample
        {
            linkId = linkId,
            lane = lane,
            position = from,
            length = to - from
        };
    }

    /// <summary>
    /// Adds the area under the next free number, active for the whole simulation.
    /// </summary>
    internal ValidationResult AddReducedSpeedArea(TravelTimeSample sample)
    {
        ValidationResult failure = CheckLanePosition(sample.linkId, sample.lane, sample.position, sample.length);
        if (failure != null)
            return failure;
        Dictionary<long, LaneSegment> areas = network.RSAs;
        long id = areas.Count == 0 ? 1L : areas.Keys.Max() + 1L;
        var area = new LaneSegment
        {
            ID = id,
            Name = string.Empty,
            LinkID = sample.linkId,
            LaneID = sample.lane,
            Position = sample.position,
            Length = sample.length,
            StartTime = 0d,
            EndTime = 99999d
        };
        area.SetClassValues(sample.laneSettings.ToDictionary(setting => setting.lane, setting => setting.value));
        area.SetClassValues(sample.laneSettings.ToDictionary(setting => setting.lane, setting => setting.width));
        var command = new ChangeCommand("Add reduced speed area " + FormatId(id));
        command.AddStep(() => areas[id] = area, () => areas.Remove(id));
        TrackObjects(command, new object[] { area });
        return Commit(command);
    }

    /// <summary>
    /// Sets each static route's relative flow for the time interval that starts at the record's
    /// start time.
    /// </summary>
    internal ValidationResult SetRouteRelativeFlows(IEnumerable<DecisionRecord> records)
    {
        var command = new ChangeCommand("Set route relative flow");
        foreach (DecisionRecord record in records)
        {
            RoutingDecision decision;
            RouteChoice route;
            if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(record.DecisionID, out decision))
                return ValidationResult.Invalid("Static routing decision " + FormatId(record.DecisionID) + " does not exist.");
            if (!decision.Routes.TryGetValue(record.RouteID, out route))
                return ValidationResult.Invalid("Routing decision " + FormatId(record.DecisionID) + " has no route " + FormatId(record.RouteID) + ".");
            SortedDictionary<int, double> fractions = route.Fractions;
            int start = record.StartTime;
            double value = record.Value;
            double previous;
            bool existed = fractions.TryGetValue(start, out previous);
            command.AddStep(() => fractions[start] = value, () =>
            {
                if (existed)
                    fractions[start] = previous;
                else
                    fractions.Remove(start);
            });
        }
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return Commit(command);
    }

    /// <summary>
    /// Sets the queue counters' maximum length and the node delay segment start; a null value
    /// leaves that setting as it is.
    /// </summary>
    internal ValidationResult SetQueueEvaluation(double? queueMaxLength, double? nodeDelaySegmentStart)
    {
        VISSIMEval evaluation = network.VISSIMEval;
        if (evaluation == null)
            return ValidationResult.Invalid("The network has no evaluation settings.");
        var command = new ChangeCommand("Set queue evaluation");
        if (queueMaxLength.HasValue)
            command.AddValueChange(value => evaluation.QueueMaxLengthMeters = value, evaluation.QueueMaxLengthMeters, queueMaxLength);
        if (nodeDelaySegmentStart.HasValue)
            command.AddValueChange(value => evaluation.NodeDelaySegmentStartMeters = value, evaluation.NodeDelaySegmentStartMeters, nodeDelaySegmentStart);
        command.GetLinkSet().AddObject(NetworkFeature.EvaluationConfiguration);
        return Commit(command);
    }

    /// <summary>
    /// Null when the link or connector exists, the lane is one of its lanes and the span from
    /// position over length lies on it.
    /// </summary>
    private ValidationResult CheckLanePosition(long linkId, int lane, double position, double length)
    {
        LinkModel road = network.GetRoad(linkId);
        if (road == null)
            return ValidationResult.Invalid("Link or connector " + FormatId(linkId) + " does not exist.");
        int lanes = road.GetLanewidths().Count;
        if (lane < 1 || lane > lanes)
            return ValidationResult.Invalid("Link or connector " + FormatId(linkId) + " has no lane " + lane.ToString(CultureInfo.InvariantCulture) + " (it has " + lanes.ToString(CultureInfo.InvariantCulture) + ").");
        if (position < 0d || length < 0d || position + length > road.Length)
            return ValidationResult.Invalid("Position " + position.ToString(CultureInfo.InvariantCulture) + " with length " + length.ToString(CultureInfo.InvariantCulture) + " is not on link or connector " + FormatId(linkId) + " (length " + road.Length.ToString(CultureInfo.InvariantCulture) + ").");
        return null;
    }

    /// <summary>
    /// Queues the numbered objects an edit touches on the command's link set, under the rule that
    /// accepts each (ConflictMarkerRules.FindByIdentity); applying the command then hands their
    /// numbers to the network's edit tracker, whose caches the network file writer reads.
    /// </summary>
    private static void TrackObjects(ChangeCommand command, IEnumerable<object> items)
    {
        foreach (IGrouping<RuleBase, INumberedItem> kind in items.OfType<INumberedItem>().GroupBy(ConflictMarkerRules.FindByIdentity).Where(group => group.Key != null))
            command.GetLinkSet().AddVehicleTypeFilter(kind.Key, kind.Select(item => item.Number).ToList());
    }

    /// <summary>
    /// Applies the command to the network and records it in the history, so it can be undone.
    /// </summary>
    private ValidationResult Commit(ChangeCommand command)
    {
        command.Apply(network);
        GetEventLog().Record(command);
        return null;
    }

    private static string FormatId(long id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
