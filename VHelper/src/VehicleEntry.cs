/*
 * Builds a VehicleEntry from a number and two numeric codes. It keeps the number as given and
 * stores the texts that SegmentGroup returns for the vehicle class and driving behavior numbers in
 * the given network.
 */
using VHelper;

public sealed class VehicleEntry
{
    public int Number { get; set; }

    public string VehicleClass { get; set; }

    public string LinkName { get; set; }

    public static VehicleEntry Create(int number, int vehicleClassNumber, int behaviorNumber, VISSIMNetwork network)
    {
        VehicleEntry entry = new VehicleEntry();
        entry.Number = number;
        entry.VehicleClass = SegmentGroup.DescribeVehicleClass(vehicleClassNumber, network);
        entry.LinkName = SegmentGroup.DescribeDrivingBehavior(behaviorNumber, network);

        return entry;
    }
}
