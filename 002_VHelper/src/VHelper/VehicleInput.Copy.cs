/*
 * What the corridor demand applier asks of a vehicle input besides its properties: whether the
 * input is switched on, and a copy of the input to split an interval with.
 */
public sealed partial class VehicleInput
{
    private bool enabled = true;

    /// <summary>Switches the input on or off; a new input starts switched on.</summary>
    public void SetEnabled(bool value) => enabled = value;

    /// <summary>
    /// A member-wise copy: the copy shares the network reference and takes every value as it
    /// stands, so the caller can change its key and times without touching the original.
    /// </summary>
    public VehicleInput CloneInput() => (VehicleInput)MemberwiseClone();
}
