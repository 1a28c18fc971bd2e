/*
 * One Excel source row of the routing tool: the import it belongs to, its row grid, the worksheet
 * combo box, the range text box and the remove button.
 */
using System.Windows.Controls;

namespace CorridorEditor
{
    internal sealed class ImportBinding
    {
        private string key;
        private Grid layout;
        private ComboBox selector;
        private TextBox input;
        private Button action;

        internal string GetKey() => key;
        internal void SetKey(string value) => key = value;

        internal Grid GetLayout() => layout;
        internal void SetLayout(Grid value) => layout = value;

        internal ComboBox GetSelector() => selector;
        internal void SetSelector(ComboBox value) => selector = value;

        internal TextBox GetInput() => input;
        internal void SetInput(TextBox value) => input = value;

        internal Button GetAction() => action;
        internal void SetAction(Button value) => action = value;
    }
}
