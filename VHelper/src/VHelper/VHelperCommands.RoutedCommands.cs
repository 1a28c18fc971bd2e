/*
 * Declares a fixed set of WPF routed UI commands as static fields on one class, so that user
 * interface elements and command bindings can share the same command objects. Each command is
 * built once, when the class is first used, with its display text and its name set to the same
 * identifier and with VHelperCommands as its owner type. No input gestures are passed to the
 * constructors, so none of these commands carries a built-in keyboard shortcut.
 */
using System.Windows.Input;

namespace VHelper
{
    // Custom command class for VHelper
    public static class VHelperCommands
    {
        /// <summary>
        /// The RoutedUICommand arguments are text, name and owner type. WPF shows the text as the
        /// header of a menu item bound to the command when no header is set, so such a menu would
        /// display the raw identifier, for example ToggleLinkDisplay.
        /// </summary>
        public static RoutedUICommand ToggleLinkDisplayCommand = new RoutedUICommand("ToggleLinkDisplay", "ToggleLinkDisplay", typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkLabelCommand = new RoutedUICommand("ToggleLinkLabel", "ToggleLinkLabel", typeof(VHelperCommands));
        public static RoutedUICommand ToggleConnectorLabelCommand = new RoutedUICommand("ToggleConnectorLabel", "ToggleConnectorLabel", typeof(VHelperCommands));
        public static RoutedUICommand ToggleShowWebMapCommand = new RoutedUICommand("ToggleShowWebMap", "ToggleShowWebMap", typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkLabelModeCommand = new RoutedUICommand("ToggleLinkLabelMode", "ToggleLinkLabelMode", typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkColorCommand = new RoutedUICommand("ToggleLinkColor", "ToggleLinkColor", typeof(VHelperCommands));
        /// <summary>
        /// Command bindings match on the command object itself, so code that binds or invokes these
        /// commands must use these same field instances. If a new object is assigned to a field
        /// after bindings exist, those bindings still point at the old object.
        /// </summary>
        public static RoutedUICommand ShowAllNetworkCommand = new RoutedUICommand("ShowAllNetwork", "ShowAllNetwork", typeof(VHelperCommands));
        public static RoutedUICommand CalculateVolumeCommand = new RoutedUICommand("CalculateVolume", "CalculateVolume", typeof(VHelperCommands));
        public static RoutedUICommand CalculateVolumebySegmentCommand = new RoutedUICommand("CalculateVolumebySegment", "CalculateVolumebySegment", typeof(VHelperCommands));
        public static RoutedUICommand CheckErrorCommand = new RoutedUICommand("CheckError", "CheckError", typeof(VHelperCommands));
        public static RoutedUICommand CalculateSpeedCommand = new RoutedUICommand("CalculateSpeed", "CalculateSpeed", typeof(VHelperCommands));
        public static RoutedUICommand ShowBandwidthCommand = new RoutedUICommand("ShowBandwidth", "ShowBandwidth", typeof(VHelperCommands));
        public static RoutedUICommand ToggleCorridorODZonesInMapCommand = new RoutedUICommand("ToggleCorridorODZonesInMap", "ToggleCorridorODZonesInMap", typeof(VHelperCommands));
        /// <summary>
        /// A routed command carries only its text, name and owner and holds no per-window state, so
        /// one instance can serve several windows. Executing it raises routed events from the
        /// command target, and whichever binding is found handles it.
        /// </summary>
        public static RoutedUICommand DowngradeAsCommand = new RoutedUICommand("DowngradeAs", "DowngradeAs", typeof(VHelperCommands));
        public static RoutedUICommand CompareCommand = new RoutedUICommand("Compare", "Compare", typeof(VHelperCommands));
        public static RoutedUICommand ExportImageCommand = new RoutedUICommand("ExportImage", "ExportImage", typeof(VHelperCommands));
        public static RoutedUICommand ExportGeoJSONCommand = new RoutedUICommand("ExportGeoJSON", "ExportGeoJSON", typeof(VHelperCommands));
        public static RoutedUICommand OpenWorkDirectoryCommand = new RoutedUICommand("OpenWorkDirectory", "OpenWorkDirectory", typeof(VHelperCommands));
        public static RoutedUICommand ShowTimeSpaceDiagramCommand = new RoutedUICommand("ShowTimeSpaceDiagram", "ShowTimeSpaceDiagram", typeof(VHelperCommands));
        public static RoutedUICommand ClearSavedTimeCommand = new RoutedUICommand("ClearSavedTime", "ClearSavedTime", typeof(VHelperCommands));
        public static RoutedUICommand CheckUpdateCommand = new RoutedUICommand("CheckUpdate", "CheckUpdate", typeof(VHelperCommands));
        public static RoutedUICommand ShowStatsCommand = new RoutedUICommand("ShowStats", "ShowStats", typeof(VHelperCommands));
        /// <summary>
        /// From here to the end of the class, every command is a Clear…Drawing command, one for
        /// each kind of drawing. What each one clears is decided by the handler bound to it.
        /// </summary>
        public static RoutedUICommand ClearAnalysisDrawingsCommand = new RoutedUICommand("ClearAnalysisDrawings", "ClearAnalysisDrawings", typeof(VHelperCommands));
        public static RoutedUICommand ClearShortestPathDrawingCommand = new RoutedUICommand("ClearShortestPathDrawing", "ClearShortestPathDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearLaneChangeDrawingCommand = new RoutedUICommand("ClearLaneChangeDrawing", "ClearLaneChangeDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearVolumeBandwidthDrawingCommand = new RoutedUICommand("ClearVolumeBandwidthDrawing", "ClearVolumeBandwidthDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearQueueZonesDrawingCommand = new RoutedUICommand("ClearQueueZonesDrawing", "ClearQueueZonesDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearODMEDifferenceDrawingCommand = new RoutedUICommand("ClearODMEDifferenceDrawing", "ClearODMEDifferenceDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearCorridorPathDrawingCommand = new RoutedUICommand("ClearCorridorPathDrawing", "ClearCorridorPathDrawing", typeof(VHelperCommands));
        public static RoutedUICommand ClearRouteReplacementDrawingCommand = new RoutedUICommand("ClearRouteReplacementDrawing", "ClearRouteReplacementDrawing", typeof(VHelperCommands));
    }
}
