using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace NumTextBox
{
    /// <summary>
    /// 数字输入框。
    /// 只接受数字及数字列表的字符（数字、正负号、小数点、分隔符、空格），其余键入的字符被忽略。
    /// </summary>
    public class NumTextBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.All(IsNumberChar))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        private static bool IsNumberChar(char c)
        {
            return char.IsDigit(c) || c == '.' || c == ',' || c == ';' || c == '-' || c == '+' || c == ' ';
        }
    }
}
