/*
 * What part of a link or connector a drawn visual stands for (the whole link, a segment, an
 * evaluation segment, a lane …); LaneAssignment tags carry it.
 */
public enum ConnectorKind
{
    Link,
    Segment,
    EvalSegment,
    Lane,
    Split,
    Speed,
    Blue
}
