/*
 * Holds one batch of link records and measurements, with its index, tag, start and end offsets,
 * and any message strings gathered for it.
 */
using System.Collections.Generic;

internal sealed class RecordBatch
{
    internal int Index { get; set; }

    internal string Tag { get; set; }

    internal int StartOffset { get; set; }

    internal int EndOffset { get; set; }

    internal List<LinkRecord> Records { get; } = new List<LinkRecord>();

    internal List<Measurements> Items { get; } = new List<Measurements>();

    internal List<string> Messages { get; } = new List<string>();
}
