/*
 * One reading of a row of values, some of which may be missing: the row index (a minute, or an
 * interval start) and one value per segment.
 */
internal sealed class OptionalValueSet
{
    private int rowIndex;
    private double?[] values;

    internal int GetRowIndex() => rowIndex;

    internal void SetRowIndex(int value) => rowIndex = value;

    internal double?[] GetValues() => values;

    internal void SetValues(double?[] value) => values = value;
}
