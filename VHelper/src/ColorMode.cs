/*
 * How conflict markers are coloured: by time to collision (Default) or by conflict type (the
 * ConflictColorType setting's other value; DisplaySettings calls it Custom).
 */
public enum ColorMode
{
    Default,
    ConflictType,
    Custom = ConflictType
}
