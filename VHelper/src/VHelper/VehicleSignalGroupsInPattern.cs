/*
 * Settable per-pattern settings for one signal group. The group is linked only by the integer
 * VehicleSignalGroup, not by an object reference. Split, force-off, permissive window and
 * overriding timing values sit alongside lead, coordination and recall flags, and all default to 0
 * or false.
 */
namespace VHelper
{
    public class VehicleSignalGroupsInPattern
    {
        public VehicleSignalGroupsInPattern()
        {
        }

        public bool Coordinated { get; set; }

        public int ForceOff { get; set; }

        public bool InhibitMaxGreen { get; set; }

        public bool Lead { get; set; }

        public bool MaxRecall { get; set; }

        public bool MinRecall { get; set; }

        public int OverridingMaxGreen { get; set; }

        public int OverridingMinGreen { get; set; }

        public int OverridingVehExtension { get; set; }

        public int PermissivePeriodEnd { get; set; }

        public int PermissivePeriodStart { get; set; }

        public int Split { get; set; }

        public bool UseMaxGreen2 { get; set; }

        public bool UseMaxGreen3 { get; set; }

        public int VehicleSignalGroup { get; set; }
    }
}  // namespace VHelper
