/*
 * Stand-in for the file import moved aside in TravelTimeImportWindow.Aside.cs. Until its body
 * builds, choosing the file mode adds no travel-time sections. When TravelTimeImportWindow.Aside.cs
 * builds, this file goes.
 */
namespace CorridorEditor
{
    public sealed partial class TravelTimeImportWindow
    {
        partial void ImportFromFile(VHelper.VISSIMNetwork network, string linkList, string filePath, long nextID);
    }
}
