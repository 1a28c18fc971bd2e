/*
 * Which part of a link or connector a drawn visual stands for; LaneAssignment tags each visual with
 * it so hit tests and reports know what was picked.
 */
namespace VHelper
{
    public enum ConnectorSide
    {
        Right,
        Lane,
        Divider,
        Upstream,
        End,
        Both,
        HORIZONTAL,
        VERTICAL
    }
}
