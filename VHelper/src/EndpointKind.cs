/// <summary>
/// What a flow-diagram endpoint stands for: a ramp, either end of a connector between corridors, or
/// either end of a collector-distributor path.
/// </summary>
internal enum EndpointKind
{
    Ramp,
    ConnectorOrigin,
    ConnectorDestination,
    CdOrigin,
    CdDestination,
}
