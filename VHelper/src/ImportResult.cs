/*
 * The category JobCollection.CategorizeState gives a job's TaskKind: vmerge for Version_8 (idle),
 * phVWR11_0 for Version_9 and Version_11, Desktop80 for VersionRTC (failed), else Unknown.
 */
internal enum ImportResult
{
    Unknown,
    vmerge,
    phVWR11_0,
    Desktop80
}
