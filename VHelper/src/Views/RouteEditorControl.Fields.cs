/*
 * State of the route editor whose declarations were lost: each field is named as the code that
 * reads and writes it names it, and typed from that use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Views
{
	public sealed partial class RouteEditorControl
	{
		/// <summary>Measured points (longitude, latitude) of the measuring tool, in click order.</summary>
		private readonly List<Point> measuredPoints = new List<Point>();
		/// <summary>Vertices of the link being drawn, in view coordinates.</summary>
		private readonly List<Point> drawnLinkVertices = new List<Point>();
		/// <summary>Index of the dragged vertex of the polygon being edited, -1 when none.</summary>
		private int draggedPolygonVertex = -1;
		private bool isLoading;
		/// <summary>Index of the selected conflict marker of the priority rule; -1 is the rule's own position.</summary>
		private int selectedMarkerIndex = -1;
		/// <summary>Status line of the link edit mode (link move and vertex drag).</summary>
		private string linkEditStatus;
		private Point? middleDragStart;
		private EventHandler<object> itemActivated;
		private EventHandler viewportChanged;
		private EventHandler editingChanged;
		private EventHandler routeChanged;
		private EventHandler measurementSelectionChanged;
		private EventHandler mapLayerChanged;
		private EventHandler stateChanged;
		private bool suppressViewEvents;
		private bool isSyncingView;
		private bool overlayVisible;
		private bool mapLayerVisible;
		private bool isSearching;
		private readonly HashSet<NetworkObjectKind> expandableTypes = new HashSet<NetworkObjectKind>();
		private bool _deactivatedBecauseOfNoKeyInDefaultLayer;

		/// <summary>The map element; the main window reads it as Map (centre and zoom, and for hit tests).</summary>
		internal MapControl.Map Map => map;
		private string _geoapifyKeyLoaded;
		private DrawingVisual _cachedBehaviorChangeVisual;
		private List<LinkModel> _cachedBehaviorChangeLinks;
		private static int _sInitOnceCacheCleanupState;
		private SignalTargetKind _selectedKind;
		private Point? _mousePos;
		private long analysisId;
		private long selectedItemId;
		private long activeObjectId;
		private long busLineId;
		private int draggedVertexIndex = -1;
		private int conflictMarkerIndex = -1;
		private string sectionStatusText;
		private string measurementStatusText;
		private Task priorityRuleTask;
		private Task busLineTask;
		private Task travelTimeTask;
		private Task pendingTask;
		private NetworkEditor.RouteOptions pendingRequest;
		private readonly List<SegmentPoint> routeNodes = new List<SegmentPoint>();
		private PolylinePosition currentRoutePosition;
	}
}
