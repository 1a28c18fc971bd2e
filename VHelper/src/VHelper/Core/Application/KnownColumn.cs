/*
 * Column keys of the phase export (PhaseGrid): one key a column, written out by name.
 */
namespace VHelper.Core.Application
{
    public enum KnownColumn
    {
        Anlage,
        Phasennummer,
        MinimumRed,
        MinGreen,
        Gelb,
        Afcrlz,
        Max1,
        Max2,
        MaxAddOnTime,
        MaxSwitchOffTime,
        Stagger,
        VehicleExtension,
        MaxPayment,
        Vehicle,
        Bicycle
    }
}
