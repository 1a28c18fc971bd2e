/*
 * Recognises drawn network objects from the object stored in a visual's Tag and hands them to
 * callers. TryInvokeForVisual returns false for a null visual, or for a Tag that is unset or of
 * another type. Otherwise it runs its three callbacks in a fixed order (visual, after-visual,
 * object) and returns true.
 */
using System.Windows;
using System.Windows.Media;

internal static class VisualHelpers
{
    public static bool IsNetworkObject(object item)
    {
        return item is NodeLabel || item is VehicleInput2 || item is VHelper.VISSIMRouteEndMarker || item is VHelper.VISSIMSignalHead || item is VHelper.VISSIMStopSign || item is VHelper.VISSIMPriorityRule || item is VHelper.VISSIMConflictMarker || item is Detector || item is LanePosition || item is LinkConnector || item is LaneSpeedRecord || item is LaneSegment || item is LinkSettings || item is LaneInfo || item is LaneRecord || item is VHelper.VISSIMParkingLot || item is Intersection || item is MapElement || item is ElevatedObstacle;
    }

    public static bool TryInvokeForVisual(DrawingVisual visual, System.Action<DrawingVisual> onVisual, System.Action onAfterVisual, System.Action<object> onObject)
    {
        if (visual == null)
        {
            return false;
        }

        object obj = visual.ReadLocalValue(FrameworkElement.TagProperty);
        if (!IsNetworkObject(obj))
        {
            return false;
        }

        // When the builder's DrawingVisualProperty links a visual, that visual is passed on
        // instead of the one that was hit.
        DrawingVisual drawingVisual = visual.GetValue(VHelper.VISSIMVisualBuilder.DrawingVisualProperty) as DrawingVisual ?? visual;
        onVisual(drawingVisual);
        onAfterVisual();
        onObject(obj);
        return true;
    }
}
