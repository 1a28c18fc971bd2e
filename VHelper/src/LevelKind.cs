/*
 * The start and end level of a timing pattern (PatternSettings.Start/End), read as a byte from the saved data.
 */
public enum LevelKind
{
    Primary,
    Coordinated
}
