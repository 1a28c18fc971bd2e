/*
 * The program's user settings, kept per user by ApplicationSettingsBase. Each property reads and
 * writes the value stored under its own name; DefaultSettingValue gives the value used until the
 * user changes it. Every setting is user-scoped, so the settings windows copy, reset and save them
 * all (see the constructor for the ones with WPF types).
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace VHelper.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// The colour, window-bounds and window-state settings have WPF types, which carry only
        /// DefaultSettingValue so that ApplicationSettingsBase does not read their types itself.
        /// They are added here as user-scoped settings wherever those types load; on a machine
        /// without WPF they are left out and every other setting still works.
        /// </summary>
        public Settings()
        {
            SettingsProvider provider = Properties[nameof(Title)].Provider;
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                DefaultSettingValueAttribute defaultValue = (DefaultSettingValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultSettingValueAttribute), false);
                if (defaultValue == null || property.IsDefined(typeof(SettingAttribute), false))
                {
                    continue;
                }
                Type type;
                try
                {
                    type = property.PropertyType;
                }
                catch (FileNotFoundException)
                {
                    continue;
                }
                SettingsProperty setting = new SettingsProperty(property.Name, type, provider, false, defaultValue.Value,
                    SettingsSerializeAs.String, new SettingsAttributeDictionary(), false, false);
                setting.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
                Properties.Add(setting);
            }
        }

        /// <summary>
        /// The default colour of the named colour setting, as its DefaultSettingValue gives it.
        /// </summary>
        public Color GetDefaultColor(string name)
        {
            return (Color)ColorConverter.ConvertFromString((string)Properties[name].DefaultValue);
        }

        [UserScopedSetting]
        [DefaultSettingValue("-0.762")]
        public double accDecelOwnRangeMax
        {
            get => (double)this["accDecelOwnRangeMax"];
            set => this["accDecelOwnRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-3.6576")]
        public double accDecelOwnRangeMin
        {
            get => (double)this["accDecelOwnRangeMin"];
            set => this["accDecelOwnRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-0.4572")]
        public double accDecelTrailRangeMax
        {
            get => (double)this["accDecelTrailRangeMax"];
            set => this["accDecelTrailRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-3.6576")]
        public double accDecelTrailRangeMin
        {
            get => (double)this["accDecelTrailRangeMin"];
            set => this["accDecelTrailRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowCustomLinkConnectorColors
        {
            get => (bool)this["AllowCustomLinkConnectorColors"];
            set => this["AllowCustomLinkConnectorColors"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double BaseDrawingLineWidth
        {
            get => (double)this["BaseDrawingLineWidth"];
            set => this["BaseDrawingLineWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BingMapsKey
        {
            get => (string)this["BingMapsKey"];
            set => this["BingMapsKey"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double BuildDCPDistInterval
        {
            get => (double)this["BuildDCPDistInterval"];
            set => this["BuildDCPDistInterval"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double BuildDCPStartDistance
        {
            get => (double)this["BuildDCPStartDistance"];
            set => this["BuildDCPStartDistance"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public long BuildDCPStartID
        {
            get => (long)this["BuildDCPStartID"];
            set => this["BuildDCPStartID"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BuildPathAllowInternalConnectors
        {
            get => (bool)this["BuildPathAllowInternalConnectors"];
            set => this["BuildPathAllowInternalConnectors"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public long BuildTTStartID
        {
            get => (long)this["BuildTTStartID"];
            set => this["BuildTTStartID"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color BusStopLabelColor
        {
            get => (Color)this["BusStopLabelColor"];
            set => this["BusStopLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double CalcDemandVolConvergence
        {
            get => (double)this["CalcDemandVolConvergence"];
            set => this["CalcDemandVolConvergence"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CalculateParkingDemand
        {
            get => (bool)this["CalculateParkingDemand"];
            set => this["CalculateParkingDemand"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CalcVolumeBySegment
        {
            get => (bool)this["CalcVolumeBySegment"];
            set => this["CalcVolumeBySegment"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public double CC0RangeMax
        {
            get => (double)this["CC0RangeMax"];
            set => this["CC0RangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1.3716")]
        public double CC0RangeMin
        {
            get => (double)this["CC0RangeMin"];
            set => this["CC0RangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1.5")]
        public double CC1RangeMax
        {
            get => (double)this["CC1RangeMax"];
            set => this["CC1RangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double CC1RangeMin
        {
            get => (double)this["CC1RangeMin"];
            set => this["CC1RangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public double CC2RangeMax
        {
            get => (double)this["CC2RangeMax"];
            set => this["CC2RangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double CC2RangeMin
        {
            get => (double)this["CC2RangeMin"];
            set => this["CC2RangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public double CheckRSAAngle
        {
            get => (double)this["CheckRSAAngle"];
            set => this["CheckRSAAngle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public double CheckRSALinkLength
        {
            get => (double)this["CheckRSALinkLength"];
            set => this["CheckRSALinkLength"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CheckUpdateStartUp
        {
            get => (bool)this["CheckUpdateStartUp"];
            set => this["CheckUpdateStartUp"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Default")]
        public string ConflictColorType
        {
            get => (string)this["ConflictColorType"];
            set => this["ConflictColorType"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color ConflictCrossingColor
        {
            get => (Color)this["ConflictCrossingColor"];
            set => this["ConflictCrossingColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("square")]
        public string ConflictCrossingShape
        {
            get => (string)this["ConflictCrossingShape"];
            set => this["ConflictCrossingShape"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ConflictCrossingShapeSize
        {
            get => (int)this["ConflictCrossingShapeSize"];
            set => this["ConflictCrossingShapeSize"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color ConflictLaneChangeColor
        {
            get => (Color)this["ConflictLaneChangeColor"];
            set => this["ConflictLaneChangeColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("square")]
        public string ConflictLaneChangeShape
        {
            get => (string)this["ConflictLaneChangeShape"];
            set => this["ConflictLaneChangeShape"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ConflictLaneChangeShapeSize
        {
            get => (int)this["ConflictLaneChangeShapeSize"];
            set => this["ConflictLaneChangeShapeSize"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color ConflictRearEndColor
        {
            get => (Color)this["ConflictRearEndColor"];
            set => this["ConflictRearEndColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("square")]
        public string ConflictRearEndShape
        {
            get => (string)this["ConflictRearEndShape"];
            set => this["ConflictRearEndShape"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ConflictRearEndShapeSize
        {
            get => (int)this["ConflictRearEndShapeSize"];
            set => this["ConflictRearEndShapeSize"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color ConflictTTC0Color
        {
            get => (Color)this["ConflictTTC0Color"];
            set => this["ConflictTTC0Color"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color ConflictTTC1Color
        {
            get => (Color)this["ConflictTTC1Color"];
            set => this["ConflictTTC1Color"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color ConflictTTC2Color
        {
            get => (Color)this["ConflictTTC2Color"];
            set => this["ConflictTTC2Color"] = value;
        }

        [DefaultSettingValue("#FF008000")]
        public Color ConflictTTC3Color
        {
            get => (Color)this["ConflictTTC3Color"];
            set => this["ConflictTTC3Color"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color ConnectorLabelColor
        {
            get => (Color)this["ConnectorLabelColor"];
            set => this["ConnectorLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ConnectorLabelFontSize
        {
            get => (int)this["ConnectorLabelFontSize"];
            set => this["ConnectorLabelFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ConsiderLaneClosures
        {
            get => (bool)this["ConsiderLaneClosures"];
            set => this["ConsiderLaneClosures"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ConsiderPartialRoute
        {
            get => (bool)this["ConsiderPartialRoute"];
            set => this["ConsiderPartialRoute"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-2.4384")]
        public double coopDecelRangeMax
        {
            get => (double)this["coopDecelRangeMax"];
            set => this["coopDecelRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-6.096")]
        public double coopDecelRangeMin
        {
            get => (double)this["coopDecelRangeMin"];
            set => this["coopDecelRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CorridorDemandFlowBands
        {
            get => (bool)this["CorridorDemandFlowBands"];
            set => this["CorridorDemandFlowBands"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CorridorFlowDiagramStyle
        {
            get => (string)this["CorridorFlowDiagramStyle"];
            set => this["CorridorFlowDiagramStyle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomNetworkObjectLabelColorTypes
        {
            get => (string)this["CustomNetworkObjectLabelColorTypes"];
            set => this["CustomNetworkObjectLabelColorTypes"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DataCollectionResultLabelMode
        {
            get => (string)this["DataCollectionResultLabelMode"];
            set => this["DataCollectionResultLabelMode"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color DCPLabelColor
        {
            get => (Color)this["DCPLabelColor"];
            set => this["DCPLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("250")]
        public double decelRedDistOwnRangeMax
        {
            get => (double)this["decelRedDistOwnRangeMax"];
            set => this["decelRedDistOwnRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double decelRedDistOwnRangeMin
        {
            get => (double)this["decelRedDistOwnRangeMin"];
            set => this["decelRedDistOwnRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("250")]
        public double decelRedDistTrailRangeMax
        {
            get => (double)this["decelRedDistTrailRangeMax"];
            set => this["decelRedDistTrailRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double decelRedDistTrailRangeMin
        {
            get => (double)this["decelRedDistTrailRangeMin"];
            set => this["decelRedDistTrailRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultGradient
        {
            get => (string)this["DefaultGradient"];
            set => this["DefaultGradient"] = value;
        }

        [DefaultSettingValue("#FF00B050")]
        public Color DemandCapacityRatioColor1
        {
            get => (Color)this["DemandCapacityRatioColor1"];
            set => this["DemandCapacityRatioColor1"] = value;
        }

        [DefaultSettingValue("#FF92D050")]
        public Color DemandCapacityRatioColor2
        {
            get => (Color)this["DemandCapacityRatioColor2"];
            set => this["DemandCapacityRatioColor2"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color DemandCapacityRatioColor3
        {
            get => (Color)this["DemandCapacityRatioColor3"];
            set => this["DemandCapacityRatioColor3"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color DemandCapacityRatioColor4
        {
            get => (Color)this["DemandCapacityRatioColor4"];
            set => this["DemandCapacityRatioColor4"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color DemandCapacityRatioColor5
        {
            get => (Color)this["DemandCapacityRatioColor5"];
            set => this["DemandCapacityRatioColor5"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.6")]
        public double DemandCapacityRatioThreshold1
        {
            get => (double)this["DemandCapacityRatioThreshold1"];
            set => this["DemandCapacityRatioThreshold1"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double DemandCapacityRatioThreshold2
        {
            get => (double)this["DemandCapacityRatioThreshold2"];
            set => this["DemandCapacityRatioThreshold2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.9")]
        public double DemandCapacityRatioThreshold3
        {
            get => (double)this["DemandCapacityRatioThreshold3"];
            set => this["DemandCapacityRatioThreshold3"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double DemandCapacityRatioThreshold4
        {
            get => (double)this["DemandCapacityRatioThreshold4"];
            set => this["DemandCapacityRatioThreshold4"] = value;
        }

        [DefaultSettingValue("#FF00B050")]
        public Color DensityRangeColor1
        {
            get => (Color)this["DensityRangeColor1"];
            set => this["DensityRangeColor1"] = value;
        }

        [DefaultSettingValue("#FF92D050")]
        public Color DensityRangeColor2
        {
            get => (Color)this["DensityRangeColor2"];
            set => this["DensityRangeColor2"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color DensityRangeColor3
        {
            get => (Color)this["DensityRangeColor3"];
            set => this["DensityRangeColor3"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color DensityRangeColor4
        {
            get => (Color)this["DensityRangeColor4"];
            set => this["DensityRangeColor4"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color DensityRangeColor5
        {
            get => (Color)this["DensityRangeColor5"];
            set => this["DensityRangeColor5"] = value;
        }

        [DefaultSettingValue("#FF800000")]
        public Color DensityRangeColor6
        {
            get => (Color)this["DensityRangeColor6"];
            set => this["DensityRangeColor6"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("11")]
        public double DensityThreshold1
        {
            get => (double)this["DensityThreshold1"];
            set => this["DensityThreshold1"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("18")]
        public double DensityThreshold2
        {
            get => (double)this["DensityThreshold2"];
            set => this["DensityThreshold2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("26")]
        public double DensityThreshold3
        {
            get => (double)this["DensityThreshold3"];
            set => this["DensityThreshold3"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("35")]
        public double DensityThreshold4
        {
            get => (double)this["DensityThreshold4"];
            set => this["DensityThreshold4"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("45")]
        public double DensityThreshold5
        {
            get => (double)this["DensityThreshold5"];
            set => this["DensityThreshold5"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color DetectorLabelColor
        {
            get => (Color)this["DetectorLabelColor"];
            set => this["DetectorLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DiscardUndecidedVolumes
        {
            get => (bool)this["DiscardUndecidedVolumes"];
            set => this["DiscardUndecidedVolumes"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DrawNodeQueueZonesByMovement
        {
            get => (bool)this["DrawNodeQueueZonesByMovement"];
            set => this["DrawNodeQueueZonesByMovement"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DrivingBehaviorDetailView
        {
            get => (bool)this["DrivingBehaviorDetailView"];
            set => this["DrivingBehaviorDetailView"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DrivingBehaviorLaneChangeView
        {
            get => (bool)this["DrivingBehaviorLaneChangeView"];
            set => this["DrivingBehaviorLaneChangeView"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color DSDLabelColor
        {
            get => (Color)this["DSDLabelColor"];
            set => this["DSDLabelColor"] = value;
        }

        [DefaultSettingValue("#FF800080")]
        public Color DtaPathColor
        {
            get => (Color)this["DtaPathColor"];
            set => this["DtaPathColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FireBaseServer
        {
            get => (bool)this["FireBaseServer"];
            set => this["FireBaseServer"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int GaugeFontSize
        {
            get => (int)this["GaugeFontSize"];
            set => this["GaugeFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GaugeHalfCircle
        {
            get => (bool)this["GaugeHalfCircle"];
            set => this["GaugeHalfCircle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public int GaugeMajorTicks
        {
            get => (int)this["GaugeMajorTicks"];
            set => this["GaugeMajorTicks"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int GaugeMaxValue
        {
            get => (int)this["GaugeMaxValue"];
            set => this["GaugeMaxValue"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int GaugeMinorTicks
        {
            get => (int)this["GaugeMinorTicks"];
            set => this["GaugeMinorTicks"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GaugeMinValue
        {
            get => (int)this["GaugeMinValue"];
            set => this["GaugeMinValue"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int GaugeSize
        {
            get => (int)this["GaugeSize"];
            set => this["GaugeSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GeoapifyMapsKey
        {
            get => (string)this["GeoapifyMapsKey"];
            set => this["GeoapifyMapsKey"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8765/req/search")]
        public string GeoSearchUrl
        {
            get => (string)this["GeoSearchUrl"];
            set => this["GeoSearchUrl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HideLabelsOnShortLinks
        {
            get => (bool)this["HideLabelsOnShortLinks"];
            set => this["HideLabelsOnShortLinks"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HideZeroValueLabels
        {
            get => (bool)this["HideZeroValueLabels"];
            set => this["HideZeroValueLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HighlightDTAPath
        {
            get => (bool)this["HighlightDTAPath"];
            set => this["HighlightDTAPath"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HighlightNonDefaultLC
        {
            get => (bool)this["HighlightNonDefaultLC"];
            set => this["HighlightNonDefaultLC"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HighlightRoute
        {
            get => (bool)this["HighlightRoute"];
            set => this["HighlightRoute"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HighlightTTRoute
        {
            get => (bool)this["HighlightTTRoute"];
            set => this["HighlightTTRoute"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IgnoreTTMBegintoEnd
        {
            get => (bool)this["IgnoreTTMBegintoEnd"];
            set => this["IgnoreTTMBegintoEnd"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color InputLabelColor
        {
            get => (Color)this["InputLabelColor"];
            set => this["InputLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.0")]
        public string LabelTTPrecision
        {
            get => (string)this["LabelTTPrecision"];
            set => this["LabelTTPrecision"] = value;
        }

        [DefaultSettingValue("#FFFFFFFF")]
        public Color LaneMarkingColor
        {
            get => (Color)this["LaneMarkingColor"];
            set => this["LaneMarkingColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("9")]
        public double LaneMarkingGapLength
        {
            get => (double)this["LaneMarkingGapLength"];
            set => this["LaneMarkingGapLength"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public double LaneMarkingLineLength
        {
            get => (double)this["LaneMarkingLineLength"];
            set => this["LaneMarkingLineLength"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.15")]
        public double LaneMarkingWidth
        {
            get => (double)this["LaneMarkingWidth"];
            set => this["LaneMarkingWidth"] = value;
        }

        [DefaultSettingValue("#FF00B050")]
        public Color LevelOfServiceAColor
        {
            get => (Color)this["LevelOfServiceAColor"];
            set => this["LevelOfServiceAColor"] = value;
        }

        [DefaultSettingValue("#FF92D050")]
        public Color LevelOfServiceBColor
        {
            get => (Color)this["LevelOfServiceBColor"];
            set => this["LevelOfServiceBColor"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color LevelOfServiceCColor
        {
            get => (Color)this["LevelOfServiceCColor"];
            set => this["LevelOfServiceCColor"] = value;
        }

        [DefaultSettingValue("#FFFFC000")]
        public Color LevelOfServiceDColor
        {
            get => (Color)this["LevelOfServiceDColor"];
            set => this["LevelOfServiceDColor"] = value;
        }

        [DefaultSettingValue("#FFFF6600")]
        public Color LevelOfServiceEColor
        {
            get => (Color)this["LevelOfServiceEColor"];
            set => this["LevelOfServiceEColor"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color LevelOfServiceFColor
        {
            get => (Color)this["LevelOfServiceFColor"];
            set => this["LevelOfServiceFColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8765/")]
        public string LicenseServerUrl
        {
            get => (string)this["LicenseServerUrl"];
            set => this["LicenseServerUrl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Class")]
        public string LinkColorMode
        {
            get => (string)this["LinkColorMode"];
            set => this["LinkColorMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Off")]
        public string LinkConnectorLabelMode
        {
            get => (string)this["LinkConnectorLabelMode"];
            set => this["LinkConnectorLabelMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LinkDefault_MesoSpeedModel
        {
            get => (string)this["LinkDefault_MesoSpeedModel"];
            set => this["LinkDefault_MesoSpeedModel"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public string LinkDisplayMode
        {
            get => (string)this["LinkDisplayMode"];
            set => this["LinkDisplayMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LinkK
        {
            get => (string)this["LinkK"];
            set => this["LinkK"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color LinkLabelColor
        {
            get => (Color)this["LinkLabelColor"];
            set => this["LinkLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int LinkLabelFontSize
        {
            get => (int)this["LinkLabelFontSize"];
            set => this["LinkLabelFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LinkU
        {
            get => (string)this["LinkU"];
            set => this["LinkU"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Logging
        {
            get => (bool)this["Logging"];
            set => this["Logging"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LU
        {
            get => (string)this["LU"];
            set => this["LU"] = value;
        }

        [DefaultSettingValue("0,0,1200,800")]
        public Rect MainRestoreBounds
        {
            get => (Rect)this["MainRestoreBounds"];
            set => this["MainRestoreBounds"] = value;
        }

        [DefaultSettingValue("Normal")]
        public WindowState MainWindowState
        {
            get => (WindowState)this["MainWindowState"];
            set => this["MainWindowState"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8765/tiles/{z}/{x}/{y}.png?apiKey=")]
        public string MapTileUrl
        {
            get => (string)this["MapTileUrl"];
            set => this["MapTileUrl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Volume")]
        public string MapTurnEvaluationMetric
        {
            get => (string)this["MapTurnEvaluationMetric"];
            set => this["MapTurnEvaluationMetric"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MapTurnSource
        {
            get => (string)this["MapTurnSource"];
            set => this["MapTurnSource"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-3.6576")]
        public double maxDecelOwnRangeMax
        {
            get => (double)this["maxDecelOwnRangeMax"];
            set => this["maxDecelOwnRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-4.572")]
        public double maxDecelOwnRangeMin
        {
            get => (double)this["maxDecelOwnRangeMin"];
            set => this["maxDecelOwnRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-2.4384")]
        public double maxDecelTrailRangeMax
        {
            get => (double)this["maxDecelTrailRangeMax"];
            set => this["maxDecelTrailRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-3.6576")]
        public double maxDecelTrailRangeMin
        {
            get => (double)this["maxDecelTrailRangeMin"];
            set => this["maxDecelTrailRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.6096")]
        public double minHdwyRangeMax
        {
            get => (double)this["minHdwyRangeMax"];
            set => this["minHdwyRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.4572")]
        public double minHdwyRangeMin
        {
            get => (double)this["minHdwyRangeMin"];
            set => this["minHdwyRangeMin"] = value;
        }

        [DefaultSettingValue("#FFFFFFFF")]
        public Color NetworkBackgroundColor
        {
            get => (Color)this["NetworkBackgroundColor"];
            set => this["NetworkBackgroundColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Network")]
        public string NetworkFileName
        {
            get => (string)this["NetworkFileName"];
            set => this["NetworkFileName"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color NetworkLabelColor
        {
            get => (Color)this["NetworkLabelColor"];
            set => this["NetworkLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NetworkObjectColorOverrides
        {
            get => (string)this["NetworkObjectColorOverrides"];
            set => this["NetworkObjectColorOverrides"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NetworkObjectLabelColorOverrides
        {
            get => (string)this["NetworkObjectLabelColorOverrides"];
            set => this["NetworkObjectLabelColorOverrides"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int NetworkObjectLabelFontSize
        {
            get => (int)this["NetworkObjectLabelFontSize"];
            set => this["NetworkObjectLabelFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("40")]
        public int NodeDiagramIDSquareSize
        {
            get => (int)this["NodeDiagramIDSquareSize"];
            set => this["NodeDiagramIDSquareSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Volume")]
        public string NodeDiagramLabel
        {
            get => (string)this["NodeDiagramLabel"];
            set => this["NodeDiagramLabel"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int NodeDiagramNodesPerRow
        {
            get => (int)this["NodeDiagramNodesPerRow"];
            set => this["NodeDiagramNodesPerRow"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public int NodeDiagramSquareSize
        {
            get => (int)this["NodeDiagramSquareSize"];
            set => this["NodeDiagramSquareSize"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color NodeLabelColor
        {
            get => (Color)this["NodeLabelColor"];
            set => this["NodeLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int NodeLabelFontSize
        {
            get => (int)this["NodeLabelFontSize"];
            set => this["NodeLabelFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string NodeLabelPrecision
        {
            get => (string)this["NodeLabelPrecision"];
            set => this["NodeLabelPrecision"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool NodeOrthogonalize
        {
            get => (bool)this["NodeOrthogonalize"];
            set => this["NodeOrthogonalize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ODMECountDifferenceThresholdPercent
        {
            get => (int)this["ODMECountDifferenceThresholdPercent"];
            set => this["ODMECountDifferenceThresholdPercent"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8765/api/interpreter")]
        public string OverpassUrl
        {
            get => (string)this["OverpassUrl"];
            set => this["OverpassUrl"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color ParkingLotLabelColor
        {
            get => (Color)this["ParkingLotLabelColor"];
            set => this["ParkingLotLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PlaceLinkConnectorLabelsInside
        {
            get => (bool)this["PlaceLinkConnectorLabelsInside"];
            set => this["PlaceLinkConnectorLabelsInside"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PlotVehicleRecordDown
        {
            get => (bool)this["PlotVehicleRecordDown"];
            set => this["PlotVehicleRecordDown"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PlotVehicleRecordTraversedBegin2End
        {
            get => (bool)this["PlotVehicleRecordTraversedBegin2End"];
            set => this["PlotVehicleRecordTraversedBegin2End"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color QueueCounterLabelColor
        {
            get => (Color)this["QueueCounterLabelColor"];
            set => this["QueueCounterLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string QueueLengthStatistic
        {
            get => (string)this["QueueLengthStatistic"];
            set => this["QueueLengthStatistic"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RefreshEvaluationAfterLoad
        {
            get => (bool)this["RefreshEvaluationAfterLoad"];
            set => this["RefreshEvaluationAfterLoad"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color RoutingLabelColor
        {
            get => (Color)this["RoutingLabelColor"];
            set => this["RoutingLabelColor"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color RSALabelColor
        {
            get => (Color)this["RSALabelColor"];
            set => this["RSALabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double safDistFactLnChgRangeMax
        {
            get => (double)this["safDistFactLnChgRangeMax"];
            set => this["safDistFactLnChgRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.1")]
        public double safDistFactLnChgRangeMin
        {
            get => (double)this["safDistFactLnChgRangeMin"];
            set => this["safDistFactLnChgRangeMin"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color SectionColor
        {
            get => (Color)this["SectionColor"];
            set => this["SectionColor"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color SelectedCorridorPathColor
        {
            get => (Color)this["SelectedCorridorPathColor"];
            set => this["SelectedCorridorPathColor"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color ShortestPathColor
        {
            get => (Color)this["ShortestPathColor"];
            set => this["ShortestPathColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowBehaviorChanges
        {
            get => (bool)this["ShowBehaviorChanges"];
            set => this["ShowBehaviorChanges"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowBusStop
        {
            get => (bool)this["ShowBusStop"];
            set => this["ShowBusStop"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowBusStopLabels
        {
            get => (bool)this["ShowBusStopLabels"];
            set => this["ShowBusStopLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowConflictArea
        {
            get => (bool)this["ShowConflictArea"];
            set => this["ShowConflictArea"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowConflictAreaLabels
        {
            get => (bool)this["ShowConflictAreaLabels"];
            set => this["ShowConflictAreaLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowConnectorDirectionArrows
        {
            get => (bool)this["ShowConnectorDirectionArrows"];
            set => this["ShowConnectorDirectionArrows"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowConnectorLabel
        {
            get => (bool)this["ShowConnectorLabel"];
            set => this["ShowConnectorLabel"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowCorridorODZonesInMap
        {
            get => (bool)this["ShowCorridorODZonesInMap"];
            set => this["ShowCorridorODZonesInMap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDataCollectionPointLabels
        {
            get => (bool)this["ShowDataCollectionPointLabels"];
            set => this["ShowDataCollectionPointLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowDataCollectionPoints
        {
            get => (bool)this["ShowDataCollectionPoints"];
            set => this["ShowDataCollectionPoints"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDataCollectionResultLabelsOnMap
        {
            get => (bool)this["ShowDataCollectionResultLabelsOnMap"];
            set => this["ShowDataCollectionResultLabelsOnMap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDesiredSpeedDecisionLabels
        {
            get => (bool)this["ShowDesiredSpeedDecisionLabels"];
            set => this["ShowDesiredSpeedDecisionLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowDesiredSpeedDecisions
        {
            get => (bool)this["ShowDesiredSpeedDecisions"];
            set => this["ShowDesiredSpeedDecisions"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowDetector
        {
            get => (bool)this["ShowDetector"];
            set => this["ShowDetector"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDetectorLabels
        {
            get => (bool)this["ShowDetectorLabels"];
            set => this["ShowDetectorLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowExitSign
        {
            get => (bool)this["ShowExitSign"];
            set => this["ShowExitSign"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowGauge
        {
            get => (bool)this["ShowGauge"];
            set => this["ShowGauge"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowInternalCorridorODZonesInMap
        {
            get => (bool)this["ShowInternalCorridorODZonesInMap"];
            set => this["ShowInternalCorridorODZonesInMap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowLaneClosures
        {
            get => (bool)this["ShowLaneClosures"];
            set => this["ShowLaneClosures"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowLaneMarkings
        {
            get => (bool)this["ShowLaneMarkings"];
            set => this["ShowLaneMarkings"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowLinkConnectors
        {
            get => (bool)this["ShowLinkConnectors"];
            set => this["ShowLinkConnectors"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowLinkDirectionArrows
        {
            get => (bool)this["ShowLinkDirectionArrows"];
            set => this["ShowLinkDirectionArrows"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowLinkLabel
        {
            get => (bool)this["ShowLinkLabel"];
            set => this["ShowLinkLabel"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowNode
        {
            get => (bool)this["ShowNode"];
            set => this["ShowNode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowNodeLabels
        {
            get => (bool)this["ShowNodeLabels"];
            set => this["ShowNodeLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowNodeResultLabelsOnMap
        {
            get => (bool)this["ShowNodeResultLabelsOnMap"];
            set => this["ShowNodeResultLabelsOnMap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowNodeResultsByApproach
        {
            get => (bool)this["ShowNodeResultsByApproach"];
            set => this["ShowNodeResultsByApproach"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowObstacle
        {
            get => (bool)this["ShowObstacle"];
            set => this["ShowObstacle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowObstacleLabels
        {
            get => (bool)this["ShowObstacleLabels"];
            set => this["ShowObstacleLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowParkingLot
        {
            get => (bool)this["ShowParkingLot"];
            set => this["ShowParkingLot"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowParkingLotLabels
        {
            get => (bool)this["ShowParkingLotLabels"];
            set => this["ShowParkingLotLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowPassiveConflictArea
        {
            get => (bool)this["ShowPassiveConflictArea"];
            set => this["ShowPassiveConflictArea"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowPavementMarking
        {
            get => (bool)this["ShowPavementMarking"];
            set => this["ShowPavementMarking"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowPavementMarkingLabels
        {
            get => (bool)this["ShowPavementMarkingLabels"];
            set => this["ShowPavementMarkingLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowPriorityRuleLabels
        {
            get => (bool)this["ShowPriorityRuleLabels"];
            set => this["ShowPriorityRuleLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowPriorityRules
        {
            get => (bool)this["ShowPriorityRules"];
            set => this["ShowPriorityRules"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowQueueCounter
        {
            get => (bool)this["ShowQueueCounter"];
            set => this["ShowQueueCounter"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowQueueCounterLabels
        {
            get => (bool)this["ShowQueueCounterLabels"];
            set => this["ShowQueueCounterLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowReducedSpeedAreaLabels
        {
            get => (bool)this["ShowReducedSpeedAreaLabels"];
            set => this["ShowReducedSpeedAreaLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowReducedSpeedAreas
        {
            get => (bool)this["ShowReducedSpeedAreas"];
            set => this["ShowReducedSpeedAreas"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowRouting
        {
            get => (bool)this["ShowRouting"];
            set => this["ShowRouting"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowRoutingLabels
        {
            get => (bool)this["ShowRoutingLabels"];
            set => this["ShowRoutingLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowSection
        {
            get => (bool)this["ShowSection"];
            set => this["ShowSection"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowSignalHead
        {
            get => (bool)this["ShowSignalHead"];
            set => this["ShowSignalHead"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSignalHeadLabels
        {
            get => (bool)this["ShowSignalHeadLabels"];
            set => this["ShowSignalHeadLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSpeedHeatmapCellBorders
        {
            get => (bool)this["ShowSpeedHeatmapCellBorders"];
            set => this["ShowSpeedHeatmapCellBorders"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSpeedHeatmapRampNames
        {
            get => (bool)this["ShowSpeedHeatmapRampNames"];
            set => this["ShowSpeedHeatmapRampNames"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSpeedHeatmapValues
        {
            get => (bool)this["ShowSpeedHeatmapValues"];
            set => this["ShowSpeedHeatmapValues"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowStartScreen
        {
            get => (bool)this["ShowStartScreen"];
            set => this["ShowStartScreen"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowStopSignLabels
        {
            get => (bool)this["ShowStopSignLabels"];
            set => this["ShowStopSignLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowStopSigns
        {
            get => (bool)this["ShowStopSigns"];
            set => this["ShowStopSigns"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowTransitLineLabels
        {
            get => (bool)this["ShowTransitLineLabels"];
            set => this["ShowTransitLineLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowTransitLines
        {
            get => (bool)this["ShowTransitLines"];
            set => this["ShowTransitLines"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowTravelTimeMeasurementLabels
        {
            get => (bool)this["ShowTravelTimeMeasurementLabels"];
            set => this["ShowTravelTimeMeasurementLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowTravelTimeMeasurements
        {
            get => (bool)this["ShowTravelTimeMeasurements"];
            set => this["ShowTravelTimeMeasurements"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowVehicleAttributeDecisionLabels
        {
            get => (bool)this["ShowVehicleAttributeDecisionLabels"];
            set => this["ShowVehicleAttributeDecisionLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowVehicleAttributeDecisions
        {
            get => (bool)this["ShowVehicleAttributeDecisions"];
            set => this["ShowVehicleAttributeDecisions"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowVehicleInputLabels
        {
            get => (bool)this["ShowVehicleInputLabels"];
            set => this["ShowVehicleInputLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowVehicleInputs
        {
            get => (bool)this["ShowVehicleInputs"];
            set => this["ShowVehicleInputs"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color SignalHeadLabelColor
        {
            get => (Color)this["SignalHeadLabelColor"];
            set => this["SignalHeadLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SpeedHeatmapTimeLabelFormat
        {
            get => (string)this["SpeedHeatmapTimeLabelFormat"];
            set => this["SpeedHeatmapTimeLabelFormat"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Black")]
        public string SpeedHeatmapValueColorMode
        {
            get => (string)this["SpeedHeatmapValueColorMode"];
            set => this["SpeedHeatmapValueColorMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SpeedHeatmapValuePrecision
        {
            get => (string)this["SpeedHeatmapValuePrecision"];
            set => this["SpeedHeatmapValuePrecision"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color SpeedRangeColor1
        {
            get => (Color)this["SpeedRangeColor1"];
            set => this["SpeedRangeColor1"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color SpeedRangeColor2
        {
            get => (Color)this["SpeedRangeColor2"];
            set => this["SpeedRangeColor2"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color SpeedRangeColor3
        {
            get => (Color)this["SpeedRangeColor3"];
            set => this["SpeedRangeColor3"] = value;
        }

        [DefaultSettingValue("#FF92D050")]
        public Color SpeedRangeColor4
        {
            get => (Color)this["SpeedRangeColor4"];
            set => this["SpeedRangeColor4"] = value;
        }

        [DefaultSettingValue("#FF00B050")]
        public Color SpeedRangeColor5
        {
            get => (Color)this["SpeedRangeColor5"];
            set => this["SpeedRangeColor5"] = value;
        }

        [DefaultSettingValue("#FF0070C0")]
        public Color SpeedRangeColor6
        {
            get => (Color)this["SpeedRangeColor6"];
            set => this["SpeedRangeColor6"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public double SpeedThreshold1
        {
            get => (double)this["SpeedThreshold1"];
            set => this["SpeedThreshold1"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public double SpeedThreshold2
        {
            get => (double)this["SpeedThreshold2"];
            set => this["SpeedThreshold2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public double SpeedThreshold3
        {
            get => (double)this["SpeedThreshold3"];
            set => this["SpeedThreshold3"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("40")]
        public double SpeedThreshold4
        {
            get => (double)this["SpeedThreshold4"];
            set => this["SpeedThreshold4"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public double SpeedThreshold5
        {
            get => (double)this["SpeedThreshold5"];
            set => this["SpeedThreshold5"] = value;
        }

        [DefaultSettingValue("#FF008000")]
        public Color StaticRoutePathColor
        {
            get => (Color)this["StaticRoutePathColor"];
            set => this["StaticRoutePathColor"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color ThroughputDemandRatioColor1
        {
            get => (Color)this["ThroughputDemandRatioColor1"];
            set => this["ThroughputDemandRatioColor1"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color ThroughputDemandRatioColor2
        {
            get => (Color)this["ThroughputDemandRatioColor2"];
            set => this["ThroughputDemandRatioColor2"] = value;
        }

        [DefaultSettingValue("#FFFFFF00")]
        public Color ThroughputDemandRatioColor3
        {
            get => (Color)this["ThroughputDemandRatioColor3"];
            set => this["ThroughputDemandRatioColor3"] = value;
        }

        [DefaultSettingValue("#FF92D050")]
        public Color ThroughputDemandRatioColor4
        {
            get => (Color)this["ThroughputDemandRatioColor4"];
            set => this["ThroughputDemandRatioColor4"] = value;
        }

        [DefaultSettingValue("#FF00B050")]
        public Color ThroughputDemandRatioColor5
        {
            get => (Color)this["ThroughputDemandRatioColor5"];
            set => this["ThroughputDemandRatioColor5"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.6")]
        public double ThroughputDemandRatioThreshold1
        {
            get => (double)this["ThroughputDemandRatioThreshold1"];
            set => this["ThroughputDemandRatioThreshold1"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double ThroughputDemandRatioThreshold2
        {
            get => (double)this["ThroughputDemandRatioThreshold2"];
            set => this["ThroughputDemandRatioThreshold2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.9")]
        public double ThroughputDemandRatioThreshold3
        {
            get => (double)this["ThroughputDemandRatioThreshold3"];
            set => this["ThroughputDemandRatioThreshold3"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ThroughputDemandRatioThreshold4
        {
            get => (double)this["ThroughputDemandRatioThreshold4"];
            set => this["ThroughputDemandRatioThreshold4"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color TimeSpacePath1Color
        {
            get => (Color)this["TimeSpacePath1Color"];
            set => this["TimeSpacePath1Color"] = value;
        }

        [DefaultSettingValue("#FFFF0000")]
        public Color TimeSpacePath2Color
        {
            get => (Color)this["TimeSpacePath2Color"];
            set => this["TimeSpacePath2Color"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("VHelper")]
        public string Title
        {
            get => (string)this["Title"];
            set => this["Title"] = value;
        }

        [DefaultSettingValue("#FFFFA500")]
        public Color TransitLinePathColor
        {
            get => (Color)this["TransitLinePathColor"];
            set => this["TransitLinePathColor"] = value;
        }

        [DefaultSettingValue("#FF00FFFF")]
        public Color TravelTimePathColor
        {
            get => (Color)this["TravelTimePathColor"];
            set => this["TravelTimePathColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("14")]
        public double TSLabelTimeFontSize
        {
            get => (double)this["TSLabelTimeFontSize"];
            set => this["TSLabelTimeFontSize"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("60")]
        public double TTFreeFlowSpeed
        {
            get => (double)this["TTFreeFlowSpeed"];
            set => this["TTFreeFlowSpeed"] = value;
        }

        [DefaultSettingValue("#FF000000")]
        public Color TTLabelColor
        {
            get => (Color)this["TTLabelColor"];
            set => this["TTLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8765/update")]
        public string UpdateCheckUrl
        {
            get => (string)this["UpdateCheckUrl"];
            set => this["UpdateCheckUrl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseContinuousDensityColorGradient
        {
            get => (bool)this["UseContinuousDensityColorGradient"];
            set => this["UseContinuousDensityColorGradient"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseContinuousSpeedColorGradient
        {
            get => (bool)this["UseContinuousSpeedColorGradient"];
            set => this["UseContinuousSpeedColorGradient"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseCustomConnectorLabelColor
        {
            get => (bool)this["UseCustomConnectorLabelColor"];
            set => this["UseCustomConnectorLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseCustomLinkLabelColor
        {
            get => (bool)this["UseCustomLinkLabelColor"];
            set => this["UseCustomLinkLabelColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseNodeEvaluationResultsForQueueZones
        {
            get => (bool)this["UseNodeEvaluationResultsForQueueZones"];
            set => this["UseNodeEvaluationResultsForQueueZones"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseNodeSankeyDiagram
        {
            get => (bool)this["UseNodeSankeyDiagram"];
            set => this["UseNodeSankeyDiagram"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseQueueCounterResultsForQueueZones
        {
            get => (bool)this["UseQueueCounterResultsForQueueZones"];
            set => this["UseQueueCounterResultsForQueueZones"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseSharedNodeSankeyScale
        {
            get => (bool)this["UseSharedNodeSankeyScale"];
            set => this["UseSharedNodeSankeyScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseUserDefinedVolumeForLabels
        {
            get => (bool)this["UseUserDefinedVolumeForLabels"];
            set => this["UseUserDefinedVolumeForLabels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int VehicleRecordDistanceScale
        {
            get => (int)this["VehicleRecordDistanceScale"];
            set => this["VehicleRecordDistanceScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int VehicleRecordTimeScale
        {
            get => (int)this["VehicleRecordTimeScale"];
            set => this["VehicleRecordTimeScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ViewPortEast
        {
            get => (double)this["ViewPortEast"];
            set => this["ViewPortEast"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ViewPortNorth
        {
            get => (double)this["ViewPortNorth"];
            set => this["ViewPortNorth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ViewPortSouth
        {
            get => (double)this["ViewPortSouth"];
            set => this["ViewPortSouth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ViewPortWest
        {
            get => (double)this["ViewPortWest"];
            set => this["ViewPortWest"] = value;
        }

        [DefaultSettingValue("#FF0000FF")]
        public Color VolumeBandwidthColor
        {
            get => (Color)this["VolumeBandwidthColor"];
            set => this["VolumeBandwidthColor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Calculated")]
        public VolumeBandwidthMode VolumeBandwidthMode
        {
            get => (VolumeBandwidthMode)this["VolumeBandwidthMode"];
            set => this["VolumeBandwidthMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double VolumeBandwidthScale
        {
            get => (double)this["VolumeBandwidthScale"];
            set => this["VolumeBandwidthScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VWorldApiKey
        {
            get => (string)this["VWorldApiKey"];
            set => this["VWorldApiKey"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double w74axRangeMax
        {
            get => (double)this["w74axRangeMax"];
            set => this["w74axRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double w74axRangeMin
        {
            get => (double)this["w74axRangeMin"];
            set => this["w74axRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2.2")]
        public double w74bxAddRangeMax
        {
            get => (double)this["w74bxAddRangeMax"];
            set => this["w74bxAddRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double w74bxAddRangeMin
        {
            get => (double)this["w74bxAddRangeMin"];
            set => this["w74bxAddRangeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("3.3")]
        public double w74bxMultRangeMax
        {
            get => (double)this["w74bxMultRangeMax"];
            set => this["w74bxMultRangeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2.8")]
        public double w74bxMultRangeMin
        {
            get => (double)this["w74bxMultRangeMin"];
            set => this["w74bxMultRangeMin"] = value;
        }
    }
}
