/*
 * Helpers of the settings window whose bodies were lost, written from their use in
 * SettingsWindow.xaml.cs:
 * - GetDescendants: every element under a tab (the tab's reset walks them for bound values), by
 *   the logical tree, so the controls of tabs not yet shown are found too;
 * - CreateTimeRange: one evaluation window from a start time, an interval long, cut at the
 *   evaluation's end time (or, without one, at the simulation period).
 */
using System.Collections.Generic;
using System.Windows;

namespace CorridorEditor
{
    public sealed partial class SettingsWindow
    {
        private static IEnumerable<DependencyObject> GetDescendants(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                {
                    continue;
                }

                yield return element;
                foreach (DependencyObject descendant in GetDescendants(element))
                {
                    yield return descendant;
                }
            }
        }

        private static TimeRange CreateTimeRange(int start, int intervalSeconds, int endTime, int simPeriod)
        {
            int end = start + intervalSeconds;
            int limit = endTime > 0 ? endTime : simPeriod;
            if (limit > start && end > limit)
            {
                end = limit;
            }

            return new TimeRange(start, end);
        }
    }
}
