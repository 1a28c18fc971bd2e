/*
 * The map view's closure classes whose declarations were lost with the compiler's output: each has
 * the fields its caller sets and the method its caller hands on, doing what the caller's code around
 * it shows (the same closures stand in the main window's map, RouteEditorControl, under their names
 * there: MarkerClosure, ConnectionValidator, PolylineApplier and the accordion handler).
 */
using System;
using VHelper;

namespace Views
{
    using OptionItem = global::OptionViewModel;

    public sealed partial class NetworkMapView
    {
        /// <summary>A placed object's record applied as built, or after its edit dialog (null when the dialog is cancelled).</summary>
        private sealed class GenericCallContext<T> where T : class
        {
            public Func<T, LayerData> Factory;

            public T Value;

            public Func<T, object, T> Transform;

            internal LayerData Create()
            {
                return Factory(Value);
            }

            internal LayerData CreateTransformed()
            {
                T transformed = Transform(Value, null);
                return transformed != null ? Factory(transformed) : null;
            }
        }

        /// <summary>Runs an object's edit dialog after the placing click and selects what it added.</summary>
        private sealed class LinkSelectionContext
        {
            public NetworkMapView Owner;

            public EditKind Item;

            public ConnectorBundle Closure;

            internal void Run()
            {
                ActionResult result;
                try
                {
                    result = Closure.FallbackFactory();
                }
                finally
                {
                    Owner.ClearHoverInfo();
                    Owner.RefreshOverlay();
                }
                if (result == null)
                {
                    Owner.PublishMessage("No " + GetKindName(Item) + " added.");
                }
                else
                {
                    Owner.ShowObjectInfo(Item, result);
                }
            }
        }

        /// <summary>Keeps every option item but the one whose expansion changed (the lists open one item at a time).</summary>
        private sealed class ItemExcludeContext
        {
            public object Excluded;

            public Func<OptionItem, bool> Predicate;

            internal bool Accepts(OptionItem item)
            {
                return !ReferenceEquals(item, Excluded);
            }
        }

        /// <summary>Adds a data collection point where the map was clicked.</summary>
        private sealed class LinkCountContext
        {
            public DescriptorContext Context;

            public VISSIMLinkConnector Connector;

            public int Index;

            public double Factor;

            internal LayerData Compute()
            {
                return Context.Engine.AddDataCollectionPoint(Context.Engine.CreateDataCollectionPoint(Connector.ID, Index, Factor));
            }
        }

        /// <summary>Adds a queue counter where the map was clicked.</summary>
        private sealed class LinkCaptureContext
        {
            public DescriptorContext Context;

            public VISSIMLinkConnector Connector;

            public double Distance;

            internal LayerData Capture()
            {
                return Context.Engine.AddQueueCounter(Context.Engine.CreateQueueCounter(Connector.ID, Distance));
            }
        }

        /// <summary>Runs the obstacle dialog on an existing obstacle and applies what it returns.</summary>
        private sealed class ConflictRuleContext
        {
            public NetworkMapView Owner;

            public long Key;

            public EditedItemsProvider Formatter;

            public NodeInfo Item;

            public ConflictRule Rule;

            internal void Run()
            {
                ConflictRule data = Owner.GetGeometryFactory()(Rule, Item, Item.Points);
                if (data != null)
                {
                    Owner.ApplyResult(Formatter.Apply(Key, data));
                }
            }
        }
    

        /// <summary>Runs the travel time measurement dialog on a new measurement and adds what it returns.</summary>
        private sealed class LinkRouteContext
        {
            public NetworkMapView Owner;

            public EditedItemsProvider Formatter;

            public RouteModel Request;

            internal void Apply()
            {
                RouteModel data;
                try
                {
                    data = Owner.GetRouteResolver()(Request, null);
                }
                finally
                {
                    Owner.pendingRoute = null;
                    Owner.RefreshOverlay();
                }
                if (data != null)
                {
                    Owner.ShowRouteResult(Formatter.Apply(data));
                }
            }
        }

        /// <summary>Runs the transit line dialog on a new line and adds what it returns.</summary>
        private sealed class ApplyContext
        {
            public NetworkMapView Owner;

            public EditedItemsProvider Formatter;

            public ApplyRequest Request;

            internal void Run()
            {
                ApplyRequest data;
                try
                {
                    data = Owner.GetBusRouteResolver()(Request, null);
                }
                finally
                {
                    Owner.pendingBusRoute = null;
                    Owner.RefreshOverlay();
                }
                if (data != null)
                {
                    Owner.ShowBusRouteResult(Formatter.Apply(data));
                }
            }
        }

        /// <summary>Runs the transit line dialog on an existing line and applies what it returns.</summary>
        private sealed class BusLineRequest
        {
            public NetworkMapView Owner;

            public long Key;

            public EditedItemsProvider Formatter;

            public ApplyItem Item;

            public ApplyRequest Rule;

            internal void Run()
            {
                ApplyRequest data = Owner.GetBusRouteResolver()(Rule, Item);
                if (data != null)
                {
                    Owner.ShowBusRouteResult(Formatter.Apply(Key, data));
                }
            }
        }

        /// <summary>The PT stop dialog's record for an existing stop, and its edit applied to that stop.</summary>
        private sealed class BusStopClosure
        {
            public DescriptorContext Context;

            public long Key;

            public BusStop Source;

            internal NetworkEditor.LinkData Transform(NetworkEditor.LinkData record)
            {
                return Context.Owner.GetBusStopMapper().Invoke(record, Source);
            }

            internal LayerData Resolve(NetworkEditor.LinkData record)
            {
                return Context.Engine.Apply(Key, record);
            }
        }
    

        /// <summary>Runs the priority rule dialog on an existing rule (at the chosen conflict marker) and applies what it returns.</summary>
        private sealed class PriorityRuleContext
        {
            public NetworkMapView Owner;

            public long Key;

            public EditedItemsProvider Formatter;

            public VISSIMPriorityRule Priority;

            public NetworkEditor.PriorityRuleData Rule;

            internal void Run()
            {
                NetworkEditor.PriorityRuleData data = Owner.GetRuleFactory()(Rule, Priority);
                if (data != null)
                {
                    Owner.ApplyPriorityResult(Formatter.Apply(Key, data));
                }
            }
        }
    }
}
