/*
 * The panel tab SelectPanelTab shows: the value is the index in PanelTabs. Every caller selects in the
 * network browser right after it, and the browser sits on the first tab (connection ids 83-84), so
 * both names the callers use stand for that tab.
 */
namespace Views
{
    public sealed partial class MainWindow2 : System.Windows.Window
    {
        internal enum DataLoadMode
        {
            NetworkObjects,
            Default = NetworkObjects
        }
    }
}
