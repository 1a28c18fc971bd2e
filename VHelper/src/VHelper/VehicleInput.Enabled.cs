/*
 * Whether a vehicle input is in use: imports and the corridor demand writer make new inputs
 * disabled until they are reviewed. A loaded input is enabled.
 */
public sealed partial class VehicleInput
{
    private bool enabled = true;

    internal void SetEnabled(bool value) => enabled = value;
}
