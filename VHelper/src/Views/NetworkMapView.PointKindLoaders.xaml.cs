/*
 * Nested helper types for the network map view. They cover lazily cached selector delegates, small
 * closure objects holding captured state for selection, projection, vertex dragging, range
 * matching and route progress, an address search that checks the typed query, queries an HTTP
 * endpoint and either jumps to one parsed result or lists several, and a per-element-kind context
 * over the network and its edit engine. For each kind of element that context lists items, deletes
 * one by id, creates one at a lane position on a connector, and builds loaders that project a
 * record through the owner's optional mapper. The static delegates are assigned on first use and
 * then reused, and the owner's isSearching flag keeps a second search from starting while one is
 * in progress.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using VHelper;

namespace Views
{
	public sealed partial class NetworkMapView : UserControl, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector
	{
		private sealed partial class DelegateCache
		{
			public static Func<Point, bool> IsNearStart;

			public static Func<Point, bool> IsNearEnd;

			public static Func<Point, bool> IsNearCursor;

			public static Func<VehicleInput, long> LinkKey;

			public static Func<VehicleInput, long> LinkWeight;

			public static Func<long, long> KeyMap;

			/// <summary>
			/// This field and the other selector and key fields below that DescriptorContext uses
			/// stay null until first use, when the `??` assignment binds the matching Map overload
			/// of Instance and keeps it for later calls.
			/// </summary>
			public static Func<VISSIMStopSign, ConnectionInfo> StopSignSelector;

			public static Func<NetworkEditor.TimeIntervalData, long> StopSignKey;

			public static Func<VISSIMSignalHead, ConnectionInfo> SignalHeadSelector;

			public static Func<NetworkEditor.SignalHeadSettings, long> SignalHeadKey;

			public static Func<DesiredSpeedDecision, ConnectionInfo> SpeedDecisionSelector;

			public static Func<NetworkEditor.ConnectorData, long> SpeedDecisionKey;

			public static Func<ReducedSpeedArea2, ConnectionInfo> ReducedSpeedAreaSelector;

			public static Func<NetworkEditor.TravelTimeSample, long> ReducedSpeedAreaKey;

			public static Func<VISSIMVehicleAttributeDecision, ConnectionInfo> VehicleAttributeSelector;

			public static Func<NetworkEditor.VehicleAttributeData, long> VehicleAttributeKey;

			public static Func<PavementMarking, ConnectionInfo> PavementSelector;

			public static Func<NetworkEditor.SignalHeadData, long> PavementKey;

			public static Func<BusStop, ConnectionInfo> BusStopSelector;

			public static Func<NetworkEditor.LinkData, long> BusStopKey;

			public static Func<VISSIMParkingLot, ConnectionInfo> ParkingLotSelector;

			public static Func<NetworkEditor.ParkingLotData, long> ParkingLotKey;

			public static Func<DecisionPoint, ConnectionInfo> LaneSelector;

			public static Func<long, Func<Tuple<ActionResult, long>>> DeferredRouteFactory;

			public static Func<VISSIMQueueCounter, ConnectionInfo> SignalGroupSelector;

			public static Func<long, Func<Tuple<ActionResult, long>>> DeferredConnectorFactory;

			public static Func<Detector, ConnectionInfo> ParkingRecordSelector;

			public static Func<NetworkEditor.DetectorData, long> DecisionKey;

			public static Func<MapElement, Tuple<long, List<Point>, string>> LinkPointsSelector;

			public static Func<NodeInfo, Tuple<long, List<Point>, string>> PolylineSelector;

			public static Func<Intersection, Tuple<long, List<Point>, string>> ShapeSelector;

			public static Func<Tuple<long, List<Point>, string>, long> ShapeLengthSelector;

			public static Func<Tuple<VISSIMLinkConnector, double, double, int>, bool> ConnectorFitPredicate;

			public static Func<Tuple<Connector2, double>, double> ConnectorOffsetSelector;

			public static Func<Tuple<Connector2, double>, Connector2> ConnectorOffsetPicker;

			public static Func<ItemDescriptor, bool> VisibilityPredicate;

			public static Func<RadioButton, bool> IsFirstOptionChecked;

			public static Func<RadioButton, bool> IsSecondOptionChecked;

			public static Func<RunRecord, bool> IsVisualChecked;

			public static Func<RunRecord, VISSIMVisualBuilder.ColoredSymbol> VisualItemSelector;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, bool> IsVisualItemVisible;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, VISSIMVisualBuilder.ErrorKind> VisualGroupSelector;

			public static Func<IGrouping<VISSIMVisualBuilder.ErrorKind, VISSIMVisualBuilder.ColoredSymbol>, VISSIMVisualBuilder.ColoredSymbol> VisualGroupFirst;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, VISSIMVisualBuilder.ErrorKind> VisualGroupKey;

			/// <summary>
			/// The one shared object whose overloaded Map methods are bound into the cached
			/// delegates; the overload is chosen by the delegate type on the left of each
			/// assignment.
			/// </summary>
			public static readonly DelegateCache Instance = new DelegateCache();
		}

		private sealed class OptionalProjection<T0> where T0 : class
		{
			public Func<T0, T0> Transform;

			public T0 Value;

			public Func<T0, ActionResult> NodeSelector;

			public Func<T0, long> KeySelector;

			/// <summary>
			/// Runs Transform on Value first, and only when that gives a non-null object are the
			/// node and key selectors applied to it.
			/// </summary>
			internal Tuple<ActionResult, long> Project()
			{
				T0 val = Transform(Value);
				// A null transform result becomes a null tuple rather than a tuple of defaults, so
				// callers can tell "nothing to apply" apart from a failed action.
				return ((val == null) ? null : Tuple.Create(NodeSelector(val), KeySelector(val)));
			}
		}

		private sealed partial class RsaScope
		{
			public ReducedSpeedArea2 Area;

			public long AreaId;

			public DescriptorContext Context;

			internal NetworkEditor.TravelTimeSample TransformArea(NetworkEditor.TravelTimeSample record)
			{
				// Unlike the Apply...Filter methods of DescriptorContext, which pass null as the
				// mapper's second argument, this passes the captured Area so the mapper can use
				// it. The mapper is fetched from the owner on every call, not stored.
				return Context.Owner.GetRsaMapper()(record, Area);
			}

			internal ActionResult ToRoutePoint(NetworkEditor.TravelTimeSample record)
			{
				ActionResult result = default(ActionResult);
				// The result is filled in through the ref parameter by ToRoutePointAside, and
				// starts as the default ActionResult.
				ToRoutePointAside(record, ref result);
				return result;
			}
		}

		private sealed class ResultApplier
		{
			public Func<Tuple<ActionResult, long>> ResultSource;

			public NetworkMapView Owner;

			public EditKind Target;

			/// <summary>
			/// Pulls one result from ResultSource, selects the affected item on success, and
			/// reports the outcome as a status message.
			/// </summary>
			internal void Apply()
			{
				Tuple<ActionResult, long> tuple = ResultSource();
				if (tuple == null)
				{
					// A null tuple means the source had nothing to apply, so selection and
					// messages are both left unchanged.
					return;
				}
				if (tuple.Item1.IsSuccess())
				{
					// Item2 is the key of the item the action touched, and it is selected under
					// the Target edit kind before the message goes out.
					Owner.SetSelection(Target, tuple.Item2);
					// The success message is the action's own text followed by a fixed resource
					// suffix.
					Owner.PublishMessage(string.Concat(tuple.Item1.GetMessage(), ResourceStrings.GetString(752337108)));
				}
				else if (tuple.Item1.GetMessage() != ResourceStrings.GetString(752343727))
				{
					// Failures are reported with their own message, except one specific resource
					// text, which is suppressed and shows nothing.
					Owner.PublishMessage(tuple.Item1.GetMessage());
				}
			}
		}

		private sealed class MouseMoveState
		{
			public NetworkMapView Owner;

			public Point Anchor;

			internal Point SelectPoint(Point point, int index)
			{
				// Fits the indexed overload of Select: the element at the owner's
				// draggedVertexIndex is replaced by Anchor and every other point passes through.
				// For example, with draggedVertexIndex 2 only the third point moves.
				return (index == Owner.draggedVertexIndex) ? Anchor : point;
			}
		}

		private sealed class DistanceMatcher
		{
			public int Index;

			public LanePosition Position;

			internal bool IsWithinRange(Tuple<int, double, double> range)
			{
				// Both range ends are widened by 0.2 as a tolerance. For example, with range (1,
				// 10.0, 15.0) and Index 1, a distance of 15.15 matches but 15.3 does not, and any
				// range whose first item differs from Index never matches.
				return range.Item1 == Index && Position.Distance >= range.Item2 - 0.2 && Position.Distance <= range.Item3 + 0.2;
			}
		}

		private sealed partial class RouteComputation
		{
			public NetworkMapView Owner;

			public NetworkEditor.RoadSegmentData Request;

			public EditedItemsProvider Model;

			public List<Point> Points;

			public long Key;

			public Action<IList<float>> OnProgress;

			internal void Run()
			{
				// All of the route work is done in RunAside; this overload only gives it a
				// parameterless entry point.
				RunAside();
			}

			/// <summary>
			/// Its signature matches OnProgress, so it can serve as the progress callback. Each
			/// report replaces the owner's stored progress and redraws the overlay so the new
			/// values are shown at once.
			/// </summary>
			internal void Run(IList<float> progress)
			{
				Owner.routeState.Progress = progress;
				Owner.RefreshOverlay();
			}
		}

		private sealed class SourceFilter
		{
			public object Source;

			internal bool Matches(LayerEntry entry)
			{
				// Source is typed object here, so an entry matches when its SecondToggle is that
				// same stored object.
				return entry.SecondToggle == Source;
			}
		}

		private sealed class AddressSearchMachine : IAsyncStateMachine
		{
			/// <summary>
			/// State follows the usual awaiting pattern: 0 means suspended at the awaited search,
			/// -2 means finished, and any other value means not started yet.
			/// </summary>
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public NetworkMapView Owner;

			private TaskAwaiter searchAwaiter;

			/// <summary>
			/// Drives SearchAsync through the builder. On the first call it starts the search; if
			/// that has not finished yet, it records state 0 and asks the builder to call back, and
			/// on resumption it only collects the outcome.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				try
				{
					if (State != 0)
					{
						searchAwaiter = SearchAsync().GetAwaiter();
						if (!searchAwaiter.IsCompleted)
						{
							State = 0;
							AddressSearchMachine machine = this;
							// The state is set to 0 before scheduling so the resumed call skips
							// starting the search a second time.
							Builder.AwaitUnsafeOnCompleted(ref searchAwaiter, ref machine);
							return;
						}
					}
					State = -1;
					// GetResult rethrows any exception from the search, which the catch then hands
					// to the builder as the task's fault.
					searchAwaiter.GetResult();
				}
				catch (Exception exception)
				{
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			private async Task SearchAsync()
			{
				// A search already in progress makes a new request a silent no-op, so clicks made
				// while waiting do not start overlapping queries.
				if (Owner.isSearching)
				{
					return;
				}
				string query = Owner.InputBox.Text.Trim();
				// The coordinate pattern is tested before the emptiness check. An empty query then
				// falls to the next branch, so it gets its own message before any request is made.
				bool isCoordinate = Regex.IsMatch(query, ResourceStrings.GetString(752016397));
				if (string.IsNullOrEmpty(query))
				{
					Owner.ShowSearchMessage(ResourceStrings.GetString(752016510));
					return;
				}
				// Queries matching this second pattern are rejected only when they are not
				// coordinates; coordinates are never held to the text rules below.
				if (!isCoordinate && Regex.IsMatch(query, ResourceStrings.GetString(752016453)))
				{
					Owner.ShowSearchMessage(ResourceStrings.GetString(752016820));
					return;
				}
				// Text searches need at least three characters after trimming, so "ab" is refused
				// but "abc" goes on to the request.
				if (!isCoordinate && query.Length < 3)
				{
					Owner.ShowSearchMessage(ResourceStrings.GetString(752016791));
					return;
				}
				Owner.HideSelectionOverlay();
				// The busy flag, the disabled input and the swapped button text are all undone in
				// the outer finally, however the request ends.
				Owner.isSearching = true;
				Owner.InputBox.IsEnabled = false;
				Owner.SearchButton.IsEnabled = false;
				Owner.SearchButton.Content = ResourceStrings.GetString(752226036);
				Owner.MessageText.Visibility = Visibility.Collapsed;
				Owner.ResultsScroller.Visibility = Visibility.Collapsed;
				// Old results are cleared up front so a failed search never leaves stale entries
				// on screen.
				Owner.ResultsPanel.Children.Clear();
				try
				{
					// Coordinate queries are appended as typed, while free text is percent-encoded
					// with Uri.EscapeDataString and followed by a fixed suffix.
					string requestUrl = isCoordinate ? string.Concat(ResourceStrings.GetString(752016670), query) : string.Concat(ResourceStrings.GetString(752016873), Uri.EscapeDataString(query), ResourceStrings.GetString(752016688));
					// At most one extra query suffix is added, because the two pattern checks form
					// an else-if chain; the first pattern wins when both would match.
					if (!isCoordinate && Regex.IsMatch(query, ResourceStrings.GetString(752016762), RegexOptions.IgnoreCase))
					{
						requestUrl += ResourceStrings.GetString(752016708);
					}
					else if (!isCoordinate && Regex.IsMatch(query, ResourceStrings.GetString(752034480), RegexOptions.IgnoreCase))
					{
						requestUrl += ResourceStrings.GetString(752034464);
					}
					HttpResponseMessage response = await httpClient.GetAsync(requestUrl);
					try
					{
						// A 404 is reported as its own message, not as an error. The return still
						// passes through both finally blocks, so the response is disposed and the
						// controls are re-enabled.
						if (response.StatusCode == HttpStatusCode.NotFound)
						{
							Owner.ShowSearchMessage(ResourceStrings.GetString(752034451));
							return;
						}
						// Any other non-success status throws HttpRequestException here, which the
						// connection-error catch below turns into a message.
						response.EnsureSuccessStatusCode();
						string body = await response.Content.ReadAsStringAsync();
						if (isCoordinate)
						{
							// A coordinate lookup yields at most one location, and a null parse
							// result is shown as "not found" instead of moving the map.
							SearchResult singleResult = NetworkMapView.ParseSingleLocation(body, query);
							if (singleResult == null)
							{
								Owner.ShowSearchMessage(ResourceStrings.GetString(752034549));
								return;
							}
							Owner.GoToSearchResult(singleResult);
						}
						else
						{
							List<SearchResult> resultList = NetworkMapView.ParseLocationList(body);
							if (resultList.Count == 0)
							{
								Owner.ShowSearchMessage(ResourceStrings.GetString(752034499));
								return;
							}
							// Exactly one match moves the map straight to it; two or more are
							// handed to ApplyLinkSelection so the user can choose.
							if (resultList.Count == 1)
							{
								Owner.GoToSearchResult(resultList[0]);
							}
							else
							{
								Owner.ApplyLinkSelection(resultList);
							}
						}
					}
					finally
					{
						if (response != null)
						{
							response.Dispose();
						}
					}
				}
				catch (HttpRequestException)
				{
					Owner.ShowSearchMessage(ResourceStrings.GetString(752034305));
				}
				catch (TaskCanceledException)
				{
					// HttpClient reports a timed-out request as TaskCanceledException, so this
					// message also covers timeouts.
					Owner.ShowSearchMessage(ResourceStrings.GetString(752034392));
				}
				catch (JsonException)
				{
					// Malformed response bodies surface as Newtonsoft JsonException from the parse
					// helpers and get their own message. Other exception types are not caught
					// here; they still reset the UI in the finally and then reach the builder.
					Owner.ShowSearchMessage(ResourceStrings.GetString(752034732));
				}
				finally
				{
					Owner.isSearching = false;
					Owner.InputBox.IsEnabled = true;
					Owner.SearchButton.IsEnabled = true;
					Owner.SearchButton.Content = ResourceStrings.GetString(752034808);
				}
			}

			[global::System.Diagnostics.DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}
		}

		/// <summary>
		/// Holds a result label and three numbers, read and written through pairs of overloaded
		/// methods instead of properties.
		/// </summary>
		private sealed class SearchResult
		{
			private double start;

			private double span;

			private double end;

			public string Label { get; set; }

			public double Start()
			{
				return this.start;
			}

			public void Start(double value)
			{
				this.start = value;
			}

			public double Span()
			{
				return this.span;
			}

			public void Span(double value)
			{
				this.span = value;
			}

			public double End()
			{
				return this.end;
			}

			public void End(double value)
			{
				this.end = value;
			}
		}

		private sealed class ConnectorHolder
		{
			public ConnectorItem Connector;

			// The candidates of the route without the via point being removed.
			internal bool IsCandidate(ConnectorItem item)
			{
				// Keeps every item except the held Connector. The static Equals treats two nulls
				// as equal, so a null item is excluded when Connector is null too.
				return !Equals(item, Connector);
			}
		}

		private sealed partial class DescriptorContext
		{
			/// <summary>
			/// Each element kind has the same five members: an Items projection to ConnectionInfo,
			/// a RouteNode delete, a Build...Connector create, an Apply...Filter mapper call, and a
			/// Create...Loader. The Filter fields cache the bound Apply...Filter delegates per
			/// context.
			/// </summary>
			public VISSIMNetwork Network;

			public EditedItemsProvider Engine;

			public NetworkMapView Owner;

			public Func<NetworkEditor.TimeIntervalData, object, NetworkEditor.TimeIntervalData> StopSignFilter;

			public Func<NetworkEditor.SignalHeadSettings, object, NetworkEditor.SignalHeadSettings> SignalHeadFilter;

			public Func<NetworkEditor.ConnectorData, object, NetworkEditor.ConnectorData> SpeedDecisionFilter;

			public Func<NetworkEditor.TravelTimeSample, object, NetworkEditor.TravelTimeSample> ReducedSpeedAreaFilter;

			public Func<NetworkEditor.VehicleAttributeData, object, NetworkEditor.VehicleAttributeData> VehicleAttributeFilter;

			public Func<NetworkEditor.SignalHeadData, object, NetworkEditor.SignalHeadData> PavementFilter;

			public Func<NetworkEditor.LinkData, object, NetworkEditor.LinkData> BusStopFilter;

			public Func<NetworkEditor.ParkingLotData, object, NetworkEditor.ParkingLotData> ParkingLotFilter;

			public Func<NetworkEditor.DetectorData, object, NetworkEditor.DetectorData> DecisionFilter;

			internal IEnumerable<ConnectionInfo> StopSignItems()
			{
				// A lazy Select over the live dictionary values, so it reflects the network as it
				// is when enumerated.
				return Enumerable.Select(this.Network.StopSigns.Values, DelegateCache.StopSignSelector ?? (DelegateCache.StopSignSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult StopSignRouteNode(long id)
			{
				// The engine's delete takes an array, so one id is wrapped in a one-element array.
				return this.Engine.DeleteStopSigns(new long[1] { id });
			}

			internal ConnectorBundle BuildStopSignConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				// Stop signs are bundled at the requested position with a length of 0.0, whereas
				// bus stops take both position and length from the record the engine created.
				double arg = position;
				double arg2 = 0.0;
				NetworkEditor.TimeIntervalData record = this.Engine.CreateStopSign(connector.ID, lane, position);
				Func<NetworkEditor.TimeIntervalData, ActionResult> arg3 = this.Engine.Apply;
				// A filter is attached only when the owner currently has a stop sign mapper;
				// otherwise the bundle gets null. The bound delegate is created once per context
				// and cached in StopSignFilter.
				Func<NetworkEditor.TimeIntervalData, object, NetworkEditor.TimeIntervalData> arg4 = (Owner.GetStopSignMapper() != null) ? (this.StopSignFilter ?? (this.StopSignFilter = ApplyStopSignFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, record, arg3, arg4);
			}

			internal NetworkEditor.TimeIntervalData ApplyStopSignFilter(NetworkEditor.TimeIntervalData record, object state)
			{
				// The state argument is ignored and the mapper always receives null as its second
				// argument.
				return Owner.GetStopSignMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateStopSignLoader(long id)
			{
				StopSignBinder binder = new StopSignBinder();
				binder.Context = this;
				binder.LinkId = id;
				// A loader exists only when a mapper is set and the id is present in the stop sign
				// dictionary; TryGetValue writes the found sign directly into the binder's field.
				if (Owner.GetStopSignMapper() != null && this.Network.StopSigns.TryGetValue(binder.LinkId, out binder.StopSign))
				{
					// The engine's record for that sign is paired with the binder's map and commit
					// methods and the cached key delegate, so running the loader later works on
					// this captured record.
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(binder.StopSign), binder.MapRecord, binder.Commit, DelegateCache.StopSignKey ?? (DelegateCache.StopSignKey = DelegateCache.Instance.Map));
				}
				// A null return means there is no loader for this id, either because no mapper is
				// set or because the id is unknown.
				return null;
			}

			internal IEnumerable<ConnectionInfo> SignalHeadItems()
			{
				return Enumerable.Select(this.Network.AllSignalHeads, DelegateCache.SignalHeadSelector ?? (DelegateCache.SignalHeadSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult SignalHeadRouteNode(long id)
			{
				return this.Engine.DeleteSignalHeads(new long[1] { id });
			}

			internal ConnectorBundle BuildSignalHeadConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				ConnectorBundle result = default(ConnectorBundle);
				// The bundle is produced by BuildSignalHeadConnectorAside through the ref
				// parameter; the other Build...Connector methods below do the same with their own
				// helpers.
				BuildSignalHeadConnectorAside(connector, lane, position, length, ref result);
				return result;
			}

			internal NetworkEditor.SignalHeadSettings ApplySignalHeadFilter(NetworkEditor.SignalHeadSettings record, object state)
			{
				return Owner.GetSignalHeadMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateSignalHeadLoader(long id)
			{
				Func<Tuple<ActionResult, long>> result = default(Func<Tuple<ActionResult, long>>);
				// The loader comes back through the ref parameter, and it stays null unless
				// CreateSignalHeadLoaderAside assigns one.
				CreateSignalHeadLoaderAside(id, ref result);
				return result;
			}

			internal IEnumerable<ConnectionInfo> SpeedDecisionItems()
			{
				return Enumerable.Select(this.Network.DesiredSpeedDecisions.Values, DelegateCache.SpeedDecisionSelector ?? (DelegateCache.SpeedDecisionSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult SpeedDecisionRouteNode(long id)
			{
				return this.Engine.DeleteDesiredSpeedDecisions(new long[1] { id });
			}

			internal ConnectorBundle BuildSpeedDecisionConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				ConnectorBundle result = default(ConnectorBundle);
				BuildSpeedDecisionConnectorAside(connector, lane, position, length, ref result);
				return result;
			}

			internal NetworkEditor.ConnectorData ApplySpeedDecisionFilter(NetworkEditor.ConnectorData record, object state)
			{
				return Owner.GetDesiredSpeedMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateSpeedDecisionLoader(long id)
			{
				Func<Tuple<ActionResult, long>> result = default(Func<Tuple<ActionResult, long>>);
				CreateSpeedDecisionLoaderAside(id, ref result);
				return result;
			}

			internal IEnumerable<ConnectionInfo> ReducedSpeedAreaItems()
			{
				return Enumerable.Select(this.Network.RSAs.Values, DelegateCache.ReducedSpeedAreaSelector ?? (DelegateCache.ReducedSpeedAreaSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult ReducedSpeedAreaRouteNode(long id)
			{
				return this.Engine.DeleteReducedSpeedAreas(new long[1] { id });
			}

			internal ConnectorBundle BuildReducedSpeedAreaConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				ConnectorBundle result = default(ConnectorBundle);
				BuildReducedSpeedAreaConnectorAside(connector, lane, position, length, ref result);
				return result;
			}

			internal NetworkEditor.TravelTimeSample ApplyReducedSpeedAreaFilter(NetworkEditor.TravelTimeSample record, object state)
			{
				return Owner.GetRsaMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateReducedSpeedAreaLoader(long id)
			{
				Func<Tuple<ActionResult, long>> result = default(Func<Tuple<ActionResult, long>>);
				CreateReducedSpeedAreaLoaderAside(id, ref result);
				return result;
			}

			internal IEnumerable<ConnectionInfo> VehicleAttributeItems()
			{
				return Enumerable.Select(this.Network.VehicleAttributeDecisions.Values, DelegateCache.VehicleAttributeSelector ?? (DelegateCache.VehicleAttributeSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult VehicleAttributeRouteNode(long id)
			{
				return this.Engine.DeleteVehicleAttributeDecisions(new long[1] { id });
			}

			internal ConnectorBundle BuildVehicleAttributeConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				ConnectorBundle result = default(ConnectorBundle);
				BuildVehicleAttributeConnectorAside(connector, lane, position, length, ref result);
				return result;
			}

			internal NetworkEditor.VehicleAttributeData ApplyVehicleAttributeFilter(NetworkEditor.VehicleAttributeData record, object state)
			{
				return Owner.GetVehicleAttributeMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateVehicleAttributeLoader(long id)
			{
				Func<Tuple<ActionResult, long>> result = default(Func<Tuple<ActionResult, long>>);
				CreateVehicleAttributeLoaderAside(id, ref result);
				return result;
			}

			internal IEnumerable<ConnectionInfo> PavementItems()
			{
				return Enumerable.Select(this.Network.PavementMarkings.Values, DelegateCache.PavementSelector ?? (DelegateCache.PavementSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult PavementRouteNode(long id)
			{
				return this.Engine.DeletePavementMarkings(new long[1] { id });
			}

			internal ConnectorBundle BuildPavementConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				ConnectorBundle result = default(ConnectorBundle);
				BuildPavementConnectorAside(connector, lane, position, length, ref result);
				return result;
			}

			internal NetworkEditor.SignalHeadData ApplyPavementFilter(NetworkEditor.SignalHeadData record, object state)
			{
				return Owner.GetPavementMarkingMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreatePavementLoader(long id)
			{
				Func<Tuple<ActionResult, long>> result = default(Func<Tuple<ActionResult, long>>);
				CreatePavementLoaderAside(id, ref result);
				return result;
			}

			internal IEnumerable<ConnectionInfo> BusStopItems()
			{
				return Enumerable.Select(this.Network.BusStopDictionary.Values, DelegateCache.BusStopSelector ?? (DelegateCache.BusStopSelector = DelegateCache.Instance.Map));
			}

			internal ActionResult BusStopRouteNode(long id)
			{
				// Bus stops are deleted through the engine's public transport stop call, again as
				// a one-element id array.
				return this.Engine.DeletePtStops(new long[1] { id });
			}

			internal ConnectorBundle BuildBusStopConnector(VISSIMLinkConnector connector, int lane, double position, double length)
			{
				// Unlike stop signs, creation also takes the requested length. The bundle then
				// uses the record's own position and length, which may differ from the requested
				// values if the engine adjusts them.
				NetworkEditor.LinkData record = this.Engine.CreatePtStop(connector.ID, lane, position, length);
				double arg = record.position;
				double arg2 = record.length;
				NetworkEditor.LinkData arg3 = record;
				Func<NetworkEditor.LinkData, ActionResult> arg4 = this.Engine.Apply;
				Func<NetworkEditor.LinkData, object, NetworkEditor.LinkData> arg5 = (Owner.GetBusStopMapper() != null) ? (this.BusStopFilter ?? (this.BusStopFilter = ApplyBusStopFilter)) : null;
				return NetworkMapView.CreateConnectorBundle(arg, arg2, arg3, arg4, arg5);
			}

			internal NetworkEditor.LinkData ApplyBusStopFilter(NetworkEditor.LinkData record, object state)
			{
				return Owner.GetBusStopMapper().Invoke(record, null);
			}

			internal Func<Tuple<ActionResult, long>> CreateBusStopLoader(long id)
			{
				BusStopClosure closure = new BusStopClosure();
				closure.Context = this;
				closure.Key = id;
				// Same gate as the stop sign loader: a bus stop mapper must be set and the key
				// must exist in BusStopDictionary, which fills closure.Source on success.
				if (Owner.GetBusStopMapper() != null && this.Network.BusStopDictionary.TryGetValue(closure.Key, out closure.Source))
				{
					// The projection uses the engine's record for the found stop, the closure's
					// Transform and Resolve methods, and the lazily cached bus stop key delegate.
					return NetworkMapView.CreateProjection(this.Engine.ToRecord(closure.Source), closure.Transform, closure.Resolve, DelegateCache.BusStopKey ?? (DelegateCache.BusStopKey = DelegateCache.Instance.Map));
				}
				return null;
			}
		}
	}
}
