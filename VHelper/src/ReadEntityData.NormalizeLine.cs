/*
 * The part of LineDiffer that can't build yet (moved unchanged from ReadEntityData.cs): the
 * numeric-format key of a line, whose match evaluator NumberContext.NormalizeMatch exists nowhere
 * (it reads the groups of the hidden LineValueRegex).
 */
using System;

public static partial class LineDiffer
{
    static partial void NormalizeNumericKey(string line, decimal tolerance, ref string key)
    {
        key = LineDiffer.NormalizeLine(line, tolerance);
    }

    private static string NormalizeLine(string line, decimal tolerance)
    {
        LineDiffer.NumberContext context = new LineDiffer.NumberContext();
        context.precision = tolerance;
        context.hasFormat = (line.IndexOf(StringTable.Lookup(114545529), StringComparison.Ordinal) >= 0 || line.IndexOf(StringTable.Lookup(114545503), StringComparison.Ordinal) >= 0);
        return LineDiffer.LineValueRegex.Replace(line, new System.Text.RegularExpressions.MatchEvaluator(context.NormalizeMatch));
    }

    private sealed partial class NumberContext
    {
        public bool hasFormat;
        public decimal precision;
    }
}
