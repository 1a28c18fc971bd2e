/// <summary>
/// Passes one LinkEndpoint report to event handlers. It is fixed at construction, because the
/// setter is private.
/// </summary>
public sealed class StatusEventArgs : System.EventArgs
{
    private LinkEndpoint report;

    public StatusEventArgs(LinkEndpoint report)
    {
        SetReport(report);
    }

    public LinkEndpoint GetReport()
    {
        return report;
    }

    private void SetReport(LinkEndpoint value)
    {
        report = value;
    }
}
