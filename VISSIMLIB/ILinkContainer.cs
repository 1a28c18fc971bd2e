using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The links and connectors of the network.</summary>
public interface ILinkContainer
{
    [IndexerName("ItemByKey")]
    ILink this[object Key] { get; }

    /// <summary>Adds a link along a line string, with one lane per entry of LaneWidths.</summary>
    ILink AddLink(object Key, string WktLineString, object LaneWidths);

    /// <summary>Adds a connector from a position on one lane to a position on another.</summary>
    ILink AddConnector(object Key, ILane FromLane, double FromPos, ILane ToLane, double ToPos, int NumLanes, string WktLineString);

    /// <summary>Key and value of one attribute for every link: object[n, 2].</summary>
    object GetMultiAttValues(string Attribut);

    /// <summary>Sets one attribute from rows of key and value; Add adds the values to the old ones.</summary>
    void SetMultiAttValues(string Attribut, object Values, bool Add = false);

    /// <summary>Values of several attributes for every link: object[n, attributes].</summary>
    object GetMultipleAttributes(object AttrIDs);

    /// <summary>Sets several attributes, one row of values per link in order.</summary>
    void SetMultipleAttributes(object AttrIDs, object Values);

    /// <summary>Sets one attribute on every link; Add adds the value to the old one.</summary>
    void SetAllAttValues(string Attribut, object Value, bool Add = false);
}
