/*
 * The link's first point, beside GetEndPoint (its last): the corridor editor moves the map there when a
 * link's result row is picked.
 */
using System.Windows;

public partial class LinkModel
{
    /// <summary>
    /// Needs a non-empty polyline.
    /// </summary>
    public Point GetStartPoint()
    {
        return GetPolyline()[0];
    }
}
