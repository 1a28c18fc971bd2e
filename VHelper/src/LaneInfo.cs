/*
 * Holds one lane's link, lane number, geometry and marking settings, and turns them into text for
 * display. The marking type decides which of the arrow, roundabout and texture display properties
 * carries a value. The other two return null, so a lane shows only the detail that fits its
 * marking. Arrow and roundabout text passes through RoadMarkingHelper.FormatTags, and the type
 * name through RoadMarkingHelper.GetMarkingName.
 */
using System.Globalization;
using System.IO;
using System.Linq;

public sealed class LaneInfo : INumberedItem, ILaneReference, ILinkPosition, AlternateScalarSource
{
    private string _arrowDirection;
    private long _linkId;
    private int _laneId;
    private double _length;
    private string _roundaboutDirection;
    private string _texturePath;
    private LinkType _linkType;
    private bool _marked = false;

    /// <summary>
    /// The numbered-item view exposes ID, not LinkID, widened from int to long.
    /// </summary>
    long INumberedItem.Number => ID;

    public bool IsMarked() => _marked;
    public void SetMarked(bool value) => _marked = value;
    public string GetArrowDirection() => _arrowDirection;
    public void SetArrowDirection(string value) => _arrowDirection = value;

    public long LinkID { get => _linkId; set => _linkId = value; }
    public int LaneID { get => _laneId; set => _laneId = value; }
    public double Length { get => _length; set => _length = value; }

    public string Name { get; set; }
    public int ID { get; set; }
    public double Position { get; set; }

    public string GetRoundaboutDirection() => _roundaboutDirection;
    public void SetRoundaboutDirection(string value) => _roundaboutDirection = value;
    public string GetTexturePath() => _texturePath;
    public void SetTexturePath(string value) => _texturePath = value;
    public LinkType GetLinkType() => _linkType;
    public void SetLinkType(LinkType value) => _linkType = value;

    public double Width { get; set; }

    /// <summary>
    /// Joins link and lane with a hyphen, formatted in the current culture; link 12, lane 3 gives
    /// "12-3".
    /// </summary>
    public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + "-" + LaneID.ToString(CultureInfo.CurrentCulture);

    public string TypeDisplay => RoadMarkingHelper.GetMarkingName(GetLinkType());

    public string ArrowDirDisplay => GetLinkType() == LinkType.ARROW
        ? RoadMarkingHelper.FormatTags(GetArrowDirection())
        : null;

    public string RoundaboutDirDisplay => GetLinkType() == LinkType.ROUNDABOUT
        ? RoadMarkingHelper.FormatTags(GetRoundaboutDirection())
        : null;

    /// <summary>
    /// Null for any type other than user-defined, and empty when no path is set. Otherwise
    /// backslashes become slashes, the last segment is kept and its extension dropped, so
    /// "tex\stripe.png" gives "stripe".
    /// </summary>
    public string TextureDisplay => GetLinkType() == LinkType.USERDEFINED
        ? string.IsNullOrEmpty(GetTexturePath())
            ? string.Empty
            : Path.GetFileNameWithoutExtension(GetTexturePath().Replace('\\', '/').Split('/').Last())
        : null;
}
