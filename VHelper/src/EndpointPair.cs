/*
 * Holds an origin network element together with its upstream and downstream location distances,
 * read back through accessors.
 */
using System;

public sealed class EndpointPair
{
    private readonly NetworkElement origin;
    private readonly LocationDistance upstream;
    private readonly LocationDistance downstream;

    internal EndpointPair( NetworkElement origin, LocationDistance upstream, LocationDistance downstream )
    {
        // The origin must not be null; the two distances are stored as given.
        this.origin = origin ?? throw new ArgumentNullException( nameof( origin ) );
        this.upstream = upstream;
        this.downstream = downstream;
    }

    public NetworkElement GetOrigin()
    {
        return origin;
    }

    internal LocationDistance GetUpstream()
    {
        return upstream;
    }

    internal LocationDistance GetDownstream()
    {
        return downstream;
    }
}
