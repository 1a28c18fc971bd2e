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
	}
}
