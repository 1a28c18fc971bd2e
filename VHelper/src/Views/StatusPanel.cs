/*
 * One of the main window's side windows (MainWindow2.statusPanel); the main window holds the field
 * but neither creates nor calls the panel.
 */
using System.Windows;

namespace Views
{
    internal sealed class StatusPanel : Window
    {
    }
}
