/*
 * The direction setting of a timing pattern (PatternSettings.Direction), read as a byte from the saved data.
 */
public enum PolarityKind
{
}
