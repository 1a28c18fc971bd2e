/*
 * Shows one traffic signal controller as a set of WPF matrices, property grids, a conflict grid
 * and a phase diagram. LoadController first calls ResetView, then stores the selected object in
 * currentModel and builds row lists from one of two source shapes: a PRBC for ring-barrier
 * controllers, or a ProjectModel for RBC and legacy controllers. BindAll wraps those lists in
 * per-view models and assigns them as DataContext. RefreshPhaseDiagram redraws the diagram from
 * currentModel and the selected pattern, both after a load and whenever the selector changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace CorridorEditor
{
	public sealed partial class RbcControllerView : UserControl
	{
		/// <summary>
		/// Holds the selectedObject from the last LoadController and is null after ResetView; only
		/// a ProjectModel or PRBC value makes the diagram and pattern selector do anything.
		/// </summary>
		private object currentModel;

		/// <summary>
		/// InitializeComponent creates the named XAML elements, so it must run before any other
		/// member touches them.
		/// </summary>
		public RbcControllerView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// SelectedIndex is -1 when nothing is selected; clamping to 0 makes the diagram fall back
		/// to the first pattern instead of receiving a negative index.
		/// </summary>
		private int GetSelectedPatternIndex()
		{
			return Math.Max(0, ControllerSelector.SelectedIndex);
		}

		/// <summary>
		/// Selection changes are ignored while no model is loaded, such as right after ResetView.
		/// </summary>
		private void ControllerSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (currentModel != null)
				RefreshPhaseDiagram();
		}

		/// <summary>
		/// A ProjectModel takes precedence and returns early; any other object type leaves the
		/// diagram untouched.
		/// </summary>
		private void RefreshPhaseDiagram()
		{
			if (currentModel is ProjectModel project)
			{
				PhaseDiagram.ShowPattern(project, GetSelectedPatternIndex());
				return;
			}

			if (!(currentModel is PRBC ringBarrier))
				return;
			PhaseDiagram.ShowPattern(ringBarrier, GetSelectedPatternIndex());
		}

		/// <summary>
		/// Clears every binding, property grid, conflict grid cell and the diagram, and forgets the
		/// model. LoadController calls it first, so a load that returns early, for example on a
		/// null controller, leaves an empty view rather than data from the previous controller.
		/// </summary>
		internal void ResetView()
		{
			PhaseMatrix.DataContext = null;
			PhaseDetailMatrix.DataContext = null;
			PatternPhaseMatrix1.DataContext = null;
			PatternPhaseMatrix2.DataContext = null;
			PatternPhaseMatrix3.DataContext = null;
			PatternPhaseMatrix4.DataContext = null;
			PatternPhaseMatrix5.DataContext = null;
			PatternPhaseMatrix6.DataContext = null;
			PatternPhaseMatrix7.DataContext = null;
			PatternPhaseMatrix8.DataContext = null;
			PatternScheduleList.DataContext = null;
			SequenceList.DataContext = null;
			// The conflict grid is filled by adding child elements, not by binding, so its
			// children must be removed or a second load would stack cells on top of the old ones.
			MatrixGrid.Children.Clear();
			OverlapPhaseMatrix.DataContext = null;
			VehicleDetectorMatrix.DataContext = null;
			PedDetectorMatrix.DataContext = null;
			QueueDetectorMatrix.DataContext = null;
			ScCommunicationMatrix.DataContext = null;
			PreemptMatrix.DataContext = null;
			PreemptSettingsMatrix.DataContext = null;
			PreemptTimingMatrix.DataContext = null;
			PreemptDetailMatrix.DataContext = null;
			PreemptSequenceMatrix.DataContext = null;
			PreemptGroupMatrix.DataContext = null;
			TransitGlobalMatrix.DataContext = null;
			TransitSgMatrix.DataContext = null;
			TransitSgDetailMatrix.DataContext = null;
			PhaseSettingsMatrix.DataContext = null;
			TransitSgTimingMatrix.DataContext = null;
			PhaseTimingMatrix.DataContext = null;
			TransitDetectorMatrix.DataContext = null;
			GlobalPropertyGrid.SelectedObject = null;
			PatternPropertyGrid1.SelectedObject = null;
			PatternPropertyGrid2.SelectedObject = null;
			PatternPropertyGrid3.SelectedObject = null;
			PatternPropertyGrid4.SelectedObject = null;
			PatternPropertyGrid5.SelectedObject = null;
			PatternPropertyGrid6.SelectedObject = null;
			PatternPropertyGrid7.SelectedObject = null;
			PatternPropertyGrid8.SelectedObject = null;
			currentModel = null;
			ControllerSelector.IsEnabled = false;
			PhaseDiagram.Clear();
		}

		/// <summary>
		/// Output depends on both arguments: the signal type picks the branch, and selectedObject
		/// must have the matching type (PRBC or ProjectModel). Otherwise the branch breaks early
		/// and BindAll still runs, binding empty lists.
		/// </summary>
		internal void LoadController(VISSIMSignalController signalController, object selectedObject)
		{
			ResetView();
			if (signalController == null)
				return;
			currentModel = selectedObject;
			// The pattern selector is usable only for the two model types that RefreshPhaseDiagram
			// can draw.
			ControllerSelector.IsEnabled = selectedObject is ProjectModel || selectedObject is PRBC;
			// For any other signal type, only the reset and currentModel assignment happen;
			// nothing is bound and the diagram is not refreshed.
			if (signalController.SignalType == VISSIMSignalControllerType.RBC || signalController.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || signalController.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
			{
				// All lists start empty so that BindAll always receives non-null lists. In the
				// PRBC branch, the queue detector, communication, preempt and transit lists stay
				// empty.
				List<RBCPhase> phases = new List<RBCPhase>();
				List<RBCOverlapPhase> overlapPhases = new List<RBCOverlapPhase>();
				List<RBCVehDetector> vehicleDetectors = new List<RBCVehDetector>();
				List<RBCPedDetector> pedDetectors = new List<RBCPedDetector>();
				List<RBCQueueDetector> queueDetectors = new List<RBCQueueDetector>();
				List<RBCSCCommunication> communications = new List<RBCSCCommunication>();
				List<RBCPreempt> preempts = new List<RBCPreempt>();
				List<RBCTransitGlobal> transitGlobals = new List<RBCTransitGlobal>();
				List<RBCTransitSG> transitSignalGroups = new List<RBCTransitSG>();
				List<RBCTransitDetector> transitDetectors = new List<RBCTransitDetector>();
				List<RBCPatternSchedule> schedules = new List<RBCPatternSchedule>();
				List<RBCSequence> sequences = new List<RBCSequence>();
				List<RBCPattern> patterns = new List<RBCPattern>();
				switch (signalController.SignalType)
				{
					case VISSIMSignalControllerType.RINGBARRIERCONTROLLER:
					{
						if (!(selectedObject is PRBC ringBarrier))
							break;
						// The global grid for this path carries only the execution frequency and
						// offset reference.
						RBCGlobal global = new RBCGlobal();
						global.ExecutionFrequency = ringBarrier.Controller.ExecutionFrequency;
						global.OffsetReference = ringBarrier.Controller.OffsetReference;
						// One phase row is created per vehicle signal group, in the controller's
						// order; these rows are the only ones later steps can attach data to.
						foreach (VehicleSignalGroup vehicleSignalGroup in ringBarrier.Controller.VehicleSignalGroups)
						{
							RBCPhase phase = new RBCPhase();
							PhaseBuilder.Populate(phase, vehicleSignalGroup);
							phases.Add(phase);
						}
						// Pedestrian groups never add rows; each is merged into the first vehicle
						// phase with the same signal group number, and a group with no matching
						// vehicle phase is dropped.
						foreach (PedestrianSignalGroup psg in ringBarrier.Controller.PedestrianSignalGroups)
						{
							int index = phases.FindIndex((RBCPhase p) => p.SignalGroupNumber == psg.SignalGroupNumber);
							if (index >= 0)
							{
								RBCPhase pedPhase = phases[index];
								PhaseBuilder.Populate(pedPhase, psg);
							}
						}
						if (ringBarrier.Controller.Patterns != null)
						{
							foreach (Pattern pattern in ringBarrier.Controller.Patterns)
							{
								RBCPattern rbcPattern = new RBCPattern();
								rbcPattern.ID = pattern.PatternNumber;
								rbcPattern.MaxGreenMode = pattern.MaxGreenMode;
								// The stored cycle length and offset are divided by 10.0, so a
								// stored 905 becomes 90.5.
								rbcPattern.CycleLength = (double)pattern.CycleLength / 10.0;
								rbcPattern.Offset = (double)pattern.Offset / 10.0;
								rbcPattern.PermissiveMode = pattern.PermissiveMode;
								rbcPattern.UseExplicitForceOffs = pattern.UseExplicitForceOffs;
								// Per-pattern vehicle settings are written onto the shared phase
								// rows, tagged with the pattern number, rather than into the
								// RBCPattern itself.
								foreach (VehicleSignalGroupsInPattern vehiclesInPatern in pattern.VehicleSignalGroupsInPattern)
								{
									int vehicleIndex = phases.FindIndex((RBCPhase e) => e.SignalGroupNumber == vehiclesInPatern.SignalGroupID);
									if (vehicleIndex >= 0)
									{
										RBCPhase vehiclePhase = phases[vehicleIndex];
										PhaseBuilder.Populate(vehiclePhase, vehiclesInPatern, pattern.PatternNumber);
									}
								}
								foreach (PedestrianSignalGroupsInPattern pedestriansInPatern in pattern.PedestrianSignalGroupsInPattern)
								{
									int pedIndex = phases.FindIndex((RBCPhase e) => e.SignalGroupNumber == pedestriansInPatern.SignalGroupID);
									if (pedIndex < 0)
										continue;
									RBCPhase recallPhase = phases[pedIndex];
									// Only pattern numbers 1 to 8 have a recall property; other
									// numbers leave the phase unchanged. If the same group appears
									// twice in a pattern, the later value overwrites the earlier
									// one.
									switch (pattern.PatternNumber)
									{
										case 1:
											recallPhase.Pattern1PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 2:
											recallPhase.Pattern2PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 3:
											recallPhase.Pattern3PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 4:
											recallPhase.Pattern4PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 5:
											recallPhase.Pattern5PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 6:
											recallPhase.Pattern6PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 7:
											recallPhase.Pattern7PedRecall = pedestriansInPatern.PedRecall;
											break;
										case 8:
											recallPhase.Pattern8PedRecall = pedestriansInPatern.PedRecall;
											break;
									}
								}
								// Patterns are added whatever their number; ShowPatterns later
								// ignores any whose ID is outside 1 to 8.
								patterns.Add(rbcPattern);
							}
						}
						if (ringBarrier.Controller.VehicleOverlapSignalGroups != null)
						{
							foreach (VehicleOverlapSignalGroup vehicleOverlapSignalGroup in ringBarrier.Controller.VehicleOverlapSignalGroups)
							{
								RBCOverlapPhase overlapPhase = new RBCOverlapPhase();
								PhaseBuilder.Populate(overlapPhase, vehicleOverlapSignalGroup);
								overlapPhases.Add(overlapPhase);
							}
						}
						if (ringBarrier.Controller.VehicleDetectors != null)
						{
							foreach (VehicleDetector vehicleDetector in ringBarrier.Controller.VehicleDetectors)
							{
								RBCVehDetector rbcVehicleDetector = new RBCVehDetector();
								PhaseBuilder.Populate(rbcVehicleDetector, vehicleDetector);
								vehicleDetectors.Add(rbcVehicleDetector);
							}
						}
						if (ringBarrier.Controller.PedestrianDetectors != null)
						{
							foreach (PedestrianDetector pedestrianDetector in ringBarrier.Controller.PedestrianDetectors)
							{
								RBCPedDetector rbcPedDetector = new RBCPedDetector();
								PhaseBuilder.Populate(rbcPedDetector, pedestrianDetector);
								pedDetectors.Add(rbcPedDetector);
							}
						}
						// Zero-based running index over the schedule items, so the first item is
						// populated with 0, the second with 1, and so on.
						int position = 0;
						if (ringBarrier.Controller.PatternSchedule != null)
						{
							foreach (PatternScheduleItem patternScheduleItem in ringBarrier.Controller.PatternSchedule.PatternScheduleItems)
							{
								// The pattern and start time are turned into text with ToString
								// before they reach the schedule row.
								RBCPatternSchedule schedule = new RBCPatternSchedule(patternScheduleItem.Pattern.ToString(), patternScheduleItem.StartTime.ToString());
								PhaseBuilder.Populate(schedule, position);
								schedules.Add(schedule);
								position++;
							}
						}
						// Replaces the empty sequence list created above with the one built from
						// the ring-barrier model.
						sequences = PhaseBuilder.BuildSequences(ringBarrier);
						ShowPatterns(patterns);
						ShowGlobal(global);
						break;
					}
					case VISSIMSignalControllerType.RBC:
					case VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER:
					{
						if (!(selectedObject is ProjectModel project))
							break;
						// The project has 16 phase slots. A slot produces a row only when its
						// phase number is positive. Each row is filled by Populate and then by the
						// ten section populators, all with the same slot index.
						for (int i = 0; i < 16; i++)
						{
							if (project.GetNodeList().GetPhaseNumbers()[i] > 0)
							{
								RBCPhase phase = new RBCPhase();
								PhaseBuilder.Populate(phase, project, i);
								PhaseBuilder.PopulateSection1(phase, project, i);
								PhaseBuilder.PopulateSection2(phase, project, i);
								PhaseBuilder.PopulateSection3(phase, project, i);
								PhaseBuilder.PopulateSection4(phase, project, i);
								PhaseBuilder.PopulateSection5(phase, project, i);
								PhaseBuilder.PopulateSection6(phase, project, i);
								PhaseBuilder.PopulateSection7(phase, project, i);
								PhaseBuilder.PopulateSection8(phase, project, i);
								PhaseBuilder.PopulateSection9(phase, project, i);
								PhaseBuilder.PopulateSection10(phase, project, i);
								phases.Add(phase);
							}
						}
						// The 16 overlap slots are filtered the same way, by a positive overlap
						// number.
						for (int j = 0; j < 16; j++)
						{
							if (project.GetReportOptions().GetOverlapNumbers()[j] > 0)
							{
								RBCOverlapPhase overlapPhase = new RBCOverlapPhase();
								PhaseBuilder.Populate(overlapPhase, project, j);
								overlapPhases.Add(overlapPhase);
							}
						}
						// Vehicle detectors use 64 slots and pedestrian detectors 16, each kept
						// only when the detector number is positive.
						for (int k = 0; k < 64; k++)
						{
							if (project.GetScheduleData().GetDetectorNumbers()[k] > 0)
							{
								RBCVehDetector vehicleDetector = new RBCVehDetector();
								PhaseBuilder.Populate(vehicleDetector, project, k);
								vehicleDetectors.Add(vehicleDetector);
							}
						}
						for (int l = 0; l < 16; l++)
						{
							if (project.GetTripStore().GetPedDetectorNumbers()[l] > 0)
							{
								RBCPedDetector pedDetector = new RBCPedDetector();
								PhaseBuilder.Populate(pedDetector, project, l);
								pedDetectors.Add(pedDetector);
							}
						}
						// Unlike the slots above, queue detectors and communications are not
						// filtered: exactly 16 rows of each are always created.
						for (int m = 0; m < 16; m++)
						{
							RBCQueueDetector queueDetector = new RBCQueueDetector();
							PhaseBuilder.Populate(queueDetector, project, m);
							queueDetectors.Add(queueDetector);
						}
						for (int n = 0; n < 16; n++)
						{
							RBCSCCommunication communication = new RBCSCCommunication();
							PhaseBuilder.Populate(communication, project, n);
							communications.Add(communication);
						}
						// Always 10 preempt rows; the same list feeds six views in BindAll.
						for (int preemptIndex = 0; preemptIndex < 10; preemptIndex++)
						{
							RBCPreempt preempt = new RBCPreempt();
							PhaseBuilder.Populate(preempt, project, preemptIndex);
							preempts.Add(preempt);
						}
						// The transit global data is a single row, wrapped in a list so it binds
						// like the other matrices.
						RBCTransitGlobal transitGlobal = new RBCTransitGlobal();
						PhaseBuilder.Populate(transitGlobal, project);
						transitGlobals.Add(transitGlobal);
						// Eight transit signal group rows and eight transit detector rows are
						// always created.
						for (int transitIndex = 0; transitIndex < 8; transitIndex++)
						{
							RBCTransitSG transitSignalGroup = new RBCTransitSG();
							PhaseBuilder.Populate(transitSignalGroup, project, transitIndex);
							transitSignalGroups.Add(transitSignalGroup);
						}
						for (int detectorIndex = 0; detectorIndex < 8; detectorIndex++)
						{
							RBCTransitDetector transitDetector = new RBCTransitDetector();
							PhaseBuilder.Populate(transitDetector, project, detectorIndex);
							transitDetectors.Add(transitDetector);
						}
						for (int sequenceIndex = 0; sequenceIndex < 4; sequenceIndex++)
						{
							// Each sequence name is a looked-up prefix plus a one-based number, so
							// index 0 gets the suffix 1.
							RBCSequence sequence = new RBCSequence(StringTable.Lookup(114485359) + (sequenceIndex + 1));
							PhaseBuilder.Populate(sequence, project, sequenceIndex);
							sequences.Add(sequence);
						}
						for (int scheduleIndex = 0; scheduleIndex < 8; scheduleIndex++)
						{
							// Each of the 8 schedule rows reads one demand-table column: row 0
							// gives the pattern text and row 1 the start time.
							RBCPatternSchedule schedule = new RBCPatternSchedule(project.GetDemandTable().GetEntries()[0, scheduleIndex].ToString(), project.GetDemandTable().GetEntries()[1, scheduleIndex].ToString());
							PhaseBuilder.Populate(schedule, scheduleIndex);
							schedules.Add(schedule);
						}
						// This is the only step that writes back to the caller's controller,
						// setting its cycle length, offset and coordination flag from the project.
						Tuple<int, int, bool> coordination = PhaseBuilder.GetCoordination(project);
						signalController.CycleLength = coordination.Item1;
						signalController.OffSet = coordination.Item2;
						signalController.IsCoordinated = coordination.Item3;
						ShowPatterns(project);
						ShowGlobalOptions(project);
						// The conflict grid is built only for the project path, so the PRBC path
						// leaves MatrixGrid empty after the reset.
						BuildCompatibilityGrid(project);
						break;
					}
				}
				// Runs for both branches; after an early break it binds empty lists, so the views
				// show empty matrices rather than stale data.
				BindAll(phases, overlapPhases, vehicleDetectors, pedDetectors, queueDetectors, communications, preempts, transitGlobals, transitSignalGroups, transitDetectors, sequences, schedules);
				// Drawn last, after currentModel and the bindings are in place, using the pattern
				// currently selected.
				RefreshPhaseDiagram();
			}
		}

		/// <summary>
		/// Sends each list to its views. Phases feed five views (matrix, details, eight pattern
		/// matrices, settings, timings), preempts six and transit signal groups three. Sequences
		/// and schedules are bound as raw lists without a wrapper model.
		/// </summary>
		private void BindAll(List<RBCPhase> phases, List<RBCOverlapPhase> overlapPhases, List<RBCVehDetector> vehicleDetectors, List<RBCPedDetector> pedDetectors, List<RBCQueueDetector> queueDetectors, List<RBCSCCommunication> communications, List<RBCPreempt> preempts, List<RBCTransitGlobal> transitGlobals, List<RBCTransitSG> transitSignalGroups, List<RBCTransitDetector> transitDetectors, List<RBCSequence> sequences, List<RBCPatternSchedule> schedules)
		{
			BindPhaseMatrix(phases);
			BindPhaseDetails(phases);
			BindPatternPhases(phases);
			BindOverlapPhases(overlapPhases);
			BindVehicleDetectors(vehicleDetectors);
			BindPedDetectors(pedDetectors);
			BindQueueDetectors(queueDetectors);
			BindScCommunication(communications);
			BindPreempts(preempts);
			BindPreemptSettings(preempts);
			BindPreemptTimings(preempts);
			BindPreemptDetails(preempts);
			BindPreemptSequences(preempts);
			BindPreemptGroups(preempts);
			BindTransitGlobal(transitGlobals);
			BindTransitSignalGroups(transitSignalGroups);
			BindTransitSgDetails(transitSignalGroups);
			BindPhaseSettings(phases);
			BindTransitSgTimings(transitSignalGroups);
			BindPhaseTimings(phases);
			BindTransitDetectors(transitDetectors);
			SequenceList.DataContext = sequences;
			PatternScheduleList.DataContext = schedules;
		}

		/// <summary>
		/// Each of the eight project pattern slots is converted with ToPattern and shown in the
		/// grid with the same number.
		/// </summary>
		private void ShowPatterns(ProjectModel project)
		{
			PatternPropertyGrid1.SelectedObject = project.GetPatternSlot1().ToPattern();
			PatternPropertyGrid2.SelectedObject = project.GetPatternSlot2().ToPattern();
			PatternPropertyGrid3.SelectedObject = project.GetPatternSlot3().ToPattern();
			PatternPropertyGrid4.SelectedObject = project.GetPatternSlot4().ToPattern();
			PatternPropertyGrid5.SelectedObject = project.GetPatternSlot5().ToPattern();
			PatternPropertyGrid6.SelectedObject = project.GetPatternSlot6().ToPattern();
			PatternPropertyGrid7.SelectedObject = project.GetPatternSlot7().ToPattern();
			PatternPropertyGrid8.SelectedObject = project.GetPatternSlot8().ToPattern();
		}

		/// <summary>
		/// For the project path, the global grid edits the project's options block directly.
		/// </summary>
		private void ShowGlobalOptions(ProjectModel project)
		{
			GlobalPropertyGrid.SelectedObject = project.GetOptionsBlock();
		}

		/// <summary>
		/// Each pattern goes to the grid matching its ID. IDs outside 1 to 8 are skipped, and with
		/// duplicate IDs the later pattern wins. Grids with no matching pattern stay cleared from
		/// ResetView.
		/// </summary>
		private void ShowPatterns(List<RBCPattern> patterns)
		{
			foreach (RBCPattern item in patterns)
			{
				switch (item.ID)
				{
					case 1:
						PatternPropertyGrid1.SelectedObject = item;
						break;
					case 2:
						PatternPropertyGrid2.SelectedObject = item;
						break;
					case 3:
						PatternPropertyGrid3.SelectedObject = item;
						break;
					case 4:
						PatternPropertyGrid4.SelectedObject = item;
						break;
					case 5:
						PatternPropertyGrid5.SelectedObject = item;
						break;
					case 6:
						PatternPropertyGrid6.SelectedObject = item;
						break;
					case 7:
						PatternPropertyGrid7.SelectedObject = item;
						break;
					case 8:
						PatternPropertyGrid8.SelectedObject = item;
						break;
				}
			}
		}

		private void ShowGlobal(RBCGlobal global)
		{
			GlobalPropertyGrid.SelectedObject = global;
		}

		/// <summary>
		/// Each Bind method follows the same steps: build a model with a looked-up title, load the
		/// rows into it, then assign it as the DataContext of one named matrix.
		/// </summary>
		private void BindPhaseMatrix(List<RBCPhase> phases)
		{
			PhaseMatrixModel model = new PhaseMatrixModel(StringTable.Lookup(114485363));
			model.Load(phases);
			PhaseMatrix.DataContext = model;
		}

		private void BindPhaseDetails(List<RBCPhase> phases)
		{
			PhaseDetailModel model = new PhaseDetailModel(StringTable.Lookup(114402252));
			model.Load(phases);
			PhaseDetailMatrix.DataContext = model;
		}

		/// <summary>
		/// Eight models share the same phase list and differ only in title and the pattern number,
		/// 1 to 8, passed to each.
		/// </summary>
		private void BindPatternPhases(List<RBCPhase> phases)
		{
			PatternPhaseModel pattern1 = new PatternPhaseModel(StringTable.Lookup(114375479), 1);
			PatternPhaseModel pattern2 = new PatternPhaseModel(StringTable.Lookup(114375431), 2);
			PatternPhaseModel pattern3 = new PatternPhaseModel(StringTable.Lookup(114375447), 3);
			PatternPhaseModel pattern4 = new PatternPhaseModel(StringTable.Lookup(114375527), 4);
			PatternPhaseModel pattern5 = new PatternPhaseModel(StringTable.Lookup(114375543), 5);
			PatternPhaseModel pattern6 = new PatternPhaseModel(StringTable.Lookup(114375495), 6);
			PatternPhaseModel pattern7 = new PatternPhaseModel(StringTable.Lookup(114375511), 7);
			PatternPhaseModel pattern8 = new PatternPhaseModel(StringTable.Lookup(114375847), 8);
			pattern1.Load(phases);
			pattern2.Load(phases);
			pattern3.Load(phases);
			pattern4.Load(phases);
			pattern5.Load(phases);
			pattern6.Load(phases);
			pattern7.Load(phases);
			pattern8.Load(phases);
			PatternPhaseMatrix1.DataContext = pattern1;
			PatternPhaseMatrix2.DataContext = pattern2;
			PatternPhaseMatrix3.DataContext = pattern3;
			PatternPhaseMatrix4.DataContext = pattern4;
			PatternPhaseMatrix5.DataContext = pattern5;
			PatternPhaseMatrix6.DataContext = pattern6;
			PatternPhaseMatrix7.DataContext = pattern7;
			PatternPhaseMatrix8.DataContext = pattern8;
		}

		/// <summary>
		/// Builds a lower-triangular table of cells, with the corner label at row 0, column 0.
		/// Column headers 1 to 16 show phase slots 0 to 15, and row headers 1 to 15 show slots 1 to
		/// 15. Unused slots still get a header, whatever PositiveNumber renders for them.
		/// </summary>
		private void BuildCompatibilityGrid(ProjectModel project)
		{
			TextBlock cornerBlock = new TextBlock();
			Grid.SetRow(cornerBlock, 0);
			Grid.SetColumn(cornerBlock, 0);
			cornerBlock.Text = StringTable.Lookup(114485319);
			MatrixGrid.Children.Add(cornerBlock);
			for (int i = 0; i < 16; i++)
			{
				TextBlock columnHeader = new TextBlock();
				Grid.SetRow(columnHeader, 0);
				Grid.SetColumn(columnHeader, i + 1);
				columnHeader.Text = AppUtilities.PositiveNumber(project.GetNodeList().GetPhaseNumbers()[i]);
				columnHeader.HorizontalAlignment = HorizontalAlignment.Center;
				MatrixGrid.Children.Add(columnHeader);
			}
			for (int j = 1; j < 16; j++)
			{
				TextBlock rowHeader = new TextBlock();
				Grid.SetRow(rowHeader, j);
				Grid.SetColumn(rowHeader, 0);
				rowHeader.Text = AppUtilities.PositiveNumber(project.GetNodeList().GetPhaseNumbers()[j]);
				MatrixGrid.Children.Add(rowHeader);
			}
			// Cell (k+1, l+1) shows conflict entry [k+1, l] for l ≤ k, so every pair of different
			// slots appears once and the diagonal is skipped. For example, k = 0 gives one cell at
			// row 1, column 1, pairing slot 1 with slot 0. The last row, k = 14, has 15 cells.
			for (int k = 0; k < 15; k++)
			{
				for (int l = 0; l <= k; l++)
				{
					TextBlock cell = new TextBlock();
					Grid.SetRow(cell, k + 1);
					Grid.SetColumn(cell, l + 1);
					cell.Text = project.GetChartData().GetConflictMatrix()[k + 1, l].ToString();
					cell.HorizontalAlignment = HorizontalAlignment.Center;
					MatrixGrid.Children.Add(cell);
				}
			}
		}

		private void BindOverlapPhases(List<RBCOverlapPhase> overlapPhases)
		{
			OverlapPhaseModel model = new OverlapPhaseModel(StringTable.Lookup(114485331));
			model.Load(overlapPhases);
			OverlapPhaseMatrix.DataContext = model;
		}

		private void BindVehicleDetectors(List<RBCVehDetector> detectors)
		{
			VehicleDetectorModel model = new VehicleDetectorModel(StringTable.Lookup(114485668));
			model.Load(detectors);
			VehicleDetectorMatrix.DataContext = model;
		}

		private void BindPedDetectors(List<RBCPedDetector> detectors)
		{
			PedDetectorModel model = new PedDetectorModel(StringTable.Lookup(114485680));
			model.Load(detectors);
			PedDetectorMatrix.DataContext = model;
		}

		private void BindQueueDetectors(List<RBCQueueDetector> detectors)
		{
			QueueDetectorModel model = new QueueDetectorModel(StringTable.Lookup(114485644));
			model.Load(detectors);
			QueueDetectorMatrix.DataContext = model;
		}

		private void BindScCommunication(List<RBCSCCommunication> communications)
		{
			ScCommunicationModel model = new ScCommunicationModel(StringTable.Lookup(114485734));
			model.Load(communications);
			ScCommunicationMatrix.DataContext = model;
		}

		/// <summary>
		/// The five preempt views built from here through the sequence view share one title key;
		/// the group view uses a different one.
		/// </summary>
		private void BindPreempts(List<RBCPreempt> preempts)
		{
			PreemptModel model = new PreemptModel(StringTable.Lookup(114485703));
			model.Load(preempts);
			PreemptMatrix.DataContext = model;
		}

		private void BindPreemptSettings(List<RBCPreempt> preempts)
		{
			PreemptSettingsModel model = new PreemptSettingsModel(StringTable.Lookup(114485703));
			model.Load(preempts);
			PreemptSettingsMatrix.DataContext = model;
		}

		private void BindPreemptTimings(List<RBCPreempt> preempts)
		{
			PreemptTimingModel model = new PreemptTimingModel(StringTable.Lookup(114485703));
			model.Load(preempts);
			PreemptTimingMatrix.DataContext = model;
		}

		private void BindPreemptDetails(List<RBCPreempt> preempts)
		{
			PreemptDetailModel model = new PreemptDetailModel(StringTable.Lookup(114485703));
			model.Load(preempts);
			PreemptDetailMatrix.DataContext = model;
		}

		private void BindPreemptSequences(List<RBCPreempt> preempts)
		{
			PreemptSequenceModel model = new PreemptSequenceModel(StringTable.Lookup(114485703));
			model.Load(preempts);
			PreemptSequenceMatrix.DataContext = model;
		}

		private void BindPreemptGroups(List<RBCPreempt> preempts)
		{
			PreemptGroupModel model = new PreemptGroupModel(StringTable.Lookup(114322564));
			model.Load(preempts);
			PreemptGroupMatrix.DataContext = model;
		}

		private void BindTransitGlobal(List<RBCTransitGlobal> transitGlobals)
		{
			TransitGlobalModel model = new TransitGlobalModel(StringTable.Lookup(114485714));
			model.Load(transitGlobals);
			TransitGlobalMatrix.DataContext = model;
		}

		/// <summary>
		/// The three transit signal group views (list, details, timings) share one title key and
		/// one row list.
		/// </summary>
		private void BindTransitSignalGroups(List<RBCTransitSG> transitSignalGroups)
		{
			TransitSgModel model = new TransitSgModel(StringTable.Lookup(114485548));
			model.Load(transitSignalGroups);
			TransitSgMatrix.DataContext = model;
		}

		private void BindTransitSgDetails(List<RBCTransitSG> transitSignalGroups)
		{
			TransitSgDetailModel model = new TransitSgDetailModel(StringTable.Lookup(114485548));
			model.Load(transitSignalGroups);
			TransitSgDetailMatrix.DataContext = model;
		}

		/// <summary>
		/// The settings and timing views for phases share one title key and take the same phase
		/// rows.
		/// </summary>
		private void BindPhaseSettings(List<RBCPhase> phases)
		{
			PhaseSettingsModel model = new PhaseSettingsModel(StringTable.Lookup(114406403));
			model.Load(phases);
			PhaseSettingsMatrix.DataContext = model;
		}

		private void BindTransitSgTimings(List<RBCTransitSG> transitSignalGroups)
		{
			TransitSgTimingModel model = new TransitSgTimingModel(StringTable.Lookup(114485548));
			model.Load(transitSignalGroups);
			TransitSgTimingMatrix.DataContext = model;
		}

		private void BindPhaseTimings(List<RBCPhase> phases)
		{
			PhaseTimingModel model = new PhaseTimingModel(StringTable.Lookup(114406403));
			model.Load(phases);
			PhaseTimingMatrix.DataContext = model;
		}

		/// <summary>
		/// The transit detector view reuses the title key of the preempt group view.
		/// </summary>
		private void BindTransitDetectors(List<RBCTransitDetector> transitDetectors)
		{
			TransitDetectorModel model = new TransitDetectorModel(StringTable.Lookup(114322564));
			model.Load(transitDetectors);
			TransitDetectorMatrix.DataContext = model;
		}
	}
}
