/*
 * An InvalidOperationException that also carries the ArterialObservedFlowDefinition it concerns,
 * readable through GetDefinition.
 */
using System;
using VHelper;

internal sealed class ArterialFlowException : InvalidOperationException
{
    internal ArterialFlowException(ArterialObservedFlowDefinition definition, string message) : base(message)
    {
        this.definition = definition;
    }

    internal ArterialObservedFlowDefinition GetDefinition()
    {
        return this.definition;
    }

    private readonly ArterialObservedFlowDefinition definition;
}
