/*
 * Builds a usage row from a NamedItemGroup. Create copies the given number and the group's ID and
 * name, then turns each group item into a ColorEntry. Usage and UsedBy are not set by Create and
 * keep their defaults.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public sealed class Item : UsageRowBase
{
    private IReadOnlyList<ColorEntry> children;

    public int Number { get; set; }
    public string Usage { get; set; }
    public int UsedBy { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }

    public IReadOnlyList<ColorEntry> Children()
    {
        return children;
    }

    public IReadOnlyList<ColorEntry> Distrib => Children();

    public void SetChildren(IReadOnlyList<ColorEntry> value)
    {
        children = value;
    }

    public static Item Create(int number, NamedItemGroup pl)  
    {
        var result = new Item
        {
            Number = number,
            ID = pl.ID,
            Name = pl.Name
        };
        // Select's index is zero-based, so adding one numbers the entries from 1. ToList copies
        // them once, and the stored children do not follow later changes to the group.
        result.SetChildren(pl.GetItems()
                                .Select((phase, index) => ColorEntry.Create(index + 1, phase))
                                .ToList());

        return result;
    }
}
