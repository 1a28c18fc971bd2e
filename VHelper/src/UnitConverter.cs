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
        var result = value / 0.3048;
        return result;
    }

    public static double FeetToMeters(double value)
    {
        var result = value * 0.3048;
        return result;
    }

    public static double KilometersToMiles(double value)
    {
        var result = value / 1.609344;
        return result;
    }

    public static double MilesToKilometers(double value)
    {
        var result = value * 1.609344;
        return result;
    }

    public static double MetersToMiles(double value)
    {
        // 1609.344 m make one mile, so 3218.688 m gives 2.
        var result = value / 1609.344;
        return result;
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
        var text = converted.ToString(RuntimeGuard.Lookup(1924406796) + decimals.ToString(), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + label;
        return text;
    }

    public static double ConvertMetersToUnit(double meters, DistanceUnit unit)
    {
        var selected = unit;
        var current = selected;
        // Km divides by 1000; an enum value outside the four listed throws.
        var result = current switch
        {
            DistanceUnit.Meter => meters,
            DistanceUnit.Feet => MetersToFeet(meters),
            DistanceUnit.Km => meters / 1000,
            DistanceUnit.Mi => MetersToMiles(meters),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924152003)),
        };
        return result;
    }

    public static string DistanceUnitLabel(DistanceUnit unit)
    {
        var selected = unit;
        var current = selected;
        var label = current switch
        {
            DistanceUnit.Meter => RuntimeGuard.Lookup(1924532087),
            DistanceUnit.Feet => RuntimeGuard.Lookup(1924532095),
            DistanceUnit.Km => RuntimeGuard.Lookup(1924532050),
            DistanceUnit.Mi => RuntimeGuard.Lookup(1924532037),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151860)),
        };
        return label;
    }

    public static DistanceUnit ToShortDistanceUnit(int setting)
    {
        var selected = setting;
        var current = selected;
        // 0 means metres and 1 means feet; any other setting throws, and so do ShortDistanceLabel
        // and FormatDistanceFor.
        var unit = current switch
        {
            0 => DistanceUnit.Meter,
            1 => DistanceUnit.Feet,
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151865)),
        };
        return unit;
    }

    public static DistanceUnit ToLongDistanceUnit(int setting)
    {
        var selected = setting;
        var current = selected;
        // 0 means kilometres and 1 means miles; any other setting throws.
        var unit = current switch
        {
            0 => DistanceUnit.Km,
            1 => DistanceUnit.Mi,
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151842)),
        };
        return unit;
    }

    public static string ShortDistanceLabel(int setting)
    {
        var label = DistanceUnitLabel(ToShortDistanceUnit(setting));
        return label;
    }

    public static string LongDistanceLabel(int setting)
    {
        var label = DistanceUnitLabel(ToLongDistanceUnit(setting));
        return label;
    }

    public static string SpeedUnitLabel(int setting)
    {
        var selected = setting;
        var current = selected;
        var label = current switch
        {
            0 => RuntimeGuard.Lookup(1924532044),
            1 => RuntimeGuard.Lookup(1924532401),
            _ => throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924151831)),
        };
        return label;
    }

    public static double ToMilesIfRequested(double value, int setting)
    {
        // Only setting 1 converts; any other value is returned unchanged.
        var result = setting == 1 ? KilometersToMiles(value) : value;
        return result;
    }

    public static double ToKilometersIfRequested(double value, int setting)
    {
        // Works the opposite way to ToMilesIfRequested: setting 1 returns the value unchanged, and
        // any other setting multiplies by 1.609344.
        var result = setting == 1 ? value : MilesToKilometers(value);
        return result;
    }

    public static double SpeedToUnit(double value, int setting)
    {
        var result = setting == 1 ? MetersPerSecondToMph(value) : MetersPerSecondToKmh(value);
        return result;
    }

    public static double ComputeSpeed(double meters, double seconds, int setting)
    {
        // Distance is in miles for setting 1 and kilometres otherwise, and the rate is scaled from
        // per second to per hour. Example: 1000 m in 60 s at setting 0 gives 1 / 60 * 3600 = 60.
        // Zero seconds gives infinity or NaN rather than an exception, as with any double
        // division.
        var distance = setting == 1 ? MetersToMiles(meters) : meters / 1000;
        var speed = distance / seconds * 3600;
        return speed;
    }

    public static double FromMetersIfImperial(double value, int setting)
    {
        var result = setting == 1 ? MetersToFeet(value) : value;
        return result;
    }

    public static double ToMetersIfImperial(double value, int setting)
    {
        var result = setting == 1 ? FeetToMeters(value) : value;
        return result;
    }

    public static string FormatDistanceFor(double meters, int setting)
    {
        var text = FormatDistance(meters, ToShortDistanceUnit(setting), 0);
        return text;
    }

    public static string FormatSpeedFor(double meters, int setting)
    {
        // The input is metres, formatted in long units (kilometres or miles) to two decimals; no
        // time is involved.
        var text = FormatDistance(meters, ToLongDistanceUnit(setting), 2);
        return text;
    }

    public static double MphToMetersPerSecond(double value)
    {
        // Example: 36 mph gives 36 * 1.609344 / 3.6 = 16.09344 m/s.
        var result = value * 1.609344 / 3.6;
        return result;
    }

    public static double MetersPerSecondToMph(double value)
    {
        // Example: 10 m/s gives 36 km/h, and 36 / 1.609344 ≈ 22.37 mph.
        var result = value * 3.6 / 1.609344;
        return result;
    }

    public static double KmhToMetersPerSecond(double value)
    {
        var result = value / 3.6;
        return result;
    }

    public static double MetersPerSecondToKmh(double value)
    {
        var result = value * 3.6;
        return result;
    }
}
