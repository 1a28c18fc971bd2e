/*
 * The timings of one volume calculation, in simulation seconds: the working-period start, the
 * input end, the routing start, the partial-routing start and the parking-routing start. Each is
 * set and read through its paired Get and Set methods.
 */
public sealed class TimePeriod
{
    private int workingStart;
    private int inputEnd;
    private int routingStart;
    private int partialRoutingStart;
    private int parkingRoutingStart;

    internal int GetWorkingStart()
    {
        return workingStart;
    }

    internal void SetWorkingStart(int value)
    {
        workingStart = value;
    }

    internal int GetInputEnd()
    {
        return inputEnd;
    }

    internal void SetInputEnd(int value)
    {
        inputEnd = value;
    }

    internal int GetRoutingStart()
    {
        return routingStart;
    }

    internal void SetRoutingStart(int value)
    {
        routingStart = value;
    }

    internal int GetPartialRoutingStart()
    {
        return partialRoutingStart;
    }

    internal void SetPartialRoutingStart(int value)
    {
        partialRoutingStart = value;
    }

    internal int GetParkingRoutingStart()
    {
        return parkingRoutingStart;
    }

    internal void SetParkingRoutingStart(int value)
    {
        parkingRoutingStart = value;
    }
}
