/// <summary>
/// Holds the settings that steer route and link counting: flags, two enum choices and two numeric
/// limits, read and written through paired Get/Set methods. Nothing is computed here, and no setter
/// checks its argument, so every value is stored as given and returned unchanged. Several pairs are
/// internal, so only code in the same assembly can change hidden-item skipping, temp keeping,
/// one-way allowance and the distance limit.
/// </summary>
public sealed class CountingOptions
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool split;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool validateLinks;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool showLabels;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool skipHidden;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool keepTemp;

    /// <summary>
    /// A new instance starts with useBestRoute, warnings and allowOneWay on, while split,
    /// validateLinks, showLabels, skipHidden and keepTemp start false.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool useBestRoute = true;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool warnings = true;

    /// <summary>
    /// This enum default, with unroutedChoice below, gives counting a defined mode and policy
    /// before any setter is called.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.WholeLinkCountingMode wholeLinkCounting = VHelper.WholeLinkCountingMode.UniqueVehiclePaths;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool allowOneWay = true;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.UnroutedChoicePolicy unroutedChoice = VHelper.UnroutedChoicePolicy.RequireUnambiguous;

    /// <summary>
    /// The default iteration limit is 200,000, and SetMaxIterations accepts any int, including zero
    /// or a negative value, without adjusting it.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int maxIterations = 200_000;

    /// <summary>
    /// This is held as a long because the default of 4,000,000,000 exceeds int.MaxValue
    /// (2,147,483,647) and would not fit in an int.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long maxDistance = 4_000_000_000L;

    public CountingOptions()
    {

    }

    public bool GetUseBestRoute()
    {
        return this.useBestRoute;
    }

    public void SetUseBestRoute(bool enabled)
    {
        this.useBestRoute = enabled;
    }

    public bool GetSplit()
    {
        return this.split;
    }

    public void SetSplit(bool enabled)
    {
        this.split = enabled;
    }

    public bool GetWarnings()
    {
        return this.warnings;
    }

    public void SetWarnings(bool enabled)
    {
        this.warnings = enabled;
    }

    public VHelper.WholeLinkCountingMode GetWholeLinkCounting()
    {
        return this.wholeLinkCounting;
    }

    /// <summary>
    /// Any WholeLinkCountingMode value is stored as is, including one cast from an integer the enum
    /// does not define.
    /// </summary>
    public void SetWholeLinkCounting(VHelper.WholeLinkCountingMode mode)
    {
        this.wholeLinkCounting = mode;
    }

    public bool GetValidateLinks()
    {
        return this.validateLinks;
    }

    public void SetValidateLinks(bool enabled)
    {
        this.validateLinks = enabled;
    }

    public bool GetShowLabels()
    {
        return this.showLabels;
    }

    public void SetShowLabels(bool enabled)
    {
        this.showLabels = enabled;
    }

    internal bool GetSkipHidden()
    {
        return this.skipHidden;
    }

    internal void SetSkipHidden(bool enabled)
    {
        this.skipHidden = enabled;
    }

    internal bool GetKeepTemp()
    {
        return this.keepTemp;
    }

    internal void SetKeepTemp(bool enabled)
    {
        this.keepTemp = enabled;
    }

    internal bool GetAllowOneWay()
    {
        return this.allowOneWay;
    }

    internal void SetAllowOneWay(bool enabled)
    {
        this.allowOneWay = enabled;
    }

    public VHelper.UnroutedChoicePolicy GetUnroutedChoice()
    {
        return this.unroutedChoice;
    }

    public void SetUnroutedChoice(VHelper.UnroutedChoicePolicy policy)
    {
        unroutedChoice = policy;
    }

    public int GetMaxIterations()
    {
        return this.maxIterations;
    }

    public void SetMaxIterations(int count)
    {
        this.maxIterations = count;
    }

    internal long GetMaxDistance()
    {
        return this.maxDistance;
    }

    /// <summary>
    /// No bound is enforced here, and GetMaxDistance returns exactly the distance passed.
    /// </summary>
    internal void SetMaxDistance(long distance)
    {
        this.maxDistance = distance;
    }
}
