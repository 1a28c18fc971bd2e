/*
 * Holds scaling data in plain fields: two scales that start at 1, an optional factor that starts
 * unset, and two int-keyed factor dictionaries that stay null until set.
 */
using MapControl;
using System.Collections.Generic;
using System.Windows;
using VHelper;

public sealed class FactorSet
{
    private double? _optionalFactor;

    /// <summary>
    /// The setters store the given dictionary reference itself, so changes the caller later makes
    /// through its own reference show up here too.
    /// </summary>
    private Dictionary<int, double> _primaryFactors;

    private Dictionary<int, double> _secondaryFactors;

    private double _primaryScale = 1d;

    private double _secondaryScale = 1d;

    public FactorSet() { }

    public double GetPrimaryScale()
    {
        return _primaryScale;
    }
    public void SetPrimaryScale(double value)
    {
        _primaryScale = value;
    }
    public double GetSecondaryScale()
    {
        return _secondaryScale;
    }
    public void SetSecondaryScale(double value)
    {
        _secondaryScale = value;
    }

    public double? GetOptionalFactor()
    {
        return _optionalFactor;
    }
    public void SetOptionalFactor(double? value)
    {
        _optionalFactor = value;
    }
    public Dictionary<int, double> GetPrimaryFactors()
    {
        return _primaryFactors;
    }
    public void SetPrimaryFactors(Dictionary<int, double> value)
    {
        _primaryFactors = value;
    }
    public Dictionary<int, double> GetSecondaryFactors()
    {
        return _secondaryFactors;
    }
    public void SetSecondaryFactors(Dictionary<int, double> value)
    {
        _secondaryFactors = value;
    }
}
