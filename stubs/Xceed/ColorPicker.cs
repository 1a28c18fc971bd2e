// Stand-in for Xceed.Wpf.Toolkit.ColorPicker: a drop-down of the named colours, each shown as a
// swatch with its name; a colour set from code that has no name is added to the list.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private bool syncing;

        public ColorPicker()
        {
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Items.Add(new NamedColor(property.Name, (Color)property.GetValue(null)));
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 14.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding(nameof(NamedColor.Brush)));
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(NamedColor.Name)));
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            row.AppendChild(swatch);
            row.AppendChild(name);
            ItemTemplate = new DataTemplate { VisualTree = row };
        }

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!syncing && SelectedItem is NamedColor chosen)
                SelectedColor = chosen.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color?)e.NewValue;
            picker.syncing = true;
            if (color == null)
                picker.SelectedItem = null;
            else
            {
                NamedColor item = picker.Items.OfType<NamedColor>().FirstOrDefault(c => c.Color == color.Value);
                if (item == null)
                    picker.Items.Add(item = new NamedColor(color.Value.ToString(), color.Value));
                picker.SelectedItem = item;
            }
            picker.syncing = false;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }

        private sealed class NamedColor
        {
            public NamedColor(string name, Color color)
            {
                Name = name;
                Color = color;
                Brush = new SolidColorBrush(color);
            }

            public string Name { get; }
            public Color Color { get; }
            public Brush Brush { get; }
        }
    }
}
