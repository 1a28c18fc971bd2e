/*
 * Yields a RingBand for each in-range cell of a 4 by 16 table.
 */
using Clipper2Lib;
using DocumentFormat.OpenXml.Wordprocessing;
using GeoJSON.Net.Geometry;
using NLog;
using System.Collections.Generic;

public sealed partial class GridCellIndex
{
    /// <summary>
    /// Values outside 1 to 16 are skipped, and column counts the flagged indexes before i, so
    /// unflagged indexes share a column.
    /// </summary>
    internal IEnumerable<RingBand> EnumerateItems() { for (int w = 0; w < 4; ++w) { int column = 0; for (int i = 0; i < 16; ++i) { var value = this.Signals.GetCells()[w, i]; if (value > 0 && value <= 16) yield return new RingBand(w, column, value); if (this.Signals.GetFlags()[i]) ++column; } } }
}
