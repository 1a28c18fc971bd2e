/*
 * Stop sign placed at a distance on one lane of a link and optionally tied to a signal group. Its
 * explicit interface members present Distance as Position, so shared editing code can handle it
 * like the other placed items.
 */
using System.Globalization;

namespace VHelper
{
    public class VISSIMStopSign : INumberedItem, ILaneReference, ILinkPosition
    {
        public string Name { get; set; } = string.Empty;
        public int LaneID { get; set; } = 1;

        public long ID { get; set; }
        public long LinkID { get; set; }
        public double Distance { get; set; }

        public long SignalControllerID { get; set; }
        public long SignalGroupID { get; set; }

        public bool UsesDwellTimeDistributions { get; set; }

        public string LaneDisplay =>
            LinkID.ToString(CultureInfo.CurrentCulture) + " " + LaneID.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Empty when SignalControllerID is 0, otherwise the controller and group numbers separated
        /// by a space.
        /// </summary>
        public string SignalGroupDisplay =>
            SignalControllerID == 0 ? string.Empty :
            SignalControllerID.ToString(CultureInfo.CurrentCulture) + " " + SignalGroupID.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// The setter discards every value, so the key always mirrors SignalGroupDisplay.
        /// </summary>
        public string SignalGroupKey
        {
            get => SignalGroupDisplay;
            set { }
        }

        /// <summary>
        /// True exactly when a signal controller is set, and it has no field of its own.
        /// </summary>
        public bool OnlyOnRed => SignalControllerID != 0;

        long INumberedItem.Number => ID;
        string INumberedItem.Name => Name;
        long ILinkPosition.LinkID { get => LinkID; set => LinkID = value; }
        double ILinkPosition.Position { get => Distance; set => Distance = value; }
        int ILaneReference.LaneID { get => LaneID; set => LaneID = value; }

        /// <summary>
        /// All fields are value types or strings, so edits to the copy leave the original
        /// untouched.
        /// </summary>
        public VISSIMStopSign CloneForEdit()
        {
            return (VISSIMStopSign)MemberwiseClone();
        }
    }
}
