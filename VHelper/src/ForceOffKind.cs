/*
 * How a timing pattern's explicit force-offs (and permissives) are placed, read as a byte from the
 * controller data: as stored (0) or shifted.
 */
public enum ForceOffKind : byte
{
    Default,
    Shifted
}
