/*
 * The placemark side of a link record: the name and description read from a KML placemark and
 * the latitude and longitude of its point. CountDataParser pairs count files with placemarks by
 * these values and snaps each placemark's position onto the network.
 */
public sealed partial class LinkRecord2
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string description;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double latitude;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double longitude;

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
        set
        {
            this.description = value;
        }
    }

    public double GetLatitude()
    {
        return this.latitude;
    }

    public void SetLatitude(double value)
    {
        this.latitude = value;
    }

    public double GetLongitude()
    {
        return this.longitude;
    }

    public void SetLongitude(double value)
    {
        this.longitude = value;
    }
}
