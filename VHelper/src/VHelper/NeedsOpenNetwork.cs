/*
 * Setting IsRequired to true on a FrameworkElement binds its IsEnabled to HasNetworkLoaded on a
 * NetworkWindow, looking first at the application's main window and then at any open window, and
 * waits for the element's Loaded event when none exists yet. While the element is disabled, its
 * tooltip shows the message. Its own tooltip is saved in a private attached property, is restored
 * once the element is enabled again, and is appended after the message when it is a non-empty
 * string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace VHelper
{
    /// <summary>
    /// Attached property that disables an element (button etc.) when no Vissim
    /// network is open. Binds <c>IsEnabled</c> to the network window's
    /// <c>HasNetworkLoaded</c> and explains the reason in the tooltip while disabled.
    /// </summary>
    public static class NeedsOpenNetwork
    {
        public const string Message = "Open a Vissim network first.";

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.RegisterAttached(
                "IsRequired",
                typeof(bool),
                typeof(NeedsOpenNetwork),
                new PropertyMetadata(false, OnIsRequiredChanged));

        private static readonly DependencyProperty BaseToolTipProperty =
            DependencyProperty.RegisterAttached(
                "BaseToolTip",
                typeof(object),
                typeof(NeedsOpenNetwork));

        public static bool GetIsRequired(DependencyObject element)
            => (bool)element.GetValue(IsRequiredProperty);

        public static void SetIsRequired(DependencyObject element, bool value)
            => element.SetValue(IsRequiredProperty, value);

        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true on a FrameworkElement does anything; setting it back to false
            // leaves the handlers and binding in place.
            if (!(d is FrameworkElement fe) || !(bool)e.NewValue) { return; }

            // WPF hides tooltips on disabled elements unless ShowOnDisabled is set, and the
            // message exists only for the disabled state.
            ToolTipService.SetShowOnDisabled(fe, true);
            fe.IsEnabledChanged += (_, __) => ApplyDisabledToolTip(fe);
            fe.Loaded += (_, __) => ApplyDisabledToolTip(fe);

            // With no NetworkWindow open yet, binding is retried when the element loads.
            NetworkWindow owner = OwningMainWindow();
            if (owner != null) { BindToMainWindow(fe, owner); }
            else { fe.Loaded += (_, __) => BindToMainWindow(fe, OwningMainWindow()); }
        }

        private static NetworkWindow OwningMainWindow()
        {
            Application app = Application.Current;
            if (app == null) { return null; }
            // The main window wins; otherwise the first NetworkWindow in the application's window
            // list is used.
            if (app.MainWindow is NetworkWindow main) { return main; }
            foreach (Window w in app.Windows)
            {
                if (w is NetworkWindow m) { return m; }
            }
            return null;
        }

        private static void BindToMainWindow(FrameworkElement fe, NetworkWindow owner)
        {
            fe.SetBinding(
                UIElement.IsEnabledProperty,
                new System.Windows.Data.Binding("HasNetworkLoaded") { Source = owner });
            // An element that is not loaded yet gets its tooltip from the Loaded handler instead.
            if (fe.IsLoaded) { ApplyDisabledToolTip(fe); }
        }

        private static void ApplyDisabledToolTip(FrameworkElement fe)
        {
            const string message = NeedsOpenNetwork.Message;
            // The element's own tooltip is captured only on the first call, before ToolTip is
            // overwritten, so later calls never save the message as the base. For example, a base
            // of "Run" gives the disabled text of Message, then a new line, then "Run"; a
            // non-string tooltip is replaced by the message alone.
            if (fe.ReadLocalValue(BaseToolTipProperty) == DependencyProperty.UnsetValue)
            {
                fe.SetValue(BaseToolTipProperty, fe.ToolTip);
            }
            object baseToolTip = fe.GetValue(BaseToolTipProperty);
            string text = baseToolTip as string;
            fe.ToolTip = fe.IsEnabled
                ? baseToolTip
                : text != null && text.Length > 0
                    ? message + Environment.NewLine + text
                    : message;
        }
    }
}
