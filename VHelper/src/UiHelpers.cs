/*
 * Fills menus, context menus and combo boxes with string choices, where a caller-supplied function
 * gives each choice either null (allowed) or a reason text (blocked). Blocked menu items are
 * disabled and blocked combo items are greyed, with the reason shown as a tooltip.
 * GetNetworkWarning is one such reason source, checking an output measure against the enabled
 * networks' load flags. NextValue uses the same function to step to the next allowed choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;

internal static class UiHelpers
{
    /// <summary>
    /// Fixed help text keyed by choice value, merged into tooltips by CombineTooltip.
    /// </summary>
    private static readonly Dictionary<string, string> PublicTerms =
        new Dictionary<string, string>
        {
            [RuntimeGuard.Lookup(1924535329)] = RuntimeGuard.Lookup(1924481688),
            [RuntimeGuard.Lookup(1924535388)] = RuntimeGuard.Lookup(1924481609),
        };
    internal static string GetNetworkWarning(string name, VISSIMNetwork[] all) => GetNetworkWarning(name, (IEnumerable<VISSIMNetwork>)all);
    internal static string GetNetworkWarnings(string name, VISSIMNetwork[] all) => GetNetworkWarning(name, (IEnumerable<VISSIMNetwork>)all);
    /// <summary>
    /// Returns null, meaning no warning, when no network is enabled or the name matches no measure;
    /// otherwise the first failed check decides which text is returned.
    /// </summary>
    private static string GetNetworkWarning(string name, IEnumerable<VISSIMNetwork> all)
    {
        var enabled = (all ?? Enumerable.Empty<VISSIMNetwork>()).Where(x => x.Enabled).ToList();
        if (enabled.Count == 0) return null;
        var measure = OutputMeasure.FindByName(name);
        if (measure == null) return null;
        if (measure.IsLabelEnabled() && !enabled.Any(x => x.LoadedLive))
            return RuntimeGuard.Lookup(1924481993);
        if (measure.ShowsVolumeLabel() && !enabled.Any(x => x.LoadedVissim))
            return RuntimeGuard.Lookup(1924400429);
        if (measure.IsAlternate() && !enabled.Any(x => x.LoadedRestricted))
            return RuntimeGuard.Lookup(1924481870);
        return null;
    }
    internal static void PopulateMenuItems(ItemsControl ic, IEnumerable<string> values, string current, Func<string, string> enabledTemplate, Action<string> select)
    {
        // Clearing first lets the same control be refilled without stacking duplicate items.
        ic.Items.Clear();
        foreach (var v in values)
        {
            var reason = enabledTemplate?.Invoke(v);
            var item = new MenuItem
            {
                Header = v.Replace(RuntimeGuard.Lookup(1924459530), RuntimeGuard.Lookup(1924482190)),
                IsCheckable = true,
                IsChecked = v == current,
                IsEnabled = reason == null,
                ToolTip = CombineTooltip(v, reason),
            };
            // Disabled items show no tooltip by default, so this keeps the reason visible.
            if (reason != null) ToolTipService.SetShowOnDisabled(item, true);
            item.Click += (sender, e) => select(v);
            ic.Items.Add(item);
        }
    }
    internal static string CombineTooltip(string value, string reason)
    {
        string link;
        PublicTerms.TryGetValue(value, out link);
        // Both present gives help text, a blank line, then the reason; either alone is returned as
        // is, and both null gives null.
        return reason == null ? link : link == null ? reason : link + Environment.NewLine + Environment.NewLine + reason;
    }
    internal static Style CreateComboItemStyle(Func<string, string> enabledTemplate, Style baseStyle)
    {
        var s = new Style(typeof(ComboBoxItem), baseStyle);
        // A binding with no path receives the item itself, so each combo item gets its own reason
        // as a tooltip.
        s.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding { Converter = new FuncConverter(v => enabledTemplate(v)) }));
        // Only the text is greyed; the item stays selectable.
        var trigger = new DataTrigger { Binding = new Binding { Converter = new FuncConverter(v => enabledTemplate(v) != null) }, Value = true };
        trigger.Setters.Add(new Setter(Control.ForegroundProperty, SystemColors.GrayTextBrush));
        s.Triggers.Add(trigger);
        return s;
    }
    internal static void ShowContextMenu(FrameworkElement target, IEnumerable<string> values, string current, Func<string, string> enabledTemplate, Action<string> select)
    {
        var strip = new ContextMenu { PlacementTarget = target, Placement = System.Windows.Controls.Primitives.PlacementMode.Top };
        PopulateMenuItems(strip, values, current, enabledTemplate, select);
        strip.IsOpen = true;
    }
    internal static string NextValue(IReadOnlyList<string> values, string current, Func<string, string> enabledTemplate)
    {
        // An unknown current gives -1, so the scan starts at index 0.
        var i = values.ToList().IndexOf(current);
        for (var k = 1; k <= values.Count; k++)
        {
            var candidate = values[(i + k) % values.Count];
            // Wraps around, so with [A,B,C], current B and C blocked, A is returned; if all are
            // blocked, or the list is empty, current comes back.
            if ((enabledTemplate?.Invoke(candidate)) == null) return candidate;
        }
        return current;
    }
    private sealed class FuncConverter : IValueConverter
    {
        private readonly Func<string, object> convert;
        public FuncConverter(Func<string, object> c) { convert = c; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var s = value as string;
            return s != null ? convert(s) : null;
        }
        /// <summary>
        /// Only used in one-way bindings, so the reverse direction is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
