/*
 * The start and end rule of a timing pattern (PatternSettings.StartRule/EndRule), read as a byte from the saved data.
 */
public enum LayerKind
{
}
