/*
 * Builds a display row for a vehicle mix from its number, ID, name, a described driving behavior
 * and the mix's shares as ordered entries. Create is the only code here that fills the entries;
 * Links and Usage keep their defaults unless a caller sets them. The two Describe helpers look a
 * number up in the network's tables and fall back to the bare number.
 */
using System.Collections.Generic;
using System.Linq;

using VHelper;

public sealed class SegmentGroup
{
    private IReadOnlyList<VehicleEntry> routeLinks;

    public int Number { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string BehaviorDescription { get; set; }
    public int Links { get; set; }
    public string Usage { get; set; }

    public IReadOnlyList<VehicleEntry> GetRouteLinks() => routeLinks;
    public void SetRouteLinks(IReadOnlyList<VehicleEntry> links) => routeLinks = links;

    public static SegmentGroup Create(int number,
                                      VehicleTypeMix mix,
                                      VISSIMNetwork network)
    {
        var description = DescribeDrivingBehavior(mix.GetPosition(), network);

        var group = new SegmentGroup()
        {
            Number = number,
            ID = mix.ID,
            Name = mix.Name,
            BehaviorDescription = description,
        };
        // Shares map a vehicle class number to a driving behavior number; they are sorted by class,
        // and each entry is numbered from 1 in that order.
        group.SetRouteLinks(mix.GetShares()
                               .OrderBy(pair => pair.Key)
                               .Select((pair, id) => VehicleEntry.Create(id + 1, pair.Key, pair.Value, network))
                               .ToList());
        return group;
    }

    internal static string DescribeDrivingBehavior(int number, VISSIMNetwork network)
    {
        // A known number 4 named "Urban" gives "4 (Urban)"; an unknown number gives just "4".
        var result = network.DrivingBehaviorTypes.TryGetValue(number, out var res)
            ? $"{number} ({res.Name})"
            : number.ToString();
        return result;
    }

    internal static string DescribeVehicleClass(int number, VISSIMNetwork network)
    {
        var result = network.VehicleClasses.TryGetValue(number, out var res)
            ? $"{number} ({res.Name})"
            : number.ToString();
        return result;
    }
}
