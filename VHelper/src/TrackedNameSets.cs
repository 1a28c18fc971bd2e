/*
 * A named item holding two string sets, handed out by reference so callers change them in place.
 */
using System.Collections.Generic;

#pragma warning disable CA2237

public sealed class TrackedNameSets : NamedItem
{
    private readonly HashSet<string> primarySet = new();

    private readonly HashSet<string> secondarySet = new();

    public HashSet<string> GetPrimarySet() => primarySet;

    public HashSet<string> GetSecondarySet() => secondarySet;
}
