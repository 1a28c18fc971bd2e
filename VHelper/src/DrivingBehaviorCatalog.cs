/*
 * Holds a fixed, sorted list of agency presets and builds each preset's driving-behaviour
 * parameter rows, with bounds chosen by which preset key is passed in. BuildParameters is the hub:
 * DefaultParameters and SaveParameters both call it, and it accepts only keys carried by an entry
 * of DrivingBehaviorAgencies. SaveParameters writes the metric bounds of those rows into user
 * settings under keys built from each row's section name. ApplyParameters takes the bounds from a
 * ParameterTable instead and writes them into every driving behaviour of a network through
 * reflection. For each parameter it sets the minimum and maximum, a lock flag for special types,
 * and a range line in the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VHelper;
using VHelper.Properties;

/// <summary>
/// 提供驾驶行为参数的定义、保存与应用。
/// </summary>
internal static partial class DrivingBehaviorCatalog
{
    /// <summary>
    /// Sorted by Name, ordinal and case-insensitive, so the order callers see does not
    /// follow the order written here. This field must be initialised before DefaultParameters,
    /// because BuildParameters searches it. Initialisers in the same file run in textual order, so
    /// it is declared first.
    /// </summary>
    public static readonly IReadOnlyList<DrivingBehaviorAgency> DrivingBehaviorAgencies = Array.AsReadOnly(new DrivingBehaviorAgency[]
    {
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924407083), RuntimeGuard.Lookup(1924425127), RuntimeGuard.Lookup(1924425117), RuntimeGuard.Lookup(1924425016)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924407068), RuntimeGuard.Lookup(1924425041), RuntimeGuard.Lookup(1924425032), RuntimeGuard.Lookup(1924425429)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924424057), RuntimeGuard.Lookup(1924425260), RuntimeGuard.Lookup(1924425247), RuntimeGuard.Lookup(1924425285)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924425697), RuntimeGuard.Lookup(1924425685), RuntimeGuard.Lookup(1924425676), RuntimeGuard.Lookup(1924425594)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924407043), RuntimeGuard.Lookup(1924425904), RuntimeGuard.Lookup(1924425898), RuntimeGuard.Lookup(1924425922)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924407156), RuntimeGuard.Lookup(1924425806), RuntimeGuard.Lookup(1924426149), RuntimeGuard.Lookup(1924426081)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924407161), RuntimeGuard.Lookup(1924426448), RuntimeGuard.Lookup(1924426433), RuntimeGuard.Lookup(1924426271)),
        new DrivingBehaviorAgency(RuntimeGuard.Lookup(1924426729), RuntimeGuard.Lookup(1924426718), RuntimeGuard.Lookup(1924426699), RuntimeGuard.Lookup(1924426939)),
    }.OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase).ToArray());

    /// <summary>
    /// Uses the key of the first agency written above, without alternate defaults. Rows whose
    /// section name is null are dropped, so every row ApplyParameters iterates has a name to look
    /// up in the table and to build property names from.
    /// </summary>
    public static readonly IReadOnlyList<BehaviorParameter> DefaultParameters = BuildParameters(RuntimeGuard.Lookup(1924407083), false)
        .Where(parameter => parameter.GetSectionName() != null)
        .ToArray();

    /// <summary>
    /// 按指定偏好前缀构造全部参数定义。
    /// </summary>
    public static IReadOnlyList<BehaviorParameter> BuildParameters(string preferencePrefix, bool alternateDefaults)
    {
        // Only exact, ordinal matches against an agency's Id pass. An unknown key,
        // or one that differs only in case, throws before any row is built.
        if (!DrivingBehaviorAgencies.Any(agency => agency.Id == preferencePrefix))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924426790), RuntimeGuard.Lookup(1924426781));
        }

        // These flags pick the bounds of the six fixed rows, and one key can set several of them:
        // both open-limit keys also count as the compact group. For example, with the second
        // agency's key and alternateDefaults false, the first row gets 4 and 5.5, the fourth gets
        // 3.28 and 9.84, and the fifth and sixth get 1 to 3.75 and 2 to 4.75.
        bool isSecondAgency = preferencePrefix == RuntimeGuard.Lookup(1924407068);
        bool isCompactGroup = isSecondAgency
            || preferencePrefix == RuntimeGuard.Lookup(1924407156)
            || preferencePrefix == RuntimeGuard.Lookup(1924407161);
        bool hasOpenLimits = preferencePrefix == RuntimeGuard.Lookup(1924407156)
            || preferencePrefix == RuntimeGuard.Lookup(1924407161);
        bool isNarrowType = preferencePrefix == RuntimeGuard.Lookup(1924407043);
        bool hasNoHeadwayLimits = preferencePrefix == RuntimeGuard.Lookup(1924424057)
            || preferencePrefix == RuntimeGuard.Lookup(1924425697);

        // Only the first and fourth rows can have a null second value while their first value
        // stays set. Their seventh argument follows the same open-limit condition. These are the
        // two rows that SaveParameters handles specially by section name.
        var parameters = new BehaviorParameter[]
        {
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924552808),
                RuntimeGuard.Lookup(1924561951),
                RuntimeGuard.Lookup(1924426758),
                true,
                alternateDefaults ? 4.92 : (isCompactGroup ? 4d : 4.5),
                alternateDefaults || hasOpenLimits ? null : 5.5,
                alternateDefaults || hasOpenLimits,
                null,
                null),
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924553036),
                RuntimeGuard.Lookup(1924562011),
                RuntimeGuard.Lookup(1924426868),
                false,
                alternateDefaults ? (isNarrowType ? 0.8 : 0.9) : (isCompactGroup ? 0.7 : 0.85),
                isCompactGroup ? 3d : (alternateDefaults ? 1.5 : 1.05),
                false,
                null,
                null),
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924553398),
                RuntimeGuard.Lookup(1924562354),
                RuntimeGuard.Lookup(1924426874),
                true,
                alternateDefaults ? 13.12 : 6.56,
                alternateDefaults ? 39.37 : 22.97,
                false,
                null,
                null),
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924562290),
                RuntimeGuard.Lookup(1924562290),
                RuntimeGuard.Lookup(1924426856),
                true,
                hasNoHeadwayLimits ? null : 3.28,
                hasNoHeadwayLimits || hasOpenLimits ? null : (isSecondAgency ? 9.84 : 6.56),
                hasOpenLimits,
                null,
                null),
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924562278),
                RuntimeGuard.Lookup(1924562278),
                RuntimeGuard.Lookup(1924426847),
                false,
                hasNoHeadwayLimits ? null : (isCompactGroup ? 1d : 2d),
                hasNoHeadwayLimits ? null : (hasOpenLimits ? 3.5 : (isSecondAgency ? 3.75 : 2.2)),
                false,
                null,
                null),
            new BehaviorParameter(
                RuntimeGuard.Lookup(1924562263),
                RuntimeGuard.Lookup(1924562263),
                RuntimeGuard.Lookup(1924426831),
                false,
                hasNoHeadwayLimits ? null : (isCompactGroup ? 2d : 2.8),
                hasNoHeadwayLimits ? null : (hasOpenLimits ? 4.5 : (isSecondAgency ? 4.75 : 3.3)),
                false,
                null,
                null),
        };

        // The preset-specific rows from CreateRows always follow the six fixed rows. The combined
        // array is wrapped read-only, so callers cannot replace entries.
        return Array.AsReadOnly(parameters.Concat(CreateRows(preferencePrefix)).ToArray());
    }

    /// <summary>
    /// Builds a row with no bounds whose description states the value twice: converted to metres
    /// with feet * 0.3048, then in the given feet. For example, feet 10 gives 3.048 and 10, each
    /// passed through FormatNumber. The name is used for both name arguments.
    /// </summary>
    private static BehaviorParameter CreateSpeedParameter(string name, string caption, double feet)
    {
        return new BehaviorParameter(
            name,
            name,
            caption,
            true,
            null,
            null,
            false,
            RuntimeGuard.Lookup(1924405893),
            RuntimeGuard.Lookup(1924427198) + BehaviorParameter.FormatNumber(feet * 0.3048)
                + RuntimeGuard.Lookup(1924427169) + BehaviorParameter.FormatNumber(feet)
                + RuntimeGuard.Lookup(1924427153));
    }

    /// <summary>
    /// When withoutLimits is true, both bounds become null whatever minimum and maximum hold. The
    /// seventh argument is always false for these rows.
    /// </summary>
    private static BehaviorParameter CreateParameter(
        string name,
        string caption,
        bool withoutLimits,
        double minimum,
        double maximum,
        bool isPrimary,
        string unit,
        string description)
    {
        return new BehaviorParameter(
            name,
            name,
            caption,
            isPrimary,
            withoutLimits ? null : minimum,
            withoutLimits ? null : maximum,
            false,
            unit,
            description);
    }

    /// <summary>
    /// Both name arguments are null, so the row carries only a caption. When description is null,
    /// fixed text is used in its place.
    /// </summary>
    private static BehaviorParameter CreateLabelParameter(string caption, string description)
    {
        return new BehaviorParameter(
            null,
            null,
            caption,
            false,
            null,
            null,
            false,
            null,
            description ?? RuntimeGuard.Lookup(1924407103));
    }

    /// <summary>
    /// 将指定前缀的参数默认值写入设置。
    /// </summary>
    public static void SaveParameters(Settings settings, string preferencePrefix, bool alternateDefaults)
    {
        foreach (BehaviorParameter parameter in BuildParameters(preferencePrefix, alternateDefaults))
        {
            // A row is saved only if it has a section name and a metric first value. Rows failing
            // either check leave any earlier settings under their keys untouched.
            if (parameter.GetSectionName() == null || !parameter.GetMetricFirstValue().HasValue)
            {
                continue;
            }

            settings[parameter.GetSectionName() + RuntimeGuard.Lookup(1924552775)] = parameter.GetMetricFirstValue().Value;
            // The upper-bound key is written only when a second value exists. When it is null, any
            // value already stored under that key stays as it was.
            if (parameter.GetMetricSecondValue().HasValue)
            {
                settings[parameter.GetSectionName() + RuntimeGuard.Lookup(1924553140)] = parameter.GetMetricSecondValue().Value;
            }

            // Only for the first and fourth fixed rows, whose upper bound can be open, does this
            // store whether the upper bound is missing and the row's optional flag.
            if (parameter.GetSectionName() == RuntimeGuard.Lookup(1924552808)
                || parameter.GetSectionName() == RuntimeGuard.Lookup(1924562290))
            {
                settings[parameter.GetSectionName() + RuntimeGuard.Lookup(1924553125)] = !parameter.GetMetricSecondValue().HasValue;
                settings[parameter.GetSectionName() + RuntimeGuard.Lookup(1924553117)] = parameter.IsOptional();
            }
        }
    }

    /// <summary>
    /// The two bounds may arrive in either order and are sorted first. A tolerance of 1e-06 absorbs
    /// rounding. For example, with value 4.5 and bounds 5.5 and 4.5, exclusiveLower true reports
    /// outside because 4.5 &lt;= 4.500001. With exclusiveLower false it reports inside, since 4.5
    /// is neither below 4.499999 nor above 5.500001.
    /// </summary>
    internal static bool IsOutsideBounds(double value, double firstBound, double secondBound, bool exclusiveLower)
    {
        double lower = Math.Min(firstBound, secondBound);
        double upper = Math.Max(firstBound, secondBound);
        return (exclusiveLower ? value <= lower + 1e-06 : value < lower - 1e-06) || value > upper + 1e-06;
    }

    /// <summary>
    /// Rows whose setting name starts with either prefix apply only to behaviours with the matching
    /// carFollowModType, compared case-insensitively. Every other row applies to all behaviours.
    /// </summary>
    internal static bool AppliesTo(BehaviorParameter parameter, VISSIMDrivingBehavior behavior)
    {
        if (parameter.GetSettingName().StartsWith(RuntimeGuard.Lookup(1924427253), StringComparison.Ordinal))
        {
            return string.Equals(behavior.carFollowModType, RuntimeGuard.Lookup(1924562609), StringComparison.OrdinalIgnoreCase);
        }

        if (parameter.GetSettingName().StartsWith(RuntimeGuard.Lookup(1924562595), StringComparison.Ordinal))
        {
            return string.Equals(behavior.carFollowModType, RuntimeGuard.Lookup(1924562247), StringComparison.OrdinalIgnoreCase);
        }

        return true;
    }

    /// <summary>
    /// 将参数表中的上下限写入路网的全部驾驶行为，并在说明中附上取值范围。
    /// </summary>
    public static void ApplyParameters(VISSIMNetwork network, ParameterTable table)
    {
        // A null network returns before the table is checked, so a null table with a null network
        // does not throw.
        if (network == null)
        {
            return;
        }

        if (table == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924427263));
        }

        Type behaviorType = typeof(VISSIMDrivingBehavior);
        foreach (VISSIMDrivingBehavior behavior in network.DrivingBehaviorTypes.Values)
        {
            foreach (BehaviorParameter parameter in DefaultParameters)
            {
                // Adjustable and locked flags are read only for special types. For other types
                // both stay false, so their maximum is always finite and they never get a lock
                // property written.
                bool isSpecial = ParameterTable.IsSpecialType(parameter.GetSectionName());
                ParameterTable.ParameterEntry entry = table[parameter.GetSectionName()];
                bool unbounded = isSpecial && entry.IsAdjustable;
                bool locked = isSpecial && entry.IsLocked;
                // Only metric rows are converted, and only when the network's ShortDistanceUnit is
                // 1. Table values are taken as metres and scaled by MetersToFeet(1).
                bool convertToFeet = parameter.IsMetric() && network.ShortDistanceUnit == 1;
                double factor = convertToFeet ? UnitConverter.MetersToFeet(1d) : 1d;
                double minimum = entry.Minimum * factor;
                // An adjustable special row gets positive infinity as its maximum, while its
                // description shows no upper bound because null is passed to FormatRange.
                double maximum = unbounded ? double.PositiveInfinity : entry.Maximum * factor;

                // Property names are the setting name plus a fixed suffix. Each such property must
                // exist on VISSIMDrivingBehavior, or GetProperty returns null and the SetValue
                // call throws.
                behaviorType.GetProperty(parameter.GetSettingName() + RuntimeGuard.Lookup(1924548118)).SetValue(behavior, minimum);
                behaviorType.GetProperty(parameter.GetSettingName() + RuntimeGuard.Lookup(1924548102)).SetValue(behavior, maximum);
                if (isSpecial)
                {
                    behaviorType.GetProperty(parameter.GetSettingName() + RuntimeGuard.Lookup(1924548159)).SetValue(behavior, locked);
                }

                // An empty unit suffix adds no unit text. When converting to feet, one token of
                // the suffix is swapped so the unit matches the converted numbers.
                string unit = parameter.GetUnitSuffix().Length == 0
                    ? string.Empty
                    : RuntimeGuard.Lookup(1924540373) + (convertToFeet
                        ? parameter.GetUnitSuffix().Replace(RuntimeGuard.Lookup(1924532087), RuntimeGuard.Lookup(1924532095))
                        : parameter.GetUnitSuffix());
                PropertyInfo descriptionProperty = behaviorType.GetProperty(parameter.GetSettingName() + RuntimeGuard.Lookup(1924548200));
                // The existing description, with null treated as empty, has every match of the
                // pattern removed before the new range line is appended on a line of its own.
                string description = Regex.Replace(
                    (string)descriptionProperty.GetValue(behavior) ?? string.Empty,
                    RuntimeGuard.Lookup(1924427232),
                    string.Empty);
                descriptionProperty.SetValue(
                    behavior,
                    string.Concat(
                        description,
                        Environment.NewLine,
                        RuntimeGuard.Lookup(1924427202),
                        BehaviorParameter.FormatRange(minimum, unbounded ? null : maximum, locked),
                        unit));
            }
        }
    }
}
