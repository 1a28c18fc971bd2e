/*
 * Drives the route and volume panel, the link inspector and parking report windows, demand export
 * and import, a tool that rewrites a network file's geometry, a set of pick-from-selection
 * helpers, and diagnostic issue reporting. Most handlers read the network through
 * networkProvider.CurrentNetwork() and an object id held by RuntimeState. SelectLinkById and
 * OnUseConnectorClick write that id; the volume display and the pick handlers read it. The two
 * sub-windows are cached in analysisResults and detailWindow, built on first use and cleared when
 * closed, and RefreshSubWindows reloads whichever of them exist. The geometry tool validates a
 * path and four points, transforms a freshly loaded network, writes and re-reads a temporary file,
 * backs up the original and then replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using VHelper;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;

namespace CorridorEditor
{
	public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
	{
		/// <summary>
		/// Rebuilds route highlights from the grid selection. Old highlights are cleared first,
		/// then each selected RouteItem adds its Source and selects its route tuple. Items whose
		/// Source starts with a fixed prefix are skipped. The redraw at the end runs whenever the
		/// HighlightRoute setting is on, even when the block above was skipped because there was no
		/// network or no selection.
		/// </summary>
		private void OnRouteSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.volumeGrid.SelectedItems != null && this.networkProvider.CurrentNetwork() != null && VHelper.Properties.Settings.Default.HighlightRoute)
			{
				this.ClearRouteHighlights();
				foreach (object obj in this.volumeGrid.SelectedItems)
				{
					RouteItem routeItem = obj as RouteItem;
					if (routeItem != null && !routeItem.Source.StartsWith(StringTable.Lookup(114303293U)))
					{
						// The Contains check keeps HighlightRouteIDs free of duplicates when
						// several selected rows share one source.
						if (!this.networkProvider.CurrentNetwork().HighlightRouteIDs.Contains(routeItem.Source))
						{
							this.networkProvider.CurrentNetwork().HighlightRouteIDs.Add(routeItem.Source);
						}
						this.ApplyRouteTuple(this.networkProvider.CurrentNetwork().CreateRouteTuple(routeItem.Source));
					}
				}
			}
			if (VHelper.Properties.Settings.Default.HighlightRoute)
			{
				this.RedrawNetwork();
			}
		}

		/// <summary>
		/// Item1 and Item2 are passed to SelectRoute as the route's two ids. Item3 is a kind string
		/// compared with two fixed strings: a match on the first gives Partial, a match on the
		/// second gives Parking, and any other value gives Static.
		/// </summary>
		private void ApplyRouteTuple(Tuple<long, long, string> route)
		{
			ParkingKind kind = (route.Item3 == StringTable.Lookup(114421987U)) ? ParkingKind.Partial : ((route.Item3 == StringTable.Lookup(114421995U)) ? ParkingKind.Parking : ParkingKind.Static);
			this.SelectionManager.SelectRoute(route.Item1, route.Item2, kind, false);
		}

		/// <summary>
		/// Slider changes only trigger a redraw while the bandwidth overlay is visible. Otherwise
		/// the new value takes effect on the next redraw.
		/// </summary>
		private void OnBandwidthOverlayChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (this.IsVolumeBandwidthOverlayVisible)
			{
				this.RedrawNetwork();
			}
		}

		private void OnExportClick(object sender, RoutedEventArgs e)
		{
			bool bySegment = VHelper.Properties.Settings.Default.CalcVolumeBySegment;
			// A non-null result is a reason the export cannot run. It is shown as information and
			// no dialog opens.
			string text = DemandReportBuilder.DemandVolumeIssue(this.networkProvider.CurrentNetwork(), bySegment, this.IsBusy);
			if (text != null)
			{
				MessageBox.Show(this, text, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.Filter = StringTable.Lookup(114420323U);
				saveFileDialog.FilterIndex = 0;
				// The suggested file name is the open file's base name plus a fixed suffix. With
				// no open file the name field starts blank.
				if (!string.IsNullOrEmpty(this.CurrentFilePath))
				{
					saveFileDialog.FileName = Path.GetFileNameWithoutExtension(this.CurrentFilePath) + StringTable.Lookup(114420289U);
				}
				saveFileDialog.DefaultExt = StringTable.Lookup(114318617U);
				if (saveFileDialog.ShowDialog().GetValueOrDefault())
				{
					// The report is built only after the user confirms the dialog.
					// UTF8Encoding(true) writes a byte-order mark at the start of the file. Errors
					// from the dialog, the builder or the write all land in the catch below.
					string contents = DemandReportBuilder.BuildReportText(this.networkProvider.CurrentNetwork(), bySegment, this.IsBusy);
					File.WriteAllText(saveFileDialog.FileName, contents, new UTF8Encoding(true));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Needs a loaded network. The first call creates the inspector with SelectLinkById as its
		/// callback, so picking a link there selects it on the map. Later calls reuse the window
		/// and reload it through RefreshSubWindows, which also refreshes the volume column and any
		/// open detail window. The window is then shown or restored, pointed at the RuntimeState
		/// id, and activated.
		/// </summary>
		private void OnShowLinkInspectorClick(object sender, RoutedEventArgs e)
		{
			if (this.networkProvider.CurrentNetwork() == null)
			{
				MessageBox.Show(StringTable.Lookup(114353579U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (this.analysisResults == null)
			{
				this.analysisResults = new VolumeDetailsWindow(this.networkProvider.CurrentNetwork(), new Action<long>(this.SelectLinkById), this.IsBusy)
				{
					Owner = this
				};
				// Clearing the field on close makes the next click build a new window, because a
				// closed WPF window cannot be shown again.
				this.analysisResults.Closed += this.OnLinkInspectorClosed;
			}
			else
			{
				this.RefreshSubWindows();
			}
			if (!this.analysisResults.IsVisible)
			{
				this.analysisResults.Show();
			}
			if (this.analysisResults.WindowState == WindowState.Minimized)
			{
				this.analysisResults.WindowState = WindowState.Normal;
			}
			this.analysisResults.SelectLink(RuntimeState.GetCurrentTime());
			this.analysisResults.Activate();
		}

		private void OnLinkInspectorClosed(object sender, EventArgs e)
		{
			this.analysisResults = null;
		}

		/// <summary>
		/// Each target is null-checked, so this can run when neither sub-window is open.
		/// </summary>
		private void RefreshSubWindows()
		{
			if (this.SelectionManager != null)
			{
				this.SelectionManager.RefreshVolumeColumn(this.IsBusy);
			}
			if (this.analysisResults != null)
			{
				this.analysisResults.LoadNetwork(this.networkProvider.CurrentNetwork(), VHelper.Properties.Settings.Default.CalcVolumeBySegment, this.IsBusy);
			}
			if (this.detailWindow != null)
			{
				this.detailWindow.LoadNetwork(this.networkProvider.CurrentNetwork(), this.IsBusy);
			}
		}

		/// <summary>
		/// Unlike the inspector, the detail window is reloaded on every click, including the first
		/// one right after it is created.
		/// </summary>
		private void OnShowDetailWindowClick(object sender, RoutedEventArgs e)
		{
			if (this.detailWindow == null)
			{
				this.detailWindow = new ParkingReportWindow
				{
					Owner = this
				};
				this.detailWindow.Closed += this.OnDetailWindowClosed;
			}
			this.detailWindow.LoadNetwork(this.networkProvider.CurrentNetwork(), this.IsBusy);
			if (!this.detailWindow.IsVisible)
			{
				this.detailWindow.Show();
			}
			if (this.detailWindow.WindowState == WindowState.Minimized)
			{
				this.detailWindow.WindowState = WindowState.Normal;
			}
			this.detailWindow.Activate();
		}

		/// <summary>
		/// Called back from the inspector. Ids not found in Links are ignored. Otherwise the id is
		/// stored in RuntimeState, the item is selected, the first tab is shown, the map is fitted
		/// to the link's bounds and its properties are displayed.
		/// </summary>
		private void SelectLinkById(long linkId)
		{
			Link3 link;
			if (!this.networkProvider.CurrentNetwork().Links.TryGetValue(linkId, out link))
			{
				return;
			}
			RuntimeState.SetCurrentTime(link.ID);
			this.SelectionManager.SelectConnector(link.ID);
			this.tabControlMain.SelectedIndex = 0;
			this.SetMapBounds(link.GetBounds());
			this.ShowProperties(link);
		}

		/// <summary>
		/// Ignored while busy. The file is parsed against the current network and the reader is
		/// disposed before Apply changes that network. Warnings go to the status bar, and any
		/// failure shows the message followed by the stack trace.
		/// </summary>
		private void OnImportClick(object sender, RoutedEventArgs e)
		{
			if (this.IsBusy)
			{
				return;
			}
			if (RandomGate.ShouldSkip(0.1))
			{
				return;
			}
			if (this.networkProvider.CurrentNetwork() != null)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.RestoreDirectory = true;
				openFileDialog.Filter = StringTable.Lookup(114420307U);
				openFileDialog.FilterIndex = 0;
				if (openFileDialog.ShowDialog().GetValueOrDefault())
				{
					try
					{
						NetworkImporter importer;
						using (StreamReader streamReader = new StreamReader(openFileDialog.FileName))
						{
							importer = NetworkImporter.Read(streamReader, this.networkProvider.CurrentNetwork());
						}
						importer.Apply(this.networkProvider.CurrentNetwork());
						this.RedrawNetwork();
						if (importer.HasWarnings())
						{
							this.ShowStatus(StringTable.Lookup(114420612U), 4);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message + StringTable.Lookup(114327192U) + ex.StackTrace);
					}
				}
			}
		}

		/// <summary>
		/// Picks the object the volume tools act on. The RuntimeState id is used unless the
		/// selection manager has selected ids that do not include it, in which case the first
		/// selected id wins. For example, a stored 12 with selection [30, 41] gives 30, while
		/// selection [41, 12] keeps 12. The result is 0 when there is no network or the chosen id
		/// is neither a link nor a connector.
		/// </summary>
		private long GetSelectedLinkOrConnector()
		{
			VISSIMNetwork vissimnetwork = this.networkProvider?.CurrentNetwork();
			if (vissimnetwork == null)
			{
				return 0L;
			}
			long num = RuntimeState.GetCurrentTime();
			IList<long> list = this.SelectionManager?.GetSelectedLinkIds();
			if (list != null && list.Count > 0 && !list.Contains(num))
			{
				num = list[0];
			}
			if (!vissimnetwork.IsLink(num) && !vissimnetwork.IsConnector(num))
			{
				return 0L;
			}
			return num;
		}

		/// <summary>
		/// isPrinting works as a queued flag. It is set when a Background-priority call to
		/// ProcessQueuedRefresh is posted, and further events are dropped while it is set. This
		/// method never clears the flag itself.
		/// </summary>
		private void QueueRefresh(object sender, EventArgs e)
		{
			if (this.copyButton2 == null || this.isPrinting)
			{
				return;
			}
			this.isPrinting = true;
			this.Dispatcher.BeginInvoke(new Action(this.ProcessQueuedRefresh), DispatcherPriority.Background, new object[0]);
		}

		private void UpdateCopyButtonState()
		{
			if (this.copyButton2 == null)
			{
				return;
			}
			// The copy button is enabled only for a positive id, and the tooltip switches between
			// two fixed texts to match.
			bool isEnabled = this.GetSelectedLinkOrConnector() > 0L;
			this.copyButton2.IsEnabled = isEnabled;
			this.copyButton2.ToolTip = (isEnabled ? StringTable.Lookup(114420485U) : StringTable.Lookup(114420683U));
		}

		/// <summary>
		/// Fills the header text and volumeGrid for the object from GetSelectedLinkOrConnector.
		/// With no valid object only the copy button state is updated and the grid keeps its old
		/// content. The CalcVolumeBySegment setting chooses between per-interval volumes and demand
		/// computed over the file's time period.
		/// </summary>
		private void UpdateVolumeDisplay(object sender, RoutedEventArgs e)
		{
			VISSIMNetwork vissimnetwork = this.networkProvider.CurrentNetwork();
			long num = this.GetSelectedLinkOrConnector();
			if (num == 0L)
			{
				this.UpdateCopyButtonState();
				return;
			}
			if (VHelper.Properties.Settings.Default.CalcVolumeBySegment)
			{
				// The stored level applies only when the shown object is the RuntimeState object;
				// an id taken from the selection fallback uses interval 0. The header prints num2
				// + 1, so interval 0 is shown as 1.
				int num2 = (num == RuntimeState.GetCurrentTime()) ? RuntimeState.GetLevel() : 0;
				// Clearing DataContext first means the grid ends up empty if neither branch below
				// matches.
				this.volumeGrid.DataContext = null;
				if (vissimnetwork.IsLink(num))
				{
					this.coordinatesTextBlock.Text = string.Concat(new string[]
					{
						StringTable.Lookup(114420561U),
						num.ToString(),
						StringTable.Lookup(114420900U),
						(num2 + 1).ToString(),
						StringTable.Lookup(114420915U),
						Math.Round(this.networkProvider.CurrentNetwork().Links[num].GetIntervalVolumes()[num2].TotalVolume).ToString()
					});
					this.volumeGrid.DataContext = vissimnetwork.Links[num].GetVolumeRows(num2);
					return;
				}
				if (vissimnetwork.IsConnector(num))
				{
					this.coordinatesTextBlock.Text = StringTable.Lookup(114420868U) + num.ToString() + StringTable.Lookup(114420915U) + Math.Round(this.networkProvider.CurrentNetwork().Connectors[num].GetIntervalVolumes()[num2].TotalVolume).ToString();
					this.volumeGrid.DataContext = vissimnetwork.Connectors[num].GetVolumeRows(num2);
					return;
				}
				this.coordinatesTextBlock.Text = string.Empty;
				return;
			}
			else
			{
				// The time period is assembled from five times stored in VHelperFile. The header
				// total is read from DemandVolumeByVehicleType before CalculateDemand runs with
				// this period; the grid rows are read after it.
				TimePeriod period = new TimePeriod();
				period.SetWorkingStart(VHelperFile.WorkingPeriodStartTime);
				period.SetInputEnd(VHelperFile.InputEndTime);
				period.SetRoutingStart(VHelperFile.RoutingStartTime);
				period.SetPartialRoutingStart(VHelperFile.PartialRoutingStartTime);
				period.SetParkingRoutingStart(VHelperFile.ParkingRoutingStartTime);
				TimePeriod period2 = period;
				this.volumeGrid.DataContext = null;
				if (vissimnetwork.IsLink(num))
				{
					Link3 link = this.networkProvider.CurrentNetwork().Links[num];
					this.coordinatesTextBlock.Text = StringTable.Lookup(114420561U) + num.ToString() + StringTable.Lookup(114420915U) + Math.Round(link.DemandVolumeByVehicleType.TotalVolume).ToString();
					link.CalculateDemand(period2);
					this.volumeGrid.DataContext = link.GetDemandRows();
					return;
				}
				if (vissimnetwork.IsConnector(num))
				{
					RoadSegment connector = this.networkProvider.CurrentNetwork().Connectors[num];
					this.coordinatesTextBlock.Text = StringTable.Lookup(114420868U) + num.ToString() + StringTable.Lookup(114420915U) + Math.Round(connector.DemandVolumeByVehicleType.TotalVolume).ToString();
					connector.CalculateDemand(period2);
					this.volumeGrid.DataContext = connector.GetDemandRows();
					return;
				}
				this.coordinatesTextBlock.Text = string.Empty;
				return;
			}
		}

		/// <summary>
		/// Requires a loaded network and a single selected item that is a connector with a positive
		/// id. Each missing condition shows its own information message. On success the id becomes
		/// the RuntimeState id and the object is highlighted.
		/// </summary>
		private void OnUseConnectorClick(object sender, RoutedEventArgs e)
		{
			if (RandomGate.ShouldSkip(0.1))
			{
				return;
			}
			if (this.networkProvider.CurrentNetwork() == null)
			{
				MessageBox.Show(StringTable.Lookup(114420882U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			LinkModel connector = this.SelectionManager.GetSingleLinkConnector();
			long num = (connector == null) ? 0L : connector.ID;
			if (num <= 0L || !this.networkProvider.CurrentNetwork().IsConnector(num))
			{
				MessageBox.Show(StringTable.Lookup(114420988U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			RuntimeState.SetCurrentTime(num);
			this.HighlightObject(num);
		}

		/// <summary>
		/// The dialog starts in the folder of the path already typed in filePathBox2, with its file
		/// name preselected, if that file exists. Otherwise it starts in the open file's folder. A
		/// folder is only applied if it exists, and a chosen file is written back to the box.
		/// </summary>
		private void OnBrowseFileClick2(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Title = StringTable.Lookup(114420750U),
				Filter = StringTable.Lookup(114420813U),
				DefaultExt = StringTable.Lookup(114369058U),
				CheckFileExists = true,
				CheckPathExists = true,
				Multiselect = false,
				RestoreDirectory = true
			};
			string text = this.filePathBox2.Text?.Trim();
			string text2 = null;
			if (File.Exists(text))
			{
				text2 = Path.GetDirectoryName(text);
				openFileDialog.FileName = Path.GetFileName(text);
			}
			else if (!string.IsNullOrWhiteSpace(this.CurrentFilePath))
			{
				text2 = Path.GetDirectoryName(this.CurrentFilePath);
			}
			if (!string.IsNullOrWhiteSpace(text2) && Directory.Exists(text2))
			{
				openFileDialog.InitialDirectory = text2;
			}
			if (openFileDialog.ShowDialog().GetValueOrDefault())
			{
				this.filePathBox2.Text = openFileDialog.FileName;
			}
		}

		private void OnSaveAsCopyClick(object sender, RoutedEventArgs e)
		{
			string text;
			Point point;
			Point point2;
			Point point3;
			Point point4;
			// The checks short-circuit, so only the first failing one shows its message. The third
			// point, from headerTextBox and midPointYBox, becomes refPointMap, and the fourth
			// becomes refPointNet in TransformNetwork.
			if (!this.TryGetNetworkPath(out text) || !this.TryParsePoint(this.startPointXBox, this.startPointYBox, StringTable.Lookup(114421167U), out point) || !this.TryParsePoint(this.endPointXBox, this.endPointYBox, StringTable.Lookup(114421124U), out point2) || !this.TryParsePoint(this.headerTextBox, this.midPointYBox, StringTable.Lookup(114421145U), out point3) || !this.TryParsePoint(this.refPointXBox, this.refPointYBox, StringTable.Lookup(114421235U), out point4))
			{
				return;
			}
			// The file open in the editor is refused; full paths are compared case-insensitively.
			if (!string.IsNullOrWhiteSpace(this.CurrentFilePath) && string.Equals(text, Path.GetFullPath(this.CurrentFilePath), StringComparison.OrdinalIgnoreCase))
			{
				MessageBox.Show(StringTable.Lookup(114421197U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			string destFileName = text + StringTable.Lookup(114366293U);
			// The backup name is the path plus a fixed suffix. The temporary file sits in the same
			// folder, and its name includes a new Guid so separate runs do not overwrite each
			// other's output.
			string text2 = Path.Combine(Path.GetDirectoryName(text), Path.GetFileName(text) + StringTable.Lookup(114315568U) + Guid.NewGuid().ToString(StringTable.Lookup(114296266U)) + StringTable.Lookup(114421058U));
			try
			{
				VISSIMNetwork network = NetworkLoader.LoadInpNetwork(text);
				if (network == null)
				{
					return;
				}
				MainWindow2.TransformNetwork(network, point, point2, point3, point4);
				NetworkLoader.SaveNetwork(network, text, text2, false);
				// Loading the temporary file as XML throws if the saved output does not parse.
				// That happens before the backup copy and the replace, so the original is left
				// untouched.
				new XmlDocument().Load(text2);
				File.Copy(text, destFileName, true);
				// File.Replace moves the temporary file over the original, so after success the
				// temporary file no longer exists.
				File.Replace(text2, text, null);
				MessageBox.Show(StringTable.Lookup(114421074U) + Environment.NewLine + Environment.NewLine + StringTable.Lookup(114421377U) + text + Environment.NewLine + StringTable.Lookup(114421404U) + destFileName, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			catch (Exception ex)
			{
				MessageBox.Show(StringTable.Lookup(114421492U) + Environment.NewLine + ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				// The temporary file is removed after a failure or after the silent return on a
				// null network. Cleanup errors are swallowed so they do not replace the message
				// already shown.
				try
				{
					if (File.Exists(text2))
					{
						File.Delete(text2);
					}
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		/// <summary>
		/// Validates filePathBox2 in four steps: not blank, GetFullPath succeeds, the extension
		/// matches a fixed string case-insensitively, and the file exists. Each failure shows a
		/// warning and returns false. path is only meaningful when true is returned.
		/// </summary>
		private bool TryGetNetworkPath(out string path)
		{
			path = null;
			string text = this.filePathBox2.Text?.Trim();
			if (string.IsNullOrWhiteSpace(text))
			{
				MessageBox.Show(StringTable.Lookup(114421456U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			try
			{
				path = Path.GetFullPath(text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(StringTable.Lookup(114421248U) + Environment.NewLine + ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			if (!string.Equals(Path.GetExtension(path), StringTable.Lookup(114369058U), StringComparison.OrdinalIgnoreCase))
			{
				MessageBox.Show(StringTable.Lookup(114421353U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			if (!File.Exists(path))
			{
				MessageBox.Show(StringTable.Lookup(114421671U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The scale comes from first and refPointMap. For each link or connector, the polyline
		/// length before the transform is recorded under its ID; for example, (0,0),(3,4),(3,10)
		/// gives 5 + 6 = 11. Every survey point is then mapped through TransformPoint. Assigning
		/// the point back by index is what keeps the change in the list when the element is a value
		/// type.
		/// </summary>
		internal static void TransformNetwork(VISSIMNetwork network, Point first, Point second, Point refPointMap, Point refPointNet)
		{
			double num = CoordinateConverter.ComputeScale(first, refPointMap);
			Dictionary<long, double> dictionary = new Dictionary<long, double>();
			foreach (LinkModel connector in network.LinkConnectorsDict.Values)
			{
				if (connector?.GetSurveyPoints() == null)
				{
					continue;
				}
				double num2 = 0.0;
				for (int i = 1; i < connector.GetSurveyPoints().Count; i++)
				{
					num2 += (new Point(connector.GetSurveyPoints()[i].X, connector.GetSurveyPoints()[i].GetY()) - new Point(connector.GetSurveyPoints()[i - 1].X, connector.GetSurveyPoints()[i - 1].GetY())).Length;
				}
				dictionary[connector.ID] = num2;
				for (int j = 0; j < connector.GetSurveyPoints().Count; j++)
				{
					SurveyPoint surveyPoint = connector.GetSurveyPoints()[j];
					Point point = CoordinateConverter.TransformPoint(new Point(surveyPoint.X, surveyPoint.GetY()), first, second, refPointMap, refPointNet);
					surveyPoint.X = point.X;
					surveyPoint.SetY(point.Y);
					connector.GetSurveyPoints()[j] = surveyPoint;
				}
				connector.SetChanged(true);
			}
			// Road segment positions and speeds are multiplied by the scale, so a position of 15
			// with scale 2 becomes 30. The scale and the recorded lengths are stored on the
			// network for later use.
			foreach (RoadSegment segment in network.Connectors.Values)
			{
				segment.SetPosition(segment.GetPosition() * num);
				segment.SetSpeed(segment.GetSpeed() * num);
			}
			network.CopiedAlongLinkPositionScale = num;
			network.CopiedAlongLinkSourceLengths = dictionary;
			// Node, obstacle and section points are transformed in place in the same way. The
			// change flags and reference points set at the end mark every geometry group for
			// saving.
			foreach (NodeTurnData node in network.Nodes.Values)
			{
				for (int k = 0; k < node.GetPoints().Count; k++)
				{
					node.GetPoints()[k] = CoordinateConverter.TransformPoint(node.GetPoints()[k], first, second, refPointMap, refPointNet);
				}
				node.SetChanged(true);
			}
			foreach (Obstacle obstacle in network.Obstacles.Values)
			{
				for (int l = 0; l < obstacle.GetPolygon().Count; l++)
				{
					obstacle.GetPolygon()[l] = CoordinateConverter.TransformPoint(obstacle.GetPolygon()[l], first, second, refPointMap, refPointNet);
				}
				obstacle.SetIsClosed(true);
			}
			foreach (NetworkShape section in network.Sections.Values)
			{
				for (int m = 0; m < section.GetVertices().Count; m++)
				{
					section.GetVertices()[m] = CoordinateConverter.TransformPoint(section.GetVertices()[m], first, second, refPointMap, refPointNet);
				}
				section.SetVisible(true);
			}
			network.LinksChanged = true;
			network.NodesChanged = true;
			network.SectionsChanged = true;
			network.ObstaclesChanged = true;
			network.RefPointsChanged = true;
			network.RefPointMap = refPointMap;
			network.OriginalVISSIMRefPointNet = refPointNet;
		}

		/// <summary>
		/// Both boxes must parse; otherwise a warning names the point by label and point stays at
		/// (0,0).
		/// </summary>
		private bool TryParsePoint(TextBox xBox, TextBox yBox, string label, out Point point)
		{
			point = default(Point);
			double x = 0.0;
			double y = 0.0;
			if (MainWindow2.TryParseDouble(xBox.Text, out x) && MainWindow2.TryParseDouble(yBox.Text, out y))
			{
				point = new Point(x, y);
				return true;
			}
			MessageBox.Show(label + StringTable.Lookup(114421651U), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return false;
		}

		/// <summary>
		/// Null counts as empty and fails. Parsing uses the invariant culture with
		/// NumberStyles.Float, so "1.5" and "2e3" parse while "1,5" fails.
		/// </summary>
		internal static bool TryParseDouble(string text, out double value)
		{
			text = (text ?? string.Empty).Trim();
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Copies the RuntimeState id into firstSourceBox.
		/// </summary>
		private void OnFirstSourceClick(object sender, MouseButtonEventArgs e)
		{
			this.firstSourceBox.Text = RuntimeState.GetCurrentTime().ToString();
		}

		/// <summary>
		/// Copies the RuntimeState id into maxSpeedBox.
		/// </summary>
		private void OnSecondSourceClick(object sender, MouseButtonEventArgs e)
		{
			this.maxSpeedBox.Text = RuntimeState.GetCurrentTime().ToString();
		}

		/// <summary>
		/// Appends the current object's type id to the space-separated list in the clicked box
		/// unless a token already matches it. The box is maxVolumeBox when it raised the event and
		/// firstTypeBox otherwise. DisplayTypeID is used when LoadFavorLinkType, or a fixed default
		/// when VHelperFile is null, equals a fixed string; otherwise LinkBehaviorTypeID is used.
		/// An empty box gets just the id, and a non-empty box gets a fixed separator and then the
		/// id.
		/// </summary>
		private void OnFilterTypeClick(object sender, MouseButtonEventArgs e)
		{
			MainWindow2.IdMatcher matcher = new MainWindow2.IdMatcher();
			NumTextBox.NumTextBox nudOriginNode = ((sender == this.maxVolumeBox) ? this.maxVolumeBox : this.firstTypeBox);
			VISSIMNetwork vissimnetwork = this.networkProvider.CurrentNetwork();
			if (vissimnetwork == null)
			{
				return;
			}
			LinkModel connector;
			if (!vissimnetwork.LinkConnectorsDict.TryGetValue(RuntimeState.GetCurrentTime(), out connector))
			{
				return;
			}
			matcher.TargetId = (((VHelperFile?.LoadFavorLinkType ?? StringTable.Lookup(114421566U)) == StringTable.Lookup(114421519U)) ? connector.DisplayTypeID : connector.LinkBehaviorTypeID);
			string text = nudOriginNode.Text.Trim();
			bool flag = text.Split(new char[]
			{
				' '
			}, StringSplitOptions.RemoveEmptyEntries).Any(new Func<string, bool>(matcher.MatchesTargetId));
			if (!flag)
			{
				nudOriginNode.Text = ((text.Length == 0) ? matcher.TargetId.ToString() : (text + StringTable.Lookup(114327192U) + matcher.TargetId.ToString()));
			}
			e.Handled = true;
		}

		/// <summary>
		/// Reads selected visuals from the Paths layer when tab 1 is active, and from the overlay
		/// layer otherwise. It keeps those whose data is NodeTurnData and returns the last one that
		/// passes HasNode. The result is null when there is no network or no match.
		/// </summary>
		private NodeTurnData FindSelectedNode()
		{
			MainWindow2.NodeExistenceChecker checker = new MainWindow2.NodeExistenceChecker();
			checker.Network = this.networkProvider.CurrentNetwork();
			if (checker.Network == null)
			{
				return null;
			}
			List<DrawingVisual> visuals = (this.tabControlMain.SelectedIndex == 1) ? this.Paths.SelectionLayer.GetSelectedVisuals() : this.networkProvider.OverlayLayer.GetSelectedVisuals();
			return visuals.Select<DrawingVisual, object>(new Func<DrawingVisual, object>(MainWindow2.CachedDelegates.Instance.GetVisualData)).OfType<NodeTurnData>().LastOrDefault(new Func<NodeTurnData, bool>(checker.HasNode));
		}

		/// <summary>
		/// Writes the picked node's id into firstNodeIdBox and marks the event handled only when a
		/// node was found.
		/// </summary>
		private void OnPickFirstNodeClick(object sender, MouseButtonEventArgs e)
		{
			NodeTurnData node = this.FindSelectedNode();
			if (node == null)
			{
				return;
			}
			this.firstNodeIdBox.Text = node.NodeId.ToString();
			e.Handled = true;
		}

		/// <summary>
		/// Same as the first pick, but the id goes into endTimeBox.
		/// </summary>
		private void OnPickSecondNodeClick(object sender, MouseButtonEventArgs e)
		{
			NodeTurnData node = this.FindSelectedNode();
			if (node == null)
			{
				return;
			}
			this.endTimeBox.Text = node.NodeId.ToString();
			e.Handled = true;
		}

		/// <summary>
		/// Copies the RuntimeState id into intervalBox.
		/// </summary>
		private void OnThirdSourceClick(object sender, MouseButtonEventArgs e)
		{
			this.intervalBox.Text = RuntimeState.GetCurrentTime().ToString();
		}

		/// <summary>
		/// Copies nameBox's text to the clipboard and reports a failed copy in the status bar.
		/// </summary>
		private void OnNameChanged(object sender, RoutedEventArgs e)
		{
			if (!ClipboardHelper.TrySetClipboardText(this.nameBox.Text))
			{
				this.ShowStatus(StringTable.Lookup(114368394U), 4);
			}
		}

		/// <summary>
		/// Does nothing without a network; otherwise it calls RefreshResults with true.
		/// </summary>
		private void OnRefreshClick2(object sender, RoutedEventArgs e)
		{
			if (this.networkProvider.CurrentNetwork() == null)
			{
				return;
			}
			this.RefreshResults(true);
		}

		/// <summary>
		/// Starts SaveAsync and returns without waiting for it to finish.
		/// </summary>
		private void OnSaveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.SaveAsync();
		}

		/// <summary>
		/// Adds one Info-level issue per corridor conflict, titled with the from and to link ids.
		/// The message uses the shared-link format when GetSharedLinkId has a value; otherwise it
		/// names both corridors with their orientations.
		/// </summary>
		private static void ReportCorridorIssues(VISSIMNetwork network, IEnumerable<FreewayCorridorDefinition> corridors, VISSIMDiagnosticIssues issues)
		{
			foreach (CorridorIssue issue in CorridorIssueFinder.FindIssues(network, corridors))
			{
				long? num = issue.GetSharedLinkId();
				string msg = (num != null) ? string.Format(StringTable.Lookup(114417784U), issue.GetSharedLinkId().Value) : string.Format(StringTable.Lookup(114417702U), new object[]
				{
					MainWindow2.DescribeCorridor(issue.GetFirstCorridor()),
					issue.GetFirstCorridor().DisplayOrientation,
					MainWindow2.DescribeCorridor(issue.GetSecondCorridor()),
					issue.GetSecondCorridor().DisplayOrientation
				});
				DiagnosticReporter.AddIssue(network, string.Format(StringTable.Lookup(114418061U), issue.GetFromLink().ID, issue.GetToLink().ID), msg, StringTable.Lookup(114418146U), default(Point), new ParkingKind?(ParkingKind.Static), new long?(issue.GetFromLink().ID), new long?(issue.GetToLink().ID), null, null, false, issues, IssueSeverity.Info, null);
			}
		}

		/// <summary>
		/// Returns the corridor's name when it is not blank. Otherwise it formats the Id, using 0
		/// for a null corridor.
		/// </summary>
		private static string DescribeCorridor(FreewayCorridorDefinition corridor)
		{
			return string.IsNullOrWhiteSpace((corridor != null) ? corridor.Name : null) ? string.Format(StringTable.Lookup(114418122U), (corridor != null) ? corridor.Id : 0) : corridor.Name;
		}

		/// <summary>
		/// Adds one Info-level issue per path problem. The path is labelled by its name, or by type
		/// and id when the name is blank, and the message combines the corridor, that label, the
		/// detail and the reason.
		/// </summary>
		private static void ReportPathIssues(VISSIMNetwork network, IEnumerable<FreewayCorridorDefinition> corridors, VISSIMDiagnosticIssues issues)
		{
			foreach (PathIssue issue in PathIssueFinder.FindIssues(network, corridors))
			{
				string str = string.IsNullOrWhiteSpace(issue.Path?.Name) ? string.Format(StringTable.Lookup(114417958U), issue.Path?.PathType, issue.Path?.Id ?? 0) : issue.Path.Name;
				DiagnosticReporter.AddIssue(network, string.Format(StringTable.Lookup(114418061U), issue.GetFromLink().ID, issue.GetToLink().ID), string.Format(StringTable.Lookup(114417970U), new object[]
				{
					MainWindow2.DescribeCorridor(issue.GetCorridor()),
					str,
					issue.GetDetail(),
					issue.GetReason()
				}), StringTable.Lookup(114418146U), default(Point), new ParkingKind?(ParkingKind.Static), new long?(issue.GetFromLink().ID), new long?(issue.GetToLink().ID), null, null, false, issues, IssueSeverity.Info, null);
			}
		}

		/// <summary>
		/// Acts only on fixes of the ReviewDesiredSpeedDecisionPlacement kind; other kinds do
		/// nothing. The decision must still exist with the same link, the same lane and a distance
		/// within 0.001; otherwise an information message appears with ownerWindow, or this window,
		/// as owner. On a match the first tab is shown, the view moves to the point at that
		/// distance along the road, and the decision is selected and shown. The network itself is
		/// not changed.
		/// </summary>
		private void ApplyIssueFix(ConflictIssue issue)
		{
			PlacementIssue proposedFix = issue?.ProposedFix;
			VISSIMNetwork vissimnetwork = this.networkProvider.CurrentNetwork();
			if (proposedFix == null || vissimnetwork == null)
			{
				return;
			}
			if (proposedFix.Kind == ReviewCategory.ReviewDesiredSpeedDecisionPlacement)
			{
				DesiredSpeedDecision decision;
				if (!vissimnetwork.DesiredSpeedDecisions.TryGetValue(proposedFix.GetDecisionId(), out decision) || decision.LinkID != proposedFix.LinkID || decision.LaneID != proposedFix.LaneID || Math.Abs(decision.Distance - proposedFix.GetDistance()) > 0.001)
				{
					Window window = this.ownerWindow;
					MessageBox.Show(window ?? this, StringTable.Lookup(114418354U), StringTable.Lookup(114418395U), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
				LinkModel linkConnector = vissimnetwork.GetRoad(decision.LinkID);
				if (linkConnector == null)
				{
					return;
				}
				this.tabControlMain.SelectedIndex = 0;
				this.MoveNodeToPoint(linkConnector.GetPointAtDistance((double)decision.Distance));
				this.SelectionManager.SelectItem(decision);
				this.ShowProperties(decision);
			}
		}
	}
}
