/*
 * Outcome of comparing two texts line by line (LineDiffer.Compare): one row per compared line
 * pair, in order, and the counts of same, different and missing lines.
 */
using System.Collections.Generic;

public sealed class CompareResult
{
    private readonly List<ValidationResult> rows;

    public CompareResult(List<ValidationResult> rows, CounterSet summary)
    {
        this.rows = rows;
        Summary = summary;
    }

    public List<ValidationResult> GetRows()
    {
        return rows;
    }

    public CounterSet Summary { get; }
}
