/*
 * One row of a 2D/3D model distribution's detail table: the entry's position, the name of its
 * model (its number when the network has no such model) and its share.
 */
using System.Collections.Generic;
using System.Globalization;

public sealed class PathItem
{
    public PathItem(ShareItem record, int position, IDictionary<int, NamedGroup> groups)
    {
        Number = position + 1;
        Model = groups != null && groups.TryGetValue(record.GetIndex(), out NamedGroup group)
            ? group.Name : record.GetIndex().ToString(CultureInfo.CurrentCulture);
        Share = record.Share;
    }

    public int Number { get; }

    public string Model { get; }

    public double Share { get; }
}
