/*
 * Provides attached properties that add behaviour in XAML. LinkPathBox attaches paste filtering, a
 * double-click fill and an Enter-to-click handler to a TextBox whenever its property changes. Each
 * handler is removed before it is added, so it is never attached twice. NeedsOpenNetwork binds
 * IsEnabled to a property of the main window and swaps the tooltip while the element is disabled,
 * keeping the original tooltip in a private attached property. The file also holds two plain data
 * classes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace VHelper {
    public static class LinkPathBox {
        /// <summary>
        /// The default value Any attaches no paste handler; only other values attach one, in
        /// OnPasteChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PasteProperty = System.Windows.DependencyProperty.RegisterAttached("Paste", typeof(VHelper.LinkPathText), typeof(VHelper.LinkPathBox), new System.Windows.PropertyMetadata(LinkPathText.Any, new System.Windows.PropertyChangedCallback(OnPasteChanged)));
        public static readonly System.Windows.DependencyProperty FillsSelectedLinkProperty = System.Windows.DependencyProperty.RegisterAttached("FillsSelectedLink", typeof(bool), typeof(VHelper.LinkPathBox), new System.Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(OnFillsSelectedLinkChanged)));
        public static readonly System.Windows.DependencyProperty ApplyButtonProperty = System.Windows.DependencyProperty.RegisterAttached("ApplyButton", typeof(System.Windows.Controls.Primitives.ButtonBase), typeof(VHelper.LinkPathBox), new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(OnApplyButtonChanged)));
        public static VHelper.LinkPathText GetPaste(System.Windows.DependencyObject d) {
            return (LinkPathText)d.GetValue(PasteProperty);
        }
        public static void SetPaste(System.Windows.DependencyObject d, VHelper.LinkPathText value) {
            d.SetValue(PasteProperty, value);
        }
        public static bool GetFillsSelectedLink(System.Windows.DependencyObject d) {
            return (bool)d.GetValue(FillsSelectedLinkProperty);
        }
        public static void SetFillsSelectedLink(System.Windows.DependencyObject d, bool value) {
            d.SetValue(FillsSelectedLinkProperty, value);
        }
        public static System.Windows.Controls.Primitives.ButtonBase GetApplyButton(System.Windows.DependencyObject d) {
            return (ButtonBase)d.GetValue(ApplyButtonProperty);
        }
        public static void SetApplyButton(System.Windows.DependencyObject d, System.Windows.Controls.Primitives.ButtonBase value) {
            d.SetValue(ApplyButtonProperty, value);
        }
        /// <summary>
        /// Any allows everything, and NumbersAndSpaces and NumbersSpacesAndCommas use the digit
        /// check. Every other kind falls through to the letter check.
        /// </summary>
        internal static bool IsPasteAllowed(LinkPathText kind, string text) {
            switch (kind) {
                case LinkPathText.Any:
                    return true;
                case LinkPathText.NumbersAndSpaces:
                case LinkPathText.NumbersSpacesAndCommas:
                    return AppUtilities.IsDigitText(text);
                default:
                    return AppUtilities.IsLetterText(text);
            }
        }
        private static void OnPasteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var textBox = d as TextBox;
            if (textBox == null) {
                return;
            }
            // Removing the handler first means that changing the value several times never stacks
            // handlers. Removing a handler that was never added has no effect.
            DataObject.RemovePastingHandler(textBox, OnPasting);
            if ((LinkPathText)e.NewValue != LinkPathText.Any) {
                DataObject.AddPastingHandler(textBox, OnPasting);
            }
        }
        private static void OnPasting(object sender, DataObjectPastingEventArgs e) {
            LinkPathText kind = GetPaste((DependencyObject)sender);
            // Cancels the whole paste when the clipboard has no string or the text fails the
            // check; the text is never partly filtered. Typed input is not checked here.
            if (!e.DataObject.GetDataPresent(typeof(string)) || !IsPasteAllowed(kind, (string)e.DataObject.GetData(typeof(string)))) {
                e.CancelCommand();
            }
        }
        private static void OnFillsSelectedLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var textBox = d as TextBox;
            if (textBox == null) {
                return;
            }
            // Removed first for the same reason as the paste handler, so repeated true values
            // attach it only once.
            textBox.MouseDoubleClick -= OnTextBoxDoubleClick;
            if ((bool)e.NewValue) {
                textBox.MouseDoubleClick += OnTextBoxDoubleClick;
            }
        }
        private static void OnTextBoxDoubleClick(object sender, MouseButtonEventArgs e) {
            // Does nothing when GetTick returns zero or less; otherwise it replaces all of the
            // text with the number in invariant-culture digits.
            if (AppState.GetTick() > 0L) {
                ((TextBox)sender).Text = AppState.GetTick().ToString(CultureInfo.InvariantCulture);
            }
        }
        private static void OnApplyButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var textBox = d as TextBox;
            if (textBox == null) {
                return;
            }
            textBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
            // Any non-null button attaches the key handler and null detaches it. The handler reads
            // the current button on each key press, so swapping buttons needs no new handler.
            if (e.NewValue != null) {
                textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            }
        }
        private static void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e) {
            ButtonBase button = GetApplyButton((DependencyObject)sender);
            // Only Return with a button set is handled; every other key passes on to the TextBox
            // as usual.
            if (e.Key != Key.Return || button == null) {
                return;
            }
            // Raising ClickEvent runs the button's Click handlers but not its Command. Marking the
            // key as handled stops the TextBox from also acting on Return.
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, button));
            e.Handled = true;
        }
    }
    public static class NeedsOpenNetwork {
        public const string Message = "Open a Vissim network first.";
        public static readonly System.Windows.DependencyProperty IsRequiredProperty = System.Windows.DependencyProperty.RegisterAttached("IsRequired", typeof(bool), typeof(VHelper.NeedsOpenNetwork), new System.Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(OnIsRequiredChanged)));
        /// <summary>
        /// Holds the tooltip as it was before the first swap, so the disabled text is never
        /// mistaken for the original.
        /// </summary>
        private static readonly DependencyProperty OriginalToolTipProperty = DependencyProperty.RegisterAttached(RuntimeGuard.Lookup(1924515701), typeof(object), typeof(NeedsOpenNetwork));
        public static bool GetIsRequired(System.Windows.DependencyObject element) {
            return (bool)element.GetValue(IsRequiredProperty);
        }
        public static void SetIsRequired(System.Windows.DependencyObject element, bool value) {
            element.SetValue(IsRequiredProperty, value);
        }
        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var element = d as FrameworkElement;
            // Reacts only when the value becomes true. Setting it back to false leaves the
            // handlers and the binding in place, and each new true value adds another set of
            // handlers.
            if (element == null || !(bool)e.NewValue) {
                return;
            }
            // Without ShowOnDisabled, WPF would show no tooltip on a disabled element, so the
            // explanation would never appear.
            ToolTipService.SetShowOnDisabled(element, true);
            element.IsEnabledChanged += (sender, args) => UpdateToolTip(element);
            element.Loaded += (sender, args) => UpdateToolTip(element);
            Views.MainWindow2 window = FindMainWindow(element);
            if (window != null) {
                BindToWindow(element, window);
            } else {
                element.Loaded += (sender, args) => {
                    Views.MainWindow2 loadedWindow = FindMainWindow(element);
                    if (loadedWindow != null) {
                        BindToWindow(element, loadedWindow);
                    }
                };
            }
        }
        /// <summary>
        /// Checks the element's own window first, then the first MainWindow2 among the
        /// application's open windows. It returns null when there is no Application, such as in a
        /// designer or test host.
        /// </summary>
        private static Views.MainWindow2 FindMainWindow(DependencyObject d) {
            var owner = Window.GetWindow(d) as Views.MainWindow2;
            if (owner != null) {
                return owner;
            }
            Application app = Application.Current;
            if (app == null) {
                return null;
            }
            foreach (Window window in app.Windows) {
                var main = window as Views.MainWindow2;
                if (main != null) {
                    return main;
                }
            }
            return null;
        }
        private static void BindToWindow(FrameworkElement element, Views.MainWindow2 window) {
            // Binds IsEnabled to a window property whose path comes from RuntimeGuard, replacing
            // any local IsEnabled value. If the element is not loaded yet, its Loaded handler
            // updates the tooltip later.
            element.SetBinding(UIElement.IsEnabledProperty, new Binding(RuntimeGuard.Lookup(1924499750)) { Source = window });
            if (element.IsLoaded) {
                UpdateToolTip(element);
            }
        }
        private static void UpdateToolTip(FrameworkElement element) {
            // The original tooltip is saved only on the first call, detected by the unset local
            // value; later calls reuse it. For example, an original tooltip of "Run" becomes the
            // fixed text, a new line and "Run" while disabled, and "Run" again once enabled.
            if (element.ReadLocalValue(OriginalToolTipProperty) == DependencyProperty.UnsetValue) {
                element.SetValue(OriginalToolTipProperty, element.ToolTip);
            }
            object original = element.GetValue(OriginalToolTipProperty);
            if (element.IsEnabled) {
                element.ToolTip = original;
            } else {
                string text = original as string;
                // A tooltip that is not a string, or is an empty string, is replaced by the fixed
                // text alone and restored as it was when the element is enabled again.
                element.ToolTip = text != null && text.Length > 0
                    ? RuntimeGuard.Lookup(1924404506) + Environment.NewLine + text
                    : RuntimeGuard.Lookup(1924404506);
            }
        }
    }
    public class LinkClosureRule {
        /// <summary>
        /// Starts as an empty list, not null, so callers can add IDs straight away; OriginLinkId
        /// defaults to 0.
        /// </summary>
        public System.Collections.Generic.List<long> ClosedLinkIds { get; set; } = new System.Collections.Generic.List<long>();
        public LinkClosureRule() {}
        public long OriginLinkId { get; set; }
    }
    /// <summary>
    /// Holds one row of link evaluation values: the three strings default to null and the three
    /// totals to 0 until they are set.
    /// </summary>
    public class LinkEvalSegment {
        public LinkEvalSegment() {}
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        public double VEHDISTTOT { get; set; }
        public double VEHTMTOT { get; set; }
        public double DELAYTOT { get; set; }
    }
}
