using System.Collections.Generic;

public sealed partial class LinkChain
{
    public long StartLinkID { get; set; }

    public List<long> ComponentLinkConnector { get; set; } = new List<long>();

    public long EndLinkID { get; set; }

    /// <summary>
    /// Enumerates the link ids of a chain: the start link, the connecting links and the end link.
    /// </summary>
    public static IEnumerable<long> GetLinkIds(LinkChain chain)
    {
        yield return chain.StartLinkID;

        foreach (long linkId in chain.ComponentLinkConnector)
        {
            yield return linkId;
        }

        yield return chain.EndLinkID;
    }
}
