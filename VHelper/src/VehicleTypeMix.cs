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
