/*
 * Bundles what a drawing pass over a network needs: the network, the target DrawingVisual, the
 * scale, the visual builder, the file, the display settings and an optional lookup state. Every
 * field is readonly and set once in the internal constructor, so a context never changes after it
 * is created. The public constructor forwards with no settings and no lookup state. Callers read
 * the parts back through getters, and GetContextOrDefault always returns a non-null lookup state.
 */
using System;

public sealed class NetworkRenderContext
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly VHelper.VISSIMNetwork network;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Windows.Media.DrawingVisual visual;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly double scale;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly VHelper.VISSIMVisualBuilder visualBuilder;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly VHelper.VHelperFile file;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly DisplaySettings settings;

    private readonly LookupState lookupState;

    public NetworkRenderContext(VHelper.VISSIMNetwork network, System.Windows.Media.DrawingVisual visual, double scale, VHelper.VISSIMVisualBuilder visualBuilder, VHelper.VHelperFile file) : this(network, visual, scale, visualBuilder, file, null)
    {

    }

    internal NetworkRenderContext(VHelper.VISSIMNetwork network, System.Windows.Media.DrawingVisual visual, double scale, VHelper.VISSIMVisualBuilder visualBuilder, VHelper.VHelperFile file, DisplaySettings settings, LookupState lookupState = null)
    {
        // lookupState is stored even when it is null; GetContextOrDefault supplies an empty one
        // when it is read.
        this.lookupState = lookupState;
        // Network, visual, builder and file are required and throw ArgumentNullException when
        // null, while scale is taken as passed with no range check.
        this.network = network ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924200563));
        this.visual = visual ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924200548));
        this.scale = scale;
        this.visualBuilder = visualBuilder ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924200553));
        this.file = file ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924200530));
        // This must stay after the file assignment. When no settings are given, defaults are built
        // from the application settings and the VHelperFile property, which reads this.file.
        this.settings = settings ?? DisplaySettings.Create(VHelper.Properties.Settings.Default, VHelperFile);
    }

    public VHelper.VISSIMNetwork GetNetwork()
    {
        return this.network;
    }

    public System.Windows.Media.DrawingVisual GetVisual()
    {
        return this.visual;
    }

    public double GetScale()
    {
        return this.scale;
    }

    public VHelper.VISSIMVisualBuilder GetVisualBuilder()
    {
        return this.visualBuilder;
    }

    public VHelper.VHelperFile VHelperFile
    {
        get
        {
            return this.file;
        }
    }

    internal DisplaySettings GetSettings()
    {
        return this.settings;
    }

    public LookupState GetContextOrDefault()
    {
        return lookupState ?? LookupState.Empty();
    }
}
