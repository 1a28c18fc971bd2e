/*
 * A background image placed under the network (VISSIMNetwork.BackgroundImages, keyed by number).
 * Nothing reads its details yet; the network only counts them.
 */
namespace VHelper
{
    public sealed class BackgroundImage
    {
    }
}
