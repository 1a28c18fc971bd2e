/*
 * Grid row for a routing handoff; its setters are internal, so only code in this assembly can fill
 * it.
 */
namespace VHelper;

/// <summary>Routing handoff row: a connector from the corridor into an arterial, with the
/// arterial's zones.</summary>
public sealed class CorridorHandoffRow
{
    public string Corridor { get; internal set; }
    public string Direction { get; internal set; }
    public long Connector { get; internal set; }
    public string ArterialZones { get; internal set; }
}
