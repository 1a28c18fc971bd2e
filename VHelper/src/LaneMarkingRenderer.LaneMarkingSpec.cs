/*
 * Builds the drawing spec of a pavement marking placed on a lane of the map: the marking's kind and
 * direction tags, its texture file resolved against the network's folder, its width along the lane
 * (0 or less means the kind's default), its length as the size across, and the lane width as the
 * stroke width, the same fields the marking editor's preview fills.
 */
internal static partial class LaneMarkingRenderer
{
    internal sealed partial class LaneMarkingSpec
    {
        internal static LaneMarkingSpec Create(LaneInfo marking, double laneWidth, string sourceFolder)
        {
            return new LaneMarkingSpec
            {
                Kind = marking.GetLinkType(),
                Primary = marking.GetArrowDirection(),
                Secondary = marking.GetRoundaboutDirection(),
                CustomImagePath = marking.GetTexturePath(),
                CustomImageName = sourceFolder,
                FixedWidth = marking.Width,
                Spacing = marking.Length,
                StrokeWidth = laneWidth
            };
        }
    }
}
