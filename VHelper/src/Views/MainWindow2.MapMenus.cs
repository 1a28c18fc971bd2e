/*
 * Builds and handles the map's context menu and the toolbar menus for link display, colour and
 * label modes. Each mode change is saved to the user settings before the map is redrawn.
 * OnContextMenuOpening hit-tests the click point and stores contextTarget, contextPoint and the
 * hover IDs; the click handlers read those fields later, so they only hold values from the most
 * recent opening. Editor events and routing callbacks are subscribed here. Several paths check
 * _IsCalcVolumeBusy first and refuse or revert while a volume calculation runs, and the isLinkBusy
 * and isRoutingUpdatePending flags are set through RunGuarded to stop re-entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using MapControl;

namespace Views {
    public sealed partial class MainWindow2 : Window {

        /// <summary>
        /// SubmenuOpened is a routed event, so it also bubbles up from nested submenus. Comparing
        /// OriginalSource with the sender fills the list only when this menu item itself opens;
        /// otherwise opening a child would rebuild the parent's items.
        /// </summary>
        private void OnDisplayModeMenuOpenedColors(object sender, RoutedEventArgs e) {
            if (e.OriginalSource == sender) {
                UiHelpers.PopulateMenuItems((MenuItem)sender, ChoiceLists.LinkColors, VHelper.Properties.Settings.Default.LinkColorMode,
                    GetLocalizedText, ApplyColorMode);
            }
        }
        private void OnLabelModeMenuOpened(object sender, RoutedEventArgs e) {
            if (e.OriginalSource == sender) {
                UiHelpers.PopulateMenuItems((MenuItem)sender, ChoiceLists.LinkLabelModes, VHelper.Properties.Settings.Default.LinkConnectorLabelMode,
                    GetLocalizedMessage, ApplyLabelMode);
            }
        }
        /// <summary>
        /// These variants open the same choice lists as a context menu on a button. The
        /// display-mode list passes null instead of a text function, while the colour and label
        /// lists pass their own localizers.
        /// </summary>
        private void OnDisplayModeMenuOpened(object sender, RoutedEventArgs e) => UiHelpers.ShowContextMenu((FrameworkElement)sender, ChoiceLists.LinkModes, VHelper.Properties.Settings.Default.LinkDisplayMode,
            null, ApplyDisplayMode);
        private void OnColorModeMenuOpened(object sender, RoutedEventArgs e) => UiHelpers.ShowContextMenu((FrameworkElement)sender, ChoiceLists.LinkColors, VHelper.Properties.Settings.Default.LinkColorMode,
            GetLocalizedText, ApplyColorMode);
        private void OnConnectorLabelMenuOpened(object sender, RoutedEventArgs e) => UiHelpers.ShowContextMenu((FrameworkElement)sender, ChoiceLists.LinkLabelModes, VHelper.Properties.Settings.Default.LinkConnectorLabelMode,
            GetLocalizedMessage, ApplyLabelMode);

        /// <summary>
        /// Each keyboard command advances the setting to the value that NextValue returns after the
        /// current one. It then goes through the same Apply method as a menu pick, so saving and
        /// redrawing happen the same way.
        /// </summary>
        private void ApplyDisplayModeCommand(object sender, ExecutedRoutedEventArgs e) => ApplyDisplayMode(UiHelpers.NextValue(ChoiceLists.LinkModes, VHelper.Properties.Settings.Default.LinkDisplayMode, null));
        private void ApplyColorModeCommand(object sender, ExecutedRoutedEventArgs e) => ApplyColorMode(UiHelpers.NextValue(ChoiceLists.LinkColors, VHelper.Properties.Settings.Default.LinkColorMode,
            GetLocalizedText));
        private void ApplyLabelModeCommand(object sender, ExecutedRoutedEventArgs e) => ApplyLabelMode(UiHelpers.NextValue(ChoiceLists.LinkLabelModes, VHelper.Properties.Settings.Default.LinkConnectorLabelMode,
            GetLocalizedMessage));

        /// <summary>
        /// When the picked mode equals the stored one, nothing is saved and the map is not redrawn,
        /// so reopening a menu and choosing the current entry does nothing.
        /// </summary>
        private void ApplyDisplayMode(string a) {
            if (a == VHelper.Properties.Settings.Default.LinkDisplayMode) return;

            VHelper.Properties.Settings.Default.LinkDisplayMode = a;
            VHelper.Properties.Settings.Default.Save();
            RefreshNetworkView();
        }
        private void ApplyColorMode(string a) {
            string b = VHelper.Properties.Settings.Default.LinkColorMode;
            if (a == b) return;

            VHelper.Properties.Settings.Default.LinkColorMode = a;
            VHelper.Properties.Settings.Default.Save();

            // One specific colour mode needs volumes. If it is chosen while a network is loaded,
            // RunCalcVolume runs instead of a plain refresh. With no network, or for any other
            // mode, the view is only redrawn.
            if (a == RuntimeGuard.Lookup(1924535357) && NetworkHost.GetNetwork2() != null) {
                RunCalcVolume(false);
            } else {
                RefreshNetworkView();
            }
        }
        private void ApplyLabelMode(string a) {
            if (a == VHelper.Properties.Settings.Default.LinkConnectorLabelMode)
                return;

            VHelper.Properties.Settings.Default.LinkConnectorLabelMode = a;
            VHelper.Properties.Settings.Default.Save();

            RefreshNetworkView();
        }

        /// <summary>
        /// Turns the mouse position over the map into a geographic location and keeps it in
        /// clickedLocation. The copy-coordinates and open-in-maps handlers read it later and do
        /// nothing while it is still null.
        /// </summary>
        private void OnLocationCaptureClicked(object sender, RoutedEventArgs e) {
            var map = NetworkHost.Map;
            clickedLocation = map.ViewToLocation(Mouse.GetPosition(map));
        }

        private void OnContextMenuOpening(object a, ContextMenuEventArgs b) {
            // While NetworkHost.auib() returns true, marking the event handled stops the context
            // menu from opening at all.
            bool blocked = false;
            ContextMenuBlockedAside(ref blocked);
            if (NetworkHost != null && blocked) {
                b.Handled = true;
                return;
            }

            // c is true only when the map is visible and the right-click started inside it.
            // IsAncestorOf walks up from the original source to check this.
            bool c = NetworkHost?.Map != null && NetworkHost.Map.IsVisible
                && IsAncestorOf(b.OriginalSource as DependencyObject, NetworkHost.Map);
            var d = NetworkHost?.hitTester;

            // The target is reset on every opening, so a hit from an earlier right-click is never
            // reused. It is only hit-tested again when there is a hit tester and a loaded network.
            contextTarget = null;
            if (c && d != null && NetworkHost.GetNetwork2() != null) {
                contextPoint = Mouse.GetPosition(d);
                contextTarget = d.HitTestTag(contextPoint);
            }
            if (contextTarget != null) {
                targetNameItem.Header = DescribeTarget(contextTarget);
            }

            // Visibility of menu items
            foreach (var e in mapContextMenu.Items.OfType<FrameworkElement>()) {
                string tag = e.Tag as string;

                // Items tagged with the first looked-up string show only for clicks on the map.
                // Items tagged with the second show only when something was hit. Untagged items
                // keep their current visibility.
                if (tag == RuntimeGuard.Lookup(1924508779)) {
                    e.Visibility = c ? Visibility.Visible : Visibility.Collapsed;
                } else if (tag == RuntimeGuard.Lookup(1924508765)) {
                    e.Visibility = contextTarget != null ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            bool f = c && d != null && NetworkHost.GetNetwork2() != null;
            // Route items are refreshed before hover items. UpdateRouteMenuVisibility sets
            // contextSeparator on or off, and UpdateHoverMenuItems can then only switch it on.
            // During a volume calculation both get false, which hides their actions.
            UpdateRouteMenuVisibility(f && !_IsCalcVolumeBusy, NetworkHost.IsRoutingEditing());
            UpdateHoverMenuItems(f && !_IsCalcVolumeBusy);
            UpdateLabelMenuItem(f ? contextTarget as LinkModel : null);
        }

        /// <summary>
        /// toggleLabelItem is the per-link label toggle. It appears only when the hit target is a LinkModel
        /// and a project file is open. Its header joins a show or hide prefix, chosen from
        /// IsLabelShown, with the same type word DescribeTargetType uses for SegmentProfile or
        /// LinkGeometry.
        /// </summary>
        private void UpdateLabelMenuItem(LinkModel a) {
            toggleLabelItem.Visibility = a != null && VHelperFile != null ? Visibility.Visible : Visibility.Collapsed;
            if (toggleLabelItem.Visibility != Visibility.Visible)
                return;

            string b = a is SegmentProfile ? RuntimeGuard.Lookup(1924603628) : RuntimeGuard.Lookup(1924540278);
            toggleLabelItem.Header = (IsLabelShown(a.ID) ? RuntimeGuard.Lookup(1924509108) : RuntimeGuard.Lookup(1924508736)) + b + RuntimeGuard.Lookup(1924509112);
        }
        /// <summary>
        /// The default comes from the connector or link label setting, depending on whether the
        /// network treats the ID as a connector. It is combined with the project's per-link hidden
        /// and shown sets.
        /// </summary>
        private bool IsLabelShown(long a) {
            bool b = NetworkHost.GetNetwork2().IsConnector(a)
                ? VHelper.Properties.Settings.Default.ShowConnectorLabel : VHelper.Properties.Settings.Default.ShowLinkLabel;
            return VHelper.VISSIMVisualBuilder.ResolveLabelVisibility(b,
                VHelperFile.ProjectLinksHiddenLabel.Contains(a),
                VHelperFile.ProjectLinksShownLabel.Contains(a));
        }
        private void OnToggleLabelClicked(object sender, RoutedEventArgs e) {
            var link = contextTarget as LinkModel;
            if (link == null || VHelperFile == null || NetworkHost.GetNetwork2() == null) {
                return;
            }

            // c is the default for this kind of link, and d is the state the user is asking for.
            // The ID is removed from both sets first, so a link is never in both. An override is
            // stored only when d differs from the default. Example: default shown and currently
            // shown gives d false, so the ID goes into the hidden set. Toggling back to the
            // default leaves no entry.
            bool c = NetworkHost.GetNetwork2().IsConnector(link.ID)
                ? VHelper.Properties.Settings.Default.ShowConnectorLabel : VHelper.Properties.Settings.Default.ShowLinkLabel;
            bool d = !IsLabelShown(link.ID);
            VHelperFile.ProjectLinksHiddenLabel.Remove(link.ID);
            VHelperFile.ProjectLinksShownLabel.Remove(link.ID);
            if (c && !d) {
                VHelperFile.ProjectLinksHiddenLabel.Add(link.ID);
            } else if (!c && d) {
                VHelperFile.ProjectLinksShownLabel.Add(link.ID);
            }

            RefreshNetworkView();
        }
        private void OnClearLabelsClicked(object sender, EventArgs e) {
            // c counts every per-link override in both sets. With no project file open it is 0,
            // and the method stops at the status message.
            int c = (VHelperFile?.ProjectLinksHiddenLabel.Count ?? 0)
                + (VHelperFile?.ProjectLinksShownLabel.Count ?? 0);
            if (c == 0) {
                ShowStatusMessage(RuntimeGuard.Lookup(1924509103), 4);
                return;
            }

            // The confirmation defaults to No, and anything but Yes leaves the overrides
            // untouched. The count is formatted in, and one of two looked-up words is chosen
            // depending on whether c is 1.
            if (MessageDialogs.ShowMessage(this, string.Format(CultureInfo.CurrentCulture,
                RuntimeGuard.Lookup(1924509143), c, c == 1 ? RuntimeGuard.Lookup(1924509011) : RuntimeGuard.Lookup(1924509047)),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) {
                return;
            }

            VHelperFile.ProjectLinksHiddenLabel.Clear();
            VHelperFile.ProjectLinksShownLabel.Clear();
            RefreshNetworkView();

            ShowStatusMessage(string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924509362), c), 4);
        }

        private void UpdateHoverMenuItems(bool a) {
            // Hover items need a true argument and an active connector. The SignalHead item also
            // requires the hit link to be a LinkGeometry.
            var hoverLink = a && NetworkHost.IsConnectorActive() ? contextTarget as LinkModel : null;
            hoverHeaderItem.Visibility = hoverLink != null ? Visibility.Visible : Visibility.Collapsed;
            hoverInfoItem.Visibility = hoverHeaderItem.Visibility;
            signalHeadItem.Visibility = hoverLink is LinkGeometry
                ? Visibility.Visible : Visibility.Collapsed;

            if (hoverLink != null) {
                hoverHeaderItem.Header = (hoverLink is SegmentProfile ? RuntimeGuard.Lookup(1924509435) : RuntimeGuard.Lookup(1924509326))
                    + hoverLink.ID.ToString(CultureInfo.CurrentCulture);
            }

            // With a false argument, each hover ID becomes 0. The click handlers treat 0 as
            // nothing hovered and return, so stale IDs from an earlier opening cannot be acted on.
            hoverLinkId = a ? NetworkHost.GetInputIdAt(contextPoint) : 0L;
            bool b = a && NetworkHost.IsAnalysisMode();
            hoverLinkIdItem.Visibility = hoverLinkId != 0L ? Visibility.Visible : Visibility.Collapsed;
            hoverLinkIdItem.Header = RuntimeGuard.Lookup(1924509395) + hoverLinkId.ToString(CultureInfo.CurrentCulture);
            selectLinkItem.Visibility = b && hoverLinkId == 0L && NetworkHost.HasLinkAtPoint(contextPoint)
                ? Visibility.Visible : Visibility.Collapsed;

            signalTargetKind = a ? NetworkHost.GetSelectedKind() : default(SignalTargetKind);
            hoverNodeId = a ? NetworkHost.HitTestItemAt(contextPoint) : 0L;
            bool g = signalTargetKind != 0;
            // h is the layer name for the selected kind. When no layer matches, for example with
            // the default kind, the StopSigns layer name is used so the headers always get a name.
            string h = null;
            LinkKindNameAside(ref h);
            // The add item shows when a kind is selected but nothing of it lies under the cursor.
            // The ID and info items show only when hoverNodeId is non-zero, so each pair is
            // mutually exclusive.
            stopSignItem.Visibility = g && hoverNodeId == 0L ? Visibility.Visible : Visibility.Collapsed;
            stopSignItem.Header = RuntimeGuard.Lookup(1924509239) + h + RuntimeGuard.Lookup(1924509240);

            hoverNodeIdItem.Visibility = hoverNodeId != 0L ? Visibility.Visible : Visibility.Collapsed;
            hoverNodeIdItem.Header = h + RuntimeGuard.Lookup(1924540373) + hoverNodeId.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924485628);
            hoverNodeInfoItem.Visibility = hoverNodeIdItem.Visibility;
            hoverNodeInfoItem.Header = RuntimeGuard.Lookup(1924542103) + h + RuntimeGuard.Lookup(1924540373) + hoverNodeId.ToString(CultureInfo.CurrentCulture);

            hoverConnectorId = a ? NetworkHost.GetNodeIdAt(contextPoint) : 0L;
            // The connector group needs a kind and no pending selection. connectorToggleItem is also hidden for
            // the sections kind, while connectorCycleItem shows for any kind.
            bool l = a && NetworkHost.HasKind() && !NetworkHost.HasPendingSelection();
            string kindName = null;
            NodeKindNameAside(ref kindName);
            connectorItem.Visibility = l && hoverConnectorId == 0L ? Visibility.Visible : Visibility.Collapsed;
            connectorItem.Header = RuntimeGuard.Lookup(1924509239) + kindName + RuntimeGuard.Lookup(1924509240);
            connectorToggleItem.Visibility = l && hoverConnectorId != 0L && !NetworkHost.IsSectionsKind() ? Visibility.Visible : Visibility.Collapsed;
            connectorToggleItem.Header = kindName + RuntimeGuard.Lookup(1924540373) + hoverConnectorId.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924485628);
            connectorCycleItem.Visibility = l && hoverConnectorId != 0L ? Visibility.Visible : Visibility.Collapsed;
            connectorCycleItem.Header = RuntimeGuard.Lookup(1924542103) + kindName + RuntimeGuard.Lookup(1924540373) + hoverConnectorId.ToString(CultureInfo.CurrentCulture);

            // This block only ever turns the separator on. The collapsed state comes from
            // UpdateRouteMenuVisibility, which runs first.
            if (hoverLink != null || b || g || l) {
                contextSeparator.Visibility = Visibility.Visible;
            }
        }

        private void OnAddRouteClicked(object sender, RoutedEventArgs e) => NetworkHost.OnMapClicked(contextPoint);
        /// <summary>
        /// Obstacles and other kinds use different setters, and each is followed by the matching
        /// refresh for the same ID.
        /// </summary>
        private void OnConnectorToggleClicked(object sender, RoutedEventArgs e) {
            if (hoverConnectorId == 0L) {
                return;
            }

            if (NetworkHost.IsObstaclesKind()) {
                NetworkHost.SetObstacleId(hoverConnectorId);
                NetworkHost.RefreshObstacle(hoverConnectorId);
            } else {
                NetworkHost.SetNodeId(hoverConnectorId);
                NetworkHost.RefreshNode(hoverConnectorId);
            }
        }
        private void OnConnectorCycleClicked(object sender, RoutedEventArgs e) {
            if (hoverConnectorId == 0L) {
                return;
            }

            // The kind checks are tested in order: sections, then obstacles, then nodes for
            // everything else. Each branch sets the ID on the host before calling its delete
            // method.
            if (NetworkHost.IsSectionsKind()) {
                NetworkHost.SetSectionId(hoverConnectorId);
                NetworkHost.DeleteObstacle();
            } else if (NetworkHost.IsObstaclesKind()) {
                NetworkHost.SetObstacleId(hoverConnectorId);
                NetworkHost.DeleteSection();
            } else {
                NetworkHost.SetNodeId(hoverConnectorId);
                NetworkHost.DeleteNode();
            }
        }
        private void OnEditRoutingClicked(object sender, RoutedEventArgs e) => NetworkHost.ShowLocationInfo(contextPoint);
        private void OnNodeToggleClicked(object sender, RoutedEventArgs e) {
            if (hoverNodeId == 0L) {
                return;
            }

            // signalTargetKind and hoverNodeId were both captured when the menu opened. The active object is
            // set before the selection is requested.
            NetworkHost.SetActiveObject(signalTargetKind, hoverNodeId);
            NetworkHost.RequestSelection(signalTargetKind, hoverNodeId);
        }
        private void OnNodeCycleClicked(object sender, RoutedEventArgs e) {
            if (hoverNodeId == 0L) {
                return;
            }

            NetworkHost.SetActiveObject(signalTargetKind, hoverNodeId);
            NetworkHost.DeleteSelected();
        }
        private void OnLinkActionClicked(object sender, RoutedEventArgs e) => NetworkHost.SelectRoadAt(contextTarget as LinkModel, contextPoint);
        private void OnSignalActionClicked(object sender, RoutedEventArgs e) => NetworkHost.OpenLinkEditor(contextTarget as LinkGeometry, contextPoint);
        /// <summary>
        /// SetItems gets a one-element array holding the hit link's ID. Nothing happens if the target
        /// is not a LinkModel.
        /// </summary>
        private void OnSelectedLinkClicked(object sender, RoutedEventArgs e) {
            if (contextTarget is LinkModel link) {
                NetworkHost.SetItems(new long[] { link.ID });
            }
        }
        private void OnSetStartClicked(object sender, RoutedEventArgs e) => NetworkHost.SelectAt(contextPoint);
        private void OnStopSignClicked(object sender, RoutedEventArgs e) {
            if (hoverLinkId == 0L) {
                return;
            }

            NetworkHost.SetSelectedMeasurement(hoverLinkId);
            NetworkHost.DeleteSelectedInput();
        }

        private void UpdateRouteMenuVisibility(bool a, bool b) {
            // A decision or end marker counts only when its RoutingType is 0. The null-conditional
            // comparison also turns a non-matching target into null. Example: a VehicleInput2 with
            // RoutingType 1 is discarded, so neither routing item appears.
            VehicleInput2 decision = contextTarget as VehicleInput2;
            if (decision?.RoutingType != 0) {
                decision = null;
            }

            VHelper.VISSIMRouteEndMarker endMarker = contextTarget as VHelper.VISSIMRouteEndMarker;
            if (endMarker?.RoutingType != 0) {
                endMarker = null;
            }

            if (!a) {
                decision = null;
                endMarker = null;
            }

            // Add-route needs the menu enabled (a), routing editing (b), no routing object under
            // the cursor, and a link at the point.
            bool showAdd = a && b && decision == null && endMarker == null && NetworkHost.HasLinkAtPoint(contextPoint);

            addRouteItem.Visibility = showAdd ? Visibility.Visible : Visibility.Collapsed;
            removeConnectorItem.Visibility = decision != null ? Visibility.Visible : Visibility.Collapsed;
            routeEndMarkerItem.Visibility = decision != null || endMarker != null ? Visibility.Visible : Visibility.Collapsed;

            // The same item gets one header for a routing decision and another for an end marker.
            routeEndMarkerItem.Header = decision != null ? RuntimeGuard.Lookup(1924509209) : RuntimeGuard.Lookup(1924509228);
            contextSeparator.Visibility = showAdd || decision != null || endMarker != null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        private void OnSetEndClicked(object sender, RoutedEventArgs e) => SetRouteEndAside();
        private void OnRemoveConnectorClicked(object sender, RoutedEventArgs e) {
            // IsCalcBusy shows a status message itself when it refuses, so these handlers just
            // return.
            if (IsCalcBusy())
                return;

            if (!(contextTarget is VehicleInput2 decision))
                return;

            NetworkHost.ShowRoutingDecision(decision.ID);
        }
        private void OnRemoveTargetClicked(object sender, RoutedEventArgs e) {
            if (IsCalcBusy())
                return;

            NetworkHost.ApplyRoutingTarget(contextTarget);
        }

        /// <summary>
        /// Returns true when b is a itself or any ancestor of a. Visual and Visual3D nodes step up
        /// through the visual tree. Other elements, such as text content, use the logical tree,
        /// because VisualTreeHelper.GetParent throws for non-visual objects.
        /// </summary>
        private static bool IsAncestorOf(DependencyObject a, DependencyObject b) {
            while (a != null) {
                if (a == b) {
                    return true;
                }

                a = a is Visual || a is Visual3D ? VisualTreeHelper.GetParent(a) : LogicalTreeHelper.GetParent(a);
            }

            return false;
        }

        private void OnZoomToPointClicked(object sender, RoutedEventArgs e) => NetworkHost.hitTester.HitTest(contextPoint);

        private void OnCopyNameClicked(object sender, RoutedEventArgs e) {
            // Copies the target's ID text from DescribeTargetId. A null or empty result copies
            // nothing and shows no message. Only a failed clipboard write reports an error.
            string text = DescribeTargetId(contextTarget);
            if (!string.IsNullOrEmpty(text) && !ClipboardHelper.TrySetClipboardText(text)) {
                ShowStatusMessage(RuntimeGuard.Lookup(1924403461), 4);
            }
        }
        private void OnCopyCoordinatesClicked(object sender, RoutedEventArgs e) {
            if (clickedLocation == null)
                return;

            var latitude = clickedLocation.Latitude;
            // NormalizeLongitude wraps the longitude into the standard range, since the map can be
            // scrolled past the antimeridian. Invariant culture keeps a dot as the decimal
            // separator in every locale.
            var longitude = Location.NormalizeLongitude(clickedLocation.Longitude);
            string text = latitude.ToString(RuntimeGuard.Lookup(1924509311), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924542309) + longitude.ToString(RuntimeGuard.Lookup(1924509311), CultureInfo.InvariantCulture);
            if (NetworkHost.GetNetwork2() != null) {
                // With a network loaded, the location is also projected through the network
                // frame's knh, and the X and Y are appended after the latitude and longitude.
                AppendNetworkPointAside(latitude, longitude, ref text);
            }

            if (!ClipboardHelper.TrySetClipboardText(text)) {
                ShowStatusMessage(RuntimeGuard.Lookup(1924403461), 4);
            }
        }
        private void OnResetClicked(object sender, RoutedEventArgs e) => NetworkHost.OpenGroupsPopup();

        /// <summary>
        /// End markers and conflict markers have their own formats. Everything else becomes type
        /// word, separator and ID, followed by a second separator and the name when the name is not
        /// blank. Example: a link with ID 12 and an empty name yields the type word, the separator
        /// and "12" only.
        /// </summary>
        internal static string DescribeTarget(object a) {
            if (a is VHelper.VISSIMRouteEndMarker endMarker) {
                return string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924509250), endMarker.RouteDecisionID, endMarker.RouteID);
            }

            if (a is VHelper.VISSIMConflictMarker conflictMarker) {
                return string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924509597), conflictMarker.PriorityRuleID);
            }

            // Get label
            string name = DescribeTargetName(a);
            return DescribeTargetType(a)
                + RuntimeGuard.Lookup(1924540373) + DescribeTargetId(a) + (string.IsNullOrWhiteSpace(name) ? string.Empty : RuntimeGuard.Lookup(1924562068) + name);
        }

        /// <summary>
        /// Returns null for types without a name. DescribeTarget then leaves out the name part.
        /// </summary>
        private static string DescribeTargetName(object a) {
            if (a is LinkModel link) {
                return link.Name;
            } else if (a is VehicleInput2 decision) {
                return decision.Name;
            } else if (a is INumberedItem item) {
                return item.Name;
            }
            return null;
        }

        /// <summary>
        /// The first matching type test wins. An end marker's ID joins its decision ID and route ID
        /// with a looked-up separator. Other IDs use the invariant culture so the copied text does
        /// not depend on locale.
        /// </summary>
        internal static string DescribeTargetId(object a) {
            if (a is VHelper.VISSIMRouteEndMarker endMarker) {
                return endMarker.RouteDecisionID.ToString() + RuntimeGuard.Lookup(1924544803) + endMarker.RouteID.ToString();
            } else if (a is LinkModel link) {
                return link.ID.ToString(CultureInfo.InvariantCulture);
            } else if (a is VehicleInput2 decision) {
                return decision.ID.ToString(CultureInfo.InvariantCulture);
            } else if (a is INumberedItem item) {
                return item.Number.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Tests run in order and the first match wins, so SegmentProfile is checked before
        /// LinkGeometry. A routing decision's type is its RoutingType value followed by a looked-up
        /// suffix.
        /// </summary>
        internal static string DescribeTargetType(object a) {
            if (a is SegmentProfile) {
                return RuntimeGuard.Lookup(1924603628);
            } else if (a is LinkGeometry) {
                return RuntimeGuard.Lookup(1924540278);
            } else if (a is VehicleInput2 decision) {
                return decision.RoutingType + RuntimeGuard.Lookup(1924509670);
            } else if (a is LanePosition) {
                return RuntimeGuard.Lookup(1924509662);
            } else if (a is LaneRecord) {
                return RuntimeGuard.Lookup(1924509490);
            } else if (a is INumberedItem item) {
                // A numbered item whose identity matches a conflict-marker rule takes the rule's
                // name with its first character upper-cased. If nothing matches, the generic
                // looked-up word at the end is returned.
                var rule = ConflictMarkerRules.FindByIdentity(item);
                if (rule != null) {
                    return char.ToUpperInvariant(rule.Name[0]) + rule.Name.Substring(1);
                }
            }
            return RuntimeGuard.Lookup(1924587514);
        }

        private void OnOpenInMapsClicked(object sender, RoutedEventArgs e) {
            if (clickedLocation != null) {
                var latitude = clickedLocation.Latitude.ToString(RuntimeGuard.Lookup(1924537021), CultureInfo.InvariantCulture);
                var longitude = clickedLocation.Longitude.ToString(RuntimeGuard.Lookup(1924537021), CultureInfo.InvariantCulture);
                var url = RuntimeGuard.Lookup(1924509472) + latitude + RuntimeGuard.Lookup(1924509561) + longitude;
                // UseShellExecute lets the shell open the built address with its default handler
                // instead of starting it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        private void SubscribeNetworkEvents() {
            NetworkHost.hitTester.AddValueChanged(new EventHandler<SelectionEventArgs>(ApplyVolumeSelection));
            NetworkHost.hitTester.AddStateChanged(new EventHandler<PayloadEventArgs2>(HandleRouteSelection));
            NetworkHost.AddSelectionChangedHandler(new EventHandler<NotificationArgs>(OnNetworkRefreshed));
            NetworkHost.AddSelectionChangedHandler(new EventHandler<string>(HandleStatusMessage));
            NetworkHost.AddSelectionChangedHandler(new EventHandler<RouteState>(ApplyActionItem));
            NetworkHost.AddViewChanged(new EventHandler(OnClearLabelsClicked));
        }
        private void SubscribeViewEvents() {
            SubscribeRoutingFuncs();
            NetworkHost.AddSelectionChangedHandler(new EventHandler(OnConflictAreaRequested));
            NetworkHost.AddSelectionChanged(new EventHandler(OnPriorityRuleRequested));
            NetworkHost.AddBusLineChanged(new EventHandler(OnBusLineRequested));
            NetworkHost.AddObstaclesChanged(new EventHandler(OnObstacleRequested));
            NetworkHost.AddViewChangedHandler(new EventHandler(OnTravelTimeRequested));
            NetworkHost.AddSectionsChanged(new EventHandler(OnSectionRequested));
            NetworkHost.AddNodesChanged(new EventHandler(OnNodeRequested));
        }
        private void SubscribeRoutingFuncs() {
            RouteEditorControl host = NetworkHost;
            // Each line registers one overload of EditRecord with SetBusLineResolver. The explicit Func type picks
            // which EditRecord overload binds, pairing an editor data type with its network object type.
            SubscribeLostEditorsAside(host);
            host.SetBusLineResolver(new Func<NetworkEditor.TimeIntervalData, VHelper.VISSIMStopSign, NetworkEditor.TimeIntervalData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.SignalHeadSettings, VHelper.VISSIMSignalHead, NetworkEditor.SignalHeadSettings>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.TravelTimeSample, LaneSegment, NetworkEditor.TravelTimeSample>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.PriorityRuleData, VHelper.VISSIMPriorityRule, NetworkEditor.PriorityRuleData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.TravelRouteData, VehicleRoute, NetworkEditor.TravelRouteData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.VehicleAttributeData, VHelper.VISSIMVehicleAttributeDecision, NetworkEditor.VehicleAttributeData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.SignalHeadData, LaneInfo, NetworkEditor.SignalHeadData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.LinkData, LaneRecord, NetworkEditor.LinkData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.ParkingLotData, VHelper.VISSIMParkingLot, NetworkEditor.ParkingLotData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.DetectorData, Detector, NetworkEditor.DetectorData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.RouteOptions, Intersection, NetworkEditor.RouteOptions>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.SignalData, ElevatedObstacle, IList<Point>, NetworkEditor.SignalData>(EditRecord));
            host.SetBusLineResolver(new Func<NetworkEditor.TravelTimeData, VHelper.TravelTimeMeasurement, NetworkEditor.TravelTimeData>(EditRecord));
        }

        /// <summary>
        /// The dialog is built from the current editor and network and owned by this window, so it
        /// stays centred on it and modal to it. A false or null ShowDialog result gives null;
        /// otherwise b pulls the result out of the dialog.
        /// </summary>
        private T ShowDialogResult<TDialog, T>(Func<NetworkEditor, VHelper.VISSIMNetwork, TDialog> a, Func<TDialog, T> b)
            where TDialog : Window where T : class {
            NetworkEditor editor = NetworkHost.GetNetwork();
            TDialog dialog = a(editor, NetworkHost.GetNetwork2());
            dialog.Owner = this;
            if (!dialog.ShowDialog().GetValueOrDefault()) {
                return null;
            }

            return b(dialog);
        }

        /// <summary>
        /// Returns the stored value, or null when the key is missing, so callers can test for null
        /// instead of catching an exception.
        /// </summary>
        private static object TryGetById<T>(Dictionary<long, T> a, long b) where T : class {
            return a.TryGetValue(b, out T value) ? value : null;
        }

        private void SelectTarget(Func<object> a) {
            var closure = new ObjectSetterClosure();
            closure.Owner = this;
            // Skipped while an earlier apply is still running or no network is loaded. A null
            // value from a also skips the apply.
            if (isLinkBusy || NetworkHost.GetNetwork2() == null) {
                return;
            }

            closure.Value = a();
            if (closure.Value == null) {
                return;
            }

            // Apply runs with isLinkBusy set, so a nested call to SelectTarget during it returns
            // early.
            RunGuarded(ref isLinkBusy, closure.Apply);
        }

        /// <summary>
        /// The flag is passed by ref so the caller's field itself changes. It is set to false in
        /// the finally block even if b throws, whatever it was before.
        /// </summary>
        private static void RunGuarded(ref bool a, Action b) {
            a = true;
            try {
                b();
            } finally {
                a = false;
            }
        }

        private void SubscribeSelectionEvents() {
            NetworkBrowser.AddConflictMarkersChanged(new EventHandler<VHelper.VISSIMConflictMarker>(OnConflictMarkerSelected));
            NetworkHost.AddChangedHandler(new EventHandler(OnRefreshRequested));
            NetworkHost.AddSelectionChangedHandler(new EventHandler<object>(OnNetworkObjectSelected));
            NetworkHost.AddSelectionChangedHandler(new EventHandler<long>(OnFeatureSelected));
            NetworkHost.AddSelectionChanged3(new EventHandler(OnVehicleInputsTick));
            NetworkHost.AddModelChanged(new EventHandler(HandleOpenCommand));
            NetworkHost.AddSelectionChanged2(new EventHandler(HandleCommandsChanged));
        }
        private void SubscribeRouteEvents() {
            NetworkHost.AddRouteChanged(new EventHandler(OnNetworkDecisionChanged));
            NetworkBrowser.AddConflictMarkersChanged(new EventHandler<SelectorEventArgs>(OnRouteDecisionRequested));
            NetworkBrowser.AddConflictMarkersChanged(new EventHandler<GroupingEventArgs>(OnGroupingChanged));
            NetworkBrowser.AddConflictMarkersChanged(new EventHandler<LinkIdsEventArgs>(OnLinksSelected));
            // A browser row activated: its object is shown on the map, a corridor OD zone row opens
            // the corridor window on that zone.
            foreach (NetworkBrowserControl browser in new[] { NetworkBrowser, SignalBrowser }) {
                browser.RowActivated += new EventHandler<ItemEventArgs3>(OnRoadItemSelected);
                browser.RowActivated += new EventHandler<ItemEventArgs3>(OnCorridorZoneSelected);
            }
        }

        /// <summary>
        /// Returns an invalid result without running b when no editor exists or a volume
        /// calculation is busy. Success is reported in the status bar with a suffix. Failure shows
        /// a warning owned by a, or by this window when a is null.
        /// </summary>
        internal ValidationResult RunNetworkOperation(Window a, Func<NetworkEditor, ValidationResult> b) {
            NetworkEditor editor = NetworkHost.GetNetwork();
            if (editor == null) {
                return ValidationResult.Invalid(RuntimeGuard.Lookup(1924404506));
            }

            if (IsCalcBusy()) {
                return ValidationResult.Invalid(RuntimeGuard.Lookup(1924509539));
            }

            ValidationResult result = b(editor);
            if (result.IsValid()) {
                ShowStatusMessage(result.GetMessage() + RuntimeGuard.Lookup(1924430770), 6);
            } else {
                MessageDialogs.ShowWarning(a ?? this, result.GetMessage());
            }

            return result;
        }

        /// <summary>
        /// Has a side effect: when it returns true it has already shown the busy message, so
        /// callers only need to return.
        /// </summary>
        private bool IsCalcBusy() {
            if (!_IsCalcVolumeBusy) {
                return false;
            }

            ShowStatusMessage(RuntimeGuard.Lookup(1924543130), 6);
            return true;
        }

        /// <summary>
        /// Many change events in a row queue only one refresh. Background priority runs it after
        /// pending input and rendering work.
        /// </summary>
        private void ScheduleRefresh() {
            if (refreshQueued) {
                return;
            }

            refreshQueued = true;
            Dispatcher.BeginInvoke(new Action(RefreshRouting), DispatcherPriority.Background);
        }

        private void RefreshRouting() {
            var closure = new NetworkObjectClosure();
            closure.Owner = this;
            // The flag is cleared before the refresh works, so changes made during it can queue
            // another pass.
            refreshQueued = false;
            VHelper.VISSIMNetwork network = NetworkHost.GetNetwork2();
            // When no network is loaded or no static routing decision matches the current start
            // ID, only UpdateHighlightedRoutes(true) runs. Otherwise the objects are applied with
            // isRoutingUpdatePending set, so OnNetworkDecisionChanged ignores the events this
            // causes.
            if (network == null || !network.StaticRoutingDecisions.TryGetValue(NetworkHost.GetRouteStartId(), out closure.Entity)) {
                UpdateHighlightedRoutes(true);
                return;
            }

            RunGuarded(ref isRoutingUpdatePending, closure.ApplyNetworkObjects);
            UpdateHighlightedRoutes(true);
        }

        private void OnRouteDecisionRequested(object sender, SelectorEventArgs e) {
            NetworkEditor editor = NetworkHost.GetNetwork();
            if (editor == null) {
                return;
            }

            // While busy, the request is dropped and NetworkBrowser's view is redrawn, so the list does not
            // show an edit that never happened.
            if (IsCalcBusy()) {
                if (NetworkBrowser.GetMode() == NetworkObjectKind.RoutingDecisions) {
                    NetworkBrowser.ShowRoutingDecisions();
                } else {
                    NetworkBrowser.RefreshSelection();
                }
                return;
            }

            // The selection key is taken before the selector changes anything. isRefreshDeferred
            // is true only while the selector runs and is reset even if it throws.
            RouteBundle selectionKey = NetworkBrowser.BuildSelectionKey();
            ValidationResult result;
            isRefreshDeferred = true;
            try {
                result = e.GetSelector()(editor);
            } finally {
                isRefreshDeferred = false;
            }

            // On success NetworkBrowser gets the captured key. On failure the list is redrawn in the same
            // way as the busy case.
            if (result.IsValid()) {
                RestoreSelectionAside(selectionKey);
            } else if (NetworkBrowser.GetMode() == NetworkObjectKind.RoutingDecisions) {
                NetworkBrowser.ShowRoutingDecisions();
            } else {
                NetworkBrowser.RefreshSelection();
            }

            ShowStatusMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage(), 6);
        }

        private void OnNetworkDecisionChanged(object sender, EventArgs e) {
            // lastDecisionId is updated even while an update is pending, so the next call compares
            // against the latest ID.
            long previousId = lastDecisionId;
            lastDecisionId = NetworkHost.GetRouteStartId();
            if (isRoutingUpdatePending) {
                return;
            }

            // This detects a cleared start decision. Example: the previous ID is 7, the current is
            // 0, and NetworkBrowser still selects decision 7, so NetworkBrowser's selection is cleared. The clear runs
            // under the guard so the events it raises return early here.
            bool cleared = NetworkHost.GetRouteStartId() == 0L && previousId != 0L
                && NetworkBrowser.GetSelectedRoutingDecision()?.ID == previousId;
            if (cleared) {
                RunGuarded(ref isRoutingUpdatePending, NetworkBrowser.ClearRouteSelection);
            }

            ScheduleRefresh();
        }
    }
}
