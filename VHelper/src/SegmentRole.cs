/// <summary>
/// Place of a segment in a freeway path (start, middle, end), or what a connector search runs
/// along: a single link or a whole path.
/// </summary>
public enum SegmentRole
{
    Start,
    Middle,
    End,
    Link,
    Path
}
