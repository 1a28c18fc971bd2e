/*
 * Drives a window's corridor and path choice: the start combo box lists the project's freeway
 * corridors, the end combo box the paths of the chosen corridor, the show button is enabled once a
 * path is chosen, and it puts that path's link and connector sequence into the link ID box.
 */
using System.Linq;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    internal sealed class PathSelectionController
    {
        private readonly ComboBox corridorCombo;
        private readonly ComboBox pathCombo;
        private readonly Button showButton;
        private readonly TextBox idTextBox;
        private VHelperFile file;

        internal PathSelectionController(ComboBox corridorCombo, ComboBox pathCombo, Button showButton, TextBox idTextBox)
        {
            this.corridorCombo = corridorCombo;
            this.pathCombo = pathCombo;
            this.showButton = showButton;
            this.idTextBox = idTextBox;
            corridorCombo.DisplayMemberPath = nameof(FreewayCorridorDefinition.Name);
            pathCombo.DisplayMemberPath = nameof(FreewayPathDefinition.Name);
        }

        /// <summary>
        /// Lists the corridors of the given project file, keeping the chosen corridor when it is
        /// still there.
        /// </summary>
        internal void OnCorridorChanged(VHelperFile value)
        {
            file = value;
            object selected = corridorCombo.SelectedItem;
            corridorCombo.ItemsSource = file?.FreewayCorridors?.ToList();
            corridorCombo.SelectedItem = corridorCombo.Items.Contains(selected) ? selected : null;
            OnCorridorChanged();
        }

        // The same under the name LaneSelectionWindow calls.
        internal void Refresh(VHelperFile value)
        {
            OnCorridorChanged(value);
        }

        /// <summary>
        /// Lists the paths of the chosen corridor.
        /// </summary>
        internal void OnCorridorChanged()
        {
            FreewayCorridorDefinition corridor = corridorCombo.SelectedItem as FreewayCorridorDefinition;
            pathCombo.ItemsSource = corridor?.Paths?.ToList();
            OnPathChanged();
        }

        internal void OnPathChanged()
        {
            showButton.IsEnabled = pathCombo.SelectedItem is FreewayPathDefinition;
        }

        internal void ShowLinkConnectorSequence()
        {
            if (pathCombo.SelectedItem is FreewayPathDefinition path)
            {
                idTextBox.Text = path.LinkConnectorSequence;
            }
        }
    }
}
