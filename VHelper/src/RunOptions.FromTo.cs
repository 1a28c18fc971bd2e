/*
 * The first and last number of one record (RouteLink reads them: its MinNumber is the lowest first
 * number of its primary records, its MaxNumber the highest last number). Plain fields behind
 * get methods, like the record's other values (nothing that builds sets them yet).
 */
internal sealed partial class RunOptions {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int fromNumber;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int toNumber;

    internal int GetFromNumber() {
        return this.fromNumber;
    }

    internal int GetToNumber() {
        return this.toNumber;
    }
}
