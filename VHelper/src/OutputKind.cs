/*
 * The output source of a timing pattern (PatternSettings.Source), read as two packed bits from the saved data.
 */
public enum OutputKind
{
}
