/*
 * Shows a results panel in its own window, wires up the shared keyboard shortcuts, and can let go
 * of the panel by clearing the content.
 */
using System.Windows;

namespace Views
{
    public sealed partial class ContentHostWindow : Window
    {
        public ContentHostWindow(ResultsPanel panel)
        {
            InitializeComponent();
            KeyboardShortcutBinder.BindKeyDown(this);
            contentHost.Content = panel;
        }

        public void ClearContent()
        {
            contentHost.Content = null;
        }
    }
}
