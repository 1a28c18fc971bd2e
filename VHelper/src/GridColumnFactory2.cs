/*
 * Builds the read-only grid columns and the cell style that the network data view and the network
 * browser add in code: a text column with an optional string format and alignment, a check box
 * column, a template column showing a colour swatch before a text, and a cell style that marks the
 * cells of rows whose bound value equals a given value. The corridor editor's base-data window
 * builds the same columns inline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

internal static class GridColumnFactory2
{
    /// <summary>
    /// A one-way text column. format, when given, is the binding's string format; alignment, when
    /// it names a HorizontalAlignment ("Left", "Center", "Right", "Stretch"), aligns the cell text.
    /// </summary>
    internal static DataGridTextColumn CreateTextColumn(string header, string path, double width, string format, string alignment, DataGridLengthUnitType unitType)
    {
        Binding binding = new Binding(path)
        {
            Mode = BindingMode.OneWay
        };
        if (!string.IsNullOrEmpty(format))
        {
            binding.StringFormat = format;
        }
        DataGridTextColumn column = new DataGridTextColumn
        {
            Header = header,
            Binding = binding,
            Width = new DataGridLength(width, unitType)
        };
        if (Enum.TryParse(alignment, true, out HorizontalAlignment horizontalAlignment))
        {
            Style elementStyle = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
            elementStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, horizontalAlignment));
            column.ElementStyle = elementStyle;
        }
        return column;
    }

    internal static DataGridCheckBoxColumn CreateCheckBoxColumn(string header, string path, double width)
    {
        return new DataGridCheckBoxColumn
        {
            Header = header,
            Binding = new Binding(path)
            {
                Mode = BindingMode.OneWay
            },
            Width = new DataGridLength(width)
        };
    }

    /// <summary>
    /// A swatch whose background is bound to colorPath, followed by the text bound to textPath, by
    /// which the column also sorts. visibilityPath, when given, binds the swatch's visibility.
    /// </summary>
    internal static DataGridTemplateColumn CreateTemplateColumn(string header, string colorPath, string textPath, DataGridLength width, string visibilityPath)
    {
        FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        FrameworkElementFactory swatch = new FrameworkElementFactory(typeof(Border));
        swatch.SetValue(FrameworkElement.WidthProperty, 18.0);
        swatch.SetValue(FrameworkElement.HeightProperty, 18.0);
        swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0.0, 0.0, 7.0, 0.0));
        swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
        swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1.0));
        if (!string.IsNullOrEmpty(visibilityPath))
        {
            swatch.SetBinding(UIElement.VisibilityProperty, new Binding(visibilityPath));
        }
        swatch.SetBinding(Border.BackgroundProperty, new Binding(colorPath));
        panel.AppendChild(swatch);
        FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        text.SetBinding(TextBlock.TextProperty, new Binding(textPath));
        panel.AppendChild(text);
        return new DataGridTemplateColumn
        {
            Header = header,
            SortMemberPath = textPath,
            CellTemplate = new DataTemplate
            {
                VisualTree = panel
            },
            Width = width
        };
    }

    /// <summary>
    /// A cell style, based on basedOn when given, whose cells show toolTip while the row's bound
    /// value equals value; with greyOut those cells are also drawn as a plain grey field.
    /// </summary>
    internal static Style CreateRowStyle(BindingBase binding, object value, string toolTip, Style basedOn, bool greyOut)
    {
        DataTrigger trigger = new DataTrigger
        {
            Binding = binding,
            Value = value
        };
        if (greyOut)
        {
            FrameworkElementFactory field = new FrameworkElementFactory(typeof(Border));
            field.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(230, 230, 230)));
            trigger.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(DataGridCell))
            {
                VisualTree = field
            }));
        }
        trigger.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, toolTip));
        Style style = new Style(typeof(DataGridCell), basedOn);
        style.Triggers.Add(trigger);
        return style;
    }
}
