/*
 * Pairs a DataTable with a row count that is set on its own; the count isn't derived from or
 * checked against the table's rows.
 */
using System.Diagnostics;
using System.Data;

internal sealed class TableResult
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataTable table;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long rowCount;
    internal DataTable Table() => table;

    internal void SetTable(DataTable value)
    {
        table = value;
    }
    internal long RowCount() => rowCount;

    internal void SetRowCount(long value)
    {
        rowCount = value;
    }
}
