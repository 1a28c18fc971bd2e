/*
 * Holds mutable geometry values; a null Bounds means no bounds are set.
 */
using System.Windows;

internal sealed class GeometryState
{
    internal Point StartPoint { get; set; }

    internal Point EndPoint { get; set; }

    internal Vector Offset { get; set; }

    internal double Scale { get; set; }

    internal Rect? Bounds { get; set; }
}
