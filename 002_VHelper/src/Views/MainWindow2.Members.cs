// Members of the main window that its parts use and no part declares, written from their callers.
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2
	{
		/// <summary>The text behind StatusAlertMessage (MainWindow2.7.cs).</summary>
		private string statusAlertMessage;

		/// <summary>
		/// The seconds the last status message was shown for; ShowStatusEntry keeps it so a mouse
		/// leave can restart a shorter fade.
		/// </summary>
		private int statusDuration;

		// The elements the other parts name obfuscated, each by its place in the decompiled field
		// list: the names run in the Connect's field order (afge toggleLabelItem, afgg
		// removeConnectorItem, afgr/afgs the connector items, afic NetworkView, afig NetworkBrowser,
		// afio navigationPane, afip VehicleTypeSelector and afir VolumeSlider all fall on their
		// places), so afhe is the cancel button shown beside the busy bar, afin the navigation bar
		// disabled with the toolbar, afis the volume display check whose Click is OnVolumeModeChanged,
		// afiv the details button (ShowSelectedElementDetails) and afix the route grid.
		private Button afhe => cancelBusyButton;

		private ActiproSoftware.Windows.Controls.Navigation.NavigationBar afin => navigationBar;

		private CheckBox afis => volumeDisplayCheck;

		private Button afiv => detailsButton;

		private DataGrid afix => RouteGrid;

		// Fields the other parts name obfuscated, by their place in the field list of
		// MainWindow.xaml.cs (whose order runs with the names: afdi busyOperation, afds
		// signalTargetKind, afea actionTable, afed the first project text, affr refreshTimer, affs
		// pendingObjectId): afdf, the update check in flight, is isPendingUpdate; afec, held while the
		// volume slider's thumb is dragged, is the bool after lastErrorCount; afft and affu, the helper
		// files last warned about, are the two after pendingObjectId.
		private bool afdf { get => isPendingUpdate; set => isPendingUpdate = value; }

		private bool afec { get => issuesShown; set => issuesShown = value; }

		private VHelperFile afft { get => baseHelperFile; set => baseHelperFile = value; }

		private VHelperFile affu { get => previousHelperFile; set => previousHelperFile = value; }

		/// <summary>
		/// The route set built for the measurements window (MeasurementsWindow.GetResults); the
		/// window's closing clears it only while it still holds that window's set.
		/// </summary>
		private RouteSet affl;

		/// <summary>
		/// The folder the signal controllers' supply paths are relative to: the open file's folder,
		/// or null without a file (SupplyFileService then resolves no relative path), as the coding
		/// check is given its folder (ValidateConflictAreas).
		/// </summary>
		private string GetSupplySourcePath()
		{
			return string.IsNullOrEmpty(CurrentFilePath) ? null : System.IO.Path.GetDirectoryName(CurrentFilePath);
		}

		/// <summary>
		/// Marks the loaded network changed, the way the other parts do after an edit
		/// (changeTracker.ApplyState with no feature), so the title shows the change and the next
		/// save writes it.
		/// </summary>
		private void MarkNetworkChanged()
		{
			changeTracker.ApplyState(null);
		}

		/// <summary>
		/// The lambdas of the action table (BuildActionTable) that reach the window's panels: the
		/// browser's single selected object, and the map editor's id setters for the kinds whose
		/// modes keep one selected id (RouteEditorControl).
		/// </summary>
		private sealed partial class DelegateCache
		{
			/// <summary>
			/// The object the browser has selected alone; null for none or several.
			/// </summary>
			internal object ReturnArgument(MainWindow2 window)
			{
				return window.afig.GetSingleSelectedItem();
			}

			/// <summary>
			/// Travel-time measurements: the travel-time mode's selected measurement.
			/// </summary>
			internal void IsAnySelected(MainWindow2 window, long id)
			{
				window.NetworkHost.SetTravelTimeId(id);
			}

			/// <summary>
			/// Transit lines: the bus-line mode's selected line.
			/// </summary>
			internal void SetTransitLineId(MainWindow2 window, long id)
			{
				window.NetworkHost.SelectBusLine(id);
			}

			/// <summary>
			/// Conflict areas: the conflict mode's selected area.
			/// </summary>
			internal void ToIdentifier(MainWindow2 window, long id)
			{
				window.NetworkHost.SetSelectedId(id);
			}

			internal void SetObstacleId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetObstacleId(id);
			}

			internal void SetSectionId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetSectionId(id);
			}

			internal void SetNodeId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetNodeId(id);
			}
		}
	}
}
