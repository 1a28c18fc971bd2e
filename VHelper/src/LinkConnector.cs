/*
 * Link connector with an id, name, connector id and distance that reads its queue results from an
 * attached NetworkData. Queues() asks that set for the entries keyed by this connector's ID, and
 * QueueLength joins them into one line of text. Until LinkSet is assigned, Queues() yields no
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

public sealed class LinkConnector : INumberedItem, ILinkPosition
{
    /// <summary>
    /// One shared empty instance is returned whenever no queue data is found, so callers of
    /// Queues() never receive null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RunSummary> emptyQueues = new Dictionary<string, RunSummary>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long linkConnectorId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double distance;

    long INumberedItem.Number => ID;

    long ILinkPosition.LinkID { get => LinkConnectorID; set => LinkConnectorID = value; }

    double ILinkPosition.Position { get => Distance; set => Distance = value; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NetworkData linkSet;

    public long ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public long LinkConnectorID
    {
        get
        {
            return linkConnectorId;
        }
        set
        {
            linkConnectorId = value;
        }
    }

    public double Distance
    {
        get
        {
            return distance;
        }
        set
        {
            distance = value;
        }
    }

    public IReadOnlyDictionary<string, RunSummary> Queues()
    {
        // A null LinkSet short-circuits the whole chain, and a null result from EntriesFor also falls
        // back to the shared empty dictionary.
        return LinkSet()?.GetConnectors().EntriesFor(ID) ?? emptyQueues;
    }

    internal NetworkData LinkSet()
    {
        return linkSet;
    }

    internal void LinkSet(NetworkData value)
    {
        linkSet = value;
    }

    public string QueueLength
    {
        get
        {
            string text = RuntimeGuard.Lookup(1924181455);
            foreach (KeyValuePair<string, RunSummary> item in Queues())
            {
                text = text + item.Value.AverageLength + RuntimeGuard.Lookup(1924565857) + item.Value.MaxLength + RuntimeGuard.Lookup(1924536965);
            }
            // Each entry appends average length, a separator, maximum length and a trailing
            // separator; when the text ends with that trailing separator its last character is cut
            // off. With no queues the loop adds nothing and the starting text is checked the same
            // way.
            if (!text.EndsWith(RuntimeGuard.Lookup(1924536965)))
            {
                return text;
            }
            return text.Substring(0, text.Length - 1);
        }
    }
}
