/*
 * Turns the current settings into the ordered list of map layer entries, each with a visibility
 * key, a fill colour or colour text, and label settings. BuildDisplayItems reads the settings once
 * and hands each layer to a Leaf overload chosen by where its colour comes from: a per-object
 * override looked up by colour key, a colour taken straight from the settings, or a plain text.
 * The overloads end either in the seven-argument Leaf, which resolves custom label colours from
 * the settings' override tables, or in the ColoredObjectLabel constructor.
 */
using System.Collections.Generic;
using System.Windows.Media;
using VHelper;
using Views;
using Properties = VHelper.Properties;

#pragma warning disable IDE0066

internal sealed class DisplayItemBuilder
{
    private readonly Properties.Settings _settings;

    /// <summary>
    /// A null settings object is rejected here so every later read can rely on it.
    /// </summary>
    internal DisplayItemBuilder(Properties.Settings settings)
        => _settings = settings ??
            throw new System.ArgumentNullException(nameof(settings));

    /// <summary>
    /// Setting values are copied into the entries when this runs, so later changes to the settings
    /// only show after another call.
    /// </summary>
    internal IReadOnlyList<ColoredObjectLabel>
        BuildDisplayItems()
    {
        // Link is built directly with a null colour and, as colour text, the mode setting's name
        // followed by its current value. Routing passes a setting name where the colour goes, so
        // it binds to the text overload. VehicleInput, DataCollectionPoint and Detector pass
        // palette colours, which overrides can replace.
        var nodes = new List<ColoredObjectLabel>
        {
            new ColoredObjectLabel(
                GlobalMapLayers.Link,
                _settings.ShowLinkConnectors
                    ? nameof(Properties.Settings.ShowLinkConnectors)
                    : "",
                null,
                nameof(Properties.Settings.LinkColorMode) +
                    _settings.LinkColorMode,
                GetLinkLabelKey(),
                null,
                nameof(
                    Properties.Settings
                        .NetworkLabelColor)),

            Leaf(
                GlobalMapLayers.Routing,
                nameof(Properties.Settings.ShowRouting),
                _settings.ShowRouting,
                nameof(
                    Properties.Settings
                        .ShowRoutingLabels),
                _settings.ShowRoutingLabels,
                VisualStyles.DynamicCostAreaRenderer.LabelColor),

            Leaf(
                GlobalMapLayers.VehicleInput,
                nameof(Properties.Settings.ShowVehicleInputs),
                _settings.ShowVehicleInputs,
                NetworkPalette.Black,
                _settings.ShowVehicleInputLabels,
                VisualStyles.VehicleInputRenderer.LabelColor),

            Leaf(
                GlobalMapLayers.DataCollectionPoint,
                nameof(
                    Properties.Settings
                        .ShowDataCollectionPoints),
                _settings
                    .ShowDataCollectionPoints,
                NetworkPalette.DataCollectionPointColor,
                _settings
                    .ShowDataCollectionPointLabels,
                VisualStyles
                    .DataCollectionPointRenderer
                    .LabelColor),

            Leaf(
                GlobalMapLayers.Detector,
                GlobalMapLayers.Detector,
                _settings.ShowDetector,
                NetworkPalette.DetectorColor,
                _settings.ShowDetectorLabels,
                VisualStyles.DetectorRenderer.LabelColor)
        };

        // Conflict areas pass text and no label values, so they take the text overload and the
        // branch that builds the entry without a label.
        nodes.Add(Leaf(
            GlobalMapLayers.ConflictArea,
            nameof(Properties.Settings.ShowConflictArea),
            _settings.ShowConflictArea,
            nameof(
                Properties.Settings
                    .ShowConflictAreaLabels),
            null,
            null));

        // Obstacle passes a setting name as its colour, which selects the text overload; its
        // colour key is the layer name itself.
        nodes.Add(Leaf(
            GlobalMapLayers.Obstacle,
            GlobalMapLayers.Obstacle,
            _settings.ShowObstacle,
            nameof(
                Properties.Settings
                    .ShowObstacleLabels),
            _settings.ShowObstacleLabels,
            VisualStyles.ObstacleRenderer.LabelColor));

        // Pavement markings get an overridable colour but null label values, so no label part is
        // built.
        nodes.Add(Leaf(
            GlobalMapLayers.PavementMarking,
            nameof(
                Properties.Settings
                    .ShowPavementMarking),
            _settings.ShowPavementMarking,
            NetworkPalette.PavementMarkingColor,
            null,
            null));

        nodes.Add(Leaf(
            GlobalMapLayers.BusStop,
            nameof(Properties.Settings.ShowBusStop),
            _settings.ShowBusStop,
            NetworkPalette.BusStopColor,
            _settings.ShowBusStopLabels,
            VisualStyles.BusStopRenderer.LabelColor));

        nodes.Add(Leaf(
            GlobalMapLayers.ParkingLot,
            nameof(
                Properties.Settings.ShowParkingLot),
            _settings.ShowParkingLot,
            NetworkPalette.ParkingLotColor,
            _settings.ShowParkingLotLabels,
            VisualStyles
                .ParkingLotRenderer
                .LabelColor));

        nodes.Add(Leaf(
            GlobalMapLayers.QueueCounter,
            nameof(
                Properties.Settings
                    .ShowQueueCounter),
            _settings.ShowQueueCounter,
            NetworkPalette.QueueCounterColor,
            _settings.ShowQueueCounterLabels,
            VisualStyles
                .QueueCounterRenderer
                .LabelColor));

        nodes.Add(Leaf(
            GlobalMapLayers
                .DesiredSpeedDecision,
            nameof(
                Properties.Settings
                    .ShowDesiredSpeedDecisions),
            _settings
                .ShowDesiredSpeedDecisions,
            NetworkPalette.DesiredSpeedDecisionColor,
            _settings
                .ShowDesiredSpeedDecisionLabels,
            VisualStyles
                .DesiredSpeedDecisionRenderer
                .LabelColor));

        nodes.Add(Leaf(
            GlobalMapLayers
                .ReducedSpeedArea,
            nameof(
                Properties.Settings
                    .ShowReducedSpeedAreas),
            _settings
                .ShowReducedSpeedAreas,
            NetworkPalette.ReducedSpeedAreaColor,
            _settings
                .ShowReducedSpeedAreaLabels,
            VisualStyles
                .ReducedSpeedAreaRenderer
                .LabelColor));

        // Section and transit paths take their colour straight from the settings through the
        // three-argument overload, with no override lookup and no label.
        nodes.Add(Leaf(
            GlobalMapLayers.Section,
            _settings.ShowSection,
            _settings.SectionColor));

        nodes.Add(Leaf(
            GlobalMapLayers.SignalHead,
            nameof(
                Properties.Settings.ShowSignalHead),
            _settings.ShowSignalHead,
            NetworkPalette.SignalHeadColor,
            _settings.ShowSignalHeadLabels,
            VisualStyles.SignalHeadRenderer.LabelColor));

        // Stop signs, priority rules and vehicle attribute decisions use their own fill colour as
        // the default label colour.
        nodes.Add(Leaf(
            GlobalMapLayers.StopSign,
            nameof(
                Properties.Settings.ShowStopSigns),
            _settings.ShowStopSigns,
            NetworkPalette.StopSignColor,
            _settings.ShowStopSignLabels,
            NetworkPalette.StopSignColor));

        nodes.Add(Leaf(
            GlobalMapLayers.PriorityRule,
            nameof(
                Properties.Settings
                    .ShowPriorityRules),
            _settings.ShowPriorityRules,
            NetworkPalette.BrightRed,
            _settings.ShowPriorityRuleLabels,
            NetworkPalette.BrightRed));

        nodes.Add(Leaf(
            GlobalMapLayers
                .VehicleAttributeDecision,
            nameof(
                Properties.Settings
                    .ShowVehicleAttributeDecisions),
            _settings
                .ShowVehicleAttributeDecisions,
            NetworkPalette.VehicleAttributeDecisionColor,
            _settings
                .ShowVehicleAttributeDecisionLabels,
            NetworkPalette.VehicleAttributeDecisionColor));

        nodes.Add(Leaf(
            GlobalMapLayers.TransitPath,
            _settings.ShowTransitLines,
            _settings.TransitLinePathColor));

        // DTA paths have no visibility flag; the two-argument overload passes the same fixed key
        // in the checked position every time.
        nodes.Add(Leaf(
            GlobalMapLayers.DtaPath,
            _settings.DtaPathColor));

        // Travel time measurements, like Routing, carry a setting name as colour text.
        nodes.Add(Leaf(
            GlobalMapLayers.TravelTime,
            nameof(
                Properties.Settings
                    .ShowTravelTimeMeasurements),
            _settings
                .ShowTravelTimeMeasurements,
            nameof(
                Properties.Settings
                    .ShowTravelTimeMeasurementLabels),
            _settings
                .ShowTravelTimeMeasurementLabels,
            VisualStyles
                .TravelTimeMeasurementRenderer
                .LabelColor));

        // Nodes use the layer name as colour key, so an override stored under that name recolours
        // them.
        nodes.Add(Leaf(
            GlobalMapLayers.Node,
            GlobalMapLayers.Node,
            _settings.ShowNode,
            NetworkPalette.Gray,
            _settings.ShowNodeLabels,
            VisualStyles.NodeRenderer.LabelColor));

        return nodes;
    }

