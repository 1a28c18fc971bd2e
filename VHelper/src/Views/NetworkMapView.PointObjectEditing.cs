/*
 * Drives hover feedback over network links, the view-mode details and status panels, and an
 * editing mode for point objects placed on links, such as stop signs, signal heads, detectors and
 * bus stops. BeginEditKind shuts down every other map mode before making a kind active, and
 * CancelEditKind leaves it again. The mouse handlers then hit-test the active kind's objects,
 * select one, track a drag past a 5-pixel threshold, and on release either move the object to the
 * link under the pointer or remove it when it is dropped off every link. Per-kind behaviour is
 * reached through a KindDescriptor rebuilt on each call. Selection is held in activeLinkId and
 * activeConnectionId and reported through a compare-exchange event list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Views
{
	public sealed partial class NetworkMapView : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Finds the link under the pointer and records only which link it is: the stored
		/// HoverLocation has both offsets set to zero, so its distance along the link is not kept.
		/// The cursor and hoverText fall into three cases: no link, a link that is not a
		/// LinkGeometry, and a LinkGeometry.
		/// </summary>
		private void UpdateLinkHover(Point point)
		{
			LinkLocation location = FindLinkConnector(point, false);
			routeState.IsHoverEmpty = location.IsEmpty();
			routeState.IsHoverLink = !location.IsEmpty() && location.GetLink() is LinkGeometry;
			routeState.HoverLocation = location.IsEmpty() ? default(LinkLocation) : new LinkLocation(location.GetLink(), 0.0, 0.0);
			if (location.IsEmpty())
			{
				MapView.Cursor = Cursors.Arrow;
				hoverText = ResourceStrings.Get(752037229) + focusedDecisionId.ToString() + ResourceStrings.Get(752237291);
			}
			else if (!routeState.IsHoverLink)
			{
				MapView.Cursor = GetDefaultCursor();
				hoverText = ResourceStrings.Get(752124032);
			}
			else
			{
				MapView.Cursor = Cursors.SizeAll;
				hoverText = ResourceStrings.Get(752038580) + focusedDecisionId.ToString() + ResourceStrings.Get(752038545) + DescribeConnectorId(location.GetLink(), 0L) + ResourceStrings.Get(752237291);
			}
			RefreshOverlay();
		}

		/// <summary>
		/// Puts the hover state into the same shape UpdateLinkHover gives for an empty location. It
		/// leaves the cursor alone and does not redraw, so the caller must refresh the overlay
		/// itself.
		/// </summary>
		private void ClearLinkHover()
		{
			routeState.HoverLocation = default(LinkLocation);
			routeState.IsHoverLink = false;
			routeState.IsHoverEmpty = true;
			hoverText = null;
		}

		/// <summary>
		/// The connector is looked up only in view mode with a non-zero focused decision. Otherwise
		/// it is null. The vehicle input found by the lookup is discarded here.
		/// </summary>
		private void RefreshInputConnector()
		{
			VehicleInput input;
			routeState.InputConnector = IsViewMode() && focusedDecisionId != 0L ? FindVehicleInputLink(focusedDecisionId, out input) : null;
		}

		/// <summary>
		/// Returns false outside view mode so the caller can use another panel. Returns true both
		/// when it hides the panel (no hovered link or no route network) and when it fills the
		/// panel.
		/// </summary>
		private bool UpdateLinkDetails()
		{
			if (!IsViewMode())
			{
				return false;
			}
			LinkLocation location = routeState.HoverLocation;
			if (location.IsEmpty() || GetRouteNetwork() == null)
			{
				DetailsPanel.Visibility = System.Windows.Visibility.Collapsed;
				return true;
			}
			// Picks one of three headers: not panning, panning over a LinkGeometry (which adds the
			// focused decision id), and panning over any other link.
			DetailsConflictText.Text = isPanning ? (routeState.IsHoverLink ? ResourceStrings.Get(752124282) + focusedDecisionId.ToString() : ResourceStrings.Get(752038625)) : ResourceStrings.Get(752038537);
			typeText.Text = location.GetLink() is VISSIMConnector ? ResourceStrings.Get(752036425) : ResourceStrings.Get(752036442);
			// When the name is not blank, the id and the name are joined with a resource
			// separator. Otherwise the id is shown alone, formatted for the current culture.
			idText.Text = !string.IsNullOrWhiteSpace(location.GetLink().Name) ? location.GetLink().ID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.Get(752235934) + location.GetLink().Name : location.GetLink().ID.ToString(CultureInfo.CurrentCulture);
			DetailsLabelText.Text = ResourceStrings.Get(752269748);
			distanceText.Text = ResourceStrings.Get(752271766);
			DetailsNoteText.Visibility = System.Windows.Visibility.Visible;
			DetailsDistanceText.Visibility = System.Windows.Visibility.Visible;
			DetailsNoteText.Text = ResourceStrings.Get(752038605);
			// Despite the distance field's name, this shows the hovered link's lane count.
			DetailsDistanceText.Text = location.GetLink().NumofLanes.ToString(CultureInfo.CurrentCulture);
			DetailsPanel.Visibility = System.Windows.Visibility.Visible;
			// Positioned only after the panel is made visible.
			PositionInfoPanel();
			return true;
		}

		/// <summary>
		/// Returns false outside view mode. Otherwise the info border is always shown, and its text
		/// depends on whether a vehicle input exists for the focused decision.
		/// </summary>
		private bool UpdateInputStatus()
		{
			if (!IsViewMode())
			{
				return false;
			}
			infoBorder.Visibility = System.Windows.Visibility.Visible;
			VehicleInput input;
			VISSIMLinkConnector link = FindVehicleInputLink(focusedDecisionId, out input);
			// The title uses the resolved link's ID when the link was found and falls back to the
			// input's own LinkID when it was not.
			StatusTitle.Text = ((input == null) ? ResourceStrings.Get(752038430) : string.Format(CultureInfo.CurrentCulture, ResourceStrings.Get(752038450), focusedDecisionId, link?.ID ?? input.LinkID));
			// A pending hover message takes precedence over the default detail text.
			DetailText.Text = hoverText ?? ((input == null) ? ResourceStrings.Get(752038670) : ResourceStrings.Get(752038411));
			return true;
		}

		internal EditKind GetEditKind()
		{
			return activeKind;
		}

		private void SetEditKind(EditKind kind)
		{
			activeKind = kind;
		}

		internal bool HasEditKind()
		{
			return GetEditKind() != EditKind.None;
		}

		/// <summary>
		/// Reports the selected object's kind only while a non-zero id is selected. activeLinkId
		/// keeps its last kind even after the id is cleared.
		/// </summary>
		internal EditKind GetSelectedObject()
		{
			return (activeConnectionId == 0L) ? EditKind.None : activeLinkId;
		}

		internal long GetSelectedId()
		{
			return activeConnectionId;
		}

		/// <summary>
		/// Adds the handler without a lock. It combines the delegate list it last read, then swaps
		/// the result in only if the field still holds that list, and retries when another thread
		/// changed it in between.
		/// </summary>
		internal void AddSelectionChanged(EventHandler handler)
		{
			EventHandler eventHandler = selectionChanged3;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged3, value, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same compare-exchange loop as the add method. Removing a handler that is not subscribed
		/// leaves the list unchanged, so the loop ends after one pass.
		/// </summary>
		internal void RemoveSelectionChanged(EventHandler handler)
		{
			EventHandler eventHandler = selectionChanged3;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged3, value, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Subscribes to editCompleted with the same lock-free retry loop. BeginEditKind raises
		/// this event whenever a new edit kind becomes active.
		/// </summary>
		internal void AddEditCommitted(EventHandler handler)
		{
			EventHandler eventHandler = editCompleted;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref editCompleted, value, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		internal void RemoveEditCommitted(EventHandler handler)
		{
			EventHandler eventHandler = editCompleted;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref editCompleted, value, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Each Get/Set pair from here on only returns or replaces one stored resolver delegate,
		/// and null is accepted as a value.
		/// </summary>
		internal Func<NetworkEditor.TimeIntervalData, VHelper.VISSIMStopSign, NetworkEditor.TimeIntervalData> GetStopSignMapper()
		{
			return stopSignResolver;
		}

		internal void SetStopSignMapper(Func<NetworkEditor.TimeIntervalData, VHelper.VISSIMStopSign, NetworkEditor.TimeIntervalData> mapper)
		{
			stopSignResolver = mapper;
		}

		internal Func<NetworkEditor.SignalHeadSettings, VHelper.VISSIMSignalHead, NetworkEditor.SignalHeadSettings> GetSignalHeadMapper()
		{
			return signalHeadResolver;
		}

		internal void SetSignalHeadMapper(Func<NetworkEditor.SignalHeadSettings, VHelper.VISSIMSignalHead, NetworkEditor.SignalHeadSettings> mapper)
		{
			signalHeadResolver = mapper;
		}

		internal Func<NetworkEditor.TravelTimeSample, ReducedSpeedArea2, NetworkEditor.TravelTimeSample> GetRsaMapper()
		{
			return rsaResolver;
		}

		internal void SetRsaMapper(Func<NetworkEditor.TravelTimeSample, ReducedSpeedArea2, NetworkEditor.TravelTimeSample> mapper)
		{
			rsaResolver = mapper;
		}

		internal Func<NetworkEditor.ConnectorData, DesiredSpeedDecision, NetworkEditor.ConnectorData> GetDesiredSpeedMapper()
		{
			return desiredSpeedResolver;
		}

		internal void SetDesiredSpeedMapper(Func<NetworkEditor.ConnectorData, DesiredSpeedDecision, NetworkEditor.ConnectorData> mapper)
		{
			desiredSpeedResolver = mapper;
		}

		internal Func<NetworkEditor.VehicleAttributeData, VHelper.VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> GetVehicleAttributeMapper()
		{
			return vehicleAttributeResolver;
		}

		internal void SetVehicleAttributeMapper(Func<NetworkEditor.VehicleAttributeData, VHelper.VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> mapper)
		{
			vehicleAttributeResolver = mapper;
		}

		internal Func<NetworkEditor.SignalHeadData, PavementMarking, NetworkEditor.SignalHeadData> GetPavementMarkingMapper()
		{
			return pavementMarkingResolver;
		}

		internal void SetPavementMarkingMapper(Func<NetworkEditor.SignalHeadData, PavementMarking, NetworkEditor.SignalHeadData> mapper)
		{
			pavementMarkingResolver = mapper;
		}

		internal Func<NetworkEditor.LinkData, BusStop, NetworkEditor.LinkData> GetBusStopMapper()
		{
			return busStopResolver;
		}

		internal void SetBusStopMapper(Func<NetworkEditor.LinkData, BusStop, NetworkEditor.LinkData> mapper)
		{
			busStopResolver = mapper;
		}

		internal Func<NetworkEditor.ParkingLotData, VHelper.VISSIMParkingLot, NetworkEditor.ParkingLotData> GetParkingLotMapper()
		{
			return parkingLotResolver;
		}

		internal void SetParkingLotMapper(Func<NetworkEditor.ParkingLotData, VHelper.VISSIMParkingLot, NetworkEditor.ParkingLotData> mapper)
		{
			parkingLotResolver = mapper;
		}

		internal Func<NetworkEditor.DetectorData, DetectorItem, NetworkEditor.DetectorData> GetDetectorMapper()
		{
			return detectorResolver;
		}

		internal void SetDetectorMapper(Func<NetworkEditor.DetectorData, DetectorItem, NetworkEditor.DetectorData> mapper)
		{
			detectorResolver = mapper;
		}

		/// <summary>
		/// Does nothing for None, for the kind already active, or when no route network is loaded.
		/// Otherwise it ends every other interaction mode in turn, including any current point
		/// edit, so that only one tool holds the mouse at a time.
		/// </summary>
		internal void BeginEditKind(EditKind kind)
		{
			if (kind == EditKind.None || GetEditKind() == kind || GetRouteNetwork() == null)
			{
				return;
			}
			CancelEditKind();
			ExitEditMode();
			DeactivateLinkMode();
			StopPriorityEditing();
			StopEditing2();
			DeactivateBusMode();
			EndEditMode();
			StopEditing();
			StopViewMode();
			HideSelectionOverlay();
			DistanceMeasurementToolDeactivate();
			GetListGuard().CancelDrawing();
			SetEditKind(kind);
			// When the stored selection belongs to another kind, its id is cleared. SetSelection
			// with id 0 keeps the stored kind and only zeroes the id, so a selection from the old
			// kind cannot count as a selection in the new one.
			if (activeLinkId != kind)
			{
				SetSelection(kind, 0L);
			}
			OverlayLayer.SetEditing(true);
			ClearHighlights(null);
			ClearHoverInfo();
			RefreshOverlay();
			RefreshToolChecks();
			// Subscribers are notified only after the kind, selection and overlay have been
			// updated.
			editCompleted?.Invoke(this, EventArgs.Empty);
			// Takes keyboard focus so that HandleKeyDown receives Escape and Delete.
			Focus();
		}

		/// <summary>
		/// Ends any drag in progress before the kind is cleared, because the drag handlers stop
		/// working once HasEditKind is false. The current selection is kept.
		/// </summary>
		internal void CancelEditKind()
		{
			if (!HasEditKind())
			{
				return;
			}
			StopObjectDragging();
			EndDrag2();
			SetEditKind(EditKind.None);
			OverlayLayer.SetEditing(false);
			// A null cursor lets WPF fall back to the inherited cursor instead of forcing an
			// arrow.
			MapView.Cursor = null;
			ClearHoverInfo();
			RefreshOverlay();
			RefreshToolChecks();
		}

		/// <summary>
		/// Returns null when there is no network, when the id is 0, when the kind is not listed, or
		/// when the id is not found. Signal heads are found with a linear scan; the other kinds use
		/// dictionary lookups.
		/// </summary>
		internal object FindSelectableObject(EditKind kind, long id)
		{
			object obj;
			if (CurrentNetwork() == null || id == 0)
			{
				obj = null;
			}
			else
			{
				switch (kind)
				{
					case EditKind.StopSign:
						{
							CurrentNetwork().StopSigns.TryGetValue(id, out var value);
							obj = value;
							break;
						}
					case EditKind.SignalHead:
						obj = CurrentNetwork().AllSignalHeads.FirstOrDefault((VHelper.VISSIMSignalHead h) => h.ID == id);
						break;
					case EditKind.DesiredSpeed:
						{
							CurrentNetwork().DesiredSpeedDecisions.TryGetValue(id, out var value2);
							obj = value2;
							break;
						}
					case EditKind.ReducedSpeedArea:
						{
							CurrentNetwork().RSAs.TryGetValue(id, out var value3);
							obj = value3;
							break;
						}
					case EditKind.Detector:
						{
							CurrentNetwork().Detectors.TryGetValue(id, out var value5);
							obj = value5;
							break;
						}
					case EditKind.QueueCounter:
						{
							CurrentNetwork().QueueCounters.TryGetValue(id, out var value6);
							obj = value6;
							break;
						}
					case EditKind.DataCollectionPoint:
						{
							CurrentNetwork().DCPsDictionary.TryGetValue(id, out var value10);
							obj = value10;
							break;
						}
					case EditKind.ParkingLot:
						{
							CurrentNetwork().ParkingLots.TryGetValue(id, out var value11);
							obj = value11;
							break;
						}
					case EditKind.BusStop:
						{
							CurrentNetwork().BusStopDictionary.TryGetValue(id, out var value12);
							obj = value12;
							break;
						}
					case EditKind.VehicleAttribute:
						{
							CurrentNetwork().VehicleAttributeDecisions.TryGetValue(id, out var value13);
							obj = value13;
							break;
						}
					case EditKind.PavementMarking:
						{
							// Pavement markings are keyed by int. An id above int.MaxValue returns
							// null instead of being narrowed by the cast and matching some other
							// key.
							obj = ((id <= int.MaxValue && CurrentNetwork().PavementMarkings.TryGetValue((int)id, out var value14)) ? value14 : null);
							break;
						}
					default:
						{
							obj = null;
							break;
						}
				}
			}
			return obj;
		}

		/// <summary>
		/// An id of 0 means "clear": the requested kind is replaced by the stored one, so clearing
		/// never changes activeLinkId. Example: with (Detector, 5) stored, SetSelection(StopSign,
		/// 0) stores (Detector, 0). Calls that would not change anything return early, so no redraw
		/// happens and no event is raised.
		/// </summary>
		internal void SetSelection(EditKind kind, long id)
		{
			if (id == 0)
			{
				kind = activeLinkId;
			}
			if (kind == activeLinkId && id == activeConnectionId)
			{
				return;
			}
			activeLinkId = kind;
			activeConnectionId = id;
			RefreshOverlay();
			selectionChanged3?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Puts the value and both delegates into a context object so that the bundle's factories
		/// can run later with them. FallbackFactory stays null when no transform is given.
		/// </summary>
		private static ConnectorBundle CreateConnectorBundle<T>(double offsetX, double offsetY, T value, Func<T, LayerData> factory, Func<T, object, T> transform) where T : class
		{
			GenericCallContext<T> context = new GenericCallContext<T>();
			context.Factory = factory;
			context.Value = value;
			context.Transform = transform;
			return new ConnectorBundle
			{
				OffsetX = offsetX,
				OffsetY = offsetY,
				ShapeFactory = context.Create,
				FallbackFactory = ((context.Transform != null) ? new Func<LayerData>(context.CreateTransformed) : null)
			};
		}

		/// <summary>
		/// Returns a delegate bound to a projection object that holds the value and all three
		/// selectors, so none of them runs until the delegate is called.
		/// </summary>
		private static Func<Tuple<LayerData, long>> CreateProjection<T>(T value, Func<T, T> transform, Func<T, LayerData> nodeSelector, Func<T, long> keySelector) where T : class
		{
			OptionalProjection<T> projection = new OptionalProjection<T>();
			projection.Transform = transform;
			projection.Value = value;
			projection.NodeSelector = nodeSelector;
			projection.KeySelector = keySelector;
			return projection.Project;
		}

		/// <summary>
		/// Builds a new descriptor on every call, and returns null when the engine or the network
		/// is missing or the kind has no case. Items lists the kind's objects, Lookup is used by
		/// RemoveObject, and Compute is used by MoveObject with the id, link id, lane and distance.
		/// </summary>
		private KindDescriptor GetKindDescriptor(EditKind kind)
		{
			DescriptorContext context = new DescriptorContext();
			context.Owner = this;
			context.Engine = GetRouteNetwork();
			context.Network = CurrentNetwork();
			if (context.Engine == null || context.Network == null)
			{
				return null;
			}

			switch (kind)
			{
				case EditKind.StopSign:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752115788),
						Brush = DrawingStyles.OrangeLinePen.Brush,
						Items = context.StopSignItems,
						Lookup = context.StopSignRouteNode,
						Compute = context.Engine.MoveStopSign,
						Resolve = context.BuildStopSignConnector,
						Source = context.CreateStopSignLoader
					};
				case EditKind.SignalHead:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752116014),
						Brush = DrawingStyles.DarkRedPen.Brush,
						Items = context.SignalHeadItems,
						Lookup = context.SignalHeadRouteNode,
						Compute = context.Engine.MoveSignalHead,
						Resolve = context.BuildSignalHeadConnector,
						Source = context.CreateSignalHeadLoader
					};
				case EditKind.DesiredSpeed:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752115726),
						Brush = DrawingStyles.YellowLinePen.Brush,
						Items = context.SpeedDecisionItems,
						Lookup = context.SpeedDecisionRouteNode,
						Compute = context.Engine.MoveDesiredSpeedDecision,
						Resolve = context.BuildSpeedDecisionConnector,
						Source = context.CreateSpeedDecisionLoader
					};
				case EditKind.ReducedSpeedArea:
					// The kinds marked Bold here (reduced speed area, bus stop, parking lot,
					// detector) are the same four that IsAreaKind accepts.
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752116141),
						Bold = true,
						Brush = DrawingStyles.YellowNamedPen.Brush,
						Items = context.ReducedSpeedAreaItems,
						Lookup = context.ReducedSpeedAreaRouteNode,
						Compute = context.Engine.MoveReducedSpeedArea,
						Resolve = context.BuildReducedSpeedAreaConnector,
						Source = context.CreateReducedSpeedAreaLoader
					};
				case EditKind.VehicleAttribute:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752115811),
						Brush = DrawingStyles.MagentaPen.Brush,
						Items = context.VehicleAttributeItems,
						Lookup = context.VehicleAttributeRouteNode,
						Compute = context.Engine.MoveVehicleAttributeDecision,
						Resolve = context.BuildVehicleAttributeConnector,
						Source = context.CreateVehicleAttributeLoader
					};
				case EditKind.PavementMarking:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752116191),
						Brush = DrawingStyles.WhiteNamedPen.Brush,
						Items = context.PavementItems,
						Lookup = context.PavementRouteNode,
						Compute = context.Engine.MovePavementMarking,
						Resolve = context.BuildPavementConnector,
						Source = context.CreatePavementLoader
					};
				case EditKind.BusStop:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752132909),
						Bold = true,
						Brush = DrawingStyles.MaroonPen.Brush,
						Items = context.BusStopItems,
						Lookup = context.BusStopRouteNode,
						Compute = context.Engine.MovePtStop,
						Resolve = context.BuildBusStopConnector,
						Source = context.CreateBusStopLoader
					};
				case EditKind.ParkingLot:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752116205),
						Bold = true,
						Brush = DrawingStyles.NavyBluePen.Brush,
						Items = context.BuildParkingLotItems,
						Lookup = context.ParkingLotLayer,
						Compute = context.Engine.MoveParkingLot,
						Resolve = context.ParkingLotRoute,
						Source = context.CreateParkingLotLoader
					};
				case EditKind.DataCollectionPoint:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752115765),
						Brush = DrawingStyles.BrownPen.Brush,
						Items = context.BuildDcpItems,
						Lookup = context.DcpLayer,
						Compute = context.Engine.MoveDataCollectionPoint,
						Resolve = context.DcpRoute,
						Source = DelegateCache.DeferredRouteFactory ?? (DelegateCache.DeferredRouteFactory = DelegateCache.Instance.CreateDcpLoader)
					};
				case EditKind.QueueCounter:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752123528),
						Italic = true,
						Brush = DrawingStyles.PurpleLinePen.Brush,
						Items = context.BuildQueueCounterItems,
						Lookup = context.QueueCounterLayer,
						Compute = context.MoveQueueCounter,
						Resolve = context.QueueCounterRoute,
						Source = DelegateCache.DeferredConnectorFactory ?? (DelegateCache.DeferredConnectorFactory = DelegateCache.Instance.CreateQueueCounterLoader)
					};
				case EditKind.Detector:
					return new KindDescriptor
					{
						Text = ResourceStrings.Get(752336076),
						Bold = true,
						Brush = DrawingStyles.NavyPen.Brush,
						Items = context.BuildDetectorItems,
						Lookup = context.DetectorLayer,
						Compute = context.Engine.MoveDetector,
						Resolve = context.DetectorRoute,
						Source = context.CreateDetectorLoader
					};
				default:
					return null;
			}
		}

		private static bool IsAreaKind(EditKind kind)
		{
			switch (kind)
			{
				case EditKind.ReducedSpeedArea:
				case EditKind.Detector:
				case EditKind.ParkingLot:
				case EditKind.BusStop:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Yields an empty sequence when no descriptor is available, so callers can loop without a
		/// null check.
		/// </summary>
		private IEnumerable<ConnectionInfo> GetConnectionInfos(EditKind kind)
		{
			return GetKindDescriptor(kind)?.Items() ?? Enumerable.Empty<ConnectionInfo>();
		}

		/// <summary>
		/// Rebuilds the descriptor and scans every item, returning the first one with a matching
		/// id, or null when none matches.
		/// </summary>
		private ConnectionInfo? FindConnectionInfo(EditKind kind, long id)
		{
			foreach (ConnectionInfo info in GetConnectionInfos(kind))
			{
				if (info.Id == id)
				{
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Stop signs and any unlisted kind share the default label. The labels use the same
		/// resources as the descriptor Text values.
		/// </summary>
		private static string GetKindName(EditKind kind)
		{
			return kind switch
			{
				EditKind.SignalHead => ResourceStrings.Get(752116014),
				EditKind.DesiredSpeed => ResourceStrings.Get(752115726),
				EditKind.ReducedSpeedArea => ResourceStrings.Get(752116141),
				EditKind.Detector => ResourceStrings.Get(752336076),
				EditKind.QueueCounter => ResourceStrings.Get(752123528),
				EditKind.DataCollectionPoint => ResourceStrings.Get(752115765),
				EditKind.ParkingLot => ResourceStrings.Get(752116205),
				EditKind.BusStop => ResourceStrings.Get(752132909),
				EditKind.PavementMarking => ResourceStrings.Get(752116191),
				EditKind.VehicleAttribute => ResourceStrings.Get(752115811),
				_ => ResourceStrings.Get(752115788),
			};
		}

		private static string GetKindTitle(EditKind kind)
		{
			return GetKindName(kind) + ResourceStrings.Get(752266922);
		}

		/// <summary>
		/// Uses the stop-sign brush when no descriptor is available.
		/// </summary>
		private Brush GetKindBrush(EditKind kind)
		{
			return GetKindDescriptor(kind)?.Brush ?? DrawingStyles.OrangeLinePen.Brush;
		}

		/// <summary>
		/// Expects a loaded network and a supported kind, because the descriptor is used without a
		/// null check.
		/// </summary>
		private LayerData RemoveObject(EditKind kind, long id)
		{
			return GetKindDescriptor(kind).Lookup(id);
		}

		private LayerData MoveObject(EditKind kind, long id, long linkId, int lane, double distance)
		{
			return GetKindDescriptor(kind).Compute(id, linkId, lane, distance);
		}

		/// <summary>
		/// Returns the id of the object under the screen point, or 0 when there is none. Objects
		/// with a length are tested in world coordinates along their link. Point objects are tested
		/// as a short on-screen bar drawn across the lane, and a hit counts within 8 pixels.
		/// </summary>
		private long HitTestObject(Point screenPoint)
		{
			Point endPoint = default(Point);
			long hitId = 0L;
			double bestDistance = 8.0;
			Point worldPoint;
			bool hasWorldPoint = OverlayLayer.TryScreenToWorld(screenPoint, out worldPoint);
			foreach (ConnectionInfo info in GetConnectionInfos(GetEditKind()))
			{
				VISSIMLinkConnector link = CurrentNetwork().GetRoad(info.Start);
				if (info.Length > 0.0)
				{
					if (!hasWorldPoint || link?.GetDistancePoints() == null || link.GetDistancePoints().Count < 2)
					{
						continue;
					}
					LinkLocation location = LinkLocation.FromPoint(link, worldPoint);
					// A span hit needs the projected distance to fall in [Offset-0.5,
					// Offset+Length+0.5], the point to lie within half the total lane width plus
					// 0.5, and the lane under the point to equal the object's lane. The distance
					// is not compared, so a later matching span overwrites an earlier one.
					if (!location.IsEmpty() && location.Distance >= info.Offset - 0.5 && location.Distance <= info.Offset + info.Length + 0.5 && location.GetLateralOffset() <= link.GetTotalLaneWidth() / 2f + 0.5 && SimulationService.GetLaneAt(link, location.Distance, worldPoint) == info.Lane)
					{
						hitId = info.Id;
					}
					continue;
				}
				// Lanes are 1-based, so a lane number larger than the link's lane count would
				// index past the lane-width list.
				if (link?.GetDistancePoints() == null || link.GetDistancePoints().Count < 2 || info.Lane > link.GetLanewidths().Count)
				{
					continue;
				}
				Point centerPoint = LinkLocation.GetPoint(link, info.Offset, out Vector direction);
				// Lane below 1 means the whole cross-section: the bar is centred on the link and
				// spans half the total width on each side. Example: lane 2 with width 3.5 gives a
				// bar reaching 1.75 to each side of that lane's point.
				Point lanePoint = (info.Lane < 1) ? centerPoint : SimulationService.GetLanePoint(link, info.Offset, new int[] { info.Lane });
				Vector offset = new Vector(-direction.Y, direction.X) * ((info.Lane < 1) ? (link.GetTotalLaneWidth() / 2f) : (link.GetLanewidths()[info.Lane - 1] / 2.0));
				if (!OverlayLayer.TryWorldToScreen(lanePoint - offset, out Point startPoint) || !OverlayLayer.TryWorldToScreen(lanePoint + offset, out endPoint))
				{
					continue;
				}
				double distance = GeometryHelper.GetDistanceToSegment(screenPoint, startPoint, endPoint, out Point _);
				// Using <= means the later item wins a tie. A span hit does not lower
				// bestDistance, so a point object within 8 pixels that comes later can still
				// replace it.
				if (distance <= bestDistance)
				{
					bestDistance = distance;
					hitId = info.Id;
				}
			}
			return hitId;
		}

		/// <summary>
		/// Returns an empty location and lane 0 when no link lies under the point or the
		/// screen-to-world conversion fails.
		/// </summary>
		private LinkLocation FindLaneLocation(Point point, out int lane)
		{
			lane = 0;
			LinkLocation location = FindLinkConnector(point, false);
			Point worldPoint = default(Point);
			if (location.IsEmpty() || !OverlayLayer.TryScreenToWorld(point, out worldPoint))
			{
				return default(LinkLocation);
			}
			lane = (GetKindDescriptor(GetEditKind())?.Italic ?? false) ? 0 : SimulationService.GetLaneAt(location.GetLink(), location.Distance, worldPoint);
			return location;
		}

		/// <summary>
		/// Returns false when not editing, so the map's normal handling runs. dragStart3 is in
		/// MapView coordinates and feeds the 5-pixel drag threshold, while hit-testing uses overlay
		/// coordinates.
		/// </summary>
		private bool HandleEditMouseDown(MouseButtonEventArgs e)
		{
			if (!HasEditKind() || GetRouteNetwork() == null)
			{
				return false;
			}
			Focus();
			dragStart3 = e.GetPosition(MapView);
			hasDragged2 = false;
			long id = HitTestObject(e.GetPosition(OverlayLayer));
			if (id != 0)
			{
				SetSelection(GetEditKind(), id);
				int lane;
				LinkLocation location = FindLaneLocation(e.GetPosition(OverlayLayer), out lane);
				ConnectionInfo? info = FindConnectionInfo(GetEditKind(), id);
				// For a spanning object grabbed on its own link, stores how far along it was
				// grabbed, so a drop keeps that offset. Example: Offset 100, grabbed at distance
				// 112 gives trimLength 12; dropping at 150 moves the start to 138.
				trimLength = ((info.HasValue && info.Value.Length > 0.0 && !location.IsEmpty() && location.GetLink().ID == info.Value.Start) ? (location.Distance - info.Value.Offset) : 0.0);
				e.Handled = true;
				if (e.ClickCount == 2)
				{
					// A double click clears the press so that the following mouse-up cannot count
					// as a click or a move, then opens the item.
					dragStart3 = null;
					ShowSectionItem(GetEditKind(), id);
					return true;
				}
				showObjectIds = true;
				MapView.CaptureMouse();
				UpdateHitTestMode();
			}
			// A miss still returns true without marking the event handled; HandleEditMouseUp then
			// treats it as a click on empty space.
			return true;
		}

		/// <summary>
		/// A drag tracked by pressedPoint takes precedence over everything else. hasDragged2 stays
		/// set once the pointer has moved 5 pixels from the press, until the next mouse-down resets
		/// it.
		/// </summary>
		private bool HandleEditMouseMove(MouseEventArgs e)
		{
			if (!HasEditKind() || GetRouteNetwork() == null)
			{
				return false;
			}
			Point position = e.GetPosition(OverlayLayer);
			lastPointer = position;
			if (pressedPoint.HasValue)
			{
				HandleMouseDrag(e, position);
				return true;
			}
			if (dragStart3.HasValue && (e.GetPosition(MapView) - dragStart3.Value).Length >= 5.0)
			{
				hasDragged2 = true;
			}
			if (showObjectIds)
			{
				if (hasDragged2)
				{
					UpdateHandleCursor(position);
				}
				return true;
			}
			// A held button without an object drag, such as panning, clears the hover info once
			// the movement is a real drag.
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				if (hasDragged2)
				{
					ClearHoverInfo();
				}
				return true;
			}
			UpdateHoverCursor(position);
			return true;
		}

		private bool HandleEditMouseUp(MouseButtonEventArgs e)
		{
			if (!HasEditKind() || GetRouteNetwork() == null)
			{
				return false;
			}
			// A click is a press that never moved past the drag threshold.
			bool isClick = dragStart3.HasValue && !hasDragged2;
			dragStart3 = null;
			Point position = e.GetPosition(OverlayLayer);
			// The drag ends and capture is released before committing. A plain click on an object
			// only keeps it selected and does not move it.
			if (showObjectIds)
			{
				StopObjectDragging();
				e.Handled = true;
				if (!isClick)
				{
					CommitMove(position);
				}
				return true;
			}
			// Releasing after dragging over empty space, such as a pan, changes nothing.
			if (!isClick)
			{
				return true;
			}
			// A click on empty space clears the selection id. If the click lands on a link, a
			// resource message naming the current kind is published.
			SetSelection(GetEditKind(), 0L);
			if (!FindLinkConnector(position, false).IsEmpty())
			{
				PublishMessage(ResourceStrings.Get(752038031) + GetKindName(GetEditKind()) + ResourceStrings.Get(752038122));
			}
			UpdateHoverCursor(position);
			return true;
		}

		/// <summary>
		/// Dropping where no link is found removes the object, and the selection is cleared only if
		/// the removal succeeded. Otherwise the object moves to the link, lane and distance under
		/// the pointer, less the grab offset recorded at mouse-down.
		/// </summary>
		private void CommitMove(Point point)
		{
			EditKind kind = GetEditKind();
			long id = activeConnectionId;
			LinkLocation location = FindLaneLocation(point, out var lane);
			if (location.IsEmpty())
			{
				LayerData removed = RemoveObject(kind, id);
				if (removed.Succeeded())
				{
					SetSelection(kind, 0L);
				}
				PublishMessage(removed.Succeeded() ? (removed.GetMessage() + ResourceStrings.Get(752337108)) : removed.GetMessage());
			}
			else
			{
				LayerData moved = MoveObject(kind, id, location.GetLink().ID, lane, location.Distance - trimLength);
				PublishMessage(moved.Succeeded() ? (moved.GetMessage() + ResourceStrings.Get(752337108)) : moved.GetMessage());
			}
		}

		/// <summary>
		/// Does nothing unless an object drag is active, so it can be called repeatedly. Capture is
		/// released only if MapView still holds it.
		/// </summary>
		private void StopObjectDragging()
		{
			if (showObjectIds)
			{
				showObjectIds = false;
				if (MapView.IsMouseCaptured)
				{
					MapView.ReleaseMouseCapture();
				}
				ClearHoverInfo();
				RefreshOverlay();
				UpdateHitTestMode();
			}
		}

		/// <summary>
		/// Ignored while typing in InputBox or while any modifier is held. A selection counts only
		/// if it belongs to the current kind, because clearing keeps a stale kind with id 0.
		/// </summary>
		private bool HandleKeyDown(KeyEventArgs e)
		{
			if (!HasEditKind() || GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
			{
				return false;
			}
			bool hasSelection = activeConnectionId != 0L && activeLinkId == GetEditKind();
			switch (e.Key)
			{
			// Each Escape press undoes one layer: the pressedPoint drag, then an object drag
			// (abandoned without a commit), then the selection, and finally the edit mode itself.
			case Key.Escape:
				if (pressedPoint.HasValue)
				{
					EndDrag2();
				}
				else if (showObjectIds)
				{
					StopObjectDragging();
				}
				else if (hasSelection)
				{
					SetSelection(GetEditKind(), 0L);
				}
				else
				{
					CancelEditKind();
				}
				break;
			case Key.Delete:
				// Delete without a selection is left unhandled so that other handlers can use the
				// key.
				if (!hasSelection)
				{
					return false;
				}
				DeleteSelected();
				break;
			default:
				return false;
			}
			e.Handled = true;
			return true;
		}

		/// <summary>
		/// Removes the object using the selection's own stored kind, not the current edit kind.
		/// Without a selection or a network it does nothing.
		/// </summary>
		internal void DeleteSelected()
		{
			if (activeConnectionId != 0L && GetRouteNetwork() != null)
			{
				EditKind kind = activeLinkId;
				LayerData result = RemoveObject(kind, activeConnectionId);
				if (result.Succeeded())
				{
					SetSelection(kind, 0L);
				}
				PublishMessage((result.Succeeded() ? (result.GetMessage() + ResourceStrings.Get(752337108)) : result.GetMessage()));
			}
		}

		/// <summary>
		/// Returns 0 whenever no edit kind is active.
		/// </summary>
		internal long HitTest(Point point)
		{
			if (!HasEditKind())
			{
				return 0L;
			}
			return HitTestObject(point);
		}

		/// <summary>
		/// Does not change the selection. It shows section info for the link location and lane
		/// under the point, or publishes a resource message naming the current kind when there is
		/// no network or no link there.
		/// </summary>
		internal void SelectAt(Point point)
		{
			int lane;
			LinkLocation location = FindLaneLocation(point, out lane);
			if (GetRouteNetwork() == null || location.IsEmpty())
			{
				PublishMessage(ResourceStrings.Get(752038104) + GetKindName(GetEditKind()) + ResourceStrings.Get(752038122));
			}
			else
			{
				ShowSectionInfo(GetEditKind(), location, lane);
			}
		}
	}
}
