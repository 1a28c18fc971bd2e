/*
 * Moved aside unchanged from NetworkDataView.xaml.cs: the user-defined-attribute list (sorts by a
 * UDAValue that VISSIMUserDefinedAttribute lacks) and the display types (the model holds DisplayStyle
 * where DisplayTypeRow takes the other version's LegendStyle). Out of the build;
 * NetworkDataView.StandIns.cs declares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace Views;

public sealed partial class NetworkDataView
{
    partial void ShowUserDefinedAttributes()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        AddTextColumn(LocalizedStrings.GetString(1924536563), LocalizedStrings.GetString(1924535370), 70.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547492), LocalizedStrings.GetString(1924547479), 150.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547463), LocalizedStrings.GetString(1924547575), 200.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547556), LocalizedStrings.GetString(1924547542), 180.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547524), LocalizedStrings.GetString(1924547380), 110.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547365), LocalizedStrings.GetString(1924547351), 110.0, DataGridLengthUnitType.Pixel, null);
        AddCheckBoxColumn(LocalizedStrings.GetString(1924547329), LocalizedStrings.GetString(1924547443), 95.0);
        // The last column trims long text with an ellipsis and shows the full text in a tooltip
        // bound to the same property.
        Style style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
        style.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding(LocalizedStrings.GetString(1924547426))));
        DataGridTextColumn dataGridTextColumn2 = new DataGridTextColumn
        {
            Header = LocalizedStrings.GetString(1924547426),
            Binding = new Binding(LocalizedStrings.GetString(1924547426))
            {
                Mode = BindingMode.OneWay
            },
            ElementStyle = style,
            Width = new DataGridLength(350.0),
            SortMemberPath = LocalizedStrings.GetString(1924547426)
        };
        mainGrid.Columns.Add(dataGridTextColumn2);
        if (network == null)
        {
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        // A sorted snapshot, ordered by ID and then by value with ordinal comparison, so equal IDs
        // get a stable, culture-independent order.
        mainGrid.ItemsSource = network.UserDefinedAttributes.OrderBy((VISSIMUserDefinedAttribute r) => r.ID).ThenBy((VISSIMUserDefinedAttribute r) => r.UDAValue, StringComparer.Ordinal).ToList();
        int count = network.UserDefinedAttributes.Count;
        // The second format argument picks the singular or plural word from the count; for
        // example, a count of 1 selects the first string.
        statusText.Text = string.Format(LocalizedStrings.GetString(1924547408), count, count == 1 ? LocalizedStrings.GetString(1924547745) : LocalizedStrings.GetString(1924547766));
    }

    partial void ShowDisplayTypes()
    {
        CreateDisplayTypeColumns();
        if (network == null)
        {
            mainGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        // Same pattern as vehicle types: columns first, then numbered rows with usage counts, then
        // the count in the status text.
        List<DisplayTypeRow> rows = network.DisplayTypes.OrderBy((KeyValuePair<int, LegendStyle> a) => a.Key).Select((KeyValuePair<int, LegendStyle> a, int i) => DisplayTypeRow.FromDisplayType(i + 1, a.Value)).ToList();
        ApplyUsage(rows, AttributeCategory.DisplayType);
        mainGrid.ItemsSource = rows;
        statusText.Text = string.Format(LocalizedStrings.GetString(1924548065), rows.Count);
    }
}
