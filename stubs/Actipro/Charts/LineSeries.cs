// Stand-in for ActiproSoftware.Windows.Controls.Charts.LineSeries: a line through the items of
// ItemsSource, x and y read from the properties that XPath and YPath name.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Charts
{
    public class LineSeries : Freezable
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(LineSeries));
        public static readonly DependencyProperty XPathProperty = DependencyProperty.Register("XPath", typeof(string), typeof(LineSeries));
        public static readonly DependencyProperty YPathProperty = DependencyProperty.Register("YPath", typeof(string), typeof(LineSeries));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XPath
        {
            get => (string)GetValue(XPathProperty);
            set => SetValue(XPathProperty, value);
        }

        public string YPath
        {
            get => (string)GetValue(YPathProperty);
            set => SetValue(YPathProperty, value);
        }

        /// <summary>The points of the items whose two values read as numbers, in item order.</summary>
        internal List<Point> GetPoints()
        {
            var points = new List<Point>();
            if (ItemsSource == null)
                return points;
            foreach (object item in ItemsSource)
            {
                if (item == null)
                    continue;
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                object x = properties.Find(XPath ?? string.Empty, false)?.GetValue(item);
                object y = properties.Find(YPath ?? string.Empty, false)?.GetValue(item);
                if (x is System.IConvertible && y is System.IConvertible)
                    points.Add(new Point(System.Convert.ToDouble(x), System.Convert.ToDouble(y)));
            }
            return points;
        }

        protected override Freezable CreateInstanceCore() => new LineSeries();
    }
}
