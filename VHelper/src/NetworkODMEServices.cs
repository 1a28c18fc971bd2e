/*
 * Holds display and settings data. LinkStyle is an immutable set of drawing settings, and
 * ConnectorRecord is a mutable record of a connector's position, flags and optional limits.
 * CollectingLogger keeps every message it receives in memory and also writes warnings and errors
 * to the application log. BehaviorParameter stores a parameter's range, multiplied by 0.3048 when
 * it is metric, and formats either that range or the values from the application settings as text
 * with units, adding a feet equivalent for metric values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using VHelper;

/// <summary>
/// All values are fixed by the constructor; the Pen is stored and returned as the same instance
/// that was passed in.
/// </summary>
internal sealed class LinkStyle
{
    private readonly Pen pen;
    private readonly bool isVisible;
    private readonly bool isDashed;
    private readonly Color objectColor;
    private readonly Color labelColor;

    public LinkStyle(bool isVisible, bool isDashed, Color objectColor, Color labelColor, Pen pen)
    {
        this.isVisible = isVisible;
        this.isDashed = isDashed;
        this.objectColor = objectColor;
        this.labelColor = labelColor;
        this.pen = pen;
    }

    public Pen GetPen()
    {
        return pen;
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public bool IsLabelVisible() => IsVisible();

    public bool IsDashed()
    {
        return isDashed;
    }

    public Color ObjectColor => objectColor;

    public Color LabelColor => labelColor;
}

/// <summary>
/// Plain mutable state with no checks between fields; numbers start at 0, flags at false and the
/// nullable limits at null until they are set.
/// </summary>
internal sealed class ConnectorRecord
{
    private int rowIndex;
    private int columnIndex;
    private bool isEnabled;
    private bool isLocked;
    private bool isHidden;
    private double? minSpeed;
    private double? maxSpeed;
    private double? minDistance;
    private double? maxDistance;
    private double? spacingRatio;

    internal int GetRowIndex()
    {
        return rowIndex;
    }

    internal void SetRowIndex(int value)
    {
        rowIndex = value;
    }

    internal int GetColumnIndex()
    {
        return columnIndex;
    }

    internal void SetColumnIndex(int value)
    {
        columnIndex = value;
    }

    internal bool GetIsEnabled()
    {
        return isEnabled;
    }

    internal void SetIsEnabled(bool value)
    {
        isEnabled = value;
    }

    internal bool GetIsLocked()
    {
        return isLocked;
    }

    internal void SetIsLocked(bool value)
    {
        isLocked = value;
    }

    internal bool GetIsHidden()
    {
        return isHidden;
    }

    internal void SetIsHidden(bool value)
    {
        isHidden = value;
    }

    internal double? GetMinSpeed()
    {
        return minSpeed;
    }

    internal void SetMinSpeed(double? value)
    {
        minSpeed = value;
    }

    internal double? GetMaxSpeed()
    {
        return maxSpeed;
    }

    internal void SetMaxSpeed(double? value)
    {
        maxSpeed = value;
    }

    internal double? GetMinDistance()
    {
        return minDistance;
    }

    internal void SetMinDistance(double? value)
    {
        minDistance = value;
    }

    internal double? GetMaxDistance()
    {
        return maxDistance;
    }

    internal void SetMaxDistance(double? value)
    {
        maxDistance = value;
    }

    internal double? GetSpacingRatio()
    {
        return spacingRatio;
    }

    internal void SetSpacingRatio(double? value)
    {
        spacingRatio = value;
    }
}

/// <summary>
/// Entries are only ever appended and are kept for the object's whole lifetime.
/// </summary>
internal sealed class CollectingLogger : IAnalysisCommand
{
    private readonly bool isEnabled;
    private readonly List<ProcessError> entries = new List<ProcessError>();

    internal CollectingLogger(bool isEnabled = false)
    {
        this.isEnabled = isEnabled;
    }

    /// <summary>
    /// Returns the list itself rather than a copy, so entries added later also show up through the
    /// returned reference.
    /// </summary>
    internal IReadOnlyList<ProcessError> GetEntries()
    {
        return entries;
    }

    /// <summary>
    /// Info messages are only collected; unlike warnings and errors they are not written to the
    /// application log.
    /// </summary>
    public void LogInfo(string message)
    {
        AddEntry(new ProcessError(LogSeverity.Info, message, null));
    }

    public void LogWarning(string message)
    {
        AppUtilities.Log.Warn(message);
        AddEntry(new ProcessError(LogSeverity.Warning, message, null));
    }

    public void LogError(string message, Exception exception = null)
    {
        // A null message is logged as "Unknown error", but the stored entry keeps the null.
        AppUtilities.Log.Error(exception, message ?? "Unknown error");
        AddEntry(new ProcessError(LogSeverity.Error, message, exception));
    }

    /// <summary>
    /// The name is ignored; every query returns the single flag given to the constructor.
    /// </summary>
    public bool IsEnabled(string name)
    {
        return isEnabled;
    }

    private void AddEntry(ProcessError entry)
    {
        // The lock keeps concurrent Add calls from corrupting the list.
        lock (entries)
        {
            entries.Add(entry);
        }
    }
}

/// <summary>
/// Turns a parameter's range into display text such as "≥ 3.05 m (≥ 10 ft)".
/// </summary>
internal sealed class BehaviorParameter
{
    private const double FeetToMeters = 0.3048;

    private readonly string sectionName;
    private readonly string settingName;
    private readonly string parameter;
    private readonly bool isMetric;
    private readonly double? metricFirstValue;
    private readonly double? metricSecondValue;
    private readonly bool isOptional;
    private readonly string unitSuffix;
    private readonly string notes;

    public BehaviorParameter(string sectionName, string settingName, string parameter, bool isMetric, double? firstValue, double? secondValue, bool isOptional = false, string unitSuffix = null, string notes = null)
    {
        this.sectionName = sectionName;
        this.settingName = settingName;
        this.parameter = parameter;
        this.isMetric = isMetric;
        // Lifted arithmetic keeps a null value null; a metric value of 10 is stored as 3.048.
        metricFirstValue = firstValue * (isMetric ? FeetToMeters : 1d);
        metricSecondValue = secondValue * (isMetric ? FeetToMeters : 1d);
        this.isOptional = isOptional;
        // With no suffix given, metric parameters use "m", the "Timing" section uses "s", and all
        // others use no unit.
        this.unitSuffix = unitSuffix ?? (isMetric ? "m" : sectionName == "Timing" ? "s" : string.Empty);
        this.notes = notes;
    }

    public string GetSectionName()
    {
        return sectionName;
    }

    public string GetSettingName()
    {
        return settingName;
    }

    public string Parameter => parameter;

    public bool IsMetric()
    {
        return isMetric;
    }

    public double? GetMetricFirstValue()
    {
        return metricFirstValue;
    }

    public double? GetMetricSecondValue()
    {
        return metricSecondValue;
    }

    public bool IsOptional()
    {
        return isOptional;
    }

    public string GetUnitSuffix()
    {
        return unitSuffix;
    }

    public string GetNotes()
    {
        return notes;
    }

    public string Recommended
    {
        get
        {
            // With no first value there is no range to show, so the notes are returned, or "—"
            // when there are none.
            if (!GetMetricFirstValue().HasValue)
            {
                return GetNotes() ?? "—";
            }

            return FormatWithUnits(GetMetricFirstValue().Value, GetMetricSecondValue(), IsOptional());
        }
    }

    public string FormatFromSettings(VHelper.Properties.Settings settings)
    {
        if (GetSectionName() == null)
        {
            return "—";
        }

        // Only these two sections can have an unlimited maximum and an optional flag; every other
        // section always reads both Min and Max.
        bool hasOptionalMaximum = GetSectionName() == "LookAheadDist" || GetSectionName() == "LookBackDist";
        double minimum = (double)settings[GetSectionName() + "Min"];
        double? maximum = !hasOptionalMaximum || !(bool)settings[GetSectionName() + "MaxUnlimited"]
            ? (double)settings[GetSectionName() + "Max"]
            : null;
        return FormatWithUnits(minimum, maximum, hasOptionalMaximum && (bool)settings[GetSectionName() + "Optional"]);
    }

    private string FormatWithUnits(double value, double? secondValue, bool optional)
    {
        string unitText = GetUnitSuffix().Length > 0 ? " " + GetUnitSuffix() : string.Empty;
        string text = FormatRange(value, secondValue, optional) + unitText;
        if (IsMetric())
        {
            // Dividing by 0.3048 turns the stored value back into feet. For example, 3.048 with
            // suffix "m" gives "≥ 3.05 m (≥ 10 ft)".
            text = text + " (" + FormatRange(value / FeetToMeters, secondValue / FeetToMeters, optional) + " " + GetUnitSuffix().Replace("m", "ft") + ")";
        }

        return text;
    }

    /// <summary>
    /// A range is written as "a – b", with "≤ " in front when it is optional; a single value gets
    /// "≤ " when optional and "≥ " otherwise.
    /// </summary>
    internal static string FormatRange(double value, double? secondValue, bool optional)
    {
        string first = FormatNumber(value);
        return secondValue.HasValue
            ? (optional ? "≤ " : string.Empty) + first + " – " + FormatNumber(secondValue.Value)
            : (optional ? "≤ " : "≥ ") + first;
    }

    internal static string FormatNumber(double value)
    {
        // Shows at most two decimals in the current culture and replaces the hyphen with a true
        // minus sign, so −1.5 displays as "−1.5".
        return value.ToString("0.##", CultureInfo.CurrentCulture).Replace('-', '−');
    }
}
