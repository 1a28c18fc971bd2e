/*
 * Pairs a link ID with an int-keyed integer map; the getter returns the live dictionary and the
 * setter replaces it, with no copying.
 */
using System.Collections.Generic;

public sealed class LinkVehicleClassMap
{
    private Dictionary<int, int> vehicleClasses = new Dictionary<int, int>();

    public long LinkId { get; set; }

    public Dictionary<int, int> GetVehicleClasses()
    {
        return vehicleClasses;
    }

    public void SetVehicleClasses(Dictionary<int, int> value)
    {
        vehicleClasses = value;
    }
}
