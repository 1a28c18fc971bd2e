using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace CorridorEditor
{

    public sealed partial class SettingsWindow : Window, IComponentConnector
    {
        private bool suppressAgencyPreview;
        private MainWindow2 mainWindow;

        /// <summary>
        /// Копия настроек для формы: переносятся только настройки с атрибутом
        /// <see cref="UserScopedSettingAttribute"/>.
        /// </summary>
        private readonly VHelper.Properties.Settings settings;

        private bool isInitializing;

        private bool _contentLoaded;

        private static readonly HashSet<string> GeneralResetKeys = new HashSet<string>
        {
            StringTable.Lookup(114450639), StringTable.Lookup(114450468), StringTable.Lookup(114450435), StringTable.Lookup(114450459),
            StringTable.Lookup(114450558), StringTable.Lookup(114450519), StringTable.Lookup(114450859), StringTable.Lookup(114450816),
            StringTable.Lookup(114450843), StringTable.Lookup(114450929), StringTable.Lookup(114450899), StringTable.Lookup(114450736),
            StringTable.Lookup(114450718), StringTable.Lookup(114450759)
        };

        private static readonly HashSet<string> TurnOptionsResetKeys = new HashSet<string>
        {
            StringTable.Lookup(114451118), StringTable.Lookup(114451087), StringTable.Lookup(114451174), StringTable.Lookup(114451186),
            StringTable.Lookup(114451140)
        };

        private static readonly HashSet<string> LayoutResetKeys = new HashSet<string>
        {
            StringTable.Lookup(114451163), StringTable.Lookup(114451006), StringTable.Lookup(114450962), StringTable.Lookup(114451060),
            StringTable.Lookup(114451020), StringTable.Lookup(114451363), StringTable.Lookup(114451387), StringTable.Lookup(114451349),
            StringTable.Lookup(114451429), StringTable.Lookup(114451441), StringTable.Lookup(114451405), StringTable.Lookup(114451417),
            StringTable.Lookup(114451251), StringTable.Lookup(114451213)
        };

        private static readonly HashSet<string> AdvancedFileResetKeys = new HashSet<string>
        {
            StringTable.Lookup(114451302), StringTable.Lookup(114451269), StringTable.Lookup(114451618), StringTable.Lookup(114451588),
            StringTable.Lookup(114451683), StringTable.Lookup(114451663), StringTable.Lookup(114451673), StringTable.Lookup(114451462),
            StringTable.Lookup(114451554), StringTable.Lookup(114451526), StringTable.Lookup(114451878), StringTable.Lookup(114451842),
            StringTable.Lookup(114451950), StringTable.Lookup(114451913)
        };

        // Поля, объявленные автоматически разметкой XAML (InitializeComponent()).

        internal TabControl MainTabControl;

        internal TabItem GeneralTab;

        internal StackPanel GeneralPanel;

        internal Label GeneralLabel;

        internal ComboBox PrimaryComboBox;

        internal DataGrid SettingsDataGrid;

        internal ComboBox SecondaryComboBox;

        internal ComboBox TertiaryComboBox;

        internal CheckBox ShowLabelsCheckBox;

        internal CheckBox ShowLinksCheckBox;

        internal CheckBox ShowNodesCheckBox;

        internal CheckBox ShowVehiclesCheckBox;

        internal CheckBox ShowSignalsCheckBox;

        internal ComboBox OutputFormatComboBox;

        internal ComboBox OutputUnitComboBox;

        internal ComboBox OutputScaleComboBox;

        internal CheckBox ExportLinksCheckBox;

        internal CheckBox ExportNodesCheckBox;

        internal CheckBox ExportPathsCheckBox;

        internal ComboBox SpeedSourceComboBox;

        internal ComboBox SpeedUnitComboBox;

        internal ComboBox SpeedAggregationComboBox;

        internal CheckBox ShowSpeedLabelsCheckBox;

        internal CheckBox ShowSpeedLegendCheckBox;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedStartColorPicker;

        internal CheckBox ShowSpeedGridCheckBox;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedEndColorPicker;

        internal CheckBox ShowSpeedTrendCheckBox;

        internal RadioButton SpeedLinkRadio;

        internal RadioButton SpeedNodeRadio;

        internal CheckBox ShowDensityCheckBox;

        internal RadioButton TurnSourceRadio;

        internal RadioButton TurnSourceAltRadio;

        internal ComboBox TurnSourceComboBox;

        internal TextBlock TurnSummaryText;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox TurnNoteTextBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox TurnNoteAltTextBox;

        internal TabItem TurnOptionsTab;

        internal Xceed.Wpf.Toolkit.IntegerUpDown ReportIntervalUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown ReportEndTimeUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown ReportMinimumUpDown;

        internal CheckBox ShowTurnDelayCheckBox;

        internal CheckBox ShowTurnQueueCheckBox;

        internal Button OpenOutputFolderButton;

        internal CheckBox ShowTurnCheckBox;

        internal CheckBox ExportTurnCheckBox;

        internal TabItem TimeWindowTab;

        internal Xceed.Wpf.Toolkit.IntegerUpDown WorkingPeriodStartUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown WorkingPeriodEndUpDown;

        internal TextBlock StaticRoutingSummaryText;

        internal CheckBox StaticRoutingCheckBox;

        internal CheckBox ParkingRoutingCheckBox;

        internal TextBlock PartialRoutingSummaryText;

        internal TextBlock ParkingRoutingSummaryText;

        internal TextBlock RoutingWarningText;

        internal CheckBox ExportStaticRoutingCheckBox;

        internal CheckBox ExportPartialRoutingCheckBox;

        internal CheckBox ExportParkingRoutingCheckBox;

        internal ComboBox ExportRoutingComboBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingIntervalUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingDelayUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingWindowUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingCountUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingLimitUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingPeriodUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RoutingOffsetUpDown;

        internal CheckBox ShowRoutingCheckBox;

        internal TabItem AgencyTab;

        internal Expander AgencyExpander;

        internal ComboBox AgencyComboBox;

        internal ComboBox AgencyModeComboBox;

        internal DataGrid PreviewDataGrid;

        internal TextBlock AgencyNameText;

        internal TextBlock AgencyGuideLink;

        internal Button ApplyAgencyButton;

        internal TextBlock AgencyStatusText;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue01UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue02UpDown;

        internal CheckBox AgencyFlag01CheckBox;

        internal CheckBox AgencyFlag02CheckBox;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue03UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue04UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue05UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue06UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue07UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue08UpDown;

        internal CheckBox AgencyFlag03CheckBox;

        internal CheckBox AgencyFlag04CheckBox;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue09UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue10UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue11UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue12UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue13UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue14UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue15UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue16UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue17UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue18UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue19UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue20UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue21UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue22UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue23UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue24UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue25UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue26UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue27UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue28UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue29UpDown;

        internal Xceed.Wpf.Toolkit.DoubleUpDown AgencyValue30UpDown;

        internal TabItem LayoutTab;

        internal ComboBox LayoutModeComboBox;

        internal ComboBox LayoutSpacingComboBox;

        internal ComboBox DiagramNodeComboBox;

        internal ComboBox LayoutAlignComboBox;

        internal ComboBox LayoutStyleComboBox;

        internal CheckBox ShowLayoutGridCheckBox;

        internal ComboBox NodeIdComboBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox LayoutGridTextBox;

        internal ComboBox SelectedNodeComboBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown GridColumnsUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown GridRowsUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown GridSpacingUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown GridOffsetUpDown;

        internal ComboBox GridAlignComboBox;

        internal CheckBox ShowDiagramHeadersCheckBox;

        internal CheckBox ShowDiagramLinksCheckBox;

        internal CheckBox ShowDiagramNodesCheckBox;

        internal CheckBox ShowDiagramLabelsCheckBox;

        internal CheckBox ShowDiagramBoxesCheckBox;

        internal CheckBox ShowDiagramArrowsCheckBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramWidthUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramHeightUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramMarginUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramPaddingUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramScaleUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramOffsetUpDown;

        internal CheckBox ShowDiagramAxesCheckBox;

        internal TextBox DiagramTitleTextBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramRowHeightUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramColumnWidthUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramFontSizeUpDown;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox DiagramNoteTextBox;

        internal CheckBox ShowDiagramGridCheckBox;

        internal CheckBox ShowDiagramTicksCheckBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox DiagramPrefixTextBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox DiagramSuffixTextBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox DiagramCaptionTextBox;

        internal CheckBox ShowNodeNamesCheckBox;

        internal CheckBox ShowNodeIdsCheckBox;

        internal ComboBox NodeColorModeComboBox;

        internal CheckBox ShowDiagramLegendCheckBox;

        internal GroupBox DiagramGroupBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramMinZoomUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DiagramMaxZoomUpDown;

        internal ComboBox DiagramZoomComboBox;

        internal GroupBox DiagramOptionsGroupBox;

        internal CheckBox ShowDiagramCellsCheckBox;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox DiagramFilterTextBox;

        internal TabItem ColorTab;

        internal Xceed.Wpf.Toolkit.ColorPicker NodeFillColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker NodeBorderColorPicker;

        internal CheckBox ShowColorLegendCheckBox;

        internal Xceed.Wpf.Toolkit.ColorPicker LinkFillColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LinkStrokeColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LabelFillColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LabelStrokeColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker BoxFillColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker BoxStrokeColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker ArrowColorPicker;

        internal RadioButton SpeedDiscreteRadio;

        internal RadioButton SpeedGradientRadio;

        internal Border SpeedLegendBorder;

        internal TextBlock SpeedLegendLabel1;

        internal TextBlock SpeedLegendLabel2;

        internal TextBlock SpeedLegendLabel3;

        internal TextBlock SpeedLegendLabel4;

        internal TextBlock SpeedLegendLabel5;

        internal TextBlock SpeedLegendLabel6;

        internal Xceed.Wpf.Toolkit.IntegerUpDown SpeedThreshold1UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor1Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown SpeedThreshold2UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor2Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown SpeedThreshold3UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor3Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown SpeedThreshold4UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor4Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown SpeedThreshold5UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor5Picker;

        internal Xceed.Wpf.Toolkit.ColorPicker SpeedRangeColor6Picker;

        internal RadioButton DensityDiscreteRadio;

        internal RadioButton DensityGradientRadio;

        internal Border DensityLegendBorder;

        internal TextBlock DensityLegendLabel1;

        internal TextBlock DensityLegendLabel2;

        internal TextBlock DensityLegendLabel3;

        internal TextBlock DensityLegendLabel4;

        internal TextBlock DensityLegendLabel5;

        internal TextBlock DensityLegendLabel6;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DensityThreshold1UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor1Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DensityThreshold2UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor2Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DensityThreshold3UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor3Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DensityThreshold4UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor4Picker;

        internal Xceed.Wpf.Toolkit.IntegerUpDown DensityThreshold5UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor5Picker;

        internal Xceed.Wpf.Toolkit.ColorPicker DensityRangeColor6Picker;

        internal Border ThroughputLegendBorder;

        internal TextBlock ThroughputLegendLabel1;

        internal TextBlock ThroughputLegendLabel2;

        internal TextBlock ThroughputLegendLabel3;

        internal TextBlock ThroughputLegendLabel4;

        internal TextBlock ThroughputLegendLabel5;

        internal TextBlock ThroughputLegendLabel6;

        internal Xceed.Wpf.Toolkit.DoubleUpDown ThroughputThreshold1UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker ThroughputRatioColor1Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown ThroughputThreshold2UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker ThroughputRatioColor2Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown ThroughputThreshold3UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker ThroughputRatioColor3Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown ThroughputThreshold4UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker ThroughputRatioColor4Picker;

        internal Xceed.Wpf.Toolkit.ColorPicker ThroughputRatioColor5Picker;

        internal Border DemandLegendBorder;

        internal TextBlock DemandLegendLabel1;

        internal TextBlock DemandLegendLabel2;

        internal TextBlock DemandLegendLabel3;

        internal TextBlock DemandLegendLabel4;

        internal TextBlock DemandLegendLabel5;

        internal TextBlock DemandLegendLabel6;

        internal Xceed.Wpf.Toolkit.DoubleUpDown DemandThreshold1UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DemandRatioColor1Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown DemandThreshold2UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DemandRatioColor2Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown DemandThreshold3UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DemandRatioColor3Picker;

        internal Xceed.Wpf.Toolkit.DoubleUpDown DemandThreshold4UpDown;

        internal Xceed.Wpf.Toolkit.ColorPicker DemandRatioColor4Picker;

        internal Xceed.Wpf.Toolkit.ColorPicker DemandRatioColor5Picker;

        internal Border LevelOfServiceBorder;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceAPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceBPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceCPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceDPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceEPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker LevelOfServiceFPicker;

        internal TabItem AdvancedTab;

        internal Xceed.Wpf.Toolkit.IntegerUpDown HeaderCountUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown HeaderIndexUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RowCountUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown RowIndexUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown ColumnCountUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown ColumnIndexUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown CellWidthUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown CellHeightUpDown;

        internal CheckBox ShowHeaderCheckBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown HeaderMarginUpDown;

        internal CheckBox ShowFooterCheckBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown FooterMarginUpDown;

        internal CheckBox ShowAxisCheckBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown AxisMarginUpDown;

        internal CheckBox ShowTickCheckBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown TickCountUpDown;

        internal ComboBox HeaderAlignComboBox;

        internal ComboBox FooterAlignComboBox;

        internal ComboBox TickAlignComboBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown TickSizeUpDown;

        internal Xceed.Wpf.Toolkit.WatermarkTextBox TickLabelTextBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown TickOffsetUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown TickSpacingUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown TickLengthUpDown;

        internal TabItem ExtraTab;

        internal ComboBox HeaderModeComboBox;

        internal ComboBox FooterModeComboBox;

        internal ComboBox AxisModeComboBox;

        internal Xceed.Wpf.Toolkit.IntegerUpDown HeaderSizeUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown FooterSizeUpDown;

        internal Xceed.Wpf.Toolkit.IntegerUpDown AxisSizeUpDown;

        internal ComboBox TickModeComboBox;

        internal Xceed.Wpf.Toolkit.ColorPicker HeaderColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker FooterColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker GridColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker AxisColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker TickColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker TextColorPicker;

        internal Xceed.Wpf.Toolkit.ColorPicker BackgroundColorPicker;

        internal DockPanel ActionPanel;

        internal Button ApplyTabButton;

        internal Button ResetDefaultsButton;

        internal Button SaveSettingsButton;

        public SettingsWindow(VHelper.VHelperFile vhelperFile)
        {
            isInitializing = true;
            VHelperFile = vhelperFile;
            NodeDiagramLayoutGrid = vhelperFile?.NodeDiagramLayoutGrid ?? string.Empty;
            SelectedNodeIds = vhelperFile?.SelectedNodeIdsToDraw ?? string.Empty;
            mainWindow = Application.Current.MainWindow as MainWindow2;
            LoadTimeWindows();
            settings = new VHelper.Properties.Settings();
            CopyUserSettings(VHelper.Properties.Settings.Default, settings);

            if (string.IsNullOrEmpty(settings.MapTurnSource))
            {
                settings.MapTurnSource = settings.NodeDiagramLabel == StringTable.Lookup(114319175) ? StringTable.Lookup(114407050) : StringTable.Lookup(114409190);
            }
            if (string.IsNullOrEmpty(settings.MapTurnEvaluationMetric))
            {
                settings.MapTurnEvaluationMetric = settings.NodeDiagramLabel == StringTable.Lookup(114319175) ? StringTable.Lookup(114319293) : settings.NodeDiagramLabel;
            }
            if (settings.NodeDiagramLabel == StringTable.Lookup(114319175))
            {
                settings.NodeDiagramLabel = StringTable.Lookup(114319293);
            }

            DataContext = settings;
            InitializeComponent();
            InitializeAgencyPreview();

            MaxHeight = Math.Min(1000d, SystemParameters.WorkArea.Height - 32d);
            MaxWidth = SystemParameters.WorkArea.Width - 32d;
            MinHeight = Math.Min(MinHeight, MaxHeight);
            MinWidth = Math.Min(MinWidth, MaxWidth);
            Height = Math.Min(Height, MaxHeight);
            Width = Math.Min(Width, MaxWidth);

            TurnSourceRadio.IsChecked = settings.MapTurnSource == StringTable.Lookup(114407050);
            TurnSourceAltRadio.IsChecked = settings.MapTurnSource != StringTable.Lookup(114407050);

            WorkingPeriodStartUpDown.Value = VHelperFile?.WorkingPeriodStartTime;
            WorkingPeriodEndUpDown.Minimum = WorkingPeriodStartUpDown.Value.GetValueOrDefault() + 1;
            WorkingPeriodEndUpDown.Value = Math.Max(VHelperFile?.InputEndTime ?? 3600, WorkingPeriodEndUpDown.Minimum.Value);

            isInitializing = false;
            UpdateTurnSummary();
            LoadSettingsRows();
            UpdateRoutingSummary();
            UpdateSpeedLegend();
            UpdateDensityLegend();
            UpdateRatioLegends();
        }

        public VHelper.VHelperFile VHelperFile { get; }

        public string NodeDiagramLayoutGrid { get; set; }

        public string SelectedNodeIds { get; set; }

        public List<TimeRange> DataCollectionWindows { get; private set; }

        public List<TimeRange> LinkEvalWindows { get; private set; }

        public List<TimeRange> NodeEvalWindows { get; private set; }

        public List<TimeRange> QueueCounterWindows { get; private set; }

        public List<TimeRange> TravelTimeWindows { get; private set; }

        private void InitializeAgencyPreview()
        {
            suppressAgencyPreview = true;
            AgencyComboBox.ItemsSource = DrivingBehaviorCatalog.DrivingBehaviorAgencies;
            AgencyComboBox.SelectedItem = DrivingBehaviorCatalog.DrivingBehaviorAgencies.Single(IsDefaultAgency);
            AgencyModeComboBox.SelectedIndex = 0;
            suppressAgencyPreview = false;

            foreach (BehaviorParameter formatter in DrivingBehaviorCatalog.DefaultParameters)
            {
                GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312927)).ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnAgencyPreviewChanged);
                GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312741)).ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnAgencyPreviewChanged);
            }

            UpdateAgencyPreview();
        }

        private Xceed.Wpf.Toolkit.DoubleUpDown GetRangeUpDown(string name, string suffix)
        {
            return (Xceed.Wpf.Toolkit.DoubleUpDown)FindName(StringTable.Lookup(114451752) + name + StringTable.Lookup(114451717) + suffix);
        }

        private void OnAgencyPreviewChanged(object sender, RoutedEventArgs e)
        {
            if (!suppressAgencyPreview)
            {
                UpdateAgencyPreview();
            }
        }

        private void UpdateAgencyPreview()
        {
            VHelper.DrivingBehaviorAgency agency = AgencyComboBox?.SelectedItem as VHelper.DrivingBehaviorAgency;
            if (agency == null || AgencyModeComboBox.SelectedIndex < 0 || PreviewDataGrid == null)
            {
                return;
            }

            IReadOnlyList<BehaviorParameter> formatters = DrivingBehaviorCatalog.BuildParameters(agency.Id, AgencyModeComboBox.SelectedIndex == 1);
            VHelper.Properties.Settings previewSettings = new VHelper.Properties.Settings();

            foreach (BehaviorParameter formatter in formatters.Where(IsPreviewMetric))
            {
                foreach (string suffix in new[] { StringTable.Lookup(114312927), StringTable.Lookup(114312741) })
                {
                    string key = formatter.GetSectionName() + StringTable.Lookup(114451717) + suffix;
                    double? value = GetRangeUpDown(formatter.GetSectionName(), suffix).Value;
                    previewSettings[key] = value.HasValue ? value.Value : (double)settings[key];
                }
            }

            foreach (string metric in new[] { StringTable.Lookup(114296514), StringTable.Lookup(114314559) })
            {
                foreach (string flag in new[] { StringTable.Lookup(114451721), StringTable.Lookup(114451814) })
                {
                    CheckBox checkBox = (CheckBox)FindName(StringTable.Lookup(114451827) + metric + StringTable.Lookup(114451717) + flag);
                    previewSettings[metric + StringTable.Lookup(114451717) + flag] = checkBox.IsChecked.GetValueOrDefault();
                }
            }

            PreviewDataGrid.ItemsSource = formatters.Select(formatter => CreatePreviewRow(formatter, previewSettings)).ToList();
            AgencyNameText.Text = StringTable.Lookup(114451833) + agency.SourceNote;
            VHelper.HyperlinkText.SetInlinesSource(AgencyGuideLink, StringTable.Lookup(114452202) + agency.GuideUrl + StringTable.Lookup(114318631));
        }

        private void OnApplyAgencyClick(object sender, RoutedEventArgs e)
        {
            VHelper.DrivingBehaviorAgency agency = AgencyComboBox.SelectedItem as VHelper.DrivingBehaviorAgency;
            if (agency == null)
            {
                return;
            }

            bool useAlternative = AgencyModeComboBox.SelectedIndex == 1;
            suppressAgencyPreview = true;
            try
            {
                DrivingBehaviorCatalog.SaveParameters(settings, agency.Id, useAlternative);
                foreach (BehaviorParameter formatter in DrivingBehaviorCatalog.BuildParameters(agency.Id, useAlternative))
                {
                    if (formatter.GetSectionName() == null || !formatter.GetMetricFirstValue().HasValue)
                    {
                        continue;
                    }

                    GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312927)).GetBindingExpression(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty).UpdateTarget();
                    if (formatter.GetMetricSecondValue().HasValue)
                    {
                        GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312741)).GetBindingExpression(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty).UpdateTarget();
                    }
                }
            }
            finally
            {
                suppressAgencyPreview = false;
            }

            UpdateAgencyPreview();
            AgencyStatusText.Text = agency.Name + StringTable.Lookup(114451984);
        }

        private bool ValidateAgencyRanges()
        {
            foreach (BehaviorParameter formatter in DrivingBehaviorCatalog.DefaultParameters)
            {
                double? min = GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312927)).Value;
                double? max = GetRangeUpDown(formatter.GetSectionName(), StringTable.Lookup(114312741)).Value;
                bool hasFlags = formatter.GetSectionName() == StringTable.Lookup(114296514) || formatter.GetSectionName() == StringTable.Lookup(114314559);
                bool minOnly = hasFlags && (bool)settings[formatter.GetSectionName() + StringTable.Lookup(114296520)];
                bool strict = hasFlags && (bool)settings[formatter.GetSectionName() + StringTable.Lookup(114312814)];

                bool valid;
                if (!min.HasValue || double.IsNaN(min.Value) || double.IsInfinity(min.Value))
                {
                    valid = false;
                }
                else if (minOnly)
                {
                    valid = true;
                }
                else if (!max.HasValue || double.IsNaN(max.Value) || double.IsInfinity(max.Value))
                {
                    valid = false;
                }
                else
                {
                    valid = strict ? min.Value < max.Value : min.Value <= max.Value;
                }

                if (!valid)
                {
                    MessageBox.Show(this, formatter.Parameter + StringTable.Lookup(114452392), StringTable.Lookup(114452374), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            return true;
        }

        private static void CopyUserSettings(VHelper.Properties.Settings source, VHelper.Properties.Settings target)
        {
            foreach (SettingsProperty property in source.Properties)
            {
                if (property.Attributes[typeof(UserScopedSettingAttribute)] != null)
                {
                    target[property.Name] = source[property.Name];
                }
            }
        }

        public void SelectGeneralTab()
        {
            MainTabControl.SelectedItem = GeneralTab;
        }

        private void LoadSettingsRows()
        {
            if (SettingsDataGrid != null)
            {
                SettingsDataGrid.ItemsSource = new SettingsRowSource(settings).gzk();
            }
        }

        private void OnSpeedLegendValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateSpeedLegend();
        }

        private void OnSpeedLegendColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            UpdateSpeedLegend();
        }

        private void OnSpeedLegendModeChanged(object sender, RoutedEventArgs e)
        {
            UpdateSpeedLegend();
        }

        private void UpdateSpeedLegend()
        {
            if (SpeedThreshold1UpDown == null || SpeedThreshold2UpDown == null || SpeedThreshold3UpDown == null || SpeedThreshold4UpDown == null
                || SpeedThreshold5UpDown == null || SpeedLegendBorder == null || SpeedRangeColor1Picker == null || SpeedRangeColor2Picker == null
                || SpeedRangeColor3Picker == null || SpeedRangeColor4Picker == null || SpeedRangeColor5Picker == null || SpeedRangeColor6Picker == null
                || SpeedLegendLabel1 == null || SpeedLegendLabel2 == null || SpeedLegendLabel3 == null || SpeedLegendLabel4 == null
                || SpeedLegendLabel5 == null || SpeedLegendLabel6 == null)
            {
                return;
            }

            double threshold1 = SpeedThreshold1UpDown.Value.HasValue ? SpeedThreshold1UpDown.Value.Value : settings.SpeedThreshold1;
            double threshold2 = SpeedThreshold2UpDown.Value.HasValue ? SpeedThreshold2UpDown.Value.Value : settings.SpeedThreshold2;
            double threshold3 = SpeedThreshold3UpDown.Value.HasValue ? SpeedThreshold3UpDown.Value.Value : settings.SpeedThreshold3;
            double threshold4 = SpeedThreshold4UpDown.Value.HasValue ? SpeedThreshold4UpDown.Value.Value : settings.SpeedThreshold4;
            double threshold5 = SpeedThreshold5UpDown.Value.HasValue ? SpeedThreshold5UpDown.Value.Value : settings.SpeedThreshold5;

            Color color1 = SpeedRangeColor1Picker.SelectedColor ?? settings.SpeedRangeColor1;
            Color color2 = SpeedRangeColor2Picker.SelectedColor ?? settings.SpeedRangeColor2;
            Color color3 = SpeedRangeColor3Picker.SelectedColor ?? settings.SpeedRangeColor3;
            Color color4 = SpeedRangeColor4Picker.SelectedColor ?? settings.SpeedRangeColor4;
            Color color5 = SpeedRangeColor5Picker.SelectedColor ?? settings.SpeedRangeColor5;
            Color color6 = SpeedRangeColor6Picker.SelectedColor ?? settings.SpeedRangeColor6;

            bool useGradient = SpeedGradientRadio?.IsChecked ?? settings.UseContinuousSpeedColorGradient;
            SpeedLegendBorder.Background = useGradient
                ? (Brush)BrushFactory.vvo(threshold1, threshold2, threshold3, threshold4, threshold5, color1, color2, color3, color4, color5, color6)
                : BrushFactory.pcx(color1, color2, color3, color4, color5, color6);

            double[] positions = useGradient
                ? new[] { 0d, BrushFactory.pcx(threshold1, threshold5), BrushFactory.pcx(threshold2, threshold5), BrushFactory.pcx(threshold3, threshold5), BrushFactory.pcx(threshold4, threshold5), 1d }
                : new[] { 0d, 0.16666666666666666, 0.3333333333333333, 0.5, 0.6666666666666666, 0.8333333333333334 };

            PlaceLegendLabel(SpeedLegendLabel1, 0d, positions[0], string.Empty);
            PlaceLegendLabel(SpeedLegendLabel2, threshold1, positions[1], string.Empty);
            PlaceLegendLabel(SpeedLegendLabel3, threshold2, positions[2], string.Empty);
            PlaceLegendLabel(SpeedLegendLabel4, threshold3, positions[3], string.Empty);
            PlaceLegendLabel(SpeedLegendLabel5, threshold4, positions[4], string.Empty);
            PlaceLegendLabel(SpeedLegendLabel6, threshold5, positions[5], StringTable.Lookup(114317214));
        }

        private void OnDensityLegendValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateDensityLegend();
        }

        private void LoadTimeWindows()
        {
            VHelper.VISSIMNetwork network = mainWindow?.networkProvider?.CurrentNetwork();
            VHelper.VISSIMEval eval = network?.VISSIMEval;
            int simPeriod = network?.VISSIMSimuSetting?.SimPeriod ?? 0;

            DataCollectionWindows = BuildTimeWindows(VHelperFile?.DataCollectionStartTimes, eval?.DataCollectionInterval ?? 0, eval?.DataCollectionEndTime ?? 0, simPeriod);
            LinkEvalWindows = BuildTimeWindows(VHelperFile?.LinkEvalStartTimes, eval?.LinkEvalInterval ?? 0, eval?.LinkEvalEndTime ?? 0, simPeriod);
            NodeEvalWindows = BuildTimeWindows(VHelperFile?.NodeEvalStartTimes, eval?.NodeEvalInterval ?? 0, eval?.NodeEvalEndTime ?? 0, simPeriod);
            QueueCounterWindows = BuildTimeWindows(VHelperFile?.QueueCounterStartTimes, eval?.QueueInterval ?? 0, eval?.QueueEndTime ?? 0, simPeriod);
            TravelTimeWindows = BuildTimeWindows(VHelperFile?.TravelTimeStartTimes, eval?.TravelTimeInterval ?? 0, eval?.TravelTimeEndTime ?? 0, simPeriod);
        }

        private static List<TimeRange> BuildTimeWindows(IEnumerable<int> startTimes, int interval, int endTime, int simPeriod)
        {
            int intervalSeconds = interval > 0 ? interval : 3600;
            return (startTimes ?? Enumerable.Empty<int>())
                .Distinct()
                .OrderBy(time => time)
                .Select(start => CreateTimeRange(start, intervalSeconds, endTime, simPeriod))
                .ToList();
        }

        private void OnDensityLegendColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            UpdateDensityLegend();
        }

        private void OnDensityLegendModeChanged(object sender, RoutedEventArgs e)
        {
            UpdateDensityLegend();
        }

        private void UpdateDensityLegend()
        {
            if (DensityThreshold1UpDown == null || DensityThreshold2UpDown == null || DensityThreshold3UpDown == null || DensityThreshold4UpDown == null
                || DensityThreshold5UpDown == null || DensityLegendBorder == null || DensityRangeColor1Picker == null || DensityRangeColor2Picker == null
                || DensityRangeColor3Picker == null || DensityRangeColor4Picker == null || DensityRangeColor5Picker == null || DensityRangeColor6Picker == null
                || DensityLegendLabel1 == null || DensityLegendLabel2 == null || DensityLegendLabel3 == null || DensityLegendLabel4 == null
                || DensityLegendLabel5 == null || DensityLegendLabel6 == null)
            {
                return;
            }

            double threshold1 = DensityThreshold1UpDown.Value.HasValue ? DensityThreshold1UpDown.Value.Value : settings.DensityThreshold1;
            double threshold2 = DensityThreshold2UpDown.Value.HasValue ? DensityThreshold2UpDown.Value.Value : settings.DensityThreshold2;
            double threshold3 = DensityThreshold3UpDown.Value.HasValue ? DensityThreshold3UpDown.Value.Value : settings.DensityThreshold3;
            double threshold4 = DensityThreshold4UpDown.Value.HasValue ? DensityThreshold4UpDown.Value.Value : settings.DensityThreshold4;
            double threshold5 = DensityThreshold5UpDown.Value.HasValue ? DensityThreshold5UpDown.Value.Value : settings.DensityThreshold5;

            Color color1 = DensityRangeColor1Picker.SelectedColor ?? settings.DensityRangeColor1;
            Color color2 = DensityRangeColor2Picker.SelectedColor ?? settings.DensityRangeColor2;
            Color color3 = DensityRangeColor3Picker.SelectedColor ?? settings.DensityRangeColor3;
            Color color4 = DensityRangeColor4Picker.SelectedColor ?? settings.DensityRangeColor4;
            Color color5 = DensityRangeColor5Picker.SelectedColor ?? settings.DensityRangeColor5;
            Color color6 = DensityRangeColor6Picker.SelectedColor ?? settings.DensityRangeColor6;

            bool useGradient = DensityGradientRadio?.IsChecked ?? settings.UseContinuousDensityColorGradient;
            DensityLegendBorder.Background = useGradient
                ? (Brush)BrushFactory.pcy(threshold1, threshold2, threshold3, threshold4, threshold5, color1, color2, color3, color4, color5, color6)
                : BrushFactory.pcy(color1, color2, color3, color4, color5, color6);

            double[] positions = useGradient
                ? new[] { 0d, BrushFactory.pcx(threshold1, threshold5), BrushFactory.pcx(threshold2, threshold5), BrushFactory.pcx(threshold3, threshold5), BrushFactory.pcx(threshold4, threshold5), 1d }
                : new[] { 0d, 0.16666666666666666, 0.3333333333333333, 0.5, 0.6666666666666666, 0.8333333333333334 };

            PlaceLegendLabel(DensityLegendLabel1, 0d, positions[0], string.Empty);
            PlaceLegendLabel(DensityLegendLabel2, threshold1, positions[1], string.Empty);
            PlaceLegendLabel(DensityLegendLabel3, threshold2, positions[2], string.Empty);
            PlaceLegendLabel(DensityLegendLabel4, threshold3, positions[3], string.Empty);
            PlaceLegendLabel(DensityLegendLabel5, threshold4, positions[4], string.Empty);
            PlaceLegendLabel(DensityLegendLabel6, threshold5, positions[5], StringTable.Lookup(114317214));
        }

        private static void PlaceLegendLabel(TextBlock label, double value, double position, string suffix)
        {
            label.Text = value.ToString(StringTable.Lookup(114305999)) + suffix;
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double left = 360d * position - label.DesiredSize.Width / 2d;
            left = Math.Max(0d, Math.Min(360d - label.DesiredSize.Width, left));
            Canvas.SetLeft(label, left);
        }

        private void OnRatioLegendValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateRatioLegends();
        }

        private void OnRatioLegendColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            UpdateRatioLegends();
        }

        private void UpdateRatioLegends()
        {
            UpdateThroughputLegend();
            UpdateDemandLegend();
            UpdateLevelOfServiceLegend();
        }

        private void UpdateThroughputLegend()
        {
            if (ThroughputLegendBorder == null || ThroughputThreshold1UpDown == null || ThroughputThreshold2UpDown == null || ThroughputThreshold3UpDown == null
                || ThroughputThreshold4UpDown == null || ThroughputRatioColor1Picker == null || ThroughputRatioColor2Picker == null || ThroughputRatioColor3Picker == null
                || ThroughputRatioColor4Picker == null || ThroughputRatioColor5Picker == null || ThroughputLegendLabel1 == null || ThroughputLegendLabel2 == null
                || ThroughputLegendLabel3 == null || ThroughputLegendLabel4 == null || ThroughputLegendLabel5 == null || ThroughputLegendLabel6 == null)
            {
                return;
            }

            Color[] colors =
            {
                ThroughputRatioColor1Picker.SelectedColor ?? settings.ThroughputDemandRatioColor1,
                ThroughputRatioColor2Picker.SelectedColor ?? settings.ThroughputDemandRatioColor2,
                ThroughputRatioColor3Picker.SelectedColor ?? settings.ThroughputDemandRatioColor3,
                ThroughputRatioColor4Picker.SelectedColor ?? settings.ThroughputDemandRatioColor4,
                ThroughputRatioColor5Picker.SelectedColor ?? settings.ThroughputDemandRatioColor5
            };
            ThroughputLegendBorder.Background = BrushFactory.pcx(colors);

            PlaceLegendLabel(ThroughputLegendLabel1, 0d, 0d, string.Empty);
            PlaceLegendLabel(ThroughputLegendLabel2, ThroughputThreshold1UpDown.Value ?? settings.ThroughputDemandRatioThreshold1, 0.2, string.Empty);
            PlaceLegendLabel(ThroughputLegendLabel3, ThroughputThreshold2UpDown.Value ?? settings.ThroughputDemandRatioThreshold2, 0.4, string.Empty);
            PlaceLegendLabel(ThroughputLegendLabel4, ThroughputThreshold3UpDown.Value ?? settings.ThroughputDemandRatioThreshold3, 0.6, string.Empty);
            PlaceLegendLabel(ThroughputLegendLabel5, ThroughputThreshold4UpDown.Value ?? settings.ThroughputDemandRatioThreshold4, 0.8, string.Empty);
            PlaceLegendLabel(ThroughputLegendLabel6, 1d, 1d, string.Empty);
        }

        private void UpdateDemandLegend()
        {
            if (DemandLegendBorder == null || DemandThreshold1UpDown == null || DemandThreshold2UpDown == null || DemandThreshold3UpDown == null
                || DemandThreshold4UpDown == null || DemandRatioColor1Picker == null || DemandRatioColor2Picker == null || DemandRatioColor3Picker == null
                || DemandRatioColor4Picker == null || DemandRatioColor5Picker == null || DemandLegendLabel1 == null || DemandLegendLabel2 == null
                || DemandLegendLabel3 == null || DemandLegendLabel4 == null || DemandLegendLabel5 == null || DemandLegendLabel6 == null)
            {
                return;
            }

            Color[] colors =
            {
                DemandRatioColor1Picker.SelectedColor ?? settings.DemandCapacityRatioColor1,
                DemandRatioColor2Picker.SelectedColor ?? settings.DemandCapacityRatioColor2,
                DemandRatioColor3Picker.SelectedColor ?? settings.DemandCapacityRatioColor3,
                DemandRatioColor4Picker.SelectedColor ?? settings.DemandCapacityRatioColor4,
                DemandRatioColor5Picker.SelectedColor ?? settings.DemandCapacityRatioColor5
            };
            DemandLegendBorder.Background = BrushFactory.pcx(colors);

            PlaceLegendLabel(DemandLegendLabel1, 0d, 0d, string.Empty);
            PlaceLegendLabel(DemandLegendLabel2, DemandThreshold1UpDown.Value ?? settings.DemandCapacityRatioThreshold1, 0.2, string.Empty);
            PlaceLegendLabel(DemandLegendLabel3, DemandThreshold2UpDown.Value ?? settings.DemandCapacityRatioThreshold2, 0.4, string.Empty);
            PlaceLegendLabel(DemandLegendLabel4, DemandThreshold3UpDown.Value ?? settings.DemandCapacityRatioThreshold3, 0.6, string.Empty);
            PlaceLegendLabel(DemandLegendLabel5, DemandThreshold4UpDown.Value ?? settings.DemandCapacityRatioThreshold4, 0.8, string.Empty);
            PlaceLegendLabel(DemandLegendLabel6, 1d, 1d, StringTable.Lookup(114317214));
        }

        private void UpdateLevelOfServiceLegend()
        {
            if (LevelOfServiceBorder == null || LevelOfServiceAPicker == null || LevelOfServiceBPicker == null || LevelOfServiceCPicker == null
                || LevelOfServiceDPicker == null || LevelOfServiceEPicker == null || LevelOfServiceFPicker == null)
            {
                return;
            }

            Color[] colors =
            {
                LevelOfServiceAPicker.SelectedColor ?? settings.LevelOfServiceAColor,
                LevelOfServiceBPicker.SelectedColor ?? settings.LevelOfServiceBColor,
                LevelOfServiceCPicker.SelectedColor ?? settings.LevelOfServiceCColor,
                LevelOfServiceDPicker.SelectedColor ?? settings.LevelOfServiceDColor,
                LevelOfServiceEPicker.SelectedColor ?? settings.LevelOfServiceEColor,
                LevelOfServiceFPicker.SelectedColor ?? settings.LevelOfServiceFColor
            };
            LevelOfServiceBorder.Background = BrushFactory.pcx(colors);
        }

        private void OnWorkingPeriodChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (isInitializing)
            {
                return;
            }

            if (sender == WorkingPeriodStartUpDown && WorkingPeriodStartUpDown.Value.HasValue)
            {
                int start = WorkingPeriodStartUpDown.Value.Value;
                WorkingPeriodEndUpDown.Value = checked(start + 3600);
                WorkingPeriodEndUpDown.Minimum = start + 1;
            }

            UpdateRoutingSummary();
            UpdateTurnSummary();
        }

        private void OnTurnSourceChecked(object sender, RoutedEventArgs e)
        {
            if (settings == null || TurnSourceRadio == null || TurnSourceAltRadio == null)
            {
                return;
            }

            settings.MapTurnSource = TurnSourceRadio.IsChecked.GetValueOrDefault() ? StringTable.Lookup(114407050) : StringTable.Lookup(114409190);
            UpdateTurnSummary();
        }

        private void OnDiagramNodeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTurnSummary();
        }

        private void UpdateTurnSummary()
        {
            if (TurnSummaryText == null || TurnSourceRadio == null)
            {
                return;
            }

            if (TurnSourceRadio.IsChecked.GetValueOrDefault())
            {
                int periodStart = WorkingPeriodStartUpDown?.Value ?? VHelperFile?.WorkingPeriodStartTime ?? 0;
                VHelper.VISSIMNetwork network = mainWindow?.networkProvider?.CurrentNetwork();
                List<int> startTimes = network?.Nodes.Values
                    .Select(node => GetNodeTurnStart(node, periodStart))
                    .Where(start => IsRelevantTurnStart(start, periodStart))
                    .Distinct()
                    .ToList();

                TurnSummaryText.Text = startTimes?.Count == 1
                    ? string.Format(StringTable.Lookup(114452341), periodStart, startTimes[0])
                    : startTimes?.Count > 1
                        ? string.Format(StringTable.Lookup(114452273), periodStart)
                        : string.Format(StringTable.Lookup(114452463), periodStart);
                TurnSummaryText.Text += StringTable.Lookup(114448552);
            }
            else
            {
                TimeRange selectedRange = DiagramNodeComboBox?.SelectedItem as TimeRange;
                TurnSummaryText.Text = selectedRange == null ? StringTable.Lookup(114448400) : StringTable.Lookup(114448441) + selectedRange.Label;
                TurnSummaryText.Text += StringTable.Lookup(114448448);
            }
        }

        private void OnRoutingOptionChanged(object sender, RoutedEventArgs e)
        {
            UpdateRoutingSummary();
        }

        private void UpdateRoutingSummary()
        {
            if (VHelperFile == null || WorkingPeriodStartUpDown == null || WorkingPeriodEndUpDown == null || StaticRoutingSummaryText == null
                || PartialRoutingSummaryText == null || ParkingRoutingSummaryText == null || RoutingWarningText == null
                || StaticRoutingCheckBox == null || ParkingRoutingCheckBox == null)
            {
                return;
            }

            int start = WorkingPeriodStartUpDown.Value ?? VHelperFile.WorkingPeriodStartTime;
            int end = WorkingPeriodEndUpDown.Value ?? VHelperFile.InputEndTime;

            List<int> staticStartTimes = (mainWindow?.networkProvider?.CurrentNetwork()?.StaticRoutingStartTimes ?? new List<int>())
                .Distinct()
                .OrderBy(time => time)
                .ToList();
            int staticActive = TimeSeriesMath.dtv(staticStartTimes, start, 0);
            List<int> staticInside = TimeSeriesMath.ubh(staticStartTimes, start, end);
            StaticRoutingSummaryText.Text = FormatRoutingSummary(staticActive, staticInside);

            List<int> partialStartTimes = mainWindow?.networkProvider?.CurrentNetwork()?.PartialRoutingStartTimes ?? new List<int>();
            int partialActive = TimeSeriesMath.dtv(partialStartTimes, start, 0);
            List<int> partialInside = TimeSeriesMath.ubh(partialStartTimes, start, end);
            PartialRoutingSummaryText.Text = FormatRoutingSummary(partialActive, partialInside);

            List<int> parkingStartTimes = mainWindow?.networkProvider?.CurrentNetwork()?.ParkingRoutingStartTimes ?? new List<int>();
            int parkingActive = TimeSeriesMath.dtv(parkingStartTimes, start, 0);
            List<int> parkingInside = TimeSeriesMath.ubh(parkingStartTimes, start, end);
            ParkingRoutingSummaryText.Text = FormatRoutingSummary(parkingActive, parkingInside);

            List<string> warnings = new List<string>();
            if (staticInside.Count > 0)
            {
                warnings.Add(FormatRoutingWarning(StringTable.Lookup(114448677), staticActive, staticInside));
            }

            bool includePartial = StaticRoutingCheckBox.IsChecked.GetValueOrDefault();
            if (includePartial && partialInside.Count > 0)
            {
                warnings.Add(FormatRoutingWarning(StringTable.Lookup(114448688), partialActive, partialInside));
            }

            bool includeParking = ParkingRoutingCheckBox.IsChecked.GetValueOrDefault();
            if (includeParking && parkingInside.Count > 0)
            {
                warnings.Add(FormatRoutingWarning(StringTable.Lookup(114448650), parkingActive, parkingInside));
            }

            if (warnings.Count == 0)
            {
                RoutingWarningText.Visibility = Visibility.Collapsed;
                RoutingWarningText.Text = string.Empty;
            }
            else
            {
                int earliest = staticInside
                    .Concat(includePartial ? partialInside : Enumerable.Empty<int>())
                    .Concat(includeParking ? parkingInside : Enumerable.Empty<int>())
                    .Min();
                RoutingWarningText.Text = StringTable.Lookup(114448740) + string.Join(StringTable.Lookup(114327192), warnings)
                    + StringTable.Lookup(114327192) + string.Format(StringTable.Lookup(114449058), earliest) + StringTable.Lookup(114449029);
                RoutingWarningText.Visibility = Visibility.Visible;
            }
        }

        private static string FormatRoutingSummary(int activeStart, List<int> startsInside)
        {
            string summary = string.Format(StringTable.Lookup(114448911), activeStart);
            if (startsInside.Count == 0)
            {
                return summary;
            }

            string label = startsInside.Count == 1 ? StringTable.Lookup(114449001) : StringTable.Lookup(114448925);
            return summary + StringTable.Lookup(114322132) + label + StringTable.Lookup(114323134)
                + string.Join(StringTable.Lookup(114315561), startsInside) + StringTable.Lookup(114448966);
        }

        private static string FormatRoutingWarning(string name, int activeStart, List<int> startsInside)
        {
            return name + StringTable.Lookup(114448983) + string.Join(StringTable.Lookup(114315561), startsInside)
                + StringTable.Lookup(114449316) + string.Format(StringTable.Lookup(114449286), activeStart) + StringTable.Lookup(114449386);
        }

        private static void UpdateSources(DependencyProperty property, params FrameworkElement[] elements)
        {
            foreach (FrameworkElement element in elements)
            {
                element.GetBindingExpression(property).UpdateSource();
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            bool invalidPeriod = !WorkingPeriodStartUpDown.Value.HasValue || !WorkingPeriodEndUpDown.Value.HasValue
                || WorkingPeriodEndUpDown.Value.Value <= WorkingPeriodStartUpDown.Value.Value;
            if (invalidPeriod)
            {
                MessageBox.Show(this, StringTable.Lookup(114449351), StringTable.Lookup(114370441), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            DependencyProperty isChecked = ToggleButton.IsCheckedProperty;
            DependencyProperty selectedValue = Selector.SelectedValueProperty;
            DependencyProperty integerValue = Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty;
            DependencyProperty doubleValue = Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty;
            DependencyProperty selectedColor = Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty;
            DependencyProperty text = TextBox.TextProperty;

            UpdateSources(isChecked, ExportLinksCheckBox);
            UpdateSources(selectedValue, SpeedSourceComboBox, SpeedUnitComboBox, SpeedAggregationComboBox);
            UpdateSources(isChecked, ExportNodesCheckBox, ExportPathsCheckBox, ShowSpeedTrendCheckBox);
            UpdateSources(selectedValue, SecondaryComboBox);
            UpdateSources(isChecked, ShowNodesCheckBox, ShowVehiclesCheckBox, ShowLabelsCheckBox, ShowSignalsCheckBox);
            UpdateSources(selectedValue, TertiaryComboBox);
            UpdateSources(isChecked, ShowTurnQueueCheckBox, SpeedLinkRadio, SpeedNodeRadio, ShowColorLegendCheckBox, StaticRoutingCheckBox, ParkingRoutingCheckBox);
            UpdateRoutingSummary();
            UpdateSources(isChecked, ExportParkingRoutingCheckBox);
            UpdateSources(selectedValue, ExportRoutingComboBox);
            UpdateSources(integerValue, RoutingIntervalUpDown, RoutingDelayUpDown, RoutingWindowUpDown, RoutingCountUpDown, RoutingOffsetUpDown, RoutingLimitUpDown, RoutingPeriodUpDown);
            UpdateSources(isChecked, ShowRoutingCheckBox);
            UpdateSources(integerValue, SpeedThreshold1UpDown, SpeedThreshold2UpDown, SpeedThreshold3UpDown, SpeedThreshold4UpDown, SpeedThreshold5UpDown);
            UpdateSources(selectedColor, SpeedRangeColor1Picker, SpeedRangeColor2Picker, SpeedRangeColor3Picker, SpeedRangeColor4Picker, SpeedRangeColor5Picker, SpeedRangeColor6Picker);
            UpdateSources(doubleValue, ThroughputThreshold1UpDown, ThroughputThreshold2UpDown, ThroughputThreshold3UpDown, ThroughputThreshold4UpDown);
            UpdateSources(selectedColor, ThroughputRatioColor1Picker, ThroughputRatioColor2Picker, ThroughputRatioColor3Picker, ThroughputRatioColor4Picker, ThroughputRatioColor5Picker);
            UpdateSources(doubleValue, DemandThreshold1UpDown, DemandThreshold2UpDown, DemandThreshold3UpDown, DemandThreshold4UpDown);
            UpdateSources(selectedColor, DemandRatioColor1Picker, DemandRatioColor2Picker, DemandRatioColor3Picker, DemandRatioColor4Picker, DemandRatioColor5Picker);
            UpdateSources(integerValue, DensityThreshold1UpDown, DensityThreshold2UpDown, DensityThreshold3UpDown, DensityThreshold4UpDown, DensityThreshold5UpDown);
            UpdateSources(selectedColor, DensityRangeColor1Picker, DensityRangeColor2Picker, DensityRangeColor3Picker, DensityRangeColor4Picker, DensityRangeColor5Picker, DensityRangeColor6Picker,
                NodeFillColorPicker, LinkFillColorPicker, LinkStrokeColorPicker, LabelFillColorPicker, LabelStrokeColorPicker, BoxFillColorPicker, BoxStrokeColorPicker, ArrowColorPicker,
                SpeedStartColorPicker, SpeedEndColorPicker);
            UpdateSources(selectedValue, FooterAlignComboBox);
            UpdateSources(selectedColor, NodeBorderColorPicker);
            UpdateSources(selectedValue, OutputFormatComboBox, OutputUnitComboBox, OutputScaleComboBox, PrimaryComboBox);
            UpdateSources(integerValue, ReportIntervalUpDown, ReportMinimumUpDown, ReportEndTimeUpDown);
            UpdateSources(isChecked, ShowNodeNamesCheckBox, ShowNodeIdsCheckBox, ShowDiagramLegendCheckBox, ShowLayoutGridCheckBox, ShowDensityCheckBox, ShowTurnCheckBox,
                ShowLinksCheckBox, ExportPartialRoutingCheckBox, ExportStaticRoutingCheckBox, SpeedGradientRadio, DensityGradientRadio, ShowSpeedLegendCheckBox, ShowSpeedGridCheckBox);
            UpdateSources(selectedColor, LevelOfServiceAPicker, LevelOfServiceBPicker, LevelOfServiceCPicker, LevelOfServiceDPicker, LevelOfServiceEPicker, LevelOfServiceFPicker);
            UpdateSources(doubleValue, AgencyValue01UpDown, AgencyValue02UpDown, AgencyValue03UpDown, AgencyValue04UpDown, AgencyValue05UpDown, AgencyValue06UpDown,
                AgencyValue07UpDown, AgencyValue08UpDown, AgencyValue09UpDown, AgencyValue10UpDown, AgencyValue11UpDown, AgencyValue12UpDown, AgencyValue13UpDown,
                AgencyValue14UpDown, AgencyValue15UpDown, AgencyValue16UpDown, AgencyValue17UpDown, AgencyValue18UpDown, AgencyValue19UpDown, AgencyValue20UpDown,
                AgencyValue21UpDown, AgencyValue22UpDown, AgencyValue23UpDown, AgencyValue24UpDown, AgencyValue25UpDown, AgencyValue26UpDown, AgencyValue27UpDown,
                AgencyValue28UpDown, AgencyValue29UpDown, AgencyValue30UpDown);
            UpdateSources(isChecked, ShowDiagramCellsCheckBox);
            UpdateSources(integerValue, DiagramMinZoomUpDown, DiagramMaxZoomUpDown);
            UpdateSources(selectedValue, DiagramZoomComboBox);
            UpdateSources(text, DiagramFilterTextBox);
            UpdateSources(isChecked, ShowDiagramLinksCheckBox, ShowDiagramAxesCheckBox);
            UpdateSources(text, DiagramTitleTextBox);
            UpdateSources(integerValue, GridColumnsUpDown, GridRowsUpDown, GridSpacingUpDown, GridOffsetUpDown);
            UpdateSources(selectedValue, GridAlignComboBox, SelectedNodeComboBox, TurnSourceComboBox);
            UpdateSources(isChecked, ShowDiagramNodesCheckBox, ShowDiagramLabelsCheckBox, ShowDiagramBoxesCheckBox, ShowDiagramArrowsCheckBox, ExportTurnCheckBox);
            UpdateSources(integerValue, DiagramWidthUpDown, DiagramHeightUpDown, DiagramMarginUpDown, DiagramPaddingUpDown, DiagramScaleUpDown, DiagramOffsetUpDown);
            UpdateSources(text, DiagramNoteTextBox);
            UpdateSources(integerValue, DiagramRowHeightUpDown, DiagramColumnWidthUpDown, DiagramFontSizeUpDown);
            UpdateSources(isChecked, ShowDiagramTicksCheckBox, ShowDiagramGridCheckBox);
            UpdateSources(text, DiagramPrefixTextBox, DiagramSuffixTextBox, DiagramCaptionTextBox);
            UpdateSources(selectedValue, NodeIdComboBox);
            UpdateSources(text, LayoutGridTextBox);
            UpdateSources(isChecked, ShowHeaderCheckBox);
            UpdateSources(integerValue, HeaderIndexUpDown, RowCountUpDown, RowIndexUpDown, ColumnCountUpDown, CellHeightUpDown, CellWidthUpDown, HeaderMarginUpDown,
                ColumnIndexUpDown, HeaderCountUpDown);
            UpdateSources(text, TickLabelTextBox);
            UpdateSources(isChecked, ShowAxisCheckBox);
            UpdateSources(integerValue, AxisMarginUpDown);
            UpdateSources(isChecked, ShowTickCheckBox);
            UpdateSources(selectedValue, TickAlignComboBox);
            UpdateSources(integerValue, TickSizeUpDown);
            UpdateSources(isChecked, ShowFooterCheckBox);
            UpdateSources(integerValue, FooterMarginUpDown, TickOffsetUpDown, TickSpacingUpDown, TickLengthUpDown);
            UpdateSources(selectedValue, HeaderModeComboBox, FooterModeComboBox, AxisModeComboBox, TickModeComboBox);
            UpdateSources(selectedColor, HeaderColorPicker, FooterColorPicker, GridColorPicker, AxisColorPicker, TickColorPicker, TextColorPicker, BackgroundColorPicker);
            UpdateSources(integerValue, HeaderSizeUpDown, FooterSizeUpDown, AxisSizeUpDown);
            UpdateSources(text, TurnNoteTextBox, TurnNoteAltTextBox);

            settings.GeoapifyMapsKey = (settings.GeoapifyMapsKey ?? string.Empty).Trim();

            if (!WindowValidator.jnt(this) || !ValidateSpeedThresholds() || !ValidateDensityThresholds() || !ValidateAgencyRanges())
            {
                return;
            }

            UpdateSources(selectedValue, LayoutModeComboBox, LayoutSpacingComboBox, DiagramNodeComboBox, LayoutAlignComboBox, LayoutStyleComboBox);

            if (VHelperFile != null)
            {
                VHelperFile.WorkingPeriodStartTime = WorkingPeriodStartUpDown.Value.Value;
                VHelperFile.InputEndTime = WorkingPeriodEndUpDown.Value.Value;
                mainWindow?.UpdateRoutingStartTimes();
                VHelperFile.NodeDiagramLayoutGrid = NodeDiagramLayoutGrid;
                VHelperFile.SelectedNodeIdsToDraw = SelectedNodeIds;
            }

            CopyUserSettings(settings, VHelper.Properties.Settings.Default);
            VHelper.Properties.Settings.Default.Save();
            DialogResult = true;
        }

        private bool ValidateSpeedThresholds()
        {
            int?[] thresholds =
            {
                SpeedThreshold1UpDown.Value, SpeedThreshold2UpDown.Value, SpeedThreshold3UpDown.Value, SpeedThreshold4UpDown.Value, SpeedThreshold5UpDown.Value
            };
            if (thresholds.Any(value => !value.HasValue))
            {
                return false;
            }

            bool ascending = thresholds[0] > 0 && thresholds[0] < thresholds[1] && thresholds[1] < thresholds[2]
                && thresholds[2] < thresholds[3] && thresholds[3] < thresholds[4];
            if (ascending)
            {
                return true;
            }

            MessageBox.Show(StringTable.Lookup(114449159), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            SpeedThreshold1UpDown.Focus();
            return false;
        }

        private bool ValidateDensityThresholds()
        {
            int?[] thresholds =
            {
                DensityThreshold1UpDown.Value, DensityThreshold2UpDown.Value, DensityThreshold3UpDown.Value, DensityThreshold4UpDown.Value, DensityThreshold5UpDown.Value
            };
            if (thresholds.Any(value => !value.HasValue))
            {
                return false;
            }

            bool ascending = thresholds[0] > 0 && thresholds[0] < thresholds[1] && thresholds[1] < thresholds[2]
                && thresholds[2] < thresholds[3] && thresholds[3] < thresholds[4];
            if (ascending)
            {
                return true;
            }

            MessageBox.Show(StringTable.Lookup(114449218), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            DensityThreshold1UpDown.Focus();
            return false;
        }

        private void OnResetTabClick(object sender, RoutedEventArgs e)
        {
            ApplyTabBindings(MainTabControl.SelectedItem as TabItem);
        }

        private void OnResetDefaultsClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, StringTable.Lookup(114449547), StringTable.Lookup(114449863), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            ResetAllTabs();
        }

        internal void ResetAllTabs()
        {
            foreach (TabItem tab in MainTabControl.Items)
            {
                ApplyTabBindings(tab);
            }
        }

        internal void ApplyTabBindings(TabItem tab)
        {
            if (tab == null || tab == AgencyTab)
            {
                return;
            }

            VHelper.Properties.Settings defaults = new VHelper.Properties.Settings();
            VHelper.VHelperFile defaultFile = new VHelper.VHelperFile();
            List<DependencyObject> elements = GetDescendants(tab).ToList();
            List<BindingExpression> expressions = new List<BindingExpression>();
            HashSet<string> settingNames = new HashSet<string>();
            HashSet<string> fileProperties = new HashSet<string>();

            foreach (DependencyObject element in elements)
            {
                LocalValueEnumerator localValues = element.GetLocalValueEnumerator();
                while (localValues.MoveNext())
                {
                    BindingExpression expression = BindingOperations.GetBindingExpression(element, localValues.Current.Property);
                    if (expression == null)
                    {
                        continue;
                    }

                    Binding binding = expression.ParentBinding;
                    string path = binding.Path?.Path;
                    if (string.IsNullOrEmpty(path) || binding.Source != null || !string.IsNullOrEmpty(binding.ElementName))
                    {
                        continue;
                    }

                    if (path.StartsWith(StringTable.Lookup(114449886), StringComparison.Ordinal))
                    {
                        string propertyName = path.Substring(12);
                        PropertyInfo fileProperty = IsFileResetProperty(tab, propertyName) ? typeof(VHelper.VHelperFile).GetProperty(propertyName) : null;
                        if (fileProperty != null && fileProperty.CanWrite)
                        {
                            fileProperties.Add(propertyName);
                            expressions.Add(expression);
                        }
                    }
                    else if (binding.RelativeSource == null && IsSettingResetKey(tab, path)
                        && defaults.Properties[path]?.Attributes[typeof(UserScopedSettingAttribute)] != null)
                    {
                        settingNames.Add(path);
                        expressions.Add(expression);
                    }
                }
            }

            if (tab == GeneralTab)
            {
                foreach (string key in GeneralResetKeys)
                {
                    settingNames.Add(key);
                }
            }

            if (tab == ColorTab)
            {
                settingNames.Add(StringTable.Lookup(114449707));
                settingNames.Add(StringTable.Lookup(114449685));
            }

            foreach (string name in settingNames)
            {
                settings[name] = GetSettingValue(defaults, name);
            }

            if (VHelperFile != null)
            {
                foreach (string name in fileProperties)
                {
                    PropertyInfo property = typeof(VHelper.VHelperFile).GetProperty(name);
                    property.SetValue(VHelperFile, property.GetValue(defaultFile));
                }
            }

            foreach (BindingExpression expression in expressions)
            {
                expression.UpdateTarget();
            }

            if (tab == GeneralTab)
            {
                LoadSettingsRows();
            }

            if (tab == ColorTab)
            {
                SpeedGradientRadio.IsChecked = settings.UseContinuousSpeedColorGradient;
                DensityGradientRadio.IsChecked = settings.UseContinuousDensityColorGradient;
                UpdateSpeedLegend();
                UpdateDensityLegend();
                UpdateRatioLegends();
            }

            if (tab == TimeWindowTab)
            {
                UpdateRoutingSummary();
            }

            UpdateTurnSummary();
        }

        private bool IsSettingResetKey(TabItem tab, string key)
        {
            if (tab == GeneralTab)
            {
                return GeneralResetKeys.Contains(key);
            }
            if (tab == TurnOptionsTab)
            {
                return TurnOptionsResetKeys.Contains(key);
            }
            if (tab == TimeWindowTab)
            {
                return false;
            }
            if (tab == LayoutTab)
            {
                return LayoutResetKeys.Contains(key);
            }
            if (tab == AdvancedTab)
            {
                return key == StringTable.Lookup(114449789);
            }
            return tab == ExtraTab || tab == ColorTab && key != StringTable.Lookup(114449756);
        }

        private bool IsFileResetProperty(TabItem tab, string propertyName)
        {
            if (tab == AdvancedTab)
            {
                return AdvancedFileResetKeys.Contains(propertyName);
            }
            if (tab != LayoutTab)
            {
                return false;
            }
            if (propertyName == StringTable.Lookup(114450055))
            {
                return true;
            }
            if (propertyName == StringTable.Lookup(114450075))
            {
                return VHelperFile == null || !VHelperFile.UseCustomNodeDiagramLayout;
            }
            return false;
        }

        internal static object GetSettingValue(VHelper.Properties.Settings defaults, string name)
        {
            SettingsProperty property = defaults.Properties[name];
            object value = property.DefaultValue;
            if (value == null || property.PropertyType.IsInstanceOfType(value))
            {
                return value;
            }
            return TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.ToString());
        }

        private void OnOpenOutputFolderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string folder = VHelperFileIO.GetDefaultSettingsPath();
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                if (Directory.Exists(folder))
                {
                    Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.Lookup(114450165) + ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.Lookup(114450124), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    MainTabControl = (TabControl)target;
                    break;
                case 2:
                    GeneralTab = (TabItem)target;
                    break;
                case 3:
                    GeneralPanel = (StackPanel)target;
                    break;
                case 4:
                    GeneralLabel = (Label)target;
                    break;
                case 5:
                    PrimaryComboBox = (ComboBox)target;
                    break;
                case 6:
                    SettingsDataGrid = (DataGrid)target;
                    break;
                case 7:
                    SecondaryComboBox = (ComboBox)target;
                    break;
                case 8:
                    TertiaryComboBox = (ComboBox)target;
                    break;
                case 9:
                    ShowLabelsCheckBox = (CheckBox)target;
                    break;
                case 10:
                    ShowLinksCheckBox = (CheckBox)target;
                    break;
                case 11:
                    ShowNodesCheckBox = (CheckBox)target;
                    break;
                case 12:
                    ShowVehiclesCheckBox = (CheckBox)target;
                    break;
                case 13:
                    ShowSignalsCheckBox = (CheckBox)target;
                    break;
                case 14:
                    OutputFormatComboBox = (ComboBox)target;
                    break;
                case 15:
                    OutputUnitComboBox = (ComboBox)target;
                    break;
                case 16:
                    OutputScaleComboBox = (ComboBox)target;
                    break;
                case 17:
                    ExportLinksCheckBox = (CheckBox)target;
                    break;
                case 18:
                    ExportNodesCheckBox = (CheckBox)target;
                    break;
                case 19:
                    ExportPathsCheckBox = (CheckBox)target;
                    break;
                case 20:
                    SpeedSourceComboBox = (ComboBox)target;
                    break;
                case 21:
                    SpeedUnitComboBox = (ComboBox)target;
                    break;
                case 22:
                    SpeedAggregationComboBox = (ComboBox)target;
                    break;
                case 23:
                    ShowSpeedLabelsCheckBox = (CheckBox)target;
                    break;
                case 24:
                    ShowSpeedLegendCheckBox = (CheckBox)target;
                    break;
                case 25:
                    SpeedStartColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 26:
                    ShowSpeedGridCheckBox = (CheckBox)target;
                    break;
                case 27:
                    SpeedEndColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 28:
                    ShowSpeedTrendCheckBox = (CheckBox)target;
                    break;
                case 29:
                    SpeedLinkRadio = (RadioButton)target;
                    break;
                case 30:
                    SpeedNodeRadio = (RadioButton)target;
                    break;
                case 31:
                    ShowDensityCheckBox = (CheckBox)target;
                    break;
                case 32:
                    TurnSourceRadio = (RadioButton)target;
                    TurnSourceRadio.Checked += new RoutedEventHandler(OnTurnSourceChecked);
                    break;
                case 33:
                    TurnSourceAltRadio = (RadioButton)target;
                    TurnSourceAltRadio.Checked += new RoutedEventHandler(OnTurnSourceChecked);
                    break;
                case 34:
                    TurnSourceComboBox = (ComboBox)target;
                    break;
                case 35:
                    TurnSummaryText = (TextBlock)target;
                    break;
                case 36:
                    TurnNoteTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 37:
                    TurnNoteAltTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 38:
                    TurnOptionsTab = (TabItem)target;
                    break;
                case 39:
                    ReportIntervalUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 40:
                    ReportEndTimeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 41:
                    ReportMinimumUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 42:
                    ShowTurnDelayCheckBox = (CheckBox)target;
                    break;
                case 43:
                    ShowTurnQueueCheckBox = (CheckBox)target;
                    break;
                case 44:
                    OpenOutputFolderButton = (Button)target;
                    OpenOutputFolderButton.Click += new RoutedEventHandler(OnOpenOutputFolderClick);
                    break;
                case 45:
                    ShowTurnCheckBox = (CheckBox)target;
                    break;
                case 46:
                    ExportTurnCheckBox = (CheckBox)target;
                    break;
                case 47:
                    TimeWindowTab = (TabItem)target;
                    break;
                case 48:
                    WorkingPeriodStartUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    WorkingPeriodStartUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnWorkingPeriodChanged);
                    break;
                case 49:
                    WorkingPeriodEndUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    WorkingPeriodEndUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnWorkingPeriodChanged);
                    break;
                case 50:
                    StaticRoutingSummaryText = (TextBlock)target;
                    break;
                case 51:
                    StaticRoutingCheckBox = (CheckBox)target;
                    StaticRoutingCheckBox.Checked += new RoutedEventHandler(OnRoutingOptionChanged);
                    StaticRoutingCheckBox.Unchecked += new RoutedEventHandler(OnRoutingOptionChanged);
                    break;
                case 52:
                    ParkingRoutingCheckBox = (CheckBox)target;
                    ParkingRoutingCheckBox.Checked += new RoutedEventHandler(OnRoutingOptionChanged);
                    ParkingRoutingCheckBox.Unchecked += new RoutedEventHandler(OnRoutingOptionChanged);
                    break;
                case 53:
                    PartialRoutingSummaryText = (TextBlock)target;
                    break;
                case 54:
                    ParkingRoutingSummaryText = (TextBlock)target;
                    break;
                case 55:
                    RoutingWarningText = (TextBlock)target;
                    break;
                case 56:
                    ExportStaticRoutingCheckBox = (CheckBox)target;
                    break;
                case 57:
                    ExportPartialRoutingCheckBox = (CheckBox)target;
                    break;
                case 58:
                    ExportParkingRoutingCheckBox = (CheckBox)target;
                    break;
                case 59:
                    ExportRoutingComboBox = (ComboBox)target;
                    break;
                case 60:
                    RoutingIntervalUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 61:
                    RoutingDelayUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 62:
                    RoutingWindowUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 63:
                    RoutingCountUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 64:
                    RoutingLimitUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 65:
                    RoutingPeriodUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 66:
                    RoutingOffsetUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 67:
                    ShowRoutingCheckBox = (CheckBox)target;
                    break;
                case 68:
                    AgencyTab = (TabItem)target;
                    break;
                case 69:
                    AgencyExpander = (Expander)target;
                    AgencyExpander.Expanded += new RoutedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 70:
                    AgencyComboBox = (ComboBox)target;
                    AgencyComboBox.SelectionChanged += new SelectionChangedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 71:
                    AgencyModeComboBox = (ComboBox)target;
                    AgencyModeComboBox.SelectionChanged += new SelectionChangedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 72:
                    PreviewDataGrid = (DataGrid)target;
                    break;
                case 73:
                    AgencyNameText = (TextBlock)target;
                    break;
                case 74:
                    AgencyGuideLink = (TextBlock)target;
                    break;
                case 75:
                    ApplyAgencyButton = (Button)target;
                    ApplyAgencyButton.Click += new RoutedEventHandler(OnApplyAgencyClick);
                    break;
                case 76:
                    AgencyStatusText = (TextBlock)target;
                    break;
                case 77:
                    AgencyValue01UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 78:
                    AgencyValue02UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 79:
                    AgencyFlag01CheckBox = (CheckBox)target;
                    AgencyFlag01CheckBox.Checked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    AgencyFlag01CheckBox.Unchecked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 80:
                    AgencyFlag02CheckBox = (CheckBox)target;
                    AgencyFlag02CheckBox.Checked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    AgencyFlag02CheckBox.Unchecked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 81:
                    AgencyValue03UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 82:
                    AgencyValue04UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 83:
                    AgencyValue05UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 84:
                    AgencyValue06UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 85:
                    AgencyValue07UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 86:
                    AgencyValue08UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 87:
                    AgencyFlag03CheckBox = (CheckBox)target;
                    AgencyFlag03CheckBox.Checked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    AgencyFlag03CheckBox.Unchecked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 88:
                    AgencyFlag04CheckBox = (CheckBox)target;
                    AgencyFlag04CheckBox.Checked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    AgencyFlag04CheckBox.Unchecked += new RoutedEventHandler(OnAgencyPreviewChanged);
                    break;
                case 89:
                    AgencyValue09UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 90:
                    AgencyValue10UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 91:
                    AgencyValue11UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 92:
                    AgencyValue12UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 93:
                    AgencyValue13UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 94:
                    AgencyValue14UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 95:
                    AgencyValue15UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 96:
                    AgencyValue16UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 97:
                    AgencyValue17UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 98:
                    AgencyValue18UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 99:
                    AgencyValue19UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 100:
                    AgencyValue20UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 101:
                    AgencyValue21UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 102:
                    AgencyValue22UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 103:
                    AgencyValue23UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 104:
                    AgencyValue24UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 105:
                    AgencyValue25UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 106:
                    AgencyValue26UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 107:
                    AgencyValue27UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 108:
                    AgencyValue28UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 109:
                    AgencyValue29UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 110:
                    AgencyValue30UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    break;
                case 111:
                    LayoutTab = (TabItem)target;
                    break;
                case 112:
                    LayoutModeComboBox = (ComboBox)target;
                    break;
                case 113:
                    LayoutSpacingComboBox = (ComboBox)target;
                    break;
                case 114:
                    DiagramNodeComboBox = (ComboBox)target;
                    DiagramNodeComboBox.SelectionChanged += new SelectionChangedEventHandler(OnDiagramNodeSelectionChanged);
                    break;
                case 115:
                    LayoutAlignComboBox = (ComboBox)target;
                    break;
                case 116:
                    LayoutStyleComboBox = (ComboBox)target;
                    break;
                case 117:
                    ShowLayoutGridCheckBox = (CheckBox)target;
                    break;
                case 118:
                    NodeIdComboBox = (ComboBox)target;
                    break;
                case 119:
                    LayoutGridTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 120:
                    SelectedNodeComboBox = (ComboBox)target;
                    break;
                case 121:
                    GridColumnsUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 122:
                    GridRowsUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 123:
                    GridSpacingUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 124:
                    GridOffsetUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 125:
                    GridAlignComboBox = (ComboBox)target;
                    break;
                case 126:
                    ShowDiagramHeadersCheckBox = (CheckBox)target;
                    break;
                case 127:
                    ShowDiagramLinksCheckBox = (CheckBox)target;
                    break;
                case 128:
                    ShowDiagramNodesCheckBox = (CheckBox)target;
                    break;
                case 129:
                    ShowDiagramLabelsCheckBox = (CheckBox)target;
                    break;
                case 130:
                    ShowDiagramBoxesCheckBox = (CheckBox)target;
                    break;
                case 131:
                    ShowDiagramArrowsCheckBox = (CheckBox)target;
                    break;
                case 132:
                    DiagramWidthUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 133:
                    DiagramHeightUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 134:
                    DiagramMarginUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 135:
                    DiagramPaddingUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 136:
                    DiagramScaleUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 137:
                    DiagramOffsetUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 138:
                    ShowDiagramAxesCheckBox = (CheckBox)target;
                    break;
                case 139:
                    DiagramTitleTextBox = (TextBox)target;
                    break;
                case 140:
                    DiagramRowHeightUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 141:
                    DiagramColumnWidthUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 142:
                    DiagramFontSizeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 143:
                    DiagramNoteTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 144:
                    ShowDiagramGridCheckBox = (CheckBox)target;
                    break;
                case 145:
                    ShowDiagramTicksCheckBox = (CheckBox)target;
                    break;
                case 146:
                    DiagramPrefixTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 147:
                    DiagramSuffixTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 148:
                    DiagramCaptionTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 149:
                    ShowNodeNamesCheckBox = (CheckBox)target;
                    break;
                case 150:
                    ShowNodeIdsCheckBox = (CheckBox)target;
                    break;
                case 151:
                    NodeColorModeComboBox = (ComboBox)target;
                    break;
                case 152:
                    ShowDiagramLegendCheckBox = (CheckBox)target;
                    break;
                case 153:
                    DiagramGroupBox = (GroupBox)target;
                    break;
                case 154:
                    DiagramMinZoomUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 155:
                    DiagramMaxZoomUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 156:
                    DiagramZoomComboBox = (ComboBox)target;
                    break;
                case 157:
                    DiagramOptionsGroupBox = (GroupBox)target;
                    break;
                case 158:
                    ShowDiagramCellsCheckBox = (CheckBox)target;
                    break;
                case 159:
                    DiagramFilterTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 160:
                    ColorTab = (TabItem)target;
                    break;
                case 161:
                    NodeFillColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 162:
                    NodeBorderColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 163:
                    ShowColorLegendCheckBox = (CheckBox)target;
                    break;
                case 164:
                    LinkFillColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 165:
                    LinkStrokeColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 166:
                    LabelFillColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 167:
                    LabelStrokeColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 168:
                    BoxFillColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 169:
                    BoxStrokeColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 170:
                    ArrowColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 171:
                    SpeedDiscreteRadio = (RadioButton)target;
                    SpeedDiscreteRadio.Checked += new RoutedEventHandler(OnSpeedLegendModeChanged);
                    break;
                case 172:
                    SpeedGradientRadio = (RadioButton)target;
                    SpeedGradientRadio.Checked += new RoutedEventHandler(OnSpeedLegendModeChanged);
                    SpeedGradientRadio.Unchecked += new RoutedEventHandler(OnSpeedLegendModeChanged);
                    break;
                case 173:
                    SpeedLegendBorder = (Border)target;
                    break;
                case 174:
                    SpeedLegendLabel1 = (TextBlock)target;
                    break;
                case 175:
                    SpeedLegendLabel2 = (TextBlock)target;
                    break;
                case 176:
                    SpeedLegendLabel3 = (TextBlock)target;
                    break;
                case 177:
                    SpeedLegendLabel4 = (TextBlock)target;
                    break;
                case 178:
                    SpeedLegendLabel5 = (TextBlock)target;
                    break;
                case 179:
                    SpeedLegendLabel6 = (TextBlock)target;
                    break;
                case 180:
                    SpeedThreshold1UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    SpeedThreshold1UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnSpeedLegendValueChanged);
                    break;
                case 181:
                    SpeedRangeColor1Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor1Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 182:
                    SpeedThreshold2UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    SpeedThreshold2UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnSpeedLegendValueChanged);
                    break;
                case 183:
                    SpeedRangeColor2Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor2Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 184:
                    SpeedThreshold3UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    SpeedThreshold3UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnSpeedLegendValueChanged);
                    break;
                case 185:
                    SpeedRangeColor3Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor3Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 186:
                    SpeedThreshold4UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    SpeedThreshold4UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnSpeedLegendValueChanged);
                    break;
                case 187:
                    SpeedRangeColor4Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor4Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 188:
                    SpeedThreshold5UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    SpeedThreshold5UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnSpeedLegendValueChanged);
                    break;
                case 189:
                    SpeedRangeColor5Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor5Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 190:
                    SpeedRangeColor6Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    SpeedRangeColor6Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnSpeedLegendColorChanged);
                    break;
                case 191:
                    DensityDiscreteRadio = (RadioButton)target;
                    DensityDiscreteRadio.Checked += new RoutedEventHandler(OnDensityLegendModeChanged);
                    break;
                case 192:
                    DensityGradientRadio = (RadioButton)target;
                    DensityGradientRadio.Checked += new RoutedEventHandler(OnDensityLegendModeChanged);
                    DensityGradientRadio.Unchecked += new RoutedEventHandler(OnDensityLegendModeChanged);
                    break;
                case 193:
                    DensityLegendBorder = (Border)target;
                    break;
                case 194:
                    DensityLegendLabel1 = (TextBlock)target;
                    break;
                case 195:
                    DensityLegendLabel2 = (TextBlock)target;
                    break;
                case 196:
                    DensityLegendLabel3 = (TextBlock)target;
                    break;
                case 197:
                    DensityLegendLabel4 = (TextBlock)target;
                    break;
                case 198:
                    DensityLegendLabel5 = (TextBlock)target;
                    break;
                case 199:
                    DensityLegendLabel6 = (TextBlock)target;
                    break;
                case 200:
                    DensityThreshold1UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    DensityThreshold1UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnDensityLegendValueChanged);
                    break;
                case 201:
                    DensityRangeColor1Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor1Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 202:
                    DensityThreshold2UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    DensityThreshold2UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnDensityLegendValueChanged);
                    break;
                case 203:
                    DensityRangeColor2Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor2Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 204:
                    DensityThreshold3UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    DensityThreshold3UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnDensityLegendValueChanged);
                    break;
                case 205:
                    DensityRangeColor3Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor3Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 206:
                    DensityThreshold4UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    DensityThreshold4UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnDensityLegendValueChanged);
                    break;
                case 207:
                    DensityRangeColor4Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor4Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 208:
                    DensityThreshold5UpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    DensityThreshold5UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnDensityLegendValueChanged);
                    break;
                case 209:
                    DensityRangeColor5Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor5Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 210:
                    DensityRangeColor6Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DensityRangeColor6Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnDensityLegendColorChanged);
                    break;
                case 211:
                    ThroughputLegendBorder = (Border)target;
                    break;
                case 212:
                    ThroughputLegendLabel1 = (TextBlock)target;
                    break;
                case 213:
                    ThroughputLegendLabel2 = (TextBlock)target;
                    break;
                case 214:
                    ThroughputLegendLabel3 = (TextBlock)target;
                    break;
                case 215:
                    ThroughputLegendLabel4 = (TextBlock)target;
                    break;
                case 216:
                    ThroughputLegendLabel5 = (TextBlock)target;
                    break;
                case 217:
                    ThroughputLegendLabel6 = (TextBlock)target;
                    break;
                case 218:
                    ThroughputThreshold1UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    ThroughputThreshold1UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 219:
                    ThroughputRatioColor1Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    ThroughputRatioColor1Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 220:
                    ThroughputThreshold2UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    ThroughputThreshold2UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 221:
                    ThroughputRatioColor2Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    ThroughputRatioColor2Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 222:
                    ThroughputThreshold3UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    ThroughputThreshold3UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 223:
                    ThroughputRatioColor3Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    ThroughputRatioColor3Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 224:
                    ThroughputThreshold4UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    ThroughputThreshold4UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 225:
                    ThroughputRatioColor4Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    ThroughputRatioColor4Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 226:
                    ThroughputRatioColor5Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    ThroughputRatioColor5Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 227:
                    DemandLegendBorder = (Border)target;
                    break;
                case 228:
                    DemandLegendLabel1 = (TextBlock)target;
                    break;
                case 229:
                    DemandLegendLabel2 = (TextBlock)target;
                    break;
                case 230:
                    DemandLegendLabel3 = (TextBlock)target;
                    break;
                case 231:
                    DemandLegendLabel4 = (TextBlock)target;
                    break;
                case 232:
                    DemandLegendLabel5 = (TextBlock)target;
                    break;
                case 233:
                    DemandLegendLabel6 = (TextBlock)target;
                    break;
                case 234:
                    DemandThreshold1UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    DemandThreshold1UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 235:
                    DemandRatioColor1Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DemandRatioColor1Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 236:
                    DemandThreshold2UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    DemandThreshold2UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 237:
                    DemandRatioColor2Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DemandRatioColor2Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 238:
                    DemandThreshold3UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    DemandThreshold3UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 239:
                    DemandRatioColor3Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DemandRatioColor3Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 240:
                    DemandThreshold4UpDown = (Xceed.Wpf.Toolkit.DoubleUpDown)target;
                    DemandThreshold4UpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(OnRatioLegendValueChanged);
                    break;
                case 241:
                    DemandRatioColor4Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DemandRatioColor4Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 242:
                    DemandRatioColor5Picker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    DemandRatioColor5Picker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 243:
                    LevelOfServiceBorder = (Border)target;
                    break;
                case 244:
                    LevelOfServiceAPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceAPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 245:
                    LevelOfServiceBPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceBPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 246:
                    LevelOfServiceCPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceCPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 247:
                    LevelOfServiceDPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceDPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 248:
                    LevelOfServiceEPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceEPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 249:
                    LevelOfServiceFPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    LevelOfServiceFPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color?>(OnRatioLegendColorChanged);
                    break;
                case 250:
                    AdvancedTab = (TabItem)target;
                    break;
                case 251:
                    HeaderCountUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 252:
                    HeaderIndexUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 253:
                    RowCountUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 254:
                    RowIndexUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 255:
                    ColumnCountUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 256:
                    ColumnIndexUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 257:
                    CellWidthUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 258:
                    CellHeightUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 259:
                    ShowHeaderCheckBox = (CheckBox)target;
                    break;
                case 260:
                    HeaderMarginUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 261:
                    ShowFooterCheckBox = (CheckBox)target;
                    break;
                case 262:
                    FooterMarginUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 263:
                    ShowAxisCheckBox = (CheckBox)target;
                    break;
                case 264:
                    AxisMarginUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 265:
                    ShowTickCheckBox = (CheckBox)target;
                    break;
                case 266:
                    TickCountUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 267:
                    HeaderAlignComboBox = (ComboBox)target;
                    break;
                case 268:
                    FooterAlignComboBox = (ComboBox)target;
                    break;
                case 269:
                    TickAlignComboBox = (ComboBox)target;
                    break;
                case 270:
                    TickSizeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 271:
                    TickLabelTextBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
                    break;
                case 272:
                    TickOffsetUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 273:
                    TickSpacingUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 274:
                    TickLengthUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 275:
                    ExtraTab = (TabItem)target;
                    break;
                case 276:
                    HeaderModeComboBox = (ComboBox)target;
                    break;
                case 277:
                    FooterModeComboBox = (ComboBox)target;
                    break;
                case 278:
                    AxisModeComboBox = (ComboBox)target;
                    break;
                case 279:
                    HeaderSizeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 280:
                    FooterSizeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 281:
                    AxisSizeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
                    break;
                case 282:
                    TickModeComboBox = (ComboBox)target;
                    break;
                case 283:
                    HeaderColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 284:
                    FooterColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 285:
                    GridColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 286:
                    AxisColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 287:
                    TickColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 288:
                    TextColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 289:
                    BackgroundColorPicker = (Xceed.Wpf.Toolkit.ColorPicker)target;
                    break;
                case 290:
                    ActionPanel = (DockPanel)target;
                    break;
                case 291:
                    ApplyTabButton = (Button)target;
                    ApplyTabButton.Click += new RoutedEventHandler(OnResetTabClick);
                    break;
                case 292:
                    ResetDefaultsButton = (Button)target;
                    ResetDefaultsButton.Click += new RoutedEventHandler(OnResetDefaultsClick);
                    break;
                case 293:
                    SaveSettingsButton = (Button)target;
                    SaveSettingsButton.Click += new RoutedEventHandler(OnSaveClick);
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
