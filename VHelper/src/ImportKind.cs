/*
 * Which kind of path files an import reads: routing decisions or paths.
 */
internal enum ImportKind
{
    Decisions,
    Paths
}
