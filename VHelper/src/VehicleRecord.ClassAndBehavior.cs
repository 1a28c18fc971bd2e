/*
 * Holds one vehicle entry: a number plus vehicle-class and driving-behavior text, which Create
 * looks up through LinkExport from the given indexes and network.
 */
using VHelper;

public sealed partial class VehicleRecord
{
    public int Number { get; set; }

    public string VehicleClass { get; set; }

    public string DisplayName { get; set; }

    public static VehicleRecord Create(int v1, int dmlistIndex, int commentId, VISSIMNetwork Network)
    {
        return new VehicleRecord
        {
            Number = v1,
            VehicleClass = LinkExport.DescribeVehicleClass(dmlistIndex, Network),
            DisplayName = LinkExport.DescribeDrivingBehavior(commentId, Network)
        };
    }
}
