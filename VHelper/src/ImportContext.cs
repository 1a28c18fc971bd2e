/*
 * Collects the state of one import: names already seen (compared ordinally, so case matters), the
 * road and lane lists gathered, and separate lists of warnings, errors and messages.
 */
using System;
using System.Collections.Generic;

internal sealed partial class ImportContext
{
    internal readonly HashSet<string> SeenNames = new HashSet<string>(StringComparer.Ordinal);
    internal List<RoadLink> Roads = new List<RoadLink>();
    internal List<SequenceMatcher> Lanes = new List<SequenceMatcher>();

    internal readonly List<string> Warnings = new List<string>();
    internal readonly List<string> Errors = new List<string>();
    internal readonly List<string> Messages = new List<string>();
}
