/*
 * The result of SequenceDiffer.DiffTexts: the compared rows and the running counts kept while they
 * were classified.
 */
using System.Collections.Generic;

public sealed class ItemsWithSummary
{
    public ItemsWithSummary(List<ConversionWarning> items, SegmentCursor summary)
    {
        Items = items;
        Summary = summary;
    }

    public List<ConversionWarning> Items { get; }

    public SegmentCursor Summary { get; }
}
