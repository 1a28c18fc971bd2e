/*
 * RouteLink, moved unchanged out of RouteGeometry.cs. Its MinNumber and MaxNumber read each record's first
 * and last number (RunOptions.GetFromNumber/GetToNumber, in RunOptions.FromTo.cs).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed class RouteLink
{
    private double startPosition;
    private string startName;
    private double endPosition;
    private string endName;
    private readonly System.Collections.Generic.List<RunOptions> primaryItems = new System.Collections.Generic.List<RunOptions>();
    private readonly System.Collections.Generic.List<RunOptions> secondaryItems = new System.Collections.Generic.List<RunOptions>();

    internal double StartPosition() => startPosition;
    internal void StartPosition(double value) => startPosition = value;
    internal string StartName() => startName;
    internal void StartName(string value) => startName = value;
    internal double EndPosition() => endPosition;
    internal void EndPosition(double value) => endPosition = value;
    internal string EndName() => endName;
    internal void EndName(string value) => endName = value;
    internal System.Collections.Generic.List<RunOptions> PrimaryItems() => primaryItems;
    internal System.Collections.Generic.List<RunOptions> SecondaryItems() => secondaryItems;

    internal RunOptions FindSecondary(int number) => SecondaryItems().FirstOrDefault(i => i.GetSegmentIndex() == number);
    /// <summary>
    /// MinNumber and MaxNumber return 0 for an empty primary list. TotalNumber sums to 0 in that
    /// case.
    /// </summary>
    internal int MinNumber() => PrimaryItems().Count == 0 ? 0 : PrimaryItems().Min(i => i.GetFromNumber());
    internal int MaxNumber() => PrimaryItems().Count == 0 ? 0 : PrimaryItems().Max(i => i.GetToNumber());
    internal int TotalNumber() => PrimaryItems().Sum(i => i.GetLaneCount());
    internal double MaxStartPosition() => PrimaryItems().Count == 0 ? 0 : PrimaryItems().Max(i => OffsetFromStart(i));
    /// <summary>
    /// With no primary items this returns StartPosition itself.
    /// </summary>
    internal double MinPosition() => PrimaryItems().Count == 0 ? StartPosition() : PrimaryItems().Min(i => StartPosition() - i.GetThreshold());
    internal bool AnyPrimary() => PrimaryItems().Any(i => i.GetSegmentIndex() != startName[0] - 65);
    /// <summary>
    /// Only null counts as missing, so an empty name does not.
    /// </summary>
    internal bool HasNoEndName() => endName == null;
    /// <summary>
    /// Falls back to an index taken from startName's first character only when no exact match
    /// exists. It returns null if neither lookup matches.
    /// </summary>
    internal RunOptions FindPrimary(int number) => PrimaryItems().FirstOrDefault(i => i.GetSegmentIndex() == number) ?? PrimaryItems().FirstOrDefault(i => i.GetSegmentIndex() == startName[0] - 64);

    private double OffsetFromStart(RunOptions option) => StartPosition() - option.GetThreshold();
}
