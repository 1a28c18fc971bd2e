/*
 * Defines a read-only DataGrid column that draws each cell as a badge from a named template.
 * Setting Value wires clipboard copying and, where possible, the sort path; GenerateElement later
 * builds each cell from the Badge template, that binding and an optional tip. For the Status badge
 * the value goes through a converter handed the column itself, which exposes ToneOf to class text
 * by the Muted, Good, Warning and Problem rules.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Views;

namespace VHelper
{
    /// <summary>
    /// A <see cref="DataGridTemplateColumn"/> whose cells show a value as one of the
    /// palette badges, carrying its text and a <see cref="StatusLevel"/> class.
    /// 
    /// Tone comes from <see cref="Good"/>, <see cref="Warning"/>, <see cref="Problem"/>
    /// and <see cref="Muted"/>: case-insensitive, semicolon-separated contains-rules,
    /// evaluated Muted first then Good then Warning then Problem. Blank matches
    /// nothing; when nothing matches the badge stays neutral.
    /// 
    /// Status badges pass their value through the badge converter and, unless
    /// <see cref="CellToolTip"/> is set, show the value as the cell tip.
    /// </summary>
    public class BadgeColumn : DataGridTemplateColumn
    {
        BindingBase _value;
        string _headerToolTip;

        /// <summary>The name of the badge template, looked up with a ".Raised" suffix. Default Chip.</summary>
        public string Badge { get; set; } = "Chip";

        public BadgeColumn()
        {
            // With the column read-only the grid does not open an editor here, and
            // GenerateEditingElement returns the display badge in any case.
            IsReadOnly = true;
        }

        /// <summary>The value displayed; colouring comes from the rule properties.
        /// Setting it also copies to <see cref="DataGridColumn.ClipboardContentBinding"/>
        /// and, when the column is unsorted, takes <see cref="DataGridColumn.SortMemberPath"/>
        /// from the binding's path -- so ordering works without repeating the path.</summary>
        public BindingBase Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ClipboardContentBinding = value;
                // Only a plain Binding without a converter supplies the sort path, since sorting
                // reads the property's raw value and converted text could order differently. For
                // example, {Binding Status} sets SortMemberPath to "Status"; a SortMemberPath that
                // is already set is never overwritten.
                if (string.IsNullOrEmpty(SortMemberPath) && value is Binding b && b.Converter == null)
                    SortMemberPath = b.Path?.Path;
            }
        }

        /// <summary>The cell's tool tip; for Status badges it defaults to the displayed value.</summary>
        public BindingBase CellToolTip { get; set; }

        /// <summary>The header's tool tip, set on the text block that shows the header.</summary>
        public string HeaderToolTip
        {
            get { return _headerToolTip; }
            set
            {
                _headerToolTip = value;
                // Each assignment builds a fresh header template, replacing any HeaderTemplate set
                // before; the empty Binding shows the header content itself as the text.
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding());
                text.SetValue(FrameworkElement.ToolTipProperty, value);
                HeaderTemplate = new DataTemplate { VisualTree = text };
            }
        }

        /// <summary>
        /// Rule strings read by ToneOf; null or empty leaves that tone unmatched.
        /// </summary>
        public string Good { get; set; }
        public string Warning { get; set; }
        public string Problem { get; set; }
        public string Muted { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // FindResource searches upward from the cell for the Badge name plus ".Raised" and
            // throws when no such resource exists; Focusable false keeps keyboard focus on the
            // cell.
            var content = new ContentPresenter
            {
                ContentTemplate = (DataTemplate)cell.FindResource(Badge + ".Raised"),
                Focusable = false
            };
            if (_value != null)
                BindingOperations.SetBinding(content, ContentPresenter.ContentProperty,
                    IsStatus ? StatusBinding() : _value);
            // An explicit CellToolTip wins; otherwise only Status badges reuse the Value binding
            // as their tip.
            var tip = CellToolTip ?? (IsStatus ? _value : null);
            if (tip == null)
                return content;
            // The tip is bound on a wrapping Decorator, so the presenter itself carries none.
            var decorator = new Decorator { Child = content };
            BindingOperations.SetBinding(decorator, FrameworkElement.ToolTipProperty, tip);
            return decorator;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }

        /// <summary>
        /// Chosen by an exact, case-sensitive match on the Badge name.
        /// </summary>
        bool IsStatus => Badge == "Status";

        /// <summary>A one-way binding on the value's path, read through the badge converter.</summary>
        BindingBase StatusBinding()
        {
            // For Status badges Value must be a plain Binding, or this cast throws; only its Path
            // is carried over, so its source, converter and format are not.
            var s = (Binding)_value;
            return new Binding
            {
                Path = s.Path,
                Mode = BindingMode.OneWay,
                Converter = new BadgeValueConverter(this)
            };
        }

        /// <summary>Which of Muted, Good, Warning, Problem the text belongs to; Neutral
        /// when nothing matches it.</summary>
        internal StatusLevel ToneOf(string text)
        {
            // The first match wins in this order: with Muted "skip" and Problem "fail", the text
            // "skip failed" is Muted.
            if (Matches(Muted, text)) return StatusLevel.Muted;
            if (Matches(Good, text)) return StatusLevel.Good;
            if (Matches(Warning, text)) return StatusLevel.Warning;
            if (Matches(Problem, text)) return StatusLevel.Problem;
            return StatusLevel.Neutral;
        }

        /// <summary>True when the text contains any of the semicolon-separated,
        /// case-insensitive parts; blank text or blank rules match nothing. A part in
        /// braces is a word boundary rather than text: {ring} holds on " Ring A" but not
        /// on "Boundary".</summary>
        static bool Matches(string rules, string text)
        {
            if (string.IsNullOrEmpty(rules) || string.IsNullOrEmpty(text)) return false;
            // Parts are trimmed and empty ones dropped, so "ok;; warn " gives "ok" and "warn". A
            // braced part is escaped and wrapped in \b, so its text matches literally as a whole
            // word, ignoring case; any other part is an ordinal case-insensitive substring test.
            return rules.Split(';')
                .Select(r => r.Trim())
                .Where(r => r.Length > 0)
                .Any(r => r.Length > 1 && r[0] == '{' && r[r.Length - 1] == '}'
                    ? System.Text.RegularExpressions.Regex.IsMatch(text, @"\b" + System.Text.RegularExpressions.Regex.Escape(r.Substring(1, r.Length - 2)) + @"\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                    : text.IndexOf(r, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
