/*
 * Turns a ShareItem into a display row made of a running number, the item's share and a text
 * label.
 */
using System.Collections.Generic;

public sealed class VehicleShare
{
    private int number;

    private double share;

    private string label;

    public VehicleShare()
    {
    }

    public int Number
    {
        get
        {
            return number;
        }
        set
        {
            number = value;
        }
    }

    public double Share
    {
        get
        {
            return share;
        }
        set
        {
            share = value;
        }
    }

    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;
        }
    }

    /// <summary>
    /// The label is "ID: Name" of the DetectorGroup found under the item's index, or else the index
    /// itself, and groups may be null. For example, index 3 mapped to a group with ID 7 named North
    /// gives "7: North", while an unmapped index 3 gives "3".
    /// </summary>
    public static VehicleShare CreateShare(int number, ShareItem item, IDictionary<int, DetectorGroup> groups)
    {
        DetectorGroup group;
        string text = ((groups != null) && groups.TryGetValue(item.GetIndex(), out group)) ? $"{group.ID}: {group.Name}" : item.GetIndex().ToString();
        VehicleShare vehicleShare = new VehicleShare();
        vehicleShare.Number = number;
        vehicleShare.Share = item.Share;
        vehicleShare.Label = text;
        return vehicleShare;
    }
}
