/*
 * Moved aside unchanged (out of the build): the main window's pieces that call into classes still out
 * of the build (ParkingLotEditor, SynchroSignalImporter; StudyDataWindow stands nowhere) or into
 * members that stand nowhere (the ReductionEditorWindow and RoadMarkingEditor dialogs build, but the
 * editor members their factories pass stand nowhere). Their callers call the partial-method
 * stand-ins declared in MainWindow2.StandIns.cs; until this file builds those calls do nothing.
 * Back in place (their classes build now): the priority rule dialog (EditRecord, NodeContext.Create), the
 * detector transfer, calibration report and routing settings windows' fields, creators and clear
 * handlers, and the reload after the import check (ReloadNetworkAsync).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using VHelper;
using VHelper.Properties;

namespace Views
{
	public sealed partial class MainWindow2
	{
		// EditRecord (MainWindow2.Members.cs): the ReductionEditorWindow dialog builds; its factory's NetworkEditor.GetAccessLevel stands nowhere
		partial void EditRecordAside(NetworkEditor.TravelTimeSample a, LaneSegment b, ref NetworkEditor.TravelTimeSample result)
		{
			result = aflaMoved(a, b);
		}

		private NetworkEditor.TravelTimeSample aflaMoved(NetworkEditor.TravelTimeSample a, LaneSegment b)
		{
			SectionFactory factory = new SectionFactory();
			factory.Sample = a;
			factory.Owner = b;
			return ShowDialogResult<ReductionEditorWindow, NetworkEditor.TravelTimeSample>(factory.CreateSection, dialog => dialog.Result);
		}

		// EditRecord (MainWindow2.Members.cs): the RoadMarkingEditor dialog builds; its value callback's NetworkEditor.GetSignalValue and SignalHeadData.HeadId stand nowhere
		partial void EditRecordAside(NetworkEditor.SignalHeadData a, LaneInfo b, ref NetworkEditor.SignalHeadData result)
		{
			result = aflaMoved(a, b);
		}

		private NetworkEditor.SignalHeadData aflaMoved(NetworkEditor.SignalHeadData a, LaneInfo b)
		{
			DetectorFactory factory = new DetectorFactory();
			factory.Source = a;
			factory.Detector = b;
			return ShowDialogResult<RoadMarkingEditor, NetworkEditor.SignalHeadData>(factory.Create, dialog => dialog.Result);
		}

		// EditRecord (MainWindow2.Members.cs): ParkingLotEditor is out of the build (another version of the record dialog: its constructor and Result)
		partial void EditRecordAside(NetworkEditor.ParkingLotData a, VISSIMParkingLot b, ref NetworkEditor.ParkingLotData result)
		{
			result = aflaMoved(a, b);
		}

		private NetworkEditor.ParkingLotData aflaMoved(NetworkEditor.ParkingLotData a, VISSIMParkingLot b)
		{
			LabelContext factory = new LabelContext();
			factory.Definition = a;
			factory.Lot = b;
			return ShowDialogResult<ParkingLotEditor, NetworkEditor.ParkingLotData>(factory.CreateParkingLot, dialog => dialog.Result);
		}

		// NetworkEditor.GetSamples and the one-argument Resolve stand nowhere
		private sealed partial class ConnectorBuilderClosure
		{
			internal ReductionEditorWindow Create(NetworkEditor editor, VISSIMNetwork network)
			{
				// The label closure keeps a link back to this builder and uses the editor both for
				// labels and for the samples passed to the window.
				SegmentLabelClosure labels = new SegmentLabelClosure();
				labels.Builder = this;
				labels.Network = editor;
				return new ReductionEditorWindow(network, NetworkEditor.Resolve(Source), labels.GetSegmentLabel, labels.Network.GetSamples(), true);
			}
		}

		// its value callback (LabelClosure.GetValue below) stands aside
		private sealed partial class DetectorFactory
		{
			internal RoadMarkingEditor Create(NetworkEditor editor, VISSIMNetwork network)
			{
				LabelClosure labels = new LabelClosure();
				labels.Factory = this;
				labels.Editor = editor;
				// Labels use the lane's ID or 0; the value callback reads signal values for this
				// factory's head ID.
				return new RoadMarkingEditor(network, Source, new Func<NetworkEditor.SignalHeadData, string>(labels.GetLabel), new Func<int, double, double?>(labels.GetValue));
			}
		}

		// the value callback of the RoadMarkingEditor; NetworkEditor.GetSignalValue and SignalHeadData.HeadId stand nowhere
		private sealed partial class LabelClosure
		{
			internal double? GetValue(int index, double value)
			{
				return Editor.GetSignalValue(Factory.Source.HeadId, index, value);
			}
		}

		// NetworkEditor.GetAccessLevel stands nowhere (what the dialog takes as its default end time)
		private sealed partial class SectionFactory
		{
			/// <summary>
			/// The resolver keeps a reference to this factory, so each label reads Owner's ID at
			/// the moment it is formatted; a null Owner gives 0.
			/// </summary>
			internal ReductionEditorWindow CreateSection(NetworkEditor a, VISSIMNetwork b)
			{
				MainWindow2.SectionNameResolver resolver = new MainWindow2.SectionNameResolver();
				resolver.Parent = this;
				resolver.Catalog = a;
				return new ReductionEditorWindow(b, this.Sample, new Func<NetworkEditor.TravelTimeSample, string>(resolver.ResolveSectionName), resolver.Catalog.GetAccessLevel(), false);
			}
		}

		// ParkingLotEditor is out of the build; NetworkEditor.IsLegacyVersion and ParkingLotData.Description stand nowhere
		private sealed partial class LabelContext
		{
			internal ParkingLotEditor CreateParkingLot(NetworkEditor a, VISSIMNetwork b)
			{
				MainWindow2.NetworkLabelClosure labels = new MainWindow2.NetworkLabelClosure();
				labels.Context = this;
				labels.Editor = a;
				// The editor is read-only for legacy network versions or when the definition
				// already has a non-empty Description.
				bool readOnly = NetworkEditor.IsLegacyVersion(b.NetworkVersion) || !string.IsNullOrEmpty(this.Definition.Description);
				return new ParkingLotEditor(b, this.Definition, new Func<NetworkEditor.ParkingLotData, string>(labels.GetLabel), readOnly);
			}
		}

		// (MainWindow2.ProjectFile.cs, OnShowOptionsClick): StudyDataWindow stands nowhere
		partial void ShowStudyDataWindowAside()
		{
			new StudyDataWindow(changeTracker, this)
			{
				Owner = this
			}.ShowDialog();
		}

		// (MainWindow.SaveRoutesSignals.xaml.cs, OnSyncSynchroSignals): SynchroSignalImporter (src/VeloPLUS.NET.cs) is out of the build
		partial void SynchronizeSynchroSignalsAside()
		{
			SynchroSignalImporter.SynchronizeNetwork(NetworkHost.GetNetwork2(), NetworkView.GetSynchroNetwork(), System.IO.Path.GetDirectoryName(CurrentFilePath), ((VHelperFile != null) ? VHelperFile.WorkingPeriodStartTime : 0), null, string.IsNullOrWhiteSpace(VHelperFile?.SynchroFile) ? null : System.IO.Path.GetFileName(VHelperFile.SynchroFile));
		}
	

		// (MainWindow2.MapMenus.cs, OnContextMenuOpening): RouteEditorControl.auib stands nowhere
		partial void ContextMenuBlockedAside(ref bool blocked)
		{
			blocked = NetworkHost.auib();
		}

		// (MainWindow2.MapMenus.cs, the context menu's headers): ImportRequest.apuv stands nowhere
		partial void LinkKindNameAside(ref string h)
		{
			h = LayerCatalog.FindLayerByLinkKind(signalTargetKind)?.apuv() ?? LayerCatalog.FindLayerByLinkKind(SignalTargetKind.StopSigns).apuv();
		}

		partial void NodeKindNameAside(ref string kindName)
		{
			kindName = LayerCatalog.FindLayerByNodeKind(NetworkHost.GetKind())?.apuv() ?? LayerCatalog.FindLayerByNodeKind(SelectableKind.Nodes).apuv();
		}

		// (MainWindow2.MapMenus.cs, OnSetEndClicked): RouteEditorControl.UpdateRouteStatus stands nowhere
		partial void SetRouteEndAside()
		{
			NetworkHost.UpdateRouteStatus(contextPoint);
		}

		// (MainWindow2.MapMenus.cs, the copy-coordinates handler): MercatorViewport.knh stands nowhere
		partial void AppendNetworkPointAside(double latitude, double longitude, ref string text)
		{
			var point = NetworkHost.GetNetwork2().Frame.knh(latitude, longitude);
			text
				+= string.Format(System.Globalization.CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924509295), point.X, point.Y);
		}

		// (MainWindow2.MapMenus.cs, SubscribeRoutingFuncs): the two EditRecord overloads stand nowhere
		partial void SubscribeLostEditorsAside(RouteEditorControl host)
		{
			host.SetBusLineResolver(new Func<NetworkEditor.RoadSegmentData, Action<IList<float>>, NetworkEditor.RoadSegmentData>(EditRecord));
			host.SetBusLineResolver(new Func<NetworkEditor.ConnectorData, LaneSpeedRecord, NetworkEditor.ConnectorData>(EditRecord));
		}

		// (MainWindow2.MapMenus.cs, OnRouteDecisionRequested): NetworkBrowserControl.aivv stands nowhere
		partial void RestoreSelectionAside(RouteBundle selectionKey)
		{
			NetworkBrowser.aivv(selectionKey);
		}

		// (MainWindow2.Overlays.cs, ResetNetworkSelection): NetworkBrowserControl.SetItems stands nowhere
		partial void SetBrowserKindsAside()
		{
			NetworkBrowser.SetItems(managedKinds);
		}

		// (MainWindow2.Overlays.cs, UpdateToolTips): RouteEditorControl.GetStartLabel/GetEndLabel stand nowhere
		partial void ToolTipLabelsAside(ref string startLabel, ref string endLabel)
		{
			startLabel = NetworkHost.GetStartLabel();
			endLabel = NetworkHost.GetEndLabel();
		}

		// (MainWindow2.Overlays.cs, BuildActionTable): the lost lambdas of DelegateCache
		static partial void LostActionEntriesAside(ref Action<MainWindow2> linkConnectorsReset, ref Action<MainWindow2> routingDecisionsReset)
		{
			linkConnectorsReset = new Action<MainWindow2>(DelegateCache.Instance.HandleLinkConnectors);
			routingDecisionsReset = new Action<MainWindow2>(DelegateCache.Instance.IsAnySelected);
		}

		// (MainWindow2.Overlays.cs, the check's error count): the issue filter is a lost lambda
		partial void ErrorCountAside(VHelper.VISSIMNetwork network, ref int errorCount)
		{
			errorCount = network?.ErrorMessages.Count<ReviewIssue>(DelegateCache.Instance.IsAnySelected) ?? 0;
		}

		// (MainWindow2.ProjectFile.cs, RefreshProjectViews): VHelper.Properties.Resources stands nowhere
		partial void OdmeLabelsShownAside(ref bool shown)
		{
			shown = Settings.Default.ShowLinkLabel && Settings.Default.LinkConnectorLabelMode == VHelper.Properties.Resources.strCorridorODMEAdjustedSegments || Settings.Default.ShowNodeResultLabelsOnMap && DiagramDrawing.GetCurrentLabel() == VHelper.Properties.Resources.strCorridorODMEAdjustedSegments;
		}

		// (MainWindow2.ProjectFile.cs, the count panel's target): LinkModel.ReliableLinkCountCount stands nowhere
		partial void ReliableLinkCountAside(LinkModel link, ref int count)
		{
			count = link.ReliableLinkCountCount;
		}

		// (MainWindow2.ProjectFile.cs, BuildSummaries): VehicleInput2.RelativeFlow stands nowhere
		partial void TotalRelativeFlowAside(VHelper.VISSIMNetwork vISSIMNetwork, ref long totalVehicles)
		{
			totalVehicles = vISSIMNetwork.StaticRoutingDecisions.Values.Sum((VehicleInput2 decision) => decision.RelativeFlow) + vISSIMNetwork.PartialRoutingDecisions.Values.Sum((VehicleInput2 decision) => decision.RelativeFlow) + vISSIMNetwork.ParkingRoutingDecisions.Values.Sum((VehicleInput2 decision) => decision.RelativeFlow);
		}

		// (MainWindow2.ProjectFile.cs, BuildSummaries): FreewayCorridorDefinition.Reliable and IsReadyForODMEAt stand nowhere
		partial void ReadyCorridorCountAside(List<FreewayCorridorDefinition> list, ref int readyCorridors)
		{
			readyCorridors = list.Count((FreewayCorridorDefinition corridor) => corridor.Reliable);
		}

		partial void OdmeReadyCountAside(List<FreewayCorridorDefinition> list, int hour, ref int odmeReadyCount)
		{
			odmeReadyCount = list.Count((FreewayCorridorDefinition corridor) => corridor.IsReadyForODMEAt(hour));
		}

		// (MainWindow2.ProjectFile.cs, SaveProjectAs): LinkEvalIterators.apjk stands nowhere
		partial void LayoutOnlyFileAside(ref bool layoutOnly)
		{
			layoutOnly = LinkEvalIterators.apjk(CurrentFilePath);
		}

		// (MainWindow2.Lifecycle.cs, the session's events): OnDocumentItemChanged stands nowhere
		partial void SubscribeDocumentItemChangedAside()
		{
			changeTracker.AddItemChangedHandler(this.OnDocumentItemChanged);
		}

		// (MainWindow2.ToolWindows.cs, OnGroupingChanged/OnLinksSelected): RouteEditorControl.HighlightGroups
		// and HighlightLinks stand nowhere
		partial void HighlightGroupsAside(GroupingEventArgs e)
		{
			NetworkHost.HighlightGroups(e.GetGroups());
		}

		partial void HighlightLinksAside(LinkIdsEventArgs e)
		{
			NetworkHost.HighlightLinks((IEnumerable<long>)e.GetLinkIds());
		}

		// (MainWindow2.CommandsAndClosures.cs, ImportContext.ImportFile): AppInfo.CheckFileIntegrity stands nowhere
		private sealed partial class ImportContext
		{
			partial void CheckFileIntegrityAside()
			{
				AppInfo.CheckFileIntegrity(this.FilePath);
			}
		}

		// (MainWindow2.CommandsAndClosures.cs, CrossingFactory.CreateCrossing): NetworkEditor.BuildSegments and
		// TravelRouteData.Options/Parameters stand nowhere
		private sealed partial class CrossingFactory
		{
			partial void BuildStopRowsAside(MainWindow2.CrossingNameResolver resolver, List<long> list, ref IEnumerable<VehicleInputEditor.StopRow> stopRows)
			{
				stopRows = resolver.Catalog.BuildSegments(list, this.Route.Options, this.Route.Parameters);
			}
		}

		// (MainWindow2.CommandsAndClosures.cs, DialogContext.LoadNetworkAsync): MapOverlay, NetworkBrowserControl
		// .SetLegacyMode and NetworkSession.EndLoad stand nowhere
		private sealed partial class DialogContext
		{
			partial void ClearOverlayAside()
			{
				this.Owner.MapOverlay.Layer.SetVisual(new System.Windows.Media.DrawingVisual());
			}

			partial void SetLegacyModeAside(MainWindow2.NetworkHolder context)
			{
				this.Owner.NetworkBrowser.SetLegacyMode(context.Network.NetworkVersion < 1000);
			}

			partial void EndLoadAside()
			{
				this.Owner.changeTracker.EndLoad();
			}
		}

		// (MainWindow2.CommandsAndClosures.cs, ExportJob.ExportOutput): OutputPanel stands nowhere
		private sealed partial class ExportJob
		{
			partial void ReloadOutputPanelAside()
			{
				this.Owner.OutputPanel.Reload();
			}
		}

		// (MainWindow2.CommandsAndClosures.cs): NetworkEditor.FindByDcpIds stands nowhere (the closure is unused)
		private sealed partial class DcpFilter
		{
			internal RoutePlanResult FilterByDcps(NetworkEditor a)
			{
				return a.FindByDcpIds(this.Dcps);
			}
		}

		// (MainWindow2.AsyncWorkflows.cs, NetworkCheckClosure.IsNetworkReady): NetworkSession.lvp and
		// LinkEvalIterators.apjf stand nowhere
		private sealed partial class NetworkCheckClosure
		{
			partial void IsSessionFreeAside(ref bool free)
			{
				free = !this.Owner.changeTracker.lvp() && !LinkEvalIterators.apjf(this.Network, this.FilePath);
			}
		}

		// (MainWindow2.AsyncWorkflows.cs): used only by ConnectorBuilderClosure.Create above; the one-argument
		// NetworkEditor.Resolve stands nowhere
		private sealed class SegmentLabelClosure
		{
			public NetworkEditor Network;
			public MainWindow2.ConnectorBuilderClosure Builder;
			public string GetSegmentLabel(NetworkEditor.TravelTimeSample a)
			{
			   // The static Resolve first converts the sample. The instance overload then
			   // resolves it with Builder.Network's ID, or 0 when Network is null.
			   return this.Network.Resolve(NetworkEditor.Resolve(a), this.Builder.Network?.ID ?? 0L);
			}
		}
	}
}
