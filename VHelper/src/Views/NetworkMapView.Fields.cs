/*
 * State of the corridor editor's map view whose declarations were lost: each field is named as the
 * code that reads and writes it names it, and typed from that use (the getters and setters beside
 * it, the values assigned).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    using OptionItem = global::OptionViewModel;

    public sealed partial class NetworkMapView
    {
        /// <summary>The object kind whose placing tool is active (GetEditKind/SetEditKind).</summary>
        private EditKind activeKind;
        private Func<NetworkEditor.TimeIntervalData, VISSIMStopSign, NetworkEditor.TimeIntervalData> stopSignResolver;
        private Func<NetworkEditor.SignalHeadSettings, VISSIMSignalHead, NetworkEditor.SignalHeadSettings> signalHeadResolver;
        private Func<NetworkEditor.TravelTimeSample, ReducedSpeedArea2, NetworkEditor.TravelTimeSample> rsaResolver;
        private Func<NetworkEditor.ConnectorData, DesiredSpeedDecision, NetworkEditor.ConnectorData> desiredSpeedResolver;
        private Func<NetworkEditor.VehicleAttributeData, VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData> vehicleAttributeResolver;
        private Func<NetworkEditor.SignalHeadData, PavementMarking, NetworkEditor.SignalHeadData> pavementMarkingResolver;
        private Func<NetworkEditor.LinkData, BusStop, NetworkEditor.LinkData> busStopResolver;
        private Func<NetworkEditor.ParkingLotData, VISSIMParkingLot, NetworkEditor.ParkingLotData> parkingLotResolver;
        private Func<NetworkEditor.DetectorData, DetectorItem, NetworkEditor.DetectorData> detectorResolver;
        private Func<ConflictRule, NodeInfo, IList<Point>, ConflictRule> geometryFactory;
        private Func<NodeShape, Intersection, NodeShape> nodeFactory;
        private EventHandler selectionChanged3;
        private EventHandler editCompleted;
        /// <summary>Where the object drag of the placing tool began (map coordinates), null when none.</summary>
        private Point? dragStart3;
        private bool hasDragged2;
        private EventHandler changedHandler;
        private EventHandler dismissedHandler;
        /// <summary>When the tools popup last closed; a click on its toggle right after only closes it.</summary>
        private DateTime lastToolsToggleReset;
        private EventHandler viewportChanged;
        /// <summary>Set while the viewport is copied from another map, so that no ViewportChanged is raised.</summary>
        private bool suppressViewportChanged;
        /// <summary>Set while an address search runs, so that a second one does not start.</summary>
        private bool isSearching;
        /// <summary>The radio of each tool and the option item it stands for in the tools list.</summary>
        private readonly Dictionary<RadioButton, OptionItem> toolRadios = new Dictionary<RadioButton, OptionItem>();
        /// <summary>Set while the panels are laid out, so that the size changes this causes do not lay them out again.</summary>
        private bool isLayingOutPanels;
        private EventHandler mapPopupClosed;
        private EventHandler filterPopupClosed;
        private EventHandler refreshRequested;
        private bool isBusy;
    }
}
