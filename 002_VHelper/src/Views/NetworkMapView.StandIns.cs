/*
 * Partial-method stand-ins of the corridor editor's map view: its own members whose bodies are lost
 * and that several members of the view could stand for, with nothing telling which. Until one is
 * written, its call does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        // RefreshViewportOverlays: lost; the viewport and size handlers call it after RedrawOverlay, and
        // several members could stand for it (DrawMeasurement, RelayoutPanels, RefreshOverlay)
        partial void RefreshViewportOverlays();

        // ResetSelection3: lost; the view mode calls it when it starts, stops and pans, and ResetSelection
        // and ResetSelection2 both fit
        partial void ResetSelection3();

        // UpdateHoverState: lost; the view mode's pan calls it with the mouse position (on the overlay
        // layer), and the view's hover updaters (UpdateHoverInfo, UpdateLinkHover, UpdateConflictHover,
        // UpdateHoverCursor) all fit
        partial void UpdateHoverState(Point point);

        // SetSelectedDetectorId: lost; ResetAllTools clears one more selection with it, and the priority
        // rule and conflict area selections are both left uncleared there
        partial void SetSelectedDetectorId(long id);

        // HandleEditModeMouseDown: lost; the right-button canvas press hands it the event in the conflict
        // area mode (IsEditing3), and nothing tells what that press does there
        partial void HandleEditModeMouseDown(MouseButtonEventArgs e);
    }
}
