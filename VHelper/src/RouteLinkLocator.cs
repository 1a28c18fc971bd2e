/*
 * Finds where on the VISSIM network a route segment should be placed, shortens stored routes, and
 * provides the dialog that edits route options. The locators resolve a link from the segment's
 * start or end tick and clamp a distance into that link's length. When anything is missing they
 * return false with zeroed outputs. The public wrappers differ only in the offset they pass and in
 * whether they measure from the segment end or from its start past the longest matching connector.
 * The dialog fills its controls from a RouteOptions object and builds a new one when the input is
 * collected, rejecting a non-integer type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

internal static partial class RouteLinkLocator
{
    /// <summary>
    /// Places the point 0.5 past the segment's end distance on its end link, clamped into that
    /// link; e.g. end distance 40 on a link of length 100 gives 40.5.
    /// </summary>
    internal static bool TryLocateMidpoint(VHelper.VISSIMNetwork network, SegmentProfile segment, out long linkId, out double position)
    {
        return TryGetLinkPositionAt(network, segment, 0.5d, out linkId, out position);
    }

    /// <summary>
    /// Places the point 1 past the longest connector that matches the segment, on the segment's
    /// start link, and caps it at the segment's start distance.
    /// </summary>
    internal static bool TryLocateConnectorPoint(VHelper.VISSIMNetwork network, SegmentProfile segment, out long linkId, out double position)
    {
        return TryGetConnectorPosition(network, segment, 1d, out linkId, out position);
    }

    /// <summary>
    /// Same lookup with offset 1; e.g. end distance 99.5 on a link of length 100 gives 100.5, which
    /// is clamped to 100.
    /// </summary>
    internal static bool TryLocateLinkEnd(VHelper.VISSIMNetwork network, SegmentProfile segment, out long linkId, out double position)
    {
        return TryGetLinkPositionAt(network, segment, 1d, out linkId, out position);
    }

    internal static bool TryLocateWithLaneMatch(VHelper.VISSIMNetwork network, SegmentProfile segment, long targetLinkId, out long linkId, out double position)
    {
        // A null segment makes isEndLink false, so control goes to TryGetConnectorPosition, which
        // then returns false because the segment is null.
        bool isEndLink = segment != null && targetLinkId == segment.EndTick();
        if (isEndLink)
        {
            return TryGetLinkPositionAt(network, segment, 0.5d, out linkId, out position);
        }

        // Any other target link, including one unrelated to the segment, is measured on the start
        // link past the connector.
        return TryGetConnectorPosition(network, segment, 0.5d, out linkId, out position);
    }

    /// <summary>
    /// Cuts the list in place after the last matching entry and reports whether it did; on a false
    /// return the list is left untouched. Which entries match is decided by the RouteTrimState
    /// predicates, which read the stored link id and segment.
    /// </summary>
    internal static bool TrimRouteAfterLink(SegmentProfile segment, long linkId, List<long> route)
    {
        RouteTrimState state = new RouteTrimState();
        state.linkId = linkId;
        state.segment = segment;
        // Checked after the state is filled; an empty route returns false before any predicate
        // runs.
        if (state.segment == null || route == null || route.Count == 0)
        {
            return false;
        }

        if (state.linkId == state.segment.EndTick())
        {
            int endIndex = route.FindLastIndex(state.IsEndLink);
            if (endIndex >= 0)
            {
                // RemoveRange(endIndex + 1, Count - endIndex - 1) keeps indices 0..endIndex; e.g.
                // route [10, 20, 30, 40] with a match at index 1 becomes [10, 20]. A match at the
                // last index removes nothing but still returns true.
                route.RemoveRange(endIndex + 1, route.Count - endIndex - 1);
                return true;
            }

            // With no end-predicate match, the list is cut after the last entry passing the second
            // predicate and the end link id is appended, so the route still finishes on the
            // segment's end link.
            int fallbackIndex = route.FindLastIndex(state.IsBeforeEndLink);
            if (fallbackIndex < 0)
            {
                return false;
            }

            route.RemoveRange(fallbackIndex + 1, route.Count - fallbackIndex - 1);
            route.Add(state.linkId);
            return true;
        }

        // For any other link id only the third predicate is used, and nothing is appended.
        int index = route.FindLastIndex(state.IsRouteLink);
        if (index < 0)
        {
            return false;
        }

        route.RemoveRange(index + 1, route.Count - index - 1);
        return true;
    }

    /// <summary>
    /// Resolves the link from the segment's EndTick and clamps EndDistance plus offsetM into [0,
    /// link.Length]. Outputs are zeroed before any check, so a false return always leaves linkId 0
    /// and position 0.
    /// </summary>
    internal static bool TryGetLinkPositionAt(VHelper.VISSIMNetwork network, SegmentProfile segment, double offsetM, out long linkId, out double position)
    {
        linkId = 0;
        position = 0d;
        LinkGeometry link;
        if (network?.Links == null || segment == null || !network.Links.TryGetValue(segment.EndTick(), out link) || link == null)
        {
            return false;
        }

        linkId = link.ID;
        // Example: Length 100, EndDistance 99.8 and offset 0.5 give 100.3, which is clamped to
        // 100; a negative sum is raised to 0.
        position = Math.Max(0d, Math.Min(link.Length, segment.EndDistance() + offsetM));
        return true;
    }

    /// <summary>
    /// Unlike TryGetLinkPositionAt, this resolves the link from StartTick and also requires the
    /// connector table to be present.
    /// </summary>
    internal static bool TryGetConnectorPosition(VHelper.VISSIMNetwork network, SegmentProfile segment, double offsetM, out long linkId, out double position)
    {
        LinkLookupState state = new LinkLookupState();
        state.segment = segment;
        linkId = 0;
        position = 0d;
        if (network?.Links == null || network.Connectors == null || state.segment == null || !network.Links.TryGetValue(state.segment.StartTick(), out state.link) || state.link == null)
        {
            return false;
        }

        // Max over double? skips nulls and yields null when no connector passes IsSegmentConnector
        // or when every length is null. The selector delegate is created on first use and kept in
        // a static field for later calls.
        double? longest = network.Connectors.Values
            .Where(state.IsSegmentConnector)
            .Select(ConnectorLengthCache.connectorLengthSelector ?? (ConnectorLengthCache.connectorLengthSelector = ConnectorLengthCache.Instance.GetConnectorLength))
            .Max();
        // Without any connector length, the offset alone becomes the target.
        double target = longest.HasValue ? longest.Value + offsetM : offsetM;
        // The cap is the smaller of link length and segment start distance; e.g. longest 12,
        // offset 1, Length 50 and StartDistance 10 give target 13, limit 10 and position 10. A
        // negative limit ends up as 0 after Math.Max.
        double limit = Math.Min(state.link.Length, state.segment.StartDistance());

        linkId = state.link.ID;
        position = Math.Max(0d, Math.Min(limit, target));
        return true;
    }

    private sealed partial class LinkLookupState
    {
        public SegmentProfile segment;

        public LinkGeometry link;

        /// <summary>
        /// A connector that arrives on the segment's start link, as
        /// VissimCorridorDemandSupport.TryGetLinkPosition picks the connectors ending on a link.
        /// </summary>
        internal bool IsSegmentConnector(SegmentProfile connector) => connector != null && connector.EndTick() == link.ID;
    }

    [Serializable]
    private sealed partial class ConnectorLengthCache
    {
        /// <summary>
        /// Static, so the selector built once is shared by every TryGetConnectorPosition call; it
        /// is assigned without locking, so concurrent first calls may each assign one.
        /// </summary>
        public static Func<SegmentProfile, double?> connectorLengthSelector;

        public static readonly ConnectorLengthCache Instance = new ConnectorLengthCache();

        /// <summary>
        /// Where the connector arrives on its end link, so the longest one is the farthest arrival.
        /// </summary>
        internal double? GetConnectorLength(SegmentProfile connector) => connector.EndDistance();
    }

    private sealed partial class RouteTrimState
    {
        public long linkId;

        public SegmentProfile segment;

        /// <summary>
        /// The route entry that is the segment's end link, the link asked for.
        /// </summary>
        internal bool IsEndLink(long id) => id == linkId;

        /// <summary>
        /// The entry just before the end link in a link and connector sequence: the connector
        /// itself, after which the end link is appended.
        /// </summary>
        internal bool IsBeforeEndLink(long id) => id == segment.ID;

        internal bool IsRouteLink(long id) => id == linkId;
    }
}

/// <summary>
/// Modal form for RouteOptions: the constructor copies each option into a control, and
/// CollectResult copies the controls back into a new RouteOptions rather than writing to the passed
/// object.
/// </summary>
internal sealed class RouteOptionsDialog : ValidatedDialogBase<NetworkEditor.RouteOptions>
{
    private readonly TextBox codeBox;
    private readonly TextBox keywordBox;
    private readonly CheckBox blockLightsBox;
    private readonly CheckBox exportCsvBox;
    private readonly CheckBox hideGuidedBox;
    private readonly CheckBox detectSectionsBox;
    private readonly CheckBox readSectionConfigBox;

    /// <summary>
    /// The validator and the layout numbers are handed unchanged to the base constructor.
    /// </summary>
    internal RouteOptionsDialog(NetworkEditor.RouteOptions options, Func<NetworkEditor.RouteOptions, string> validator) : base(
        "CH6 车辆分类配置",
        560,
        470,
        460,
        420,
        null,
        validator)
    {
        // Checked before any control of this dialog is built, so a null options throws
        // ArgumentNullException with no fields assigned.
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        Grid grid = CreateFormGrid(6, 0, new double[] { 70, 110, 60 });
        // The type code is shown with the current culture, so the parse in CollectResult must
        // accept that formatting; the right margin of 12 separates the box from the keyword label.
        codeBox = new TextBox
        {
            Text = options.id.ToString(System.Globalization.CultureInfo.CurrentCulture),
            Margin = new Thickness(0, 3, 12, 3)
        };
        keywordBox = CreateTextBox(options.name);
        keywordBox.Margin = new Thickness(0, 3, 0, 3);

        // Label, code box, label and keyword box go into grid columns 0 to 3 in that order.
        PlaceInColumn(grid, new TextBlock
        {
            Text = "大货车类型码",
            VerticalAlignment = VerticalAlignment.Center
        }, 0);
        PlaceInColumn(grid, codeBox, 1);
        PlaceInColumn(grid, new TextBlock
        {
            Text = "名称关键字",
            VerticalAlignment = VerticalAlignment.Center
        }, 2);
        PlaceInColumn(grid, keywordBox, 3);

        blockLightsBox = CreateCheckBox("够摸高车辆仍需禁止亮灯", options.option1);
        exportCsvBox = CreateCheckBox("启用 VISSIMGUI 导出 CSV", options.option2);
        hideGuidedBox = CreateCheckBox("自动隐藏已诱导车辆", options.option3);

        StackPanel panel = new StackPanel();
        panel.Children.Add(grid);
        panel.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 6) });
        panel.Children.Add(blockLightsBox);
        panel.Children.Add(exportCsvBox);
        panel.Children.Add(hideGuidedBox);
        panel.Children.Add(CreateDescriptionText("按 VISSIM 节拍轮询导出，锁定安全上限为 2s/20step。", new Thickness(24, 2, 0, 4)));
        panel.Children.Add(new TextBlock
        {
            Text = "车辆编组配置",
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 14, 0, 4)
        });
        detectSectionsBox = CreateCheckBox("从 VISSIM 规划预计路网文件中识别悬挂节，并赋予监督属性٫ % 缩放", options.option4);
        readSectionConfigBox = CreateCheckBox("从悬挂节车配置文件中识别各悬挂节。ULST或MULTI暂时不支持", options.option5);
        panel.Children.Add(detectSectionsBox);
        panel.Children.Add(readSectionConfigBox);

        BuildDialogContent(panel, null, null, 8d);
        AttachFocusOnLoad(GetInitialFocus);
    }

    private static CheckBox CreateCheckBox(string text, bool isChecked)
    {
        return new CheckBox
        {
            Content = text,
            IsChecked = isChecked,
            Margin = new Thickness(0, 4, 0, 4)
        };
    }

    private static void PlaceInColumn(Grid grid, FrameworkElement element, int column)
    {
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }

    protected override NetworkEditor.RouteOptions CollectResult()
    {
        // Returns the failure result before anything is built when the code is not an integer, so
        // no partial RouteOptions is produced.
        if (!TryParseBoxLong(codeBox, out long code))
        {
            return FailWithMessage("大货车类型码必须为整数。");
        }

        // IsChecked is bool?, so comparing it with true turns an indeterminate null state into
        // false. The keyword is trimmed, so leading or trailing spaces are never stored.
        return new NetworkEditor.RouteOptions
        {
            id = code,
            name = keywordBox.Text.Trim(),
            option1 = blockLightsBox.IsChecked == true,
            option2 = exportCsvBox.IsChecked == true,
            option3 = hideGuidedBox.IsChecked == true,
            option4 = detectSectionsBox.IsChecked == true,
            option5 = readSectionConfigBox.IsChecked == true
        };
    }

    /// <summary>
    /// Focus starts in the keyword box, not in the type code box that comes before it.
    /// </summary>
    private IInputElement GetInitialFocus()
    {
        return keywordBox;
    }
}
