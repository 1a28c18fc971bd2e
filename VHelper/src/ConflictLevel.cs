/*
 * Whether two signal phases may be green together, as OverlapPhaseMap.GetConflictLevel finds it;
 * Unknown when a phase cannot be reduced to its base signal groups.
 */
internal enum ConflictLevel
{
    Unknown,
    Compatible,
    Conflicting
}
