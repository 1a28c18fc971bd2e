/*
 * Describes one tolerance band used in calibration: a volume range capped by an optional upper
 * bound, with a tolerance that is either a fixed number of vehicles or a fraction of the count.
 * The band does not store its lower bound, so callers must pass it to Describe. Clone copies every
 * stored value, which makes the copy independent of the original.
 */
using System.Globalization;

namespace VHelper.Calibration;

/// <summary>Maximum allowed difference within a volume range.</summary>
public sealed class CalibrationVolumeBand
{
    /// <summary>Upper bound of the volume range; null means the range has no upper bound.</summary>
    public double? UpperBound { get; set; }

    /// <summary>Tolerance value supplied by the user.</summary>
    public double Tolerance { get; set; }

    /// <summary>True when Tolerance is an absolute vehicle difference; false when it is a fraction.</summary>
    public bool IsAbsolute { get; set; }

    /// <summary>Creates a copy of the volume band.</summary>
    public CalibrationVolumeBand Clone()
    {
        return new CalibrationVolumeBand
        {
            UpperBound = UpperBound,
            Tolerance = Tolerance,
            IsAbsolute = IsAbsolute
        };
    }

    /// <summary>Returns the allowed difference for a count in this band.</summary>
    public double AllowedDifference(double count)
    {
        // A fractional tolerance scales with the count, so Tolerance 0.15 with a count of 400
        // allows 60. An absolute Tolerance of 100 allows 100 at any count.
        return IsAbsolute ? Tolerance : Tolerance * count;
    }

    /// <summary>Returns a concise label of the tolerance and its volume range.</summary>
    public string Describe(double lowerBound)
    {
        // A fraction is shown as a percentage, so 0.1 becomes "10%". The invariant culture keeps
        // the decimal point the same whatever the user's locale.
        string tolerance = IsAbsolute
            ? Tolerance.ToString("0.##", CultureInfo.InvariantCulture) + " vehicles"
            : (Tolerance * 100.0).ToString("0.####", CultureInfo.InvariantCulture) + "%";
        // There are three label shapes. A lower bound of 0 or less with an upper bound of 700
        // gives "<700 vehicles". Bounds of 700 and 2700 give "700-2700 vehicles". A lower bound of
        // 2700 with no upper bound gives ">=2700 vehicles".
        string upper = lowerBound <= 0 && UpperBound.HasValue
            ? "<" + UpperBound.Value.ToString("0.##", CultureInfo.InvariantCulture) + " vehicles"
            : UpperBound.HasValue
                ? lowerBound.ToString("0.##", CultureInfo.InvariantCulture) + "-" + UpperBound.Value.ToString("0.##", CultureInfo.InvariantCulture) + " vehicles"
                : ">=" + lowerBound.ToString("0.##", CultureInfo.InvariantCulture) + " vehicles";
        return tolerance + ": " + upper;
    }
}
