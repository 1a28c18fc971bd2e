/*
 * The arrangement strategy of a timing pattern (PatternSettings.Strategy), read as a byte from the saved data.
 */
public enum ArrangeKind
{
    Fixed
}
