/*
 * Moved aside unchanged from CorridorDemandBuilder.TryBuild: the refusal of DemandZoneDetail zones.
 * DemandZoneDetail stands nowhere in this model (another version's zone type), and the zone list
 * holds the sealed NetworkElement, so the type test cannot compile. TryBuild calls the partial
 * method; without this part it finds no detail zones. Out of the build.
 */
using System.Linq;

internal sealed partial class CorridorDemandBuilder
{
    partial void FindDetailZones(System.Collections.Generic.IList<NetworkElement> zoneList, ref System.Collections.Generic.List<NetworkElement> detailZones)
    {
        detailZones = zoneList.Where(zone => zone is VHelper.DemandZoneDetail).ToList();
    }
}
