/// <summary>
/// The end of a connector whose lanes are updated: the link it comes from or the link it goes to.
/// </summary>
public enum ConnectorEnd
{
    From,
    To
}
