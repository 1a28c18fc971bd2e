/*
 * Holds one project's settings as a plain data object. These cover simulation time windows,
 * path-building values, drawing sizes and font sizes, input and output file paths, node filtering
 * options and map view position. Every value is a public read/write property with an initializer,
 * so a new instance starts from these defaults and the class keeps the public parameterless
 * constructor that XmlSerializer needs. When XML is deserialized, properties missing from the file
 * keep their initial values, so files saved with fewer elements still load. Only IsDirty is left
 * out of the XML.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
namespace VHelper
{
    public class VISSIMFile
    {
        /// <summary>
        /// XmlIgnore keeps this unsaved-changes flag out of the saved file, so a freshly loaded
        /// object reports false. Nothing in this class sets it, so changing a property here does
        /// not mark the object dirty by itself.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty { get; set; } = false;
        public int StartTime { get; set; } = 0;               //Start time in vehicle record
        public int EndTime { get; set; } = 3600;                  //End time in vehicle record
        public int RoutingStartTime { get; set; } = 0;
        public int PartialRoutingStartTime { get; set; } = 0;
        public int ParkingRoutingStartTime { get; set; } = 0;
        public int LinkEvalStartTime { get; set; } = 0;
        public int NodeEvalStartTime { get; set; } = 0;
        public int TTStartTime { get; set; } = 0;
        public int DataCollectionStartTime { get; set; } = 0;
        public int QueueCounterEvalStartTime { get; set; } = 0;
        public int VehicleRecordStartTime { get; set; } = 0;      //Start time in path file
        /// <summary>
        /// This pair (0 to 900 by default) is independent of StartTime and EndTime (0 to 3600). No
        /// check keeps any start value below its end.
        /// </summary>
        public int VehicleRecordEndTime { get; set; } = 900;
        public int PathBuild1 { get; set; } = 70;
        public int PathBuild2 { get; set; } = 85;
        public int PathBuildIncrease1 { get; set; } = 300;      //Time period in freeway path file, from which path is changed
        public int PathBuildIncrease2 { get; set; } = 310;
        public int RoutingStartDistance { get; set; } = 5;
        /// <summary>
        /// Stored exactly as given, like every numeric setting here, with no range validation.
        /// </summary>
        public int RoutingEndDistance { get; set; } = -1;

        //For sonet display
        public int LayoutLaneWidth { get; set; } = 15;
        public int LayoutWidth { get; set; } = 1200;
        public bool FreewayNonProportional { get; set; } = false;
        public int LayoutTravelTimeWidth { get; set; } = 1200;

        //For node layout
        public int NodeLayoutWidth { get; set; } = 1200;
        public int LayoutCellWidth { get; set; } = 50;
        public int NodeHorizontalGapStartRow { get; set; } = 0;
        public int NodeVerticalGapStartColumn { get; set; } = 0;

        //For signal controller
        public int SCExitSignFontSize { get; set; } = 25;
        public int SCSpeedFontSize { get; set; } = 18;
        public int SCLabelTimeFontSize { get; set; } = 14;
        public int SCLabelRampFontSize { get; set; } = 18;
        public int SCColorRectWidth { get; set; } = 30;
        public int SCColorRectHeight { get; set; } = 30;
        public int SCColorLegendFontSize { get; set; } = 20;

        //Display
        public bool ExcludeTT { get; set; } = false;
        /// <summary>
        /// Hour and minute are kept as text such as "0" and are not parsed in this class.
        /// </summary>
        public string LabelSCStartHour { get; set; } = "0";
        public string LabelSCStartMinute { get; set; } = "0";
        /// <summary>
        /// Three comma-separated values held in one string, default "0,0,0", rather than as
        /// separate numbers.
        /// </summary>
        public string SegmentLayout { get; set; } = "0,0,0";
        /// <summary>
        /// Maps a long key to a WPF Color. It starts empty rather than null, so entries can be
        /// added without a null check.
        /// </summary>
        public SerializableDictionary<long, Color> ProjectColors { get; set; } = new SerializableDictionary<long, Color>();
        /// <summary>
        /// Both label lists hold long IDs. Nothing here stops an ID from appearing twice or in both
        /// lists.
        /// </summary>
        public List<long> ProjectLinksHiddenLabel { get; set; } = new List<long>();
        public List<long> ProjectLinksShownLabel { get; set; } = new List<long>();

        /// <summary>
        /// Empty by default, so a file saved without these elements loads with empty version
        /// strings.
        /// </summary>
        public string VHelperVersion { get; set; } = string.Empty;
        public string VISSIMVersion { get; set; } = string.Empty;

        public bool UseNodesFromMatrix { get; set; } = false;
        public bool NodeIgnorePedLink { get; set; } = true;
        public bool NodeIgnore0 { get; set; } = true;
        /// <summary>
        /// These node filter settings are single strings, empty by default, and are not split or
        /// parsed here.
        /// </summary>
        public string NodeIgnoreLinkBehavior { get; set; } = string.Empty;
        public string NodeIgnoreLinkDisplay { get; set; } = string.Empty;
        public string NodeIgnoreLinks { get; set; } = string.Empty;
        public string NodeMatrix { get; set; } = string.Empty;              //Saved label dist matrix

        public string FreewayPath { get; set; } = string.Empty;
        public string VehicleRecordPath1 { get; set; } = string.Empty;
        public string VehicleRecordPath2 { get; set; } = string.Empty;
        public string DCMFile { get; set; } = string.Empty;
        public string LinkEvalFile { get; set; } = string.Empty;
        public string NodeFile { get; set; } = string.Empty;
        public string QueueCounterFile { get; set; } = string.Empty;
        public string SignalChangeFile { get; set; } = string.Empty;
        public string TravelTimeFile { get; set; } = string.Empty;
        public string VehicleRecordFile { get; set; } = string.Empty;

        public string FreewayPathExcludeDCM { get; set; } = string.Empty;
        public string FreewayPathExcludeTT { get; set; } = string.Empty;
        public string FreewayPathExcludeTP { get; set; } = string.Empty;
        public string NodeOverrideTurns { get; set; } = string.Empty;
        public string SelectedNodestoDraw { get; set; } = string.Empty;
        public string VolumeVehicleType { get; set; } = string.Empty;
        public string OutputLayoutPath { get; set; } = string.Empty;
        public string CopyResultPath { get; set; } = string.Empty;
        /// <summary>
        /// Both flags have fixed defaults, false and true, and apply as booleans with no dependency
        /// on CopyResultPath being set.
        /// </summary>
        public bool KeepOnlyAVGRow { get; set; } = false;                   //For copying result
        public bool RemoveRunResults { get; set; } = true;                  //For copying result

        public string LoadFavorLinkType { get; set; } = "0";
        /// <summary>
        /// Starts at 1, unlike most numeric defaults here, which start at 0.
        /// </summary>
        public long BuildRoutingStartID { get; set; } = 1;

        //For Above
        public double CenterLat { get; set; } = 0;
        public double CenterLng { get; set; } = 0;
        public double ZoomLevel { get; set; } = 1;
        public bool AllowThroughCentroid { get; set; } = false;

        /// <summary>
        /// Int-to-int map that starts empty, like ProjectColors, so it is never null after
        /// construction.
        /// </summary>
        public SerializableDictionary<int, int> BehaviorCap { get; set; } = new SerializableDictionary<int, int>();
    }
}
