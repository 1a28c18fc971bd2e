// Stand-in for Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid: lists the public properties of
// SelectedObject, one row each, with an editor bound to the property (read-only ones as text).
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).ShowProperties()));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        private void ShowProperties()
        {
            object target = SelectedObject;
            if (target == null)
            {
                Content = null;
                return;
            }
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(target))
            {
                if (!property.IsBrowsable)
                    continue;
                int row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = property.DisplayName, Margin = new Thickness(2, 2, 8, 2), ToolTip = property.Description };
                FrameworkElement editor;
                var binding = new Binding(property.Name) { Source = target, Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
                if (property.PropertyType == typeof(bool) && !property.IsReadOnly)
                {
                    editor = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                    editor.SetBinding(CheckBox.IsCheckedProperty, binding);
                }
                else
                {
                    editor = new TextBox { IsReadOnly = property.IsReadOnly };
                    editor.SetBinding(TextBox.TextProperty, binding);
                }
                editor.Margin = new Thickness(2);
                Grid.SetRow(label, row);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(label);
                grid.Children.Add(editor);
            }
            Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
