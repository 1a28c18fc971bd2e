/*
 * A copy of a vehicle input, which the corridor demand applier splits an interval with (its on/off
 * flag stands in VehicleInput.Enabled.cs).
 */
public sealed partial class VehicleInput
{
    /// <summary>
    /// A member-wise copy: the copy shares the network reference and takes every value as it
    /// stands, so the caller can change its key and times without touching the original.
    /// </summary>
    public VehicleInput CloneInput() => (VehicleInput)MemberwiseClone();
}
