/*
 * The car-following values a legend level holds. LegendPresets sets them under the names of the
 * preset tables (width, speed, lane width, minimum and maximum gap) and DrivingBehaviorHelper reads
 * them under the names of the behaviour parameters they are written to. The pairing follows the
 * level the presets mark as the default one (the third, whose values are the model defaults):
 * width 1.5 = standstill distance (w99cc0), speed 4 = following variation (w99cc2), lane width 2 =
 * average standstill distance (w74ax), minimum gap 2 = additive factor (w74bxAdd), maximum gap 3 =
 * multiplicative factor (w74bxMult).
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
