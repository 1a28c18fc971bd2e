/*
 * Mutable record tying a link ID to a lane, a position and an offset. Every setter stores its
 * value unchecked, so negative lanes or offsets pass through as given.
 */
using VHelper;

public sealed class LinkRecord4 {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long linkId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int lane;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Windows.Point position;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double offset;

    /// <summary>
    /// This is the only value exposed as a property rather than a Get/Set pair, so it is the only
    /// one WPF data binding or an object initializer can reach.
    /// </summary>
    public long LinkID {
        get {
            return this.linkId;
        }
        set {
            this.linkId = value;
        }
    }

    public int GetLane() {
        return this.lane;
    }

    public void SetLane(int value) {
        this.lane = value;
    }

    public System.Windows.Point GetPosition() {
        return this.position;
    }

    public void SetPosition(System.Windows.Point value) {
        this.position = value;
    }

    public double GetOffset() {
        return this.offset;
    }

    public void SetOffset(double value) {
        this.offset = value;
    }
}
