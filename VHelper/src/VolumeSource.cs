/// <summary>
/// Bottleneck discharge rate and source information
/// </summary>
public sealed class VolumeSource {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string source;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double volume;

    public VolumeSource() {
    }

    /// <summary>
    /// Leaves Name null. The three-argument overload runs this constructor first and then sets the
    /// name.
    /// </summary>
    public VolumeSource(string source, double volume) {
        Source = source;
        Volume = volume;
    }

    public VolumeSource(string source, double volume, string name) : this(source, volume) {
        Name = name;
    }

    public string Source {
        get => source;
        set => source = value;
    }

    public string Name {
        get => name;
        set => name = value;
    }

    public double Volume {
        get => volume;
        set => volume = value;
    }

    /// <summary>
    /// Joins the three values with '|'. A null field becomes empty, and Volume formats with the
    /// current culture, so ("A", 1.5, "B") gives A|B|1.5 where the decimal mark is a dot.
    /// </summary>
    public override string ToString() {
        return this.Source + "|" + this.Name + "|" + this.Volume.ToString();
    }

    /// <summary>
    /// Returns the same constant text regardless of the instance's values.
    /// </summary>
    public string GetLabel() {
        return "BottleneckDischargeSource";
    }
}
