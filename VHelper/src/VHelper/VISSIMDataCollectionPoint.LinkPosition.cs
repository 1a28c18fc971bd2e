/*
 * A data collection point sits at a position on a link, so it is drawn like the other objects on a
 * link: its position along the link is its PositionDistance.
 */
namespace VHelper
{
    public partial class VISSIMDataCollectionPoint : ILinkPosition
    {
        double ILinkPosition.Position
        {
            get => PositionDistance;
            set => PositionDistance = value;
        }
    }
}
