/*
 * The first and last number of one record (RouteLink reads them: its MinNumber is the lowest first
 * number of its primary records, its MaxNumber the highest last number). Plain fields behind
 * get/set methods, like the record's other values.
 */
internal sealed partial class RunOptions {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int fromNumber;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int toNumber;

    internal int GetFromNumber() {
        return this.fromNumber;
    }

    internal void SetFromNumber(int value) {
        this.fromNumber = value;
    }

    internal int GetToNumber() {
        return this.toNumber;
    }

    internal void SetToNumber(int value) {
        this.toNumber = value;
    }
}
