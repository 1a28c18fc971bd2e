/*
 * Adapts one kind of numbered network element to the RuleBase contract by delegating every
 * operation to functions. The constructor fixes an item enumerator and an applier, while optional
 * hooks (existence test, item finder, link resolver, custom applier) replace default behaviour
 * that scans the enumerated items or calls the applier. Link and record providers start as empty
 * sequences and the id provider as zero, so an unconfigured provider yields nothing rather than
 * failing. UseSingleLink and UseScalarLink install providers that cast each item to lane or
 * position interfaces and wrap it with CreateBinding and CreateRecord, returning the provider for
 * chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed class NetworkElementProvider<T> : RuleBase where T : class, INumberedItem
{
    private readonly Func<VISSIMNetwork, IEnumerable<T>> itemsProvider;
    private readonly Action<ChangeCommand, VISSIMNetwork, T> applier;
    private Func<T, ISet<long>, ValueBindingContext> linkResolver;
    private Action<NetworkEditor, ChangeCommand, T> customApplier;
    private Func<VISSIMNetwork, long, bool> existenceTest;
    private Func<VISSIMNetwork, long, T> itemFinder;
    /// <summary>
    /// Defaults to an empty sequence so GetLinks and BuildRoute never invoke a null delegate; the
    /// record provider below follows the same rule.
    /// </summary>
    private Func<T, IEnumerable<ValueBindingContext>> linkProvider = item => Enumerable.Empty<ValueBindingContext>();
    private Func<T, IEnumerable<CallbackHolder2>> recordProvider = item => Enumerable.Empty<CallbackHolder2>();
    /// <summary>
    /// Defaults to 0 for every item until SetIdProvider replaces it.
    /// </summary>
    private Func<T, long> idProvider = item => 0L;

    public NetworkElementProvider(string name, string category, string subcategory, string code, Func<VISSIMNetwork, IEnumerable<T>> itemsProvider, Action<ChangeCommand, VISSIMNetwork, T> applier)
    {
        Name = name;
        SetCategory(category);
        SetSubcategory(subcategory);
        SetCode(code);
        this.itemsProvider = itemsProvider;
        this.applier = applier;
    }

    public Func<T, IEnumerable<ValueBindingContext>> GetLinkProvider() => linkProvider;

    public void SetLinkProvider(Func<T, IEnumerable<ValueBindingContext>> provider) => linkProvider = provider;

    public Func<T, IEnumerable<CallbackHolder2>> GetRecordProvider() => recordProvider;

    public void SetRecordProvider(Func<T, IEnumerable<CallbackHolder2>> provider) => recordProvider = provider;

    public Func<T, ISet<long>, ValueBindingContext> GetLinkResolver() => linkResolver;

    public void SetLinkResolver(Func<T, ISet<long>, ValueBindingContext> resolver) => linkResolver = resolver;

    public Func<T, long> GetIdProvider() => idProvider;

    public void SetIdProvider(Func<T, long> provider) => idProvider = provider;

    public Action<NetworkEditor, ChangeCommand, T> GetCustomApplier() => customApplier;

    public void SetCustomApplier(Action<NetworkEditor, ChangeCommand, T> action) => customApplier = action;

    /// <summary>
    /// Marks the rule restricted and returns the same instance so it can be chained after
    /// construction.
    /// </summary>
    public NetworkElementProvider<T> WithFlag()
    {
        SetRestricted(true);
        return this;
    }

    public Func<VISSIMNetwork, long, bool> GetExistenceTest() => existenceTest;

    public void SetExistenceTest(Func<VISSIMNetwork, long, bool> test) => existenceTest = test;

    /// <summary>
    /// Uses the existence test when one is set; otherwise it enumerates every item from the network
    /// and compares Number, a linear scan on each call.
    /// </summary>
    public override bool ContainsId(VISSIMNetwork network, long id)
    {
        return GetExistenceTest() != null
            ? GetExistenceTest()(network, id)
            : itemsProvider(network).Any(item => item.Number == id);
    }

    public Func<VISSIMNetwork, long, T> GetItemFinder() => itemFinder;

    public void SetItemFinder(Func<VISSIMNetwork, long, T> finder) => itemFinder = finder;

    /// <summary>
    /// Without a finder this returns null when no item has the number, since T is a class.
    /// </summary>
    public T FindTypedItem(VISSIMNetwork network, long number)
    {
        return GetItemFinder() != null
            ? GetItemFinder()(network, number)
            : itemsProvider(network).FirstOrDefault(item => item.Number == number);
    }

    public override INumberedItem FindItem(VISSIMNetwork network, long number) => FindTypedItem(network, number);

    public IEnumerable<T> GetTypedItems(VISSIMNetwork network) => itemsProvider(network);

    public override IEnumerable<INumberedItem> GetItems(VISSIMNetwork network) => itemsProvider(network);

    /// <summary>
    /// The cast throws InvalidCastException for an item that is not a T; Accepts lets callers check
    /// first.
    /// </summary>
    public override IEnumerable<ValueBindingContext> GetLinks(INumberedItem item) => GetLinkProvider()((T)item);

    public override IEnumerable<CallbackHolder2> GetRecords(INumberedItem item) => GetRecordProvider()((T)item);

    /// <summary>
    /// With no resolver, returns the first link whose id is in linkIds, or null if none match; for
    /// links with ids 4 and 7 and linkIds {7, 9}, the binding for 7 is returned.
    /// </summary>
    public override ValueBindingContext BuildRoute(INumberedItem item, ISet<long> linkIds)
    {
        return GetLinkResolver() != null
            ? GetLinkResolver()((T)item, linkIds)
            : GetLinkProvider()((T)item).FirstOrDefault(link => linkIds.Contains(link.id));
    }

    public override long GetId(INumberedItem item) => GetIdProvider()((T)item);

    public override bool Accepts(INumberedItem item) => item is T;

    public override void ConfigureConnection(ChangeCommand command, VISSIMNetwork network, INumberedItem item)
    {
        applier(command, network, (T)item);
    }

    /// <summary>
    /// A custom applier receives the whole editor; without one this behaves like
    /// ConfigureConnection, using the editor's network.
    /// </summary>
    public override void ConfigureLink(NetworkEditor editor, ChangeCommand command, INumberedItem item)
    {
        if (GetCustomApplier() != null)
            GetCustomApplier()(editor, command, (T)item);
        else
            applier(command, editor.GetNetwork(), (T)item);
    }

    /// <summary>
    /// The casts run lazily inside the lambdas, so a T that does not implement ILaneReference fails
    /// only when links or records are first requested.
    /// </summary>
    public NetworkElementProvider<T> UseSingleLink()
    {
        SetLinkProvider(item => new[] { CreateBinding(item, (ILaneReference)item, null) });
        SetRecordProvider(item => new[] { CreateRecord((ILaneReference)item) });
        return this;
    }

    /// <summary>
    /// Replaces only the link provider; the record provider keeps whatever was set before.
    /// </summary>
    public NetworkElementProvider<T> UseScalarLink()
    {
        SetLinkProvider(item => new[] { CreateBinding(item, (ILinkPosition)item, null) });
        return this;
    }

    /// <summary>
    /// The getters and setters are closures over the position, so reading or writing the binding
    /// acts on the element directly, while id is read once here. Target accessors exist only when
    /// the position is an AlternateScalarSource and are null otherwise.
    /// </summary>
    internal static ValueBindingContext CreateBinding(object state, ILinkPosition position, string name)
    {
        AlternateScalarSource alternate = position as AlternateScalarSource;
        return new ValueBindingContext
        {
            name = name,
            state = state,
            id = position.LinkID,
            valueGetter = () => position.Position,
            valueSetter = value => position.Position = value,
            targetGetter = alternate == null ? null : new Func<double>(() => alternate.Length),
            targetSetter = alternate == null ? null : new Action<double>(value => alternate.Length = value),
            idSetter = linkId => position.LinkID = linkId
        };
    }

    /// <summary>
    /// Key and Weight are copied when the record is built and do not follow later changes; the
    /// phase getter and setter act on the lane directly.
    /// </summary>
    internal static CallbackHolder2 CreateRecord(ILaneReference lane)
    {
        return new CallbackHolder2
        {
            Key = lane.LinkID,
            Weight = lane.Position,
            Getter = () => lane.LaneID,
            Setter = value => lane.LaneID = value
        };
    }
}
