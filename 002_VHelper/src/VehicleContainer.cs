/*
 * VehicleTypeMix holds a position, a name, an ID and an integer-to-integer shares dictionary.
 * RbcTransitSgMap binds four named grid columns to RBCTransitSG members through the GridBase
 * mapping.
 */
using System.Collections.Generic;
using VHelper;

public sealed class VehicleTypeMix
{
    private int position;

    /// <summary>
    /// GetShares returns this live dictionary, and SetShares replaces the reference without copying
    /// it.
    /// </summary>
    private Dictionary<int, int> shares = new Dictionary<int, int>();

    public int GetPosition()
    {
        return position;
    }

    public void SetPosition(int value)
    {
        position = value;
    }

    public string Name { get; set; }

    public int ID { get; set; }

    public Dictionary<int, int> GetShares()
    {
        return shares;
    }

    public void SetShares(Dictionary<int, int> value)
    {
        shares = value;
    }
}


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
