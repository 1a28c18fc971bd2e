/*
 * Which part of a link a line is drawn for: the whole link, one lane, a lane marking or the centre
 * line; None draws no vehicle zones.
 */
public enum ZoneMode
{
    None,
    Link,
    Lane,
    LaneMarking,
    CenterLine
}
