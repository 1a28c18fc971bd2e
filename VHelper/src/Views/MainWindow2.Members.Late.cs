/*
 * Members of the main window that its other parts call: the
 * fields of tool windows whose showing code is lost (only their close handlers and the target-window
 * pick read them), the action table's vehicle-input getter and setter, the import check's two steps
 * (FileContext2.ImportNetwork) and the count total the count panel's target pick reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2
	{
		// Tool windows whose showing code is lost: the window keeps each as a field, its Closed
		// handler (ClearProjectFileView, ClearProjectFileEditor) sets it back to null, and the
		// target-window pick (DialogContext.IsTargetWindow) leaves the legend window out. Nothing
		// that still stands opens them, so they stay null.
		private Window legendWindow;

		private Window projectFileView;

		private Window projectFileEditor;

		// (MainWindow2.cs, the crossing override): the crossing window builds again, so the piece
		// that stood aside behind this stand-in is back, unchanged.
		partial void ShowConflictCrossingWindowAside(VHelper.VISSIMNetwork network, Window owner)
		{
			new ConflictCrossingWindow(this, network, VHelperFile, owner, Icon, new RequestNavigateEventHandler(resultsPanel.OnLinkNavigate)).ShowDialog();
		}

		/// <summary>
		/// A link's reliable count total for the count panel's target pick; 0 until its piece
		/// (MainWindow2.Aside.cs, ReliableLinkCountAside) builds.
		/// </summary>
		private int ReliableLinkCountOf(LinkModel link)
		{
			int count = 0;
			ReliableLinkCountAside(link, ref count);
			return count;
		}

		/// <summary>
		/// The action table's vehicle-input entry (BuildActionTable): after an apply, the browser's
		/// selected vehicle input group is pushed to the map's vehicle-input selection, as the
		/// window's own vehicle-input update does (ApplySelectionToModel: the group number, 0 for
		/// none, into SetSelectedMeasurement).
		/// </summary>
		private sealed partial class DelegateCache
		{
			internal long? GetVehicleInputId(MainWindow2 window)
			{
				return window.NetworkBrowser.GetSelectedGroupNumber();
			}

			internal void ReturnArgument(MainWindow2 window, long id)
			{
				window.NetworkHost.SetSelectedMeasurement(id);
			}
		}

		/// <summary>
		/// The import check the file command runs under a progress dialog (ProcessFileStateMachine):
		/// the first step runs the network's import steps for the snapshot's folder and project file
		/// with the dialog's log, the second applies what they found to the network. These are the
		/// network's ImportNetwork and ApplyImportResult, which nothing else calls and whose
		/// arguments are the snapshot's fields.
		/// </summary>
		private sealed partial class FileContext2
		{
			internal AnalysisState ImportNetwork(Action<string> log)
			{
				// No options: ImportNetwork then takes them from the network's project settings.
				return this.Network.ImportNetwork(this.Folder, this.ProjectFile, log, null, CancellationToken.None);
			}

			internal Task ApplyImportResult(AnalysisState state, Action<string> log)
			{
				this.Network.ApplyImportResult(state);
				return Task.CompletedTask;
			}
		}
	}
}
