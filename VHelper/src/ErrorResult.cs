/*
 * Carries an operation's outcome code, message, source and optional exception, and joins them into
 * one line of text. Describe combines the message with the exception detail using separators from
 * RuntimeGuard.Lookup. Matches leaves the decision to LabelVisibility on whether the status's
 * label is shown under the given options.
 */
using System;

/// <summary>
/// Result of an operation with a status code, message, source and optional exception.
/// </summary>
internal sealed class ErrorResult
{
    internal readonly ResultCode Status;
    internal readonly string Message;
    internal readonly string Source;
    internal readonly Exception Error;

    internal ErrorResult(ResultCode status, string message, string source, Exception error)
    {
        Status = status;
        Message = message;
        Source = source;
        Error = error;
    }

    internal static readonly ErrorResult Empty = new ErrorResult(default(ResultCode), null, null, null);

    internal static ErrorResult Create(ResultCode status, string message)
    {
        return new ErrorResult(status, message, null, null);
    }

    internal static ErrorResult CreateFromError(string source, Exception error, string message)
    {
        // The status is left at its default value.
        return new ErrorResult(default(ResultCode), message, source, error);
    }

    internal bool Matches(MapDisplayOptions options)
    {
        return options != null && LabelVisibility.IsResultLabelShown(Status, options);
    }

    internal string Describe()
    {
        // Detail exists only when Error is set, and then Source must be non-null; trailing dots
        // are trimmed from the source before the separator. When both Message and Error are null,
        // as in Empty, the result is null.
        string detail = Error == null ? null : Source.TrimEnd('.') + RuntimeGuard.Lookup(1924562068) + Error.Message;
        return Message == null ? detail : detail == null ? Message : Message + RuntimeGuard.Lookup(1924540373) + detail;
    }
}
