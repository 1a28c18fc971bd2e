/*
 * RbcTransitSgMap, moved unchanged out of VehicleTypeMix.cs: its grid columns read four members
 * (RouteSetting, StartHour, Volume, Duration) that no type holds, so it stays out of the build.
 */
using System.Collections.Generic;
using VHelper;

public sealed class RbcTransitSgMap : GridBase<RBCTransitSG>
{
    public RbcTransitSgMap(string fileName) : base(fileName)
    {

    }
    /// <summary>
    /// Binds each column name to one RBCTransitSG member: route setting, start hour, volume and
    /// duration.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        Map(RuntimeGuard.Lookup(1924355608), crec => crec.RouteSetting);
        Map(RuntimeGuard.Lookup(1924355697), crec => crec.StartHour);
        Map(RuntimeGuard.Lookup(1924355682), crec => crec.Volume);
        Map(RuntimeGuard.Lookup(1924355678), crec => crec.Duration);
    }
}
