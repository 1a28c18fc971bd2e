/*
 * The network browser's position, length and name edits of the objects placed on links, each as
 * one undoable ChangeCommand over all the objects it addresses. A position or length that would
 * leave an object off its link (or off its lane) changes nothing and says why.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed partial class NetworkEditor
{
    /// <summary>
    /// Moves each object along its own link (and lane) to the position; the objects keep their
    /// length.
    /// </summary>
    internal ValidationResult SetPositions<T>(Dictionary<long, T> items, IEnumerable<long> ids, string kind, double position) where T : class, ILinkPosition
    {
        var command = new ChangeCommand("Set position of " + kind + "s");
        foreach (long id in ids.Distinct())
        {
            T item;
            if (items == null || !items.TryGetValue(id, out item))
                return ValidationResult.Invalid(char.ToUpperInvariant(kind[0]) + kind.Substring(1) + " " + FormatId(id) + " does not exist.");
            ValidationResult failure = CheckPlacement(item, position, (item as AlternateScalarSource)?.Length ?? 0d);
            if (failure != null)
                return failure;
            command.AddValueChange(value => item.Position = value, item.Position, position);
            TrackObjects(command, new object[] { item });
        }
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Gives each object the length, from the position it has.
    /// </summary>
    internal ValidationResult SetLengths<T>(Dictionary<long, T> items, IEnumerable<long> ids, string kind, double length) where T : class, ILinkPosition, AlternateScalarSource
    {
        var command = new ChangeCommand("Set length of " + kind + "s");
        foreach (long id in ids.Distinct())
        {
            T item;
            if (items == null || !items.TryGetValue(id, out item))
                return ValidationResult.Invalid(char.ToUpperInvariant(kind[0]) + kind.Substring(1) + " " + FormatId(id) + " does not exist.");
            if (length <= 0d)
                return ValidationResult.Invalid("The length must be greater than 0.");
            ValidationResult failure = CheckPlacement(item, item.Position, length);
            if (failure != null)
                return failure;
            command.AddValueChange(value => item.Length = value, item.Length, length);
            TrackObjects(command, new object[] { item });
        }
        return CommitWithResult(command, null);
    }

    internal ValidationResult RenameNodes(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.Nodes, ids, name, "Node", item => item.Name, (item, value) => item.Name = value);
    }

    /// <summary>
    /// The network keeps pavement markings under int keys.
    /// </summary>
    internal ValidationResult RenamePavementMarkings(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.PavementMarkings?.Values.ToDictionary(item => (long)item.ID), ids, name, "Pavement marking", item => item.Name, (item, value) => item.Name = value);
    }

    /// <summary>
    /// Gives each connector the lane change distance distribution (0 for none).
    /// </summary>
    internal ValidationResult SetLaneChangeDistanceDistribution(IEnumerable<long> ids, int distributionId)
    {
        var command = new ChangeCommand("Set lane change distance distribution");
        foreach (long id in ids.Distinct())
        {
            VISSIMConnector connector;
            if (network.Connectors == null || !network.Connectors.TryGetValue(id, out connector))
                return ValidationResult.Invalid("Connector " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => connector.LaneChangeDistanceDistributionID = value, connector.LaneChangeDistanceDistributionID, distributionId);
        }
        command.GetLinkSet().ExcludeIds(ids.Distinct().ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Puts each link or connector on the level.
    /// </summary>
    internal ValidationResult SetLevels(IEnumerable<long> roadIds, string level)
    {
        var command = new ChangeCommand("Set level");
        foreach (long id in roadIds.Distinct())
        {
            LinkModel road = network.GetRoad(id);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => road.Level = value, road.Level, level);
        }
        command.GetLinkSet().ExcludeIds(roadIds.Distinct().ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Names every interval of the vehicle input with the number; the name is kept without the
    /// spaces at its ends.
    /// </summary>
    internal ValidationResult RenameVehicleInput(long number, string name)
    {
        List<VehicleInput> inputs = VehicleInputEntries(number);
        if (inputs.Count == 0)
            return ValidationResult.Invalid("Vehicle input " + FormatId(number) + " does not exist.");
        var command = new ChangeCommand("Rename vehicle input " + FormatId(number));
        string wanted = (name ?? string.Empty).Trim();
        foreach (VehicleInput input in inputs)
            command.AddValueChange(value => input.Name = value, input.Name, wanted);
        command.GetLinkSet().AddObject(NetworkFeature.VehicleInputs);
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// An object with a lane is checked against its lane, others against their link.
    /// </summary>
    private ValidationResult CheckPlacement(ILinkPosition item, double position, double length)
    {
        ILaneReference lane = item as ILaneReference;
        if (lane != null)
            return CheckLanePosition(item.LinkID, lane.LaneID, position, length);
        LinkModel road = network.GetRoad(item.LinkID);
        if (road == null)
            return ValidationResult.Invalid("Link or connector " + FormatId(item.LinkID) + " does not exist.");
        if (position < 0d || position + length > road.Length)
            return ValidationResult.Invalid("Position " + position.ToString(CultureInfo.InvariantCulture) + " is not on link or connector " + FormatId(item.LinkID) + " (length " + road.Length.ToString(CultureInfo.InvariantCulture) + ").");
        return null;
    }
}
