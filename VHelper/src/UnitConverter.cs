/*
 * Metric/imperial conversions and unit labels from the network's 0/1 unit settings (moved out of
 * Results.cs unchanged, so the network model does not wait for the result stages).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

/// <summary>
/// Conversions use 0.3048 m per foot and 1.609344 km per mile. The setting-to-unit methods throw
/// for settings other than 0 or 1, while the ...IfRequested and ...IfImperial helpers treat any
/// value other than 1 as metric.
/// </summary>
public static class UnitConverter
{
    public static double MetersToFeet(double value)
    {
        return value / 0.3048;
    }

    public static double FeetToMeters(double value)
    {
        return value * 0.3048;
    }

    public static double KilometersToMiles(double value)
    {
        return value / 1.609344;
    }

    public static double MilesToKilometers(double value)
    {
        return value * 1.609344;
    }

    public static double MetersToMiles(double value)
    {
        // 1609.344 m make one mile, so 3218.688 m gives 2.
        return value / 1609.344;
    }

    public static string FormatDistance(double meters, DistanceUnit unit, int decimals)
    {
        // Rejects negative decimals before any conversion. The text is the converted value
        // formatted with a fixed prefix plus the decimals count in the current culture, followed
        // by a separator and the unit label.
        if (decimals < 0)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924152030));
        }

        var converted = ConvertMetersToUnit(meters, unit);
        var label = DistanceUnitLabel(unit);
        return converted.ToString(RuntimeGuard.Lookup(1924406796) + decimals.ToString(), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + label;
    }

    public static double ConvertMetersToUnit(double meters, DistanceUnit unit)
    {
        var selected = unit;
        var current = selected;
        // Km divides by 1000; an enum value outside the four listed throws.
        return current switch
        {
            DistanceUnit.Meter => meters,
            DistanceUnit.Feet => MetersToFeet(meters),
            DistanceUnit.Km => meters / 1000,
            DistanceUnit.Mi => MetersToMiles(meters),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924152003)),
        };
    }

    public static string DistanceUnitLabel(DistanceUnit unit)
    {
        var selected = unit;
        var current = selected;
        return current switch
        {
            DistanceUnit.Meter => RuntimeGuard.Lookup(1924532087),
            DistanceUnit.Feet => RuntimeGuard.Lookup(1924532095),
            DistanceUnit.Km => RuntimeGuard.Lookup(1924532050),
            DistanceUnit.Mi => RuntimeGuard.Lookup(1924532037),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151860)),
        };
    }

    public static DistanceUnit ToShortDistanceUnit(int setting)
    {
        var selected = setting;
        var current = selected;
        // 0 means metres and 1 means feet; any other setting throws, and so do ShortDistanceLabel
        // and FormatDistanceFor.
        return current switch
        {
            0 => DistanceUnit.Meter,
            1 => DistanceUnit.Feet,
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151865)),
        };
    }

    public static DistanceUnit ToLongDistanceUnit(int setting)
    {
        var selected = setting;
        var current = selected;
        // 0 means kilometres and 1 means miles; any other setting throws.
        return current switch
        {
            0 => DistanceUnit.Km,
            1 => DistanceUnit.Mi,
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151842)),
        };
    }

    public static string ShortDistanceLabel(int setting)
    {
        return DistanceUnitLabel(ToShortDistanceUnit(setting));
    }

    public static string LongDistanceLabel(int setting)
    {
        return DistanceUnitLabel(ToLongDistanceUnit(setting));
    }

    public static string SpeedUnitLabel(int setting)
    {
        var selected = setting;
        var current = selected;
        return current switch
        {
            0 => RuntimeGuard.Lookup(1924532044),
            1 => RuntimeGuard.Lookup(1924532401),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151831)),
        };
    }

    public static double ToMilesIfRequested(double value, int setting)
    {
        // Only setting 1 converts; any other value is returned unchanged.
        return setting == 1 ? KilometersToMiles(value) : value;
    }

    public static double ToKilometersIfRequested(double value, int setting)
    {
        // Works the opposite way to ToMilesIfRequested: setting 1 returns the value unchanged, and
        // any other setting multiplies by 1.609344.
        return setting == 1 ? value : MilesToKilometers(value);
    }

    public static double SpeedToUnit(double value, int setting)
    {
        return setting == 1 ? MetersPerSecondToMph(value) : MetersPerSecondToKmh(value);
    }

    public static double ComputeSpeed(double meters, double seconds, int setting)
    {
        // Distance is in miles for setting 1 and kilometres otherwise, and the rate is scaled from
        // per second to per hour. Example: 1000 m in 60 s at setting 0 gives 1 / 60 * 3600 = 60.
        // Zero seconds gives infinity or NaN rather than an exception, as with any double
        // division.
        var distance = setting == 1 ? MetersToMiles(meters) : meters / 1000;
        return distance / seconds * 3600;
    }

    public static double FromMetersIfImperial(double value, int setting)
    {
        return setting == 1 ? MetersToFeet(value) : value;
    }

    public static double ToMetersIfImperial(double value, int setting)
    {
        return setting == 1 ? FeetToMeters(value) : value;
    }

    public static string FormatDistanceFor(double meters, int setting)
    {
        return FormatDistance(meters, ToShortDistanceUnit(setting), 0);
    }

    public static string FormatSpeedFor(double meters, int setting)
    {
        // The input is metres, formatted in long units (kilometres or miles) to two decimals; no
        // time is involved.
        return FormatDistance(meters, ToLongDistanceUnit(setting), 2);
    }

    public static double MphToMetersPerSecond(double value)
    {
        // Example: 36 mph gives 36 * 1.609344 / 3.6 = 16.09344 m/s.
        return value * 1.609344 / 3.6;
    }

    public static double MetersPerSecondToMph(double value)
    {
        // Example: 10 m/s gives 36 km/h, and 36 / 1.609344 ≈ 22.37 mph.
        return value * 3.6 / 1.609344;
    }

    public static double KmhToMetersPerSecond(double value)
    {
        return value / 3.6;
    }

    public static double MetersPerSecondToKmh(double value)
    {
        return value * 3.6;
    }
}
