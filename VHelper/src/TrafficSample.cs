/*
 * Plain mutable sample tying a link, point and lane to distance, speed and density.
 */
using VHelper;

internal sealed class TrafficSample {
    public LinkModel Link;

    public System.Windows.Point Position;

    public double Distance;

    public int Lane;

    public double Speed;

    public double Density;
}
