/*
 * What link and connector colours show: a result measure (speed through level of service), the
 * display type, a dataset item, or new objects.
 */
public enum ConnectorDisplayMode
{
    Speed,
    Density,
    Volume,
    Throughput,
    Delay,
    Occupancy,
    DemandCapacity,
    LevelOfService,
    DisplayType,
    DatasetItem,
    New
}
