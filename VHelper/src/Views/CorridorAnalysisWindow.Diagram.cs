/*
 * Schedules and performs redraws of the corridor diagram and its OD overlays. Change handlers call
 * RefreshDiagram, which restarts refreshTimer. The timer tick either refreshes map overlays or
 * calls EnsureDiagramRendered, which replays the drawing action for currentStage. CorridorStateKey
 * turns the corridor's display settings into a string, and comparing that string with activeLabel
 * detects a corridor change. The isRendering flag blocks nested refreshes while a render runs. OD
 * arc sets come from one of three matrix sources through TryPrepareOdSetFromRequest and
 * BuildOdPairs. A selected OD cell is drawn as route and arrow children of the root DrawingVisual,
 * and ClearOdCellVisuals removes them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using VHelper;
using ListView = System.Windows.Controls.ListView;
using TextBox = System.Windows.Controls.TextBox;

namespace Views;

public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged
{
	/// <summary>
	/// Returns null when no corridor is selected. Otherwise it returns JSON of the id, type,
	/// orientation, arterial display mode, paths, connections and intersection overrides, so an
	/// edit to any of these gives a key that no longer equals activeLabel.
	/// </summary>
	private string CorridorStateKey()
	{
		return (SelectedCorridor != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(new CorridorSnapshot<int, CorridorType, string, ArterialPathDisplayMode, ObservableCollection<FreewayPathDefinition>, ObservableCollection<FreewayPathConnectionDefinition>, ObservableCollection<ArterialIntersectionDisplayOverride>>(SelectedCorridor.Id, SelectedCorridor.CorridorType, SelectedCorridor.DisplayOrientation, SelectedCorridor.ArterialPathDisplayMode, SelectedCorridor.Paths, SelectedCorridor.PathConnections, SelectedCorridor.ArterialIntersectionDisplayOverrides)) : null;
	}

	/// <summary>
	/// The flag only marks map overlays as pending for OnRenderTimerElapsed. While loading, closing
	/// or rendering, the call records that flag and does nothing else.
	/// </summary>
	private void RefreshDiagram(bool refreshMap)
	{
		if (refreshMap)
		{
			pendingMapRefresh = true;
		}
		if (!isLoading && !isClosing && !isRendering)
		{
			RestoreVisualState(GetNetworkView()?.zoomableCanvas?.GetVisual());
			// Clears the network selection when the corridor key differs from activeLabel, so a
			// selection made on another corridor state is not kept.
			if (GetNetworkSession() != null && activeLabel != CorridorStateKey())
			{
				RefreshDiagramAside1();
			}
			// Stopping before starting restarts the countdown, so a burst of calls leads to one
			// tick after the last call.
			refreshTimer.Stop();
			refreshTimer.Start();
		}
	}

	private void OnRefreshRequested(object sender, EventArgs e)
	{
		RefreshDiagram(refreshMap: false);
	}

	private void OnRenderTimerElapsed(object sender, EventArgs e)
	{
		// The timer is stopped first so that each restart gives only one tick.
		refreshTimer.Stop();
		// With the map visible and the zone setting on, only map overlays are refreshed, and only
		// when a caller passed true. The stick diagram is not redrawn on this branch. A missing
		// analysis context counts as a hidden map.
		if ((GetAnalysisContext()?.IsMapVisible()).GetValueOrDefault() && VHelper.Properties.Settings.Default.ShowCorridorODZonesInMap)
		{
			if (pendingMapRefresh)
			{
				pendingMapRefresh = false;
				GetAnalysisContext().RefreshMapOverlays();
			}
		}
		else
		{
			EnsureDiagramRendered();
		}
	}

	private void EnsureDiagramRendered()
	{
		// CommitPendingEdits must return true before anything is drawn. A null context or null
		// host also ends the call.
		if (isClosing || isLoading || isRendering || GetAnalysisContext()?.CommitPendingEdits() != true || GetNetworkView()?.zoomableCanvas == null)
		{
			return;
		}
		RestoreVisualState(GetNetworkView().zoomableCanvas.GetVisual());
		// When a diagram is shown, this returns early if the host's root is not the visual this
		// window last recorded, or if nothing is flagged, the key matches and IsDiagramCurrent
		// holds. In the shown code, renderedVisual is set only by RenderStatusMessage.
		if (IsNetworkReady() && (renderedVisual == null || renderedVisual != GetNetworkView().zoomableCanvas.GetVisual() || (!needsRedraw && activeLabel == CorridorStateKey() && IsDiagramCurrent())))
		{
			return;
		}
		// While an import, export or ODME task runs, the timer is re-armed to retry later, and
		// isRendering is left untouched.
		if (importScope != null || exportScope != null || IsOdmeTaskRunning())
		{
			refreshTimer.Start();
			return;
		}
		isRendering = true;
		try
		{
			// An empty host resets the stage to the plain freeway diagram and marks a redraw as
			// needed.
			if (!IsNetworkReady())
			{
				currentStage = CorridorStage.FreewayDiagram;
				needsRedraw = true;
			}
			if (SelectedCorridor == null || GetNetwork() == null)
			{
				RenderStatusMessage();
				return;
			}
			ClearOdCellVisuals();
			if (activeLabel != CorridorStateKey())
			{
				EnsureDiagramRenderedAside1();
			}
			// Replays the action of the last shown stage. A successful diagram render returns at
			// once, and finally still clears isRendering. Stages not listed here do nothing and
			// reach the fallback check below.
			switch (currentStage)
			{
			case CorridorStage.FreewayDiagram:
			case CorridorStage.ZoneDiagram:
				// Passing false for the third argument keeps this automatic refresh from logging
				// the no-network error or showing corridor dialogs.
				if (RenderDiagram(currentStage == CorridorStage.ZoneDiagram, b: true, d: false))
				{
					return;
				}
				break;
			case CorridorStage.FreewayRoute:
				OnShowFreewayRouteClick(this, new RoutedEventArgs());
				break;
			case CorridorStage.RunResults:
				OnRunClick(this, new RoutedEventArgs());
				break;
			}
			// After the route or run stages, or a failed diagram render, the status message
			// replaces the diagram if it is still flagged or stale.
			if (needsRedraw || activeLabel != CorridorStateKey() || !IsDiagramCurrent())
			{
				RenderStatusMessage();
			}
		}
		catch (Exception ex)
		{
			Logger2.Log.Warn(ex, "Failed to refresh freeway corridor volume display.");
			RenderStatusMessage();
			// RenderStatusMessage has already set WindowStatus, so this line overrides that text
			// with the exception message.
			WindowStatus = "Failed to refresh volume display: " + ex.Message;
		}
		finally
		{
			isRendering = false;
		}
	}

	private bool IsDiagramCurrent()
	{
		// RunResults, and an arterial corridor in the two diagram stages or the route stage, count
		// as current only when savedStartTime equals the file's working period start. Every other
		// case is always current. For example, an arterial ZoneDiagram whose start time changed
		// returns false, and EnsureDiagramRendered redraws it.
		return (currentStage == CorridorStage.RunResults || (SelectedCorridor?.CorridorType == CorridorType.Arterial && (currentStage == CorridorStage.FreewayDiagram || currentStage == CorridorStage.ZoneDiagram || currentStage == CorridorStage.FreewayRoute))) ? ((savedStartTime == VHelperFile?.WorkingPeriodStartTime) ? true : false) : true;
	}

	private void RenderStatusMessage()
	{
		// Picks the corridor word from the stage. ArterialPath gives "No VISSIM network or
		// arterial path corridor selection…". Stages not listed use the default word.
		string obj = currentStage switch
		{
			CorridorStage.Freeway => "freeway", 
			CorridorStage.FreewayDistance => "freeway distance", 
			CorridorStage.ArterialPath => "arterial path", 
			CorridorStage.ArterialPathDistance => "arterial path distance", 
			CorridorStage.OdArcs => "arterial intersection design", 
			CorridorStage.RunResults => "freeway/arterial connections", 
			_ => "arterial", 
		};
		string text = "No VISSIM network or " + obj + " corridor selection is available for volume display.";
		DrawingVisual drawingVisual = new DrawingVisual();
		using (DrawingContext drawingContext = drawingVisual.RenderOpen())
		{
			// The message is drawn at (20, 20) in 16-point type, using the window's PixelsPerDip
			// so the text scales with display DPI.
			drawingContext.DrawText(new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 16.0, Brushes.DarkOrange, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(20.0, 20.0));
		}
		GetNetworkView().zoomableCanvas.SetVisual(drawingVisual);
		// Recording the message visual while needsRedraw stays true makes the next
		// EnsureDiagramRendered get past its early return and try a real render again.
		renderedVisual = drawingVisual;
		needsRedraw = true;
		SaveVisualState();
		GetNetworkView().FitToWindow();
		WindowStatus = text.Replace('\n', ' ');
	}

	/// <summary>
	/// Returns false when the window is closing, the corridor key no longer matches the captured
	/// one, or the host's root visual was replaced. In that case it also sets a status and
	/// schedules a new refresh.
	/// </summary>
	private bool CheckVisualStillValid(string a, Visual b)
	{
		if (isClosing || a != CorridorStateKey() || b != GetNetworkView().zoomableCanvas.GetVisual())
		{
			WindowStatus = "Freeway corridor diagram state changed while loading. Refresh skipped.";
			RefreshDiagram(refreshMap: false);
			return false;
		}
		return true;
	}

	private void OnShowZonesClick(object a, RoutedEventArgs b)
	{
		// Returns without doing anything while ShutdownHelper.IsBusy reports true.
		if (ShutdownHelper.IsBusy(0.1))
		{
			return;
		}
		ShowCorridorODZonesOnStickDiagram = true;
		ShowInternalCorridorODZonesOnStickDiagram = true;
		// Draws with zones, zooms to fit, and reports errors to the user.
		RenderDiagram(a: true, b: true, d: true);
	}

	private void OnBuildOdArcsClick(object a, RoutedEventArgs b)
	{
		if (ShutdownHelper.IsBusy(0.1))
		{
			return;
		}
		// Checks run in order: the network, the selected corridor (with warnings), then an OD set.
		// The zone flags and the zone list are set only after all of them pass.
		VISSIMNetwork vISSIMNetwork = GetNetwork();
		if (vISSIMNetwork == null)
		{
			GetOrCreateCommand().LogError("Open a VISSIM network first.");
		}
		else if (EnsureCorridorSelected(a: true) && TryGetOdSet(out var odSet, out var resultLabel))
		{
			ShowCorridorODZonesOnStickDiagram = true;
			odZonesVisible = true;
			internalOdZonesVisible = ShowInternalCorridorODZonesOnStickDiagram;
			odZoneList = CorridorODZones.ToList();
			GetAnalysisContext().CommitPendingEdits();
			ApplyOdArcs(vISSIMNetwork, odSet, resultLabel);
		}
	}

	private void ApplyOdArcs(VHelper.VISSIMNetwork a, ItemCollection2 b, string d)
	{
		// Loads the OD set as a volume stick diagram. It stores the set, its label and the
		// resulting root visual so that ODArcMinimumFlow can reapply them.
		GetNetworkView().TryCreateMainVisual(a, ImportMode.VolumeStickDiagram, VHelperFile, null, null, null, b, true, CreateSelectionState());
		ApplyViewModeWithOptions(CorridorStage.OdArcs, SelectedCorridor?.Id, true, ShowInternalCorridorODZonesOnStickDiagram);
		GetNetworkView().FitToWindow();
		lastOdSet = b;
		lastOdSetLabel = d;
		lastOdVisual = GetNetworkView().zoomableCanvas.GetVisual();
		FlowFilterContext flowFilter = new FlowFilterContext();
		flowFilter.minimumVolume = ODArcMinimumFlow;
		// Counts the entries that pass the minimum volume. For example, 30 of 40 entries meeting a
		// minimum of 50 gives "Loaded 30 of 40 OD arcs … with minimum 50".
		int count = b.GetItems().Count(flowFilter.MatchesMinimumVolume);
		WindowStatus = ((count == b.GetItems().Count) ? string.Format("Loaded {0} OD arcs for {1}: {2}.", count, d, b.ComputeTotal()) : string.Format("Loaded {0} of {1} OD arcs for {2} with minimum {3}: {4}.", count, b.GetItems().Count, d, flowFilter.minimumVolume, b.ComputeTotal()));
	}

	public int ODArcMinimumFlow
	{
		get
		{
			// Reads as 0 when there is no file, and clamps negative stored values to 0.
			return Math.Max(0, VHelperFile?.ODArcMinimumFlow ?? 0);
		}
		set
		{
			// A negative input such as -5 is stored as 0. The setter acts only when a file exists
			// and the clamped value differs from the stored one.
			int num = Math.Max(0, value);
			if (VHelperFile != null && VHelperFile.ODArcMinimumFlow != num)
			{
				VHelperFile.ODArcMinimumFlow = num;
				GetAnalysisContext()?.MarkFileDirty();
				NotifyPropertyChanged(nameof(ODArcMinimumFlow));
				VHelper.VISSIMNetwork vISSIMNetwork = GetNetwork();
				Visual visual = GetNetworkView()?.zoomableCanvas?.GetVisual();
				// Reapplies the arcs only while the diagram ApplyOdArcs drew is still the
				// unchanged root: same visual, OdArcs stage, not flagged, and the same corridor
				// key.
				if (vISSIMNetwork != null && lastOdSet != null && visual != null && visual == lastOdVisual && currentStage == CorridorStage.OdArcs && !needsRedraw && activeLabel == CorridorStateKey())
				{
					ApplyOdArcs(vISSIMNetwork, lastOdSet, lastOdSetLabel);
				}
			}
		}
	}

	private void OnAssignClick(object a, RoutedEventArgs b)
	{
		if (ShutdownHelper.IsBusy(0.1))
		{
			return;
		}
		// The active cell is read before the redraw, and the status text below depends on whether
		// one was found.
		bool flag = TryGetActiveCell(out var cell, out var isInternal);
		ClearOdCellVisuals();
		bool flag2 = RenderDiagram(a: true, b: true, d: true);
		if (flag2)
		{
			arrowVisual = null;
			if (flag)
			{
				// The stored cell key is reset so that DrawOdCell draws the cell again on the new
				// root.
				lastCellVisualKey = null;
				DrawOdCell(cell, isInternal);
			}
			WindowStatus = (flag ? "Traffic diagram restored with freeway/arterial connection display." : "Traffic diagram restored with VISSIM freeway connector arrows.");
		}
	}

	private bool TryGetOdSet(out ItemCollection2 a, out string b)
	{
		a = null;
		b = string.Empty;
		// The result matrix tab always uses demand, and the feasibility tab uses OD input. On
		// other tabs, arterial corridors use demand and freeway corridors use the matrix. The
		// label follows the chosen source.
		if (VolumeTabs?.SelectedItem == ResultMatrixTab)
		{
			b = "Arterial volume distance";
			return TryBuildFromDemand(out a);
		}
		if (VolumeTabs?.SelectedItem == FeasibilityTab)
		{
			b = "Freeway corridor volume distance";
			return TryBuildFromOdInput(out a);
		}
		if (IsArterialCorridor)
		{
			b = "Arterial volume distance";
			return TryBuildFromDemand(out a);
		}
		b = "Freeway corridor volume distance";
		return TryBuildFromMatrix(out a);
	}

	private bool TryBuildFromOdInput(out ItemCollection2 a)
	{
		// Each builder pairs a CommandEntry (name, status callback, hint and two flags) with a
		// validation delegate and a data delegate, both consumed by TryPrepareOdSetFromRequest.
		FeasibilityContext context = new FeasibilityContext();
		context.owner = this;
		context.request = new CommandEntry("Freeway corridor volume distance", new Action<string>(context.SetFeasibilityStatus), "Select an origin zone in this freeway corridor.", false, false);
		return TryPrepareOdSetFromRequest(context.request, new Func<bool>(context.HasFeasibilityMatrix), new Func<Tuple<IList<string>, double[,]>>(context.GetFeasibilityMatrix), out a);
	}

	private bool TryBuildFromMatrix(out ItemCollection2 a)
	{
		MatrixInputContext context = new MatrixInputContext();
		context.window = this;
		context.request = new CommandEntry("Freeway corridor volume distance", new Action<string>(context.SetStatus), "Select an origin zone east of this arterial corridor.", true, true);
		return TryPrepareOdSetFromRequest(context.request, new Func<bool>(context.Validate), new Func<Tuple<IList<string>, double[,]>>(context.BuildMatrixData), out a);
	}

	private bool TryBuildFromDemand(out ItemCollection2 a)
	{
		DemandInputContext context = new DemandInputContext();
		context.Owner = this;
		context.Source = new CommandEntry("Arterial volume distance", new Action<string>(context.SetStatus), "Select an origin zone west of this freeway corridor.", true, false);
		return TryPrepareOdSetFromRequest(context.Source, new Func<bool>(context.EnsureMatrixLoaded), new Func<Tuple<IList<string>, double[,]>>(context.GetMatrixData), out a);
	}

	private bool TryPrepareOdSetFromRequest(CommandEntry a, Func<bool> b, Func<Tuple<IList<string>, double[,]>> d, out ItemCollection2 e)
	{
		e = null;
		// Steps run in order. Corridor zones must load and be non-empty, or the entry's hint is
		// shown. The source must validate. The endpoint lookups are built. Only then is the label
		// list and matrix fetched.
		if (!LoadCorridorZones(false) || CorridorODZones.Count == 0)
		{
			return ShowOdError(a, a.GetHint(), true);
		}
		if (!b())
		{
			// A failed validation returns false with no dialog from this method.
			return false;
		}
		Dictionary<string, NetworkElement> dictionary = GetZoneLookup(a: true);
		Dictionary<string, NetworkElement> dictionary2 = GetZoneLookup(a: false);
		// Empty origin or destination lookups are an error only when the entry reports itself as
		// checked.
		if (a.GetIsChecked() && (dictionary.Count == 0 || dictionary2.Count == 0))
		{
			return ShowOdError(a, "No loaded path-zone endpoints are available for the freeway corridor rows/columns.", true);
		}
		Tuple<IList<string>, double[,]> tuple = d();
		return BuildOdPairs(tuple.Item1, tuple.Item2, dictionary, dictionary2, a, out e);
	}

	private bool ShowOdError(CommandEntry a, string b, bool d)
	{
		// The status callback is optional, but the dialog always appears. The constant false
		// return lets callers return this call directly.
		if (d)
		{
			a.GetCallback()(b);
		}
		MessageBox.Show(this, b, "Volume distance path unavailable", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		return false;
	}

	private bool BuildOdPairs(IList<string> a, double[,] b, IDictionary<string, NetworkElement> d, IDictionary<string, NetworkElement> e, CommandEntry i, out ItemCollection2 j)
	{
		// The output collection is created before the null check, so callers get a non-null
		// collection even on failure.
		j = new ItemCollection2();
		if (a == null || b == null || d == null || e == null)
		{
			return false;
		}
		int count = a.Count;
		// One label list indexes both rows and columns, so the matrix must be at least count by
		// count. Rows are kept only for origin zones and columns only for destination zones.
		for (int n = 0; n < count; n++)
		{
			string text = NormalizeLabel(a[n]);
			if (!d.TryGetValue(text, out var value))
			{
				continue;
			}
			for (int t = 0; t < count; t++)
			{
				string key = NormalizeLabel(a[t]);
				if (e.TryGetValue(key, out var value2))
				{
					// Negative values clamp to 0 and are dropped like zeros. With labels
					// ["1","2"], origins {1}, destinations {1,2} and row 1 = [0, 120], only the
					// 1→2 entry of 120 is added.
					double num = Math.Max(0.0, b[n, t]);
					if (num > 0.0)
					{
						j.GetItems().Add(new VolumeEntry(CreateZoneKey(text, value), CreateZoneKey(key, value2), num));
					}
				}
			}
		}
		if (j.GetItems().Count == 0)
		{
			string text2 = "No volume values were found between the loaded endpoint zones of " + i.Name + ".";
			// When the entry is not enabled, the empty result is reported only through the status
			// callback, without a dialog.
			if (!i.GetIsEnabled())
			{
				i.GetCallback()(text2);
				return false;
			}
			return ShowOdError(i, text2, true);
		}
		i.GetCallback()($"{i.Name} volume distance calculated from {j.GetItems().Count} zone-to-zone OD demand entries: {j.ComputeTotal()}.");
		return true;
	}

	private Dictionary<string, NetworkElement> GetZoneLookup(bool a)
	{ Dictionary<string, NetworkElement> __result = new Dictionary<string, NetworkElement>(); GetZoneLookupAside(a, ref __result); return __result; }

	private static ZoneMarker CreateZoneKey(string a, NetworkElement b)
	{
		// A blank label falls back to the zone id, then any description is appended. For example,
		// "12" with description "Mall" shows "12 - Mall". The raw label is passed on unchanged.
		string text = (string.IsNullOrWhiteSpace(a) ? ((b != null) ? b.ZoneId.ToString() : string.Empty) : a);
		if (b != null && !string.IsNullOrWhiteSpace(b.Description))
		{
			text = text + " - " + b.Description;
		}
		return new ZoneMarker(a, text, b);
	}

	private void DrawOdCell(ODMatrixCellViewModel a, bool b)
	{
		ClearOdCellVisuals();
		if (a == null)
		{
			return;
		}
		// With a diagram already shown, this only schedules a refresh, so the overlay is drawn on
		// the current root and a later timer render may replace it.
		PrepareOdCellSelection();
		string originZoneBase = NormalizeLabel(a.OriginZone);
		string destinationZoneBase = NormalizeLabel(a.DestinationZone);
		// Each lookup step that fails ends the call, after setting a status for the zone and
		// visual failures.
		if (!FindCorridorZone(originZoneBase, b, true, out var zone) || !FindCorridorZone(destinationZoneBase, b, false, out var zone2))
		{
			WindowStatus = "Unable to identify corridor zones for the selected OD cell.";
			return;
		}
		if (!FindZoneVisual(zone, out var originVisual) || !FindZoneVisual(zone2, out var destinationVisual))
		{
			WindowStatus = "Unable to locate the selected OD endpoints on the corridor diagram.";
			return;
		}
		if (!TryGetVisualCenter(originVisual, out var a2) || !TryGetVisualCenter(destinationVisual, out var a3))
		{
			return;
		}
		DrawingVisual drawingVisual = GetDiagramRoot();
		if (drawingVisual == null)
		{
			return;
		}
		List<long> list = new List<long>();
		bool flag = false;
		// General-purpose routing is used on the arterial intersections tab when demand
		// calculation is possible. In that case only whether a route exists is kept, and its link
		// list is discarded.
		bool useGeneralPurpose = VolumeTabs?.SelectedItem == ArterialIntersectionsTab && CanRunDemandCalculation();
		if (corridorRouter != null)
		{
			try
			{
				CorridorDemandClass demandClass = (useGeneralPurpose ? CorridorDemandClass.GeneralPurpose : SelectedCorridorDemandClass);
				Tuple<List<long>, double> tuple = corridorRouter.RouteBetweenZones(zone, zone2, demandClass);
				if (tuple?.Item1 != null)
				{
					flag = tuple.Item1.Count > 0;
					if (!useGeneralPurpose)
					{
						list = tuple.Item1;
					}
				}
			}
			catch (Exception ex)
			{
				// Router exceptions are logged and treated as no route, so the arrow is still
				// drawn.
				DiagnosticLog.Warn(ex, "VISSIM demand section lookup failed for corridor OD cell " + (zone?.ZoneId).ToString() + "->" + (zone2?.ZoneId).ToString());
			}
		}
		int value = 0;
		// The route marker is added only when TryDrawRoute succeeds. Its count selects the status
		// wording below.
		if (RouteDrawing.TryDrawRoute(drawingVisual, list, a2, out var drawingVisual2, out value))
		{
			markerVisual = drawingVisual2;
			drawingVisual.Children.Add(drawingVisual2);
		}
		// The arrow is always added. Its style depends on whether a route was found, the corridor
		// orientation and the left-hand driving flag.
		DrawingVisual drawingVisual3 = RouteDrawing.CreateArrowVisual(a2, a3, flag, TravelDirection.ParseOrDefault(VHelperFile.GetSelectedCorridorOrientation()), VHelperFile.IsUKLeftHand);
		arrowVisual = drawingVisual3;
		drawingVisual.Children.Add(drawingVisual3);
		WindowStatus = "Origin " + a.OriginZone + " -> destination " + a.DestinationZone + ((value > 0) ? (", " + value + " selected OD-link segment(s) highlighted inside the corridor box plus an OD-aligned boundary line") : (useGeneralPurpose ? (flag ? ", connector/ramp chains highlighted" : ", freeway mainline chain shown as direct path (ramp chains unavailable)") : ", VISSIM freeway connector/ramp chains highlighted"));
	}

	private void ClearOdCellVisuals()
	{
		DrawingVisual drawingVisual = GetDiagramRoot();
		if (drawingVisual != null && arrowVisual != null)
		{
			drawingVisual.Children.Remove(arrowVisual);
		}
		if (drawingVisual != null && markerVisual != null)
		{
			drawingVisual.Children.Remove(markerVisual);
		}
		// Both fields are cleared even when there is no root, so a later call never removes these
		// visuals from a different root.
		arrowVisual = null;
		markerVisual = null;
	}

	private DrawingVisual GetDiagramRoot()
	{
		// Returns null when there is no view or host.
		return (GetNetworkView() != null && GetNetworkView().zoomableCanvas != null) ? GetNetworkView().zoomableCanvas.GetVisual() : null;
	}

	private bool TryGetVisualCenter(DrawingVisual a, out Point b)
	{
		b = default(Point);
		Rect rect = GetVisualBounds(a);
		if (rect.IsEmpty)
		{
			return false;
		}
		// Takes the centre of the visual's bounds. A rect at (10, 20) sized 100×40 gives (60, 40).
		// Empty bounds return false.
		b = new Point(rect.Left + rect.Width / 2.0, rect.Top + rect.Height / 2.0);
		return true;
	}

	private void PrepareOdCellSelection()
	{
		// Nothing happens without a selected corridor that has a positive id.
		int num = ((SelectedCorridor != null) ? SelectedCorridor.Id : 0);
		if (num <= 0)
		{
			return;
		}
		if (IsNetworkReady())
		{
			RefreshDiagram(refreshMap: false);
			WindowStatus = "Loading selected freeway corridor diagram before selecting an OD cell.";
		}
		else
		{
			ShowCorridorODZonesOnStickDiagram = true;
			ShowInternalCorridorODZonesOnStickDiagram = true;
			// With no diagram yet, a zone diagram is drawn at once, without user-facing errors.
			RenderDiagram(a: true, b: true, d: false);
		}
	}

	private bool IsNetworkReady()
	{
		return GetNetworkView()?.zoomableCanvas != null && !GetNetworkView().zoomableCanvas.IsContentEmpty();
	}

	private bool IsDiagramTabSelected()
	{
		return MainTabs != null && MainTabs.SelectedItem == diagramTab;
	}

	private void OnShowZonesChecked(object sender, RoutedEventArgs e)
	{
		odZonesVisible = ShowCorridorODZonesOnStickDiagram;
		if (IsArterialCorridor)
		{
			RebuildArterialIntersections();
		}
		// Hiding outer zones also hides internal zones and drops the zone list. The internal flag
		// is copied after that reset.
		if (!ShowCorridorODZonesOnStickDiagram)
		{
			ShowInternalCorridorODZonesOnStickDiagram = false;
			odZoneList = null;
		}
		internalOdZonesVisible = ShowInternalCorridorODZonesOnStickDiagram;
		WindowStatus = (ShowCorridorODZonesOnStickDiagram ? "Queued corridor OD zones on freeway diagram." : "Corridor OD zones hidden on freeway diagram.");
	}

	private void OnShowInternalZonesChecked(object sender, RoutedEventArgs e)
	{
		// Showing internal zones forces outer zones on. Hiding them leaves the outer setting as it
		// was.
		if (ShowInternalCorridorODZonesOnStickDiagram)
		{
			ShowCorridorODZonesOnStickDiagram = true;
		}
		odZonesVisible = ShowCorridorODZonesOnStickDiagram;
		internalOdZonesVisible = ShowInternalCorridorODZonesOnStickDiagram;
		WindowStatus = ((!ShowInternalCorridorODZonesOnStickDiagram) ? "All corridor OD zones will be placed beside freeway." : "Internal corridor OD zones will be placed beside freeway.");
	}

	private void OnDescribeNetworkClick(object sender, RoutedEventArgs e)
	{
		VISSIMNetwork vISSIMNetwork = GetNetwork();
		if (vISSIMNetwork == null)
		{
			GetOrCreateCommand().LogError("Open a VISSIM network first.");
		}
		else if (TryGetPathSequence(vISSIMNetwork, out var sequence))
		{
			// Replaces the notes text with the normalized link path of the corridor sequence.
			NotesTextBox.Text = NetworkHelpers.NormalizeLinkPath(vISSIMNetwork, sequence, null);
		}
	}

	private void OnShowFreewayRouteClick(object sender, RoutedEventArgs e)
	{
		if (ShutdownHelper.IsBusy(0.1))
		{
			return;
		}
		VISSIMNetwork vISSIMNetwork = GetNetwork();
		if (vISSIMNetwork == null)
		{
			GetOrCreateCommand().LogError("Open a VISSIM network first.");
			return;
		}
		if (!TryBuildCorridorPaths(vISSIMNetwork, out var pathSet, true))
		{
			return;
		}
		FreewayPathRecord displayPath = FindDisplayPath(pathSet);
		// The display path must parse as an id list, or nothing is drawn.
		if (displayPath == null || !IdParser.TryParseIdList(displayPath.Path, out var linkIds))
		{
			return;
		}
		double num = NetworkHelpers.GetRouteLength(vISSIMNetwork, displayPath.Path);
		// Scales the route length by 1200 per 8000 and rounds to hundreds. 20000 gives 3000, and
		// 13000 gives 1950, which banker's rounding turns into 2000.
		int num2 = (int)(Math.Round(num / 8000.0 * 1200.0 / 100.0) * 100.0);
		// The configured diagram length is only ever raised, never shrunk.
		if (VHelperFile.FreewayDiagramLengthPixels < num2)
		{
			VHelperFile.FreewayDiagramLengthPixels = num2;
		}
		GetAnalysisContext().CommitPendingEdits();
		// Passes false for the sixth flag when called from EnsureDiagramRendered, where
		// isRendering is true.
		if (GetNetworkView().TryCreateMainVisual(vISSIMNetwork, ImportMode.FreewayStickDiagram, VHelperFile, null, null, null, null, !isRendering, CreateSelectionState()))
		{
			ApplyViewModeWithOptions(CorridorStage.FreewayRoute, pathSet.Corridor?.Id, false, false);
		}
	}

	internal bool RenderDiagram(bool a, bool b, bool d)
	{
		// The first flag adds OD zones, the second zooms to fit, and the third allows user-facing
		// errors and warnings. The method returns true only after LoadDiagram succeeds.
		VISSIMNetwork vISSIMNetwork = GetNetwork();
		if (vISSIMNetwork == null)
		{
			if (d)
			{
				GetOrCreateCommand().LogError("Open a VISSIM network first.");
			}
			return false;
		}
		if (!EnsureCorridorSelected(d))
		{
			return false;
		}
		if (!TryBuildCorridorPaths(vISSIMNetwork, out CorridorPathSet pathSet, d))
		{
			return false;
		}
		if (a)
		{
			ShowCorridorODZonesOnStickDiagram = true;
			LoadCorridorZones(false);
			if (IsArterialCorridor)
			{
				RebuildArterialIntersections();
			}
		}
		odZonesVisible = a;
		internalOdZonesVisible = ShowInternalCorridorODZonesOnStickDiagram;
		odZoneList = (a ? CorridorODZones.ToList() : null);
		List<SegmentLaneSet> odLinkBoxes = null;
		// OD link boxes apply only to freeway corridors with zones. When the arcs do not load, the
		// boxes are dropped and the plain freeway mode is used instead.
		if (a && !IsArterialCorridor)
		{
			odLinkBoxes = CalculatePathSegments(vISSIMNetwork, pathSet, out var _, out var arcsLoaded);
			if (!arcsLoaded)
			{
				odLinkBoxes = null;
			}
		}
		GetAnalysisContext().CommitPendingEdits();
		if (!GetNetworkView().TryCreateMainVisual(vISSIMNetwork, (odLinkBoxes != null) ? ImportMode.VolumeStickDiagram : ImportMode.FreewayStickDiagram, VHelperFile, null, odLinkBoxes, null, null, d, CreateSelectionState()))
		{
			return false;
		}
		// Records the stage that EnsureDiagramRendered will replay on later refreshes.
		ApplyViewModeWithOptions(a ? CorridorStage.ZoneDiagram : CorridorStage.FreewayDiagram, pathSet.Corridor?.Id, a, a && ShowInternalCorridorODZonesOnStickDiagram);
		if (b)
		{
			GetNetworkView().FitToWindow();
		}
		GetNetworkView().UpdateLayout();
		WindowStatus = ((odLinkBoxes != null) ? "Freeway corridor OD volume arcs loaded from VISSIM arcs." : (a ? "Freeway corridor freeway/arterial connection display loaded from VISSIM demand sections." : "Freeway corridor diagram loaded with VISSIM freeway connector arrows (manual zone display ignored for temporary demand sections)."));
		return true;
	}

	private bool EnsureCorridorSelected(bool a)
	{
		return GetValidCorridor(a, ShowAnalysisWarning) != null;
	}

	private FreewayCorridorDefinition GetValidCorridor(bool a, Action b)
	{
		// Prefers SelectedCorridor and falls back to the file's selected corridor. A corridor is
		// valid only when its display path has a non-blank link sequence. Messages appear only
		// when the flag is true.
		FreewayCorridorDefinition freewayCorridorDefinition = SelectedCorridor ?? VHelperFile?.GetSelectedFreewayCorridor();
		if (freewayCorridorDefinition == null)
		{
			if (a)
			{
				b();
			}
			return null;
		}
		FreewayPathDefinition displayPath = freewayCorridorDefinition.GetDisplayPath();
		if (displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence))
		{
			if (a)
			{
				MessageBox.Show(this, (freewayCorridorDefinition.CorridorType == CorridorType.Arterial) ? "Define the arterial path first. Use VDiff to select the VISSIM arterial link and connector sequence." : "Define the freeway corridor first. Use VDiff to generate the freeway mainline link and connector sequence.", "Corridor unavailable", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			return null;
		}
		return freewayCorridorDefinition;
	}

	private void OnRedrawClick(object a, RoutedEventArgs b)
	{
		if (ShutdownHelper.IsBusy(0.1))
		{
			return;
		}
		// Redraws using the current outer-zone setting, zooming and reporting errors.
		RenderDiagram(ShowCorridorODZonesOnStickDiagram, b: true, d: true);
	}
}
