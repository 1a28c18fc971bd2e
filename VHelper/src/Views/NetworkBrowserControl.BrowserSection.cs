/*
 * Defines what one section of the network browser panel shows and how the panel drives it, plus
 * two converters for its data-grid bindings. A section's fields set its object kind, header,
 * drawing style and data source. Its delegates let the panel count and list items, build content
 * and toolbars, and react when the section is activated or deactivated. Its helper methods work
 * out labels and read-only state from those fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl : UserControl
    {
        /// <summary>
        /// Shows one value from a per-key table, with the key coming from the binding parameter.
        /// </summary>
        private sealed class SortedDictionaryValueConverter : IValueConverter
        {
            /// <summary>
            /// The converter keeps no state, so this one shared instance serves every binding.
            /// </summary>
            internal static readonly SortedDictionaryValueConverter Instance = new SortedDictionaryValueConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                SortedDictionary<int, double> values = value as SortedDictionary<int, double>;
                double result;
                // Returns an empty string if the value is not the table, the parameter is not a
                // boxed int, or the key is missing. For example, parameter 3 with table {3: 1.5}
                // gives 1.5 formatted with the localized format string in the binding's culture.
                return values != null && parameter is int && values.TryGetValue((int)parameter, out result) ? result.ToString(LocalizedStrings.GetString(1924478204), culture) : string.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Binding.DoNothing leaves the source as it is, so edits made in the cell are
                // never written back.
                return Binding.DoNothing;
            }
        }

        private sealed class BindingConverters : IValueConverter
        {
            internal static readonly BindingConverters Instance = new BindingConverters();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Passes the bound object through unchanged, so the grid gets the raw value.
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        internal sealed class BrowserSection
        {
            public NetworkObjectKind Kind;
            /// <summary>
            /// The field defaults let a new section need only the fields it actually uses.
            /// </summary>
            public ScopeKind Mode = ScopeKind.NetworkObjects;
            public string Header;
            public string Title = LocalizedStrings.GetString(1924286059);
            public DrawStyle Fill = DrawStyle.Fill;
            public Func<Brush> BrushFactory;
            public RuleBase Source;
            public Func<object, bool> Predicate;
            public Func<NetworkBrowserControl, int> CountSelector;
            public Func<NetworkBrowserControl, IEnumerable> ItemsSelector;
            public Action<NetworkBrowserControl> Reload;
            public Action<NetworkBrowserControl> Reset;
            public Action<NetworkBrowserControl, bool> OnSetFlag;
            public Func<NetworkBrowserControl, FrameworkElement> ContentFactory;
            public Func<NetworkBrowserControl, FrameworkElement[]> ToolbarFactory;
            public bool Visible = true;
            public Func<NetworkBrowserControl, DataGrid> GridSelector;
            public string Format = LocalizedStrings.GetString(1924508765);
            public string AltFormat = LocalizedStrings.GetString(1924286027);
            public string[] KeyColumns = new string[0];
            public Func<NetworkBrowserControl, IEnumerable<ColumnSpec>> ColumnsSelector;
            public bool IsEditable;
            public Func<object, string> TextSelector;
            public Func<object, long?> IdSelector;
            public string Label;
            public Action<RoadEntry> OnSelect;
            public ColumnHandler Handler;
            public ShowMode DisplayMode = ShowMode.None;
            public Func<VISSIMNetwork, object, TimedSample2> SampleFactory;
            /// <summary>Whether the selection is read again after the columns are rebuilt; no section asks for it.</summary>
            public bool SelectOnReset;

            public bool HasSource()
            {
                // Any one of Label, Source or IdSelector is enough for the section to count as
                // having a source.
                return Label != null || Source != null || IdSelector != null;
            }

            public string GetLabel()
            {
                // Label is used first, then the source name plus a localized suffix, and otherwise
                // a localized fallback.
                return Label ?? (Source != null ? Source.Name + LocalizedStrings.GetString(1924286353) : LocalizedStrings.GetString(1924286393));
            }

            public string GetSourceName()
            {
                return Source?.Name ?? LocalizedStrings.GetString(1924286342);
            }

            public string GetSourceDetail()
            {
                // If there is no source, or its category is null, a localized placeholder is
                // returned instead.
                return Source?.GetCategory() ?? LocalizedStrings.GetString(1924286454);
            }

            public bool IsReadOnly()
            {
                // The links and connectors section, or a section with a column handler assigned,
                // counts here whatever IsEditable says.
                return Kind == NetworkObjectKind.LinkConnectors || Handler != null;
            }
        }
    }
}
