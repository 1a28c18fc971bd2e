// Stand-in for ActiproSoftware.Windows.Controls.PopupButton: a button that opens PopupContent in
// a pop-up below it; IsPopupOpen shows or closes the pop-up.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls
{
    public class PopupButton : Button
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            "PopupContent", typeof(object), typeof(PopupButton), new PropertyMetadata(null, (d, e) => ((PopupButton)d).popup.Child = e.NewValue as UIElement ?? new ContentControl { Content = e.NewValue }));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            "IsPopupOpen", typeof(bool), typeof(PopupButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(
            "PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupButton));

        private readonly Popup popup;

        public PopupButton()
        {
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.Closed += (s, e) => IsPopupOpen = false;
            AddLogicalChild(popup);
        }

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public event RoutedEventHandler PopupOpened
        {
            add => AddHandler(PopupOpenedEvent, value);
            remove => RemoveHandler(PopupOpenedEvent, value);
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                if (Content != null)
                    yield return Content;
                yield return popup;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsPopupOpen = !IsPopupOpen;
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            button.popup.IsOpen = (bool)e.NewValue;
            if ((bool)e.NewValue)
                button.RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, button));
        }
    }
}
