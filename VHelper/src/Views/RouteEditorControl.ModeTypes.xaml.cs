/*
 * Nested helper types for the map editor. Mode objects forward mouse, key and info-panel calls to
 * the editor's own handlers, and each sets up and clears that mode's selection and drag state.
 * Small holder classes carry a request, a converter and the owner into deferred work. That work
 * always clears the owner's pending-task field and refreshes the view in a finally block, then
 * either shows a message for a null result or applies the converted result. Other holders act as
 * predicates or per-item mappers. Three async state machines cover a delayed action whose failure
 * is only logged, a handler that awaits LoadDataAsync, and the place search, which locks the
 * search controls for the whole lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using MapControl.UiTools;
using VHelper;

namespace Views
{
	public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Value is nullable, so anything reading it must handle the case where no threshold is
		/// set.
		/// </summary>
		private sealed class DistanceThreshold
		{
			public double? Value;
		}

		private sealed partial class LinkEditMode : ComponentBinder
		{
			/// <summary>
			/// Clears any drag in progress before resetting link editing, so no half-finished drag
			/// leaks into the new link edit state.
			/// </summary>
			internal override void OnStart()
			{
				view.ClearAllDrags();
				view.CancelLinkDrawing();
			}

			internal override void OnExit()
			{
				// -1 leaves no item active. Setting Cursor to null makes the surface fall back to
				// its inherited cursor in WPF.
				this.ClearActiveIndex();
                view.map.Cursor = null;
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.TryBeginVertexDrag(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.UpdateVertexDrag(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.TryEndVertexDrag(a);
			}

			/// <summary>
			/// A right click goes to the same handler as mouse move. This works because
			/// MouseButtonEventArgs derives from MouseEventArgs.
			/// </summary>
			public override bool OnRightButton(MouseButtonEventArgs a)
			{
				return view.UpdateVertexDrag(a);
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.HandleKeyDown2(a);
			}

			public override bool UpdateInfo()
			{
				return view.ShowDefaultInfo();
			}

			public override bool UpdateDetails()
			{
				return view.RefreshInfoPanel();
			}
		}

		private sealed class RouteClickContext
		{
			public RouteEditorControl Owner;

			public NetworkEditor.TravelRouteData Request;

			public NetworkEditor Converter;

			/// <summary>
			/// The resolver is called with null as its second argument. If it throws, the finally
			/// block still clears busLineTask and refreshes, so the owner never keeps a stale task;
			/// the exception then propagates and the result handling below is skipped.
			/// </summary>
			internal void RunTravelTimeQuery()
			{
				NetworkEditor.TravelRouteData val;
				try
				{
					val = Owner.GetBusLineResolver()(Request, null);
				}
				finally
				{
					Owner.busLineTask = null;
					Owner.RefreshView();
				}
				// A null result means nothing could be resolved, so a message is shown and the
				// converter is never called.
				if (val == null)
				{
					Owner.RaiseMessage(RuntimeGuard.Lookup(1924201428));
				}
				else
				{
					Owner.ShowRoutingResult(Converter.Apply(val));
				}
			}
		}

		private sealed class ConflictEditMode : ModeStateBase
		{
			public ConflictEditMode(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			/// <summary>
			/// Clearing the cache together with the id means a stale ConflictAreaState is never
			/// reused for a later selection.
			/// </summary>
			public override void Reset()
			{
				view.conflictAreaId = 0L;
				view.conflictAreaCache = null;
			}

			internal override void OnPrepare()
			{
				// Base preparation runs first, then the conflict selection is refreshed on top of
				// it.
				base.OnPrepare();
				view.UpdateConflictSelection();
			}

			internal override void OnExit()
			{
				base.OnExit();
				view.hoverText = null;
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.HandleMouseDown2(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.HandleConflictMouseMove(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.HandleConflictMouseUp(a);
			}

			public override bool OnClick(MouseButtonEventArgs a)
			{
				// Always returns true, so a select click in this mode counts as handled whatever
				// OnMapMouseSelect does.
				view.OnMapMouseSelect(a);
				return true;
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.HandleConflictKeyDown(a);
			}

			public override bool UpdateInfo()
			{
				return view.UpdateConflictStatus();
			}
		}

		private sealed class PriorityRuleLoader
		{
			public RouteEditorControl Owner;

			public NetworkEditor.TravelTimeData Request;

			public NetworkEditor Converter;

			/// <summary>
			/// Same finally-then-report pattern as the section loader, but it clears travelTimeTask
			/// and converts TravelTimeData.
			/// </summary>
			internal void LoadPriorityRule()
			{
				NetworkEditor.TravelTimeData val;
				try
				{
					val = Owner.GetTimeCombiner()(Request, null);
				}
				finally
				{
					Owner.travelTimeTask = null;
					Owner.RefreshView();
				}
				if (val == null)
				{
					Owner.RaiseMessage(RuntimeGuard.Lookup(1924201253));
				}
				else
				{
					Owner.ShowRouteResult(Converter.Apply(val));
				}
			}
		}

		private sealed class MouseMoveContext
		{
			public RouteEditorControl Owner;

			public Point Point;

			/// <summary>
			/// Used as a per-vertex mapper: only the entry whose index equals draggedVertexIndex is
			/// replaced. For example, with draggedVertexIndex 2, indexes 0, 1 and 3 pass through
			/// and index 2 becomes Point.
			/// </summary>
			internal Point AdjustPoint(Point a, int b)
			{
				return ((b != Owner.draggedVertexIndex) ? a : Point);
			}
		}

		private sealed class DetectorLayer : ModeStateBase
		{
			public DetectorLayer(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			public override void Reset()
			{
				view.signalId = 0L;
			}

			internal override void OnStart()
			{
				// Cancels any open edit before ending the editor drag, so the mode starts with
				// neither active.
				view.CancelEditing();
				view.EndEditorDrag();
			}

			internal override void OnExit()
			{
				base.OnExit();
				view.statusText2 = null;
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.HandleEditorMouseDown(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.HandleEditorMouseMove(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.HandleEditorMouseUp(a);
			}

			public override bool OnClick(MouseButtonEventArgs a)
			{
				view.HandleMouseDown3(a);
				return true;
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.HandleEditorKeyDown(a);
			}

			public override bool UpdateInfo()
			{
				return view.RefreshInfoPanel2();
			}
		}

		private sealed class ConnectionValidator
		{
			public ItemMarker Marker;

			public RouteEditorControl Owner;

			public SignalTargetKind Connection;

			/// <summary>
			/// maxFactory runs inside try, and the finally block resets edit state and refreshes
			/// whether it returns or throws. On a null result the message is built from two
			/// looked-up strings around the kind name; otherwise the feature is selected for that
			/// kind.
			/// </summary>
			internal void ApplyMarker()
			{
				ValidationResult val;
				try
				{
					val = Marker.maxFactory();
				}
				finally
				{
					Owner.ResetEditState();
					Owner.RefreshView();
				}
				if (val == null)
				{
					Owner.RaiseMessage(string.Concat(RuntimeGuard.Lookup(1924652419), RouteEditorControl.GetKindName(Connection), RuntimeGuard.Lookup(1924201041)));
				}
				else
				{
					Owner.SelectFeature(Connection, val);
				}
			}
		}

		private sealed class CollapseContext
		{
			public object Target;

			public Func<OptionViewModel, bool> Predicate;

			/// <summary>
			/// Target is typed object, so != is a reference comparison: only the very instance
			/// stored in Target is excluded.
			/// </summary>
			internal bool IsNotTarget(OptionViewModel a)
			{
				return a != Target;
			}
		}

		private sealed class SectionsOrObstaclesMode : ModeStateBase
		{
			/// <summary>
			/// Read from the import request's profile on every access, so it is never cached.
			/// </summary>
			public SelectableKind Kind => Mode.Profile;

			public SectionsOrObstaclesMode(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			/// <summary>
			/// Returning true marks this one class as serving several kinds; Kind chooses which
			/// selection field it touches.
			/// </summary>
			internal override bool IsExclusive()
			{
				return true;
			}

			public override void Reset()
			{
				// Clears only the id for the current kind. Any kind other than Sections or
				// Obstacles falls through to selectedItemId.
				if (Kind == SelectableKind.Sections)
				{
					view.selectedSectionId = 0L;
				}
				else if (Kind == SelectableKind.Obstacles)
				{
					view.selectedObstacleId = 0L;
				}
				else
				{
					view.selectedItemId = 0L;
				}
			}

			internal override void OnStart()
			{
				view.ClearVertices();
				view.CancelDrag();
				view.EndVertexEdit();
			}

			internal override void OnExit()
			{
				// Pending vertices are committed before base teardown runs and before the status
				// text is cleared.
				view.CommitVertices();
				base.OnExit();
				view.sectionStatusText = null;
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.OnMapMouseDown(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.OnMapMouseMove(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.OnMapMouseUp(a);
			}

			public override bool OnClick(MouseButtonEventArgs a)
			{
				// The return value of OnPrimaryButtonDown is ignored; the click is always reported
				// as handled.
				view.OnPrimaryButtonDown(a);
				return true;
			}

			public override bool OnRightButton(MouseButtonEventArgs a)
			{
				// A right click ends the drag gesture through FinishDragGesture.
				return view.FinishDragGesture(a);
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.OnKeyDown(a);
			}

			public override bool UpdateInfo()
			{
				return view.UpdateInfoPanel2();
			}
		}

		private sealed class ConnectionCheckRunner
		{
			public RouteEditorControl Owner;

			public NetworkEditor.TravelRouteData Request;

			public VehicleRoute Route;

			public NetworkEditor Editor;

			public long Id;

			/// <summary>
			/// Unlike RunTravelTimeQuery, this passes the existing Route to the resolver and has no
			/// finally block. A null result does nothing at all; a valid result selects the bus
			/// line by number and shows the message with a suffix; an invalid non-warning result
			/// shows the bare message; a warning shows nothing.
			/// </summary>
			internal void CheckConnection()
			{
				NetworkEditor.TravelRouteData val = Owner.GetBusLineResolver()(Request, Route);
				if (val != null)
				{
					ValidationResult obj = Editor.Apply(Id, val);
					if (obj.IsValid())
					{
						Owner.SelectBusLine(val.id);
						Owner.RaiseMessage(string.Concat(obj.GetMessage(), RuntimeGuard.Lookup(1924430770)));
					}
					else if (!obj.IsWarning())
					{
						Owner.RaiseMessage(obj.GetMessage());
					}
				}
			}
		}

		/// <summary>
		/// Waits Delay, then awaits Action. State 0 means it is suspended on the delay, 1 means
		/// suspended on Action's task, -1 means running, and -2 means finished.
		/// </summary>
		private sealed class DelayedTaskStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public Func<Task> Action;

			public TimeSpan Delay;

			private Exception error;

			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				try
				{
					try
					{
						TaskAwaiter awaiter;
						if (num != 1)
						{
							// Any state other than 0 or 1 is the first entry, which starts the
							// delay.
							if (num != 0)
							{
								// If the delay has already completed, control falls straight
								// through to run Action without suspending.
								awaiter = Task.Delay(Delay).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									State = (num = 0);
									pendingAwaiter = awaiter;
									DelayedTaskStateMachine stateMachine = this;
									// Registers this machine to resume when the delay finishes,
									// re-entering MoveNext with State 0.
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter = pendingAwaiter;
								// The stored awaiter is moved into a local and the field reset
								// before continuing.
								pendingAwaiter = default(TaskAwaiter);
								State = (num = -1);
							}
							awaiter.GetResult();
							// Action is invoked only after the delay's GetResult succeeds. If
							// Action returns null, GetAwaiter throws and the inner catch handles
							// it like any other failure.
							awaiter = Action().GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								State = (num = 1);
								pendingAwaiter = awaiter;
								DelayedTaskStateMachine stateMachine = this;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
								return;
							}
						}
						else
						{
							awaiter = pendingAwaiter;
							pendingAwaiter = default(TaskAwaiter);
							State = (num = -1);
						}
						awaiter.GetResult();
					}
					catch (Exception ex)
					{
						// The failure is stored and logged as a warning only. Because it is caught
						// here, execution reaches SetResult, so awaiting callers see success.
						error = ex;
						AppUtilities.Log.Warn(error, RuntimeGuard.Lookup(1924201322));
					}
				}
				catch (Exception ex2)
				{
					// Reached only if the inner catch block itself throws, for example while
					// logging.
					State = -2;
					Builder.SetException(ex2);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine a)
			{
			}
		}

		/// <summary>
		/// Working data for the selected conflict area: the two roads and, for each, a list of
		/// (int, start, end) tuples read by CurveOffsetBuilder. Bounds starts as Rect.Empty until a
		/// real extent is set.
		/// </summary>
		private sealed class ConflictAreaState
		{
			public LinkModel LeftRoad;

			public LinkModel RightRoad;

			public List<Tuple<int, double, double>> LeftOffsets = new List<Tuple<int, double, double>>();

			public List<Tuple<int, double, double>> RightOffsets = new List<Tuple<int, double, double>>();

			public Rect Bounds = Rect.Empty;
		}

		private sealed class TravelTimeCheckRunner
		{
			public RouteEditorControl Owner;

			public NetworkEditor.TravelTimeData Request;

			public TravelTimeMeasurement Measurement;

			public NetworkEditor Editor;

			public long Id;

			internal void CheckTravelTime()
			{
				NetworkEditor.TravelTimeData val = Owner.GetTimeCombiner()(Request, Measurement);
				if (val != null)
				{
					ValidationResult obj = Editor.Apply(Id, val);
					if (obj.IsValid())
					{
						Owner.SetTravelTimeId(val.id);
						Owner.RaiseMessage(string.Concat(obj.GetMessage(), RuntimeGuard.Lookup(1924430770)));
					}
					else if (!obj.IsWarning())
					{
						Owner.RaiseMessage(obj.GetMessage());
					}
				}
			}
		}

		/// <summary>
		/// Shared by the planner holders, which read Owner and Editor from it. The mapper delegates
		/// each take a data record plus an object and return a record of the same type.
		/// </summary>
		private sealed partial class LayerFactoryContext
		{
			public RuleBase Rule;

			public VISSIMNetwork Network;

			public NetworkEditor Editor;

			public RouteEditorControl Owner;

			public Func<NetworkEditor.TimeIntervalData, object, NetworkEditor.TimeIntervalData> TimeIntervalMapper;

			public Func<NetworkEditor.SignalHeadSettings, object, NetworkEditor.SignalHeadSettings> SignalHeadSettingsMapper;

			public Func<NetworkEditor.ConnectorData, object, NetworkEditor.ConnectorData> ConnectorMapper;

			public Func<NetworkEditor.TravelTimeSample, object, NetworkEditor.TravelTimeSample> TravelTimeSampleMapper;

			public Func<NetworkEditor.VehicleAttributeData, object, NetworkEditor.VehicleAttributeData> VehicleAttributeMapper;

			public Func<NetworkEditor.SignalHeadData, object, NetworkEditor.SignalHeadData> SignalHeadMapper;

			public Func<NetworkEditor.LinkData, object, NetworkEditor.LinkData> LinkMapper;

			public Func<NetworkEditor.ParkingLotData, object, NetworkEditor.ParkingLotData> ParkingLotMapper;

			public Func<NetworkEditor.DetectorData, object, NetworkEditor.DetectorData> DetectorMapper;
		}

		private sealed class DragContext
		{
			public Vector Offset;

			/// <summary>
			/// Adds the stored vector to the point. For example, (5,5) with Offset (2,-1) gives
			/// (7,4).
			/// </summary>
			internal Point Translate(Point a)
			{
				return a + Offset;
			}
		}

		private sealed class SelectionRequest
		{
			public Func<Tuple<ValidationResult, long>> Source;

			public RouteEditorControl Owner;

			public SignalTargetKind Kind;

			/// <summary>
			/// A null tuple is ignored. Otherwise Item1 decides the outcome and, when valid, Item2
			/// is the id made active for Kind.
			/// </summary>
			internal void LoadVehicleTime()
			{
				Tuple<ValidationResult, long> val = Source();
				if (val != null)
				{
					if (val.Item1.IsValid())
					{
						Owner.SetActiveObject(Kind, val.Item2);
						Owner.RaiseMessage(string.Concat(val.Item1.GetMessage(), RuntimeGuard.Lookup(1924430770)));
					}
					else if (!val.Item1.IsWarning())
					{
						Owner.RaiseMessage(val.Item1.GetMessage());
					}
				}
			}
		}

		private sealed class ClickContext
		{
			public object Target;

			internal bool Matches(LayerMenuState a)
			{
				// Target is typed object, so this compares LayerToggle by reference.
				return a.LayerToggle == Target;
			}
		}

		private sealed class MeasurementMode : ModeStateBase
		{
			public MeasurementMode(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			public override void Reset()
			{
				view.conflictMarkerId = 0L;
				// -1 is paired with id 0 so that no marker index stays selected after a reset.
				view.conflictMarkerIndex = -1;
			}

			internal override void OnStart()
			{
				view.ClearSelection();
				view.CancelDrag2();
			}

			internal override void OnExit()
			{
				base.OnExit();
				view.measurementStatusText = null;
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.BeginDragConflict(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.OnMouseMoveEdit(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.EndDragConflict(a);
			}

			public override bool OnClick(MouseButtonEventArgs a)
			{
				view.OnMouseLeftSelect(a);
				return true;
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.OnKeyDownEdit(a);
			}

			public override bool UpdateInfo()
			{
				return view.UpdateStatusPanel();
			}
		}

		private sealed class PointLookup
		{
			public Point Point;

			internal bool ContainsPoint(Tuple<long, List<Point>, string> a)
			{
				// Fewer than three points cannot enclose an area, so entries with 0, 1 or 2 points
				// are rejected before the polygon test runs.
				if (a.Item2.Count >= 3)
				{
					return RoadGeometry.IsPointInPolygon(Point, a.Item2);
				}
				return false;
			}
		}

		private sealed class LinkMatcher
		{
			public SegmentPoint Target;

			internal bool IsOther(SegmentPoint a)
			{
				// True for every item except the one equal to Target.
				return a != Target;
			}
		}

		private sealed class AnalysisMode : ModeStateBase
		{
			public AnalysisMode(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			public override void Reset()
			{
				view.analysisId = 0L;
			}

			/// <summary>
			/// Hover selection is cleared both when the mode is prepared and when it exits, so it
			/// never carries across mode changes.
			/// </summary>
			internal override void OnPrepare()
			{
				base.OnPrepare();
				view.ClearHoverSelection();
			}

			internal override void OnStart()
			{
				view.EndInputDrag();
			}

			internal override void OnExit()
			{
				base.OnExit();
				view.ClearHoverSelection();
			}

			public override bool OnMouseDown(MouseButtonEventArgs a)
			{
				return view.HandleInputMouseDown(a);
			}

			public override bool OnMouseMove(MouseEventArgs a)
			{
				return view.HandleInputMouseMove(a);
			}

			public override bool OnMouseUpButton(MouseButtonEventArgs a)
			{
				return view.HandleInputMouseUp(a);
			}

			public override bool OnClick(MouseButtonEventArgs a)
			{
				// The click position is measured relative to hitTester, so SelectAt works in that
				// element's coordinates.
				view.SelectAt(a.GetPosition(view.hitTester));
				return true;
			}

			public override bool OnKeyDown(KeyEventArgs a)
			{
				return view.HandleInputKeyDown(a);
			}

			public override bool UpdateInfo()
			{
				return view.ShowInputDetails();
			}

			public override bool UpdateDetails()
			{
				return view.ShowRoadDetails();
			}
		}

		private sealed class KeyNumberMatcher
		{
			public long Number;

			internal bool Matches(VehicleInput a)
			{
				// Matches on the number of the input's key.
				return a.Key.Number == Number;
			}
		}

		private sealed class RoadOffsetInfo
		{
			public LinkModel Road;

			public double Offset;

			public LayerFactoryContext Context;
		}

		private sealed class ConflictCommand
		{
			public RouteEditorControl Owner;

			public NetworkEditor.PriorityRuleData Request;

			public NetworkEditor Converter;

			/// <summary>
			/// Same pattern again, clearing priorityRuleTask and passing PriorityRuleData to
			/// ShowResult.
			/// </summary>
			internal void LoadPriorityRule()
			{
				NetworkEditor.PriorityRuleData val;
				try
				{
					val = Owner.GetRuleResolver()(Request, null);
				}
				finally
				{
					Owner.priorityRuleTask = null;
					Owner.RefreshView();
				}
				if (val == null)
				{
					Owner.RaiseMessage(RuntimeGuard.Lookup(1924201359));
				}
				else
				{
					Owner.ShowResult(Converter.Apply(val));
				}
			}
		}

		private sealed class GroupState
		{
			public LayerMenuState Owner;

			internal bool Matches(ComponentBinder a)
			{
				// A binder belongs to this group when its radio button appears in the group's
				// LayerOptions.
				return Owner.LayerOptions.Contains(a.GetRadioButton());
			}
		}

		private sealed class CurveOffsetBuilder
		{
			public ConflictAreaState Cache;

			internal Tuple<PolylinePosition, int, double> BuildLeftCurve(Tuple<int, double, double> a)
			{
				// Item2 is the start distance on the road, Item1 is passed through, and the length
				// is end minus start. For example, (1, 10.0, 25.5) gives a position 10.0 along
				// LeftRoad, 1 and length 15.5.
				return Tuple.Create(new PolylinePosition(Cache.LeftRoad, a.Item2, 0d), a.Item1, a.Item3 - a.Item2);
			}

			internal Tuple<PolylinePosition, int, double> BuildRightCurve(Tuple<int, double, double> a)
			{
				// Mirrors BuildLeftCurve for RightRoad.
				return Tuple.Create(new PolylinePosition(Cache.RightRoad, a.Item2, 0d), a.Item1, a.Item3 - a.Item2);
			}
		}

		private sealed partial class DefaultMode : ComponentBinder
		{
			public DefaultMode(RouteEditorControl a, ImportRequest b, RadioButton d)
				: base(a, b, d)
			{
			}

			public override void Activate()
			{
				// Activating this mode switches the editor to routing alignment; deactivating it
				// leaves routing mode.
				view.SetEditorMode(AlignmentMode.Routings);
			}

			public override void Deactivate()
			{
				view.ExitRoutingMode();
			}

			public override void Reset()
			{
				view.decisionId = 0L;
				view.routeId = 0L;
				// Both ids are reset and both collections are emptied in place, not replaced.
				view.routeNodes.Clear();
				view.routeCache.Clear();
			}

		}

		private sealed class IdMatcher
		{
			public Tuple<long, int, Point> Target;

			internal bool MatchesId(Tuple<long, List<Point>, string> a)
			{
				// Matches on id alone; the point list and text of the entry are ignored.
				return a.Item1 == Target.Item1;
			}
		}

		private sealed class NetworkRoadSetup
		{
			public LaneRecord Road;

			public long Id;

			public LayerFactoryContext Context;

			internal NetworkEditor.LinkData ApplyLinkFilter(NetworkEditor.LinkData a)
			{
				// Uses the owner's queue counter mapper with Road before PlanLink applies the
				// result under Id.
				return Context.Owner.GetQueueCounterMapper()(a, Road);
			}

			internal ValidationResult PlanLink(NetworkEditor.LinkData a)
			{
				return Context.Editor.Apply(Id, a);
			}
		}

		private sealed class NearestRouteFinder
		{
			public RouteEditorControl Owner;

			public Point Point;

			public double Radius;

			internal bool IsNearRoad(SegmentPoint a)
			{
				// A segment whose road cannot be found is never treated as near.
				LinkModel road = Owner.GetNetwork2().GetRoad(a.GetSegmentId());
				bool result;
				if (road != null)
				{
					Vector val = PolylinePosition.PointAtDistance(road, a.Distance) - Point;
					// Straight-line distance from the point on the road to the click, inclusive.
					// For example, with Radius 5, an offset of (3,4) has length 5 and counts as
					// near.
					result = val.Length <= Radius;
				}
				else
				{
					result = false;
				}
				return result;
			}
		}

		private sealed class LoadStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public RouteEditorControl Owner;

			private string Query;

			private string ValidationError;

			private ReportSection result;

			private ReportSection awaitedResult;

			private TaskAwaiter<ReportSection> pendingAwaiter;

			/// <summary>
			/// Runs the place search. A search already in progress makes a new call a no-op, and a
			/// validation error is shown without locking any controls.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				try
				{
					bool proceed = true;
					if (num != 0)
					{
						if (Owner.isSearching)
						{
							proceed = false;
						}
						else
						{
							Query = Owner.searchBox.Text.Trim();
							ValidationError = GeoLookup.ValidateQuery(Query);
							if (ValidationError != null)
							{
								Owner.ShowSearchError(ValidationError);
								proceed = false;
							}
							else
							{
								// Before the lookup starts, the simulation is stopped, the box and
								// button are disabled and relabelled, and old results are hidden
								// and removed.
								Owner.StopSimulation();
								Owner.isSearching = true;
								Owner.searchBox.IsEnabled = false;
								Owner.searchButton.IsEnabled = false;
								Owner.searchButton.Content = RuntimeGuard.Lookup(1924530588);
								Owner.resultMessage.Visibility = Visibility.Collapsed;
								Owner.resultsScroller.Visibility = Visibility.Collapsed;
								Owner.resultsPanel.Children.Clear();
							}
						}
					}
					if (proceed)
					{
						try
						{
							TaskAwaiter<ReportSection> awaiter;
							if (num != 0)
							{
								awaiter = GeoLookup.LookupAsync(Query).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									// Suspends with State 0 until the lookup completes.
									State = (num = 0);
									pendingAwaiter = awaiter;
									LoadStateMachine stateMachine = this;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter = pendingAwaiter;
								pendingAwaiter = default(TaskAwaiter<ReportSection>);
								State = (num = -1);
							}
							awaitedResult = awaiter.GetResult();
							result = awaitedResult;
							awaitedResult = null;
							// A non-null title is shown as an error. Exactly one item jumps
							// straight to it, and any other count, including zero, is handed to
							// SetItems as a list.
							if (result.GetTitle() != null)
							{
								Owner.ShowSearchError(result.GetTitle());
							}
							else if (result.GetItems().Count == 1)
							{
								Owner.NavigateToResult(result.GetItems()[0]);
							}
							else
							{
								Owner.SetItems(result.GetItems());
							}
							result = null;
						}
						finally
						{
							// While suspended at the await, num is 0, so the controls stay locked;
							// they are restored only when the search finishes or throws.
							if (num < 0)
							{
								Owner.isSearching = false;
								Owner.searchBox.IsEnabled = true;
								Owner.searchButton.IsEnabled = true;
								Owner.searchButton.Content = RuntimeGuard.Lookup(1924201661);
							}
						}
					}
				}
				catch (Exception exception)
				{
					State = -2;
					// Query and ValidationError are cleared on both the failure and success paths,
					// so the machine holds neither once it is done.
					Query = null;
					ValidationError = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Query = null;
				ValidationError = null;
				Builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine a)
			{
			}
		}

		private sealed class LayerItemMatcher
		{
			public string Text;

			internal bool MatchesText(MapLayerItem a)
			{
				// String == is an ordinal, case-sensitive comparison.
				return a.Text == Text;
			}
		}
	}
}
