/*
 * The car-following values a legend level holds. LegendPresets sets them under the names of the
 * preset tables (width, speed, lane width, minimum and maximum gap) and DrivingBehaviorHelper reads
 * them under the names of the behaviour parameters they are written to. The pairing follows the
 * third level of each preset, whose values are VISSIMDrivingBehavior's stored defaults: width 1.5 =
 * standstill distance (w99cc0_Default), speed 4 = following variation (w99cc2_Default), lane width
 * 2 = average standstill distance (w74ax_Default), minimum gap 2 = additive factor
 * (w74bxAdd_Default), maximum gap 3 = multiplicative factor (w74bxMult_Default).
 */
internal sealed partial class SeriesEntry
{
    double _standstillDistance;
    double _followingVariation;
    double _averageStandstillDistance;
    double _additiveFactor;
    double _multiplicativeFactor;

    public void SetWidth(double value) { _standstillDistance = value; }
    public double GetStandstillDistance() { return _standstillDistance; }
    public void SetSpeed(double value) { _followingVariation = value; }
    public double GetFollowingVariation() { return _followingVariation; }
    public void SetLaneWidth(double value) { _averageStandstillDistance = value; }
    public double GetAverageStandstillDistance() { return _averageStandstillDistance; }
    public void SetMinGap(double value) { _additiveFactor = value; }
    public double GetAdditiveFactor() { return _additiveFactor; }
    public void SetMaxGap(double value) { _multiplicativeFactor = value; }
    public double GetMultiplicativeFactor() { return _multiplicativeFactor; }
}
