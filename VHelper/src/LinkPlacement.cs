/*
 * Holds where something sits on a network link: the link, a point, a position value, a
 * BoundaryDirection and a route segment, each set and read through plain accessors. The read-only
 * properties at the end turn these values into text or IDs for display.
 */
using System.Globalization;
using System.Windows;

public sealed class LinkPlacement
{
    private Link3? _link;
    private Point _location;
    private BoundaryDirection _vehicle;
    private RouteSegment3? _signalControl;

    public Link3? GetLink()
    {
        return _link;
    }

    public void SetLink(Link3? value)
    {
        _link = value;
    }

    public Point GetLocation()
    {
        return _location;
    }

    public void SetLocation(Point value)
    {
        _location = value;
    }

    public double Position { get; set; }

    public BoundaryDirection GetVehicle()
    {
        return _vehicle;
    }

    public void SetVehicle(BoundaryDirection value)
    {
        _vehicle = value;
    }

    public RouteSegment3? GetSignalControl()
    {
        return _signalControl;
    }

    public void SetSignalControl(RouteSegment3? value)
    {
        _signalControl = value;
    }

    /// <summary>
    /// These display properties check for null first, so an unset link or segment gives 0 or an
    /// empty string instead of throwing.
    /// </summary>
    public long LinkID => GetLink() == null ? 0 : GetLink().ID;
    public string LinkName => GetLink() == null ? string.Empty : GetLink().Name;
    public string VehicleDescription => GetVehicle().ToString();
    /// <summary>
    /// Uses the current culture, so the decimal separator follows the user's locale, for example "X
    /// = 1.5, Y = 2" under en-US.
    /// </summary>
    public string LocationText => string.Format(CultureInfo.CurrentCulture, "X = {0}, Y = {1}", GetLocation().X, GetLocation().Y);
    public string SignalControlLabel => GetSignalControl() == null ? string.Empty : GetSignalControl().Display;
}
