/*
 * Stand-ins for the two views moved aside in DrivingBehaviorWindows.Aside.cs (the user-defined
 * attribute list and the display-type list). Until their bodies build, choosing either view leaves
 * the grid as it was. When DrivingBehaviorWindows.Aside.cs builds, this file goes.
 */
namespace CorridorEditor
{
    public sealed partial class NetworkStatisticsView
    {
        partial void ShowUserDefinedAttributes();

        partial void ShowDisplayTypes();
    }
}
