/*
 * The kind of a timing pattern (PatternSettings.Kind), read as two packed bits from the saved data.
 */
public enum ShapeKind
{
    Base,
    Standard
}
