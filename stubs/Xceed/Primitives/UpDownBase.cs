// Stand-in for Xceed.Wpf.Toolkit.Primitives.UpDownBase<T>: a text box that holds a value, keeps it
// between Minimum and Maximum, and steps it by Increment with the arrow keys or the mouse wheel.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnLimitChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool updatingText;

        protected UpDownBase(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T Minimum
        {
            get => (T)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public T Maximum
        {
            get => (T)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>Reads a value from the text; false leaves the value as it was.</summary>
        protected abstract bool TryParse(string text, out T value);

        protected abstract string Format(T value);

        /// <summary>The value one increment up (direction 1) or down (direction -1).</summary>
        protected abstract T Step(T value, int direction);

        private T Clamp(T value)
        {
            if (value == null)
                return value;
            IComparer<T> comparer = Comparer<T>.Default;
            if (Minimum != null && comparer.Compare(value, Minimum) < 0)
                return Minimum;
            if (Maximum != null && comparer.Compare(value, Maximum) > 0)
                return Maximum;
            return value;
        }

        private static object CoerceValue(DependencyObject d, object value) => ((UpDownBase<T>)d).Clamp((T)value);

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            updatingText = true;
            Text = Format(Value);
            updatingText = false;
        }

        /// <summary>Takes the typed text as the value; text that does not parse is replaced by the value.</summary>
        public void CommitInput()
        {
            if (updatingText)
                return;
            if (string.IsNullOrWhiteSpace(Text))
                Value = default(T);
            else if (TryParse(Text, out T parsed))
                Value = parsed;
            ShowValue();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitInput();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                CommitInput();
            else if (!IsReadOnly && (e.Key == Key.Up || e.Key == Key.Down))
            {
                CommitInput();
                Value = Step(Value, e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (!IsReadOnly && IsKeyboardFocusWithin)
            {
                CommitInput();
                Value = Step(Value, e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }
    }
}
