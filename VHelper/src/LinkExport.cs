/*
 * Builds one export row for a link behaviour definition. It copies the definition's ID and Name
 * and describes its position as a driving behaviour of the network. It turns the definition's
 * shares into VehicleRecord rows, sorted by key and numbered from 1. The two Describe helpers give
 * "id plus name" through one format string when the network knows the id, and the bare id
 * otherwise.
 */
using System.Collections.Generic;
using System.Linq;

public sealed partial class LinkExport
{
    private IReadOnlyList<VehicleRecord> connections;

    public int Number { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public IReadOnlyList<VehicleRecord> GetConnections()
    {
        return connections;
    }

    public void SetConnections(IReadOnlyList<VehicleRecord> value)
    {
        connections = value;
    }

    public static LinkExport CreateFromDefinition(int number, LinkBehaviorType definition, VHelper.VISSIMNetwork network)
    {
        var context = new NetworkContext { Network = network };
        LinkExport export;
        export = new LinkExport
        {
            Number = number,
            ID = definition.ID,
            Name = definition.Name,
            Description = DescribeDrivingBehavior(definition.GetPosition(), context.Network)
        };
        // Shares are sorted by their key (the vehicle class), and each record is numbered from its
        // sorted position. For example, shares {7→2, 3→5} become record 1 (3→5) and record 2
        // (7→2). ToList fixes the rows when the export is created.
        export.SetConnections(definition.GetShares().OrderBy(pair => OrderFilters.Instance.GetOrderKey(pair)).Select((pair, index) => context.CreateRecord(pair, index)).ToList());
        return export;
    }

    internal static string DescribeDrivingBehavior(int id, VHelper.VISSIMNetwork network)
    {
        var found = network.DrivingBehaviorTypes.TryGetValue(id, out var behavior);
        // An id missing from DrivingBehaviorTypes yields only its number as text, with no error.
        return found ? string.Format(StringTable.Lookup(114376539), id, behavior.Name) : id.ToString();
    }

    internal static string DescribeVehicleClass(int id, VHelper.VISSIMNetwork network)
    {
        var found = network.VehicleClasses.TryGetValue(id, out var vehicleType);
        // Vehicle classes use the same format string as driving behaviours, so both read alike.
        return found ? string.Format(StringTable.Lookup(114376539), id, vehicleType.Name) : id.ToString();
    }

    private sealed partial class OrderFilters
    {
        public static readonly OrderFilters Instance = new OrderFilters();

        internal int GetOrderKey(KeyValuePair<int, int> pair)
        {
            return pair.Key;
        }
    }

    private sealed partial class NetworkContext
    {
        public VHelper.VISSIMNetwork Network;

        // A share maps a vehicle class to its driving behaviour; rows are numbered from 1.
        internal VehicleRecord CreateRecord(KeyValuePair<int, int> pair, int index)
        {
            return VehicleRecord.Create(index + 1, pair.Key, pair.Value, Network);
        }
    }
}
