/*
 * The alternate pattern a legacy timing pattern names (PatternSettings.AltPattern1/AltPattern2),
 * read as one byte per pattern from block 141 of the saved data.
 */
public enum AltPatternDefinition : byte
{
}
