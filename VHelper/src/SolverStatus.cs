/*
 * Records the state of one solve attempt against a spreadsheet source: whether it succeeded, which
 * attempt out of the maximum this was, a message, and any exception. Getters are public and the
 * setters of the same name are internal, so only code in this assembly updates it.
 */
using System;

internal sealed class SolverStatus {
    private SpreadsheetSource source;
    private bool succeeded;
    private int attempt;
    private int maxAttempts;
    private string message;
    private Exception error;

    /// <summary>
    /// Leaves every field at its default: no source, no error, not succeeded, zero attempts.
    /// </summary>
    public SolverStatus() {
    }

    public SpreadsheetSource Source {
        get { return source; }
        internal set { source = value; }
    }

    public bool Succeeded() {
        return succeeded;
    }

    internal void Succeeded(bool value) {
        succeeded = value;
    }

    public int Attempt() {
        return attempt;
    }

    internal void Attempt(int value) {
        attempt = value;
    }

    public int MaxAttempts() {
        return maxAttempts;
    }

    internal void MaxAttempts(int value) {
        maxAttempts = value;
    }

    public string Message() {
        return message;
    }

    internal void Message(string value) {
        message = value;
    }

    public Exception Error() {
        return error;
    }

    internal void Error(Exception value) {
        error = value;
    }
}
