/*
 * Describes link endpoints for map display and decides which result labels the map shows.
 * LinkEndpoint holds a link, point, position, direction and node. Its display texts fall back to 0
 * or an empty string when the link or node is missing. LabelVisibility maps each result kind to
 * the display options that switch its labels on.
 */
using System.Globalization;
using System.Windows;
using Views;

public sealed class LinkEndpoint
{
    private LinkGeometry _link;

    private Point _location;

    private double _position;

    private ZoneCrossing _direction;

    private LinkOffset _node;

    public LinkGeometry Link
    {
        get
        {
            return _link;
        }
        set
        {
            _link = value;
        }
    }

    public Point GetLocation()
    {
        return _location;
    }

    public void SetLocation(Point location)
    {
        _location = location;
    }

    public double Position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;
        }
    }

    public ZoneCrossing Direction
    {
        get
        {
            return _direction;
        }
        set
        {
            _direction = value;
        }
    }

    public LinkOffset GetNode()
    {
        return _node;
    }

    public void SetNode(LinkOffset node)
    {
        _node = node;
    }

    /// <summary>
    /// Returns 0 when no link is set.
    /// </summary>
    public long LinkID
    {
        get
        {
            return ((Link == null) ? 0 : Link.ID);
        }
    }

    public string LinkName
    {
        get
        {
            return ((Link != null) ? Link.Name : string.Empty);
        }
    }

    public string DirectionText
    {
        get
        {
            ZoneCrossing direction = Direction;
            return direction.ToString();
        }
    }

    public string LocationText
    {
        get
        {
            // Formats X and Y with the current culture, so the decimal separator follows the
            // user's settings.
            return string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924170443), GetLocation().X, GetLocation().Y);
        }
    }

    public string NodeDisplay
    {
        get
        {
            return ((GetNode() == null) ? string.Empty : GetNode().Display);
        }
    }
}

internal sealed class LabelVisibility
{
    public static bool IsLinkLabelShown(MapDisplayOptions options)
    {
        return IsLinkLabelShown(options.ShowLinkLabel, OutputMeasure.FindByName(options.LinkConnectorLabelMode), OutputMeasure.FindByName(options.LinkColorMode));
    }

    /// <summary>
    /// The &amp;&amp; binds tighter than ||, so an enabled color measure shows labels even when
    /// showLinkLabel is false. Example: showLinkLabel false with the color measure enabled gives
    /// true; showLinkLabel true with an enabled label measure gives true; otherwise the result is
    /// false. A null measure counts as disabled.
    /// </summary>
    internal static bool IsLinkLabelShown(bool showLinkLabel, OutputMeasure labelMeasure, OutputMeasure colorMeasure)
    {
        return showLinkLabel && labelMeasure?.IsLabelEnabled() == true || (colorMeasure?.IsLabelEnabled() ?? false);
    }

    public static bool HasNodeResultLabels(MapDisplayOptions options)
    {
        // Node labels are needed when they are shown on the map or when node results feed the
        // queue zones.
        return options.ShowNodeResultLabelsOnMap || options.UseNodeEvaluationResultsForQueueZones;
    }

    public static bool HasEvaluationResults(MapDisplayOptions options)
    {
        // Either travel-time labels or travel-time measurements switch these results on.
        return options.GetShowTravelTimeLabels() || options.GetShowTravelTimeMeasurements();
    }

    public static bool HasQueueCounterResults(MapDisplayOptions options)
    {
        return options.UseQueueCounterResultsForQueueZones;
    }

    public static bool HasDataCollectionLabels(MapDisplayOptions options)
    {
        return options.ShowDataCollectionResultLabelsOnMap;
    }

    /// <summary>
    /// Dispatches by result kind to the matching option check; any other code returns false.
    /// </summary>
    internal static bool IsResultLabelShown(ResultCode resultCode, MapDisplayOptions options)
    {
        bool shown;
        switch (resultCode)
        {
            case ResultCode.Node:
                shown = HasNodeResultLabels(options);
                break;
            case ResultCode.QueueCounter:
                shown = HasQueueCounterResults(options);
                break;
            case ResultCode.DataCollection:
                shown = HasDataCollectionLabels(options);
                break;
            case ResultCode.Link:
                shown = IsLinkLabelShown(options);
                break;
            case ResultCode.TravelTime:
                shown = HasEvaluationResults(options);
                break;
            default:
                shown = false;
                break;
        }

        return shown;
    }
}
