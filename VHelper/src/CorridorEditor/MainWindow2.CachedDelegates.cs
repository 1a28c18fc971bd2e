using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace CorridorEditor
{
    public sealed partial class MainWindow2
    {
        // The lambda bodies of the window's delegate cache (the cached fields stand in MainWindow2.CrossingEditor.cs).
        private sealed partial class CachedDelegates
        {
            // A batch item failed when it holds an exception; the batch logs and lists those.
            internal bool HasError(CorridorItem item)
            {
                return item.GetError() != null;
            }

            // A failed batch item is listed by its file name.
            internal string GetFileName(CorridorItem item)
            {
                return Path.GetFileName(item.GetPath());
            }

            // The capacity run takes the driving behaviours by their number.
            internal int GetBehaviorNumber(KeyValuePair<int, VHelper.VISSIMDrivingBehavior> behavior)
            {
                return behavior.Key;
            }

            // The data a map visual stands for is kept in its Tag (NetworkDrawer, TurnPathFactory).
            internal object GetVisualData(DrawingVisual visual)
            {
                return visual.GetValue(FrameworkElement.TagProperty);
            }

            // A stored evaluation result is dated by its creation time (UTC).
            internal DateTime SelectPayloadTime(CompressedPayload payload)
            {
                return payload.createdUtc;
            }
        }
    }
}
