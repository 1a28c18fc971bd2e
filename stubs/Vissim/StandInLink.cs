/*
 * Stands in for a link or connector of the simulator's network: its attributes and its lanes,
 * numbered from 1.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInLink : StandInObject, ILink
    {
        private readonly StandInContainer lanes = new StandInContainer();

        public StandInLink(int numLanes)
        {
            for (int lane = 1; lane <= numLanes; lane++)
            {
                lanes.Insert(lane, new StandInObject());
            }
        }

        public ILaneContainer Lanes => lanes;
    }
}
