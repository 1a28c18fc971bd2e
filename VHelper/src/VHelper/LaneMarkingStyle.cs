/*
 * How a link or connector polyline is drawn: a plain line, one lane, the outline, a dashed lane
 * divider, or a connector; speed colouring applies to the lane and connector kinds.
 */
namespace VHelper
{
    public enum LaneMarkingStyle
    {
        REGULAR,
        Lane,
        Outline,
        Dashed,
        CONNECTOR
    }
}
