/*
 * Moved aside unchanged from DependencyTreeWindow.xaml.cs (out of the build): the display-item
 * rows come from DisplayItemBuilder, which reads map layer names (GlobalMapLayers), renderers
 * (VisualStyles.ObstacleRenderer …) and palette colours (NetworkPalette.BusStopColor …) that stand
 * nowhere; the window calls it through the partial method PopulateDataGrid.
 */
namespace Views
{
    public sealed partial class DependencyTreeWindow
    {
        partial void PopulateDataGrid()
        {
            if (displayItemsGrid != null)
            {
                displayItemsGrid.ItemsSource = new DisplayItemBuilder(editedSettings).BuildDisplayItems();
            }
        }
    }
}
