// Stand-in for Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs and its handler: raised
// when one item of a CheckComboBox is checked or unchecked.
using System.Windows;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);

    public class ItemSelectionChangedEventArgs : RoutedEventArgs
    {
        public ItemSelectionChangedEventArgs(RoutedEvent routedEvent, object source, object item, bool isSelected)
            : base(routedEvent, source)
        {
            Item = item;
            IsSelected = isSelected;
        }

        public object Item { get; }

        public bool IsSelected { get; }
    }
}
