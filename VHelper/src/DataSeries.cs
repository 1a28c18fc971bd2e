/*
 * Where the split weights of a merge or diverge came from: the calibration, the network volumes
 * (the fallback), or a uniform split. The corridor report names the first two Primary and Secondary.
 */
internal enum DataSeries
{
    Calibration,
    Network,
    Uniform,
    Primary = Calibration,
    Secondary = Network
}
