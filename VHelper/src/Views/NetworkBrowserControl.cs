/*
 * Builds, once per process, the static tables that drive a network browser panel: an attached
 * column-spec property, a fixed array of section descriptors, a lookup of those descriptors by
 * kind, and two integer count properties. Each descriptor bundles captions, a draw style and
 * delegates, mostly taken from DelegateCache.Instance, that the panel calls later to count, list,
 * format, bulk edit, colour and locate the objects of one kind. Nothing here invokes those
 * delegates; it only stores them. The lookup is derived from the array, so the array must be
 * complete before the lookup is built. Adding a kind to the panel means adding one array entry.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;
using VHelper.Properties;

namespace Views
{
	public sealed partial class NetworkBrowserControl : UserControl
	{
		/// <summary>
		/// Under CLR rules this runs exactly once, before the first instance is created or any
		/// static member is read. The steps are ordered: the attached property first, then the
		/// section array, then the dictionary built from that array, then the two count properties.
		/// If any step throws, such as a duplicate registration or a duplicate dictionary key,
		/// every later use of the type fails with a TypeInitializationException. Nothing is
		/// retried, so such a fault shows up the first time the control is touched.
		/// </summary>
		static NetworkBrowserControl()
		{
			// The property is attached, so it can be set on any DependencyObject and not only on
			// this control. Because no PropertyMetadata is passed, its default is the default
			// value of ColumnSpec. The registered name comes from a resource lookup rather than a
			// literal. WPF rejects a second registration of the same name for the same owner type,
			// so that name must not match any other property registered on NetworkBrowserControl.
			SpecProperty = DependencyProperty.RegisterAttached(LocalizedStrings.GetString(1924286417), typeof(ColumnSpec), typeof(NetworkBrowserControl));

			// There are thirty entries, each built one of two ways. Some use object initializers
			// that name only the members they need and leave every other member at its default.
			// The rest call CreateSection<T> with eighteen positional arguments, where the nulls,
			// false values and empty string arrays fill unused slots, so editing one entry means
			// counting positions against CreateSection's parameter order. An empty array and null
			// are not interchangeable in those slots. The lambdas passed to CreateColorRule read
			// Settings.Default each time they run, so a changed setting takes effect without
			// rebuilding the array.
			Sections = new BrowserSection[]
			{
				new BrowserSection
				{
					// This first entry is built by object initializer rather than CreateSection.
					// It supplies its own count, item, column, id and location delegates directly
					// and marks the section IsEditable. Its TextSelector wraps a raw value getter
					// in CreateValueFormatter<RoadElement>, and its ColorRule uses this class's
					// ApplyColorRules method group instead of a CreateColorRule result. Entries
					// built this way set Mode only for the last eight, from the traffic
					// compositions on, which use ScopeKind.Traffic. Every earlier entry keeps Mode
					// at its default. Those last eight also omit DisplayMode and ColorRule, except
					// the path entry, which sets its own colour rule.
					Kind = NetworkObjectKind.LinkConnectors,
					Header = LocalizedStrings.GetString(1924286400),
					Title = LocalizedStrings.GetString(1924286267),
					Label = LocalizedStrings.GetString(1924286237),
					Fill = DrawStyle.Road,
					CountSelector = DelegateCache.Instance.CountLinkConnectors,
					ItemsSelector = DelegateCache.Instance.GetLinkConnectorItems,
					ColumnsSelector = DelegateCache.Instance.GetLinkConnectorColumns,
					IsEditable = true,
					TextSelector = CreateValueFormatter<RoadElement>(DelegateCache.Instance.GetLinkConnectorValues),
					IdSelector = DelegateCache.Instance.GetLinkConnectorId,
					OnSelect = ApplyColorRules,
					SampleFactory = DelegateCache.Instance.GetLinkConnectorLocation
				},
				CreateSection<LaneSpeedRecord>(
					NetworkObjectKind.DesiredSpeedDecisions,
					LocalizedStrings.GetString(1924286332),
					ConflictMarkerRules.VehicleTypes,
					LocalizedStrings.GetString(1924286290),
					DrawStyle.Line,
					ShowMode.DesiredSpeedDecisions,
					DelegateCache.Instance.GetDesiredSpeedDecisionColumns,
					DelegateCache.Instance.GetDesiredSpeedDecisionValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.DesiredSpeedDecisionTextStep,
						doubleStep = DelegateCache.Instance.DesiredSpeedDecisionDoubleStep,
						actionStep = DelegateCache.Instance.DesiredSpeedDecisionStep
					},
					CreateColorRule(() => Settings.Default.ShowDesiredSpeedDecisions, NetworkPalette.DesiredSpeedDecision, () => Settings.Default.ShowDesiredSpeedDecisionLabels, DelegateCache.Instance.GetDesiredSpeedDecisionColor),
					GetSegmentLocation,
					null,
					null,
					true,
					new string[0],
					null,
					null,
					null),
				CreateSection<LaneSegment>(
					NetworkObjectKind.ReducedSpeedAreas,
					LocalizedStrings.GetString(1924286648),
					ConflictMarkerRules.Zones,
					LocalizedStrings.GetString(1924286610),
					DrawStyle.Outline,
					ShowMode.ReducedSpeedAreas,
					DelegateCache.Instance.GetReducedSpeedAreaColumns,
					DelegateCache.Instance.GetReducedSpeedAreaValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.ReducedSpeedAreaTextStep,
						doubleStep = DelegateCache.Instance.ReducedSpeedAreaDoubleStep,
						doubleStep2 = DelegateCache.Instance.ReducedSpeedAreaDoubleStep2,
						actionStep = DelegateCache.Instance.ReducedSpeedAreaStep
					},
					CreateColorRule(() => Settings.Default.ShowReducedSpeedAreas, NetworkPalette.ReducedSpeedArea, () => Settings.Default.ShowReducedSpeedAreaLabels, DelegateCache.Instance.GetReducedSpeedAreaColor),
					GetPositionLocation<LaneSegment>,
					null,
					null,
					true,
					new string[0],
					null,
					null,
					null),
				CreateSection<RoadRef>(
					NetworkObjectKind.ConflictAreas,
					LocalizedStrings.GetString(1924286716),
					ConflictMarkerRules.Connectors,
					LocalizedStrings.GetString(1924286699),
					DrawStyle.ConflictAreas,
					ShowMode.ConflictAreas,
					DelegateCache.Instance.GetConflictAreaColumns,
					DelegateCache.Instance.GetConflictAreaValues,
					null,
					DelegateCache.Instance.ApplyConflictAreaColorRules,
					GetLinkConnectionLocation,
					DelegateCache.Instance.GetConflictAreaItems,
					null,
					false,
					null,
					null,
					null,
					DelegateCache.Instance.CreateConflictAreaToolbar),
				CreateSection<VISSIMPriorityRule>(
					NetworkObjectKind.PriorityRules,
					LocalizedStrings.GetString(1924286665),
					ConflictMarkerRules.PriorityRules,
					LocalizedStrings.GetString(1924286500),
					DrawStyle.Line,
					ShowMode.PriorityRules,
					DelegateCache.Instance.GetPriorityRuleColumns,
					DelegateCache.Instance.GetPriorityRuleValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.PriorityRuleTextStep,
						actionStep = DelegateCache.Instance.PriorityRuleStep
					},
					CreateColorRule(() => Settings.Default.ShowPriorityRules, NetworkPalette.BrightRed, () => Settings.Default.ShowPriorityRuleLabels, DelegateCache.Instance.GetPriorityRuleColor),
					GetSegmentLocation,
					null,
					DelegateCache.Instance.IsPriorityRuleIncluded,
					true,
					null,
					null,
					null,
					null),
				CreateSection<VISSIMStopSign>(
					NetworkObjectKind.StopSigns,
					LocalizedStrings.GetString(1924286490),
					ConflictMarkerRules.StopSigns,
					LocalizedStrings.GetString(1924286581),
					DrawStyle.Line,
					ShowMode.StopSigns,
					DelegateCache.Instance.GetStopSignColumns,
					DelegateCache.Instance.GetStopSignValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.StopSignTextStep,
						doubleStep = DelegateCache.Instance.StopSignDoubleStep,
						actionStep = DelegateCache.Instance.StopSignStep
					},
					CreateColorRule(() => Settings.Default.ShowStopSigns, NetworkPalette.StopSign, () => Settings.Default.ShowStopSignLabels, DelegateCache.Instance.GetStopSignColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				new BrowserSection
				{
					Kind = NetworkObjectKind.SignalControllers,
					Header = LocalizedStrings.GetString(1924286575),
					Title = LocalizedStrings.GetString(1924286534),
					Label = LocalizedStrings.GetString(1924286880),
					CountSelector = DelegateCache.Instance.CountSignalControllers,
					ContentFactory = DelegateCache.Instance.CreateSignalControllerContent,
					Reload = DelegateCache.Instance.ReloadSignalControllers,
					Reset = DelegateCache.Instance.ResetSignalControllers,
					GridSelector = DelegateCache.Instance.GetSignalControllerGrid
				},
				CreateSection<VISSIMSignalHead>(
					NetworkObjectKind.SignalHeads,
					LocalizedStrings.GetString(1924286848),
					ConflictMarkerRules.SignalHeads,
					LocalizedStrings.GetString(1924286973),
					DrawStyle.Line,
					ShowMode.SignalHeads,
					DelegateCache.Instance.GetSignalHeadColumns,
					DelegateCache.Instance.GetSignalHeadValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.SignalHeadTextStep,
						doubleStep = DelegateCache.Instance.SignalHeadDoubleStep,
						actionStep = DelegateCache.Instance.SignalHeadStep
					},
					CreateColorRule(() => Settings.Default.ShowSignalHead, NetworkPalette.SignalHead, () => Settings.Default.ShowSignalHeadLabels, DelegateCache.Instance.GetSignalHeadColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				CreateSection<Detector>(
					NetworkObjectKind.Detectors,
					LocalizedStrings.GetString(1924466640),
					ConflictMarkerRules.Detectors,
					LocalizedStrings.GetString(1924286930),
					DrawStyle.Outline,
					ShowMode.Detectors,
					DelegateCache.Instance.GetDetectorColumns,
					DelegateCache.Instance.GetDetectorValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.DetectorTextStep,
						doubleStep = DelegateCache.Instance.DetectorDoubleStep,
						doubleStep2 = DelegateCache.Instance.DetectorDoubleStep2,
						intStep = DelegateCache.Instance.DetectorIntStep,
						actionStep = DelegateCache.Instance.DetectorStep
					},
					CreateColorRule(() => Settings.Default.ShowDetector, NetworkPalette.Detector, () => Settings.Default.ShowDetectorLabels, DelegateCache.Instance.GetDetectorColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					RefreshOnChange,
					DelegateCache.Instance.CreateDetectorToolbar),
				new BrowserSection
				{
					Kind = NetworkObjectKind.VehicleInputs,
					Header = LocalizedStrings.GetString(1924286923),
					Title = LocalizedStrings.GetString(1924286758),
					Label = LocalizedStrings.GetString(1924286724),
					Fill = DrawStyle.Line,
					CountSelector = DelegateCache.Instance.CountVehicleInputs,
					ContentFactory = DelegateCache.Instance.CreateVehicleInputContent,
					Reload = DelegateCache.Instance.ReloadVehicleInputs,
					GridSelector = DelegateCache.Instance.GetVehicleInputGrid,
					OnSelect = CreateColorRule(() => Settings.Default.ShowVehicleInputs, NetworkPalette.Black, () => Settings.Default.ShowVehicleInputLabels, DelegateCache.Instance.GetVehicleInputColor),
					DisplayMode = ShowMode.Inputs,
					SampleFactory = DelegateCache.Instance.GetVehicleInputLocation
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.RoutingDecisions,
					Header = LocalizedStrings.GetString(1924286840),
					Title = LocalizedStrings.GetString(1924286807),
					Label = LocalizedStrings.GetString(1924287156),
					Fill = DrawStyle.StartEndLines,
					BrushFactory = DelegateCache.Instance.GetRoutingDecisionBrush,
					CountSelector = DelegateCache.Instance.CountRoutingDecisions,
					ContentFactory = DelegateCache.Instance.CreateRoutingDecisionContent,
					ToolbarFactory = DelegateCache.Instance.CreateRoutingDecisionToolbar,
					Reload = DelegateCache.Instance.ReloadRoutingDecisions,
					OnSetFlag = DelegateCache.Instance.SetRoutingDecisionFlag,
					GridSelector = DelegateCache.Instance.GetRoutingDecisionGrid,
					OnSelect = DelegateCache.Instance.ApplyRoutingDecisionColorRules,
					DisplayMode = ShowMode.Routings,
					SampleFactory = GetItemLocation
				},
				CreateSection<VISSIMVehicleAttributeDecision>(
					NetworkObjectKind.VehicleAttributeDecisions,
					LocalizedStrings.GetString(1924287224),
					ConflictMarkerRules.VehicleAttributeDecisions,
					LocalizedStrings.GetString(1924287194),
					DrawStyle.Line,
					ShowMode.VehicleAttributeDecisions,
					DelegateCache.Instance.GetVehicleAttributeDecisionColumns,
					DelegateCache.Instance.GetVehicleAttributeDecisionValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.VehicleAttributeDecisionTextStep,
						doubleStep = DelegateCache.Instance.VehicleAttributeDecisionDoubleStep,
						actionStep = DelegateCache.Instance.VehicleAttributeDecisionStep
					},
					CreateColorRule(() => Settings.Default.ShowVehicleAttributeDecisions, NetworkPalette.VehicleAttributeDecision, () => Settings.Default.ShowVehicleAttributeDecisionLabels, DelegateCache.Instance.GetVehicleAttributeDecisionColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				CreateSection<VISSIMParkingLot>(
					NetworkObjectKind.ParkingLots,
					LocalizedStrings.GetString(1924287020),
					ConflictMarkerRules.ParkingLots,
					LocalizedStrings.GetString(1924287001),
					DrawStyle.Outline,
					ShowMode.ParkingLots,
					DelegateCache.Instance.GetParkingLotColumns,
					DelegateCache.Instance.GetParkingLotValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.ParkingLotTextStep,
						doubleStep = DelegateCache.Instance.ParkingLotDoubleStep,
						doubleStep2 = DelegateCache.Instance.ParkingLotDoubleStep2,
						actionStep = DelegateCache.Instance.ParkingLotStep
					},
					CreateColorRule(() => Settings.Default.ShowParkingLot, NetworkPalette.ParkingLot, () => Settings.Default.ShowParkingLotLabels, DelegateCache.Instance.GetParkingLotColor),
					GetPositionLocation<VISSIMParkingLot>,
					null,
					null,
					false,
					null,
					null,
					null,
					DelegateCache.Instance.CreateParkingLotToolbar),
				CreateSection<RoadPosition>(
					NetworkObjectKind.BusStops,
					LocalizedStrings.GetString(1924287101),
					ConflictMarkerRules.Routes,
					LocalizedStrings.GetString(1924287056),
					DrawStyle.Outline,
					ShowMode.PtStops,
					DelegateCache.Instance.GetBusStopColumns,
					DelegateCache.Instance.GetBusStopValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.BusStopTextStep,
						doubleStep = DelegateCache.Instance.BusStopDoubleStep,
						doubleStep2 = DelegateCache.Instance.BusStopDoubleStep2,
						actionStep = DelegateCache.Instance.BusStopStep
					},
					CreateColorRule(() => Settings.Default.ShowBusStop, NetworkPalette.BusStop, () => Settings.Default.ShowBusStopLabels, DelegateCache.Instance.GetBusStopColor),
					GetPositionLocation<RoadPosition>,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				CreateSection<VehicleRoute>(
					NetworkObjectKind.TransitLines,
					LocalizedStrings.GetString(1924287048),
					ConflictMarkerRules.DrivingBehaviors,
					LocalizedStrings.GetString(1924287407),
					DrawStyle.Path,
					ShowMode.PtLines,
					DelegateCache.Instance.GetTransitLineColumns,
					DelegateCache.Instance.GetTransitLineValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.TransitLineTextStep,
						actionStep = DelegateCache.Instance.TransitLineStep
					},
					DelegateCache.Instance.ApplyTransitLineColorRules,
					DelegateCache.Instance.GetTransitLineLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					DelegateCache.Instance.CreateTransitLineToolbar),
				CreateSection<Intersection>(
					NetworkObjectKind.Nodes,
					LocalizedStrings.GetString(1924543303),
					ConflictMarkerRules.Streets,
					LocalizedStrings.GetString(1924484349),
					DrawStyle.Area,
					ShowMode.Nodes,
					DelegateCache.Instance.GetNodeColumns,
					null,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.NodeTextStep,
						actionStep = DelegateCache.Instance.NodeStep
					},
					CreateColorRule(() => Settings.Default.ShowNode, NetworkPalette.Gray, () => Settings.Default.ShowNodeLabels, DelegateCache.Instance.GetNodeColor),
					DelegateCache.Instance.GetNodeLocation,
					null,
					null,
					false,
					new string[0],
					null,
					null,
					null),
				CreateSection<LanePosition>(
					NetworkObjectKind.DataCollectionPoints,
					LocalizedStrings.GetString(1924287362),
					ConflictMarkerRules.Sections,
					LocalizedStrings.GetString(1924483422),
					DrawStyle.Line,
					ShowMode.DataCollectionPoints,
					DelegateCache.Instance.GetDataCollectionPointColumns,
					DelegateCache.Instance.GetDataCollectionPointValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.DataCollectionPointTextStep,
						doubleStep = DelegateCache.Instance.DataCollectionPointDoubleStep,
						actionStep = DelegateCache.Instance.DataCollectionPointStep
					},
					CreateColorRule(() => Settings.Default.ShowDataCollectionPoints, NetworkPalette.DataCollectionPoint, () => Settings.Default.ShowDataCollectionPointLabels, DelegateCache.Instance.GetDataCollectionPointColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					RefreshOnChange,
					DelegateCache.Instance.CreateDataCollectionPointToolbar),
				CreateSection<TravelTimeMeasurement>(
					NetworkObjectKind.TravelTimeMeasurements,
					LocalizedStrings.GetString(1924287457),
					ConflictMarkerRules.TravelTimeMeasurements,
					LocalizedStrings.GetString(1924485040),
					DrawStyle.StartEndLines,
					ShowMode.TravelTimes,
					DelegateCache.Instance.GetTravelTimeMeasurementColumns,
					DelegateCache.Instance.GetTravelTimeMeasurementValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.TravelTimeMeasurementTextStep,
						actionStep = DelegateCache.Instance.TravelTimeMeasurementStep
					},
					DelegateCache.Instance.ApplyTravelTimeMeasurementColorRules,
					DelegateCache.Instance.GetTravelTimeMeasurementLocation,
					null,
					null,
					true,
					null,
					DelegateCache.Instance.GetTravelTimeMeasurementBrush,
					DelegateCache.Instance.SetTravelTimeMeasurementFlag,
					DelegateCache.Instance.CreateTravelTimeMeasurementToolbar),
				CreateSection<LinkConnector>(
					NetworkObjectKind.QueueCounters,
					LocalizedStrings.GetString(1924287450),
					ConflictMarkerRules.Links,
					LocalizedStrings.GetString(1924484547),
					DrawStyle.Line,
					ShowMode.QueueCounters,
					DelegateCache.Instance.GetQueueCounterColumns,
					DelegateCache.Instance.GetQueueCounterValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.QueueCounterTextStep,
						doubleStep = DelegateCache.Instance.QueueCounterDoubleStep,
						actionStep = DelegateCache.Instance.QueueCounterStep
					},
					CreateColorRule(() => Settings.Default.ShowQueueCounter, NetworkPalette.QueueCounter, () => Settings.Default.ShowQueueCounterLabels, DelegateCache.Instance.GetQueueCounterColor),
					GetSegmentLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				CreateSection<MapElement>(
					NetworkObjectKind.Sections,
					LocalizedStrings.GetString(1924466535),
					ConflictMarkerRules.Lanes,
					LocalizedStrings.GetString(1924287281),
					DrawStyle.Area,
					ShowMode.Sections,
					DelegateCache.Instance.GetSectionColumns,
					DelegateCache.Instance.GetSectionValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.SectionTextStep,
						actionStep = DelegateCache.Instance.SectionStep
					},
					DelegateCache.Instance.ApplySectionColorRules,
					DelegateCache.Instance.GetSectionLocation,
					null,
					null,
					true,
					new string[0],
					null,
					null,
					DelegateCache.Instance.CreateSectionToolbar),
				CreateSection<LaneInfo>(
					NetworkObjectKind.PavementMarkings,
					LocalizedStrings.GetString(1924287272),
					ConflictMarkerRules.Nodes,
					LocalizedStrings.GetString(1924287232),
					DrawStyle.Fill,
					ShowMode.PavementMarkings,
					DelegateCache.Instance.GetPavementMarkingColumns,
					DelegateCache.Instance.GetPavementMarkingValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.PavementMarkingTextStep,
						doubleStep = DelegateCache.Instance.PavementMarkingDoubleStep,
						doubleStep2 = DelegateCache.Instance.PavementMarkingDoubleStep2,
						actionStep = DelegateCache.Instance.PavementMarkingStep
					},
					CreateColorRule(() => Settings.Default.ShowPavementMarking, NetworkPalette.PavementMarking, () => Settings.Default.ShowPavementMarkingLabels, DelegateCache.Instance.GetPavementMarkingColor),
					GetPositionLocation<LaneInfo>,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				CreateSection<ElevatedObstacle>(
					NetworkObjectKind.Obstacles,
					LocalizedStrings.GetString(1924466516),
					ConflictMarkerRules.VehicleCompositions,
					LocalizedStrings.GetString(1924287331),
					DrawStyle.FilledArea,
					ShowMode.Obstacles,
					DelegateCache.Instance.GetObstacleColumns,
					DelegateCache.Instance.GetObstacleValues,
					new ColumnHandler
					{
						textStep = DelegateCache.Instance.ObstacleTextStep,
						actionStep = DelegateCache.Instance.ObstacleStep
					},
					DelegateCache.Instance.ApplyObstacleColorRules,
					DelegateCache.Instance.GetObstacleLocation,
					null,
					null,
					true,
					null,
					null,
					null,
					null),
				new BrowserSection
				{
					Kind = NetworkObjectKind.TrafficCompositions,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287301),
					Label = LocalizedStrings.GetString(1924287678),
					Title = LocalizedStrings.GetString(1924287640),
					CountSelector = DelegateCache.Instance.CountTrafficCompositions,
					ContentFactory = DelegateCache.Instance.CreateTrafficCompositionContent,
					Reload = DelegateCache.Instance.ReloadTrafficCompositions,
					GridSelector = DelegateCache.Instance.GetTrafficCompositionGrid
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.DTAPaths,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287716),
					Title = LocalizedStrings.GetString(1924287700),
					Label = LocalizedStrings.GetString(1924287695),
					Predicate = DelegateCache.Instance.IsDtaPathIncluded,
					ToolbarFactory = DelegateCache.Instance.CreateDtaPathToolbar,
					CountSelector = DelegateCache.Instance.CountDtaPaths,
					ItemsSelector = DelegateCache.Instance.GetDtaPathItems,
					KeyColumns = new string[] { LocalizedStrings.GetString(1924535370) },
					ColumnsSelector = DelegateCache.Instance.GetDtaPathColumns,
					TextSelector = CreateValueFormatter<Route>(DelegateCache.Instance.GetDtaPathValues),
					IdSelector = DelegateCache.Instance.GetDtaPathId,
					OnSelect = DelegateCache.Instance.ApplyDtaPathColorRules,
					OnSetFlag = DelegateCache.Instance.SetDtaPathFlag,
					SampleFactory = DelegateCache.Instance.GetDtaPathLocation
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.DTAMatrices,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287524),
					Title = LocalizedStrings.GetString(1924287505),
					CountSelector = DelegateCache.Instance.CountDtaMatrices,
					Format = LocalizedStrings.GetString(1924287490),
					AltFormat = LocalizedStrings.GetString(1924287601),
					ContentFactory = DelegateCache.Instance.CreateDtaMatrixContent,
					Visible = false,
					GridSelector = DelegateCache.Instance.GetDtaMatrixGrid
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.VISSIMZones,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287590),
					Title = LocalizedStrings.GetString(1924287574),
					Label = LocalizedStrings.GetString(1924287564),
					Predicate = DelegateCache.Instance.IsVissimZoneIncluded,
					CountSelector = DelegateCache.Instance.CountVissimZones,
					ItemsSelector = DelegateCache.Instance.GetVissimZoneItems,
					KeyColumns = new string[] { LocalizedStrings.GetString(1924535370) },
					ColumnsSelector = DelegateCache.Instance.GetVissimZoneColumns,
					IdSelector = DelegateCache.Instance.GetVissimZoneId
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.CorridorODZones,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287929),
					Label = LocalizedStrings.GetString(1924287889),
					Title = LocalizedStrings.GetString(1924287574),
					Format = LocalizedStrings.GetString(1924653802),
					AltFormat = LocalizedStrings.GetString(1924453592),
					CountSelector = DelegateCache.Instance.CountCorridorOdZones,
					ItemsSelector = DelegateCache.Instance.GetCorridorOdZoneItems,
					KeyColumns = new string[] { LocalizedStrings.GetString(1924628391), LocalizedStrings.GetString(1924299703) },
					ColumnsSelector = DelegateCache.Instance.GetCorridorOdZoneColumns,
					IdSelector = DelegateCache.Instance.GetCorridorOdZoneId,
					SampleFactory = DelegateCache.Instance.GetCorridorOdZoneLocation
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.ImportedLinkCounts,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287887),
					Label = LocalizedStrings.GetString(1924287968),
					Title = LocalizedStrings.GetString(1924287798),
					CountSelector = DelegateCache.Instance.CountImportedLinkCounts,
					ItemsSelector = DelegateCache.Instance.GetImportedLinkCountItems,
					KeyColumns = new string[] { LocalizedStrings.GetString(1924535370) },
					ColumnsSelector = DelegateCache.Instance.GetImportedLinkCountColumns,
					TextSelector = CreateValueFormatter<ImportedLinkCountBrowserRow>(DelegateCache.Instance.GetImportedLinkCountValues),
					IdSelector = DelegateCache.Instance.GetImportedLinkCountId
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.ImportedTurningCounts,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924287762),
					Label = LocalizedStrings.GetString(1924287856),
					Title = LocalizedStrings.GetString(1924287814),
					CountSelector = DelegateCache.Instance.CountImportedTurningCounts,
					ItemsSelector = DelegateCache.Instance.GetImportedTurningCountItems,
					KeyColumns = new string[] { LocalizedStrings.GetString(1924484317), LocalizedStrings.GetString(1924409000) },
					ColumnsSelector = DelegateCache.Instance.GetImportedTurningCountColumns,
					TextSelector = CreateValueFormatter<ImportedTurningCountBrowserRow>(DelegateCache.Instance.GetImportedTurningCountValues),
					IdSelector = DelegateCache.Instance.GetImportedTurningCountId
				},
				new BrowserSection
				{
					Kind = NetworkObjectKind.ImportedStreetLightOD,
					Mode = ScopeKind.Traffic,
					Header = LocalizedStrings.GetString(1924288175),
					Title = LocalizedStrings.GetString(1924288141),
					CountSelector = DelegateCache.Instance.CountImportedStreetLightOds,
					ItemsSelector = DelegateCache.Instance.GetImportedStreetLightOdItems,
					Format = LocalizedStrings.GetString(1924642234),
					AltFormat = LocalizedStrings.GetString(1924642220),
					ColumnsSelector = DelegateCache.Instance.GetImportedStreetLightOdColumns,
					TextSelector = CreateValueFormatter<ImportedStreetLightODBrowserRow>(DelegateCache.Instance.GetImportedStreetLightOdValues)
				}
			};

			// ToDictionary walks the array in order and keys each section by whatever
			// GetBrowserSectionKind returns for it, with the section itself as the value.
			// Enumerable.ToDictionary throws an ArgumentException when two elements produce the
			// same key, and that would abort this static constructor. The thirty entries above all
			// set different Kind values. A new entry reusing an existing kind would therefore
			// break the whole type, not just that section. This must run after Sections is
			// assigned. A kind with no entry in the array is simply absent from the dictionary.
			sectionsByKind = Sections.ToDictionary(DelegateCache.Instance.GetBrowserSectionKind);

			// Unlike SpecProperty, this is a normal dependency property, so it can be set only on
			// NetworkBrowserControl instances. The default passed in PropertyMetadata must box to
			// the registered type. The literal 0 is an int and matches typeof(int). A default such
			// as 0L or 0.0 would make WPF throw at registration and take the static constructor
			// down with it. As with the other registrations, the name comes from a resource string
			// and must be unique for this owner type.
			WorkingPeriodStartTimeProperty = DependencyProperty.Register(LocalizedStrings.GetString(1924456401), typeof(int), typeof(NetworkBrowserControl), new PropertyMetadata(0));
			// This registration follows the same pattern as the previous one: an int property with
			// a default of 0 and a resource-supplied name. Its name must differ from every other
			// property registered on this control, or registration throws.
			CountDataVersionProperty = DependencyProperty.Register(LocalizedStrings.GetString(1924288226), typeof(int), typeof(NetworkBrowserControl), new PropertyMetadata(0));
		}
	}
}
