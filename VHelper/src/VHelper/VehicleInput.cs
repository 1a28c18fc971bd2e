/*
 * A vehicle input of the network: the volume that enters on one link during one time interval,
 * with the vehicle composition it draws from. The network keeps them under their key (the input
 * number and the interval start) and hands itself to each after loading.
 */
public sealed partial class VehicleInput
{
    private VHelper.VISSIMNetwork network;

    public Position2 Key { get; set; }

    /// <summary>The input number, shared by the input's rows of every time interval.</summary>
    public long ID => Key.Number;

    public string Name { get; set; }

    public long LinkID { get; set; }

    public double Volume { get; set; }

    /// <summary>The number of the vehicle composition the input uses.</summary>
    public int Composition { get; set; }

    public double RelativeFlow { get; set; }

    public int TimeIntervalID { get; set; }

    public int StartTime { get; set; }

    public int EndTime { get; set; }

    /// <summary>Whether the volume continues from the previous time interval.</summary>
    public bool Cont { get; set; }

    /// <summary>The volume type written with the input (exact or stochastic).</summary>
    public string VolType { get; set; }

    public VHelper.VISSIMNetwork GetNetwork() => network;

    public void SetNetwork(VHelper.VISSIMNetwork value) => network = value;
}
