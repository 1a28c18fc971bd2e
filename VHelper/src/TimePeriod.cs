/*
 * The timings of one volume calculation, in simulation seconds: the working-period start (cdb),
 * the input end (cdc), the routing start (cdd), the partial-routing start (cde) and the
 * parking-routing start (cdf). Each is set and read through its paired methods.
 */
public sealed class TimePeriod
{
    private int workingStart;
    private int inputEnd;
    private int routingStart;
    private int partialRoutingStart;
    private int parkingRoutingStart;

    internal int cdb()
    {
        return workingStart;
    }

    internal void cdb(int value)
    {
        workingStart = value;
    }

    internal int cdc()
    {
        return inputEnd;
    }

    internal void cdc(int value)
    {
        inputEnd = value;
    }

    internal int cdd()
    {
        return routingStart;
    }

    internal void cdd(int value)
    {
        routingStart = value;
    }

    internal int cde()
    {
        return partialRoutingStart;
    }

    internal void cde(int value)
    {
        partialRoutingStart = value;
    }

    internal int cdf()
    {
        return parkingRoutingStart;
    }

    internal void cdf(int value)
    {
        parkingRoutingStart = value;
    }
}
