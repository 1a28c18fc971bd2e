/*
 * An exception type that always carries a message and a wrapped inner exception.
 */
using System;

internal sealed class HelperException : Exception
{
    public HelperException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
