/// <summary>
/// Plain data holder that pairs a signal controller with its title, category and identifier.
/// </summary>
internal sealed class SignalControlInfo
{
    public VHelper.VISSIMSignalController SignalController;

    public string Title;

    public string Category;

    public string Identifier;

    public SignalControlInfo()
    {
    }
}
