/*
 * The outcome of building a StreetLight OD distance matrix: ready, or why it holds no data.
 */
internal enum MatrixStatus
{
    Ready,
    NoData,
    NoSelection,
    NoMatchingZones
}
