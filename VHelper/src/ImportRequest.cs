/*
 * Plain data holders for route totals, signal display settings, timed volume samples, import
 * requests, status and export records, and labelled import choices. Nearly every member is a field
 * behind a pass-through property with no validation, so the values are only as consistent as
 * callers make them. The only computed members are ImportRequest's KindName, KindTag and ToString,
 * which read through Kind and Title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Xml.XPath;
using VHelper;
using Views;

/// <summary>
/// Both lists start empty rather than null, so callers can add to them directly. Nothing stops the
/// same ZoneType from appearing in several TypeTotals tuples.
/// </summary>
internal sealed class RouteBundle
{
    internal List<Tuple<ZoneType, long>> TypeTotals = new List<Tuple<ZoneType, long>>();
    internal List<RouteKey> RouteKeys = new List<RouteKey>();
}

public sealed class SignalSettings
{
    private int _id;

    public int ID
    {
        get { return _id; }
        set { _id = value; }
    }

    private string _name;

    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    /// <summary>
    /// Starts as an empty list, but the setter accepts any list, null included, so readers cannot
    /// assume it is non-null after an assignment.
    /// </summary>
    private List<int> _allowedIds = new List<int>();

    public List<int> AllowedIds
    {
        get { return _allowedIds; }
        set { _allowedIds = value; }
    }

    private bool _useVehicleTypeColor;

    public bool UseVehicleTypeColor
    {
        get { return _useVehicleTypeColor; }
        set { _useVehicleTypeColor = value; }

    }

    /// <summary>
    /// Defaults to black. The UseVehicleTypeColor flag is stored beside it, and nothing here makes
    /// one override the other.
    /// </summary>
    private Color _color = Colors.Black;

    public Color Color
    {
        get { return _color; }
        set { _color = value; }
    }

}

public sealed class TimedVolume
{


    private int _count;

    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }

    private int _slot;

    public int Slot
    {
        get { return _slot; }
        set { _slot = value; }
    }

    private DateTime _start;

    public DateTime Start
    {
        get { return _start; }
        set { _start = value; }
    }

    /// <summary>
    /// Volume
    /// </summary>
    private int _volume;

    public int Volume
    {
        get { return _volume; }
        set { _volume = value; }
    }

    private double _weight;

    public double Weight
    {
        get { return _weight; }
        set { _weight = value; }
    }

}



internal sealed class ImportRequest
{
    private NetworkObjectKind _origin;

    public NetworkObjectKind Origin
    {
        get { return _origin; }
        set { _origin = value; }
    }

    private AlignmentMode _destination;

    public AlignmentMode Destination
    {
        get { return _destination; }
        set { _destination = value; }
    }

    private SignalTargetKind _target;

    public SignalTargetKind Target
    {
        get { return _target; }
        set { _target = value; }
    }

    private SelectableKind _profile;

    public SelectableKind Profile
    {
        get { return _profile; }
        set { _profile = value; }
    }

    private RuleBase _kind;

    public RuleBase Kind
    {
        get { return _kind; }
        set { _kind = value; }
    }

    private bool _isReady;

    public bool IsReady
    {
        get { return _isReady; }
        set { _isReady = value; }
    }

    private bool _isHidden;

    public bool IsHidden
    {
        get { return _isHidden; }
        set { _isHidden = value; }
    }

    /// <summary>
    /// IsVisible starts true, while IsReady and IsHidden start false. The two visibility flags are
    /// independent, so both can be true at once.
    /// </summary>
    private bool _isVisible = true;

    public bool IsVisible
    {
        get { return _isVisible; }
        set { _isVisible = value; }
    }

    private string _caption;

    public string Caption
    {
        get { return _caption; }
        set { _caption = value; }
    }

    private string _title;

    public string Title
    {
        get { return _title; }
        set { _title = value; }
    }
    
    private string _note;

    public string Note
    {
        get { return _note; }
        set { _note = value; }
    }

    private string[] _tags;

    public string[] Tags
    {
        get { return _tags; }
        set { _tags = value; }
    }

    /// <summary>
    /// Condition and Callback are only stored here; no member of this class invokes them.
    /// </summary>
    private Func<bool> _condition;

    public Func<bool> Condition
    {
        get { return _condition; }
        set { _condition = value; }
    }

    private Action _callback;

    public Action Callback
    {
        get { return _callback; }
        set { _callback = value; }
    }

    private string _hint;

    public string Hint
    {
        get { return _hint; }
        set { _hint = value; }
    }

    public string KindName
    {
        // Yields null instead of throwing when Kind is unset, through the null-conditional access.
        // KindTag behaves the same way around GetCategory.
        get { return Kind?.Name; }
    }

    public string KindTag
    {
        get { return Kind?.GetCategory(); }
    }

    /// <summary>
    /// List controls that show items by ToString display the Title; a null Title makes this return
    /// null.
    /// </summary>
    public override string ToString()
    {
        return Title;
    }

}


internal sealed class StatusRecord
{
    public int index = 0;
    public int vehicletype = 0;
    public string key;
    public long startTicks = 0;
    public long endTicks = 0;
    public bool isClosed = false;
}

/// <summary>
/// Value and DisplayName have private setters and are assigned only in the constructor, so an
/// instance never changes after creation.
/// </summary>
public sealed class LabeledChoice
{
    public LabeledChoice(CountImportType value, string displayname)
    {
        Value = value;
        DisplayName = displayname;
    }
    public CountImportType Value { get; private set; }

    public string DisplayName { get; private set; }

}
