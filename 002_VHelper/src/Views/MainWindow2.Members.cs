// Members of the main window that its parts use and no part declares, written from their callers.
using System.Windows;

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