    /// <summary>
    /// Gives one label key for links and connectors together. With both flags on, or only links on,
    /// it is ShowLinkLabel. With only connectors on it is ShowConnectorLabel, and with neither it
    /// is empty.
    /// </summary>
    private string GetLinkLabelKey()
        => _settings.ShowLinkLabel &&
           _settings.ShowConnectorLabel
               ? nameof(
                    Properties.Settings
                        .ShowLinkLabel)
               : _settings.ShowLinkLabel
                   ? nameof(
                        Properties.Settings
                            .ShowLinkLabel)
                   : _settings.ShowConnectorLabel
                       ? nameof(
                            Properties.Settings
                                .ShowConnectorLabel)
                       : "";

    /// <summary>
    /// Looks the fill colour up in NetworkObjectColorOverrides by colour key, falling back to the
    /// given default, and passes its text form along. WPF's Color.ToString gives #AARRGGBB, so
    /// opaque red becomes #FFFF0000.
    /// </summary>
    private ColoredObjectLabel Leaf(
        string name,
        string colorKey,
        bool checkedState,
        Color defaultColor,
        bool? labelChecked,
        Color? labelColor)
    {
        Color color =
            NetworkPalette.GetOverrideColor(
                _settings.NetworkObjectColorOverrides,
                colorKey,
                defaultColor);

        // An off flag passes an empty string in place of the checked key.
        return Leaf(
            name,
            colorKey,
            checkedState
                ? nameof(Properties.Settings.ShowNode)
                : "",
            color,
            color.ToString(),
            labelChecked,
            labelColor);
    }

