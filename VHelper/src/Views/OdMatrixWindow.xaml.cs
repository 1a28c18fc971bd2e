/*
 * Hosts the ODME window: one NetworkODMESession plus a TrafficAssignment (matrixNetwork) whose
 * 1-based demand matrix is what the OD grid edits, copied into 0-based arrays when the solver runs
 * or a session is saved. Planning and fitting run on worker tasks, and the single cancellation
 * field doubles as the busy flag that every other action checks first. Any edit to targets, OD
 * cells, excluded pairs or solver settings goes through ResetResults, which drops the problem and
 * fit. Grid rebuilds are guarded by suppress flags and dispatcher-queued flushes so the selection
 * and edit events they raise do not loop. selectedTargetKey and selectedPairKey drive what
 * RenderNetwork highlights on the map.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using VHelper;

namespace Views;

public sealed partial class OdMatrixWindow : Window, IPresenter
{
	private sealed partial class TargetLookup
	{
		/// <summary>
		/// The map label SelectNode is resolving; SelectNode passes this instance's Matches method
		/// to FirstOrDefault to find the session target it refers to.
		/// </summary>
		public NodeLabel request;
	}

	/// <summary>
	/// Carries the freshly built session and the import options into a Task.Run lambda, so the
	/// worker thread never reads window controls.
	/// </summary>
	private sealed class SynchroProblemBuilder
	{
		public NetworkODMESession session;

		public SynchroImportOptions runOptions;

		internal NetworkODMEProblem BuildProblem()
		{
			// Plans with an all-zero Zones.Count × Zones.Count demand matrix and no locks, so an
			// imported Synchro network always starts from an empty matrix.
			return session.BuildProblem(new double[session.Zones.Count, session.Zones.Count], new bool[session.Zones.Count, session.Zones.Count], runOptions.maxPaths, runOptions.detourFactor, runOptions.cancelSource.Token);
		}
	}

	/// <summary>
	/// Predicate object for IsExcludedPair; zone order matters, so an exclusion of (10, 20) does
	/// not match (20, 10), and null list entries never match.
	/// </summary>
	private sealed class ExcludedPairMatcher
	{
		public long originZone;

		public long destinationZone;

		internal bool MatchesPair(NetworkODMEExcludedPair pair)
		{
			return pair != null && pair.OriginZone == originZone && pair.DestinationZone == destinationZone;
		}
	}

	private sealed partial class BoundaryImportResult
	{
		/// <summary>
		/// Index of the live associations by Key, so link IDs parsed from a file are written onto
		/// the objects the grid shows rather than onto the parsed copies.
		/// </summary>
		public Dictionary<string, SynchroVissimBoundaryAssociation> boundaryByKey;
	}

	/// <summary>
	/// Fingerprint of the VISSIM network the boundary mapping is bound to; null means nothing was
	/// verified yet. It is set on the first mapping edit made while a network is open, replaced by
	/// a rebind, cleared by ResetBoundaryAssociations, and saved and restored with the session.
	/// </summary>
	private string mappingSignature;

	/// <summary>
	/// True while RefreshBoundaryGrid swaps ItemsSource, so the SelectionChanged and CellEditEnding
	/// events that swap raises are ignored.
	/// </summary>
	private bool suppressBoundarySelection;

	/// <summary>
	/// Coalesces several boundary refresh requests into one background dispatcher call;
	/// FlushBoundaryRefresh clears it.
	/// </summary>
	private bool boundaryRefreshQueued;

	/// <summary>
	/// Assignment currently shown in matrixGrid; cell edits, lock toggles and reverts read and
	/// write its demand matrix.
	/// </summary>
	private TrafficAssignment displayedMatrix;

	/// <summary>
	/// Footer row of column sums; it is rebuilt by ShowMatrix and updated in place by
	/// RefreshMatrixCells.
	/// </summary>
	private ODMatrixDataGridRow sumRow;

	/// <summary>
	/// Footer row of column targets; null when the matrix has no row or column targets, and
	/// RefreshMatrixCells checks for that.
	/// </summary>
	private ODMatrixDataGridRow targetRow;

	/// <summary>
	/// "origin:destination" zone IDs of the pair whose arrow is drawn; the selection handlers clear
	/// it whenever they set selectedTargetKey, and the reverse, so the map highlights one thing at
	/// a time.
	/// </summary>
	private string selectedPairKey;

	/// <summary>
	/// Zone ID (not matrix index) of the pair shown in the side panel; TryGetSelectedIndices turns
	/// it and selectedDestination into matrix indices.
	/// </summary>
	private long? selectedOrigin;

	private long? selectedDestination;

	/// <summary>
	/// Set while RefreshPairList replaces the list, so the selection it restores does not run
	/// OnPairSelectionChanged again.
	/// </summary>
	private bool suppressPairSelection;

	private NetworkODMESession session;

	/// <summary>
	/// Kept only when an arrow was inserted, so the next RenderNetwork can detach that arrow from
	/// it before building a new visual.
	/// </summary>
	private DrawingVisual networkVisual;

	private DrawingVisual pairArrowVisual;

	/// <summary>
	/// The session's demand matrix, indexed from 1 with row and column 0 holding sums; position 0
	/// of zoneIds is not a zone in any loop here, so zoneIds.IndexOf gives the matrix index
	/// directly.
	/// </summary>
	private TrafficAssignment matrixNetwork;

	/// <summary>
	/// Last planned problem; its Feasible array marks which OD cells counted paths can carry and
	/// drives the grey cells in the grid.
	/// </summary>
	private NetworkODMEProblem problem;

	/// <summary>
	/// Most recent valid fit, converged or not; RefreshTargets prefers it over the accepted result
	/// so unconverged estimates can still be inspected.
	/// </summary>
	private NetworkODMEResult lastResult;

	/// <summary>
	/// True only after a converged, uncancelled fit was stored in session.AcceptedResult; boundary
	/// flows and the map use the accepted result only while this holds.
	/// </summary>
	private bool hasAcceptedResult;

	/// <summary>
	/// File name or label of the session source; shown in the summary line and written into saved
	/// sessions.
	/// </summary>
	private string sourceFile;

	/// <summary>
	/// Key of the highlighted target or link; used to restore grid selection after rebuilds and
	/// passed to the renderer.
	/// </summary>
	private string selectedTargetKey;

	/// <summary>
	/// Set while code changes grid selection or the edit-mode combo itself, so the user-facing
	/// handlers ignore those changes.
	/// </summary>
	private bool suppressTargetEvents;

	/// <summary>
	/// Narrows Intersection mode to one node's targets; null shows the targets of every node.
	/// </summary>
	private long? selectedNodeId;

	/// <summary>
	/// Blocks RefreshTargets while a target cell commit runs ResetResults, because replacing
	/// ItemsSource mid-commit would drop the edited row; the rebuild comes later from
	/// QueueTargetRefresh.
	/// </summary>
	private bool isCommittingTargetEdit;

	private bool targetRefreshQueued;

	/// <summary>
	/// Captured on the canvas mouse-down preview and read and cleared by OnMapTool, since the tool
	/// event itself carries only the label.
	/// </summary>
	private bool isDoubleClick;

	/// <summary>
	/// Driving side used for the last render; null before the first render, so OnWindowActivated
	/// redraws when the shared setting differs or nothing was drawn.
	/// </summary>
	private bool? renderedLeftHand;

	private bool isBusy;

	private readonly NetworkSession workspace;

	/// <summary>
	/// Non-null exactly while a planning or fit task runs; every entry point treats it as the busy
	/// guard, and ReportProgress compares it by reference to drop progress from a finished run.
	/// </summary>
	private CancellationTokenSource cancellation;

	/// <summary>
	/// Makes ResetResults a no-op while a saved session is being restored, so setting controls
	/// during the restore does not wipe the loaded fit.
	/// </summary>
	private bool isLoadingSession;

	/// <summary>
	/// Latched by EnsureCurrent once the VISSIM network or analysis time changed; only LoadSession
	/// clears it, and while set no solve can start.
	/// </summary>
	private bool isStale;

	private List<SynchroVissimBoundaryAssociation> boundaryAssociations = [];

	private bool isDirty;

	/// <summary>
	/// Maps each demand column to its index in a row's Cells; the Origin, Sum and Target columns
	/// are absent, which is how edits to them are rejected.
	/// </summary>
	private readonly Dictionary<DataGridColumn, int> columnIndexByColumn = [];

	private List<ODMatrixDataGridRow> matrixRows = [];

	/// <summary>
	/// Renderer state shared across RenderNetwork calls.
	/// </summary>
	private readonly NetworkRenderer.RenderState renderState = new NetworkRenderer.RenderState();

	/// <summary>
	/// Snapshot of the demand, locks and settings taken on the UI thread before Task.Run, so the
	/// worker never reads controls or the live matrix.
	/// </summary>
	private sealed class SolverRunContext
	{
		public NetworkODMESession session;

		public double[,] demand;

		public bool[,] locks;

		public int maxPaths;

		public double detourFactor;

		public CancellationTokenSource cancelSource;

		public OdMatrixWindow owner;

		public double maxCountDifference;

		internal NetworkODMEProblem BuildProblem()
		{
			return session.BuildProblem(demand, locks, maxPaths, detourFactor, cancelSource.Token);
		}

		internal void ReportProgress(NumericValues progress)
		{
			// Progress posted after the run ended, or after a newer run replaced the field, no
			// longer matches this source and is ignored.
			if (owner.cancellation == cancelSource)
			{
				// Progress<T> created on the UI thread posts this callback back to that thread, so
				// setting controls here is allowed.
				owner.progressBar.Value = 100.0 * progress.GetLeftIndex() / progress.GetRightIndex();
				owner.messageText.Text = "Optimizing fit... pass " + progress.GetLeftIndex() + " of " + progress.GetLeftWeight().ToString("0.###") + ".";
			}
		}
	}

	/// <summary>
	/// Side-panel entry for one locked or excluded ordered pair; Summary is the ListBox's
	/// DisplayMemberPath.
	/// </summary>
	private sealed class OdPairItem
	{
		private long originZoneId;

		private long destinationZoneId;

		private string summary;

		public long GetOriginZoneId()
		{
			return originZoneId;
		}

		public void SetOriginZoneId(long value)
		{
			originZoneId = value;
		}

		public long GetDestinationZoneId()
		{
			return destinationZoneId;
		}

		public void SetDestinationZoneId(long value)
		{
			destinationZoneId = value;
		}

		public string Summary
		{
			get
			{
				return summary;
			}
			set
			{
				summary = value;
			}
		}
	}

	/// <summary>
	/// Predicate used by UpdateSelectedPair to remove any existing exclusion of the selected
	/// ordered pair before re-adding it, keeping at most one entry per pair.
	/// </summary>
	private sealed class ExcludedPairEdit
	{
		public long originZone;

		public long destinationZone;

		internal bool MatchesPair(NetworkODMEExcludedPair pair)
		{
			return pair != null && pair.OriginZone == originZone && pair.DestinationZone == destinationZone;
		}
	}

	private sealed partial class OwnerWindowHook
	{
		public Window owner;

		public OdMatrixWindow host;
	}

	/// <summary>
	/// Pairs the planned problem and progress sink with the run snapshot; RunFit executes on a
	/// worker thread and honours the run's cancellation token.
	/// </summary>
	private sealed class FitRunContext
	{
		public NetworkODMEProblem problem;

		public IProgress<NumericValues> progress;

		public SolverRunContext run;

		internal NetworkODMEResult RunFit()
		{
			return run.session.Fit(problem, run.cancelSource.Token, progress, run.maxCountDifference);
		}
	}

	/// <summary>
	/// Grid row over one NetworkODMETarget; only Assigned raises change notifications, so Name,
	/// node IDs and count choices stay as RefreshTargets built them, while edits to the target's
	/// own properties go straight to the shared target object.
	/// </summary>
	private sealed class TargetRow : INotifyPropertyChanged
	{
		private NetworkODMETarget target;

		private string name;

		private string convertedLink;

		private long? upstreamNodeId;

		private long? movementNodeId;

		private long? downstreamNodeId;

		private List<DistanceMarker> countSectionChoices;

		private string selectedCountSectionKey;

		private double? assigned;

		private PropertyChangedEventHandler propertyChanged;

		public NetworkODMETarget Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string ConvertedLink
		{
			get
			{
				return convertedLink;
			}
			set
			{
				convertedLink = value;
			}
		}

		public long? UpstreamNodeId
		{
			get
			{
				return upstreamNodeId;
			}
			set
			{
				upstreamNodeId = value;
			}
		}

		public long? MovementNodeId
		{
			get
			{
				return movementNodeId;
			}
			set
			{
				movementNodeId = value;
			}
		}

		public long? DownstreamNodeId
		{
			get
			{
				return downstreamNodeId;
			}
			set
			{
				downstreamNodeId = value;
			}
		}

		public List<DistanceMarker> CountSectionChoices
		{
			get
			{
				return countSectionChoices;
			}
			set
			{
				countSectionChoices = value;
			}
		}

		public string SelectedCountSectionKey
		{
			get
			{
				return selectedCountSectionKey;
			}
			set
			{
				selectedCountSectionKey = value;
			}
		}

		public double? Assigned
		{
			get
			{
				return assigned;
			}
			set
			{
				assigned = value;
				// Difference and the display value depend on Assigned, so their cells are told to
				// refresh as well.
				propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Assigned"));
				propertyChanged?.Invoke(this, new PropertyChangedEventArgs("AssignedCountDisplay"));
				propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Difference"));
			}
		}

		/// <summary>
		/// Lock-free add: the compare-and-swap loop retries when another thread replaced the
		/// delegate between the read and the write, so no subscription is lost.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler previous;
				do
				{
					previous = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref propertyChanged, combined, previous);
				}
				while ((object)current != previous);
			}
			remove
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler previous;
				do
				{
					previous = current;
					PropertyChangedEventHandler removed = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref propertyChanged, removed, previous);
				}
				while ((object)current != previous);
			}
		}

		/// <summary>
		/// Null unless both values exist; for example assigned 120 against target 100 gives 20.
		/// </summary>
		public double? Difference
		{
			get
			{
				double? assignedValue = Assigned;
				double? targetValue = Target.Target;
				if (!(assignedValue.HasValue & targetValue.HasValue))
				{
					return null;
				}
				return assignedValue.GetValueOrDefault() - targetValue.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Null unless the target is positive, which avoids dividing by zero; with assigned 120 and
		/// target 100 the difference 20 becomes 20 percent.
		/// </summary>
		public double? DifferencePercent
		{
			get
			{
				double? targetValue = Target.Target;
				if (!(targetValue.GetValueOrDefault() > 0.0 & targetValue.HasValue))
				{
					return null;
				}
				double? difference = Difference;
				double? scaled = difference.HasValue ? 100.0 * difference.GetValueOrDefault() : null;
				double? divisor = Target.Target;
				if (!(scaled.HasValue & divisor.HasValue))
				{
					return null;
				}
				return scaled.GetValueOrDefault() / divisor.GetValueOrDefault();
			}
		}
	}

	/// <summary>
	/// Filters targets for the current edit mode and builds their rows, filling Assigned from the
	/// chosen fit result.
	/// </summary>
	private sealed class TargetRowFactory
	{
		public EditMode mode;

		public NetworkODMEResult result;

		public OdMatrixWindow owner;

		internal bool IncludesTarget(NetworkODMETarget target)
		{
			if (mode == EditMode.Link)
			{
				return target.Kind == NetworkODMETargetKind.Link;
			}
			if (mode == EditMode.OD)
			{
				return target.Kind == NetworkODMETargetKind.Origin || target.Kind == NetworkODMETargetKind.Destination;
			}
			// Intersection mode shows targets whose Kind is the enum default, narrowed to
			// selectedNodeId when a node is chosen.
			return target.Kind == default(NetworkODMETargetKind) && (!owner.selectedNodeId.HasValue || target.NodeId == owner.selectedNodeId.Value);
		}

		internal TargetRow CreateRow(NetworkODMETarget target)
		{
			TargetMatcher matcher = new TargetMatcher();
			matcher.target = target;
			long? upstreamNode = null;
			long? movementNode = matcher.target.NodeId;
			long? downstreamNode = null;
			// Synchro turn targets carry "upstream-node-downstream" in MovementKey; "101-102-103"
			// yields upstream 101, movement node 102, downstream 103, and any other shape keeps
			// NodeId as the movement node with no neighbours.
			if (!owner.session.IsVissim && matcher.target.Kind == NetworkODMETargetKind.Turn)
			{
				string[] parts = matcher.target.MovementKey?.Split('-');
				if (parts != null && parts.Length == 3 && long.TryParse(parts[0], out var first) && long.TryParse(parts[1], out var second) && long.TryParse(parts[2], out var third))
				{
					upstreamNode = first;
					movementNode = second;
					downstreamNode = third;
				}
			}
			// Only default-kind targets look up an edge, matched on MovementKey, for the flow
			// fallback below.
			NetworkODMEEdge edge = ((matcher.target.Kind == default(NetworkODMETargetKind)) ? owner.session.Edges.FirstOrDefault(matcher.MatchesMovement) : null);
			// A fit row with the same Key gives the assigned value directly; otherwise an included
			// target with a matching edge takes that edge's flow, or 0 when the result holds no
			// flow for the edge.
			double? assigned = result?.Rows.FirstOrDefault(matcher.MatchesTarget)?.Assigned;
			if (!assigned.HasValue && result != null && edge != null && matcher.target.Included)
			{
				assigned = (result.EdgeFlows.TryGetValue(edge.Id, out var flow) ? flow : 0.0);
			}
			// Null when the session has no Original network; the name then falls back to the raw
			// movement key.
			SynchroNode synchroNode = owner.session.Original?.Nodes[matcher.target.NodeId];
			string selectedKey;
			// The NONE marker is chosen only when the target requires a count position, already
			// has one, and its key is the apply-all marker; otherwise the stored key is used, or
			// apply-all when none is stored.
			if (!matcher.target.CountPositionMeters.HasValue || matcher.target.CountSectionKey != "{{APPLY_ALL}}" || !matcher.target.RequiresCountPosition)
			{
				selectedKey = matcher.target.CountSectionKey ?? "{{APPLY_ALL}}";
			}
			else
			{
				selectedKey = "{{NONE}}";
			}
			// Default-kind targets are named by the Synchro turn label when the node has one,
			// other kinds by their Kind; ConvertedLink and count-section choices are filled for
			// VISSIM sessions only.
			return new TargetRow
			{
				Target = matcher.target,
				Name = ((matcher.target.Kind == default(NetworkODMETargetKind)) ? ((synchroNode != null && synchroNode.TurnLabel.TryGetValue(matcher.target.MovementKey, out var label)) ? label : matcher.target.MovementKey) : matcher.target.Kind.ToString()),
				UpstreamNodeId = upstreamNode,
				MovementNodeId = movementNode,
				DownstreamNodeId = downstreamNode,
				ConvertedLink = (owner.session.IsVissim ? string.Join(":", matcher.target.EntryEdges) : string.Empty),
				CountSectionChoices = ((owner.session.IsVissim && matcher.target.Kind == NetworkODMETargetKind.Link) ? owner.session.GetVissimCountSectionChoices(matcher.target) : null),
				SelectedCountSectionKey = selectedKey,
				Assigned = assigned
			};
		}
	}

	private sealed partial class EstimatedOdContext
	{
		public NetworkODMEResult result;

		public int zoneCount;
	}

	private sealed class TargetMatcher
	{
		public NetworkODMETarget target;

		internal bool MatchesMovement(NetworkODMEEdge edge)
		{
			return edge.MovementKey == target.MovementKey;
		}

		internal bool MatchesTarget(NetworkODMEFitRow row)
		{
			return row.Key == target.Key;
		}
	}

	/// <summary>
	/// Built once per RefreshBoundaryGrid with the lookups CreateChoiceRow needs, so that method
	/// can be passed straight to Select.
	/// </summary>
	private sealed class BoundaryRowFactory
	{
		public Dictionary<string, NetworkODMELinkVolumes> linkVolumesByKey;

		public VISSIMNetwork network;

		public bool hasTopologyWarning;

		public OdMatrixWindow owner;

		public Dictionary<string, double> flowByKey;

		public string selectedKey;

		internal BoundaryRow CreateChoiceRow(SynchroVissimBoundaryAssociation association)
		{
			// Link volumes are keyed by "from:to" UpstreamKey; a missing entry leaves the row's
			// name and target empty.
			string upstreamKey = association.FromNodeId + ":" + association.ToNodeId;
			linkVolumesByKey.TryGetValue(upstreamKey, out NetworkODMELinkVolumes volumes);
			string status = BoundaryAssociations.DescribeLinkStatus(association, network, hasTopologyWarning, owner.boundaryAssociations);
			// With no recorded fingerprint there is nothing to compare against, so a
			// different-network verdict is shown as unverified.
			if (status == "MAPPING FILE WAS CREATED FOR A DIFFERENT VISSIM NETWORK." && owner.mappingSignature == null)
			{
				status = "BINDING UNVERIFIED";
			}
			BoundaryRow row = new BoundaryRow();
			row.SetAssociation(association);
			row.DisplayName = volumes?.Name;
			// Origin boundaries take the link's downstream target and destination boundaries its
			// upstream target.
			row.Target = ((association.Role == "Origin") ? volumes?.DownstreamTarget : volumes?.UpstreamTarget);
			// Assigned stays empty unless the accepted result produced a flow for this
			// association's key.
			row.Assigned = (flowByKey.TryGetValue(association.Key, out var flow) ? flow : null);
			row.Status = status;
			return row;
		}

		internal bool MatchesSelectedKey(BoundaryRow row)
		{
			return row.Key == selectedKey;
		}
	}

	/// <summary>
	/// Reads one cell of the accepted matrix at the current row; the loop advances row on the
	/// shared instance, so each Select must be materialised before the row changes.
	/// </summary>
	private sealed class EstimatedColumnSource
	{
		public int row;

		public EstimatedOdContext context;

		internal double ColumnValue(int column)
		{
			return context.result.Matrix[row, column];
		}
	}

	private sealed partial class NewSessionContext
	{
		public VISSIMNetwork network;

		public int workingStart;

		public string vehicleClass;

		public NetworkODMESession session;
	}

	/// <summary>
	/// Grid row over one boundary association; the VissimLinkId setter writes through, so an edited
	/// grid cell changes the stored association directly.
	/// </summary>
	private sealed class BoundaryRow
	{
		private SynchroVissimBoundaryAssociation association;

		private string displayName;

		private double? target;

		private double? assigned;

		private string status;

		public SynchroVissimBoundaryAssociation GetAssociation()
		{
			return association;
		}

		public void SetAssociation(SynchroVissimBoundaryAssociation value)
		{
			association = value;
		}

		public string Key => GetAssociation().Key;

		public string Role => GetAssociation().Role;

		public long ZoneId => GetAssociation().ZoneId;

		public long FromNodeId => GetAssociation().FromNodeId;

		public long ToNodeId => GetAssociation().ToNodeId;

		public long? VissimLinkId
		{
			get
			{
				return GetAssociation().VissimLinkId;
			}
			set
			{
				GetAssociation().VissimLinkId = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}

		public double? Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}

		public double? Assigned
		{
			get
			{
				return assigned;
			}
			set
			{
				assigned = value;
			}
		}

		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
	}

	/// <summary>
	/// Finds the link edge (never a turn edge) whose OriginalLinkKey equals the volume row's key,
	/// for reading its assigned flow.
	/// </summary>
	private sealed class LinkVolumeMatcher
	{
		public NetworkODMELinkVolumes volumes;

		internal bool MatchesLinkEdge(NetworkODMEEdge edge)
		{
			return !edge.IsTurn && edge.OriginalLinkKey == volumes.Key;
		}
	}

	private sealed partial class MapClickContext
	{
		public OdMatrixWindow owner;

		public NodeLabel request;

		public bool isDoubleClick;

		public Func<NetworkODMETarget, bool> targetFilter;
	}

	/// <summary>
	/// Dialog result and solver settings for a Synchro import; CreateSession runs on a worker
	/// thread and builds the network from the chosen file.
	/// </summary>
	private sealed class SynchroImportOptions
	{
		public OpenFileDialog dialog;

		public int maxPaths;

		public double detourFactor;

		public CancellationTokenSource cancelSource;

		internal NetworkODMESession CreateSession()
		{
			return NetworkODMESession.CreateSynchro(SynchroNetworkBuilder.BuildNetwork(dialog.FileName));
		}
	}

	private sealed class EstimatedValueSource
	{
		public int column;

		public EstimatedOdContext context;

		internal double ValueAt(int row)
		{
			return context.result.Matrix[row, column];
		}
	}

	/// <summary>
	/// One estimated-matrix row; the grid binds Values[i] per zone column, and the footer row
	/// reuses the type with Origin "Sum".
	/// </summary>
	private sealed class EstimatedODRow
	{
		public string Origin { get; set; }

		public double Sum { get; set; }

		public double[] Values { get; set; }
	}

	/// <summary>
	/// One OD cell in the editable grid; its background encodes kind, lock, exclusion and
	/// feasibility, then shades by value relative to the matrix maximum.
	/// </summary>
	private sealed class ODMatrixDataGridCell : INotifyPropertyChanged
	{
		private double? _value;

		private bool _isLocked;

		private double _maximum;

		private Brush _background;

		private bool _isExcluded;

		private bool _isFeasible = true;

		public bool IsExcluded
		{
			get
			{
				return _isExcluded;
			}
			set
			{
				if (_isExcluded != value)
				{
					_isExcluded = value;
					UpdateBackground();
					OnPropertyChanged("IsExcluded");
				}
			}
		}

		public bool IsFeasible
		{
			get
			{
				return _isFeasible;
			}
			set
			{
				_isFeasible = value;
				UpdateBackground();
				OnPropertyChanged("IsExcluded");
			}
		}

		/// <summary>
		/// Tooltip text, checked in the same order as the background: excluded first, then
		/// feasibility.
		/// </summary>
		public string EditHint
		{
			get
			{
				if (IsExcluded)
				{
					return "Excluded from ODME decision variables and path definition";
				}
				if (IsFeasible)
				{
					return "Right-click or press L to lock";
				}
				return "Locked or outside counted path support";
			}
		}

		public int MatrixRow { get; private set; }

		public int MatrixColumn { get; private set; }

		public string OriginZoneID { get; private set; }

		public string DestinationZoneID { get; private set; }

		public CellKind Kind { get; private set; }

		public double? Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Compares value and HasValue so a change from null to 0 counts as a change, while
				// setting the same number twice raises nothing.
				if (_value.GetValueOrDefault() != value.GetValueOrDefault() || _value.HasValue != value.HasValue)
				{
					_value = value;
					OnPropertyChanged("Value");
					UpdateBackground();
				}
			}
		}

		public bool IsLocked
		{
			get
			{
				return _isLocked;
			}
			set
			{
				if (_isLocked != value)
				{
					_isLocked = value;
					OnPropertyChanged("IsLocked");
					UpdateBackground();
				}
			}
		}

		public Brush Background
		{
			get
			{
				return _background;
			}
			private set
			{
				if (_background != value)
				{
					_background = value;
					OnPropertyChanged("Background");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ODMatrixDataGridCell(int matrixRow, int matrixColumn, string originZoneID, string destinationZoneID, CellKind kind, double value, bool isLocked)
		{
			MatrixRow = matrixRow;
			MatrixColumn = matrixColumn;
			OriginZoneID = originZoneID;
			DestinationZoneID = destinationZoneID;
			Kind = kind;
			_value = value;
			_isLocked = isLocked;
			UpdateBackground();
		}

		public void SetMaximum(double maximum)
		{
			if (_maximum != maximum)
			{
				_maximum = maximum;
				UpdateBackground();
			}
		}

		/// <summary>
		/// Precedence is Sum row, Target row, locked, excluded, infeasible, then heat shading, so a
		/// locked cell shows red even when it is also excluded.
		/// </summary>
		private void UpdateBackground()
		{
			if (Kind == CellKind.Sum)
			{
				Background = Brushes.Ivory;
				return;
			}
			if (Kind == CellKind.Target)
			{
				Background = Brushes.LightBlue;
				return;
			}
			if (IsLocked)
			{
				Background = Brushes.Red;
				return;
			}
			if (IsExcluded)
			{
				Background = Brushes.Gainsboro;
				return;
			}
			if (!IsFeasible)
			{
				Background = Brushes.LightGray;
				return;
			}
			// Value as a fraction of the matrix maximum, clamped to 0..1; 0 when the maximum is
			// not positive or the value is null. For example 30 with a maximum of 120 gives 0.25.
			double ratio = ((!(_maximum <= 0.0) && Value.HasValue) ? Math.Max(0.0, Math.Min(1.0, Value.Value / _maximum)) : 0.0);
			Color whiteSmoke = Colors.WhiteSmoke;
			Color darkGreen = Colors.DarkGreen;
			// Blends each channel linearly from WhiteSmoke at 0 toward DarkGreen at 1.
			Color color = Color.FromRgb(InterpolateColor(whiteSmoke.R, darkGreen.R, ratio), InterpolateColor(whiteSmoke.G, darkGreen.G, ratio), InterpolateColor(whiteSmoke.B, darkGreen.B, ratio));
			SolidColorBrush solidColorBrush = new SolidColorBrush(color);
			// A frozen brush cannot change afterwards, which lets WPF skip change tracking for it.
			solidColorBrush.Freeze();
			Background = solidColorBrush;
		}

		private static byte InterpolateColor(byte start, byte end, double ratio)
		{
			// Linear blend rounded to a byte; for start 245, end 0 and ratio 0.25 this gives 245 −
			// 61.25 = 183.75, rounded to 184.
			return (byte)Math.Round(start + (end - start) * ratio);
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// One grid row; demand rows carry their 1-based matrix row, footer rows use 0 and are not
	/// editable.
	/// </summary>
	private sealed class ODMatrixDataGridRow : INotifyPropertyChanged
	{
		private double? _sum;

		private double? _target;

		public int MatrixRow { get; private set; }

		public string OriginLabel { get; private set; }

		public bool IsDemandRow { get; private set; }

		public List<ODMatrixDataGridCell> Cells { get; private set; }

		public double? Sum
		{
			get
			{
				return _sum;
			}
			set
			{
				if (_sum.GetValueOrDefault() != value.GetValueOrDefault() || _sum.HasValue != value.HasValue)
				{
					_sum = value;
					OnPropertyChanged("Sum");
				}
			}
		}

		public double? Target
		{
			get
			{
				return _target;
			}
			set
			{
				if (_target.GetValueOrDefault() != value.GetValueOrDefault() || _target.HasValue != value.HasValue)
				{
					_target = value;
					OnPropertyChanged("Target");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ODMatrixDataGridRow(int matrixRow, string originLabel, bool isDemandRow)
		{
			MatrixRow = matrixRow;
			OriginLabel = originLabel;
			IsDemandRow = isDemandRow;
			Cells = new List<ODMatrixDataGridCell>();
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	private enum CellKind
	{
		Demand,
		Sum,
		Target
	}

	internal OdMatrixWindow(NetworkSession workspace)
	{
		// A null workspace fails here, before any control exists.
		this.workspace = workspace ?? throw new ArgumentNullException("workspace");
		InitializeComponent();
		if (AppInfo2.ShouldHideScale())
		{
			mapControl.ClearScaleLabel();
		}
		HookMapEvents();
		// Hooking the owner's Closing waits for SourceInitialized, by which point Owner has been
		// read into the hook.
		base.SourceInitialized += OnWindowSourceInitialized;
		UpdateAnalysisTimeText();
	}

	/// <summary>
	/// Rebuilds associations from the session alone and forgets the fingerprint; VISSIM sessions
	/// hide the mapping tab, and if it was selected the view moves to the results tab so no hidden
	/// tab stays active.
	/// </summary>
	private void ResetBoundaryAssociations(NetworkODMESession newSession)
	{
		boundaryAssociations = AssociationBuilder.BuildAssociations(newSession, null);
		mappingSignature = null;
		synchroTab.Visibility = (newSession.IsVissim ? Visibility.Collapsed : Visibility.Visible);
		if (newSession.IsVissim && mainTabs.SelectedItem == synchroTab)
		{
			mainTabs.SelectedItem = resultsTab;
		}
		RefreshBoundaryGrid();
	}

	private bool CommitBoundaryEdits()
	{
		// Commits the cell, then the row; false means validation kept the edit open, and callers
		// stop rather than act on uncommitted data.
		return boundaryGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true) && boundaryGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
	}

	private void RefreshBoundaryGrid()
	{
		BoundaryRowFactory factory = new BoundaryRowFactory();
		factory.owner = this;
		// Called early from control events, before the grid exists or a session is loaded.
		if (boundaryGrid == null || session == null)
		{
			return;
		}
		if (session.IsVissim)
		{
			boundaryGrid.ItemsSource = null;
			boundarySummaryText.Text = string.Empty;
			return;
		}
		factory.network = workspace.GetNetwork();
		// A topology warning needs an open network and a recorded fingerprint that differs from
		// that network's hash.
		factory.hasTopologyWarning = factory.network != null && mappingSignature != null && BoundaryAssociations.ComputeNetworkHash(factory.network) != mappingSignature;
		// ToDictionary throws on a duplicate UpstreamKey, so each link volume row must have a
		// distinct key.
		factory.linkVolumesByKey = session.GetLinkVolumes(false).ToDictionary((NetworkODMELinkVolumes volumes) => volumes.UpstreamKey);
		// Without an accepted result every Assigned cell stays blank.
		factory.flowByKey = (hasAcceptedResult ? BoundaryAssociations.ComputeFlowByLink(session, session.AcceptedResult) : new Dictionary<string, double>());
		// Rows are rebuilt as new objects, so the selection is carried across by Key.
		factory.selectedKey = (boundaryGrid.SelectedItem as BoundaryRow)?.Key;
		List<BoundaryRow> list = boundaryAssociations.Select(factory.CreateChoiceRow).ToList();
		suppressBoundarySelection = true;
		try
		{
			boundaryGrid.ItemsSource = list;
			boundaryGrid.SelectedItem = list.FirstOrDefault(factory.MatchesSelectedKey);
		}
		finally
		{
			suppressBoundarySelection = false;
		}
		// For example 10 associations with 7 valid link IDs reads "10 boundary associations; 7
		// ready; 3 need VISSIM IDs", shown orange because some are missing.
		int ready = list.Count((BoundaryRow row) => AppInfo2.IsValidLinkId(row.VissimLinkId));
		int missing = list.Count - ready;
		boundarySummaryText.Text = list.Count + " boundary associations; " + ready + " ready; " + missing + " need VISSIM IDs" + (factory.hasTopologyWarning ? "; binding verified with topology warnings." : ((factory.network == null) ? "; imported mapping." : "."));
		boundarySummaryText.Foreground = ((missing == 0) ? Brushes.DarkGreen : Brushes.DarkOrange);
	}

	private void QueueBoundaryRefresh()
	{
		if (!boundaryRefreshQueued)
		{
			boundaryRefreshQueued = true;
			// Background priority lets the grid finish its current commit before the refresh
			// replaces its ItemsSource.
			base.Dispatcher.BeginInvoke(new Action(FlushBoundaryRefresh), DispatcherPriority.Background);
		}
	}

	private void OnBoundaryCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
	{
		// Only committed edits count; cancelled edits and the edit events raised during a refresh
		// are ignored.
		if (suppressBoundarySelection || e.EditAction != DataGridEditAction.Commit)
		{
			return;
		}
		isDirty = true;
		// The first edit made while a network is open binds the mapping to that network's
		// fingerprint.
		if (mappingSignature == null && workspace.GetNetwork() != null)
		{
			mappingSignature = BoundaryAssociations.ComputeNetworkHash(workspace.GetNetwork());
		}
		QueueBoundaryRefresh();
	}

	private void OnBoundarySelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (suppressBoundarySelection || !(boundaryGrid.SelectedItem is BoundaryRow row) || session == null)
		{
			return;
		}
		// Highlights the Synchro link behind the boundary, keyed by "from:to" in KeyBuilder's
		// form, and clears any pair arrow.
		selectedTargetKey = KeyBuilder.FormatKey(row.FromNodeId + ":" + row.ToNodeId);
		selectedPairKey = null;
		RenderNetwork(zoomToFit: false);
	}

	private void OnImportMappingClick(object sender, RoutedEventArgs e)
	{
		// Mapping belongs to Synchro sessions only, and a pending grid edit must commit first.
		if ((session?.IsVissim ?? true) || !CommitBoundaryEdits())
		{
			return;
		}
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Title = "Import synchro/VISSIM boundary mapping",
			Filter = "Mapping files (*.od3;*.vmap.json;*.json)|*.od3;*.vmap.json;*.json|All files (*.*)|*.*",
			RestoreDirectory = true
		};
		if (!openFileDialog.ShowDialog(this).GetValueOrDefault())
		{
			return;
		}
		try
		{
			BoundaryImportResult import = new BoundaryImportResult();
			// Files over 1,048,576 bytes are refused before the whole file is read into memory.
			if (new FileInfo(openFileDialog.FileName).Length > 1048576)
			{
				throw new InvalidDataException("Mapping file must be 1MB or smaller.");
			}
			// Parsed against the current associations; the returned entries carry the link IDs to
			// copy over.
			List<SynchroVissimBoundaryAssociation> list = BoundaryAssociations.ParseBoundaryAssociations(File.ReadAllText(openFileDialog.FileName), boundaryAssociations);
			import.boundaryByKey = boundaryAssociations.ToDictionary((SynchroVissimBoundaryAssociation association) => association.Key);
			// The confirmation lists up to six unmatched entries and appends ", ..." whenever more
			// than six associations were parsed.
			int ready = list.Count(import.IsReady);
			string missingNames = string.Join(", ", list.Where(import.IsUnmatched).Take(6).Select(import.Describe));
			string question = list.Count + " associations; " + ready + " have IDs; " + missingNames + ((list.Count > 6) ? ", ..." : string.Empty) + ". Import?";
			if (MessageBox.Show(this, question, "Synchro/VISSIM mapping", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
			{
				return;
			}
			// Each parsed key must exist among the current associations; a missing key throws here
			// and ends in the error box below, after the preceding entries were already copied.
			foreach (SynchroVissimBoundaryAssociation item in list)
			{
				import.boundaryByKey[item.Key].VissimLinkId = item.VissimLinkId;
			}
			if (mappingSignature == null && workspace.GetNetwork() != null)
			{
				mappingSignature = BoundaryAssociations.ComputeNetworkHash(workspace.GetNetwork());
			}
			isDirty = true;
			RefreshBoundaryGrid();
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, ex.Message, "Mapping import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}

	private void OnAssignSelectedLinkClick(object sender, RoutedEventArgs e)
	{
		if ((session?.IsVissim ?? true) || !CommitBoundaryEdits() || !(boundaryGrid.SelectedItem is BoundaryRow row))
		{
			return;
		}
		VISSIMNetwork vissimNetwork = workspace.GetNetwork();
		// The link ID comes from AppState.GetTick() and is accepted only if the open network
		// contains a link with that ID.
		long linkId = AppState.GetTick();
		if (vissimNetwork == null || !vissimNetwork.Links.ContainsKey(linkId))
		{
			MessageBox.Show(this, "Open the matching converted VISSIM LAYOUT first.", "Mapping mismatch", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			return;
		}
		row.GetAssociation().VissimLinkId = linkId;
		if (mappingSignature == null)
		{
			mappingSignature = BoundaryAssociations.ComputeNetworkHash(vissimNetwork);
		}
		isDirty = true;
		RefreshBoundaryGrid();
	}

	private void OnValidateMappingClick(object sender, RoutedEventArgs e)
	{
		// Commits first so the summary reflects the value just typed, then copies the summary into
		// the main message line.
		if (CommitBoundaryEdits())
		{
			RefreshBoundaryGrid();
			messageText.Text = boundarySummaryText.Text;
		}
	}

	private void OnRebindMappingClick(object sender, RoutedEventArgs e)
	{
		VISSIMNetwork vissimNetwork = workspace.GetNetwork();
		// VISSIM sessions, no session or no open network all end here with the unverified message.
		if ((session?.IsVissim ?? true) || vissimNetwork == null || !CommitBoundaryEdits())
		{
			messageText.Text = "Current VISSIM LAYOUT fingerprint could not be verified.";
			return;
		}
		string signature = BoundaryAssociations.ComputeNetworkHash(vissimNetwork);
		// Replacing a different stored fingerprint needs confirmation, defaulting to No; a missing
		// or equal fingerprint rebinds silently.
		if (mappingSignature != null && mappingSignature != signature && MessageBox.Show(this, "Fingerprint differs from the saved mapping. Rebind all rows to this open network?", "Mapping mismatch", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
		{
			return;
		}
		mappingSignature = signature;
		isDirty = true;
		RefreshBoundaryGrid();
	}

	/// <summary>
	/// Rebuilds columns and rows from scratch; the rows are new objects, so the pair key is cleared
	/// and the side panel refreshed at the end.
	/// </summary>
	private void ShowMatrix(TrafficAssignment assignment)
	{
		displayedMatrix = assignment;
		selectedPairKey = null;
		matrixRows = new List<ODMatrixDataGridRow>();
		sumRow = null;
		targetRow = null;
		columnIndexByColumn.Clear();
		matrixGrid.Columns.Clear();
		matrixGrid.ItemsSource = null;
		if (assignment?.GetDemand() == null)
		{
			statusText.Text = "Create/import a zone set and matrix to begin OD editing.";
			return;
		}
		ODDemandMatrix odDemandMatrix = assignment.GetDemand();
		int length = assignment.GetZoneCount();
		// Targets are checked before UpdateSum; when present they add a Target column and a Target
		// footer row.
		bool hasTargets = odDemandMatrix.RowTargetSum > 0.0 || odDemandMatrix.ColumnTargetSum > 0.0;
		// UpdateSum refreshes the row and column sums held at index 0, which feed the Sum column
		// and the Sum row.
		odDemandMatrix.UpdateSum();
		double maximum = MaxDemand(assignment);
		AddTextColumn("Origin", "OriginLabel", 75.0, readOnly: true, null);
		AddTextColumn("Sum", "Sum", 70.0, readOnly: true, "Right");
		// Origin and Sum stay visible while scrolling; they are also why FocusMatrixCell offsets
		// zone columns by two.
		matrixGrid.FrozenColumnCount = 2;
		for (int i = 1; i <= length; i++)
		{
			// Grid zone column i-1 maps to matrix column i; with zoneIds [_, 10, 20, 30], column
			// "20" is Cells index 1 and matrix column 2.
			DataGridTemplateColumn dataGridTemplateColumn = CreateDemandColumn(assignment.zoneIds[i].ToString(), i - 1);
			matrixGrid.Columns.Add(dataGridTemplateColumn);
			columnIndexByColumn.Add(dataGridTemplateColumn, i - 1);
		}
		if (hasTargets)
		{
			AddTextColumn("Target", "Target", 75.0, readOnly: true, "Right");
		}
		for (int j = 1; j <= length; j++)
		{
			ODMatrixDataGridRow item = new ODMatrixDataGridRow(j, assignment.zoneIds[j].ToString(), isDemandRow: true)
			{
				Sum = odDemandMatrix[j, 0],
				Target = (hasTargets ? new double?(odDemandMatrix.RowTarget[j]) : null)
			};
			for (int k = 1; k <= length; k++)
			{
				ODMatrixDataGridCell cell = new ODMatrixDataGridCell(j, k, assignment.zoneIds[j].ToString(), assignment.zoneIds[k].ToString(), CellKind.Demand, odDemandMatrix[j, k], odDemandMatrix.FixDemand[j, k]);
				cell.SetMaximum(maximum);
				// Feasibility applies only when the session's own matrix is shown and a problem
				// exists; Feasible is indexed from 0, hence the shift by one.
				if (assignment == matrixNetwork && problem?.Feasible != null)
				{
					cell.IsFeasible = problem.Feasible[j - 1, k - 1];
				}
				cell.IsExcluded = IsExcludedPair(assignment.zoneIds[j], assignment.zoneIds[k]);
				item.Cells.Add(cell);
			}
			matrixRows.Add(item);
		}
		sumRow = new ODMatrixDataGridRow(0, "Sum", isDemandRow: false);
		for (int l = 1; l <= length; l++)
		{
			sumRow.Cells.Add(new ODMatrixDataGridCell(0, l, string.Empty, assignment.zoneIds[l].ToString(), CellKind.Sum, odDemandMatrix[0, l], isLocked: false));
		}
		matrixRows.Add(sumRow);
		if (hasTargets)
		{
			targetRow = new ODMatrixDataGridRow(0, "Target", isDemandRow: false);
			for (int m = 1; m <= length; m++)
			{
				targetRow.Cells.Add(new ODMatrixDataGridCell(0, m, string.Empty, assignment.zoneIds[m].ToString(), CellKind.Target, odDemandMatrix.ColumnTarget[m], isLocked: false));
			}
			matrixRows.Add(targetRow);
		}
		matrixGrid.ItemsSource = matrixRows;
		statusText.Text = string.Format("OD demand matrix: {0} × {1}. Left column = origin; top row = destination. LIVE TOTALS are row and column sums. Right-click a cell to lock/unlock it; ODME will not change locked cells. Right-click an OD label to view it in the network.", length, length) + " Excluded pairs are grey/locked and excluded from the ODME variables. Ctrl+Shift+S saves.";
		RefreshPairList();
	}

	/// <summary>
	/// Shows only a converged accepted result whose matrix matches the current zone count, so a
	/// matrix from before a zone was added is not shown.
	/// </summary>
	private void ShowEstimatedMatrix()
	{
		EstimatedOdContext context = new EstimatedOdContext();
		if (estimatedGrid == null)
		{
			return;
		}
		estimatedGrid.ItemsSource = null;
		estimatedGrid.Columns.Clear();
		context.result = session?.AcceptedResult;
		if (context.result?.Fit?.Converged != true || context.result.Matrix == null)
		{
			// When the last run ended unconverged, the header says so instead of the empty-state
			// hint.
			estimatedHeaderText.Text = ((lastResult?.Fit?.Converged == false) ? "The last pass did not meet the convergence criterion. Final values are diagnostic only and were not accepted." : "Estimated OD matrix will appear here after optimization.");
			return;
		}
		context.zoneCount = session.Zones.Count;
		// Square check against the zone count; a size mismatch leaves the grid empty.
		if (context.result.Matrix.GetLength(0) != context.zoneCount || context.result.Matrix.GetLength(1) != context.zoneCount)
		{
			return;
		}
		estimatedGrid.Columns.Add(new DataGridTextColumn
		{
			Header = "Origin",
			Binding = new Binding("Origin"),
			Width = 80.0
		});
		estimatedGrid.Columns.Add(new DataGridTextColumn
		{
			Header = "Sum",
			Binding = new Binding("Sum")
			{
				StringFormat = "0.###"
			},
			Width = 85.0
		});
		for (int i = 0; i < context.zoneCount; i++)
		{
			estimatedGrid.Columns.Add(new DataGridTextColumn
			{
				Header = session.Zones[i].ToString(),
				Binding = new Binding(string.Format("Values[{0}]", i))
				{
					StringFormat = "0.###"
				},
				Width = 85.0
			});
		}
		List<EstimatedODRow> list = new List<EstimatedODRow>();
		EstimatedColumnSource source = new EstimatedColumnSource();
		source.context = context;
		for (source.row = 0; source.row < source.context.zoneCount; source.row++)
		{
			// ToArray materialises the row before source.row advances, since ColumnValue reads the
			// shared row field.
			double[] values = Enumerable.Range(0, source.context.zoneCount).Select(source.ColumnValue).ToArray();
			list.Add(new EstimatedODRow
			{
				Origin = session.Zones[source.row].ToString(),
				Sum = values.Sum(),
				Values = values
			});
		}
		// Footer row of per-zone column totals; its Sum is the grand total of the estimated
		// matrix.
		double[] totals = Enumerable.Range(0, context.zoneCount).Select(context.ColumnTotal).ToArray();
		list.Add(new EstimatedODRow
		{
			Origin = "Sum",
			Sum = totals.Sum(),
			Values = totals
		});
		estimatedGrid.ItemsSource = list;
		// The header says whether the grid shows the accepted converged matrix or an earlier one
		// kept after an unconverged run.
		estimatedHeaderText.Text = ((hasAcceptedResult && lastResult?.Fit?.Converged != false) ? "Converged estimated O/D matrix" : "Last converged estimated O/D matrix");
	}

	private void AddTextColumn(string header, string bindingPath, double width, bool readOnly, string alignment)
	{
		GridColumnFactory.AddTextColumn(matrixGrid, header, bindingPath, width, readOnly, alignment);
	}

	/// <summary>
	/// The display template comes from GridColumnFactory; the editing template holds a spin box
	/// (minimum 0) bound to the value and an "L" box bound to IsLocked, both updating the cell at
	/// once, while the matrix itself only changes when ApplyCellEdit runs at commit.
	/// </summary>
	private DataGridTemplateColumn CreateDemandColumn(string header, int index)
	{
		DataTemplate cellTemplate = GridColumnFactory.CreateCellTemplate(index, "Right", null, new Binding(string.Format("Cells[{0}].Value", index)));
		FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(StackPanel));
		frameworkElementFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
		frameworkElementFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
		FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(Xceed.Wpf.Toolkit.DoubleUpDown));
		frameworkElementFactory2.SetValue(FrameworkElement.WidthProperty, 58.0);
		frameworkElementFactory2.SetValue(Xceed.Wpf.Toolkit.Primitives.UpDownBase<double?>.MinimumProperty, 0.0);
		frameworkElementFactory2.SetBinding(Xceed.Wpf.Toolkit.Primitives.UpDownBase<double?>.ValueProperty, new Binding(string.Format("Cells[{0}].Value", index))
		{
			Mode = BindingMode.TwoWay,
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
		});
		FrameworkElementFactory frameworkElementFactory3 = new FrameworkElementFactory(typeof(CheckBox));
		frameworkElementFactory3.SetValue(ContentControl.ContentProperty, "L");
		frameworkElementFactory3.SetValue(FrameworkElement.MarginProperty, new Thickness(3.0, 0.0, 0.0, 0.0));
		frameworkElementFactory3.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		frameworkElementFactory3.SetValue(FrameworkElement.ToolTipProperty, "Lock this OD cell");
		frameworkElementFactory3.SetBinding(ToggleButton.IsCheckedProperty, new Binding(string.Format("Cells[{0}].IsLocked", index))
		{
			Mode = BindingMode.TwoWay,
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
		});
		frameworkElementFactory.AppendChild(frameworkElementFactory2);
		frameworkElementFactory.AppendChild(frameworkElementFactory3);
		DataTemplate dataTemplate = new DataTemplate
		{
			VisualTree = frameworkElementFactory
		};
		return new DataGridTemplateColumn
		{
			Header = header,
			Width = new DataGridLength(86.0),
			MinWidth = 75.0,
			CellTemplate = cellTemplate,
			CellEditingTemplate = dataTemplate
		};
	}

	private void OnMatrixBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
	{
		// Only demand rows in zone columns are editable; sum, target and label cells cancel the
		// edit.
		ODMatrixDataGridRow row = e.Row.Item as ODMatrixDataGridRow;
		if (row == null || !row.IsDemandRow || !columnIndexByColumn.ContainsKey(e.Column))
		{
			e.Cancel = true;
			return;
		}
		int key = columnIndexByColumn[e.Column];
		ODMatrixDataGridCell cell = row.Cells[key];
		// Excluded cells never edit; cells outside path support edit only when they are locked or
		// already hold a positive value.
		e.Cancel = cell.IsExcluded || (!cell.IsFeasible && !cell.IsLocked && cell.Value.GetValueOrDefault() <= 0.0 && cell.Value.HasValue);
	}

	private void OnMatrixPreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Plain L toggles the lock, except while typing in a text box, check box or spin box,
		// where the letter must reach the editor.
		if (e.Key != Key.L || Keyboard.Modifiers != ModifierKeys.None || e.OriginalSource is TextBoxBase || e.OriginalSource is CheckBox || e.OriginalSource is Xceed.Wpf.Toolkit.DoubleUpDown)
		{
			return;
		}
		e.Handled = ToggleCurrentLock();
	}

	/// <summary>
	/// Returns true whenever the current cell is a demand cell, even when the toggle is refused, so
	/// the key press counts as handled.
	/// </summary>
	private bool ToggleCurrentLock()
	{
		if (displayedMatrix?.GetDemand() != null && matrixGrid.CurrentCell.Column != null && matrixGrid.CurrentItem is ODMatrixDataGridRow row && row.IsDemandRow && columnIndexByColumn.TryGetValue(matrixGrid.CurrentCell.Column, out var value))
		{
			ODMatrixDataGridCell cell = row.Cells[value];
			if (cell.IsExcluded)
			{
				statusText.Text = "Excluded zone-pair cells cannot be locked.";
				return true;
			}
			// Same support rule as for editing; a lock can always be removed, but an empty
			// infeasible cell cannot gain one.
			if (!cell.IsFeasible && !cell.IsLocked && cell.Value.GetValueOrDefault() <= 0.0)
			{
				statusText.Text = "This cell is outside the counted mandatory-path support.";
				return true;
			}
			cell.IsLocked = !cell.IsLocked;
			ApplyCellEdit(row, value);
			return true;
		}
		return false;
	}

	private void OnMatrixCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
	{
		if (!(e.Row.Item is ODMatrixDataGridRow row) || !row.IsDemandRow || !columnIndexByColumn.TryGetValue(e.Column, out var value))
		{
			return;
		}
		// A cancelled edit restores the cell from the matrix, because the two-way bindings already
		// pushed the typed value into it.
		if (e.EditAction == DataGridEditAction.Cancel)
		{
			RevertCell(row, value);
		}
		else
		{
			ApplyCellEdit(row, value);
		}
	}

	/// <summary>
	/// Moves a committed cell value and lock into the demand matrix; null, NaN and infinite values
	/// revert, negatives are stored as 0 (typing -5 stores 0), and when neither value nor lock
	/// differs nothing is reset.
	/// </summary>
	private void ApplyCellEdit(ODMatrixDataGridRow row, int index)
	{
		if (displayedMatrix == null || displayedMatrix.GetDemand() == null || row == null || index < 0 || index >= row.Cells.Count)
		{
			return;
		}
		ODMatrixDataGridCell cell = row.Cells[index];
		if (!cell.Value.HasValue)
		{
			RevertCell(row, index);
			return;
		}
		ODDemandMatrix odDemandMatrix = displayedMatrix.GetDemand();
		double demand = Math.Max(0.0, cell.Value.Value);
		if (double.IsNaN(demand) || double.IsInfinity(demand))
		{
			RevertCell(row, index);
			return;
		}
		bool valueChanged = odDemandMatrix[cell.MatrixRow, cell.MatrixColumn] != demand;
		bool lockChanged = odDemandMatrix.FixDemand[cell.MatrixRow, cell.MatrixColumn] != cell.IsLocked;
		if (!valueChanged && !lockChanged)
		{
			return;
		}
		odDemandMatrix[cell.MatrixRow, cell.MatrixColumn] = demand;
		odDemandMatrix.FixDemand[cell.MatrixRow, cell.MatrixColumn] = cell.IsLocked;
		// Sums are recomputed before the cells refresh, so the Sum column and footer show the new
		// totals.
		odDemandMatrix.UpdateSum();
		RefreshMatrixCells();
		isDirty = true;
		// Any change to the start matrix invalidates the planned problem and every fit result.
		ResetResults();
		// The edited pair becomes the map highlight, replacing any target highlight.
		selectedPairKey = cell.OriginZoneID + ":" + cell.DestinationZoneID;
		SelectCell(cell);
		RenderNetwork(zoomToFit: false);
	}

	private void RevertCell(ODMatrixDataGridRow row, int index)
	{
		if (displayedMatrix != null && displayedMatrix.GetDemand() != null && row != null && index >= 0 && index < row.Cells.Count)
		{
			ODMatrixDataGridCell cell = row.Cells[index];
			ODDemandMatrix odDemandMatrix = displayedMatrix.GetDemand();
			cell.Value = odDemandMatrix[cell.MatrixRow, cell.MatrixColumn];
			cell.IsLocked = odDemandMatrix.FixDemand[cell.MatrixRow, cell.MatrixColumn];
		}
	}

	/// <summary>
	/// Updates the existing cell objects in place, so the grid keeps its rows and scroll position;
	/// the maximum is recomputed so shading rescales to the new largest value.
	/// </summary>
	private void RefreshMatrixCells()
	{
		if (displayedMatrix == null || displayedMatrix.GetDemand() == null)
		{
			return;
		}
		ODDemandMatrix odDemandMatrix = displayedMatrix.GetDemand();
		int length = displayedMatrix.GetZoneCount();
		double maximum = MaxDemand(displayedMatrix);
		foreach (ODMatrixDataGridRow item in matrixRows.Where((ODMatrixDataGridRow row) => row.IsDemandRow))
		{
			item.Sum = odDemandMatrix[item.MatrixRow, 0];
			foreach (ODMatrixDataGridCell cell in item.Cells)
			{
				cell.Value = odDemandMatrix[cell.MatrixRow, cell.MatrixColumn];
				cell.IsLocked = odDemandMatrix.FixDemand[cell.MatrixRow, cell.MatrixColumn];
				cell.IsExcluded = IsExcludedPair(displayedMatrix.zoneIds[cell.MatrixRow], displayedMatrix.zoneIds[cell.MatrixColumn]);
				cell.SetMaximum(maximum);
			}
		}
		if (sumRow != null)
		{
			for (int j = 1; j <= length; j++)
			{
				sumRow.Cells[j - 1].Value = odDemandMatrix[0, j];
			}
		}
		if (targetRow != null)
		{
			for (int k = 1; k <= length; k++)
			{
				targetRow.Cells[k - 1].Value = odDemandMatrix.ColumnTarget[k];
			}
		}
	}

	/// <summary>
	/// Scans zone cells only, leaving out the index-0 sums; an empty or all-zero matrix gives 0,
	/// which shades every cell with the base colour.
	/// </summary>
	private static double MaxDemand(TrafficAssignment assignment)
	{
		double maximum = 0.0;
		ODDemandMatrix odDemandMatrix = assignment.GetDemand();
		int count = assignment.GetZoneCount();
		for (int i = 1; i <= count; i++)
		{
			for (int j = 1; j <= count; j++)
			{
				maximum = Math.Max(maximum, odDemandMatrix[i, j]);
			}
		}
		return maximum;
	}

	private void OnMatrixCurrentCellChanged(object sender, EventArgs e)
	{
		if (displayedMatrix == null || !(matrixGrid.CurrentItem is ODMatrixDataGridRow row) || !row.IsDemandRow || matrixGrid.CurrentCell.Column == null || !columnIndexByColumn.TryGetValue(matrixGrid.CurrentCell.Column, out var value))
		{
			return;
		}
		if (value >= 0 && value < row.Cells.Count)
		{
			ODMatrixDataGridCell cell = row.Cells[value];
			SelectCell(cell);
			string pairKey = cell.OriginZoneID + ":" + cell.DestinationZoneID;
			// Re-renders only when the pair actually changed, since the grid raises this event
			// repeatedly for the same cell.
			if (!string.Equals(pairKey, selectedPairKey, StringComparison.Ordinal))
			{
				selectedPairKey = pairKey;
				selectedTargetKey = null;
				RenderNetwork(zoomToFit: false);
				RefreshPairList();
			}
		}
	}

	private void OnEstimatedCurrentCellChanged(object sender, EventArgs e)
	{
		// The footer row's Origin "Sum" does not parse as a number, so clicking it does nothing.
		if (session == null || !(estimatedGrid.CurrentItem is EstimatedODRow estimatedODRow) || !long.TryParse(estimatedODRow.Origin, out var origin))
		{
			return;
		}
		// Subtracting the Origin and Sum columns turns the grid column into a zone index; grid
		// column 2 is zone index 0.
		int index = estimatedGrid.Columns.IndexOf(estimatedGrid.CurrentCell.Column) - 2;
		if (index >= 0 && index < session.Zones.Count)
		{
			string pairKey = origin + ":" + session.Zones[index];
			if (!(pairKey == selectedPairKey))
			{
				selectedPairKey = pairKey;
				selectedTargetKey = null;
				RenderNetwork(zoomToFit: false);
			}
		}
	}

	/// <summary>
	/// Reads the session's exclusion list; no session or no list means no pair is excluded.
	/// </summary>
	private bool IsExcludedPair(long originZone, long destinationZone)
	{
		ExcludedPairMatcher matcher = new ExcludedPairMatcher();
		matcher.originZone = originZone;
		matcher.destinationZone = destinationZone;
		return session?.ExcludedPairs?.Any(matcher.MatchesPair) == true;
	}

	private void OnTogglePairsClick(object sender, RoutedEventArgs e)
	{
		// The same handler serves the toolbar button and the panel's Close button, toggling the
		// panel and its splitter together.
		bool show = logBorder.Visibility != Visibility.Visible;
		logBorder.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
		gridSplitter.Visibility = logBorder.Visibility;
		if (show)
		{
			RefreshPairList();
		}
	}

	private void OnPairSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (suppressPairSelection || !(pairListBox.SelectedItem is OdPairItem item))
		{
			return;
		}
		selectedOrigin = item.GetOriginZoneId();
		selectedDestination = item.GetDestinationZoneId();
		FocusMatrixCell(item.GetOriginZoneId(), item.GetDestinationZoneId());
		ShowSelectedPair();
	}

	/// <summary>
	/// Turns zone IDs into a matrixRows index and a grid column offset by the two frozen columns;
	/// with zoneIds [_, 10, 20, 30], pair 20→30 is row 1 and grid column 4.
	/// </summary>
	private void FocusMatrixCell(long originZone, long destinationZone)
	{
		if (matrixNetwork == null)
		{
			return;
		}
		int rowIndex = matrixNetwork.zoneIds.IndexOf(originZone) - 1;
		int columnIndex = matrixNetwork.zoneIds.IndexOf(destinationZone) - 1;
		if (rowIndex < 0 || columnIndex < 0 || rowIndex >= matrixRows.Count || columnIndex + 2 >= matrixGrid.Columns.Count)
		{
			return;
		}
		ODMatrixDataGridRow row = matrixRows[rowIndex];
		DataGridColumn dataGridColumn = matrixGrid.Columns[columnIndex + 2];
		matrixGrid.CurrentCell = new DataGridCellInfo(row, dataGridColumn);
		matrixGrid.ScrollIntoView(row, dataGridColumn);
		selectedPairKey = $"{originZone}:{destinationZone}";
		selectedTargetKey = null;
		RenderNetwork(zoomToFit: false);
	}

	/// <summary>
	/// Lists only excluded or locked pairs, each ordered pair once, and shows their count on the
	/// toolbar button.
	/// </summary>
	private void RefreshPairList()
	{
		if (pairListBox == null || estimateButton == null)
		{
			return;
		}
		if (matrixNetwork == null || session == null)
		{
			estimateButton.Content = "Target shares";
			pairListBox.ItemsSource = null;
			ShowSelectedPair();
			return;
		}
		List<long> zones = matrixNetwork.zoneIds.Skip(1).ToList();
		ODDemandMatrix odDemandMatrix = matrixNetwork.GetDemand();
		List<OdPairItem> items = new List<OdPairItem>();
		for (int i = 1; i <= zones.Count; i++)
		{
			for (int j = 1; j <= zones.Count; j++)
			{
				long originZone = zones[i - 1];
				long destinationZone = zones[j - 1];
				bool excluded = IsExcludedPair(originZone, destinationZone);
				if (!excluded && !odDemandMatrix.FixDemand[i, j])
				{
					continue;
				}
				OdPairItem item = new OdPairItem();
				item.SetOriginZoneId(originZone);
				item.SetDestinationZoneId(destinationZone);
				// For example "10→20 | locked 150 veh/h", or "10→20 | excluded" for an excluded
				// pair.
				item.Summary = originZone + "→" + destinationZone + " | " + (excluded ? "excluded" : ("locked " + odDemandMatrix[i, j].ToString("0.###", CultureInfo.CurrentCulture) + " veh/h"));
				items.Add(item);
			}
		}
		suppressPairSelection = true;
		try
		{
			pairListBox.ItemsSource = items;
			pairListBox.SelectedItem = items.FirstOrDefault(IsSelectedPair);
		}
		finally
		{
			suppressPairSelection = false;
		}
		estimateButton.Content = "Target shares (" + items.Count + ")";
		ShowSelectedPair();
	}

	private void ShowSelectedPair()
	{
		if (pairLabelText == null)
		{
			return;
		}
		if (!TryGetSelectedIndices(out var row, out var column))
		{
			pairLabelText.Text = "Select an OD cell";
			pairValueText.Text = "Choose a cell in the demand-matrix grid.";
			return;
		}
		ODDemandMatrix odDemandMatrix = matrixNetwork.GetDemand();
		bool excluded = IsExcludedPair(selectedOrigin.Value, selectedDestination.Value);
		pairLabelText.Text = "OD " + selectedOrigin + "→" + selectedDestination;
		pairValueText.Text = "Estimated demand: " + odDemandMatrix[row, column].ToString("0.###", CultureInfo.CurrentCulture) + " veh/h. " + (excluded ? "EXCLUDED FROM ODME." : (odDemandMatrix.FixDemand[row, column] ? "Locked." : "Optimization variable."));
		setValueTextBox.Text = odDemandMatrix[row, column].ToString(CultureInfo.CurrentCulture);
	}

	/// <summary>
	/// Yields 1-based matrix indices; IndexOf returns -1 for an unknown zone, and position 0 is not
	/// a zone slot, so both fail the greater-than-zero test.
	/// </summary>
	private bool TryGetSelectedIndices(out int row, out int column)
	{
		row = (column = -1);
		if (matrixNetwork == null || !selectedOrigin.HasValue || !selectedDestination.HasValue)
		{
			return false;
		}
		row = matrixNetwork.zoneIds.IndexOf(selectedOrigin.Value);
		column = matrixNetwork.zoneIds.IndexOf(selectedDestination.Value);
		return row > 0 && column > 0;
	}

	private void OnExcludePairClick(object sender, RoutedEventArgs e)
	{
		UpdateSelectedPair(exclude: true, lockCell: false, 0.0);
	}

	private void OnSetPairValueClick(object sender, RoutedEventArgs e)
	{
		if (!double.TryParse(setValueTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var result) || double.IsNaN(result) || double.IsInfinity(result) || result < 0.0)
		{
			MessageBox.Show(this, "Enter a finite, non-negative demand value.", "Invalid value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return;
		}
		UpdateSelectedPair(exclude: false, lockCell: true, result);
	}

	private void OnReleasePairClick(object sender, RoutedEventArgs e)
	{
		UpdateSelectedPair(exclude: false, lockCell: false, null);
	}

	/// <summary>
	/// Three actions share this path: exclude adds an exclusion, zeroes and unlocks the cell; set
	/// removes any exclusion, stores the value and locks it; release removes any exclusion and
	/// unlocks, keeping the value.
	/// </summary>
	private void UpdateSelectedPair(bool exclude, bool lockCell, double? value)
	{
		ExcludedPairEdit edit = new ExcludedPairEdit();
		if (!TryGetSelectedIndices(out var row, out var column))
		{
			return;
		}
		edit.originZone = selectedOrigin.Value;
		edit.destinationZone = selectedDestination.Value;
		// A pending typed value must commit first, or it would later overwrite the value set here.
		if (!matrixGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true) || !matrixGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true))
		{
			return;
		}
		List<NetworkODMEExcludedPair> list = session.ExcludedPairs ?? (session.ExcludedPairs = new List<NetworkODMEExcludedPair>());
		// Removing first keeps at most one exclusion per ordered pair and lifts an exclusion when
		// setting or releasing.
		list.RemoveAll(edit.MatchesPair);
		ODDemandMatrix odDemandMatrix = matrixNetwork.GetDemand();
		if (exclude)
		{
			list.Add(new NetworkODMEExcludedPair
			{
				OriginZone = edit.originZone,
				DestinationZone = edit.destinationZone
			});
			odDemandMatrix[row, column] = 0.0;
		}
		else if (value.HasValue)
		{
			odDemandMatrix[row, column] = value.Value;
		}
		odDemandMatrix.FixDemand[row, column] = lockCell;
		odDemandMatrix.UpdateSum();
		// Committing a pending cell edit runs SelectCell, which can move the selection to the
		// edited cell, so the chosen pair is restored here.
		selectedOrigin = edit.originZone;
		selectedDestination = edit.destinationZone;
		RefreshMatrixCells();
		ResetResults();
		RefreshPairList();
	}

	private void SelectCell(ODMatrixDataGridCell cell)
	{
		// Sum and target footer cells use row 0 and are ignored.
		if (cell != null && matrixNetwork != null && cell.MatrixRow >= 1 && cell.MatrixColumn >= 1 && cell.MatrixRow <= matrixNetwork.GetZoneCount() && cell.MatrixColumn <= matrixNetwork.GetZoneCount())
		{
			selectedOrigin = matrixNetwork.zoneIds[cell.MatrixRow];
			selectedDestination = matrixNetwork.zoneIds[cell.MatrixColumn];
			RefreshPairList();
		}
	}

	/// <summary>
	/// Rebuilds the target or link-volume grid for the current source and edit mode and sets which
	/// columns show; it is skipped during a cell commit and while a target row is being edited.
	/// </summary>
	private void RefreshTargets()
	{
		if (linkVolumeGrid == null || session == null || isCommittingTargetEdit)
		{
			return;
		}
		if ((GetEditMode() != EditMode.Link || session.IsVissim) && (CollectionViewSource.GetDefaultView(targetGrid.ItemsSource) as IEditableCollectionView)?.IsEditingItem == true)
		{
			return;
		}
		suppressTargetEvents = true;
		try
		{
			TargetRowFactory factory = new TargetRowFactory();
			factory.owner = this;
			factory.mode = GetEditMode();
			if (session.IsVissim)
			{
				// VISSIM mappings are brought up to date before rows are built, so converted links
				// and count-section choices are current.
				session.UpdateVissimMappings();
			}
			bool showTurnCounts = !session.IsVissim && factory.mode == EditMode.Intersection;
			bool vissimIntersection = session.IsVissim && factory.mode == EditMode.Intersection;
			// Turn-count columns show only for Synchro in Intersection mode; the plain Assigned
			// column replaces them elsewhere.
			volumeColumn.Visibility = (fitColumn.Visibility = (countColumn.Visibility = (showTurnCounts ? Visibility.Visible : Visibility.Collapsed)));
			assignedColumn.Visibility = (showTurnCounts ? Visibility.Collapsed : Visibility.Visible);
			selectCheckColumn.Visibility = (originColumn.Visibility = (nameColumn.Visibility = (zoneColumn.Visibility = (vissimIntersection ? Visibility.Collapsed : Visibility.Visible))));
			bool showAdvanced = showAdvancedCheckBox.IsChecked.GetValueOrDefault();
			vissimTargetPanel.Visibility = ((session.IsVissim && factory.mode == EditMode.OD) ? Visibility.Visible : Visibility.Collapsed);
			nodeColumn.Visibility = (turnColumn.Visibility = (sectionColumn.Visibility = (countMeasureColumn.Visibility = (showAdvanced ? Visibility.Visible : Visibility.Collapsed))));
			if (vissimIntersection)
			{
				turnColumn.Visibility = (sectionColumn.Visibility = Visibility.Collapsed);
			}
			dataColumn.Visibility = (statusColumn.Visibility = Visibility.Collapsed);
			countSectionColumn.Visibility = ((session.IsVissim && factory.mode == EditMode.Link) ? Visibility.Visible : Visibility.Collapsed);
			// Count-section keys show only for VISSIM link targets, and then only with advanced
			// columns on or when the session has turn targets.
			countSectionKeyColumn.Visibility = ((!session.IsVissim || factory.mode != EditMode.Link || (!showAdvanced && !session.Targets.Any((NetworkODMETarget target) => target.Kind == NetworkODMETargetKind.Turn))) ? Visibility.Collapsed : Visibility.Visible);
			countPositionColumn.Visibility = ((session.IsVissim && factory.mode == EditMode.Link && showAdvanced) ? Visibility.Visible : Visibility.Collapsed);
			autoLinkColumn.Visibility = ((!session.IsVissim && factory.mode == EditMode.OD) ? Visibility.Visible : Visibility.Collapsed);
			vissimAssignedColumn.Visibility = ((session.IsVissim && factory.mode == EditMode.OD) ? Visibility.Visible : Visibility.Collapsed);
			extraColumn.Visibility = Visibility.Collapsed;
			// Synchro Link mode uses the separate link-volume grid instead of the target grid.
			bool showLinkVolumes = factory.mode == EditMode.Link && !session.IsVissim;
			showAdvancedCheckBox.Visibility = (showLinkVolumes ? Visibility.Collapsed : Visibility.Visible);
			// The last run wins over the accepted result, so unconverged estimates are shown too.
			factory.result = lastResult ?? (hasAcceptedResult ? session.AcceptedResult : null);
			targetGrid.Visibility = (showLinkVolumes ? Visibility.Collapsed : Visibility.Visible);
			linkVolumeGrid.Visibility = (showLinkVolumes ? Visibility.Visible : Visibility.Collapsed);
			linkHintText.Visibility = ((showLinkVolumes || vissimIntersection) ? Visibility.Collapsed : Visibility.Visible);
			clearNodeButton.Visibility = ((factory.mode == EditMode.Intersection) ? Visibility.Visible : Visibility.Collapsed);
			clearNodeButton.IsEnabled = selectedNodeId.HasValue;
			linkVolumePanel.Visibility = (showLinkVolumes ? Visibility.Visible : Visibility.Collapsed);
			if (showLinkVolumes)
			{
				List<NetworkODMELinkVolumes> linkVolumes = session.GetLinkVolumes(false);
				if (factory.result != null)
				{
					foreach (NetworkODMELinkVolumes item in linkVolumes)
					{
						LinkVolumeMatcher matcher = new LinkVolumeMatcher();
						matcher.volumes = item;
						NetworkODMEEdge edge = session.Edges.FirstOrDefault(matcher.MatchesLinkEdge);
						if (edge != null)
						{
							// Assigned is written onto the session's own link-volume objects; a
							// link with no flow entry shows 0.
							matcher.volumes.Assigned = (factory.result.EdgeFlows.TryGetValue(edge.Id, out var flow) ? flow : 0.0);
						}
					}
				}
				linkVolumeGrid.ItemsSource = linkVolumes;
				linkVolumeGrid.SelectedItem = linkVolumes.FirstOrDefault(IsSelectedLinkVolume);
				UpdateNodeButtons();
				targetInfoText.Text = "Right-click an upstream or downstream number to zoom to that node.";
				return;
			}
			IEnumerable<NetworkODMETarget> targets = session.Targets.Where(factory.IncludesTarget);
			// Sorted by node, then movement, so each intersection's movements sit together.
			List<TargetRow> rows = targets.OrderBy((NetworkODMETarget target) => target.NodeId).ThenBy((NetworkODMETarget target) => target.MovementKey).Select(factory.CreateRow).ToList();
			targetGrid.ItemsSource = rows;
			targetGrid.SelectedItem = rows.FirstOrDefault(IsSelectedTargetRow);
			string text;
			if (!vissimIntersection)
			{
				if (factory.mode != EditMode.Link)
				{
					if (factory.mode != EditMode.OD)
					{
						text = ((!selectedNodeId.HasValue) ? "Builder models approach and movement detectors only; other fixed demands below remain as supply." : ("Synchro node " + selectedNodeId.Value + " | " + rows.Count + " movement targets."));
					}
					else
					{
						text = "Builder separates origin demand and destination target.";
					}
				}
				else
				{
					text = "Binary link-flow ratio; capacity is not applied.";
				}
			}
			else
			{
				text = "VISSIM " + (selectedNodeId.HasValue ? ("node " + selectedNodeId.Value) : string.Empty) + ": detector-constrained NETWORK_ADJENC is required; collectors create no pseudo-detector paths.";
			}
			// No suffix without a result or for VISSIM intersections; "(current estimates)" when
			// the result did not converge, "(not yet accepted)" when it converged but was not
			// accepted.
			targetInfoText.Text = text + " Targets shown" + ((factory.result == null || vissimIntersection) ? string.Empty : ((!factory.result.Fit.Converged) ? " (current estimates)" : ((!hasAcceptedResult) ? " (not yet accepted)" : string.Empty)));
			if (vissimIntersection)
			{
				targetInfoText.Text += " Solver=VISSIM; no zone production/attraction targets or path-building OMX data applied.";
			}
			if (session.IsVissim && factory.mode == EditMode.Link)
			{
				targetInfoText.Text += " OD rows apply synthetic boundary demand/arrival limits in VISSIM.";
			}
			if (!session.IsVissim && factory.mode == EditMode.OD)
			{
				targetInfoText.Text += " Shares are automatic row-fixed relations when synchronized-topology automation is enabled.";
			}
			if (session.IsVissim && factory.mode == EditMode.OD)
			{
				targetInfoText.Text += " VISSIM turning-share targets are ignored by the solver.";
			}
		}
		finally
		{
			suppressTargetEvents = false;
		}
	}

	private bool CommitTargetEdits()
	{
		return targetGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true) && targetGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
	}

	private void OnEditModeChanged(object sender, SelectionChangedEventArgs e)
	{
		if (suppressTargetEvents || linkVolumeGrid == null)
		{
			return;
		}
		// If a pending target edit cannot commit, the combo is put back to its previous item, with
		// events suppressed so this handler does not run for that change.
		if (!CommitTargetEdits())
		{
			suppressTargetEvents = true;
			try
			{
				if (e.RemovedItems.Count > 0)
				{
					methodComboBox.SelectedItem = e.RemovedItems[0];
				}
				return;
			}
			finally
			{
				suppressTargetEvents = false;
			}
		}
		RefreshTargets();
		RenderNetwork(zoomToFit: false);
	}

	private void OnShowAdvancedClick(object sender, RoutedEventArgs e)
	{
		RefreshTargets();
	}

	private void OnClearNodeClick(object sender, RoutedEventArgs e)
	{
		// The node filter is cleared only after pending edits commit.
		if (CommitTargetEdits())
		{
			selectedNodeId = null;
			RefreshTargets();
		}
	}

	private void UpdateNodeButtons()
	{
		// Each button is enabled only when the selected link knows that end node.
		NetworkODMELinkVolumes volumes = linkVolumeGrid.SelectedItem as NetworkODMELinkVolumes;
		upstreamButton.IsEnabled = volumes != null && volumes.UpstreamNode.HasValue;
		downstreamButton.IsEnabled = volumes != null && volumes.DownstreamNode.HasValue;
	}

	private void OnLinkVolumeSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Ignored when raised by a rebuild or when the link grid is hidden.
		if (suppressTargetEvents || linkVolumeGrid.Visibility != Visibility.Visible || !(linkVolumeGrid.SelectedItem is NetworkODMELinkVolumes volumes))
		{
			return;
		}
		selectedTargetKey = KeyBuilder.FormatKey(volumes.Key);
		selectedPairKey = null;
		UpdateNodeButtons();
		RenderNetwork(zoomToFit: false);
	}

	private void OnUpstreamClick(object sender, RoutedEventArgs e)
	{
		long? upstreamNode = (linkVolumeGrid.SelectedItem as NetworkODMELinkVolumes)?.UpstreamNode;
		if (upstreamNode.HasValue)
		{
			// A label without prefix or suffix is treated by SelectNode as a plain node click.
			SelectNode(new NodeLabel
			{
				NodeId = upstreamNode.Value,
				Text = "Synchro node " + upstreamNode.Value
			});
		}
	}

	private void OnDownstreamClick(object sender, RoutedEventArgs e)
	{
		long? downstreamNode = (linkVolumeGrid.SelectedItem as NetworkODMELinkVolumes)?.DownstreamNode;
		if (downstreamNode.HasValue)
		{
			SelectNode(new NodeLabel
			{
				NodeId = downstreamNode.Value,
				Text = "Synchro node " + downstreamNode.Value
			});
		}
	}

	/// <summary>
	/// OnWindowClosed removes the same handlers.
	/// </summary>
	private void HookMapEvents()
	{
		mapControl.zoomableCanvas.AddStateChanged(OnMapTool);
		mapControl.zoomableCanvas.PreviewMouseLeftButtonDown += OnMapMouseDown;
		base.Closed += OnWindowClosed;
	}

	private void OnMapMouseDown(object sender, MouseButtonEventArgs e)
	{
		isDoubleClick = e.ClickCount == 2;
	}

	/// <summary>
	/// Imports a Synchro file in two worker steps, building the session and then planning it from
	/// an empty matrix, with cancellation checked between; window state is replaced only after both
	/// succeed, so a failed or cancelled import keeps the current session.
	/// </summary>
	private async Task ImportSynchroAsync()
	{
		SynchroImportOptions options = new SynchroImportOptions();
		// Refused while another task runs.
		if (cancellation != null)
		{
			return;
		}
		options.dialog = new OpenFileDialog
		{
			Title = "Import road-link ODME boundary-control file",
			Filter = "Boundary-control files (*.om3;*.inpx_OD_*.csv)|*.om3;*.inpx_OD_*.csv|NETWORK_ADJENC CSV inputs (inpx_OD_*.csv)|inpx_OD_*.csv|Road-link ODME files (*.om3)|*.om3|All files (*.*)|*.*",
			RestoreDirectory = true
		};
		if (!options.dialog.ShowDialog(this).GetValueOrDefault())
		{
			return;
		}
		options.cancelSource = new CancellationTokenSource();
		cancellation = options.cancelSource;
		SetBusy(busy: true);
		// Solver settings and the working period are read on the UI thread before any background
		// work.
		options.maxPaths = maxPathsUpDown.Value.GetValueOrDefault(24);
		options.detourFactor = detourFactorUpDown.Value.GetValueOrDefault(3.0);
		int workingStart = workspace.GetHelperFile().WorkingPeriodStartTime;
		try
		{
			SynchroProblemBuilder builder = new SynchroProblemBuilder();
			builder.runOptions = options;
			messageText.Text = "Building a summary-free network and defining road-link paths.";
			builder.session = await Task.Run(() => builder.runOptions.CreateSession());
			builder.session.WorkingStart = workingStart;
			builder.runOptions.cancelSource.Token.ThrowIfCancellationRequested();
			NetworkODMEProblem newProblem = await Task.Run(() => builder.BuildProblem());
			builder.runOptions.cancelSource.Token.ThrowIfCancellationRequested();
			LoadSession(builder.session, builder.runOptions.dialog.FileName);
			// Assigned after LoadSession because LoadSession clears problem.
			problem = newProblem;
			SetEditMode(EditMode.Intersection);
			// The matrix is seeded from path seeds before summary and report are built.
			SeedFromPaths(newProblem);
			UpdateSummary();
			WriteReport(newProblem, null);
			messageText.Text = ((newProblem.Errors.Count != 0) ? ("Planning completed with " + newProblem.Errors.Count + " errors.") : ("Planning completed: " + newProblem.Paths.Count + " paths."));
			mainTabs.SelectedItem = resultsTab;
			RenderNetwork(zoomToFit: true);
		}
		catch (OperationCanceledException)
		{
			messageText.Text = "NETWORK_ADJENC planning was cancelled.";
		}
		catch (Exception ex)
		{
			ShowError(ex);
		}
		finally
		{
			// Clearing cancellation releases every busy guard; the source is disposed on success,
			// cancellation and failure alike.
			cancellation = null;
			options.cancelSource.Dispose();
			SetBusy(busy: false);
		}
	}

	private async void OnImportClick(object sender, RoutedEventArgs e)
	{
		await SolveAsync(runFit: false);
	}

	/// <summary>
	/// Runs the fit only when AppInfo2.IsRestricted(0.1) returns false.
	/// </summary>
	private async void OnRunClick(object sender, RoutedEventArgs e)
	{
		if (!AppInfo2.IsRestricted(0.1))
		{
			await SolveAsync(runFit: true);
		}
	}

	/// <summary>
	/// Plans and optionally fits; it requires a session, no running task, a current network and
	/// committed edits in both grids, and snapshots the matrix into 0-based arrays before leaving
	/// the UI thread.
	/// </summary>
	private async Task SolveAsync(bool runFit)
	{
		SolverRunContext run = new SolverRunContext();
		run.owner = this;
		if (session == null || cancellation != null || !EnsureCurrent() || !CommitTargetEdits() || !matrixGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true) || !matrixGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true))
		{
			return;
		}
		run.session = session;
		int count = run.session.Zones.Count;
		run.demand = new double[count, count];
		run.locks = new bool[count, count];
		for (int i = 0; i < count; i++)
		{
			for (int j = 0; j < count; j++)
			{
				// Matrix index i + 1 skips the sum row and column at index 0.
				run.demand[i, j] = matrixNetwork.GetDemand()[i + 1, j + 1];
				run.locks[i, j] = matrixNetwork.GetDemand().FixDemand[i + 1, j + 1];
			}
		}
		run.maxPaths = maxPathsUpDown.Value.GetValueOrDefault(24);
		run.detourFactor = detourFactorUpDown.Value.GetValueOrDefault(3.0);
		run.maxCountDifference = maxCountDifferenceUpDown.Value.GetValueOrDefault(5.0);
		run.cancelSource = new CancellationTokenSource();
		cancellation = run.cancelSource;
		SetBusy(busy: true);
		try
		{
			FitRunContext fit = new FitRunContext();
			fit.run = run;
			messageText.Text = "Collecting assigned link flows and observed count counts.";
			problem = await Task.Run(() => fit.run.BuildProblem());
			fit.run.cancelSource.Token.ThrowIfCancellationRequested();
			// Matrix targets are updated on the UI thread after planning, then the target grid
			// redraws.
			fit.run.session.UpdateMatrixTargets(matrixNetwork);
			targetGrid.Items.Refresh();
			WriteReport(problem, null);
			UpdateSummary();
			// Planning errors stop before fitting and switch to the diagnostics tab.
			if (problem.Errors.Count > 0)
			{
				mainTabs.SelectedItem = errorTab;
				messageText.Text = "Planning completed with errors. Review the diagnostics for missing turning supply or disconnected zones.";
				return;
			}
			// Only a start matrix with no demand and no locks is seeded from the planned paths.
			if (!fit.run.locks.Cast<bool>().Any((bool locked) => locked) && !fit.run.demand.Cast<double>().Any((double demand) => demand > 0.0))
			{
				SeedFromPaths(problem);
			}
			if (!runFit)
			{
				// A non-empty start matrix is redrawn here; an empty one was already redrawn by
				// SeedFromPaths.
				if (fit.run.locks.Cast<bool>().Any((bool locked) => locked) || fit.run.demand.Cast<double>().Any((double demand) => demand > 0.0))
				{
					ShowMatrix(matrixNetwork);
				}
				messageText.Text = "Planning completed. Adjustment start matrix was empty, so one dash-line path was added per detector/VISSIM target. " + problem.Paths.Count + " paths.";
				return;
			}
			// The bar leaves indeterminate mode because the fit reports numbered passes.
			progressBar.IsIndeterminate = false;
			fit.progress = new Progress<NumericValues>(fit.run.ReportProgress);
			fit.problem = problem;
			NetworkODMEResult result = await Task.Run(() => fit.RunFit());
			fit.run.cancelSource.Token.ThrowIfCancellationRequested();
			// A network or analysis-time change during the fit discards the result.
			if (!EnsureCurrent())
			{
				messageText.Text = "Stale NETWORK_ADJENC solve ignored.";
				return;
			}
			// An invalid fit is raised as an error listing its validation messages and is shown by
			// ShowError.
			if (!result.Fit.IsValid)
			{
				throw new InvalidOperationException(string.Join(Environment.NewLine, result.Fit.ValidationErrors));
			}
			lastResult = result;
			// Only a converged, uncancelled fit becomes the accepted result and marks the session
			// unsaved.
			if (result.Fit.Converged && !result.Fit.WasCancelled)
			{
				fit.run.session.AcceptedResult = result;
				hasAcceptedResult = true;
				isDirty = true;
			}
			fitChart.DataContext = result.Rows.Select((NetworkODMEFitRow row) => new FlowCount(row)).ToList();
			fitChart.Refresh();
			// RMSE is the square root of the mean squared difference; differences 3 and −4 give
			// √((9 + 16) / 2) ≈ 3.536.
			double rmse = Math.Sqrt(result.Rows.Average((NetworkODMEFitRow row) => row.Difference * row.Difference));
			fitStatusText.Text = (result.Fit.Converged ? "Converged. " : "Not converged. ") + "Maximum residual: " + result.Fit.MaximumAbsoluteResidual.ToString("0.###") + " veh/h (tolerance " + fit.run.maxCountDifference.ToString("0.###") + " veh/h).";
			fitStatusText.ToolTip = "ODME RMSE: " + rmse.ToString("0.###") + " veh/h";
			fitStatusText.Foreground = (result.Fit.Converged ? Brushes.DarkGreen : Brushes.DarkOrange);
			messageText.Text = (result.Fit.Converged ? "NETWORK_ADJENC completed." : "ODME completed; inspect residuals before use.");
			WriteReport(problem, result);
			ShowEstimatedMatrix();
			RefreshBoundaryGrid();
			mainTabs.SelectedItem = resultsTab;
			RefreshTargets();
			RenderNetwork(zoomToFit: false);
		}
		catch (OperationCanceledException)
		{
			messageText.Text = "NETWORK_ADJENC was cancelled.";
		}
		catch (Exception ex)
		{
			ShowError(ex);
		}
		finally
		{
			cancellation = null;
			run.cancelSource.Dispose();
			SetBusy(busy: false);
		}
	}

	/// <summary>
	/// Zeroes every zone cell, then adds each path's seed to its OD cell; path origins and
	/// destinations are 0-based, hence the +1, and several paths of one pair accumulate. Locks are
	/// left as they are, and a problem with errors leaves the matrix zero.
	/// </summary>
	private void SeedFromPaths(NetworkODMEProblem newProblem)
	{
		for (int i = 1; i <= matrixNetwork.GetZoneCount(); i++)
		{
			for (int j = 1; j <= matrixNetwork.GetZoneCount(); j++)
			{
				matrixNetwork.GetDemand()[i, j] = 0.0;
			}
		}
		if (newProblem.Errors.Count == 0)
		{
			for (int k = 0; k < newProblem.Paths.Count; k++)
			{
				NetworkODMEPath path = newProblem.Paths[k];
				ODDemandMatrix odDemandMatrix = matrixNetwork.GetDemand();
				int row = path.Origin + 1;
				int column = path.Destination + 1;
				odDemandMatrix[row, column] = odDemandMatrix[row, column] + newProblem.Seeds[k];
			}
		}
		matrixNetwork.GetDemand().UpdateSum();
		ShowMatrix(matrixNetwork);
		statusText.Text = "NETWORK_ADJENC has not been solved yet.";
	}

	/// <summary>
	/// Rebuilds the target grid, then writes the one-line summary; null targets count as 0 in the
	/// origin and destination totals.
	/// </summary>
	private void UpdateSummary()
	{
		if (session == null)
		{
			return;
		}
		RefreshTargets();
		List<NetworkODMETarget> list = session.Targets.Where(IsSummaryTarget).ToList();
		// VISSIM sessions report their turn-target count; Synchro sessions report how many summary
		// targets are included.
		string counts = (session.IsVissim ? (session.Targets.Count((NetworkODMETarget target) => target.Kind == NetworkODMETargetKind.Turn) + " VISSIM night-suppressed turning strings. ") : (list.Count((NetworkODMETarget target) => target.Included) + " included row/column targets. "));
		summaryText.Text = Path.GetFileName(sourceFile) + " | " + session.Zones.Count + " OD zones | " + counts + "Demand sum: " + list.Where((NetworkODMETarget target) => target.Kind == NetworkODMETargetKind.Origin).Sum((NetworkODMETarget target) => target.Target ?? 0.0).ToString("0.###") + " / " + list.Where((NetworkODMETarget target) => target.Kind == NetworkODMETargetKind.Destination).Sum((NetworkODMETarget target) => target.Target ?? 0.0).ToString("0.###") + " veh/h" + ((session.VehicleClass == "base") ? string.Empty : (" | class " + session.VehicleClass));
	}

	/// <summary>
	/// Disables inputs while a task runs, leaving the cancel button and progress bar visible; Plan
	/// and Run also need a session.
	/// </summary>
	private void SetBusy(bool busy)
	{
		isBusy = busy;
		sourcePanel.IsEnabled = !busy;
		settingsExpander.IsEnabled = !busy;
		mainTabs.IsEnabled = !busy;
		progressBar.IsIndeterminate = busy;
		progressBar.Visibility = (busy ? Visibility.Visible : Visibility.Collapsed);
		cancelButton.Visibility = (busy ? Visibility.Visible : Visibility.Collapsed);
		importButton.IsEnabled = session != null && !busy;
		runButton.IsEnabled = session != null && !busy;
	}

	/// <summary>
	/// Drops the problem and all fit results after any input change; it does nothing while a
	/// session is being restored, so loaded results survive.
	/// </summary>
	private void ResetResults()
	{
		if (session == null || isLoadingSession)
		{
			return;
		}
		isDirty = true;
		hasAcceptedResult = false;
		// Clearing Assigned on the visible rows blanks their volumes through change notification,
		// without a rebuild.
		foreach (TargetRow item in targetGrid.Items.OfType<TargetRow>())
		{
			item.Assigned = null;
		}
		lastResult = null;
		problem = null;
		ShowEstimatedMatrix();
		RefreshBoundaryGrid();
		fitChart.DataContext = null;
		fitStatusText.Text = "Existing OD captured. Configure production/attraction targets, adjust OD cells if needed, then solve.";
		fitStatusText.Foreground = Brushes.DimGray;
		fitStatusText.ToolTip = null;
		messageText.Text = string.Empty;
		// Recomputes control states without ending the busy state of a task that is still running.
		SetBusy(cancellation != null);
		UpdateSummary();
		RenderNetwork(zoomToFit: false);
	}

	private void OnTargetCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
	{
		if (e.EditAction != DataGridEditAction.Commit)
		{
			return;
		}
		// Typing a Synchro origin or destination target turns off its automatic derivation from
		// turns so the typed value is kept.
		if (!session.IsVissim && e.Column == originColumn && e.Row.Item is TargetRow row && (row.Target.Kind == NetworkODMETargetKind.Origin || row.Target.Kind == NetworkODMETargetKind.Destination))
		{
			row.Target.AutoFromTurns = false;
		}
		// For VISSIM, typing an origin or destination target turns off automatic link counts, and
		// an edit in the count-section key column sets the key to the NONE marker.
		if (session.IsVissim && e.Row.Item is TargetRow vissimRow)
		{
			if (e.Column == originColumn && (vissimRow.Target.Kind == NetworkODMETargetKind.Origin || vissimRow.Target.Kind == NetworkODMETargetKind.Destination))
			{
				vissimRow.Target.AutoFromLinkCount = false;
			}
			if (e.Column == countSectionKeyColumn && vissimRow.Target.Kind == NetworkODMETargetKind.Link)
			{
				vissimRow.Target.CountSectionKey = "{{NONE}}";
			}
		}
		// The flag stops ResetResults, through UpdateSummary, from rebuilding the grid mid-commit;
		// the rebuild is queued instead.
		isCommittingTargetEdit = true;
		try
		{
			ResetResults();
		}
		finally
		{
			isCommittingTargetEdit = false;
		}
		QueueTargetRefresh();
	}

	private void OnCountSectionSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Ignored during rebuilds and loads, for non-link rows, and when the combo reports the key
		// the target already has.
		if (suppressTargetEvents || session?.IsVissim != true || isLoadingSession || !(sender is ComboBox comboBox) || !(comboBox.DataContext is TargetRow row) || row.Target.Kind != NetworkODMETargetKind.Link || !(comboBox.SelectedItem is DistanceMarker marker) || row.Target.CountSectionKey == marker.Key)
		{
			return;
		}
		row.Target.CountSectionKey = marker.Key;
		// Choosing a real count section drops any manual count position.
		if (marker.Key != "{{NONE}}")
		{
			row.Target.CountPositionMeters = null;
		}
		session.UpdateVissimMappings();
		ResetResults();
		QueueTargetRefresh();
	}

	private void OnAutoLinkCountClick(object sender, RoutedEventArgs e)
	{
		if (suppressTargetEvents || session?.IsVissim != true || !(sender is CheckBox checkBox) || !(checkBox.DataContext is TargetRow row))
		{
			return;
		}
		// The check box binding is one-way, so the new state is written to the target here.
		row.Target.AutoFromLinkCount = checkBox.IsChecked.GetValueOrDefault();
		session.UpdateVissimMappings();
		ResetResults();
		QueueTargetRefresh();
	}

	private void OnTargetRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
	{
		QueueTargetRefresh();
	}

	/// <summary>
	/// Coalesces target refreshes into one Background dispatcher call that runs after the grid
	/// finishes its current edit.
	/// </summary>
	private void QueueTargetRefresh()
	{
		if (targetRefreshQueued)
		{
			return;
		}
		targetRefreshQueued = true;
		base.Dispatcher.BeginInvoke(new Action(FlushTargetRefresh), DispatcherPriority.Background);
	}

	private void OnSolverSettingChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
	{
		// Any solver setting change invalidates results; while a session loads, ResetResults does
		// nothing.
		ResetResults();
	}

	private void OnCancelClick(object sender, RoutedEventArgs e)
	{
		// Only requests cancellation; the running task's finally block clears the state.
		cancellation?.Cancel();
	}

	private void ShowError(Exception ex)
	{
		messageText.Text = "ODME failed: " + ex.Message;
		reportTextBox.Text = ex.Message;
		mainTabs.SelectedItem = errorTab;
	}

	/// <summary>
	/// Writes the diagnostics text: fixed description lines, planning errors and notes, the 30
	/// largest squared residuals when a fit is given, and every network edge with its cost.
	/// </summary>
	private void WriteReport(NetworkODMEProblem reportProblem, NetworkODMEResult result)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine((session.IsVissim ? "VISSIM SOLVING AND emme/simmatrix IDS SUPPRESSED BECAUSE detectors produce no column generation. EVALUATE AND SOLVE ONLY BUILDS MATHEMATICAL PVL PATHS." : "Road-link ODME:") + " problem summary");
		stringBuilder.AppendLine("Paths: " + reportProblem.Paths.Count + "; detector controls: " + reportProblem.Controls.Count);
		stringBuilder.AppendLine(session.IsVissim ? "Observed traffic volumes sampled during the modeled origination interval for flow-ratio paths." : "OMX columns R_<zone> and S_<zone> define target production and attraction.");
		stringBuilder.AppendLine("Value of Time 8.00 CAD/h; class-bus NONE; overhead 5; detour 3.");
		// The current maximum-count-difference value is printed, not the value saved with the run.
		stringBuilder.AppendLine("Gravity friction exp(-" + maxCountDifferenceUpDown.Value.GetValueOrDefault(5.0).ToString("0.###") + " × generalized detour).");
		if (!session.IsVissim)
		{
			stringBuilder.AppendLine("Turn utility = turn preference - distance/0.55 veh/m - intersection delay/0.65 veh/s - 20 veh/h one-way penalty - five-class permission penalty. Duplicate selected-class turns cannot silently change the network.");
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine("Diagnostics:");
		foreach (string error in reportProblem.Errors)
		{
			stringBuilder.AppendLine("ERROR: " + error);
		}
		foreach (string note in reportProblem.Notes)
		{
			stringBuilder.AppendLine("Note: " + note);
		}
		if (result != null)
		{
			stringBuilder.AppendLine("Convergence: " + result.Fit.Converged + "; iterations: " + result.Fit.Iterations);
			foreach (NetworkODMEFitRow item in result.Rows.OrderByDescending((NetworkODMEFitRow row) => row.Difference * row.Difference).Take(30))
			{
				stringBuilder.AppendLine(string.Format("{0}: target {1:0.###}, assigned {2:0.###}, difference {3:0.###}", item.Name, item.Target, item.Assigned, item.Difference));
			}
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine("Post-assignment three-way network probes:");
		foreach (NetworkODMEEdge edge in session.Edges)
		{
			stringBuilder.AppendLine(edge.From + "->" + edge.To + " " + (edge.IsTurn ? "turn" : "link") + " " + (edge.MovementKey ?? edge.OriginalLinkKey) + " " + edge.Cost.ToString("0.###"));
		}
		reportTextBox.Text = stringBuilder.ToString();
	}

	private void OnRenderModeChanged(object sender, SelectionChangedEventArgs e)
	{
		RenderNetwork(zoomToFit: false);
	}

	private void OnDisplayOptionClick(object sender, RoutedEventArgs e)
	{
		RenderNetwork(zoomToFit: false);
	}

	private void OnRefreshViewClick(object sender, RoutedEventArgs e)
	{
		mapControl.ApplyRenderSize();
	}

	/// <summary>
	/// Rebuilds the whole map visual from the session, current selection and display options, then
	/// inserts the pair arrow when one applies.
	/// </summary>
	private void RenderNetwork(bool zoomToFit)
	{
		if (session == null)
		{
			return;
		}
		UpdateCountsCheckBox();
		if (networkVisual != null && pairArrowVisual != null)
		{
			// The previous arrow is detached from its old parent, since a Visual can have only one
			// parent.
			networkVisual.Children.Remove(pairArrowVisual);
		}
		networkVisual = (pairArrowVisual = null);
		bool isUKLeftHand = workspace.GetHelperFile().IsUKLeftHand;
		DrawingVisual drawingVisual = NetworkRenderer.BuildNetworkVisual(session, vissimModeCheckBox.IsChecked.GetValueOrDefault(), GetRenderMode() != RenderMode.Plain, selectedTargetKey, selectedPairKey, hasAcceptedResult, GetRenderMode(), renderState, isUKLeftHand, session.IsVissim && vissimAllCheckBox.IsChecked.GetValueOrDefault(), showCountsCheckBox.IsChecked.GetValueOrDefault() && showCountsCheckBox.Visibility == Visibility.Visible);
		pairArrowVisual = NetworkRenderer.CreateZonePairArrow(session, selectedPairKey);
		if (pairArrowVisual != null)
		{
			// The arrow goes at index 1, drawn over the first child and under the rest; an empty
			// visual takes it at index 0.
			drawingVisual.Children.Insert(Math.Min(1, drawingVisual.Children.Count), pairArrowVisual);
			networkVisual = drawingVisual;
		}
		// Recorded so OnWindowActivated can tell when the shared driving side changed.
		renderedLeftHand = isUKLeftHand;
		mapControl.ReplaceVisual(drawingVisual, zoomToFit);
	}

	private void UpdateCountsCheckBox()
	{
		if (showCountsCheckBox == null || session == null)
		{
			return;
		}
		NetworkODMETarget target = session.Targets.FirstOrDefault(IsCurrentTarget);
		// Shown only for VISSIM in Link mode, with a selected link target offering more than one
		// count section besides the NONE marker.
		showCountsCheckBox.Visibility = ((!session.IsVissim || GetEditMode() != EditMode.Link || target?.Kind != NetworkODMETargetKind.Link || session.GetVissimCountSectionChoices(target).Count((DistanceMarker marker) => marker.Key != "{{NONE}}") <= 1) ? Visibility.Collapsed : Visibility.Visible);
	}

	private void OnTargetSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Ignored during rebuilds, when the grid is hidden, and in Synchro Link mode, where the
		// link grid handles selection.
		if (suppressTargetEvents || targetGrid.Visibility != Visibility.Visible || (GetEditMode() == EditMode.Link && session?.IsVissim == false) || !(targetGrid.SelectedItem is TargetRow row))
		{
			return;
		}
		selectedTargetKey = row.Target.Key;
		selectedPairKey = null;
		RenderNetwork(zoomToFit: false);
	}

	/// <summary>
	/// Walks up from the clicked element to its row, remembering the innermost cell on the way;
	/// non-visual elements such as text runs use the logical parent because VisualTreeHelper
	/// accepts only visuals. Reaching the grid means a header or blank area, so null is returned.
	/// </summary>
	private static DataGridRow FindRow(DependencyObject element, DataGrid grid, out DataGridCell cell)
	{
		cell = null;
		while (element != null && element != grid)
		{
			if (element is DataGridCell foundCell)
			{
				cell = foundCell;
			}
			if (element is DataGridRow result)
			{
				return result;
			}
			element = ((element is Visual || element is Visual3D) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element));
		}
		return null;
	}

	private void OnTargetDoubleClick(object sender, MouseButtonEventArgs e)
	{
		DataGridRow dataGridRow = FindRow(e.OriginalSource as DependencyObject, targetGrid, out var cell);
		// Zooms only on read-only cells or outside any cell, so double-clicking an editable cell
		// still starts an edit.
		if (dataGridRow?.Item is TargetRow row && (cell == null || cell.Column.IsReadOnly))
		{
			ZoomTo(row.Target.Key);
		}
	}

	private void OnLinkVolumeDoubleClick(object sender, MouseButtonEventArgs e)
	{
		DataGridRow dataGridRow = FindRow(e.OriginalSource as DependencyObject, linkVolumeGrid, out var _);
		if (dataGridRow?.Item is NetworkODMELinkVolumes volumes)
		{
			ZoomTo(KeyBuilder.FormatKey(volumes.Key));
		}
	}

	/// <summary>
	/// Node bounds are preferred, with the drawn visual's bounds as fallback; padding is 55, and
	/// the last argument is 3 for a node and 8 otherwise. False means nothing was found or the zoom
	/// did not happen.
	/// </summary>
	private bool ZoomTo(string key)
	{
		DrawingVisual drawingVisual = mapControl.zoomableCanvas.GetRootVisual();
		Rect? nodeBounds = NetworkRenderer.GetNodeBounds(session, drawingVisual, key);
		Rect? bounds = nodeBounds ?? NetworkRenderer.GetVisualBounds(drawingVisual, key);
		if (bounds.HasValue)
		{
			return mapControl.TryZoomToBounds(bounds.Value, 55.0, nodeBounds.HasValue ? 3 : 8);
		}
		return false;
	}

	private void OnMapTool(object sender, PayloadEventArgs2 e)
	{
		MapClickContext context = new MapClickContext();
		context.owner = this;
		context.request = e.Payload() as NodeLabel;
		if (context.request == null || session == null)
		{
			return;
		}
		// The double-click flag is captured now, then the click is handled at Background priority
		// once current input processing is done.
		context.isDoubleClick = isDoubleClick;
		isDoubleClick = false;
		base.Dispatcher.BeginInvoke(new Action(context.HandleClick), DispatcherPriority.Background);
	}

	/// <summary>
	/// Turns a map label into a selection: a label with no prefix or suffix is a node, one with a
	/// suffix names a link. Link mode follows a suffix or a link target, OD mode any other
	/// non-default target kind, Intersection mode the rest.
	/// </summary>
	private void SelectNode(NodeLabel request)
	{
		TargetLookup lookup = new TargetLookup();
		lookup.request = request;
		if (!CommitTargetEdits())
		{
			return;
		}
		NetworkODMETarget target = session.Targets.FirstOrDefault(lookup.Matches);
		bool isNode = lookup.request.GetPrefix() == null && lookup.request.GetSuffix() == null;
		if (isNode)
		{
			selectedNodeId = lookup.request.NodeId;
		}
		else if (target != null)
		{
			selectedNodeId = target.NodeId;
		}
		// The mode change is suppressed so OnEditModeChanged does not rebuild; the explicit
		// refresh below does it once.
		suppressTargetEvents = true;
		try
		{
			EditMode mode;
			if (lookup.request.GetSuffix() == null && target?.Kind != NetworkODMETargetKind.Link)
			{
				mode = ((target != null && target.Kind != default(NetworkODMETargetKind)) ? EditMode.OD : EditMode.Intersection);
			}
			else
			{
				mode = EditMode.Link;
			}
			SetEditMode(mode);
		}
		finally
		{
			suppressTargetEvents = false;
		}
		if (lookup.request.GetSuffix() == null)
		{
			// A node selects its alt-ID key, another label the matched target's key, and a link
			// label its formatted suffix.
			selectedTargetKey = (isNode ? KeyBuilder.FormatAltIdKey(lookup.request.NodeId) : target?.Key);
		}
		else
		{
			selectedTargetKey = KeyBuilder.FormatKey(lookup.request.GetSuffix());
		}
		selectedPairKey = null;
		messageText.Text = lookup.request.Text?.Replace(", ", " | ");
		mainTabs.SelectedItem = resultsTab;
		RefreshTargets();
		SelectCurrentTarget();
		RenderNetwork(zoomToFit: false);
	}

	/// <summary>
	/// Selects and scrolls to the row matching selectedTargetKey in whichever grid is active,
	/// without raising the selection handlers.
	/// </summary>
	private void SelectCurrentTarget()
	{
		suppressTargetEvents = true;
		try
		{
			if (GetEditMode() == EditMode.Link && !session.IsVissim)
			{
				NetworkODMELinkVolumes volumes = linkVolumeGrid.Items.OfType<NetworkODMELinkVolumes>().FirstOrDefault(IsCurrentLinkVolume);
				linkVolumeGrid.SelectedItem = volumes;
				if (volumes != null)
				{
					linkVolumeGrid.CurrentCell = new DataGridCellInfo(volumes, linkVolumeGrid.Columns[0]);
					linkVolumeGrid.ScrollIntoView(volumes);
				}
				UpdateNodeButtons();
			}
			else
			{
				TargetRow row = targetGrid.Items.OfType<TargetRow>().FirstOrDefault(IsCurrentTargetRow);
				targetGrid.SelectedItem = row;
				if (row != null)
				{
					targetGrid.CurrentCell = new DataGridCellInfo(row, targetGrid.Columns[0]);
					targetGrid.ScrollIntoView(row);
				}
			}
		}
		finally
		{
			suppressTargetEvents = false;
		}
	}

	private SourceType GetSourceType()
	{
		// Combo item order must match the enum order, since the index is cast directly.
		return (SourceType)sourceComboBox.SelectedIndex;
	}

	private void SetSourceType(SourceType sourceType)
	{
		sourceComboBox.SelectedIndex = (int)sourceType;
	}

	private EditMode GetEditMode()
	{
		return (EditMode)methodComboBox.SelectedIndex;
	}

	private void SetEditMode(EditMode mode)
	{
		methodComboBox.SelectedIndex = (int)mode;
	}

	private RenderMode GetRenderMode()
	{
		return (RenderMode)timePeriodComboBox.SelectedIndex;
	}

	private void SetRenderMode(RenderMode mode)
	{
		timePeriodComboBox.SelectedIndex = (int)mode;
	}

	private BoundaryType GetBoundaryType()
	{
		return (BoundaryType)boundaryTypeComboBox.SelectedIndex;
	}

	void IPresenter.ClearScale()
	{
		mapControl.ClearScaleLabel();
	}

	/// <summary>
	/// Runs this window's close checks when the owner closes, so a running task is cancelled or
	/// unsaved work offered for saving, and can veto the owner's close; skipped when another
	/// handler already cancelled.
	/// </summary>
	private void OnOwnerClosing(object sender, CancelEventArgs e)
	{
		if (!e.Cancel)
		{
			OnWindowClosing(sender, e);
		}
	}

	private void UpdateAnalysisTimeText()
	{
		int workingStart = workspace.GetHelperFile().WorkingPeriodStartTime;
		// The period is one hour in seconds: a start of 25200 gives an end of 28800.
		analysisTimeText.Text = "Shared Analysis Time start: " + workingStart + "; end: " + (workingStart + 3600) + ".";
		analysisTimeText.ToolTip = "Configure this one-hour period in the shared Analysis Time panel. Existing shared network detectors are used directly; project vehicle-class detectors are used only for NETWORK_ADJENC (ONLY).";
	}

	private void OnSourceChanged(object sender, SelectionChangedEventArgs e)
	{
		if (vissimOptionsPanel != null)
		{
			vissimOptionsPanel.Visibility = ((GetSourceType() == SourceType.ExistingMatrix) ? Visibility.Visible : Visibility.Collapsed);
		}
	}

	/// <summary>
	/// Refreshes the period text, re-checks staleness and pending mapping edits, and redraws only
	/// when the driving side differs from the last render.
	/// </summary>
	private void OnWindowActivated(object sender, EventArgs e)
	{
		UpdateAnalysisTimeText();
		EnsureCurrent();
		if (boundaryGrid != null && CommitBoundaryEdits())
		{
			RefreshBoundaryGrid();
		}
		if (session != null && !isBusy)
		{
			bool? rendered = renderedLeftHand;
			bool isUKLeftHand = workspace.GetHelperFile().IsUKLeftHand;
			// A null renderedLeftHand also fails this test, so a session never drawn gets drawn.
			if (!(rendered.GetValueOrDefault() == isUKLeftHand & rendered.HasValue))
			{
				RenderNetwork(zoomToFit: false);
			}
		}
	}

	/// <summary>
	/// Only VISSIM sessions are compared, by working start and by a signature over network, start
	/// and vehicle class. The first change found resets results once and latches isStale, so every
	/// later call returns false until a new session loads.
	/// </summary>
	private bool EnsureCurrent()
	{
		if (session == null)
		{
			return false;
		}
		NetworkODMESession current = session;
		bool changed = false;
		if (current.IsVissim)
		{
			int workingStart = workspace.GetHelperFile().WorkingPeriodStartTime;
			VISSIMNetwork vissimNetwork = workspace.GetNetwork();
			changed = current.WorkingStart != workingStart || vissimNetwork == null || current.NetworkSignature != NetworkODMESession.VissimSignature(vissimNetwork, workingStart, current.VehicleClass);
		}
		if (changed && !isStale)
		{
			ResetResults();
			isStale = true;
			messageText.Text = "VISSIM network or Analysis Time changed. Configuration was reset; solve again.";
		}
		return !changed && !isStale;
	}

	/// <summary>
	/// Yes proceeds only if the save succeeds and its dialog was not cancelled; Cancel, or closing
	/// the box, which defaults to Cancel, keeps the current session.
	/// </summary>
	private bool ConfirmDiscard()
	{
		if (!isDirty)
		{
			return true;
		}
		MessageBoxResult answer = MessageBox.Show(this, "Save unsaved road-link ODME changes?", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
		return answer == MessageBoxResult.No || (answer == MessageBoxResult.Yes && SaveSession());
	}

	private void OnWindowClosing(object sender, CancelEventArgs e)
	{
		// While a task runs, closing only requests cancellation and refuses; the user closes again
		// once the task has stopped.
		if (cancellation != null)
		{
			cancellation.Cancel();
			e.Cancel = true;
			messageText.Text = "Cancelling NETWORK_ADJENC; please wait before closing this window.";
		}
		else
		{
			e.Cancel = !CommitAllEdits() || !ConfirmDiscard();
		}
	}

	private bool CommitAllEdits()
	{
		// Short-circuits: a later grid is not committed when an earlier one refuses.
		return CommitTargetEdits() && CommitBoundaryEdits() && matrixGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true) && matrixGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
	}

	private async void OnNewSessionClick(object sender, RoutedEventArgs e)
	{
		if (cancellation != null || !CommitAllEdits() || !ConfirmDiscard())
		{
			return;
		}
		// The Synchro path imports a file asynchronously; the other path builds from the open
		// VISSIM network.
		if (GetSourceType() == SourceType.SynchroFile)
		{
			await ImportSynchroAsync();
			return;
		}
		try
		{
			NewSessionContext context = new NewSessionContext();
			context.network = workspace.GetNetwork();
			context.workingStart = workspace.GetHelperFile().WorkingPeriodStartTime;
			context.vehicleClass = vehicleClassBox.Text.Trim();
			if (string.IsNullOrEmpty(context.vehicleClass))
			{
				context.vehicleClass = "base";
			}
			// A non-base vehicle class asks for confirmation, defaulting to No.
			if (context.vehicleClass != "base" && MessageBox.Show(this, "Assign turning shares and link-flow ratios for this summary-free file?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
			{
				return;
			}
			context.session = null;
			ProgressDialog.ShowTaskProgress<NetworkODMESession>(this, "Create Matrix from Solution", Path.GetFileName(workspace.GetFilePath()), "Input network file (*:*)|*:*", context.CreateSession, context.CreateSession);
			// LoadSession runs only when the progress dialog left a session in context.session.
			if (context.session != null)
			{
				LoadSession(context.session, "summary-free road-link paths");
				messageText.Text = "Summary-free ODME solution created.";
			}
		}
		catch (Exception ex)
		{
			ShowError(ex);
		}
	}

	/// <summary>
	/// Replaces every piece of session state and rebuilds the views; the new session counts as
	/// unsaved, and OnOpenClick clears that after restoring a file.
	/// </summary>
	private void LoadSession(NetworkODMESession newSession, string fileName)
	{
		TrafficAssignment network = newSession.CreateMatrixNetwork();
		session = newSession;
		sourceFile = fileName;
		matrixNetwork = network;
		problem = null;
		lastResult = null;
		hasAcceptedResult = false;
		isStale = false;
		selectedTargetKey = null;
		selectedNodeId = null;
		selectedOrigin = null;
		selectedDestination = null;
		isDirty = true;
		SetSourceType(newSession.IsVissim ? SourceType.ExistingMatrix : SourceType.SynchroFile);
		// Network closures are drawn for VISSIM sessions only, so a Synchro session falls back to
		// no render mode.
		if (!newSession.IsVissim && GetRenderMode() == RenderMode.NetworkClosures)
		{
			SetRenderMode(RenderMode.None);
		}
		timeItem.Visibility = (newSession.IsVissim ? Visibility.Visible : Visibility.Collapsed);
		vissimAllCheckBox.Visibility = (newSession.IsVissim ? Visibility.Visible : Visibility.Collapsed);
		vissimAllCheckBox.IsChecked = false;
		SetEditMode(newSession.IsVissim ? EditMode.Link : EditMode.Intersection);
		vehicleClassBox.Text = newSession.VehicleClass;
		vissimModeCheckBox.Content = (newSession.IsVissim ? "One-way links and night-suppressed turning strings are excluded" : "Invalid and private links are excluded");
		vissimModeCheckBox.ToolTip = (newSession.IsVissim ? "Solver=VISSIM supports active links and night-suppressed turning strings without OMX route generation." : "Private links are visible but cannot carry road-link ODME routes.");
		countPositionColumn.Visibility = (newSession.IsVissim ? Visibility.Visible : Visibility.Collapsed);
		fitChart.DataContext = null;
		fitStatusText.Text = "Existing OD captured. Configure production/attraction targets, adjust OD cells if needed, then solve.";
		fitStatusText.Foreground = Brushes.DimGray;
		fitStatusText.ToolTip = null;
		ShowMatrix(matrixNetwork);
		ShowEstimatedMatrix();
		ResetBoundaryAssociations(newSession);
		UpdateSummary();
		SetBusy(busy: false);
		RenderNetwork(zoomToFit: true);
	}

	/// <summary>
	/// Adds a VISSIM boundary zone and rebuilds the matrix, carrying values and locks over by zone
	/// ID because the new zone can shift indices; with old zones [_, 10, 30], if 20 lands between
	/// them, old cell (2, 2) for 30→30 moves to (3, 3).
	/// </summary>
	private void OnAddBoundaryClick(object sender, RoutedEventArgs e)
	{
		if (session?.IsVissim != true || !CommitAllEdits())
		{
			return;
		}
		try
		{
			if (!long.TryParse(nodeIdTextBox.Text, out var zoneId))
			{
				throw new InvalidOperationException("Enter numeric or VISSIM-imported zone identifier.");
			}
			TrafficAssignment previous = matrixNetwork;
			session.AddBoundary(zoneId, GetBoundaryType() == BoundaryType.Origin);
			matrixNetwork = session.CreateMatrixNetwork();
			for (int i = 1; i <= previous.GetZoneCount(); i++)
			{
				for (int j = 1; j <= previous.GetZoneCount(); j++)
				{
					int row = matrixNetwork.zoneIds.IndexOf(previous.zoneIds[i]);
					int column = matrixNetwork.zoneIds.IndexOf(previous.zoneIds[j]);
					matrixNetwork.GetDemand()[row, column] = previous.GetDemand()[i, j];
					matrixNetwork.GetDemand().FixDemand[row, column] = previous.GetDemand().FixDemand[i, j];
				}
			}
			matrixNetwork.GetDemand().UpdateSum();
			ResetResults();
			ShowMatrix(matrixNetwork);
			SetEditMode(EditMode.OD);
			RefreshTargets();
		}
		catch (Exception ex)
		{
			ShowError(ex);
		}
	}

	private void OnSaveClick(object sender, RoutedEventArgs e)
	{
		SaveSession();
	}

	/// <summary>
	/// Writes matrix, locks, settings, mapping and the last valid fit to a file; associations are
	/// cloned so later edits do not alter the object handed to Write, and isDirty clears only on
	/// success.
	/// </summary>
	private bool SaveSession()
	{
		if (session == null || cancellation != null || !CommitAllEdits())
		{
			return false;
		}
		SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			Filter = "Driver OD matrix files (*.od4)|*.od4",
			DefaultExt = ".od4",
			RestoreDirectory = true
		};
		if (!saveFileDialog.ShowDialog(this).GetValueOrDefault())
		{
			return false;
		}
		try
		{
			int count = session.Zones.Count;
			ODMESessionFile sessionFile = new ODMESessionFile();
			sessionFile.Session = session;
			sessionFile.SourceFile = sourceFile;
			sessionFile.MaximumPaths = maxPathsUpDown.Value.GetValueOrDefault(24);
			sessionFile.DetourFactor = detourFactorUpDown.Value.GetValueOrDefault(3.0);
			sessionFile.MaximumCountDifference = maxCountDifferenceUpDown.Value.GetValueOrDefault(5.0);
			sessionFile.Matrix = new double[count, count];
			sessionFile.Locks = new bool[count, count];
			sessionFile.MappingVissimTopologySignature = mappingSignature;
			sessionFile.BoundaryAssociations = boundaryAssociations.Select((SynchroVissimBoundaryAssociation association) => association.Clone()).ToList();
			// A fit is saved only when it is valid and has Values.
			sessionFile.LastFit = ((lastResult?.Fit?.IsValid == true && lastResult.Fit.Values != null) ? lastResult : null);
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < count; j++)
				{
					sessionFile.Matrix[i, j] = matrixNetwork.GetDemand()[i + 1, j + 1];
					sessionFile.Locks[i, j] = matrixNetwork.GetDemand().FixDemand[i + 1, j + 1];
				}
			}
			sessionFile.Write(saveFileDialog.FileName);
			isDirty = false;
			messageText.Text = "Road-link ODME session saved to " + saveFileDialog.FileName;
			return true;
		}
		catch (Exception ex)
		{
			ShowError(ex);
			messageText.Text = "Save failed: " + ex.Message;
			return false;
		}
	}

	/// <summary>
	/// Reads the file before touching any state, so a bad file leaves the current session intact.
	/// </summary>
	private void OnOpenClick(object sender, RoutedEventArgs e)
	{
		if (cancellation != null || !CommitAllEdits() || !ConfirmDiscard())
		{
			return;
		}
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Filter = "Driver OD matrix files (*.od4)|*.od4",
			RestoreDirectory = true
		};
		if (!openFileDialog.ShowDialog(this).GetValueOrDefault())
		{
			return;
		}
		try
		{
			ODMESessionFile sessionFile = ODMESessionFile.Read(openFileDialog.FileName);
			// Restoring fires solver-setting and grid events that would call ResetResults; the
			// flag turns those calls into no-ops.
			isLoadingSession = true;
			try
			{
				LoadSession(sessionFile.Session, sessionFile.SourceFile);
				boundaryAssociations = AssociationBuilder.BuildAssociations(sessionFile.Session, sessionFile.BoundaryAssociations);
				mappingSignature = sessionFile.MappingVissimTopologySignature;
				RefreshBoundaryGrid();
				maxPathsUpDown.Value = sessionFile.MaximumPaths;
				detourFactorUpDown.Value = sessionFile.DetourFactor;
				maxCountDifferenceUpDown.Value = sessionFile.MaximumCountDifference;
				for (int i = 0; i < sessionFile.Session.Zones.Count; i++)
				{
					for (int j = 0; j < sessionFile.Session.Zones.Count; j++)
					{
						// The saved matrix overrides the demand LoadSession built, index 0 again
						// reserved for sums.
						matrixNetwork.GetDemand()[i + 1, j + 1] = sessionFile.Matrix[i, j];
						matrixNetwork.GetDemand().FixDemand[i + 1, j + 1] = sessionFile.Locks[i, j];
					}
				}
				matrixNetwork.GetDemand().UpdateSum();
				ShowMatrix(matrixNetwork);
				lastResult = sessionFile.LastFit;
				fitChart.DataContext = sessionFile.LastFit?.Rows.Select((NetworkODMEFitRow row) => new FlowCount(row)).ToList();
				fitStatusText.Text = "Loaded existing OD matrix. Configure production/attraction targets, then solve.";
				RefreshTargets();
				ShowEstimatedMatrix();
				isDirty = false;
				messageText.Text = ((sessionFile.Version == 1) ? "Loaded legacy current-network OD session." : "Loaded current-network OD matrix. Review targets and optionally load detector observations.");
			}
			finally
			{
				isLoadingSession = false;
			}
			// Checked after loading ends, so a VISSIM session saved against another network or
			// period is reset at once.
			EnsureCurrent();
			SetBusy(busy: false);
		}
		catch (Exception ex)
		{
			ShowError(ex);
		}
	}

	private void FlushBoundaryRefresh()
	{
		// Cleared first, so a refresh requested during this one is queued again.
		boundaryRefreshQueued = false;
		if (CommitBoundaryEdits())
		{
			RefreshBoundaryGrid();
		}
	}

	private bool IsSelectedPair(OdPairItem item)
	{
		// Lifted nullable comparison: with no selected origin nothing matches.
		if (item.GetOriginZoneId() == selectedOrigin)
		{
			return item.GetDestinationZoneId() == selectedDestination;
		}
		return false;
	}

	private bool IsSelectedLinkVolume(NetworkODMELinkVolumes volumes)
	{
		return KeyBuilder.FormatKey(volumes.Key) == selectedTargetKey;
	}

	private bool IsSelectedTargetRow(TargetRow row)
	{
		return row.Target.Key == selectedTargetKey;
	}

	private void OnWindowClosed(object sender, EventArgs e)
	{
		mapControl.zoomableCanvas.RemoveStateChanged(OnMapTool);
		mapControl.zoomableCanvas.PreviewMouseLeftButtonDown -= OnMapMouseDown;
	}

	/// <summary>
	/// Counts included targets; VISSIM sessions leave out default-kind targets.
	/// </summary>
	private bool IsSummaryTarget(NetworkODMETarget target)
	{
		return target.Included && (!session.IsVissim || target.Kind != default(NetworkODMETargetKind));
	}

	private void FlushTargetRefresh()
	{
		targetRefreshQueued = false;
		// Dropped while a task runs, not delayed.
		if (cancellation != null)
		{
			return;
		}
		// For Synchro sessions the grid is still rebuilt, through UpdateSummary, which calls
		// RefreshTargets.
		session?.RefreshSynchroBoundaryTargets();
		if (session?.IsVissim ?? false)
		{
			RefreshTargets();
		}
		UpdateSummary();
		RenderNetwork(zoomToFit: false);
	}

	private bool IsCurrentTarget(NetworkODMETarget target)
	{
		return target.Key == selectedTargetKey;
	}

	private bool IsCurrentLinkVolume(NetworkODMELinkVolumes volumes)
	{
		return KeyBuilder.FormatKey(volumes.Key) == selectedTargetKey;
	}

	private bool IsCurrentTargetRow(TargetRow row)
	{
		return row.Target.Key == selectedTargetKey;
	}

	/// <summary>
	/// Reads Owner once the window has a source and hooks its Closing, so closing the owner runs
	/// this window's close checks.
	/// </summary>
	private void OnWindowSourceInitialized(object sender, EventArgs e)
	{
		OwnerWindowHook hook = new OwnerWindowHook();
		hook.host = this;
		hook.owner = base.Owner;
		if (hook.owner != null)
		{
			hook.owner.Closing += OnOwnerClosing;
			base.Closed += hook.OnWindowClosed;
		}
	}
}

// The window's lost closure members, written from their call sites.
public sealed partial class OdMatrixWindow
{
	private sealed partial class TargetLookup
	{
		/// <summary>
		/// A label carrying a target key as prefix names that target; a link label names the
		/// target keyed by its formatted suffix; a plain node label the first target at the node.
		/// </summary>
		internal bool Matches(NetworkODMETarget target)
		{
			if (request.GetPrefix() != null)
			{
				return target.Key == request.GetPrefix();
			}
			if (request.GetSuffix() != null)
			{
				return target.Key == KeyBuilder.FormatKey(request.GetSuffix());
			}
			return target.NodeId == request.NodeId;
		}
	}

	private sealed partial class BoundaryImportResult
	{
		/// <summary>A parsed association whose key is shown in the grid and that carries a link ID.</summary>
		internal bool IsReady(SynchroVissimBoundaryAssociation association)
		{
			return association.VissimLinkId.HasValue && boundaryByKey.ContainsKey(association.Key);
		}

		internal bool IsUnmatched(SynchroVissimBoundaryAssociation association)
		{
			return !IsReady(association);
		}

		internal string Describe(SynchroVissimBoundaryAssociation association)
		{
			return association.Key;
		}
	}

	private sealed partial class EstimatedOdContext
	{
		/// <summary>The estimated trips into one zone: the column of the result matrix summed.</summary>
		internal double ColumnTotal(int column)
		{
			double total = 0.0;
			for (int row = 0; row < zoneCount; row++)
			{
				total += result.Matrix[row, column];
			}
			return total;
		}
	}

	private sealed partial class MapClickContext
	{
		/// <summary>
		/// Selects what the label names; a double click then zooms to the selected target.
		/// </summary>
		internal void HandleClick()
		{
			owner.SelectNode(request);
			if (isDoubleClick && owner.selectedTargetKey != null)
			{
				owner.ZoomTo(owner.selectedTargetKey);
			}
		}
	}

	private sealed partial class NewSessionContext
	{
		/// <summary>Builds the session from the open VISSIM network on the progress dialog's worker.</summary>
		internal NetworkODMESession CreateSession(Action<string> report)
		{
			report?.Invoke("Building the road-link graph");
			return NetworkODMESession.CreateVissim(network, workingStart, vehicleClass);
		}

		/// <summary>Keeps the built session for the window once the worker has finished.</summary>
		internal Task CreateSession(NetworkODMESession built, Action<string> report)
		{
			session = built;
			return Task.CompletedTask;
		}
	}

	private sealed partial class OwnerWindowHook
	{
		/// <summary>Unhooks the owner's closing handler once this window has closed.</summary>
		internal void OnWindowClosed(object sender, EventArgs e)
		{
			owner.Closing -= host.OnOwnerClosing;
		}
	}
}
