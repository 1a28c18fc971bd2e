/*
 * What the main window reads of the map editor's state that it is handed (MainWindow2.Overlays.cs,
 * ApplyActionItem: the selection-changed event passes the editing mode as a RouteState).
 */
namespace Views
{
    public sealed partial class RouteEditorControl
    {
        /// <summary>
        /// The layer entry (ImportRequest) of the editing mode the event passes: every mode is a
        /// ComponentBinder, which holds its layer as Mode. Null for a state that is no mode.
        /// </summary>
        internal static ImportRequest GetModeRequest(RouteState state)
        {
            return (state as ComponentBinder)?.Mode;
        }
    }

    internal static class RouteStateRequests
    {
        /// <summary>
        /// The layer entry of the editing mode a selection-changed event passes
        /// (RouteEditorControl.GetModeRequest).
        /// </summary>
        internal static ImportRequest GetRequest(this RouteState state)
        {
            return RouteEditorControl.GetModeRequest(state);
        }
    }
}
