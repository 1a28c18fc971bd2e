/*
 * How a chart shape is drawn: outlined only, filled with the pen brush, or (AU) filled with a
 * transparent brush so it stays hit-testable. UL is the visual builder's name for Fill.
 */
public enum ChartSettings
{
    Outline,
    Fill,
    AU,
    UL = Fill
}
