/*
 * Holds the counts from one processing run, plus a source snapshot and a list of warnings, and
 * turns them into one text summary. BuildSummary adds its pieces in a fixed order: four formatted
 * pairs of counts, then the warnings when there are any, then a closing piece when the run did any
 * work. All fixed text comes from RuntimeGuard.Lookup.
 */
using System.Collections.Generic;

sealed class CrawlStatistics
{
    int fetched;
    int skipped;
    int failed;
    int links;
    int redirects;
    int retries;
    int bytes;
    int depth;
    Snapshot source;
    /// <summary>
    /// Created once and never replaced, and GetWarnings returns this same instance, so items added
    /// through that list appear in BuildSummary.
    /// </summary>
    readonly List<string> warnings = new List<string>();

    public int GetFetched()
    {
        return fetched;
    }

    public void SetFetched(int v)
    {
        fetched = v;
    }

    public int GetSkipped()
    {
        return skipped;
    }

    public void SetSkipped(int v)
    {
        skipped = v;
    }

    public int GetFailed()
    {
        return failed;
    }

    public void SetFailed(int v)
    {
        failed = v;
    }

    public int Links
    {
        get { return links; }
        set { links = value; }
    }

    public int GetRedirects()
    {
        return redirects;
    }

    public void SetRedirects(int v)
    {
        redirects = v;
    }

    public int GetRetries()
    {
        return retries;
    }

    public void SetRetries(int v)
    {
        retries = v;
    }

    public int GetBytes()
    {
        return bytes;
    }

    public void SetBytes(int v)
    {
        bytes = v;
    }

    public int GetDepth()
    {
        return depth;
    }

    public void SetDepth(int v)
    {
        depth = v;
    }

    public Snapshot GetSource()
    {
        return source;
    }

    public void SetSource(Snapshot v)
    {
        source = v;
    }

    public List<string> GetWarnings()
    {
        return warnings;
    }

    public string BuildSummary()
    {
        string s = RuntimeGuard.Lookup(1924408942);
        // Each format string takes two values: fetched with skipped here, then failed with Links,
        // redirects with retries, and bytes with depth.
        s += string.Format(RuntimeGuard.Lookup(1924409270), GetFetched(), GetSkipped());
        s += string.Format(RuntimeGuard.Lookup(1924409231), GetFailed(), Links);
        s += string.Format(RuntimeGuard.Lookup(1924409296), GetRedirects(), GetRetries());
        s += string.Format(RuntimeGuard.Lookup(1924409129), GetBytes(), GetDepth());

        // When the list is empty the whole warnings section is left out, including its opening and
        // closing text.
        if (GetWarnings().Count > 0)
        {
            s += RuntimeGuard.Lookup(1924409191) + string.Join(RuntimeGuard.Lookup(1924542309), GetWarnings()) + RuntimeGuard.Lookup(1924545334);
        }

        // Only fetched, failed and bytes decide this; a run with 3 skipped and everything else
        // zero gets no closing piece.
        if (GetFetched() > 0 || GetFailed() > 0 || GetBytes() > 0)
        {
            s += RuntimeGuard.Lookup(1924409161);
        }

        return s;
    }
}
