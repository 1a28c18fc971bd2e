/*
 * Nested helper types for the route editor control. Editing modes derive from ComponentBinder,
 * usually through ModeStateBase, and forward mouse and key events to the control's handlers. Small
 * context classes each capture one network object, a link id and the host's mapper or editor, so
 * an edit can be mapped and then applied to that link. Predicate holders compare modes, radio
 * buttons and entries by type, link or reference. Other types clean tile caches and run the data
 * load when Enter is pressed.
 */
using MapControl.Caching;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using VHelper;

namespace Views
{
	using Route = global::RouteChoice; // the decision's route (end link, end distance, via links), as RouteChoice holds it
	public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Plain value record of one vehicle sample (time, vehicle, lane index, position along the
		/// lane, speed). ConflictAreaOverlay.itemsFactory yields sequences of it.
		/// </summary>
		private struct RenderedItem
		{
			public long timestamp;

			public long vehicleId;

			public int laneIndex;

			public double position;

			public double speed;
		}

		/// <summary>
		/// Holds shared delegates in static fields, so one delegate instance can be reused across
		/// calls. Every field stays null until some code assigns it.
		/// </summary>
		[Serializable]
		private sealed partial class DelegateCache
		{
			public static readonly DelegateCache Instance = new DelegateCache();

			public static Func<Point, bool> IsPointInside;

			public static Func<Brush> DefaultBrushA;

			public static Func<NetworkEditor.TimeIntervalData, long> YrLengthSelector;

			public static Func<Brush> DefaultBrushB;

			public static Func<NetworkEditor.SignalHeadSettings, long> UpLengthSelector;

			public static Func<Brush> DefaultBrushC;

			public static Func<NetworkEditor.ConnectorData, long> QrLengthSelector;

			public static Func<Brush> DefaultBrushD;

			public static Func<NetworkEditor.TravelTimeSample, long> TjLengthSelector;

			public static Func<Brush> DefaultBrushE;

			public static Func<NetworkEditor.VehicleAttributeData, long> SkLengthSelector;

			public static Func<Brush> DefaultBrushF;

			public static Func<NetworkEditor.SignalHeadData, long> TwLengthSelector;

			public static Func<Brush> DefaultBrushG;

			public static Func<NetworkEditor.LinkData, long> QxLengthSelector;

			public static Func<Brush> DefaultBrushH;

			public static Func<NetworkEditor.ParkingLotData, long> WiLengthSelector;

			public static Func<Brush> DefaultBrushI;

			public static Func<long, Func<Tuple<RoutePlanResult, long>>> LengthToTupleFactoryA;

			public static Func<Brush> DefaultBrushJ;

			public static Func<long, Func<Tuple<RoutePlanResult, long>>> LengthToTupleFactoryB;

			public static Func<Brush> DefaultBrushK;

			public static Func<NetworkEditor.DetectorData, long> RxLengthSelector;

			public static Func<RoadEntry, bool> IsAsyAccepted;

			public static Func<ComponentBinder, NetworkObjectKind> ModeToKind;

			public static Func<RadioButton, bool> IsRadioChecked;

			public static Func<MapElement, Tuple<long, List<Point>, string>> MapElementToTuple;

			public static Func<ElevatedObstacle, Tuple<long, List<Point>, string>> ObstacleToTuple;

			public static Func<RouteOptions, Tuple<long, List<Point>, string>> SectionToTuple;

			public static Func<Tuple<long, List<Point>, string>, long> PolylineDataLength;

			public static Func<Point, bool> IsPointInsideB;

			public static Func<Point, bool> IsPointInsideC;

			public static Func<Tuple<RoadElement, double, double, int>, bool> IsRoadHitAccepted;

			public static Func<Tuple<RouteConnector, double>, double> TupleToDouble;

			public static Func<Tuple<RouteConnector, double>, RouteConnector> TupleToBte;

			public static Func<RoutingNodeEntry, long> AfuLengthA;

			public static Func<RoutingNodeEntry, long> AfuLengthB;

			public static Func<long, long> IdentityLength;

			public static Func<RunRecord, bool> IsRunAccepted;

			public static Func<RunRecord, VISSIMVisualBuilder.ColoredSymbol> BodToEhw;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, bool> IsEhwAccepted;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, VISSIMVisualBuilder.ErrorKind> EhwToEhk;

			public static Func<IGrouping<VISSIMVisualBuilder.ErrorKind, VISSIMVisualBuilder.ColoredSymbol>, VISSIMVisualBuilder.ColoredSymbol> FirstEhwInGroup;

			public static Func<VISSIMVisualBuilder.ColoredSymbol, VISSIMVisualBuilder.ErrorKind> EhwToEhkKey;
		}

		private sealed class PendingOperation
		{
			public RouteEditorControl owner;

			public NetworkEditor.SignalData request;

			public IList<Point> points;

			public NetworkEditor selector;

			/// <summary>
			/// The finally block runs whether or not the builder throws. It clears the owner's
			/// pending task and redraws the view, so a failed build never leaves the control marked
			/// busy. Only a non-null result is applied, with the same point list. A null result
			/// raises a localized message instead.
			/// </summary>
			internal void RunAndApply()
			{
				NetworkEditor.SignalData data;
				try
				{
					data = owner.GetNodeBuilder().Invoke(request, null, points);
				}
				finally
				{
					owner.pendingTask = null;
					owner.RefreshView();
				}
				bool flag = data == null;
				if (flag)
				{
					owner.RaiseMessage(LocalizedStrings.GetString(1924201039));
				}
				else
				{
					owner.ReportOperationResult(selector.Apply(points, data));
				}
			}
		}

		private sealed class JunctionMarker
		{
		}

		private sealed class ItemState
		{
			public HashSet<NetworkObjectKind> allowedTypes;

			/// <summary>
			/// Returns true only when the entry's Type is in allowedTypes. allowedTypes must be set
			/// before the first call.
			/// </summary>
			internal bool IsTypeAllowed(RoadEntry a)
			{
				return allowedTypes.Contains(a.Type);
			}
		}

		/// <summary>
		/// Bundles the factories a conflict-area view draws from: a brush, the rendered items, and
		/// result builders keyed by ids, lane index and position.
		/// </summary>
		private sealed class ConflictAreaOverlay
		{
			public Func<Brush> brushFactory;

			public Func<IEnumerable<RenderedItem>> itemsFactory;

			public Func<long, RoutePlanResult> awhFactory;

			public Func<long, long, int, double, RoutePlanResult> positionFactory;

			public Func<RoadElement, int, double, double, ItemMarker> zoneFactory;

			public Func<long, Func<Tuple<RoutePlanResult, long>>> awhTupleFactory;
		}

		private sealed class ChoiceContext
		{
			public TreeNodeItem optionSource;

			internal bool MatchesOptionType(ComponentBinder a)
			{
				// Matches a mode whose Origin equals the type of the captured tree node's option.
				return a.Mode.Origin == optionSource.Option.Type;
			}
		}

		private sealed class StopLineContext
		{
			public Detector stopLine;

			public long linkId;

			public LayerFactoryContext host;

			internal NetworkEditor.DetectorData ApplyStopLineFilter(NetworkEditor.DetectorData a)
			{
				// Maps the detector data through the owner's pedestrian mapper, paired with the
				// captured stop line.
				return host.Owner.GetPedestrianMapper().Invoke(a, stopLine);
			}

			internal RoutePlanResult ComputeStopLineSnapshot(NetworkEditor.DetectorData a)
			{
				return host.Editor.Apply(linkId, a);
			}
		}

		private sealed class PriorityRuleApplier
		{
			public RouteEditorControl view;

			public NetworkEditor.PriorityRuleData request;

			public VISSIMPriorityRule rule;

			public NetworkEditor host;

			public long linkId;

			/// <summary>
			/// A null resolver result does nothing. A valid result re-selects the rule's route link
			/// at the current route position and reports the message with a localized suffix. An
			/// invalid result is reported only when it is not a warning, so warnings stay silent.
			/// </summary>
			internal void ApplyPriorityRule()
			{
				NetworkEditor.PriorityRuleData data = view.GetRuleResolver().Invoke(request, rule);
				bool flag = data == null;
				if (!flag)
				{
					RoutePlanResult result = host.Apply(linkId, data);
					bool flag2 = result.IsValid();
					if (flag2)
					{
						view.ApplyRouteSelection(data.routeLinkId, view.currentRoutePosition);
						view.RaiseMessage(result.GetMessage() + LocalizedStrings.GetString(1924430770));
					}
					else
					{
						bool flag3 = !result.IsWarning();
						if (flag3)
						{
							view.RaiseMessage(result.GetMessage());
						}
					}
				}
			}
		}

		private sealed class ImageCacheCleaner
		{
			public ImageFileCache imageCache;

			/// <summary>
			/// Returns the cache's own cleaning task without awaiting it, so the caller decides
			/// whether to wait.
			/// </summary>
			internal Task CleanImageCacheAsync()
			{
				return imageCache.CleanAsync();
			}
		}

		/// <summary>
		/// Base for every editing mode. It holds the owning control, the layer info and the mode's
		/// radio button. The hooks do nothing by default, and the input handlers return false,
		/// which is the value a mode returns when it did not take the event.
		/// </summary>
		private abstract class ComponentBinder : RouteState
		{
			protected readonly RouteEditorControl view;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly LayerInfo mode;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly RadioButton radioButton;

			public LayerInfo Mode
			{
				get
				{
					return this.mode;
				}
			}

			public RadioButton GetRadioButton()
			{
				return this.radioButton;
			}

			protected ComponentBinder(RouteEditorControl view, LayerInfo mode, RadioButton radioButton)
			{
				this.view = view;
				this.mode = mode;
				this.radioButton = radioButton;
			}

			/// <summary>
			/// Tooltip text built from the mode's tags.
			/// </summary>
			public string Description
			{
				get
				{
					return RouteEditorControl.FormatTooltipRows(this.Mode.Tags);
				}
			}

			/// <summary>
			/// By default a mode allows selection and is not exclusive. Subclasses override these
			/// to change that.
			/// </summary>
			internal virtual bool AllowsSelection()
			{
				return true;
			}

			internal virtual bool IsExclusive()
			{
				return false;
			}

			/// <summary>
			/// Activation and deactivation are delegated to the control, which receives this
			/// binder.
			/// </summary>
			public virtual void Activate()
			{
				this.view.ActivateMode(this);
			}

			public virtual void Deactivate()
			{
				this.view.DeactivateMode(this);
			}

			public virtual void Reset()
			{
			}

			internal virtual void OnPrepare()
			{
			}

			internal virtual void OnStart()
			{
			}

			internal virtual void OnExit()
			{
			}

			public virtual bool OnMouseDown(MouseButtonEventArgs e)
			{
				return false;
			}

			public virtual bool OnMouseMove(MouseEventArgs e)
			{
				return false;
			}

			public virtual bool OnMouseUpButton(MouseButtonEventArgs e)
			{
				return false;
			}

			public virtual bool OnClick(MouseButtonEventArgs e)
			{
				return false;
			}

			public virtual bool OnRightButton(MouseButtonEventArgs e)
			{
				return false;
			}

			public virtual bool OnKeyDown(KeyEventArgs e)
			{
				return false;
			}

			public virtual bool UpdateInfo()
			{
				return false;
			}

			public virtual bool UpdateDetails()
			{
				return false;
			}

			// RouteState lists its members in the order this class declares them: Begin() is
			// Reset, then the mouse-down, move, up, click, right-button and key handlers.
			void RouteState.Begin()
			{
				this.Reset();
			}

			bool RouteState.Handle(MouseButtonEventArgs e)
			{
				return this.OnMouseDown(e);
			}

			bool RouteState.Handle(MouseEventArgs e)
			{
				return this.OnMouseMove(e);
			}

			bool RouteState.Begin(MouseButtonEventArgs e)
			{
				return this.OnClick(e);
			}

			bool RouteState.Handle(KeyEventArgs e)
			{
				return this.OnKeyDown(e);
			}

			/// <summary>
			/// Shows the mode's title wherever the binder is turned into text.
			/// </summary>
			public override string ToString()
			{
				return this.Mode.Title;
			}
		}

		private sealed class ModeMatcher
		{
			public LayerInfo targetMode;

			internal bool IsTargetMode(ComponentBinder a)
			{
				// Reference comparison of the LayerInfo instances.
				return a.Mode == this.targetMode;
			}
		}

		/// <summary>
		/// Holds a stop sign with its link and host, for the stop sign's properties lookup.
		/// </summary>
		private sealed class StopSignContext
		{
			public VISSIMStopSign stopSign;

			public long linkId;

			public LayerFactoryContext host;

			internal NetworkEditor.TimeIntervalData ApplyStopSignFilter(NetworkEditor.TimeIntervalData a)
			{
				return host.Owner.GetStopSignMapper().Invoke(a, stopSign);
			}

			internal RoutePlanResult ComputeStopSignSnapshot(NetworkEditor.TimeIntervalData a)
			{
				return host.Editor.Apply(linkId, a);
			}
		}

		private sealed class DeferredSelection
		{
			public RouteEditorControl view;

			public long linkId;

			/// <summary>
			/// Does nothing unless the canvas still has this link selected and a scene exists.
			/// This means a selection that moved to another link in the meantime is left alone.
			/// </summary>
			internal void ClearSelection()
			{
				bool flag = view.hitTester.GetTicks() != linkId || view.hitTester.GetContentVisual() == null;
				if (!flag)
				{
					foreach (Visual visual in view.hitTester.GetContentVisual().Children)
					{
						DrawingVisual drawingVisual = visual as DrawingVisual;
						// Non-DrawingVisual children give a null tag. An unset Tag reads as
						// DependencyProperty.UnsetValue, which matches neither type below, so
						// neither case is removed.
						object tag = drawingVisual?.ReadLocalValue(FrameworkElement.TagProperty);
						RoadElement road = tag as RoadElement;
						bool matches;
						// A visual matches when its tag is the road itself with this ID, or a lane
						// assignment whose link has this ID. An assignment without a link never
						// matches.
						if (road == null || road.ID != linkId)
						{
							LaneAssignment assignment = tag as LaneAssignment;
							if (assignment != null)
							{
								RoadElement link = assignment.GetLink();
								if (link == null)
								{
									matches = false;
								}
								else
								{
									matches = (link.ID == linkId);
								}
							}
							else
							{
								matches = false;
							}
						}
						else
						{
							matches = true;
						}
						bool flag2 = matches;
						if (flag2)
						{
							// Only the first matching visual is selected (as a click on it would),
							// and the loop stops right after.
							view.SetOverlayVisual(null);
							view.hitTester.ReleaseVisual(drawingVisual);
							break;
						}
					}
				}
			}
		}

		private sealed class CloseContext
		{
			public object target;

			internal bool IsMatch(LayerMenuState a)
			{
				// Reference equality against the captured object.
				return a.LayerCheck == this.target;
			}
		}

		private sealed partial class BusModeHandler : ModeStateBase
		{
			public BusModeHandler(RouteEditorControl view, LayerInfo mode, RadioButton radioButton) : base(view, mode, radioButton)
			{
			}

			/// <summary>
			/// Resets the bus line id to 0.
			/// </summary>
			public override void Reset()
			{
				this.view.busLineId = 0L;
			}

			/// <summary>
			/// Starting the mode drops any routing selection and any route drag still in progress.
			/// </summary>
			internal override void OnStart()
			{
				this.view.ClearRoutingSelection();
				this.view.CancelRouteDrag();
			}

			internal override void OnExit()
			{
				// Base exit first (clicks select again, cursor reset), then the mode's status
				// hint is cleared.
				base.OnExit();
				this.view.routeHint = null;
			}

			/// <summary>
			/// Press, move and release drive the control's route drag. Each returns whether the
			/// control handled the event.
			/// </summary>
			public override bool OnMouseDown(MouseButtonEventArgs e)
			{
				return this.view.BeginRouteDrag(e);
			}

			public override bool OnMouseMove(MouseEventArgs e)
			{
				return this.view.UpdateRouteDrag(e);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs e)
			{
				return this.view.EndRouteDrag(e);
			}

			/// <summary>
			/// Always reports the click as handled.
			/// </summary>
			public override bool OnClick(MouseButtonEventArgs e)
			{
				this.view.HandleRouteClick(e);
				return true;
			}

			public override bool OnKeyDown(KeyEventArgs e)
			{
				return this.view.HandleRouteKeyDown(e);
			}

			public override bool UpdateInfo()
			{
				return this.view.UpdateInfoPanel3();
			}
		}

		private sealed class GroupIndexSelector
		{
			public long linkId;

			public Func<Tuple<long, List<Point>, string>, int> groupSelector;

			/// <summary>
			/// Groups items by whether they belong to the captured link. For example, with linkId
			/// 12 an item whose Item1 is 12 gives 0, and one with 15 gives 1.
			/// </summary>
			internal int SelectGroupIndex(Tuple<long, List<Point>, string> item)
			{
				return (item.Item1 != this.linkId) ? 1 : 0;
			}
		}

		private sealed class RenderContext
		{
			public VISSIMVisualBuilder builder;

			public RouteEditorControl host;

			public RoutingDecision connector;

			public Route lane;

			internal Color? GetLinkColor(RoadElement a)
			{
				// Display color of a link for index 0. It may be null.
				return builder.GetLinkDisplayColor(a, 0);
			}

			internal bool IsOnRoute(RouteConnector point)
			{
				double distance;
				// True when the point can be located on the captured lane of the captured
				// decision. The distance found is discarded.
				return host.TryLocateOnRoute2(connector, lane, point, out distance);
			}
		}

		/// <summary>
		/// A value range with a factory for the result at each end.
		/// </summary>
		private sealed class ItemMarker
		{
			public double minValue;

			public double maxValue;

			public Func<RoutePlanResult> minFactory;

			public Func<RoutePlanResult> maxFactory;
		}

		private sealed class InputMatchContext
		{
			public long linkId;

			internal bool IsLinkMatch(RoutingNodeEntry entry)
			{
				// Matches routing entries on the captured link id.
				return entry.LinkID == this.linkId;
			}
		}

		private sealed class MarkerClosure<T> where T : class
		{
			public Func<T, RoutePlanResult> resolver;

			public T value;

			public Func<T, object, T> transform;

			internal RoutePlanResult ResolveValue()
			{
				return this.resolver(this.value);
			}

			internal RoutePlanResult ResolveTransformedValue()
			{
				// The transform is called with null as its second argument. A null result skips
				// the resolver and yields null.
				T transformed = this.transform(this.value, null);
				return (transformed != null) ? this.resolver(transformed) : null;
			}
		}

		private sealed class PolylineApplier
		{
			public RouteEditorControl host;

			public NetworkEditor.SignalData request;

			public ElevatedObstacle polyline;

			public NetworkEditor selector;

			public long linkId;

			internal void ApplyPolyline()
			{
				// Builds signal data from the obstacle and its own points. A valid result stores
				// the new obstacle id and shows the suffixed message, a non-warning failure shows
				// the plain message, and a null build result is ignored.
				NetworkEditor.SignalData data = this.host.GetNodeBuilder().Invoke(this.request, this.polyline, this.polyline.Points);
				bool flag = data == null;
				if (!flag)
				{
					RoutePlanResult result = this.selector.Apply(this.linkId, data);
					bool flag2 = result.IsValid();
					if (flag2)
					{
						this.host.SetObstacleId(data.id);
						this.host.RaiseMessage(result.GetMessage() + LocalizedStrings.GetString(1924430770));
					}
					else
					{
						bool flag3 = !result.IsWarning();
						if (flag3)
						{
							this.host.RaiseMessage(result.GetMessage());
						}
					}
				}
			}
		}

		/// <summary>
		/// Sorts connectors into start and end bounds plus left, right and other lists.
		/// </summary>
		private sealed class LaneLayer
		{
			public RouteConnector startLane;

			public RouteConnector endLane;

			public readonly List<RouteConnector> leftLanes = new List<RouteConnector>();

			public readonly List<RouteConnector> rightLanes = new List<RouteConnector>();

			public readonly List<RouteConnector> otherLanes = new List<RouteConnector>();

			public bool HasBounds()
			{
				// True if at least one end is set.
				return this.startLane != null || this.endLane != null;
			}

			public List<RouteConnector> Combine(IEnumerable<RouteConnector> middle)
			{
				// Orders the lanes as left, then middle, then other. For example, left [a], middle
				// [b, c] and other [d] give [a, b, c, d]. rightLanes is not part of the result.
				return this.leftLanes.Concat(middle).Concat(this.otherLanes).ToList<RouteConnector>();
			}
		}

		private sealed class ItemHolder
		{
			public RoadEntry target;

			internal bool MatchesLinkType(ComponentBinder a)
			{
				// Matches a mode whose Origin equals the target entry's type.
				return a.Mode.Origin == this.target.Type;
			}
		}

		private sealed class ConflictAreaTooltip : ModeStateBase
		{
			/// <summary>
			/// Target kind taken from the mode's layer info.
			/// </summary>
			public SignalTargetKind Kind
			{
				get
				{
					return this.Mode.Target;
				}
			}

			public ConflictAreaTooltip(RouteEditorControl view, LayerInfo mode, RadioButton radioButton) : base(view, mode, radioButton)
			{
			}

			public override void Reset()
			{
				// Clears the active object id to 0.
				this.view.activeObjectId = 0L;
			}

			internal override void OnPrepare()
			{
				// Switching to another kind resets the active object to id 0 of this mode's kind.
				// The same kind keeps the current object. The base then turns editing on and
				// clears the overlay before the edit state is reset.
				bool flag = this.view.currentKind != this.Kind;
				if (flag)
				{
					this.view.SetActiveObject(this.Kind, 0L);
				}
				base.OnPrepare();
				this.view.ResetEditState();
			}

			internal override void OnStart()
			{
				// Starting the mode ends any mouse capture and drops any drag in progress.
				this.view.EndCapture();
				this.view.ClearDrag();
			}

			internal override void OnExit()
			{
				base.OnExit();
				this.view.ResetEditState();
			}

			public override bool OnMouseDown(MouseButtonEventArgs e)
			{
				return this.view.HandleMouseDown(e);
			}

			public override bool OnMouseMove(MouseEventArgs e)
			{
				return this.view.HandleMouseMove(e);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs e)
			{
				return this.view.HandleMouseUp(e);
			}

			public override bool OnClick(MouseButtonEventArgs e)
			{
				// A ready mode starts a distance drag from the click. Otherwise the click shows
				// location info at the point relative to the map canvas. Either way the click
				// counts as handled.
				bool flag = this.Mode.IsReady;
				if (flag)
				{
					this.view.TryBeginDistanceDrag(e);
				}
				else
				{
					this.view.ShowLocationInfo(e.GetPosition(this.view.hitTester));
				}
				return true;
			}

			public override bool OnRightButton(MouseButtonEventArgs e)
			{
				// A right click can end the distance drag. It returns whether that happened.
				return this.view.TryEndDistanceDrag(e);
			}

			public override bool OnKeyDown(KeyEventArgs e)
			{
				return this.view.HandleKeyDown(e);
			}

			public override bool UpdateInfo()
			{
				return this.view.RefreshNodeInfo();
			}

			public override bool UpdateDetails()
			{
				return this.view.RefreshLinkInfo();
			}
		}

		private sealed class SelectContext
		{
			public object target;

			internal bool MatchesVisual(ComponentBinder a)
			{
				// Reference comparison of the mode's radio button with the clicked object.
				return a.GetRadioButton() == this.target;
			}
		}

		private sealed class RoadPointResolver
		{
			public RouteEditorControl view;

			public Func<long, double, LinkPosition> positionFactory;

			internal LinkPosition CreatePosition(long linkId, double offset)
			{
				// Looks the road up in the network. An unknown id gives default(LinkPosition)
				// instead of a position.
				RoadElement road = this.view.GetNetwork2().GetRoad(linkId);
				return (road != null) ? new LinkPosition(road, offset, 0.0) : default(LinkPosition);
			}

			internal Tuple<LinkPosition, int> ToMarkerPosition(VISSIMConflictMarker a)
			{
				// Lane 0 is used when the marker covers all lanes, otherwise the marker's LaneID.
				// For example, AllLanes false with LaneID 2 gives 2. positionFactory must be
				// assigned before this is called.
				return Tuple.Create<LinkPosition, int>(this.positionFactory(a.LinkID, a.Position), (!a.AllLanes) ? a.LaneID : 0);
			}
		}

		private sealed class CacheCleanupRunner
		{
			public SQLiteCache sqliteCache;

			public Action cleanAction;

			internal Task RunCleanupAsync()
			{
				// The clean delegate is created once and kept in cleanAction, so later calls reuse
				// it. Task.Run moves the SQLite cleaning onto the thread pool instead of the
				// calling thread.
				return Task.Run(this.cleanAction ?? (this.cleanAction = new Action(CleanCache)));
			}

			internal void CleanCache()
			{
				this.sqliteCache.Clean();
			}
		}

		private abstract partial class ModeStateBase : ComponentBinder
		{
			protected ModeStateBase(RouteEditorControl view, LayerInfo mode, RadioButton radioButton) : base(view, mode, radioButton)
			{
			}

			/// <summary>
			/// Every derived mode starts with the hit tester's click selection suppressed and no
			/// overlay visual. Overrides call this base.
			/// </summary>
			internal override void OnPrepare()
			{
				this.view.hitTester.SetSuppressFocus(true);
				this.view.SetOverlayVisual(null);
			}

			internal override void OnExit()
			{
				// A null cursor lets the container fall back to the cursor it would inherit.
				this.view.hitTester.SetSuppressFocus(false);
                view.map.Cursor = null;
			}
		}

		private sealed class ToolTipBuilder
		{
			public string title;

			public string text;

			public string[] lines;

			internal ToolTip BuildToolTip()
			{
				// Passes the captured title, text and lines to the control's tooltip builder on
				// each call.
				return RouteEditorControl.BuildTooltip(this.title, this.text, this.lines);
			}
		}
	}
}
