// Stand-in for ActiproSoftware.Windows.Controls.Navigation.NavigationBar: holds NavigationPanes,
// stacked top to bottom.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Navigation
{
    public class NavigationBar : ItemsControl { }
}
