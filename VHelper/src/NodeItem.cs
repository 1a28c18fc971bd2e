/*
 * Two plain data holders with no logic between them: NodeItem keeps a key, category and tag behind
 * get/set methods plus an ID and display text, and RouteEndMarker records a route end's link,
 * route and decision IDs, distance, volume and routing type.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;

internal sealed class NodeItem
{
    public string GetKey()
    {
        return key_;
    }

    public void SetKey(string key)
    {
        key_ = key;
    }

    public string GetCategory()
    {
        return category_;
    }

    public void SetCategory(string category)
    {
        category_ = category;
    }

    public string GetTag()
    {
        return tag_;
    }

    public void SetTag(string tag)
    {
        tag_ = tag;
    }

    public long NodeId
    {
        get; set;
    }

    public string Text
    {
        get; set;
    }

    /// <summary>
    /// Anything that formats the item through ToString shows Text, which is null until it is
    /// assigned.
    /// </summary>
    public override string ToString()
    {
        return Text;
    }

    private string key_;
    private string category_;
    private string tag_;
}

public sealed class RouteEndMarker
{
    public RouteEndMarker()
    {
    }

    /// <summary>
    /// Each marker starts with its own new PassByComboVolume, so it is not null unless a caller
    /// assigns null.
    /// </summary>
    public PassByComboVolume AvailableVolumebyVT
    {
        get; set;
    } = new PassByComboVolume();

    public double Distance
    {
        get; set;
    }

    public long LinkID
    {
        get; set;
    }

    public long RouteDecisionID
    {
        get; set;
    }

    public long RouteID
    {
        get; set;
    }

    /// <summary>
    /// New markers default to Static until a caller assigns another kind.
    /// </summary>
    public ConnectorEnums.ParkingKind RoutingType
    {
        get; set;
    } = ConnectorEnums.ParkingKind.Static;
}
