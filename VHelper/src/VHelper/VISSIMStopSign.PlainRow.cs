/*
 * Holds one stop sign's editable values and derives display text from them: the lane as link ID
 * and lane number joined by a resource separator, and the signal group as controller and group
 * IDs, empty when no controller is set.
 */
using System.Globalization;

namespace VHelper
{
    public class VISSIMStopSign
    {
        public string Name { get; set; } = string.Empty;
        public int LaneID { get; set; } = 1;

        public long ID { get; set; }
        public long LinkID { get; set; }
        public double Distance { get; set; }
        public long SignalControllerID { get; set; }
        public long SignalGroupID { get; set; }
        public bool UsesDwellTimeDistributions { get; set; }

        public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752228610) + LaneID.ToString(CultureInfo.CurrentCulture);
        public string SignalGroupDisplay => SignalControllerID == 0 ? string.Empty
            : SignalControllerID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752228610) + SignalGroupID.ToString(CultureInfo.CurrentCulture);
        public string SignalGroupKey
        {
            get { return SignalGroupDisplay; }
            // Assignments are ignored, so the key always follows SignalGroupDisplay.
            set { }
        }
        /// <summary>
        /// True whenever any nonzero controller ID is set.
        /// </summary>
        public bool OnlyOnRed => SignalControllerID != 0;

        public VISSIMStopSign CloneForEdit()
        {
            // All members are value types or strings, so this shallow copy shares no mutable state
            // with the original.
            return (VISSIMStopSign)MemberwiseClone();
        }
    }
}
