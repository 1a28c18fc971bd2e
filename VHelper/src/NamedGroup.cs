/*
 * Pairs a numeric ID and a name with a list of PartGeometry items. GetItems hands out the live
 * list rather than a copy, and SetItems swaps in the caller's own list.
 */
using System.Collections.Generic;

public sealed class NamedGroup
{
    private int id;

    private string name;

    private List<PartGeometry> items = new List<PartGeometry>();

    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public List<PartGeometry> GetItems()
    {
        return items;
    }

    public void SetItems(List<PartGeometry> value)
    {
        items = value;
    }
}
