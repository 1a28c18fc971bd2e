/*
 * Small helpers that turn split text fields into imported node records and validated numbers.
 */
using System.Globalization;

internal static partial class ParseHelpers
{
    private static NodeRecord CreateRecord(long identifier, string label, string code)
    {
        // Records created here are always marked MatchKind.Imported.
        return new NodeRecord { source = MatchKind.Imported, Identifier = identifier, Label = label, Code = code };
    }

    private static string GetField(string[] fields, int index)
    {
        // A null array, a negative index or an index past the end gives an empty string, so
        // callers never receive null.
        if (fields == null || index < 0 || index >= fields.Length)
            return string.Empty;

        return fields[index] ?? string.Empty;
    }

    private static bool TryParseFloat(string text, out float value)
    {
        // A successful parse is still rejected when it yields NaN or an infinity, so the text
        // "NaN" returns false.
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
               && !float.IsNaN(value)
               && !float.IsInfinity(value);
    }
}
