/*
 * Base for rules that supply numbered items from a network, configure change commands for them and
 * derive id answers from those items. Subclasses provide GetItems, FindItem, BuildRoute, the
 * link, record, id and type answers for one item and the two Configure methods, and set the name
 * and category texts through protected setters. The base turns the items into link ids and hands
 * them, with the network's edit tracker for this rule, to RoutingIdHelper.
 */
using System.Collections.Generic;
using System.Linq;

using VHelper;

internal abstract class RuleBase
{
    private string category;
    private string subcategory;
    private string code;
    private bool restricted;

    public abstract IEnumerable<INumberedItem> GetItems(VISSIMNetwork network);

    public abstract ValueBindingContext BuildRoute(INumberedItem item,
                                                   ISet<long> visited);

    public abstract void ConfigureConnection(ChangeCommand command,
                                             VISSIMNetwork network,
                                             INumberedItem item);

    public abstract void ConfigureLink(NetworkEditor editor,
                                       ChangeCommand command,
                                       INumberedItem item);

    public abstract INumberedItem FindItem(VISSIMNetwork network, long number);

    public abstract IEnumerable<ValueBindingContext> GetLinks(INumberedItem item);

    public abstract IEnumerable<CallbackHolder2> GetRecords(INumberedItem item);

    public abstract long GetId(INumberedItem item);

    public abstract bool Accepts(INumberedItem item);

    public string Name { get; protected set; }
    public string GetCategory() => category;
    protected void SetCategory(string value) => category = value;
    public string GetSubcategory() => subcategory;
    protected void SetSubcategory(string value) => subcategory = value;
    public string GetCode() => code;
    protected void SetCode(string value) => code = value;
    public bool IsRestricted() => restricted;
    protected void SetRestricted(bool value) => restricted = value;

    /// <summary>
    /// The query is deferred, so each enumeration calls GetItems again and the ids follow the
    /// network's current items.
    /// </summary>
    public IEnumerable<long> GetLinkIds(VISSIMNetwork network)
    {
        return GetItems(network).Select(item => item.Number);
    }

    /// <summary>
    /// Returns RoutingIdHelper.NextIdAfterMax for the current ids and this rule's tracker, not an
    /// arithmetic sum of the ids.
    /// </summary>
    public long SumLinkIds(VISSIMNetwork network)
    {
        var ids = GetLinkIds(network);
        var tracker = network.GetEditTracker().GetNodeCache(this);

        return RoutingIdHelper.NextIdAfterMax(ids, tracker);
    }

    public long SumLinkIdsWithin(VISSIMNetwork network,
                                 long fromLink,
                                 ICollection<long> visited)
    {
        var tracker = network.GetEditTracker().GetNodeCache(this);

        // The predicate rebuilds the id list for every candidate it checks, so each test sees the
        // items as they are at that moment.
        return RoutingIdHelper.FindNextId(id => GetLinkIds(network).Contains(id),
                                                tracker,
                                                fromLink,
                                                visited);
    }

    public virtual bool ContainsId(VISSIMNetwork network,
                                   long id)
    {
        // Answers from the tracker that zpo returns for this rule, without consulting GetItems.
        var tracker = network.GetEditTracker().GetNodeCache(this);
        return tracker.Contains(id);
    }

    public override string ToString() => Name;
}
