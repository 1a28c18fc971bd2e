/*
 * Holds one queue's identifiers, distance and a map of named run summaries, and formats those
 * summaries into one display string. QueueLength walks the counters in dictionary order and
 * appends each run's average and maximum lengths with looked-up separators.
 */
using System.Collections.Generic;

public sealed class QueueSummary
{
    private long id;
    private long linkCode;
    private double distance;
    private Dictionary<string, RunSummary> counters = new Dictionary<string, RunSummary>();

    public long ID
    {
        get { return this.id; }
        set { this.id = value; }
    }

    public long GetLinkCode()
    {
        return this.linkCode;
    }

    public void SetLinkCode(long value)
    {
        this.linkCode = value;
    }

    public double Distance
    {
        get { return this.distance; }
        set { this.distance = value; }
    }

    public Dictionary<string, RunSummary> GetCounters()
    {
        return this.counters;
    }

    public void SetCounters(Dictionary<string, RunSummary> value)
    {
        this.counters = value;
    }

    public string QueueLength
    {
        get
        {
            // The text starts with a looked-up prefix, so an empty counter map yields just that
            // prefix.
            string text = StringTable.Lookup(114491441);
            foreach (KeyValuePair<string, RunSummary> keyValuePair in this.GetCounters())
            {
                // Each run adds average, separator, max and a trailing terminator. Two runs give
                // prefix, a1, sep, m1, term, a2, sep, m2, term.
                text = string.Concat(new string[]
                {
                    text,
                    keyValuePair.Value.AverageLength.ToString(),
                    StringTable.Lookup(114411166),
                    keyValuePair.Value.MaxLength.ToString(),
                    StringTable.Lookup(114321879)
                });
            }
            // When the text ends with the terminator, exactly one character is removed from the
            // end.
            bool flag = text.EndsWith(StringTable.Lookup(114321879));
            string result;
            if (flag)
            {
                result = text.Substring(0, text.Length - 1);
            }
            else
            {
                result = text;
            }
            return result;
        }
    }
}
