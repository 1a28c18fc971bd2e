/// <summary>
/// Holds one labelled span of a travel time measurement, from Start to End. Its values can be read
/// publicly but set only from inside the assembly, and the backing fields are hidden from debugger
/// windows, so only the accessors show.
/// </summary>
public sealed class MeasurementSegment {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string label; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.TravelTimeMeasurement measurement; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double start; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double end;

    public string GetLabel() => label;
    internal void SetLabel(string value) => label = value; public VHelper.TravelTimeMeasurement Measurement {
        get => measurement;
        internal set => measurement = value;
    }

    public double Start {
        get => start;
        internal set => start = value;
    }

    public double End {
        get => end;
        internal set => end = value;
    }
}
