/*
 * The browser's state fields whose declarations were lost: the parts set and read them under
 * these names, and nothing else in the class holds the same state.
 */
using System;
using System.Windows;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>
        /// The two int properties the static constructor registers, in the order the properties
        /// that read them are declared (WorkingPeriodStartTime, then CountDataVersion).
        /// </summary>
        public static readonly DependencyProperty WorkingPeriodStartTimeProperty;

        public static readonly DependencyProperty CountDataVersionProperty;

        /// <summary>
        /// The kinds whose details can be expanded: the sections with a panel of their own (a grid
        /// of their own beside the main grid).
        /// </summary>
        private static System.Collections.Generic.IEnumerable<NetworkObjectKind> expandableKinds => System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(Sections, DelegateCache.Instance.HasElement), section => section.Kind);

        /// <summary>A reload of the grids was skipped while updating and is still due.</summary>
        private bool refreshPending;

        /// <summary>Set while the panel is being updated in one go (SetExpanded); reloads wait.</summary>
        private bool updating;

        /// <summary>Whether the volume header of the name column is hidden.</summary>
        private bool hideVolumes;

        /// <summary>Raised while the code itself sets a selection; busy scopes show the indicator only then.</summary>
        private bool selectingFromCode;

        /// <summary>The sum of the shown matrix cells.</summary>
        private double matrixTotal;

        /// <summary>Set while the code itself selects in the matrix list.</summary>
        private bool suppressMatrixSelection;

        private string lastMatrixKey;

        private double lastMatrixValue;

        /// <summary>Whether the details area is shown (its display controls are collapsed then).</summary>
        private Visibility detailsVisibility = Visibility.Collapsed;

        /// <summary>0 while the panel shows its plain list; other modes hide the Delete button.</summary>
        private int displayMode;

        /// <summary>Raised when the expanded state has changed.</summary>
        private EventHandler expandedChanged;

        /// <summary>Raised when the reset switch is toggled.</summary>
        private EventHandler resetToggled;

        /// <summary>Raised when the DTA paths are asked for.</summary>
        private EventHandler dtaPathsRequested;
    }
}
