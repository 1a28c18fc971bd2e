/*
 * Byte-backed ramp labels; the zero default is Right_Off, not None.
 */
namespace VHelper
{
    public enum RampType : byte
    {
        Right_Off,
        Right_On,
        Left_Off,
        Left_On,
        None,
    }
}  // namespace VHelper
