/*
 * Transit signal-group values that TransitSignalGroupGrid2 shows as columns and that the controller
 * loaders do not fill: they stand empty until a loader sets them.
 */
namespace VHelper
{
    public partial class RBCTransitSG
    {
        public int SignalControllerID { get; set; }
        public int SignalGroupID { get; set; }
        public string ControllerFilePath { get; set; }
        public bool AutoGenerate { get; set; }
        public double MaxCallDuration { get; set; }
        public double ServiceTime { get; set; }
        public double ClearTime { get; set; }
        public double CanterlineStart { get; set; }
        public double CanterlineMid { get; set; }
        public int BerthAssignmentStart { get; set; }
        public int BerthAssignmentMid { get; set; }
        public int LinkID { get; set; }
        public int BerthID { get; set; }
    }
}
