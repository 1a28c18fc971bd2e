/*
 * Stands in for the simulator's graphics (Vissim.Graphics): its one network window.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInGraphics : IGraphics
    {
        public INetworkWindow CurrentNetworkWindow { get; } = new StandInNetworkWindow();
    }
}
