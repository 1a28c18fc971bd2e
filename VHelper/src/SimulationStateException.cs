/*
 * Exception raised for an invalid simulation state; handlers that catch InvalidOperationException
 * also catch it.
 */
using System;

internal sealed class SimulationStateException : InvalidOperationException
{
    public SimulationStateException(string message) : base(message)
    {
    }
}
