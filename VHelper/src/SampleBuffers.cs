/*
 * Keeps per-slot sample state as parallel arrays of numbers and flags, and maps a value in a range
 * to a colour and line width for display. SampleBuffers holds twenty-one 16-element arrays that
 * callers read and replace through paired get/set methods, and Initialize resets them in place.
 * ColorMapper turns a value into a clamped 0–1 ratio that drives both colour and width.
 * SourceDescriptor holds read-only fields and copies its code list at construction, and
 * ReverseComparer inverts a natural ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Every array starts with 16 elements, all zero or false except _occupied, which starts all true.
/// </summary>
public sealed class SampleBuffers : ComponentBase
{
    private double[] _speeds;
    private double[] _flows;
    private double[] _densities;
    private bool[] _enabled;
    private double[] _times;
    private double[] _volumes;
    private double[] _weights;
    private double[] _offsets;
    private double[] _limits;
    private double[] _ratios;
    private bool[] _locked;
    private bool[] _visible;
    private bool[] _hidden;
    private bool[] _active;
    private bool[] _selected;
    private double[] _deltas;
    private bool[] _marked;
    private bool[] _pending;
    private double[] _scales;
    private bool[] _occupied;
    private bool[] _reserved;

    public SampleBuffers()
    {
        _speeds = new double[16];
        _flows = new double[16];
        _densities = new double[16];
        _enabled = new bool[16];
        _times = new double[16];
        _volumes = new double[16];
        _weights = new double[16];
        _offsets = new double[16];
        _limits = new double[16];
        _ratios = new double[16];
        _locked = new bool[16];
        _visible = new bool[16];
        _hidden = new bool[16];
        _active = new bool[16];
        _selected = new bool[16];
        _deltas = new double[16];
        _marked = new bool[16];
        _pending = new bool[16];
        _scales = new double[16];
        _occupied = new bool[16];
        for (var i = 0; i < _occupied.Length; i++)
        {
            _occupied[i] = true;
        }
        _reserved = new bool[16];
    }

    /// <summary>
    /// Setters store the caller's array reference without copying, and getters return the stored
    /// reference, so writes through either side are seen by both. A replacement array may have any
    /// length, and Initialize then clears it at that length.
    /// </summary>
    internal void SetSpeeds(double[] value) => _speeds = value;
    public double[] GetSpeeds() => _speeds;

    internal void SetFlows(double[] value) => _flows = value;
    public double[] GetFlows() => _flows;

    internal void SetDensities(double[] value) => _densities = value;
    public double[] GetDensities() => _densities;

    internal void SetEnabled(bool[] value) => _enabled = value;
    public bool[] GetEnabled() => _enabled;

    internal void SetTimes(double[] value) => _times = value;
    public double[] GetTimes() => _times;

    internal void SetVolumes(double[] value) => _volumes = value;
    public double[] GetVolumes() => _volumes;

    internal void SetWeights(double[] value) => _weights = value;
    public double[] GetWeights() => _weights;

    internal void SetOffsets(double[] value) => _offsets = value;
    public double[] GetOffsets() => _offsets;

    internal void SetLimits(double[] value) => _limits = value;
    public double[] GetLimits() => _limits;

    internal void SetRatios(double[] value) => _ratios = value;
    public double[] GetRatios() => _ratios;

    internal void SetLocked(bool[] value) => _locked = value;
    public bool[] GetLocked() => _locked;

    internal void SetVisible(bool[] value) => _visible = value;
    public bool[] GetVisible() => _visible;

    internal void SetHidden(bool[] value) => _hidden = value;
    public bool[] GetHidden() => _hidden;

    internal void SetActive(bool[] value) => _active = value;
    public bool[] GetActive() => _active;

    internal void SetSelected(bool[] value) => _selected = value;
    public bool[] GetSelected() => _selected;

    internal void SetDeltas(double[] value) => _deltas = value;
    public double[] GetDeltas() => _deltas;

    internal void SetMarked(bool[] value) => _marked = value;
    public bool[] GetMarked() => _marked;

    internal void SetPending(bool[] value) => _pending = value;
    public bool[] GetPending() => _pending;

    internal void SetScales(double[] value) => _scales = value;
    public double[] GetScales() => _scales;

    internal void SetOccupied(bool[] value) => _occupied = value;
    public bool[] GetOccupied() => _occupied;

    internal void SetReserved(bool[] value) => _reserved = value;
    public bool[] GetReserved() => _reserved;

    /// <summary>
    /// Clears each array in place, keeping current references and lengths, so arrays fetched
    /// earlier through the getters see the reset. Every array must be non-null here, since
    /// Array.Clear throws on null. _occupied is refilled with true, matching the constructor's
    /// start state.
    /// </summary>
    internal override void Initialize()
    {
        Array.Clear(_speeds, 0, _speeds.Length);
        Array.Clear(_flows, 0, _flows.Length);
        Array.Clear(_densities, 0, _densities.Length);
        Array.Clear(_enabled, 0, _enabled.Length);
        Array.Clear(_times, 0, _times.Length);
        Array.Clear(_volumes, 0, _volumes.Length);
        Array.Clear(_weights, 0, _weights.Length);
        Array.Clear(_offsets, 0, _offsets.Length);
        Array.Clear(_limits, 0, _limits.Length);
        Array.Clear(_ratios, 0, _ratios.Length);
        Array.Clear(_locked, 0, _locked.Length);
        Array.Clear(_visible, 0, _visible.Length);
        Array.Clear(_hidden, 0, _hidden.Length);
        Array.Clear(_active, 0, _active.Length);
        Array.Clear(_selected, 0, _selected.Length);
        Array.Clear(_deltas, 0, _deltas.Length);
        Array.Clear(_marked, 0, _marked.Length);
        Array.Clear(_pending, 0, _pending.Length);
        Array.Clear(_scales, 0, _scales.Length);
        Array.Clear(_occupied, 0, _occupied.Length);
        for (var i = 0; i < _occupied.Length; i++)
        {
            _occupied[i] = true;
        }
        Array.Clear(_reserved, 0, _reserved.Length);
    }
}

internal sealed class ColorMapper
{
    private readonly LaneDisplayOptions _settings;

    public ColorMapper(LaneDisplayOptions settings)
    {
        // A null settings object falls back to a default LaneDisplayOptions, so the alpha and
        // width getters always have an object to read.
        _settings = settings ?? new LaneDisplayOptions();
    }

    /// <summary>
    /// Blends every channel, alpha included, from ARGB(greenAlpha, 68, 120, 194) at ratio 0 to
    /// ARGB(redAlpha, 215, 48, 39) at ratio 1. At ratio 0.5, R is 141.5 rounded to 142 and B is
    /// 116.5 rounded to 116, because Math.Round rounds halves to even by default.
    /// </summary>
    public ColorStop CreateGradient(double value, double minimum, double maximum)
    {
        var ratio = ComputeRatio(value, minimum, maximum);
        var green = System.Windows.Media.Color.FromArgb(_settings.GetCongestionGreenAlpha(), 68, 120, 194);
        var red = System.Windows.Media.Color.FromArgb(_settings.GetCongestionRedAlpha(), 215, 48, 39);
        return new ColorStop(InterpolateColors(green, red, ratio), InterpolateLineWidth(ratio));
    }

    /// <summary>
    /// Picks one of three fixed colours instead of blending: 0.67 and up gives the red-alpha
    /// colour, 0.33 and up a colour with alpha 180, and lower the green-alpha colour. Width still
    /// varies continuously. For range 0–100, a value of 50 gives ratio 0.5 and the middle band.
    /// </summary>
    public ColorStop CreateBands(double value, double lower, double upper)
    {
        var ratio = ComputeRatio(value, lower, upper);
        var color = ratio >= 0.67
            ? System.Windows.Media.Color.FromArgb(_settings.GetCongestionRedAlpha(), 215, 48, 39)
            : ratio >= 0.33
                ? System.Windows.Media.Color.FromArgb(180, 253, 174, 97)
                : System.Windows.Media.Color.FromArgb(_settings.GetCongestionGreenAlpha(), 68, 120, 194);
        return new ColorStop(color, InterpolateLineWidth(ratio));
    }

    /// <summary>
    /// The normal width is floored at 0.5 and the max width at the normal width, so a max set below
    /// the normal gives a constant width. Example: normal 1, max 5, ratio 0.25 gives 1 + 4 × 0.25 =
    /// 2.
    /// </summary>
    private double InterpolateLineWidth(double ratio)
    {
        var minimumWidth = Math.Max(0.5, _settings.GetCongestionNormalLinkWidth());
        var maximumWidth = Math.Max(minimumWidth, _settings.GetCongestionMaxLinkWidth());
        return minimumWidth + ((maximumWidth - minimumWidth) * ratio);
    }

    /// <summary>
    /// With range 10–50, a value of 30 gives 0.5 and 70 clamps to 1. An empty or inverted range
    /// returns 1, selecting the top colour and the max width.
    /// </summary>
    private static double ComputeRatio(double value, double minimum, double maximum)
    {
        if (maximum <= minimum)
        {
            return 1;
        }

        return Math.Max(0, Math.Min(1, (value - minimum) / (maximum - minimum)));
    }

    private static System.Windows.Media.Color InterpolateColors(System.Windows.Media.Color left, System.Windows.Media.Color right, double ratio)
    {
        return System.Windows.Media.Color.FromArgb(
            InterpolateColor(left.A, right.A, ratio),
            InterpolateColor(left.R, right.R, ratio),
            InterpolateColor(left.G, right.G, ratio),
            InterpolateColor(left.B, right.B, ratio));
    }

    /// <summary>
    /// Because the ratio is clamped to [0, 1], the blend lies between the two inputs, so the cast
    /// back to byte stays in range.
    /// </summary>
    private static byte InterpolateColor(byte left, byte right, double ratio)
    {
        return (byte)Math.Round(left + ((right - left) * ratio));
    }
}

public sealed class SourceDescriptor
{
    private readonly string _title;
    private readonly string _path;
    private readonly string _source;
    private readonly bool _isEnabled;
    private readonly IReadOnlyList<long> _codes;

    internal SourceDescriptor(string title, string path, string source, bool isEnabled, IEnumerable<long> codes = null)
    {
        _title = title;
        _path = path;
        _source = source;
        _isEnabled = isEnabled;
        // Copied into a new list, so later changes to the caller's sequence don't show here. A
        // null sequence becomes an empty list.
        _codes = System.Linq.Enumerable.ToList(codes ?? System.Linq.Enumerable.Empty<long>()).AsReadOnly();
    }

    public string GetTitle() => _title;
    public string GetPath() => _path;
    public string Source => _source;
    public bool GetIsEnabled() => _isEnabled;
    public IReadOnlyList<long> GetCodes() => _codes;
}

/// <summary>
/// Swapping the operands of CompareTo gives descending order when sorting. y's CompareTo is called,
/// so y must be non-null for reference types.
/// </summary>
public sealed class ReverseComparer<T> : IComparer<T> where T : IComparable<T>
{
    public int Compare(T x, T y)
    {
        return y.CompareTo(x);
    }
}
