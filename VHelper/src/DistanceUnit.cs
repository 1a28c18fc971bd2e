/*
 * Unit a distance is shown in. Meters, Kilometers and Miles are the same units under the names the
 * map view's scale bar uses.
 */
public enum DistanceUnit
{
    Meter,
    Feet,
    Km,
    Mi,
    Meters = Meter,
    Kilometers = Km,
    Miles = Mi
}
