/*
 * Supports the editor's signal tools: checking ring-barrier controller timing against a Synchro
 * network, gathering and copying signal supply files, and renaming them by a template. It also
 * handles map and overlay actions. ValidateSignalTiming loads each controller's timing through
 * PhaseBuilder and sends every mismatch to Report, which records it as a diagnostic issue. The
 * supply-file code turns each stored supply path into an absolute path with ResolveSupplyPath,
 * against the folder of CurrentFilePath. CopySupplyFiles copies the resolved files into a target
 * folder taken from a text box. ApplyReplacementToControllers copies each file under a new name
 * and points the controller at that copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace CorridorEditor
{
	public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
	{
		/// <summary>
		/// Runs only when both a VISSIM network and a Synchro network are loaded; otherwise it
		/// shows an error box. Earlier results are cleared first, so the results window lists only
		/// this run's findings.
		/// </summary>
		private void ValidateSignalTiming(object sender, RoutedEventArgs e)
		{
			bool flag = this.networkProvider.CurrentNetwork() != null && this.Paths.GetSynchroNetwork() != null;
			if (flag)
			{
				this.ClearErrorMessages();
				foreach (VHelper.VISSIMSignalController controller in this.networkProvider.CurrentNetwork().SignalControllers.Values)
				{
					// Only the three ring-barrier controller types are checked; every other signal
					// type is skipped.
					bool flag2 = controller.SignalType == VHelper.VISSIMSignalControllerType.RBC || controller.SignalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || controller.SignalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER;
					if (!flag2)
					{
						continue;
					}
					Tuple<int, int, bool> tuple = null;
					List<VHelper.RBCPhase> list = null;
					VHelper.VISSIMSignalControllerType signalType = controller.SignalType;
					// RINGBARRIERCONTROLLER reads a PRBC file, while RBC and the legacy type read
					// a project model. In both cases Prepare is called before GetTiming and
					// GetPhases.
					if (signalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
					{
						VHelper.PRBC prbc = PhaseBuilder.LoadPrbc(controller, Path.GetDirectoryName(this.CurrentFilePath));
						bool flag3 = prbc != null;
						if (flag3)
						{
							PhaseBuilder.Prepare(prbc);
							tuple = PhaseBuilder.GetTiming(prbc);
							list = PhaseBuilder.GetPhases(prbc, -1);
						}
					}
					else if (signalType == VHelper.VISSIMSignalControllerType.RBC || signalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER)
					{
						ProjectModel project = PhaseBuilder.LoadProject(controller, Path.GetDirectoryName(this.CurrentFilePath));
						bool flag4 = project != null;
						if (flag4)
						{
							PhaseBuilder.Prepare(project);
							tuple = PhaseBuilder.GetTiming(project);
							list = PhaseBuilder.GetPhases(project);
						}
					}
					// A controller is skipped with no report if its file could not be loaded, or
					// if the Synchro network has no node with the same ID.
					bool flag5 = tuple == null || list == null;
					if (flag5)
					{
						continue;
					}
					bool flag6 = this.Paths.GetSynchroNetwork().Nodes.ContainsKey(controller.ID);
					if (!flag6)
					{
						continue;
					}
					VHelper.SynchroNode node = this.Paths.GetSynchroNetwork().Nodes[controller.ID];
					string controllerTitle = string.Format(StringTable.Lookup(114422619), controller.ID);
					// The timing tuple holds the cycle length, the offset and a flag that is
					// compared against the node's ControlType being 3.
					if (tuple.Item1 != node.CycleLength)
					{
						this.Report(controllerTitle, string.Format(StringTable.Lookup(114422974), tuple.Item1, node.CycleLength));
					}
					if (tuple.Item2 != node.Offset)
					{
						this.Report(controllerTitle, string.Format(StringTable.Lookup(114423031), tuple.Item2, node.Offset));
					}
					bool flag7 = (tuple.Item3 && node.ControlType != 3) || (!tuple.Item3 && node.ControlType == 3);
					if (flag7)
					{
						this.Report(controllerTitle, string.Format(StringTable.Lookup(114422822), tuple.Item3));
					}
					List<int> list2 = new List<int>();
					foreach (VHelper.RBCPhase rbcphase in list)
					{
						// Phases that exist only on the VISSIM side are ignored, so a missing
						// Synchro phase raises no issue.
						SignalPhase synchroPhase = node.GetPhase(rbcphase.Number);
						if (synchroPhase == null)
						{
							continue;
						}
						string phaseTitle = string.Format(StringTable.Lookup(114422801), controller.ID, rbcphase.Number);
						if (rbcphase.MinGreen != synchroPhase.MinGreen)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114422905), rbcphase.MinGreen, synchroPhase.MinGreen));
						}
						if (rbcphase.Yellow != synchroPhase.Yellow)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423216), rbcphase.Yellow, synchroPhase.Yellow));
						}
						if (rbcphase.RedClearance != synchroPhase.RedClearance)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423274), rbcphase.RedClearance, synchroPhase.RedClearance));
						}
						// Pedestrian presence must agree: a positive PedSGNumber needs
						// HasPedPhase, and zero needs its absence.
						bool flag8 = (rbcphase.PedSGNumber > 0 && !synchroPhase.HasPedPhase) || (rbcphase.PedSGNumber == 0 && synchroPhase.HasPedPhase);
						if (flag8)
						{
							this.Report(phaseTitle, StringTable.Lookup(114423085));
						}
						if (rbcphase.Walk != synchroPhase.Walk)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423061), rbcphase.Walk, synchroPhase.Walk));
						}
						if (rbcphase.FDW != synchroPhase.FDW)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423105), rbcphase.FDW, synchroPhase.FDW));
						}
						if (rbcphase.VehExtension != synchroPhase.VehExtension)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423486), rbcphase.VehExtension, synchroPhase.VehExtension));
						}
						// Phases coordinated in pattern time 0 are collected here and checked
						// against the node's offset reference phases after the loop.
						if (rbcphase.PatternTime0Coordinated)
						{
							list2.Add(rbcphase.Number);
						}
						// The split is built the same way on both sides. For example, Max1 30,
						// Yellow 4 and RedClearance 2 give 36, compared with Synchro MaxGreen +
						// Yellow + RedClearance. When the timing flag is set, the pattern-time-0
						// split replaces the sum. Values are compared exactly as doubles.
						double num = rbcphase.Max1 + rbcphase.Yellow + rbcphase.RedClearance;
						if (tuple.Item3)
						{
							num = rbcphase.PatternTime0Splits;
						}
						double num2 = synchroPhase.MaxGreen + synchroPhase.Yellow + synchroPhase.RedClearance;
						if (num != num2)
						{
							this.Report(phaseTitle, string.Format(StringTable.Lookup(114423538), num, num2));
						}
						// Synchro recall codes 1, 2 and 3 each need the matching VISSIM recall,
						// either as the phase setting or in pattern time 0. Any other code is not
						// checked.
						switch (synchroPhase.Recall)
						{
							case 1:
								if (!rbcphase.IsMinRecalls && !rbcphase.PatternTime0MinRecall)
								{
									this.Report(phaseTitle, StringTable.Lookup(114423330));
								}
								break;
							case 2:
								if (!rbcphase.IsPedRecalls && !rbcphase.PatternTime0PedRecall)
								{
									this.Report(phaseTitle, StringTable.Lookup(114423319));
								}
								break;
							case 3:
								if (!rbcphase.IsMaxRecalls && !rbcphase.PatternTime0MaxRecall)
								{
									this.Report(phaseTitle, StringTable.Lookup(114423420));
								}
								break;
						}
					}
					// Reference phases are read from decimal digits. 6 gives [6], and 204 gives
					// [4, 2] because the hundreds digit is added only above 100. The symmetric
					// difference with the coordinated phases is reported. For example, coordinated
					// [2, 6] against reference [2] reports 6.
					int offsetReferencePhase = node.OffsetReferencePhase;
					List<int> list3 = new List<int>
					{
						offsetReferencePhase % 10
					};
					bool flag9 = offsetReferencePhase > 100;
					if (flag9)
					{
						list3.Add(offsetReferencePhase / 100 % 10);
					}
					List<int> list4 = list2.Except(list3).ToList<int>();
					List<int> list5 = list3.Except(list2).ToList<int>();
					List<int> list6 = list4.Concat(list5).ToList<int>();
					bool flag10 = list6.Count > 0;
					if (flag10)
					{
						string text = string.Join(StringTable.Lookup(114321879), list6);
						this.Report(string.Format(StringTable.Lookup(114423713), controller.ID, text), StringTable.Lookup(114423688));
					}
				}
				// Each controller is reported only after the whole network has been checked; then
				// the results are refreshed, the controller list is reloaded and the results
				// window opens.
				this.RefreshErrorMessages();
				this.SelectionManager.ReloadSignalControllers();
				this.ShowResultsWindow(true, false);
			}
			else
			{
				MessageBox.Show(StringTable.Lookup(114423798), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Every issue is filed against the current network under the given title and message. All
		/// other AddIssue arguments are defaults, so no map point or severity is attached.
		/// </summary>
		private void Report(string title, string message)
		{
			DiagnosticReporter.AddIssue(this.networkProvider.CurrentNetwork(), title, message, StringTable.Lookup(114327192), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
		}

		/// <summary>
		/// Returns null for a blank input. A value with the checked prefix has a regex pattern
		/// removed and its leading separators trimmed, so it counts as relative. Rooted paths are
		/// normalized as they are. Relative ones are combined with the folder of CurrentFilePath,
		/// or give null when that folder is empty.
		/// </summary>
		private string ResolveSupplyPath(string a)
		{
			bool flag = string.IsNullOrWhiteSpace(a);
			string result;
			if (flag)
			{
				result = null;
			}
			else
			{
				string text = a.Trim();
				bool flag2 = text.StartsWith(StringTable.Lookup(114302409), StringComparison.Ordinal);
				if (flag2)
				{
					text = Regex.Replace(text, StringTable.Lookup(114423598), string.Empty);
					text = text.TrimStart(new char[]
					{
						Path.DirectorySeparatorChar,
						Path.AltDirectorySeparatorChar
					});
				}
				bool flag3 = Path.IsPathRooted(text);
				if (flag3)
				{
					result = Path.GetFullPath(text);
				}
				else
				{
					string directoryName = Path.GetDirectoryName(this.CurrentFilePath);
					result = (string.IsNullOrEmpty(directoryName) ? null : Path.GetFullPath(Path.Combine(directoryName, text)));
				}
			}
			return result;
		}

		/// <summary>
		/// Opens a folder picker seeded with the current target text. Cancelling returns null and
		/// leaves the box unchanged.
		/// </summary>
		private void BrowseSourceFolder(object sender, RoutedEventArgs e)
		{
			string text = FolderPicker.ShowFolderPicker(this, StringTable.Lookup(114423601), this.noteWatermarkBox.Text.Trim());
			bool flag = text != null;
			if (flag)
			{
				this.noteWatermarkBox.Text = text;
			}
		}

		/// <summary>
		/// The target folder must be non-empty and a network must be loaded. If creating the folder
		/// fails, a message is shown and nothing is copied.
		/// </summary>
		private void CopySupplyFiles()
		{
			CopyRequest copyRequest = new CopyRequest();
			copyRequest.TargetFolder = this.noteWatermarkBox.Text.Trim();
			bool flag = string.IsNullOrEmpty(copyRequest.TargetFolder);
			if (flag)
			{
				MessageBox.Show(StringTable.Lookup(114423651), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				VHelper.VISSIMNetwork vhelperVISSIMNetwork = this.networkProvider.CurrentNetwork();
				bool flag2 = vhelperVISSIMNetwork == null;
				if (flag2)
				{
					MessageBox.Show(StringTable.Lookup(114423625), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					try
					{
						Directory.CreateDirectory(copyRequest.TargetFolder);
					}
					catch (Exception ex)
					{
						MessageBox.Show(StringTable.Lookup(114419857) + ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
					// Resolved sources are kept in a case-insensitive set, so a file shared by
					// several controllers is copied only once.
					HashSet<string> hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					List<string> list = new List<string>();
					// Controllers are visited in ID order so that the missing-file list in the
					// summary has a stable order.
					foreach (VHelper.VISSIMSignalController vhelperVISSIMSignalController in from c in vhelperVISSIMNetwork.SignalControllers.Values
						where IsRingBarrierController(c)
						orderby c.ID
						select c)
					{
						string[] array = new string[]
						{
							vhelperVISSIMSignalController.SupplyFile1,
							vhelperVISSIMSignalController.SupplyFile2
						};
						string text = null;
						List<string> list2 = new List<string>();
						// SupplyFile1 is tried before SupplyFile2, with duplicates and blanks
						// dropped. The first one that resolves to an existing file is used. Names
						// that fail to resolve or throw are kept to explain a missing file.
						foreach (string text2 in (from f in array
							where !string.IsNullOrWhiteSpace(f)
							select f).Distinct(StringComparer.OrdinalIgnoreCase))
						{
							try
							{
								string text3 = this.ResolveSupplyPath(text2);
								bool flag3 = !string.IsNullOrEmpty(text3) && File.Exists(text3);
								if (flag3)
								{
									text = text3;
									break;
								}
								list2.Add(text2);
							}
							catch (Exception)
							{
								list2.Add(text2);
							}
						}
						bool flag4 = text == null;
						if (flag4)
						{
							string text4 = (list2.Count == 0) ? StringTable.Lookup(114419913) : string.Join(StringTable.Lookup(114419908), list2);
							list.Add(string.Format(StringTable.Lookup(114419748), vhelperVISSIMSignalController.ID, text4));
						}
						else
						{
							hashSet.Add(text);
						}
					}
					// Distinct source paths that share a file name would collide in the flat
					// target folder. Those groups are counted as name conflicts and their paths go
					// into ExistingNames before IsNewName filters the sources.
					List<IGrouping<string, string>> list3 = (from g in hashSet.GroupBy(new Func<string, string>(Path.GetFileName), StringComparer.OrdinalIgnoreCase)
					where g.Count<string>() > 1
					select g).ToList<IGrouping<string, string>>();
					copyRequest.ExistingNames = new HashSet<string>((from g in list3
					from p in g
					select p), StringComparer.OrdinalIgnoreCase);
					List<FilePair<string, string>> list4 = hashSet.Where(copyRequest.IsNewName).Select(copyRequest.MakePair).ToList<FilePair<string, string>>();
					// Destinations that already exist are counted before anything is copied. Yes
					// overwrites them, No skips them, and Cancel stops with nothing copied.
					int num = list4.Count((FilePair<string, string> p) => File.Exists(p.Destination()));
					bool flag5 = false;
					bool flag6 = num > 0;
					if (flag6)
					{
						MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114419769), num, (num == 1) ? StringTable.Lookup(114327072) : StringTable.Lookup(114419790)), StringTable.Lookup(114419794), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
						bool flag7 = messageBoxResult == MessageBoxResult.Cancel;
						if (flag7)
						{
							return;
						}
						flag5 = (messageBoxResult == MessageBoxResult.Yes);
					}
					int num2 = 0;
					int num3 = 0;
					int num4 = 0;
					List<string> list5 = new List<string>();
					foreach (FilePair<string, string> pair in list4)
					{
						try
						{
							// A source that already is its destination counts as in place and is
							// not copied onto itself.
							bool flag8 = string.Equals(Path.GetFullPath(pair.Source), Path.GetFullPath(pair.Destination()), StringComparison.OrdinalIgnoreCase);
							if (flag8)
							{
								num3++;
							}
							else
							{
								bool flag9 = File.Exists(pair.Destination()) && !flag5;
								if (flag9)
								{
									num4++;
								}
								else
								{
									File.Copy(pair.Source, pair.Destination(), flag5);
									num2++;
								}
							}
						}
						catch (Exception ex2)
						{
							list5.Add(Path.GetFileName(pair.Source) + StringTable.Lookup(114323134) + ex2.Message);
						}
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendFormat(StringTable.Lookup(114420146), num2, (num2 == 1) ? StringTable.Lookup(114327072) : StringTable.Lookup(114419790));
					bool flag10 = num3 > 0;
					if (flag10)
					{
						stringBuilder.AppendFormat(StringTable.Lookup(114420125), num3);
					}
					bool flag11 = num4 > 0;
					if (flag11)
					{
						stringBuilder.AppendFormat(StringTable.Lookup(114420175), num4);
					}
					bool flag12 = list.Count > 0;
					if (flag12)
					{
						stringBuilder.AppendFormat(StringTable.Lookup(114420012), list.Count);
					}
					bool flag13 = list3.Count > 0;
					if (flag13)
					{
						stringBuilder.AppendFormat(StringTable.Lookup(114420065), list3.Count);
					}
					bool flag14 = list5.Count > 0;
					if (flag14)
					{
						stringBuilder.AppendFormat(StringTable.Lookup(114420041), list5.Count);
					}
					// The summary names at most 10 problems: missing controllers first, then
					// conflicting file names, then copy errors. The counts above still cover all
					// of them, and any problem switches the icon to a warning.
					IEnumerable<string> enumerable = list.Concat(list3.Select((IGrouping<string, string> g) => g.Key)).Concat(list5).Take(10);
					bool flag15 = enumerable.Any<string>();
					if (flag15)
					{
						stringBuilder.Append(StringTable.Lookup(114420403)).Append(string.Join(StringTable.Lookup(114355573), enumerable));
					}
					bool flag16 = list.Count > 0 || list3.Count > 0 || list5.Count > 0;
					MessageBox.Show(stringBuilder.ToString(), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, flag16 ? MessageBoxImage.Exclamation : MessageBoxImage.Asterisk);
				}
			}
		}

		private void OnCopySupplyFilesClick(object sender, RoutedEventArgs e)
		{
			this.CopySupplyFiles();
		}

		/// <summary>
		/// The template must contain the placeholder token, or an ArgumentException is thrown. The
		/// token is replaced by the source name without its extension, the original extension is
		/// added back, and the file is copied into the same folder, overwriting any existing file.
		/// </summary>
		private void CopyWithReplacementName(string a, string b)
		{
			bool flag = string.IsNullOrWhiteSpace(b) || !b.Contains(StringTable.Lookup(114420410));
			if (flag)
			{
				throw new ArgumentException(StringTable.Lookup(114420365));
			}
			string directoryName = Path.GetDirectoryName(a);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(a);
			string extension = Path.GetExtension(a);
			string fileName = b.Replace(StringTable.Lookup(114420410), fileNameWithoutExtension) + extension;
			string destFileName = Path.Combine(directoryName, fileName);
			File.Copy(a, destFileName, true);
		}

		/// <summary>
		/// Applies the same template to the stored path text rather than the resolved path, so the
		/// controller keeps its relative or prefixed form. The stem lies after the last match of
		/// the first separator, or the second if the first is absent, and before the last end
		/// marker. For example, a separator at index 5 and a marker at 12 take characters 6 to 11.
		/// If there is no marker after the separator, the stem runs to the end.
		/// </summary>
		private string BuildReplacementPath(string a, string b)
		{
			bool flag = string.IsNullOrWhiteSpace(b) || !b.Contains(StringTable.Lookup(114420410));
			if (flag)
			{
				throw new ArgumentException(StringTable.Lookup(114420365));
			}
			int num = a.LastIndexOf(StringTable.Lookup(114355221));
			bool flag2 = num < 0;
			if (flag2)
			{
				num = a.LastIndexOf(StringTable.Lookup(114302409));
			}
			bool flag3 = num < 0;
			if (flag3)
			{
				num = -1;
			}
			int num2 = a.LastIndexOf(StringTable.Lookup(114315568));
			if (num2 <= num)
			{
				num2 = a.Length;
			}
			string value = a.Substring(num + 1, num2 - num - 1);
			string value2 = b.Replace(StringTable.Lookup(114420410), value);
			return a.Substring(0, num + 1) + value2 + a.Substring(num2);
		}

		/// <summary>
		/// IDs come from the box split on the lookup separator. A value that Convert.ToInt64
		/// rejects shows its message and stops the method. An empty box selects every controller in
		/// the network.
		/// </summary>
		private void ApplyReplacementToControllers(object sender, RoutedEventArgs e)
		{
			string text = this.controllerIdBox.Text.Trim();
			long[] controllers = null;
			bool flag = !string.IsNullOrEmpty(text);
			if (flag)
			{
				try
				{
					controllers = (from s in text.Split(new string[]
						{
							StringTable.Lookup(114327192)
						}, StringSplitOptions.RemoveEmptyEntries)
						select Convert.ToInt64(s)).ToArray<long>();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
			}
			else
			{
				bool flag2 = this.networkProvider.CurrentNetwork() != null;
				if (flag2)
				{
					controllers = this.networkProvider.CurrentNetwork().SignalControllers.Keys.ToArray<long>();
				}
			}
			bool flag3 = this.networkProvider.CurrentNetwork() != null;
			if (flag3)
			{
				try
				{
					long[] array = controllers;
					for (int i = 0; i < array.Length; i++)
					{
						long num = array[i];
						// IDs that are not in the network are skipped without a message.
						bool flag4 = this.networkProvider.CurrentNetwork().SignalControllers.ContainsKey(num);
						if (flag4)
						{
							VHelper.VISSIMSignalController vhelperVISSIMSignalController = this.networkProvider.CurrentNetwork().SignalControllers[num];
							bool flag5 = vhelperVISSIMSignalController.SignalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER || vhelperVISSIMSignalController.SignalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || vhelperVISSIMSignalController.SignalType == VHelper.VISSIMSignalControllerType.RBC;
							if (flag5)
							{
								// SupplyFile2 is used only when SupplyFile1 is empty. File.Exists
								// returns false for a null resolved path, so the copy is skipped.
								string text2 = vhelperVISSIMSignalController.SupplyFile1;
								bool flag7 = string.IsNullOrEmpty(text2);
								if (flag7)
								{
									text2 = vhelperVISSIMSignalController.SupplyFile2;
								}
								string text3 = this.ResolveSupplyPath(text2);
								bool flag8 = File.Exists(text3);
								if (flag8)
								{
									string b2 = this.pathWatermarkBox.Text.Trim();
									this.CopyWithReplacementName(text3, b2);
									// After the copy, SupplyFile1 holds the renamed path and
									// SupplyFile2 is cleared. The unsaved and RBCChanged flags
									// below are set for every matching controller, even when no
									// file was found.
									vhelperVISSIMSignalController.SupplyFile1 = this.BuildReplacementPath(text2, b2);
									vhelperVISSIMSignalController.SupplyFile2 = string.Empty;
								}
								this.VHelperFile.HasUnsavedVISSIMChanges = true;
								this.networkProvider.CurrentNetwork().RBCChanged = true;
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

		/// <summary>
		/// Ignored while isStarted is true. Otherwise it joins the selected items with the
		/// separator and drops the last character. An empty selection falls back to the default
		/// value, which is also selected in the box.
		/// </summary>
		private void OnVehicleTypesSelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
		{
			bool flag = this.isStarted;
			if (!flag)
			{
				string text = string.Empty;
				foreach (object obj in this.vehicleTypeBox.SelectedItems)
				{
					text = text + (obj as string) + StringTable.Lookup(114321879);
				}
				bool flag2 = text.EndsWith(StringTable.Lookup(114321879));
				if (flag2)
				{
					text = text.Substring(0, text.Length - 1);
				}
				bool flag3 = string.IsNullOrEmpty(text);
				if (flag3)
				{
					text = StringTable.Lookup(114306337);
					this.vehicleTypeBox.SelectedValue = StringTable.Lookup(114306337);
				}
				// Saving the settings and redrawing the overlay happen only when the joined value
				// actually changed.
				bool flag4 = this.VHelperFile.VolumeVehicleTypes != text;
				if (flag4)
				{
					this.VHelperFile.VolumeVehicleTypes = text;
					VHelper.Properties.Settings.Default.Save();
					this.RefreshVolumeBandwidthOverlay();
				}
			}
		}

		/// <summary>
		/// Stores the map coordinate under the mouse so a later context action can use the clicked
		/// spot.
		/// </summary>
		private void CaptureMouseLocation(object sender, RoutedEventArgs e)
		{
			MapControl.Map map = this.networkProvider.MapView;
			this.clickedLocation = map.ViewToLocation(Mouse.GetPosition(map));
		}

		private void OpenLocationInBrowser(object sender, RoutedEventArgs e)
		{
			bool flag = this.clickedLocation != null;
			if (flag)
			{
				// Invariant culture keeps the decimal separator the same in every locale. The
				// coordinates are placed between lookup strings, and shell execution lets the
				// system's default handler open the result.
				string text = this.clickedLocation.Latitude.ToString(StringTable.Lookup(114305826), CultureInfo.InvariantCulture);
				string text2 = this.clickedLocation.Longitude.ToString(StringTable.Lookup(114305826), CultureInfo.InvariantCulture);
				string fileName = StringTable.Lookup(114420260) + text + StringTable.Lookup(114420253) + text2;
				Process.Start(new ProcessStartInfo(fileName)
				{
					UseShellExecute = true
				});
			}
		}

		/// <summary>
		/// Makes sure the vehicle types are not empty before the volume overlay is shown, then
		/// flips the overlay's visibility.
		/// </summary>
		private void ToggleVolumeBandwidthOverlay(object sender, RoutedEventArgs e)
		{
			bool flag = string.IsNullOrEmpty(this.VHelperFile.VolumeVehicleTypes);
			if (flag)
			{
				this.VHelperFile.VolumeVehicleTypes = StringTable.Lookup(114306337);
			}
			this.SetVolumeBandwidthOverlayVisible(!this.IsVolumeBandwidthOverlayVisible);
		}

		private void ToggleQueueZonesOverlay(object sender, RoutedEventArgs e)
		{
			this.SetQueueZonesOverlayVisible(!this.IsQueueZonesOverlayVisible);
		}

		private void OnVolumeBandwidthModeChanged(object sender, RoutedEventArgs e)
		{
			// An unset checkbox counts as unchecked, giving Standard mode. The overlay is redrawn
			// only when it is visible; the legend is updated either way.
			VHelper.Properties.Settings.Default.VolumeBandwidthMode = this.showGridCheckBox.IsChecked.GetValueOrDefault() ? VHelper.VolumeBandwidthMode.Grid : VHelper.VolumeBandwidthMode.Standard;
			this.UpdateVolumeBandwidthLegend();
			bool isVolumeBandwidthOverlayVisible = this.IsVolumeBandwidthOverlayVisible;
			if (isVolumeBandwidthOverlayVisible)
			{
				this.RefreshVolumeBandwidthOverlay();
			}
		}
	}
}
