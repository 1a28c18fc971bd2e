/*
 * The text block of the map editor that shows the map coordinates under the mouse.
 */
using System.Windows.Controls;

namespace Views
{
    internal sealed class CoordinateTextBlock : TextBlock
    {
    }
}
