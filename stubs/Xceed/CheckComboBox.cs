// Stand-in for Xceed.Wpf.Toolkit.CheckComboBox: a drop-down whose items each carry a check box.
// SelectedItems holds the checked items; SelectedValue is their text joined by Delimiter, and
// setting it checks the items it names.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : ComboBox
    {
        public static new readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(string), typeof(CheckComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

        public static readonly RoutedEvent ItemSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "ItemSelectionChanged", RoutingStrategy.Bubble, typeof(ItemSelectionChangedEventHandler), typeof(CheckComboBox));

        private bool syncing;

        public CheckComboBox()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
            var box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding());
            ItemTemplate = new DataTemplate { VisualTree = box };
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnItemToggled));
            AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnItemToggled));
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public string Delimiter { get; set; } = ",";

        public new string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged
        {
            add => AddHandler(ItemSelectionChangedEvent, value);
            remove => RemoveHandler(ItemSelectionChangedEvent, value);
        }

        private void OnItemToggled(object sender, RoutedEventArgs e)
        {
            if (syncing || !(e.OriginalSource is CheckBox box))
                return;
            object item = box.DataContext;
            bool isChecked = box.IsChecked == true;
            if (isChecked && !SelectedItems.Contains(item))
                SelectedItems.Add(item);
            else if (!isChecked)
                SelectedItems.Remove(item);
            ShowSelection();
            RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this, item, isChecked));
        }

        /// <summary>Writes the checked items into SelectedValue and the box's text.</summary>
        private void ShowSelection()
        {
            syncing = true;
            SelectedValue = string.Join(Delimiter, SelectedItems.Select(x => x?.ToString()));
            Text = SelectedValue;
            syncing = false;
        }

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = (CheckComboBox)d;
            if (combo.syncing)
                return;
            string[] names = ((string)e.NewValue ?? string.Empty).Split(new[] { combo.Delimiter }, StringSplitOptions.RemoveEmptyEntries);
            combo.SelectedItems.Clear();
            foreach (object item in combo.Items)
                if (names.Contains(item?.ToString()))
                    combo.SelectedItems.Add(item);
            combo.syncing = true;
            combo.Text = (string)e.NewValue;
            combo.syncing = false;
            combo.ShowChecks();
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            // The rows are made when the drop-down is laid out, so their boxes are set after that.
            Dispatcher.BeginInvoke(new Action(ShowChecks), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>Sets each generated check box from SelectedItems.</summary>
        private void ShowChecks()
        {
            syncing = true;
            foreach (object item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is ComboBoxItem container)
                {
                    container.ApplyTemplate();
                    if (FindCheckBox(container) is CheckBox box)
                        box.IsChecked = SelectedItems.Contains(item);
                }
            syncing = false;
        }

        private static CheckBox FindCheckBox(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if ((child as CheckBox ?? FindCheckBox(child)) is CheckBox found)
                    return found;
            }
            return null;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Picking a row toggles its check box rather than selecting it.
            base.OnSelectionChanged(e);
            if (SelectedIndex >= 0)
            {
                object item = SelectedItem;
                SelectedIndex = -1;
                bool isChecked = !SelectedItems.Contains(item);
                if (isChecked)
                    SelectedItems.Add(item);
                else
                    SelectedItems.Remove(item);
                ShowSelection();
                ShowChecks();
                RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this, item, isChecked));
            }
        }
    }
}
