/*
 * Stand-ins for the file import and the main window's redraw and list reload moved aside in TravelTimeImportWindow.Aside.cs. Until its body
 * builds, choosing the file mode adds no travel-time sections. When TravelTimeImportWindow.Aside.cs
 * builds, this file goes.
 */
namespace CorridorEditor
{
    public sealed partial class TravelTimeImportWindow
    {
        partial void ImportFromFile(VHelper.VISSIMNetwork network, string linkList, string filePath, long nextID);

        // the main window's redraw after travel-time sections were added (the other version's nja;
        // until it builds the map shows the new sections at its next redraw)
        partial void RedrawAfterMeasurementsAdded();

        // the main window's travel-time list reload (the other version's ResetRoutingSelection,
        // its data panel's ReloadTravelTimes; until it builds the list shows them when next opened)
        partial void ReloadTravelTimePanel();
    }
}
