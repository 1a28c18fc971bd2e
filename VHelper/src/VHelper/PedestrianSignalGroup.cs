/*
 * A pedestrian signal group of a ring-barrier controller file: its ID, the vehicle group it runs
 * with (Parent), walk and flashing-don't-walk times in tenths of a second, and pedestrian recall.
 */
namespace VHelper
{
    public class PedestrianSignalGroup
    {
        public PedestrianSignalGroup()
        {
        }

        public int FlashingDontWalk { get; set; }

        public int ID { get; set; }

        public int Parent { get; set; }

        public bool PedRecall { get; set; }

        public int Walk { get; set; }
    }
}  // namespace VHelper
