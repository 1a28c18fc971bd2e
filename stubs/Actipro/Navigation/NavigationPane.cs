// Stand-in for ActiproSoftware.Windows.Controls.Navigation.NavigationPane: a titled pane of a
// NavigationBar that opens and closes (IsExpanded).
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Navigation
{
    public class NavigationPane : Expander { }
}
