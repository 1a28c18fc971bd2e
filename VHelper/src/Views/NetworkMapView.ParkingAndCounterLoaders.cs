/*
 * Supplies the pieces the network map uses to list, delete, place and edit parking lots, data
 * collection points, queue counters and detectors. It also holds small classes that capture the
 * state of one pending map action. DescriptorContext turns the network's dictionaries into
 * ConnectionInfo items through selector delegates cached in DelegateCache. It wraps single ids
 * into the engine's batch calls and builds ConnectorBundle values whose shape or commit delegates
 * run later. The binder and scope classes pair a mapper from Owner with a Commit that hands the
 * mapped record to the engine. A tile source is included that reads map tiles from a distributed
 * cache before downloading them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Views
{
    // The map's option list items are the option view model (the global OptionItem is another class).
    using OptionItem = global::OptionViewModel;
    public sealed partial class NetworkMapView : UserControl, IComponentConnector, IStyleConnector
    {
        private sealed partial class DescriptorContext
        {
            /// <summary>
            /// Projects every parking lot in Network.ParkingLots to a ConnectionInfo. The selector
            /// delegate is created on first use and stored in DelegateCache.ParkingLotSelector, so
            /// later calls reuse the same instance. Select is lazy, so the dictionary is read when
            /// the result is enumerated, not when this method returns.
            /// </summary>
            internal IEnumerable<ConnectionInfo> BuildParkingLotItems()
            {
                return Enumerable.Select(Network.ParkingLots.Values, DelegateCache.ParkingLotSelector ?? (DelegateCache.ParkingLotSelector = new Func<VHelper.VISSIMParkingLot, ConnectionInfo>(DelegateCache.Instance.Map)));
            }

            /// <summary>
            /// Wraps the single id in a one-element array because Engine.DeleteParkingLots takes a
            /// batch of ids; the engine's LayerData is returned unchanged.
            /// </summary>
            internal LayerData ParkingLotLayer(long id)
            {
                return Engine.DeleteParkingLots(new long[1] { id });
            }

            /// <summary>
            /// The bundle is filled in by ParkingLotRouteAside through the ref argument; anything
            /// that helper does not assign stays default(ConnectorBundle).
            /// </summary>
            internal ConnectorBundle ParkingLotRoute(VISSIMLinkConnector connector, int lane, double position, double offset)
            {
                ConnectorBundle result = default(ConnectorBundle);
                ParkingLotRouteAside(connector, lane, position, offset, ref result);
                return result;
            }

            /// <summary>
            /// Forwards the record to the parking-lot mapper obtained from Owner, with null as its
            /// second argument, and returns whatever record the mapper produces.
            /// </summary>
            internal SimulationService.ParkingLotData ApplyParkingLotFilter(SimulationService.ParkingLotData record, object state)
            {
                return Owner.GetParkingLotMapper().Invoke(record, null);
            }

            /// <summary>
            /// The loader delegate is assigned by CreateParkingLotLoaderAside through the ref
            /// argument and starts as null, so the caller gets null unless the helper sets it.
            /// </summary>
            internal Func<System.Tuple<LayerData, long>> CreateParkingLotLoader(long id)
            {
                Func<System.Tuple<LayerData, long>> result = default(Func<System.Tuple<LayerData, long>>);
                CreateParkingLotLoaderAside(id, ref result);
                return result;
            }

            /// <summary>
            /// Same lazy projection as for parking lots, applied to the values of DCPsDictionary,
            /// with the selector cached in DelegateCache.LaneSelector.
            /// </summary>
            internal IEnumerable<ConnectionInfo> BuildDcpItems()
            {
                return Enumerable.Select(Network.DCPsDictionary.Values, DelegateCache.LaneSelector ?? (DelegateCache.LaneSelector = new Func<DecisionPoint, ConnectionInfo>(DelegateCache.Instance.Map)));
            }

            /// <summary>
            /// Deletes one data collection point through the batch API by passing a one-element id
            /// array.
            /// </summary>
            internal LayerData DcpLayer(long id)
            {
                return Engine.DeleteDataCollectionPoints(new long[1] { id });
            }

            /// <summary>
            /// Connector, lane and position are kept in a LinkCountContext so that ShapeFactory can
            /// build the shape later from those captured values. OffsetX is set to the same
            /// position; for example, position 12.5 gives OffsetX 12.5 and a factory that computes
            /// from 12.5.
            /// </summary>
            internal ConnectorBundle DcpRoute(VISSIMLinkConnector connector, int lane, double position, double offset)
            {
                LinkCountContext context = new LinkCountContext();
                context.Context = this;
                context.Connector = connector;
                context.Index = lane;
                context.Factor = position;
                return new ConnectorBundle
                {
                    OffsetX = context.Factor,
                    ShapeFactory = context.Compute
                };
            }

            /// <summary>
            /// Lazy projection of Network.QueueCounters, caching its selector in
            /// DelegateCache.SignalGroupSelector.
            /// </summary>
            internal IEnumerable<ConnectionInfo> BuildQueueCounterItems()
            {
                return Enumerable.Select(Network.QueueCounters.Values, DelegateCache.SignalGroupSelector ?? (DelegateCache.SignalGroupSelector = new Func<VISSIMQueueCounter, ConnectionInfo>(DelegateCache.Instance.Map)));
            }

            /// <summary>
            /// Deletes one queue counter by passing a single-element id array to the engine's batch
            /// delete.
            /// </summary>
            internal LayerData QueueCounterLayer(long id)
            {
                return Engine.DeleteQueueCounters(new long[1] { id });
            }

            /// <summary>
            /// Moves the counter along its link by passing the link id, the counter id and the new
            /// position to Engine.MoveQueueCounter, and returns the engine's LayerData.
            /// </summary>
            internal LayerData MoveQueueCounter(long linkId, long itemId, int lane, double position)
            {
                return Engine.MoveQueueCounter(linkId, itemId, position);
            }

            /// <summary>
            /// Connector and position are captured in a LinkCaptureContext whose Capture method
            /// becomes the ShapeFactory; OffsetX repeats the position.
            /// </summary>
            internal ConnectorBundle QueueCounterRoute(VISSIMLinkConnector connector, int lane, double position, double offset)
            {
                LinkCaptureContext context = new LinkCaptureContext();
                context.Context = this;
                context.Connector = connector;
                context.Distance = position;
                return new ConnectorBundle
                {
                    OffsetX = context.Distance,
                    ShapeFactory = context.Capture
                };
            }

            /// <summary>
            /// Lazy projection of Network.Detectors, with the selector cached in
            /// DelegateCache.ParkingRecordSelector.
            /// </summary>
            internal IEnumerable<ConnectionInfo> BuildDetectorItems()
            {
                return Enumerable.Select(Network.Detectors.Values, DelegateCache.ParkingRecordSelector ?? (DelegateCache.ParkingRecordSelector = new Func<DetectorItem, ConnectionInfo>(DelegateCache.Instance.Map)));
            }

            /// <summary>
            /// Deletes one detector through the batch call, using a one-element id array.
            /// </summary>
            internal LayerData DetectorLayer(long id)
            {
                return Engine.DeleteDetectors(new long[1] { id });
            }

            /// <summary>
            /// Unlike the other route builders, this one creates the detector in the engine at once
            /// from the connector ID, lane, position and offset. It then packages the returned
            /// record's position and length as the bundle coordinates, together with Engine.Apply
            /// as the commit delegate.
            /// </summary>
            internal ConnectorBundle DetectorRoute(VISSIMLinkConnector connector, int lane, double position, double offset)
            {
                SimulationService.DetectorData record = Engine.CreateDetector(connector.ID, lane, position, offset);
                double x = record.position;
                double y = record.length;
                SimulationService.DetectorData item = record;
                Func<SimulationService.DetectorData, LayerData> commit = Engine.Apply;
                // A filter is supplied only while Owner has a detector mapper; it is cached in
                // DecisionFilter so the same delegate instance is reused. When no mapper exists,
                // null is passed instead.
                Func<SimulationService.DetectorData, object, SimulationService.DetectorData> filter;
                if (Owner.GetDetectorMapper() != null)
                {
                    filter = DecisionFilter ?? (DecisionFilter = ApplyDetectorFilter);
                }
                else
                {
                    filter = null;
                }

                {
                    return CreateConnectorBundle(x, y, item, commit, filter);
                }
            }

            /// <summary>
            /// Runs the detector mapper from Owner on the record with null as the second argument;
            /// it is only chosen as a filter after DetectorRoute has seen a non-null mapper.
            /// </summary>
            internal SimulationService.DetectorData ApplyDetectorFilter(SimulationService.DetectorData record, object state)
            {
                return Owner.GetDetectorMapper().Invoke(record, null);
            }

            /// <summary>
            /// Returns null when there is no detector mapper or the id is not in Network.Detectors;
            /// the mapper check comes first, so the lookup is skipped without one. Otherwise the
            /// detector is turned into a record by Engine.ToRecord. A projection is then built from
            /// the scope's MapRecord and Commit and the key selector cached in
            /// DelegateCache.DecisionKey. The scope object keeps the id and the found detector for
            /// those delegates.
            /// </summary>
            internal Func<System.Tuple<LayerData, long>> CreateDetectorLoader(long id)
            {
                DetectorCaptureScope scope = new DetectorCaptureScope();
                scope.Context = this;
                scope.Id = id;
                return ((Owner.GetDetectorMapper() == null || !Network.Detectors.TryGetValue(scope.Id, out scope.Detector)) ? null : CreateProjection(Engine.ToRecord(scope.Detector), new Func<SimulationService.DetectorData, SimulationService.DetectorData>(scope.MapRecord), new Func<SimulationService.DetectorData, LayerData>(scope.Commit), DelegateCache.DecisionKey ?? (DelegateCache.DecisionKey = new Func<SimulationService.DetectorData, long>(DelegateCache.Instance.Map))));
            }
        }

        private sealed partial class VehicleAttributeBinder
        {
            public VHelper.VISSIMVehicleAttributeDecision Decision;

            public long LinkId;

            public DescriptorContext Context;

            /// <summary>
            /// Invokes the vehicle-attribute mapper with the captured Decision as its second
            /// argument, so the mapper receives the decision the record came from.
            /// </summary>
            internal NetworkEditor.VehicleAttributeData MapRecord(NetworkEditor.VehicleAttributeData record)
            {
                return Context.Owner.GetVehicleAttributeMapper().Invoke(record, Decision);
            }

            /// <summary>
            /// The commit result is produced by CommitAside through the ref argument and starts as
            /// default(LayerData).
            /// </summary>
            internal LayerData Commit(NetworkEditor.VehicleAttributeData record)
            {
                LayerData result = default(LayerData);
                CommitAside(record, ref result);
                return result;
            }
        }

        private sealed class HitTestContext
        {
            public Point Point;

            /// <summary>
            /// Item2 is the outline. Shapes with fewer than three points cannot enclose an area, so
            /// they count as misses before the polygon test runs.
            /// </summary>
            internal bool ContainsPoint(System.Tuple<long, System.Collections.Generic.List<System.Windows.Point>, string> shape)
            {
                return shape.Item2.Count >= 3 && GeometryHelper.IsPointInPolygon(Point, shape.Item2);
            }
        }

        private sealed class DragState
        {
            public Vector Offset;

            /// <summary>
            /// Shifts the point by the stored drag offset; for example, (10, 20) with offset (5,
            /// -3) becomes (15, 17).
            /// </summary>
            internal Point Translate(Point point)
            {
                return point + Offset;
            }
        }

        private sealed class ConflictHighlight
        {
            public ConflictAreaInfo Area;

            /// <summary>
            /// Turns an (n, start, end) section into a location at start on the first connector,
            /// the same n, and the length end minus start. For example, (2, 10.0, 35.0) gives a
            /// location at 10.0, n = 2 and length 25.0.
            /// </summary>
            internal System.Tuple<LinkLocation, int, double> ToFirstSection(System.Tuple<int, double, double> section)
            {
                return Tuple.Create(new LinkLocation(Area.FirstConnector, section.Item2, 0.0), section.Item1, section.Item3 - section.Item2);
            }

            /// <summary>
            /// Same conversion as ToFirstSection, but the location is placed on the second
            /// connector of the area.
            /// </summary>
            internal System.Tuple<LinkLocation, int, double> ToSecondSection(System.Tuple<int, double, double> section)
            {
                return Tuple.Create(new LinkLocation(Area.SecondConnector, section.Item2, 0.0), section.Item1, section.Item3 - section.Item2);
            }
        }

        private sealed class ToolTipContext
        {
            public string Title;

            public string Description;

            public string[] Lines;

            /// <summary>
            /// Passes the captured title, description and lines to BuildToolTip and returns its
            /// result.
            /// </summary>
            internal ToolTip CreateToolTip()
            {
                return BuildToolTip(Title, Description, Lines);
            }
        }

        private sealed class OptionFilter
        {
            public OptionItem Big;

            /// <summary>
            /// Accepts the radio-button entry whose ButtonInfo equals Big's option type, whatever
            /// its checked state is.
            /// </summary>
            internal bool Matches(KeyValuePair<RadioButton, ButtonInfo> entry)
            {
                return entry.Value == Big.Option.Type;
            }
        }

        /// <summary>
        /// Each segment list holds (n, start, end) tuples in the shape ConflictHighlight converts.
        /// Bounds starts as Rect.Empty, which a Union with any rectangle replaces by that
        /// rectangle.
        /// </summary>
        private sealed class ConflictAreaInfo
        {
            public VISSIMLinkConnector FirstConnector;

            public VISSIMLinkConnector SecondConnector;

            public List<Tuple<int, double, double>> FirstSegments = new List<Tuple<int, double, double>>();

            public List<Tuple<int, double, double>> SecondSegments = new List<Tuple<int, double, double>>();

            public Rect Bounds = Rect.Empty;
        }

        private sealed class ConnectorTarget
        {
        }

        private sealed class IdCaptureScope
        {
            public long Id;

            public NetworkMapView Owner;
        }

        private sealed class StopSignBinder
        {
            public VHelper.VISSIMStopSign StopSign;

            public long LinkId;

            public DescriptorContext Context;

            /// <summary>
            /// Invokes the stop-sign mapper with the captured stop sign as its second argument.
            /// </summary>
            internal NetworkEditor.TimeIntervalData MapRecord(NetworkEditor.TimeIntervalData record)
            {
                return Context.Owner.GetStopSignMapper().Invoke(record, StopSign);
            }

            /// <summary>
            /// Applies the mapped record to the captured LinkId through the engine and returns its
            /// LayerData.
            /// </summary>
            internal LayerData Commit(NetworkEditor.TimeIntervalData record)
            {
                return Context.Engine.Apply(LinkId, record);
            }
        }

        private sealed partial class ControlBinder
        {
            public ControlItem Control;

            public long Id;

            public DescriptorContext Context;

            /// <summary>
            /// Runs the mapper from GetPavementMarkingMapper on the signal-head record, passing the
            /// captured Control as its second argument.
            /// </summary>
            internal NetworkEditor.SignalHeadData MapRecord(NetworkEditor.SignalHeadData record)
            {
                return Context.Owner.GetPavementMarkingMapper().Invoke(record, Control);
            }

            /// <summary>
            /// The commit result comes from CommitAside through the ref argument and starts as
            /// default(LayerData).
            /// </summary>
            internal LayerData Commit(NetworkEditor.SignalHeadData record)
            {
                LayerData result = default(LayerData);
                CommitAside(record, ref result);
                return result;
            }
        }

        private sealed class ClosestSearchState
        {
            public long Id;

            public Func<Tuple<long, List<Point>, string>, int> Comparison;

            /// <summary>
            /// Returns 0 for the shape whose id equals Id and 1 for every other shape. Ordering by
            /// this value with a stable sort moves the matching shape to the front and keeps the
            /// others in order.
            /// </summary>
            internal int CompareToId(Tuple<long, List<Point>, string> shape)
            {
                return (shape.Item1 == Id) ? 0 : 1;
            }
        }

        private sealed partial class EditNodeState
        {
            public NetworkMapView Owner;

            public NetworkEditor.RouteOptions Shape;

            public Intersection Item;

            public SimulationService Service;

            public long Id;

            internal void UpdateSelection()
            {
                UpdateSelectionAside();
            }
        }

        private sealed class PriorityRuleCommand
        {
            public NetworkMapView Owner;

            public NetworkEditor.PriorityRuleData PendingLink;

            public SimulationService Service;

            /// <summary>
            /// The factory call sits in try/finally, so pendingLinkRef is cleared and the overlay
            /// redrawn even if the factory throws; the exception still propagates afterwards. A
            /// null rule only publishes a message. A non-null rule is applied by the service, and
            /// the result goes to ApplyPriorityResult.
            /// </summary>
            internal void LoadPriorityRule()
            {
                NetworkEditor.PriorityRuleData rule;
                try
                {
                    rule = Owner.GetRuleFactory().Invoke(PendingLink, null);
                }
                finally
                {
                    Owner.pendingLinkRef = null;
                    Owner.RefreshOverlay();
                }

                if (rule == null)
                {
                    Owner.PublishMessage(ResourceStrings.GetString(752016576));
                }
                else
                {
                    Owner.ApplyPriorityResult(Service.Apply(rule));
                }
            }
        }

        private sealed class ConnectorHitTester
        {
            public NetworkMapView Owner;

            public Point Location;

            public double Tolerance;

            /// <summary>
            /// A connector item is near when its link exists in the current network and its point
            /// at Distance lies within Tolerance of Location. For example, a point at (103, 54)
            /// against Location (100, 50) is 5 apart, which is a hit for Tolerance 6. Items whose
            /// link is missing are misses.
            /// </summary>
            internal bool IsNearConnector(ConnectorItem item)
            {
                VISSIMLinkConnector connector = Owner.CurrentNetwork().GetRoad(item.GetSegmentId());
                Vector offset;
                return connector != null && (offset = LinkLocation.PointAtDistance(connector, item.Distance) - Location).Length <= Tolerance;
            }
        }

        private sealed class CheckedOptionMatcher
        {
            public OptionItem Item;

            /// <summary>
            /// Like OptionFilter, but the entry must also be checked; a null IsChecked
            /// (indeterminate) counts as unchecked through GetValueOrDefault.
            /// </summary>
            internal bool Matches(KeyValuePair<RadioButton, ButtonInfo> entry)
            {
                return entry.Value == Item.Option.Type && entry.Key.IsChecked.GetValueOrDefault();
            }
        }

        private sealed class CachedTileSource : MapControl.TileSource
        {
            private readonly MapControl.TileSource Inner;

            public CachedTileSource(MapControl.TileSource inner)
            {
                Inner = inner;
            }

            /// <summary>
            /// URIs come unchanged from the wrapped source, so the cache only changes how the image
            /// bytes are fetched.
            /// </summary>
            public override Uri GetUri(int x, int y, int zoomLevel)
            {
                return Inner.GetUri(x, y, zoomLevel);
            }

            /// <summary>
            /// Tries the distributed cache first, using a key formatted from zoom, x and y, and
            /// downloads only on a miss. The awaits use ConfigureAwait(false), so continuations do
            /// not resume on the caller's context.
            /// </summary>
            public override async Task<System.Windows.Media.ImageSource> LoadImageAsync(int x, int y, int zoomLevel)
            {
                string key = string.Format(ResourceStrings.GetString(752034785), zoomLevel, x, y);
                Microsoft.Extensions.Caching.Distributed.IDistributedCache cache = MapControl.TileImageLoader.Cache;
                byte[] buffer = ((cache == null) ? null : (await cache.GetAsync(key).ConfigureAwait(false)));
                if (buffer != null)
                {
                    System.Windows.Media.ImageSource cachedImage = await MapControl.ImageLoader.LoadImageAsync(buffer).ConfigureAwait(false);
                    if (cachedImage != null)
                    {
                        return cachedImage;
                    }

                    // Reached only when cached bytes did not decode, so the bad entry is removed
                    // and the tile is fetched again instead of failing on every load.
                    await cache.RemoveAsync(key).ConfigureAwait(false);
                }

                using (HttpResponseMessage response = await MapControl.ImageLoader.HttpClient.GetAsync(GetUri(x, y, zoomLevel)).ConfigureAwait(false))
                {
                    // A failed HTTP status yields null and nothing is written to the cache.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }

                    buffer = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    System.Windows.Media.ImageSource image = await MapControl.ImageLoader.LoadImageAsync(buffer).ConfigureAwait(false);
                    // Bytes are stored only when they decoded into an image and a cache exists;
                    // the entry expires 185 days after it is written.
                    if (image != null && cache != null)
                    {
                        await cache.SetAsync(key, buffer, new Microsoft.Extensions.Caching.Distributed.DistributedCacheEntryOptions
                        {
                            AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(185.0)
                        }, default(System.Threading.CancellationToken)).ConfigureAwait(false);
                    }

                    return image;
                }
            }
        }

        private sealed class ConnectorSelection
        {
            public ConnectorItem First;

            public ConnectorItem Second;

            public readonly List<ConnectorItem> Fixed = new List<ConnectorItem>();

            public readonly List<ConnectorItem> Candidates = new List<ConnectorItem>();

            public readonly List<ConnectorItem> Trailing = new List<ConnectorItem>();

            /// <summary>
            /// True when either end of the selection has been chosen.
            /// </summary>
            public bool HasSelection()
            {
                return First != null || Second != null;
            }

            /// <summary>
            /// Builds a new list of Fixed, then middle, then Trailing. For example, Fixed [a],
            /// middle [b, c] and Trailing [d] give [a, b, c, d].
            /// </summary>
            public List<ConnectorItem> Combine(IEnumerable<ConnectorItem> middle)
            {
                return Enumerable.ToList(Enumerable.Concat(Enumerable.Concat(Fixed, middle), Trailing));
            }
        }

        private sealed class LinkFilter
        {
            public long Timestamp;
        }

        private sealed class DetectorCaptureScope
        {
            public DetectorItem Detector;

            public long Id;

            public DescriptorContext Context;

            /// <summary>
            /// Invokes the detector mapper with the detector found in Network.Detectors as its
            /// second argument.
            /// </summary>
            internal SimulationService.DetectorData MapRecord(SimulationService.DetectorData record)
            {
                return Context.Owner.GetDetectorMapper().Invoke(record, Detector);
            }

            /// <summary>
            /// Applies the mapped record to the captured detector Id through the engine.
            /// </summary>
            internal LayerData Commit(SimulationService.DetectorData record)
            {
                return Context.Engine.Apply(Id, record);
            }
        }

        private sealed partial class ParkingLotCaptureScope
        {
            public VHelper.VISSIMParkingLot ParkingLot;

            public long Id;

            public DescriptorContext Context;

            /// <summary>
            /// Invokes the parking-lot mapper with the captured parking lot as its second argument.
            /// </summary>
            internal SimulationService.ParkingLotData MapRecord(SimulationService.ParkingLotData record)
            {
                return Context.Owner.GetParkingLotMapper().Invoke(record, ParkingLot);
            }

            internal LayerData Commit(SimulationService.ParkingLotData record)
            {
                LayerData result = default(LayerData);
                CommitAside(record, ref result);
                return result;
            }
        }

        private sealed class CommitPointsState
        {
            public NetworkMapView Owner;

            public NetworkEditor.SignalData Rule;

            public IList<Point> Points;

            public SimulationService Service;

            /// <summary>
            /// Same pattern as LoadPriorityRule. The geometry factory receives Rule, null and the
            /// captured points, and the finally block clears committedPoints and redraws the
            /// overlay even on an exception. A null rule publishes a message; otherwise the points
            /// and the rule are applied and the result goes to ApplyResult.
            /// </summary>
            internal void RunSearch()
            {
                NetworkEditor.SignalData rule;
                try
                {
                    rule = Owner.GetGeometryFactory().Invoke(Rule, null, Points);
                }
                finally
                {
                    Owner.committedPoints = null;
                    Owner.RefreshOverlay();
                }

                if (rule == null)
                {
                    Owner.PublishMessage(ResourceStrings.GetString(752017248));
                }
                else
                {
                    Owner.ApplyResult(Service.Apply(Points, rule));
                }
            }
        }

        private sealed class LinkTravelRequest
        {
            public NetworkMapView Owner;

            public NetworkEditor.TravelTimeData Route;

            public VehicleItem Measurement;

            public SimulationService Provider;

            public long Id;

            internal void UpdateSelectionFromRoute()
            {
                // A null route from the resolver ends the method without a message or an engine
                // call.
                NetworkEditor.TravelTimeData route = Owner.GetRouteResolver().Invoke(Route, Measurement);
                LayerData result;
                if (route == null) return;
                result = Provider.Apply(Id, route);
                // On a valid result the travel time with route.id is selected, and the engine
                // message is published with a suffix appended. On failure the engine message is
                // published unless it equals one particular resource string, which is left
                // unpublished.
                if (result.IsValid())
                {
                    Owner.SetSelectedTravelTime(route.id);
                    Owner.PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
                }
                else if (result.GetMessage() != ResourceStrings.GetString(752343727))
                {
                    Owner.PublishMessage(result.GetMessage());
                }
            }
        }

        private sealed class ConnectorLocator
        {
            public NetworkMapView Owner;

            public Func<long, double, LanePosition> LocateFunc;

            /// <summary>
            /// Returns default(LanePosition) when the link id is not in the current network;
            /// otherwise it returns a position on that connector at the given distance with zero
            /// offset.
            /// </summary>
            internal LanePosition Locate(long linkId, double position)
            {
                VISSIMLinkConnector connector = Owner.CurrentNetwork().GetRoad(linkId);
                LanePosition empty;
                LanePosition result;
                if (connector != null)
                {
                    result = new LanePosition(connector, position, 0.0);
                }
                else
                {
                    empty = default(LanePosition);
                    result = empty;
                }

                return result;
            }

            /// <summary>
            /// Resolves the position through LocateFunc rather than calling Locate directly. The
            /// lane is 0 when AllLanes is set and the marker's LaneID otherwise; for example,
            /// AllLanes true with LaneID 3 gives 0.
            /// </summary>
            internal Tuple<LanePosition, int> Locate(VHelper.VISSIMConflictMarker marker)
            {
                return Tuple.Create(LocateFunc(marker.LinkID, marker.Position), marker.AllLanes ? 0 : marker.LaneID);
            }
        }

        private sealed class ItemSubscriber
        {
            public List<OptionItem> Items;

            public EventHandler Handler;

            /// <summary>
            /// Creates a fresh context per event with the sender as Excluded, then collapses each
            /// item that the context's Accepts predicate passes.
            /// </summary>
            internal void CollapseItems(object sender, System.EventArgs e)
            {
                ItemExcludeContext context = new ItemExcludeContext();
                context.Excluded = sender;
                foreach (OptionItem item in Enumerable.Where(Items, context.Predicate ?? (context.Predicate = context.Accepts)))
                {
                    item.IsExpanded = false;
                }
            }
        }

        private sealed partial class StateMachineHolder
        {
            public MapControl.Caching.ImageFileCache Cache;

            /// <summary>
            /// Waits two seconds, then runs CleanAsync on the captured image file cache; being
            /// async void, the handler is not awaited by whoever raised the event.
            /// </summary>
            internal async void OnCleanClick(object sender, RoutedEventArgs e)
            {
                await Task.Delay(2000);
                await Cache.CleanAsync();
            }
        }
    }
}
