/*
 * Defines fifteen named link measures, each built once in the static constructor by plugging in
 * delegates for value, formatting, colour scale, label and pen. Callers look a measure up by name
 * and ask it for a value, label or pen for one link in one signal slot. A value counts as missing
 * when there is no value selector, when the result is NaN or infinite, or when the colour scale
 * cannot measure it. Labels and pens then fall back in turn: an explicit selector first, then the
 * value, then a fallback label or the legend's default pen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using VHelper.Properties;

/// <summary>
/// 描述路段的一种输出指标：取值、格式化、配色与标注。
/// </summary>
internal sealed partial class OutputMeasure
{
    /// <summary>
    /// Keyed by Name. ToDictionary throws on duplicate names, which would fail the static
    /// constructor and make the type unusable.
    /// </summary>
    private static readonly Dictionary<string, OutputMeasure> measuresByName;

    private readonly string name;
    private Func<NetworkEvaluationContext, LinkModel, SignalSlot, double> valueSelector;
    /// <summary>
    /// Measures that assign no formatter keep FormatDefault.
    /// </summary>
    private Func<double, string> formatter = FormatDefault;
    private Func<DisplaySettings, ColorScale> colorScaleSelector;
    private Func<NetworkEvaluationContext, LinkModel, SignalSlot, string> labelSelector;
    private Func<NetworkEvaluationContext, LinkModel, SignalSlot, Pen, Pen> penSelector;
    private bool showsVolume;
    private bool hidesWithUserVolume;
    private Func<NetworkEvaluationContext, LinkModel, SignalSlot, string> fallbackLabelSelector;
    private bool isLabelEnabled;
    private bool isAlternate;

    private OutputMeasure(string name)
    {
        this.name = name;
    }

    static partial void SetMissingSelectors(OutputMeasure[] measures);

    static OutputMeasure()
    {
        // Every one of the fifteen slots must be filled, or the key selector in ToDictionary
        // throws on a null entry. Measures 0 to 5 set no value selector, so EvaluateValue always
        // returns null for them.
        var measures = new OutputMeasure[15];
        measures[0] = new OutputMeasure(RuntimeGuard.Lookup(1924535370)) { labelSelector = SelectLabel0 };
        measures[1] = new OutputMeasure(RuntimeGuard.Lookup(1924535721)) { labelSelector = SelectLabel1 };
        measures[2] = new OutputMeasure(RuntimeGuard.Lookup(1924535741));
        measures[3] = new OutputMeasure(RuntimeGuard.Lookup(1924535698));
        measures[4] = new OutputMeasure(RuntimeGuard.Lookup(1924535518));
        measures[5] = new OutputMeasure(RuntimeGuard.Lookup(1924535491));
        measures[6] = new OutputMeasure(RuntimeGuard.Lookup(1924535329));

        measures[7] = new OutputMeasure(RuntimeGuard.Lookup(1924535357))
        {
            valueSelector = GetKeyedValue,
            formatter = FormatWithPattern,
            colorScaleSelector = SelectScale7,
        };

        // The selectors that exist nowhere (labels of 2 and 3, pens of 4 to 6, the value of 6, the
        // fallback label of 7) are set in OutputMeasure.Selectors.cs, out of the build; until it
        // builds, those measures show no label, the default pen and no value.
        SetMissingSelectors(measures);

        measures[8] = new OutputMeasure(RuntimeGuard.Lookup(1924535688))
        {
            showsVolume = true,
            hidesWithUserVolume = true,
            valueSelector = SelectValue8,
            formatter = FormatWithCulture,
        };

        var measure = new OutputMeasure(RuntimeGuard.Lookup(1924535807));
        measure.SetAlternate(true);
        measure.valueSelector = SelectValue9;
        measures[9] = measure;

        measure = new OutputMeasure(RuntimeGuard.Lookup(1924535779));
        measure.SetLabelEnabled(true);
        measure.valueSelector = SelectValue10;
        measure.formatter = FormatWithCulture;
        measures[10] = measure;

        measure = new OutputMeasure(RuntimeGuard.Lookup(1924535310));
        measure.SetLabelEnabled(true);
        measure.valueSelector = SelectValue11;
        measure.formatter = FormatWithPattern;
        measure.colorScaleSelector = SelectScale11;
        measures[11] = measure;

        measure = new OutputMeasure(RuntimeGuard.Lookup(1924535318));
        measure.SetLabelEnabled(true);
        measure.valueSelector = GetDensityPerLane;
        measure.formatter = FormatWithPattern;
        measure.colorScaleSelector = SelectScale12;
        measures[12] = measure;

        measure = new OutputMeasure(RuntimeGuard.Lookup(1924535396));
        measure.SetLabelEnabled(true);
        measure.showsVolume = true;
        measure.valueSelector = GetVolumeToDemandRatio;
        measure.formatter = FormatRounded;
        measure.colorScaleSelector = SelectScale13;
        measures[13] = measure;

        measure = new OutputMeasure(RuntimeGuard.Lookup(1924535388));
        measure.showsVolume = true;
        measure.valueSelector = GetDemandPerLane;
        measure.formatter = FormatRounded;
        measure.colorScaleSelector = SelectScale14;
        measures[14] = measure;

        // Built last, after every measure is fully configured, so lookups never see a half-set
        // measure.
        measuresByName = measures.ToDictionary(item => item.Name);
    }

    public string Name
    {
        get { return name; }
    }

    public static IEnumerable<OutputMeasure> All
    {
        get { return measuresByName.Values; }
    }

    public bool IsLabelEnabled()
    {
        return isLabelEnabled;
    }

    private void SetLabelEnabled(bool value)
    {
        isLabelEnabled = value;
    }

    public bool ShowsVolumeLabel()
    {
        // For measure 8, where both flags are set, the volume label shows only while
        // UseUserDefinedVolumeForLabels is off. Measures 13 and 14 show it regardless of that
        // setting.
        return showsVolume && (!hidesWithUserVolume || !Settings.Default.UseUserDefinedVolumeForLabels);
    }

    public bool IsAlternate()
    {
        return isAlternate;
    }

    private void SetAlternate(bool value)
    {
        isAlternate = value;
    }

    public double? EvaluateValue(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        if (valueSelector == null)
        {
            return null;
        }

        double value = valueSelector(context, link, slot);
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return null;
        }

        // Measures without a colour scale accept any finite value. The result reader is the
        // settings object that picks the scale, the same one EvaluatePen uses.
        return colorScaleSelector == null || GetColorScale(context.GetResultReader()).IsMeasurable(value)
            ? value
            : null;
    }

    public string FormatValue(double value)
    {
        return formatter(value);
    }

    public ColorScale GetColorScale(DisplaySettings settings)
    {
        return colorScaleSelector?.Invoke(settings);
    }

    /// <summary>
    /// An explicit label selector wins outright. Otherwise the evaluated value is formatted, and
    /// when there is no value the fallback label or an empty string is used.
    /// </summary>
    public string EvaluateLabel(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        if (labelSelector != null)
        {
            return labelSelector(context, link, slot);
        }

        double? value = EvaluateValue(context, link, slot);
        if (!value.HasValue)
        {
            return fallbackLabelSelector?.Invoke(context, link, slot) ?? string.Empty;
        }

        return FormatValue(value.Value);
    }

    /// <summary>
    /// An explicit pen selector wins. Without one or a colour scale, the incoming pen is returned
    /// unchanged, and a missing value draws with the legend's default pen.
    /// </summary>
    public Pen EvaluatePen(NetworkEvaluationContext context, LinkModel link, SignalSlot slot, Pen pen)
    {
        if (penSelector != null)
        {
            return penSelector(context, link, slot, pen);
        }

        if (colorScaleSelector == null)
        {
            return pen;
        }

        double? value = EvaluateValue(context, link, slot);
        return value.HasValue
            ? GetColorScale(context.GetResultReader()).GetPen(value.Value)
            : context.GetResultReader().GetLegendBuilder().GetDefaultPen();
    }

    public static OutputMeasure FindByName(string name)
    {
        OutputMeasure measure;
        // The null check is needed because Dictionary.TryGetValue throws on a null key. An unknown
        // name also yields null.
        return name != null && measuresByName.TryGetValue(name, out measure) ? measure : null;
    }

    private static string FormatDefault(double value)
    {
        return value.ToString(CultureInfo.CurrentCulture);
    }

    private static string FormatWithPattern(double value)
    {
        return string.Format(RuntimeGuard.Lookup(1924482133), value);
    }

    private static string FormatWithCulture(double value)
    {
        return value.ToString(RuntimeGuard.Lookup(1924554142), CultureInfo.CurrentCulture);
    }

    private static string FormatRounded(double value)
    {
        // Math.Round uses midpoint-to-even by default and ToString uses the current culture. For
        // example, 0.125 becomes 0.12.
        return Math.Round(value, 2).ToString();
    }

    internal static bool IsPositive(double value)
    {
        return value > 0d;
    }

    /// <summary>
    /// The demand volume of the slot's segment, or of the whole link without one; the link's own
    /// volume instead while labels use user-defined volumes.
    /// </summary>
    private static double SelectValue8(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        return GetVolume(link, slot.GetIntervalIndex(), Settings.Default.UseUserDefinedVolumeForLabels);
    }

    private static string SelectLabel0(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        return link.ID.ToString(CultureInfo.CurrentCulture);
    }

    private static string SelectLabel1(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        return link.Name ?? string.Empty;
    }

    /// <summary>
    /// The link's count for the hour that starts at the evaluated period's start; NaN when the
    /// link has no count for that hour.
    /// </summary>
    private static double SelectValue9(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        CapacityByVehicleType count;
        return link.GetMapItems().TryGetValue(context.GetTimeStep(), out count) && count != null && count.GetDefaultCapacity().HasValue
            ? count.GetDefaultCapacity().Value
            : double.NaN;
    }

    private static ColorScale SelectScale7(DisplaySettings settings)
    {
        return settings.GetSpeedColorScale();
    }

    private static ColorScale SelectScale11(DisplaySettings settings)
    {
        return settings.GetSpeedColorScale();
    }

    private static ColorScale SelectScale12(DisplaySettings settings)
    {
        return settings.GetDensityColorScale();
    }

    private static ColorScale SelectScale13(DisplaySettings settings)
    {
        return settings.GetThroughputColorScale();
    }

    private static ColorScale SelectScale14(DisplaySettings settings)
    {
        return settings.GetDemandCapacityColorScale();
    }

    /// <summary>
    /// The volume from the simulation results of the slot's segment and lane, or the link's own
    /// evaluated volume.
    /// </summary>
    private static double SelectValue10(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        return slot.UsesSimulationResults()
            ? context.GetLinkValue(link, slot.GetIntervalIndex(), slot.GetClassKey(), EvalMetric.Volume)
            : link.LinkEvalVolume0;
    }

    /// <summary>
    /// The speed, read the same way as the volume.
    /// </summary>
    private static double SelectValue11(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        return slot.UsesSimulationResults()
            ? context.GetLinkValue(link, slot.GetIntervalIndex(), slot.GetClassKey(), EvalMetric.Speed)
            : link.LinkEvalSpeed0;
    }

    private static double GetKeyedValue(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        double keyedValue;
        // The per-key value is used only for a positive class key found in the link's dictionary.
        // Otherwise the display width is used, so key 3 with no entry falls back to the width.
        double value = slot.GetClassKey() > 0 && link.GetEvalValuesByKey().TryGetValue(slot.GetClassKey(), out keyedValue)
            ? keyedValue
            : link.GetDisplayWidth();
        // NaN means no value: key 0 on a link needing recalculation, or any result that is not
        // positive.
        return (slot.GetClassKey() == 0 && link.GetNeedsRecalc()) || !IsPositive(value) ? double.NaN : value;
    }

    private static double GetDensityPerLane(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        // Only totals are divided by the lane count: class-specific simulation values are already
        // used as they are. For example, a total density of 60 on 3 lanes gives 20.
        double density = slot.UsesSimulationResults()
            ? context.GetLinkValue(link, slot.GetIntervalIndex(), slot.GetClassKey(), EvalMetric.Density)
            : link.LinkEvalDensity0;
        if ((slot.GetClassKey() == 0 || !slot.UsesSimulationResults()) && link.NumofLanes > 0)
        {
            density /= link.NumofLanes;
        }

        return density;
    }

    private static double GetVolumeToDemandRatio(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        // Segment-based demand yields NaN, so the link gets no value or colour.
        if (context.GetNetwork().DemandVolumeCalculatedBySegment)
        {
            return double.NaN;
        }

        // For example, a total of 1800 with hourly factor 1 and volume 1500 gives 0.83 after
        // FormatRounded. Only a class key above zero with simulation results divides demand by the
        // lane count.
        double demand = link.DemandVolumeByVehicleType.TotalVolume * context.GetNetwork().DemandHourlyFactor;
        double volume = link.LinkEvalVolume0;
        if (slot.UsesSimulationResults())
        {
            volume = context.GetLinkValue(link, slot.GetIntervalIndex(), slot.GetClassKey(), EvalMetric.Volume);
            if (slot.GetClassKey() > 0 && link.NumofLanes > 0)
            {
                demand /= link.NumofLanes;
            }
        }

        return demand > 0d ? volume / demand : double.NaN;
    }

    private static double GetDemandPerLane(NetworkEvaluationContext context, LinkModel link, SignalSlot slot)
    {
        if (context.GetNetwork().DemandVolumeCalculatedBySegment)
        {
            return double.NaN;
        }

        // Zero capacity yields NaN rather than a division by zero.
        int capacity = link.GetCapacityForLanes();
        return capacity > 0
            ? link.DemandVolumeByVehicleType.TotalVolume * context.GetNetwork().DemandHourlyFactor / capacity
            : double.NaN;
    }

    private static double GetVolume(LinkModel link, int key, bool ownVolume)
    {
        if (ownVolume)
        {
            return link.GetOwnTotalVolume();
        }

        // A key of zero or more needs segment-based demand, and a negative key needs it off. Any
        // mismatch yields NaN.
        if (link.GetNetwork().DemandVolumeCalculatedBySegment != key >= 0)
        {
            return double.NaN;
        }

        return key >= 0 ? link.GetVolumeForKey(key) : link.GetTotalVolumeOfVehicleTypes();
    }
}
