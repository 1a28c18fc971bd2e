// Stand-in for ActiproSoftware.Windows.Controls.ToggleSwitch: an on/off toggle, shown as a check box.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls
{
    public class ToggleSwitch : CheckBox { }
}
