/*
 * Closure classes and one edit helper of the browser whose declarations were lost: the parts
 * create them, set the fields named here and hand their methods on as delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>The per-type test a section uses when it is given no predicate of its own.</summary>
        private sealed class TypeCache<T> where T : class
        {
            public static readonly TypeCache<T> Instance = new TypeCache<T>();

            public static Func<object, bool> Predicate;

            internal bool IsT0(object a) => a is T;
        }

        /// <summary>One numeric bulk edit: the state's step runs on the keys with the value in meters.</summary>
        private sealed class ProcessLaunchClosure
        {
            public BulkEditState Request;
            public List<long> Keys;
            public double Ratio;

            internal ValidationResult Invoke3(NetworkEditor editor) => Request.editAction(editor, Keys, Ratio);
        }

        /// <summary>
        /// Hands the edited text and the keys of the rows it applies to on to apply: every selected
        /// row of the main grid when the edited row is one of them, otherwise the edited row alone.
        /// Rows are keyed by the current section's id selector; rows without an id are skipped.
        /// </summary>
        private void ApplyToSelectedRows(DataGridCellEditEndingEventArgs e, Action<List<long>, string> apply)
        {
            Func<object, long?> idSelector = GetCurrentEditor().IdSelector ?? (item => (item as INumberedItem)?.Number);
            IEnumerable<object> rows = ItemsGrid.SelectedItems.Contains(e.Row.Item) ? ItemsGrid.SelectedItems.Cast<object>() : new[] { e.Row.Item };
            List<long> keys = rows.Select(idSelector).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
            string text = ((e.EditingElement as TextBox)?.Text ?? string.Empty).Trim();
            if (keys.Count > 0)
            {
                apply(keys, text);
            }
        }

        /// <summary>The link behaviour type edit of the link table: the type chosen for the keyed links.</summary>
        private sealed class LinkTypeEditState
        {
            public List<long> Keys;
            public int Value;

            internal ValidationResult BuildLongListInt(NetworkEditor editor)
            {
                return editor.SetLinkBehaviorType(Keys, Value);
            }
        }
    }
}
