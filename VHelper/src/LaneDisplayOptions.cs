/*
 * Display options for congestion-coloured lanes: the alpha of the green and red ends of the scale
 * and the line width of a free-flowing and of a fully congested link. ColorMapper reads them.
 */
public sealed class LaneDisplayOptions
{
    private byte congestionGreenAlpha = 200;
    private byte congestionRedAlpha = 200;
    private double congestionNormalLinkWidth = 1.0;
    private double congestionMaxLinkWidth = 6.0;

    public byte GetCongestionGreenAlpha() => congestionGreenAlpha;

    public byte GetCongestionRedAlpha() => congestionRedAlpha;

    public double GetCongestionNormalLinkWidth() => congestionNormalLinkWidth;

    public double GetCongestionMaxLinkWidth() => congestionMaxLinkWidth;
}
