/*
 * Stands in for the simulator's network window: keeps its attributes (QuickMode …); nothing is
 * drawn, so zooming changes nothing.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInNetworkWindow : StandInObject, INetworkWindow
    {
        public void ZoomTo(double X1, double Y1, double X2, double Y2)
        {
        }
    }
}
