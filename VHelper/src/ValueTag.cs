/*
 * One note along a freeway corridor chart: the position (mile) it sits at and the text it shows.
 */
internal sealed class ValueTag
{
    private double numericValue;
    private string textValue;

    internal double GetNumericValue() => numericValue;
    internal void SetNumericValue(double value) => numericValue = value;
    internal string GetTextValue() => textValue;
    internal void SetTextValue(string value) => textValue = value;
}
