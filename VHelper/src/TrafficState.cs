/// <summary>
/// Immutable density, volume and speed set only through the constructor; Undefined is NaN in all
/// three, so == against it is always false, and double.IsNaN must be used instead.
/// </summary>
public struct TrafficState {
    public TrafficState(double density, double volume, double speed) {
        Density = density;
        Volume = volume;
        Speed = speed;
    }

    public static readonly TrafficState Undefined = new TrafficState(double.NaN, double.NaN, double.NaN);

    public double Density { get; }

    public double Volume { get; }

    public double Speed { get; }
}
