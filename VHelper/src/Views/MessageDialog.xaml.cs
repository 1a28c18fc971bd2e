/*
 * Shows a modal text box with one or two buttons and returns the choice as a nullable bool. The
 * static helpers build the dialog, show it and translate that result.
 */
using System.Windows;

namespace Views
{
    public sealed partial class MessageDialog : Window
    {
        public MessageDialog(string text, string title, MessageBoxButton button)
        {
            InitializeComponent();
            KeyboardShortcutBinder.BindKeyDown(this);

            TextBlockText.Text = text;
            this.Title = title;

            // OK shows only the primary button. OKCancel reveals the second button as Cancel, and
            // YesNo relabels both buttons. Any other MessageBoxButton value keeps the single OK
            // button.
            if (button == MessageBoxButton.OKCancel)
            {
                SecondaryButton.Visibility = System.Windows.Visibility.Visible;
            }
            else if (button == MessageBoxButton.YesNo)
            {
                ButtonYes.Content = "_Yes";
                SecondaryButton.Content = "_No";
                SecondaryButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #region 事件响应函数

        // ButtonYes_Click
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends ShowDialog with true; the primary button means true for
            // both OK and Yes.
            this.DialogResult = true;
            this.Close();
        }

        // ButtonNo_Click
        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            // The secondary button always yields false, whether it reads Cancel or No.
            this.DialogResult = false;
            this.Close();
        }

        #endregion

        #region 静态方法

        // ShowResult
        public static bool? ShowResult(string text, string title, MessageBoxButton button)
        {
            // Each call builds a new dialog and blocks until it closes.
            MessageDialog p = new MessageDialog(text, title, button);
            return p.ShowDialog();
        }

        // Show
        public static void Show(string text, string title)
        {
            ShowResult(text, title, MessageBoxButton.OK);
        }

        // ShowWithIcon
        public static bool? ShowWithIcon(string text, string title, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowResult(text, title, button);
        }

        // ShowWithResult
        public static MessageBoxResult ShowWithResult(string text, string title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            bool? flag = ShowWithIcon(text, title, button, icon);
            // true becomes OK and false becomes Cancel, or Yes and No for YesNo. A null result
            // gives None.
            if (flag.HasValue && button == MessageBoxButton.YesNo)
            {
                return flag.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
            }
            return flag.HasValue ? (flag.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel) : MessageBoxResult.None;
        }
        #endregion
    }
}
