/*
 * The working-period state TryApplyVehicleInputs shares with its filters: the period start and
 * end (start + 3600 s), the network and the ODME result it writes vehicle inputs from. mrj tells
 * whether a time interval, or a vehicle input's start, lies in the period.
 */
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow
    {
        private sealed class InputContext
        {
            public int mre;

            public long mrf;

            public VISSIMNetwork mrg;

            public CorridorODMEResultRecord mrh;

            internal bool mrj(int interval)
            {
                return interval >= mre && interval < mrf;
            }

            internal bool mrj(VehicleInput input)
            {
                return input != null && input.StartTime >= mre && input.StartTime < mrf;
            }
        }
    }
}
