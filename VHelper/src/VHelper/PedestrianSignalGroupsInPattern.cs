/*
 * A pedestrian signal group's settings within one timing pattern: which group it is and whether
 * pedestrians are recalled. SignalGroupID is the group number under the name the controller view
 * reads it by.
 */
namespace VHelper
{
    public class PedestrianSignalGroupsInPattern
    {
        public PedestrianSignalGroupsInPattern()
        {
        }

        public int PedestrianSignalGroup { get; set; }

        public bool PedRecall { get; set; }

        public int SignalGroupID => PedestrianSignalGroup;
    }
}
