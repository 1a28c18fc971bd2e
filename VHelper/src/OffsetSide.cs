/// <summary>
/// Side to which a point is moved off a line. RoadGeometry.OffsetPointByMode moves right only for
/// Right and left for every other value; Link and Connector name the kind of object being moved.
/// </summary>
public enum OffsetSide
{
    Left,
    Right,
    Link,
    Connector
}
