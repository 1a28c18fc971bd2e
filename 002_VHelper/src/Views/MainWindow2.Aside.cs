/*
 * Moved aside unchanged (out of the build): the main window's pieces that call into classes still out
 * of the build (the record dialogs of another version: ReductionEditorWindow, RoadSectionDialog,
 * RoadMarkingEditor, ParkingLotEditor; the side windows DetectorTransferWindow, CalibrationReportWindow,
 * RoutingSettingsWindow, ConflictCrossingWindow, SynchroSignalImporter; StudyDataWindow stands nowhere)
 * or into members that stand nowhere. Their callers call the partial-method
 * stand-ins declared in MainWindow2.StandIns.cs; until this file builds those calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2
	{
		// afla (MainWindow2.Members.cs): ReductionEditorWindow is out of the build (another version of the record dialog: its constructor and Result)
		partial void aflaAside(NetworkEditor.TravelTimeSample a, LaneSegment b, ref NetworkEditor.TravelTimeSample result)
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

		// afla (MainWindow2.Members.cs): RoadSectionDialog is out of the build (another version of the record dialog: its constructor and Result)
		partial void aflaAside(NetworkEditor.PriorityRuleData a, VISSIMPriorityRule b, ref NetworkEditor.PriorityRuleData result)
		{
			result = aflaMoved(a, b);
		}

		private NetworkEditor.PriorityRuleData aflaMoved(NetworkEditor.PriorityRuleData a, VISSIMPriorityRule b)
		{
			NodeContext factory = new NodeContext();
			factory.Source = a;
			factory.Rule = b;
			return ShowDialogResult<RoadSectionDialog, NetworkEditor.PriorityRuleData>(factory.Create, dialog => dialog.Result);
		}

		// afla (MainWindow2.Members.cs): RoadMarkingEditor is out of the build (another version of the record dialog: its constructor and Result)
		partial void aflaAside(NetworkEditor.SignalHeadData a, LaneInfo b, ref NetworkEditor.SignalHeadData result)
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

		// afla (MainWindow2.Members.cs): ParkingLotEditor is out of the build (another version of the record dialog: its constructor and Result)
		partial void aflaAside(NetworkEditor.ParkingLotData a, VISSIMParkingLot b, ref NetworkEditor.ParkingLotData result)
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

		// (MainWindow2.9.cs)
		/// <summary>
		/// The side window gets the shared changeTracker and this window as its host.
		/// </summary>
		private DetectorTransferWindow CreateDetectorTransferWindow()
		{
			return new DetectorTransferWindow(changeTracker, this);
		}

		// (MainWindow2.9.cs)
		/// <summary>
		/// Nulls the detectorTransferWindow field, so code that tests it sees no live instance.
		/// </summary>
		private void ClearCachedDataA(object sender, EventArgs e)
		{
			detectorTransferWindow = null;
		}

		// (MainWindow2.9.cs)
		private CalibrationReportWindow CreateCalibrationReportWindow()
		{
			return new CalibrationReportWindow(changeTracker, this);
		}

		// (MainWindow2.9.cs)
		/// <summary>
		/// Nulls the calibrationReportWindow field, in the same way as the other Clear handlers.
		/// </summary>
		private void ClearCachedDataC(object sender, EventArgs e)
		{
			calibrationReportWindow = null;
		}

		// (MainWindow2.9.cs)
		private RoutingSettingsWindow CreateRoutingSettingsWindow()
		{
			return new RoutingSettingsWindow(changeTracker, this);
		}

		// (MainWindow.xaml.cs)
		private CalibrationReportWindow calibrationReportWindow;

		// (MainWindow.xaml.cs)
		private RoutingSettingsWindow routingSettingsWindow;

		// (MainWindow.xaml.cs)
		private DetectorTransferWindow detectorTransferWindow;

		// (MainWindow.xaml.cs)
		private void OnRoutingSettingsWindowClosed(object a, EventArgs b)
		{
			UpdateProjectState();
			routingSettingsWindow = null;
		}

		// (MainWindow.xaml.cs, OnTrackerItemChanged)
		partial void CloseCalibrationReportWindowAside()
		{
			calibrationReportWindow?.Close();
		}

		// ReductionEditorWindow is out of the build; NetworkEditor.GetSamples and the one-argument Resolve stand nowhere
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

		// RoadSectionDialog is out of the build
		private sealed partial class NodeContext
		{
			internal RoadSectionDialog Create(NetworkEditor editor, VISSIMNetwork network)
			{
				NodeLabelClosure2 labels = new NodeLabelClosure2();
				labels.Context = this;
				labels.Editor = editor;
				// A missing rule passes a conflict-marker count of 0.
				return new RoadSectionDialog(network, Source, labels.GetNodeLabel, Rule?.ConflictMarkers.Count ?? 0);
			}
		}

		// RoadMarkingEditor is out of the build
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

		// the value callback of the RoadMarkingEditor (out of the build); NetworkEditor.GetSignalValue and SignalHeadData.HeadId stand nowhere
		private sealed partial class LabelClosure
		{
			internal double? GetValue(int index, double value)
			{
				return Editor.GetSignalValue(Factory.Source.HeadId, index, value);
			}
		}

		// ReductionEditorWindow is out of the build; NetworkEditor.GetAccessLevel stands nowhere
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

		// (MainWindow2.6.cs, OnShowOptionsClick): StudyDataWindow stands nowhere
		partial void ShowStudyDataWindowAside()
		{
			new StudyDataWindow(changeTracker, this)
			{
				Owner = this
			}.ShowDialog();
		}

		// (MainWindow2.cs, the crossing override): ConflictCrossingWindow is out of the build
		partial void ShowConflictCrossingWindowAside(VHelper.VISSIMNetwork network, Window owner)
		{
			new ConflictCrossingWindow(this, network, VHelperFile, owner, Icon, new RequestNavigateEventHandler(affg.OnLinkNavigate)).ShowDialog();
		}

		// (MainWindow.3.xaml.cs, OnSyncSynchroSignals): SynchroSignalImporter (src/VeloPLUS.NET.cs) is out of the build
		partial void SynchronizeSynchroSignalsAside()
		{
			SynchroSignalImporter.SynchronizeNetwork(NetworkHost.GetNetwork2(), afic.GetSynchroNetwork(), System.IO.Path.GetDirectoryName(CurrentFilePath), ((VHelperFile != null) ? VHelperFile.WorkingPeriodStartTime : 0), null, string.IsNullOrWhiteSpace(VHelperFile?.SynchroFile) ? null : System.IO.Path.GetFileName(VHelperFile.SynchroFile));
		}
	}
}
