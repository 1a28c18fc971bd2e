/*
 * A timing pattern's max-green mode, read as a 16-bit word from the controller data (values 0 to 3
 * are valid; the reader turns any other into Max1).
 */
public enum MaxGreenKind
{
    FIXED,
    Max1
}
