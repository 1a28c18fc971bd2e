/*
 * Collects the drawn visuals stacked under a point and lets the user step through them.
 * HitTestTopVisual resets the list and selection, gathers up to 80 distinct DrawingVisuals in
 * hit-test order and returns the first. MoveSelection then cycles through that list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

internal sealed class HitTestVisuals
{
    private int selectedIndex;

    private readonly List<DrawingVisual> visuals = new List<DrawingVisual>();

    public HitTestVisuals()
    {
    }

    internal void ClearVisuals()
    {
        this.visuals.Clear();
        this.selectedIndex = 0;
    }

    internal DrawingVisual HitTestTopVisual(Visual root, Point point, HitTestFilterCallback filter)
    {
        this.ClearVisuals();
        HashSet<object> visitedObjects = new HashSet<object>();
        VisualTreeHelper.HitTest(root, filter, (HitTestResult hit) =>
        {
            // Stops the whole hit test once 80 visuals are held; hits on other visual types let
            // the search continue.
            if (this.visuals.Count >= 80)
            {
                return HitTestResultBehavior.Stop;
            }
            if (!visitedObjects.Add(hit.VisualHit))
            {
                return HitTestResultBehavior.Continue;
            }
            DrawingVisual visual = hit.VisualHit as DrawingVisual;
            if (visual != null)
            {
                this.visuals.Add(visual);
            }
            return HitTestResultBehavior.Continue;
        }, new PointHitTestParameters(point));
        return (this.visuals.Count == 0) ? null : this.visuals[0];
    }

    internal DrawingVisual MoveSelection(bool backwards)
    {
        bool empty = this.visuals.Count == 0;
        DrawingVisual result;
        if (empty)
        {
            result = null;
        }
        else
        {
            // Going back adds Count-1 instead of subtracting 1, which keeps the index
            // non-negative: with 3 visuals, index 0 moves back to (0+2)%3 = 2.
            this.selectedIndex = (this.selectedIndex + (backwards ? (this.visuals.Count - 1) :
            1)) % this.visuals.Count;
            result = this.visuals[this.selectedIndex];
        }
        return result;
    }
}
