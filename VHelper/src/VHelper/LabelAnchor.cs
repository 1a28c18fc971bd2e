/*
 * Where a conflict-area label is anchored on one of its two links: the lane point, the link
 * direction there, the area's display type and the link-direction suffix of the label.
 */
using System.Windows;

namespace VHelper
{
    internal sealed class LabelAnchor
    {
        public Point ptCenter;
        public Vector directionCenter;
        public ConflictDisplayType brush;
        public string linkDirSuffix;
    }
}
