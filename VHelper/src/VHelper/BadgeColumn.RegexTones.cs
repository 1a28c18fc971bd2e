/*
 * Provides a read-only WPF DataGrid column whose cells show the bound value through a DataTemplate
 * looked up by the Badge key plus a fixed suffix. Setting Value also sets the clipboard binding.
 * When no sort path is set and the binding is a plain Binding without a converter, it also copies
 * that binding's path into SortMemberPath. When Badge equals one particular resource string, the
 * column runs in status mode and cell content is rebound through a StatusRendering converter that
 * holds this column. ToneOf maps text to a StatusTone from the four rule strings.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Views;

namespace VHelper
{
    /// <summary>DataGrid column rendering its bound value as a tone-coloured badge;
    /// tone rules are regular expressions per tone, checked in order of
    /// muted, good, warning, problem, so the first matching tone wins.</summary>
    public class BadgeColumn : DataGridTemplateColumn
    {
        public string                Badge         { get; set; } = ResourceStrings.Get(752228994);
        private BindingBase          _value;
        public BindingBase           Value { get => _value; set { _value = value; ClipboardContentBinding = value; if (string.IsNullOrEmpty(SortMemberPath) && value is Binding b && b.Converter == null) SortMemberPath = b.Path?.Path; } }
        public BindingBase           CellToolTip   { get; set; }
        private string               _headerToolTip;
        public string                HeaderToolTip
        {
            get => _headerToolTip;
            set
            {
                _headerToolTip = value;
                // The header template shows the header through an empty Binding, which binds to
                // the header content, and shows value as its tooltip; it replaces any
                // HeaderTemplate set earlier.
                var tb = new FrameworkElementFactory(typeof(TextBlock));
                tb.SetBinding(TextBlock.TextProperty, new Binding());
                tb.SetValue(FrameworkElement.ToolTipProperty, value);
                HeaderTemplate = new DataTemplate { VisualTree = tb };
            }
        }
        public string                Good          { get; set; }
        public string                Warning       { get; set; }
        public string                Problem       { get; set; }
        public string                Muted         { get; set; }

        public BadgeColumn() { IsReadOnly = true; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // FindResource throws when no resource has the built key, so every Badge value used
            // needs a matching template in scope.
            var cp = new ContentPresenter { ContentTemplate = (DataTemplate)cell.FindResource(Badge + ResourceStrings.Get(752229732)), Focusable = false };
            if (_value != null)
                BindingOperations.SetBinding(cp, ContentPresenter.ContentProperty, IsStatus ? StatusBinding() : _value);
            // An explicit CellToolTip wins; in status mode without one, the raw Value binding
            // becomes the tooltip while the content shows the converted form.
            if (CellToolTip != null)
                BindingOperations.SetBinding(cp, FrameworkElement.ToolTipProperty, CellToolTip);
            else if (IsStatus && _value != null)
                BindingOperations.SetBinding(cp, FrameworkElement.ToolTipProperty, _value);
            return cp;
        }
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);

        private bool IsStatus => Badge == ResourceStrings.Get(752230021);

        private BindingBase StatusBinding()
        {
            // Status mode requires Value to be a Binding, because this cast throws
            // InvalidCastException for other BindingBase kinds; only its Path is reused, in OneWay
            // mode.
            var inner = (Binding)_value;
            return new Binding
            {
                Path      = inner.Path,
                Mode      = BindingMode.OneWay,
                Converter = new StatusRendering(this),
            };
        }

        /// <summary>
        /// Each rule string is split on ';', its parts are trimmed and empty parts dropped, then
        /// each part is tried with Regex.IsMatch, which is unanchored and case-sensitive. For
        /// example, with Good "^OK$;^Done" and text "Done late", an empty Muted is skipped, "^Done"
        /// matches and the result is Good. Null or empty text gives Neutral.
        /// </summary>
        internal StatusTone ToneOf(string text)
        {
            if (Matches(Muted, text)) return StatusTone.Muted;
            if (Matches(Good, text)) return StatusTone.Good;
            if (Matches(Warning, text)) return StatusTone.Warning;
            if (Matches(Problem, text)) return StatusTone.Problem;
            return StatusTone.Neutral;
        }
        // one regular expression or several ';'-separated
        private static bool Matches(string rules, string text) =>
            !string.IsNullOrEmpty(rules) && !string.IsNullOrEmpty(text) &&
            rules.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).Any(p => Regex.IsMatch(text, p));
    }
}