    /// <summary>
    /// The colour is used as given: no override lookup and no label.
    /// </summary>
    private ColoredObjectLabel Leaf(
        string name,
        bool checkedState,
        Color color)
    {
        return new ColoredObjectLabel(
            name,
            checkedState
                ? nameof(Properties.Settings.ShowNode)
                : "",
            color,
            color.ToString(),
            "",
            null,
            "");
    }

    /// <summary>
    /// The checked position always receives the DtaPathColor key, whatever the settings hold.
    /// </summary>
    private ColoredObjectLabel Leaf(
        string name,
        Color color)
    {
        return new ColoredObjectLabel(
            name,
            nameof(Properties.Settings.DtaPathColor),
            color,
            color.ToString(),
            "",
            null,
            "");
    }

    /// <summary>
    /// A null colour is passed, so only the text describes the fill.
    /// </summary>
    private ColoredObjectLabel Leaf(
        string name,
        string colorKey,
        bool checkedState,
        string colorText,
        bool? labelChecked,
        Color? labelColor)
    {
        return Leaf(
            name,
            colorKey,
            checkedState
                ? nameof(Properties.Settings.ShowNode)
                : "",
            null,
            colorText,
            labelChecked,
            labelColor);
    }

    private ColoredObjectLabel Leaf(
        string name,
        string colorKey,
        string checkedKey,
        Color? color,
        string colorText,
        bool? labelChecked,
        Color? labelColor)
    {
        // If either label value is missing, the entry is built with an empty label key and no
        // label colour, whatever the other value is.
        if (!labelChecked.HasValue ||
            !labelColor.HasValue)
        {
            return new ColoredObjectLabel(
                name,
                checkedKey,
                color,
                colorText,
                "",
                null,
                "");
        }

        // A label colour is kept only for colour keys listed in
        // CustomNetworkObjectLabelColorTypes. For those, the override table is read with the
        // passed label colour as fallback; otherwise both the label colour and its text stay null.
        bool keepsLabelColor =
            NetworkPalette.HasCustomLabelColorType(
                _settings.CustomNetworkObjectLabelColorTypes,
                colorKey);

        Color? configuredLabelColor =
            keepsLabelColor
                ? NetworkPalette.GetLabelColorOverride(
                    _settings.NetworkObjectLabelColorOverrides,
                    colorKey,
                    labelColor.Value)
                : null;

        // The label key is ShowNodeLabels when labels are on and empty otherwise. For example,
        // Detector with labels on and no custom type gets that key with a null label colour.
        return new ColoredObjectLabel(
            name,
            checkedKey,
            color,
            colorText,
            labelChecked.Value
                ? nameof(
                    Properties.Settings
                        .ShowNodeLabels)
                : "",
            configuredLabelColor,
            keepsLabelColor
                ? configuredLabelColor!.Value.ToString()
                : null);
    }
}
