/*
 * Declares the application's routed UI commands for map display, analysis, comparison, export,
 * project and update actions, and clearing drawing layers. Each command carries only a display
 * text, a name and an owner type. What it does depends on the CommandBinding that WPF routing
 * finds for it, searching from the focused element up the tree. Menus, buttons and input bindings
 * refer to these static fields, so the fields serve as shared command identities across the UI.
 */
using System.Media;
using System.Windows;
using System.Windows.Input;
using VISSIMLIB;
using Image = System.Windows.Controls.Image;

namespace VHelper
{
    /// <summary>
    /// Every command names this class as its owner, and its name comes from nameof, so renaming a
    /// field also renames its command.
    /// </summary>
    public static class VHelperCommands
    {
        /// <summary>
        /// The first argument is the text that a menu item or button shows when it uses the command
        /// without its own header. No key gestures are attached here, so any shortcut has to come
        /// from an input binding.
        /// </summary>
        public static RoutedUICommand ToggleLinkDisplayCommand = new RoutedUICommand("Toggle link display", nameof(ToggleLinkDisplayCommand), typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkLabelCommand = new RoutedUICommand("Toggle link label", nameof(ToggleLinkLabelCommand), typeof(VHelperCommands));
        public static RoutedUICommand ToggleConnectorLabelCommand = new RoutedUICommand("Toggle connector label", nameof(ToggleConnectorLabelCommand), typeof(VHelperCommands));
        /// <summary>
        /// A routed command keeps no on/off state of its own, so the current state of each toggle
        /// has to be tracked outside this class.
        /// </summary>
        public static RoutedUICommand ToggleShowWebMapCommand = new RoutedUICommand("Toggle web map background", nameof(ToggleShowWebMapCommand), typeof(VHelperCommands));
        public static RoutedUICommand MeasureDistanceCommand = new RoutedUICommand("Measure distance", nameof(MeasureDistanceCommand), typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkLabelModeCommand = new RoutedUICommand("Toggle link label mode", nameof(ToggleLinkLabelModeCommand), typeof(VHelperCommands));
        public static RoutedUICommand ToggleLinkColorCommand = new RoutedUICommand("Toggle link color", nameof(ToggleLinkColorCommand), typeof(VHelperCommands));
        public static RoutedUICommand ShowAllNetworkCommand = new RoutedUICommand("Show all network", nameof(ShowAllNetworkCommand), typeof(VHelperCommands));
        public static RoutedUICommand ZoomToAreaCommand = new RoutedUICommand("Zoom to area", nameof(ZoomToAreaCommand), typeof(VHelperCommands));
        /// <summary>
        /// The whole-link and by-segment volume calculations are separate commands, so each can be
        /// bound and enabled on its own.
        /// </summary>
        public static RoutedUICommand CalculateVolumeCommand = new RoutedUICommand("Calculate volume", nameof(CalculateVolumeCommand), typeof(VHelperCommands));
        public static RoutedUICommand CalculateVolumebySegmentCommand = new RoutedUICommand("Calculate Volume by Segment", nameof(CalculateVolumebySegmentCommand), typeof(VHelperCommands));
        public static RoutedUICommand CheckErrorCommand = new RoutedUICommand("Check error", nameof(CheckErrorCommand), typeof(VHelperCommands));
        public static RoutedUICommand CalculateSpeedCommand = new RoutedUICommand("Calculate speed", nameof(CalculateSpeedCommand), typeof(VHelperCommands));
        public static RoutedUICommand ShowBandwidthCommand = new RoutedUICommand("Show bandwidth", nameof(ShowBandwidthCommand), typeof(VHelperCommands));
        public static RoutedUICommand ToggleCorridorODZonesInMapCommand = new RoutedUICommand("Toggle corridor OD zones", nameof(ToggleCorridorODZonesInMapCommand), typeof(VHelperCommands));
        public static RoutedUICommand CompareCommand = new RoutedUICommand("Compare", nameof(CompareCommand), typeof(VHelperCommands));
        /// <summary>
        /// For these two, users see "snapshot" in the text while code and XAML use the field names
        /// mentioning export image.
        /// </summary>
        public static RoutedUICommand ExportImageCommand = new RoutedUICommand("Take Snapshot", nameof(ExportImageCommand), typeof(VHelperCommands));
        public static RoutedUICommand ExportWholeNetworkImageCommand = new RoutedUICommand("Take Whole Network Snapshot", nameof(ExportWholeNetworkImageCommand), typeof(VHelperCommands));
        public static RoutedUICommand ExportGeoJSONCommand = new RoutedUICommand("Save GeoJSON export", nameof(ExportGeoJSONCommand), typeof(VHelperCommands));
        public static RoutedUICommand OpenWorkDirectoryCommand = new RoutedUICommand("Open the project folder", nameof(OpenWorkDirectoryCommand), typeof(VHelperCommands));
        public static RoutedUICommand ShowTimeSpaceDiagramCommand = new RoutedUICommand("Show time-space diagram", nameof(ShowTimeSpaceDiagramCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearSavedTimeCommand = new RoutedUICommand("Clear saved time", nameof(ClearSavedTimeCommand), typeof(VHelperCommands));
        /// <summary>
        /// Despite its text naming three tools, this command only identifies the action, like the
        /// others.
        /// </summary>
        public static RoutedUICommand CheckUpdateCommand = new RoutedUICommand("Check for V-Helper / VISSIM11Reader / SynchroFileWriter updates", nameof(CheckUpdateCommand), typeof(VHelperCommands));
        public static RoutedUICommand ShowStatsCommand = new RoutedUICommand("Show micro-simulation statistics", nameof(ShowStatsCommand), typeof(VHelperCommands));
        /// <summary>
        /// This command clears the analysis layers together, while each command that follows
        /// targets a single layer. Because they are distinct commands, each can be enabled or
        /// disabled on its own through its CanExecute handler.
        /// </summary>
        public static RoutedUICommand ClearAnalysisDrawingsCommand = new RoutedUICommand("Clear analysis drawing layers", nameof(ClearAnalysisDrawingsCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearShortestPathDrawingCommand = new RoutedUICommand("Clear shortest path drawing", nameof(ClearShortestPathDrawingCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearLaneChangeDrawingCommand = new RoutedUICommand("Clear lane-change drawing", nameof(ClearLaneChangeDrawingCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearVolumeBandwidthDrawingCommand = new RoutedUICommand("Clear volume/bandwidth drawing", nameof(ClearVolumeBandwidthDrawingCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearQueueZonesDrawingCommand = new RoutedUICommand("Clear queue-zones drawing", nameof(ClearQueueZonesDrawingCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearODMEDifferenceDrawingCommand = new RoutedUICommand("Clear OD/ME-difference drawing", nameof(ClearODMEDifferenceDrawingCommand), typeof(VHelperCommands));
        public static RoutedUICommand ClearCorridorPathDrawingCommand = new RoutedUICommand("Clear corridor path drawing", nameof(ClearCorridorPathDrawingCommand), typeof(VHelperCommands));
        /// <summary>
        /// Last of the per-layer clear commands; a new layer that needs its own clear action takes
        /// another field of the same form.
        /// </summary>
        public static RoutedUICommand ClearRouteReplacementDrawingCommand = new RoutedUICommand("Clear route-replacement drawing", nameof(ClearRouteReplacementDrawingCommand), typeof(VHelperCommands));
    }
}
