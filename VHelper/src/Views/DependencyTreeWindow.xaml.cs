/*
 * Runs a modal settings dialog that edits a working copy of the user settings and an edited copy
 * of the session's VHelperFile, and writes both back only when OK passes every check. The
 * constructor seeds the working Settings from the saved user-scoped values, takes two copies of
 * the session's file (one to edit, one kept for comparison), loads the evaluation time windows,
 * then builds the driving-behaviour range editors in code before filling the previews and
 * summaries. The range editors are indexed by section name, so the agency preview, validation and
 * GetEditor all find them there. Reset walks a tab's bindings and restores defaults from a fresh
 * Settings and a fresh VHelperFile. The flags isInitializing and isUpdating mute change handlers
 * while the code itself is setting values.
 */
using System;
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
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;
using VHelper.Properties;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;

namespace Views
{
    public sealed partial class DependencyTreeWindow : Window
    {
        /// <summary>
        /// Set while the agency combos are filled or an agency preset is saved, so the Checked,
        /// Unchecked and SelectionChanged handlers routed to OnRefreshRequested don't rebuild the
        /// preview partway through; RefreshAgencyDetails is called once afterwards instead.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Section name to a two-element array: index 0 is the lower-bound editor, index 1 the
        /// upper-bound editor. BuildParameterGrid fills it for every default parameter, so lookups
        /// by a default parameter's section name always find an entry.
        /// </summary>
        private readonly Dictionary<string, DoubleUpDown[]> doubleUpDownsByKey;

        /// <summary>
        /// Section name to the two check boxes built by CreateCheckBoxRow. The setting behind index
        /// 0 makes the lower/upper comparison strict in ValidateParameterPairs, and the one behind
        /// index 1 disables the upper editor and lets validation skip it.
        /// </summary>
        private readonly Dictionary<string, CheckBox[]> checkBoxesByKey;

        /// <summary>
        /// Layout and range table for each behaviour parameter, keyed by section name. For example,
        /// a spec of (2, 6, …, 1.0, 1000.0, null, …) places its row on the third grid at row 6,
        /// limits both editors to 1 to 1000 and keeps the control's default step. A spec with an
        /// enable path also takes the row below it for its check boxes, which is why grids A and B
        /// have a gap at row 1.
        /// </summary>
        private static readonly Dictionary<string, ParameterSpec> parameterSpecs = new Dictionary<string, ParameterSpec>
        {
            [LocalizedStrings.GetString(1924552808)] = CreateParameterSpec(0, 0, LocalizedStrings.GetString(1924333527), 0.0, 100.0, 0.1, LocalizedStrings.GetString(1924532095), LocalizedStrings.GetString(1924333516), LocalizedStrings.GetString(1924333329)),
            [LocalizedStrings.GetString(1924553036)] = CreateParameterSpec(0, 2, LocalizedStrings.GetString(1924333315), 0.0, 100.0, 0.1, null, LocalizedStrings.GetString(1924333436), null),
            [LocalizedStrings.GetString(1924553398)] = CreateParameterSpec(0, 3, LocalizedStrings.GetString(1924333400), 0.0, 100.0, 0.1, LocalizedStrings.GetString(1924532095), LocalizedStrings.GetString(1924317361), null),
            [LocalizedStrings.GetString(1924562290)] = CreateParameterSpec(1, 0, LocalizedStrings.GetString(1924317338), 0.0, 100.0, 0.1, LocalizedStrings.GetString(1924532095), LocalizedStrings.GetString(1924317437), LocalizedStrings.GetString(1924317383)),
            [LocalizedStrings.GetString(1924562278)] = CreateParameterSpec(1, 2, LocalizedStrings.GetString(1924317238), 0.0, 100.0, 0.1, null, LocalizedStrings.GetString(1924317218), null),
            [LocalizedStrings.GetString(1924562263)] = CreateParameterSpec(1, 3, LocalizedStrings.GetString(1924317198), 0.0, 100.0, 0.1, null, LocalizedStrings.GetString(1924317285), null, false),
            [LocalizedStrings.GetString(1924562840)] = CreateParameterSpec(2, 1, LocalizedStrings.GetString(1924317263), -20.0, 0.0, 0.5, LocalizedStrings.GetString(1924317588), LocalizedStrings.GetString(1924317592), null),
            [LocalizedStrings.GetString(1924562730)] = CreateParameterSpec(2, 2, LocalizedStrings.GetString(1924317665), 1.0, 1000.0, null, null, LocalizedStrings.GetString(1924317503), null),
            [LocalizedStrings.GetString(1924546731)] = CreateParameterSpec(2, 3, LocalizedStrings.GetString(1924317557), -20.0, 0.0, 0.5, LocalizedStrings.GetString(1924317588), LocalizedStrings.GetString(1924317529), null),
            [LocalizedStrings.GetString(1924562927)] = CreateParameterSpec(2, 5, LocalizedStrings.GetString(1924317857), -20.0, 0.0, 0.5, LocalizedStrings.GetString(1924317588), LocalizedStrings.GetString(1924317832), null),
            [LocalizedStrings.GetString(1924562782)] = CreateParameterSpec(2, 6, LocalizedStrings.GetString(1924317916), 1.0, 1000.0, null, null, LocalizedStrings.GetString(1924317716), null),
            [LocalizedStrings.GetString(1924546789)] = CreateParameterSpec(2, 7, LocalizedStrings.GetString(1924317801), -20.0, 0.0, 0.5, LocalizedStrings.GetString(1924317588), LocalizedStrings.GetString(1924318143), null),
            [LocalizedStrings.GetString(1924546581)] = CreateParameterSpec(2, 9, LocalizedStrings.GetString(1924318082), 0.0, 100.0, 0.1, LocalizedStrings.GetString(1924532095), LocalizedStrings.GetString(1924318179), null),
            [LocalizedStrings.GetString(1924546993)] = CreateParameterSpec(2, 10, LocalizedStrings.GetString(1924318157), 0.0, 1.0, 0.05, null, LocalizedStrings.GetString(1924317969), null),
            [LocalizedStrings.GetString(1924546945)] = CreateParameterSpec(2, 11, LocalizedStrings.GetString(1924318072), -20.0, 0.0, 0.5, LocalizedStrings.GetString(1924317588), LocalizedStrings.GetString(1924318388), null)
        };

        /// <summary>
        /// The session the dialog was opened for. The constructor rejects null, so later code calls
        /// it without checking.
        /// </summary>
        private readonly NetworkSession projectSource;

        /// <summary>
        /// Working copy of the settings and the window's DataContext. Controls bind to it, and
        /// nothing reaches Settings.Default until OnOkClicked copies it back.
        /// </summary>
        private readonly Settings editedSettings;

        /// <summary>
        /// True only during the constructor, so the XAML ValueChanged handlers on the period
        /// editors ignore the initial value assignments.
        /// </summary>
        private bool isInitializing;

        /// <summary>
        /// The copy the dialog edits. It is null when the session has no helper file, and every use
        /// goes through a null check or the null-conditional operator.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly VHelperFile helperFile;

        /// <summary>
        /// The session's own file. CommitChanges writes into it only when OK is accepted.
        /// </summary>
        private readonly VHelperFile sourceFile;

        /// <summary>
        /// A second CopyForEditing result made before any edits. CommitChanges hands it to
        /// ApplyEditedValues along with the edited copy.
        /// </summary>
        private readonly VHelperFile originalCopy;

        /// <summary>
        /// Layout text kept apart from the file and copied back to sourceFile in CommitChanges. It
        /// starts as an empty string when there is no file.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string nodeDiagramLayoutGrid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string selectedNodeIdsToDraw;

        /// <summary>
        /// Evaluation windows built once by LoadTimeGroups. Only the private setters assign them,
        /// so they keep the values from when the dialog opened.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TimeWindow> dataCollectionTimes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TimeWindow> linkEvalTimes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TimeWindow> nodeEvalTimes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TimeWindow> queueCounterTimes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TimeWindow> travelTimes;

        /// <summary>
        /// User-scoped setting names reset with the general tab. SaveTabBindings adds the whole set
        /// even when no control on the tab is found bound to a name, so every listed setting goes
        /// back to its default.
        /// </summary>
        private static readonly HashSet<string> generalTabSettings = new HashSet<string>
        {
            LocalizedStrings.GetString(1924318365),
            LocalizedStrings.GetString(1924318454),
            LocalizedStrings.GetString(1924318417),
            LocalizedStrings.GetString(1924318409),
            LocalizedStrings.GetString(1924318252),
            LocalizedStrings.GetString(1924318213),
            LocalizedStrings.GetString(1924318329),
            LocalizedStrings.GetString(1924318290),
            LocalizedStrings.GetString(1924318281),
            LocalizedStrings.GetString(1924318627),
            LocalizedStrings.GetString(1924318593),
            LocalizedStrings.GetString(1924318690),
            LocalizedStrings.GetString(1924318668),
            LocalizedStrings.GetString(1924318485)
        };

        /// <summary>
        /// The only user-scoped settings the routing tab resets.
        /// </summary>
        private static readonly HashSet<string> routingTabSettings = new HashSet<string>
        {
            LocalizedStrings.GetString(1924535187),
            LocalizedStrings.GetString(1924318588)
        };

        /// <summary>
        /// The user-scoped settings the advanced tab resets. Any other setting bound there keeps
        /// its value.
        /// </summary>
        private static readonly HashSet<string> advancedTabSettings = new HashSet<string>
        {
            LocalizedStrings.GetString(1924318551),
            LocalizedStrings.GetString(1924318538),
            LocalizedStrings.GetString(1924318894),
            LocalizedStrings.GetString(1924318860),
            LocalizedStrings.GetString(1924318948),
            LocalizedStrings.GetString(1924318943),
            LocalizedStrings.GetString(1924318775),
            LocalizedStrings.GetString(1924318765),
            LocalizedStrings.GetString(1924318749),
            LocalizedStrings.GetString(1924318729),
            LocalizedStrings.GetString(1924318821),
            LocalizedStrings.GetString(1924318801),
            LocalizedStrings.GetString(1924318799),
            LocalizedStrings.GetString(1924319141)
        };

        /// <summary>
        /// Helper-file property names the routing tab resets, checked by IsEnabledOnTab.
        /// </summary>
        private static readonly HashSet<string> routingTabFileProperties = new HashSet<string>
        {
            LocalizedStrings.GetString(1924319122),
            LocalizedStrings.GetString(1924319219),
            LocalizedStrings.GetString(1924319210)
        };

        /// <summary>
        /// Helper-file property names the detector tab resets. Detector controls bound to other
        /// file properties are left alone.
        /// </summary>
        private static readonly HashSet<string> detectorTabFileProperties = new HashSet<string>
        {
            LocalizedStrings.GetString(1924319174),
            LocalizedStrings.GetString(1924319009),
            LocalizedStrings.GetString(1924318978),
            LocalizedStrings.GetString(1924319072),
            LocalizedStrings.GetString(1924319043),
            LocalizedStrings.GetString(1924319406),
            LocalizedStrings.GetString(1924319370),
            LocalizedStrings.GetString(1924319446),
            LocalizedStrings.GetString(1924319436),
            LocalizedStrings.GetString(1924319273),
            LocalizedStrings.GetString(1924319349),
            LocalizedStrings.GetString(1924319337),
            LocalizedStrings.GetString(1924319305),
            LocalizedStrings.GetString(1924319637),
            LocalizedStrings.GetString(1924319729),
            LocalizedStrings.GetString(1924319708)
        };

        /// <summary>
        /// Exposes the edited copy that file-bound controls show and change. SaveTabBindings resets
        /// properties on this object, and UpdateStatusText reads from it.
        /// </summary>
        public VHelperFile VHelperFile
        {
            get
            {
                return helperFile;
            }
        }

        public string NodeDiagramLayoutGrid
        {
            get
            {
                return nodeDiagramLayoutGrid;
            }
            set
            {
                nodeDiagramLayoutGrid = value;
            }
        }

        public string SelectedNodeIdsToDraw
        {
            get
            {
                return selectedNodeIdsToDraw;
            }
            set
            {
                selectedNodeIdsToDraw = value;
            }
        }

        public List<TimeWindow> DataCollectionTimes
        {
            get
            {
                return dataCollectionTimes;
            }
            private set
            {
                dataCollectionTimes = value;
            }
        }

        public List<TimeWindow> LinkEvalTimes
        {
            get
            {
                return linkEvalTimes;
            }
            private set
            {
                linkEvalTimes = value;
            }
        }

        public List<TimeWindow> NodeEvalTimes
        {
            get
            {
                return nodeEvalTimes;
            }
            private set
            {
                nodeEvalTimes = value;
            }
        }

        public List<TimeWindow> QueueCounterTimes
        {
            get
            {
                return queueCounterTimes;
            }
            private set
            {
                queueCounterTimes = value;
            }
        }

        public List<TimeWindow> TravelTimes
        {
            get
            {
                return travelTimes;
            }
            private set
            {
                travelTimes = value;
            }
        }

        /// <summary>
        /// Works out whether the session has a network file and passes that on. A null session
        /// yields false here, and the other constructor then throws ArgumentNullException.
        /// </summary>
        internal DependencyTreeWindow(NetworkSession session)
            : this(session, session?.HasNetworkFile() == true)
        {
        }

        /// <summary>
        /// The order below matters. The working settings and DataContext must exist before
        /// InitializeComponent so XAML bindings resolve, and the parameter grids need the named
        /// grids that InitializeComponent creates.
        /// </summary>
        internal DependencyTreeWindow(NetworkSession session, bool hasNetworkFile)
        {
            doubleUpDownsByKey = new Dictionary<string, DoubleUpDown[]>();
            checkBoxesByKey = new Dictionary<string, CheckBox[]>();
            isInitializing = true;
            projectSource = (session ?? throw new ArgumentNullException(LocalizedStrings.GetString(1924333538)));
            // The nested assignment stores the session's file in sourceFile and then copies it.
            // When GetHelperFile returns null, all three file fields stay null.
            originalCopy = (sourceFile = session.GetHelperFile())?.CopyForEditing();
            helperFile = sourceFile?.CopyForEditing();
            NodeDiagramLayoutGrid = (sourceFile?.NodeDiagramLayoutGrid ?? string.Empty);
            SelectedNodeIdsToDraw = (sourceFile?.SelectedNodeIdsToDraw ?? string.Empty);
            // Runs before the controls exist and depends only on the session's network and file.
            LoadTimeGroups();
            editedSettings = new Settings();
            CopyUserSettings(Settings.Default, editedSettings);
            if (string.IsNullOrEmpty(editedSettings.MapTurnSource))
            {
                editedSettings.MapTurnSource = ((editedSettings.NodeDiagramLabel == LocalizedStrings.GetString(1924535807)) ? LocalizedStrings.GetString(1924572620) : LocalizedStrings.GetString(1924300238));
            }
            if (string.IsNullOrEmpty(editedSettings.MapTurnEvaluationMetric))
            {
                editedSettings.MapTurnEvaluationMetric = ((editedSettings.NodeDiagramLabel == LocalizedStrings.GetString(1924535807)) ? LocalizedStrings.GetString(1924535688) : editedSettings.NodeDiagramLabel);
            }
            if (editedSettings.NodeDiagramLabel == LocalizedStrings.GetString(1924535807))
            {
                editedSettings.NodeDiagramLabel = LocalizedStrings.GetString(1924535688);
            }
            base.DataContext = editedSettings;
            InitializeComponent();
            InitializeAgencies();
            ApplyComboStyles();
            // Keeps the window inside the work area with a 32-pixel margin, capping height at
            // 1000. With a work area 900 high, MaxHeight is 868, and MinHeight and Height are then
            // clamped to no more than 868 so the minimum cannot exceed the maximum.
            base.MaxHeight = Math.Min(1000.0, SystemParameters.WorkArea.Height - 32);
            base.MaxWidth = SystemParameters.WorkArea.Width - 32;
            base.MinHeight = Math.Min(base.MinHeight, base.MaxHeight);
            base.MinWidth = Math.Min(base.MinWidth, base.MaxWidth);
            base.Height = Math.Min(base.Height, base.MaxHeight);
            base.Width = Math.Min(base.Width, base.MaxWidth);
            // Both radios are set, so exactly one ends up checked. Each fires
            // OnMapTurnRadioChecked, which writes MapTurnSource back to the value it already
            // holds.
            useMapTurnRadio.IsChecked = editedSettings.MapTurnSource == LocalizedStrings.GetString(1924572620);
            useDefaultTurnRadio.IsChecked = editedSettings.MapTurnSource != LocalizedStrings.GetString(1924572620);
            periodStartUpDown.Value = VHelperFile?.WorkingPeriodStartTime;
            // The end must be at least one second after the start. With a start of 900 and no
            // InputEndTime, Minimum becomes 901 and Value becomes max(3600, 901) = 3600. With
            // InputEndTime 600, Value is raised to 901.
            periodEndUpDown.Minimum = periodStartUpDown.Value.GetValueOrDefault() + 1;
            periodEndUpDown.Value = Math.Max((VHelperFile?.InputEndTime ?? 3600), periodEndUpDown.Minimum.Value);
            // Cleared before the previews below are built, so later user edits of the start
            // trigger the start-change rule in OnStartTimeChanged.
            isInitializing = false;
            UpdateRoutingPreview();
            PopulateDataGrid();
            UpdateRoutingSummary();
            foreach (SettingEditor editor in GetIntegerGroups())
            {
                editor.RefreshPreview();
            }
            UpdateStatusText();
            // Without a network file, the controls bound to file properties and both period
            // editors are disabled, each with an explanatory tooltip.
            if (!hasNetworkFile)
            {
                DisableLinkedControls();
            }
        }

        /// <summary>
        /// Fills a ParameterSpec. enableBindingPath is later shown as caption text for the
        /// check-box row, and showTrailingLabel decides whether column 3 gets the separator label.
        /// </summary>
        private static ParameterSpec CreateParameterSpec(int gridIndex, int row, string label, double minimum, double maximum, double? increment, string unitPath, string description, string enableBindingPath, bool showTrailingLabel = true)
        {
            return new ParameterSpec
            {
                gridIndex = gridIndex,
                row = row,
                label = label,
                minimum = minimum,
                maximum = maximum,
                increment = increment,
                unitPath = unitPath,
                description = description,
                enableBindingPath = enableBindingPath,
                showTrailingLabel = showTrailingLabel
            };
        }

        /// <summary>
        /// Builds the range editors first, because the ValueChanged hookup below and
        /// RefreshAgencyDetails both read doubleUpDownsByKey.
        /// </summary>
        private void InitializeAgencies()
        {
            BuildParameterGrid();
            isUpdating = true;
            agencyCombo.ItemsSource = DrivingBehaviorCatalog.DrivingBehaviorAgencies;
            // Single throws when no agency, or more than one, has the chosen id, so the catalog
            // must hold exactly one match.
            agencyCombo.SelectedItem = DrivingBehaviorCatalog.DrivingBehaviorAgencies.Single((DrivingBehaviorAgency agency) => agency.Id == LocalizedStrings.GetString(1924320245));
            agencyModeCombo.SelectedIndex = 0;
            isUpdating = false;
            // Flattens every lower and upper editor and subscribes each to the queue-status
            // refresh.
            foreach (DoubleUpDown item in from pair in doubleUpDownsByKey.Values
                                          from upDown in pair
                                          select upDown)
            {
                item.ValueChanged += OnNumericValueChanged;
            }
            RefreshAgencyDetails();
        }

        /// <summary>
        /// For each default parameter, places one row on its spec's grid: column 0 label, 1 lower
        /// editor, 2 lower unit, 3 separator label, 4 upper editor, 5 upper unit. Because the loop
        /// runs over DefaultParameters, every catalog parameter needs a spec entry.
        /// </summary>
        private void BuildParameterGrid()
        {
            Grid[] grids = new Grid[3] { parameterGridA, parameterGridB, parameterGridC };
            IValueConverter unitConverter = (IValueConverter)FindResource(LocalizedStrings.GetString(1924319551));
            IReadOnlyList<BehaviorParameter> defaultParameters = DrivingBehaviorCatalog.DefaultParameters;
            foreach (BehaviorParameter parameter in defaultParameters)
            {
                string key = parameter.GetSectionName();
                if (!parameterSpecs.TryGetValue(key, out ParameterSpec spec))
                {
                    // A parameter missing from parameterSpecs stops construction with
                    // InvalidOperationException rather than leaving a row with no editor.
                    throw new InvalidOperationException(LocalizedStrings.GetString(1924319505) + key + LocalizedStrings.GetString(1924545334));
                }
                Grid grid = grids[spec.gridIndex];
                // The lower and upper editors bind to the section name plus two different
                // suffixes. The binding path is relative to the inherited DataContext, so they
                // edit the matching properties of editedSettings.
                DoubleUpDown lowerUpDown = CreateDoubleUpDown(key + LocalizedStrings.GetString(1924552775), spec, LocalizedStrings.GetString(1924319595));
                DoubleUpDown upperUpDown = CreateDoubleUpDown(key + LocalizedStrings.GetString(1924553140), spec, LocalizedStrings.GetString(1924319583));
                if (spec.enableBindingPath != null)
                {
                    // The upper editor gets a style that disables it while the key's matching
                    // option setting is true. This is the same setting that makes
                    // ValidateParameterPairs skip the upper value.
                    upperUpDown.Style = CreateEnabledStyle(key);
                }
                doubleUpDownsByKey[key] = new DoubleUpDown[2] { lowerUpDown, upperUpDown };
                PlaceInGrid(grid, new Label
                {
                    Content = spec.label
                }, spec.row, 0);
                PlaceInGrid(grid, lowerUpDown, spec.row, 1);
                if (spec.unitPath != null)
                {
                    PlaceInGrid(grid, CreateUnitLabel(lowerUpDown, spec.unitPath, unitConverter), spec.row, 2);
                }
                if (spec.showTrailingLabel)
                {
                    PlaceInGrid(grid, new Label
                    {
                        Content = LocalizedStrings.GetString(1924415751)
                    }, spec.row, 3);
                }
                PlaceInGrid(grid, upperUpDown, spec.row, 4);
                if (spec.enableBindingPath != null)
                {
                    StackPanel stackPanel = CreateCheckBoxRow(key, spec.enableBindingPath);
                    Grid.SetColumnSpan(stackPanel, 6);
                    // The check-box row goes one row below the editors and spans all six columns.
                    // The spec table leaves that row free.
                    PlaceInGrid(grid, stackPanel, spec.row + 1, 0);
                }
                if (spec.unitPath != null)
                {
                    PlaceInGrid(grid, CreateUnitLabel(upperUpDown, spec.unitPath, unitConverter), spec.row, 5);
                }
            }
        }

        /// <summary>
        /// Sets the attached Grid.Row and Grid.Column, then adds the element as a child of the
        /// grid.
        /// </summary>
        private static void PlaceInGrid(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        /// <summary>
        /// The binding has no source of its own, so it takes effect once the editor joins the
        /// visual tree and inherits the window's DataContext.
        /// </summary>
        private static DoubleUpDown CreateDoubleUpDown(string bindingPath, ParameterSpec spec, string toolTipPrefix)
        {
            DoubleUpDown doubleUpDown = new DoubleUpDown
            {
                Minimum = spec.minimum,
                Maximum = spec.maximum
            };
            if (spec.increment.HasValue)
            {
                doubleUpDown.Increment = spec.increment;
            }
            // The tooltip is built from the lower/upper prefix, a separator, the spec's
            // description and a closing string.
            doubleUpDown.ToolTip = toolTipPrefix + LocalizedStrings.GetString(1924319555) + spec.description + LocalizedStrings.GetString(1924545334);
            doubleUpDown.SetBinding(DoubleUpDown.ValueProperty, new Binding(bindingPath));
            return doubleUpDown;
        }

        /// <summary>
        /// Binds the label's content to a property of the given editor rather than to the settings,
        /// and passes unitPath as the converter parameter. The unit text therefore follows that
        /// editor.
        /// </summary>
        private static Label CreateUnitLabel(DoubleUpDown source, string unitPath, IValueConverter converter)
        {
            Label label = new Label
            {
                FontStyle = FontStyles.Italic
            };
            label.SetBinding(ContentControl.ContentProperty, new Binding(LocalizedStrings.GetString(1924593443))
            {
                Source = source,
                Converter = converter,
                ConverterParameter = unitPath
            });
            return label;
        }

        /// <summary>
        /// Builds a style whose DataTrigger sets IsEnabled to false when key plus the disable
        /// suffix is true. When the setting is false the editor keeps its normal enabled state.
        /// </summary>
        private static Style CreateEnabledStyle(string key)
        {
            DataTrigger trigger = new DataTrigger
            {
                Binding = new Binding(key + LocalizedStrings.GetString(1924553125)),
                Value = true
            };
            trigger.Setters.Add(new Setter(UIElement.IsEnabledProperty, false));
            Style style = new Style(typeof(DoubleUpDown));
            style.Triggers.Add(trigger);
            return style;
        }

        /// <summary>
        /// Registers the pair in checkBoxesByKey in the order RefreshAgencyDetails reads it: first
        /// the box bound to the strict-order suffix, then the one bound to the disable-upper
        /// suffix.
        /// </summary>
        private StackPanel CreateCheckBoxRow(string key, string caption)
        {
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(6.0, 2.0, 0.0, 6.0)
            };
            panel.Children.Add(new TextBlock
            {
                Text = caption,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
            });
            CheckBox checkBox = CreateCheckBox(key + LocalizedStrings.GetString(1924553117), LocalizedStrings.GetString(1924319909), LocalizedStrings.GetString(1924319891));
            CheckBox checkBox2 = CreateCheckBox(key + LocalizedStrings.GetString(1924553125), LocalizedStrings.GetString(1924319946), LocalizedStrings.GetString(1924319777));
            checkBox2.Margin = new Thickness(12.0, 0.0, 0.0, 0.0);
            panel.Children.Add(checkBox);
            panel.Children.Add(checkBox2);
            checkBoxesByKey[key] = new CheckBox[2] { checkBox, checkBox2 };
            return panel;
        }

        /// <summary>
        /// TwoWay binding with PropertyChanged writes each click to editedSettings at once, so
        /// ValidateParameterPairs and the upper editor's disabling trigger see it straight away.
        /// The Checked and Unchecked hooks then refresh the agency preview.
        /// </summary>
        private CheckBox CreateCheckBox(string bindingPath, string content, string toolTip)
        {
            CheckBox checkBox = new CheckBox
            {
                Content = content,
                ToolTip = toolTip
            };
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(bindingPath)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            checkBox.Checked += OnRefreshRequested;
            checkBox.Unchecked += OnRefreshRequested;
            return checkBox;
        }

        /// <summary>
        /// Returns the lower (false) or upper (true) editor for a section name. An unknown key
        /// throws KeyNotFoundException.
        /// </summary>
        internal FrameworkElement GetEditor(string key, bool upper)
        {
            return doubleUpDownsByKey[key][upper ? 1 : 0];
        }

        private void OnRefreshRequested(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                RefreshAgencyDetails();
            }
        }

        /// <summary>
        /// Builds a throw-away Settings holding the values now shown in the editors and check
        /// boxes, so the preview rows compare the agency's values with what is on screen, not with
        /// what was saved. It does nothing until the combos and grid exist and a mode is chosen.
        /// </summary>
        private void RefreshAgencyDetails()
        {
            Settings settingsSnapshot;
            DrivingBehaviorAgency agency = agencyCombo?.SelectedItem as DrivingBehaviorAgency;
            if (agency == null || agencyModeCombo.SelectedIndex < 0 || agencyRowsGrid == null)
            {
                return;
            }
            // Mode index 1 selects the alternative parameter set. Any other index selects the
            // standard set.
            IReadOnlyList<BehaviorParameter> parameters = DrivingBehaviorCatalog.BuildParameters(agency.Id, agencyModeCombo.SelectedIndex == 1);
            settingsSnapshot = new Settings();
            foreach (BehaviorParameter item in parameters.Where(IsEditableParameter))
            {
                DoubleUpDown[] upDowns = doubleUpDownsByKey[item.GetSectionName()];
                // An empty editor falls back to the working setting. For example, a cleared lower
                // editor whose setting is 2.5 is previewed as 2.5.
                settingsSnapshot[item.GetSectionName() + LocalizedStrings.GetString(1924552775)] = upDowns[0].Value ?? (double)editedSettings[item.GetSectionName() + LocalizedStrings.GetString(1924552775)];
                settingsSnapshot[item.GetSectionName() + LocalizedStrings.GetString(1924553140)] = upDowns[1].Value ?? (double)editedSettings[item.GetSectionName() + LocalizedStrings.GetString(1924553140)];
            }
            foreach (KeyValuePair<string, CheckBox[]> item2 in checkBoxesByKey)
            {
                settingsSnapshot[item2.Key + LocalizedStrings.GetString(1924553117)] = item2.Value[0].IsChecked == true;
                settingsSnapshot[item2.Key + LocalizedStrings.GetString(1924553125)] = item2.Value[1].IsChecked == true;
            }
            agencyRowsGrid.ItemsSource = (from parameter in parameters
                                          select CreatePreviewRow(settingsSnapshot, parameter)).ToList();
            agencySourceText.Text = LocalizedStrings.GetString(1924319847) + agency.SourceNote;
            HyperlinkText.SetInlinesSource(agencyGuideText, LocalizedStrings.GetString(1924320244) + agency.GuideUrl + LocalizedStrings.GetString(1924536465));
        }

        /// <summary>
        /// Writes the selected agency's preset into editedSettings. Bindings then update the
        /// editors and check boxes, and any Checked or Unchecked handlers that fire are muted by
        /// isUpdating.
        /// </summary>
        private void OnApplyAgencyClicked(object sender, RoutedEventArgs e)
        {
            if (!(agencyCombo.SelectedItem is DrivingBehaviorAgency agency))
            {
                return;
            }
            bool alternativeMode = agencyModeCombo.SelectedIndex == 1;
            isUpdating = true;
            try
            {
                // The finally clears isUpdating even if the save throws, so later refreshes are
                // not blocked. In that case the status text below is not updated.
                DrivingBehaviorCatalog.SaveParameters(editedSettings, agency.Id, alternativeMode);
            }
            finally
            {
                isUpdating = false;
            }
            RefreshAgencyDetails();
            agencyStatusText.Text = agency.Name + LocalizedStrings.GetString(1924320030);
        }

        /// <summary>
        /// Checks each default parameter's lower and upper editors in catalog order and reports
        /// only the first bad pair. The lower value must always be finite. The upper value is
        /// checked only when it is not disabled, and it must be finite and not below the lower
        /// value, or strictly above it when strict order is on.
        /// </summary>
        private bool ValidateParameterPairs()
        {
            IReadOnlyList<BehaviorParameter> defaultParameters = DrivingBehaviorCatalog.DefaultParameters;
            foreach (BehaviorParameter parameter in defaultParameters)
            {
                double? lower = doubleUpDownsByKey[parameter.GetSectionName()][0].Value;
                double? upper = doubleUpDownsByKey[parameter.GetSectionName()][1].Value;
                // Only these two sections have the option check boxes. For the others the
                // short-circuit skips both settings lookups, so upperDisabled and strictOrder stay
                // false.
                bool hasOptions = parameter.GetSectionName() == LocalizedStrings.GetString(1924552808) || parameter.GetSectionName() == LocalizedStrings.GetString(1924562290);
                bool upperDisabled = hasOptions && (bool)editedSettings[parameter.GetSectionName() + LocalizedStrings.GetString(1924553125)];
                bool strictOrder = hasOptions && (bool)editedSettings[parameter.GetSectionName() + LocalizedStrings.GetString(1924553117)];
                // For example, lower 5 and upper 5 pass normally but fail when strict order is
                // set, while lower 5 with an empty upper passes only when the upper is disabled.
                bool valid = lower.HasValue && !double.IsNaN(lower.Value) && !double.IsInfinity(lower.Value) && (upperDisabled || (upper.HasValue && !double.IsNaN(upper.Value) && !double.IsInfinity(upper.Value) && ((!strictOrder) ? (lower.Value <= upper.Value) : (lower.Value < upper.Value))));
                if (valid)
                {
                    continue;
                }
                MessageBox.Show(this, parameter.Parameter + LocalizedStrings.GetString(1924320438), LocalizedStrings.GetString(1924320400), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deferred to DataBind priority so any pending binding work has run first, because
        /// UpdateStatusText reads VHelperFile, not the control that changed.
        /// </summary>
        private void OnNumericValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateStatusText), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Describes the queue model built from the edited file, or from a fresh VHelperFile when
        /// there is none. The text is grey when Validate returns null and red otherwise.
        /// </summary>
        private void UpdateStatusText()
        {
            if (queueStatusText == null)
            {
                return;
            }
            QueueModel queueModel = QueueModel.FromHelperFile(VHelperFile ?? new VHelperFile());
            queueStatusText.Text = queueModel.Describe();
            queueStatusText.Foreground = ((queueModel.Validate() == null) ? Brushes.DimGray : Brushes.Firebrick);
        }

        /// <summary>
        /// Collects every control in the visual tree whose binding path starts with the file
        /// prefix, stopping at the first such binding per control, and adds the two period editors.
        /// It then disables them all and turns on tooltips for disabled controls so the reason
        /// still shows.
        /// </summary>
        private void DisableLinkedControls()
        {
            List<Control> controls = new List<Control> { periodStartUpDown, periodEndUpDown };
            foreach (DependencyObject item in GetVisualDescendants(this))
            {
                Control control = item as Control;
                if (control == null)
                {
                    continue;
                }
                LocalValueEnumerator localValueEnumerator = item.GetLocalValueEnumerator();
                while (localValueEnumerator.MoveNext())
                {
                    string path = BindingOperations.GetBinding(item, localValueEnumerator.Current.Property)?.Path?.Path;
                    if (path != null && path.StartsWith(LocalizedStrings.GetString(1924320393), StringComparison.Ordinal))
                    {
                        controls.Add(control);
                        break;
                    }
                }
            }
            foreach (Control item2 in controls)
            {
                item2.IsEnabled = false;
                ToolTipService.SetShowOnDisabled(item2, value: true);
                item2.ToolTip = LocalizedStrings.GetString(1924320506);
            }
        }

        /// <summary>
        /// Gives both label combos item styles whose descriptions come from the session's current
        /// network. The style found for ComboBoxItem is passed in so the new styles can keep the
        /// base look.
        /// </summary>
        private void ApplyComboStyles()
        {
            VISSIMNetwork network = projectSource.GetNetwork();
            Style style = TryFindResource(typeof(ComboBoxItem)) as Style;
            diagramLabelCombo.ItemContainerStyle = UiHelpers.CreateComboItemStyle(value => DescribeLabelOption(network, value), style);
            nodeLabelCombo.ItemContainerStyle = UiHelpers.CreateComboItemStyle(value => DescribeNodeLabelOption(network, value), style);
        }

        /// <summary>
        /// Copies only user-scoped properties, by name, from source to target. It seeds the working
        /// copy in the constructor and writes it back to Settings.Default on OK. Application-scoped
        /// values are never copied.
        /// </summary>
        private static void CopyUserSettings(Settings source, Settings target)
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
            settingsTabs.SelectedItem = generalTab;
        }

        /// <summary>
        /// Rebuilds the display-item rows from the working settings. It is called again after the
        /// general tab is reset so the grid shows the defaults.
        /// </summary>
        // Moved aside unchanged into DependencyTreeWindow.Aside.cs (out of the build): the rows come
        // from DisplayItemBuilder, which is written against map layers, renderers and palette
        // colours that stand nowhere. Until it builds, the display-item grid stays empty.
        partial void PopulateDataGrid();

        /// <summary>
        /// For each of the five evaluation kinds, combines the file's start times with the
        /// network's interval and end time. Missing network data gives 0 for interval, end time and
        /// simulation period.
        /// </summary>
        private void LoadTimeGroups()
        {
            VISSIMNetwork network = projectSource.GetNetwork();
            VISSIMEval evaluation = network?.VISSIMEval;
            int simPeriod = network?.VISSIMSimuSetting?.SimPeriod ?? 0;
            DataCollectionTimes = BuildTimeGroups(VHelperFile?.DataCollectionStartTimes, evaluation?.DataCollectionInterval ?? 0, evaluation?.DataCollectionEndTime ?? 0, simPeriod);
            LinkEvalTimes = BuildTimeGroups(VHelperFile?.LinkEvalStartTimes, evaluation?.LinkEvalInterval ?? 0, evaluation?.LinkEvalEndTime ?? 0, simPeriod);
            NodeEvalTimes = BuildTimeGroups(VHelperFile?.NodeEvalStartTimes, evaluation?.NodeEvalInterval ?? 0, evaluation?.NodeEvalEndTime ?? 0, simPeriod);
            QueueCounterTimes = BuildTimeGroups(VHelperFile?.QueueCounterStartTimes, evaluation?.QueueInterval ?? 0, evaluation?.QueueEndTime ?? 0, simPeriod);
            TravelTimes = BuildTimeGroups(VHelperFile?.TravelTimeStartTimes, evaluation?.TravelTimeInterval ?? 0, evaluation?.TravelTimeEndTime ?? 0, simPeriod);
        }

        /// <summary>
        /// Removes duplicate starts, sorts them and makes one window per start. An interval of 0 or
        /// less becomes 3600. For example, starts {1800, 0, 1800} with interval 0 give two windows,
        /// at 0 and 1800, each built with interval 3600. Null start times give an empty list.
        /// </summary>
        private static List<TimeWindow> BuildTimeGroups(IEnumerable<int> startTimes, int interval, int endTime, int simPeriod)
        {
            int windowInterval = (interval > 0) ? interval : 3600;
            return (from start in (startTimes ?? Enumerable.Empty<int>()).Distinct()
                    orderby start
                    select CreateTimeWindow(start, windowInterval, endTime, simPeriod)).ToList();
        }

        /// <summary>
        /// Also runs when the end editor changes. Only a change of the start resets the end.
        /// </summary>
        private void OnStartTimeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (isInitializing)
            {
                return;
            }
            if (sender == periodStartUpDown && periodStartUpDown.Value.HasValue)
            {
                int start = periodStartUpDown.Value.Value;
                // A new start moves the end to one hour later and raises the end's minimum to
                // start + 1. For example, start 7200 gives end 10800 with a minimum of 7201. The
                // checked addition throws OverflowException for starts within 3600 of
                // int.MaxValue.
                periodEndUpDown.Value = checked(start + 3600);
                periodEndUpDown.Minimum = start + 1;
            }
            UpdateRoutingSummary();
            UpdateRoutingPreview();
        }

        /// <summary>
        /// Both radios route here. It writes the source value for whichever radio is now checked,
        /// then refreshes the preview. The null checks cover calls made while InitializeComponent
        /// is still connecting elements.
        /// </summary>
        private void OnMapTurnRadioChecked(object sender, RoutedEventArgs e)
        {
            if (editedSettings == null || useMapTurnRadio == null || useDefaultTurnRadio == null)
            {
                return;
            }
            editedSettings.MapTurnSource = ((useMapTurnRadio.IsChecked == true) ? LocalizedStrings.GetString(1924572620) : LocalizedStrings.GetString(1924300238));
            UpdateRoutingPreview();
        }

        private void OnRoutingSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRoutingPreview();
        }

        /// <summary>
        /// In map-turn mode it summarises the distinct relevant node start times for the period
        /// start: one time, several times, or none. A null network counts as none. Otherwise it
        /// describes the window chosen in routingSelectCombo, or gives a fallback text when none is
        /// chosen.
        /// </summary>
        private void UpdateRoutingPreview()
        {
            if (routingSummaryText == null || useMapTurnRadio == null)
            {
                return;
            }
            if (useMapTurnRadio.IsChecked == true)
            {
                // Falls back from the editor to the file's working start, then to 0.
                int periodStart = periodStartUpDown?.Value ?? VHelperFile?.WorkingPeriodStartTime ?? 0;
                VISSIMNetwork network = projectSource.GetNetwork();
                List<int> startTimes = network?.Nodes.Values.Select(node => GetNodeStartTime(node, periodStart)).Where(time => IsRelevantStartTime(time, periodStart)).Distinct().ToList();
                routingSummaryText.Text = ((startTimes?.Count == 1) ? string.Format(LocalizedStrings.GetString(1924320672), periodStart, startTimes[0]) : ((startTimes?.Count > 1) ? string.Format(LocalizedStrings.GetString(1924320364), periodStart) : string.Format(LocalizedStrings.GetString(1924320318), periodStart)));
                routingSummaryText.Text += LocalizedStrings.GetString(1924320743);
            }
            else
            {
                TimeWindow timeWindow = routingSelectCombo?.SelectedItem as TimeWindow;
                routingSummaryText.Text = ((timeWindow == null) ? LocalizedStrings.GetString(1924320591) : (LocalizedStrings.GetString(1924320596) + timeWindow.Label));
                routingSummaryText.Text += LocalizedStrings.GetString(1924320927);
            }
        }

        private void OnRoutingCheckChanged(object sender, RoutedEventArgs e)
        {
            UpdateRoutingSummary();
        }

        /// <summary>
        /// Shows, for static, partial and parking routing, the first start time relative to the
        /// period start and the start times inside the period. It also builds a note listing the
        /// routing kinds that count. Partial and parking routing count only when their check boxes
        /// are ticked, while static routing always counts.
        /// </summary>
        private void UpdateRoutingSummary()
        {
            if (VHelperFile == null || periodStartUpDown == null || periodEndUpDown == null || dataCollectionText == null || linkEvalText == null || nodeEvalText == null || routingNoteText == null || partialRoutingCheck == null || parkingRoutingCheck == null)
            {
                return;
            }
            // An empty editor falls back to the edited file's own start or end.
            int periodStart = periodStartUpDown.Value ?? VHelperFile.WorkingPeriodStartTime;
            int periodEnd = periodEndUpDown.Value ?? VHelperFile.InputEndTime;
            List<int> staticTimes = projectSource.GetNetwork()?.StaticRoutingStartTimes ?? new List<int>();
            // Static start times are de-duplicated and sorted before the range lookups.
            List<int> sortedStaticTimes = (from time in staticTimes.Distinct()
                                           orderby time
                                           select time).ToList();
            int staticFirst = FreewayVolumeCalculator.GetFirstInRange(sortedStaticTimes, periodStart, 0);
            List<int> staticInPeriod = FreewayVolumeCalculator.FilterStartTimes(sortedStaticTimes, periodStart, periodEnd);
            dataCollectionText.Text = DescribeStartTimes(staticFirst, staticInPeriod);
            List<int> partialTimes = projectSource.GetNetwork()?.PartialRoutingStartTimes ?? new List<int>();
            int partialFirst = FreewayVolumeCalculator.GetFirstInRange(partialTimes, periodStart, 0);
            List<int> partialInPeriod = FreewayVolumeCalculator.FilterStartTimes(partialTimes, periodStart, periodEnd);
            linkEvalText.Text = DescribeStartTimes(partialFirst, partialInPeriod);
            List<int> parkingTimes = projectSource.GetNetwork()?.ParkingRoutingStartTimes ?? new List<int>();
            int parkingFirst = FreewayVolumeCalculator.GetFirstInRange(parkingTimes, periodStart, 0);
            List<int> parkingInPeriod = FreewayVolumeCalculator.FilterStartTimes(parkingTimes, periodStart, periodEnd);
            nodeEvalText.Text = DescribeStartTimes(parkingFirst, parkingInPeriod);
            List<string> list = new List<string>();
            if (staticInPeriod.Count > 0)
            {
                list.Add(FormatRoutingLine(LocalizedStrings.GetString(1924466824), staticFirst, staticInPeriod));
            }
            bool includePartial = partialRoutingCheck.IsChecked == true;
            if (includePartial && partialInPeriod.Count > 0)
            {
                list.Add(FormatRoutingLine(LocalizedStrings.GetString(1924320880), partialFirst, partialInPeriod));
            }
            bool includeParking = parkingRoutingCheck.IsChecked == true;
            if (includeParking && parkingInPeriod.Count > 0)
            {
                list.Add(FormatRoutingLine(LocalizedStrings.GetString(1924320878), parkingFirst, parkingInPeriod));
            }
            // When no routing kind adds a line, the note is hidden and cleared.
            if (list.Count == 0)
            {
                routingNoteText.Visibility = Visibility.Collapsed;
                routingNoteText.Text = string.Empty;
            }
            else
            {
                IEnumerable<int> partialPart = includePartial ? partialInPeriod : Enumerable.Empty<int>();
                IEnumerable<int> parkingPart = includeParking ? parkingInPeriod : Enumerable.Empty<int>();
                // The list is non-empty here, so at least one included sequence has items and Min
                // cannot fail. For example, static [1800, 3600] with partial [900] ticked gives
                // 900.
                int earliest = staticInPeriod.Concat(partialPart).Concat(parkingPart).Min();
                routingNoteText.Text = LocalizedStrings.GetString(1924320836) + earliest.ToString() + LocalizedStrings.GetString(1924321158) + string.Join(LocalizedStrings.GetString(1924540373), list) + LocalizedStrings.GetString(1924321265);
                routingNoteText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Always starts with the first time. When the list is non-empty it adds the singular or
        /// plural wording, depending on the count, followed by the times joined with a separator.
        /// </summary>
        private static string DescribeStartTimes(int firstTime, List<int> startTimes)
        {
            string text = string.Format(LocalizedStrings.GetString(1924321047), firstTime);
            if (startTimes.Count == 0)
            {
                return text;
            }
            string text2 = ((startTimes.Count == 1) ? LocalizedStrings.GetString(1924321149) : LocalizedStrings.GetString(1924321025));
            return text + LocalizedStrings.GetString(1924560001) + text2 + LocalizedStrings.GetString(1924562068) + string.Join(LocalizedStrings.GetString(1924542309), startTimes) + LocalizedStrings.GetString(1924321134);
        }

        private static string FormatRoutingLine(string title, int firstTime, List<int> startTimes)
        {
            return title + LocalizedStrings.GetString(1924321119) + string.Join(LocalizedStrings.GetString(1924542309), startTimes) + LocalizedStrings.GetString(1924321096) + string.Format(LocalizedStrings.GetString(1924321453), firstTime);
        }

        /// <summary>
        /// Checks the period first, then each editor group and the parameter pairs in turn,
        /// stopping at the first failure, which has already shown its own message. Nothing is
        /// written to the file or saved unless every check passes.
        /// </summary>
        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // The end must be strictly after the start, so equal values are rejected as well as
            // empty ones.
            if (!periodStartUpDown.Value.HasValue || !periodEndUpDown.Value.HasValue || periodEndUpDown.Value.Value <= periodStartUpDown.Value.Value)
            {
                MessageBox.Show(this, LocalizedStrings.GetString(1924321412), LocalizedStrings.GetString(1924487298), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The key is trimmed, with null becoming empty, before the settings are copied back
            // and saved.
            editedSettings.GeoapifyMapsKey = (editedSettings.GeoapifyMapsKey ?? string.Empty).Trim();
            if (!ValidateIntegerGroup(startTimesGroup) || !ValidateIntegerGroup(endTimesGroup) || !ValidateDoubleGroup(speedBoundsGroup) || !ValidateDoubleGroup(factorBoundsGroup) || !ValidateParameterPairs())
            {
                return;
            }
            // The file is committed before the settings are copied and saved. Setting DialogResult
            // to true then closes the modal dialog.
            CommitChanges();
            CopyUserSettings(editedSettings, Settings.Default);
            Settings.Default.Save();
            base.DialogResult = true;
        }

        /// <summary>
        /// Does nothing without a source file. Otherwise it merges the edits into sourceFile, using
        /// originalCopy and the edited copy. The period values are written after that merge so the
        /// editors' values are the ones kept, and routing start times are refreshed once the new
        /// period is in place.
        /// </summary>
        internal void CommitChanges()
        {
            if (sourceFile == null)
            {
                return;
            }
            sourceFile.ApplyEditedValues(originalCopy, VHelperFile);
            if (periodStartUpDown.Value.HasValue && periodEndUpDown.Value.HasValue)
            {
                sourceFile.WorkingPeriodStartTime = periodStartUpDown.Value.Value;
                sourceFile.InputEndTime = periodEndUpDown.Value.Value;
            }
            projectSource.RefreshRoutingStartTimes();
            sourceFile.NodeDiagramLayoutGrid = NodeDiagramLayoutGrid;
            sourceFile.SelectedNodeIdsToDraw = SelectedNodeIdsToDraw;
        }

        /// <summary>
        /// All five editor groups on the colours tab, in display order. It is used for preview,
        /// reset and sync.
        /// </summary>
        private IEnumerable<SettingEditor> GetIntegerGroups()
        {
            return new SettingEditor[5] { startTimesGroup, endTimesGroup, speedBoundsGroup, factorBoundsGroup, extraGroup };
        }

        /// <summary>
        /// Expects at least five integer controls. It first rejects any value of 0 or less, then
        /// needs values[0] &gt; 0 and values[0] &lt; values[1] &lt; values[2] &lt; values[3] &lt;
        /// values[4]. For example, [300, 600, 900, 1200, 1800] passes and [300, 300, 900, 1200,
        /// 1800] fails. An empty value passes the first check but fails the second, because
        /// comparisons with null are false.
        /// </summary>
        private bool ValidateIntegerGroup(SettingEditor editor)
        {
            string name = editor.GetDescriptor().Name;
            IntegerUpDown[] controls = editor.GetInputControls().Cast<IntegerUpDown>().ToArray();
            int?[] values = controls.Select((IntegerUpDown upDown) => upDown.Value).ToArray();
            if (!ValidateIntegerSequence(values, name + LocalizedStrings.GetString(1924321476), controls))
            {
                return false;
            }
            if (values[0] > 0 && values[0] < values[1] && values[1] < values[2] && values[2] < values[3] && values[3] < values[4])
            {
                return true;
            }
            MessageDialogs.ShowWarning(this, name + LocalizedStrings.GetString(1924321482));
            controls[0].Focus();
            return false;
        }

        /// <summary>
        /// Every value must be present and finite. Then the first value must be above 0, each value
        /// must be above the one before it, and the last must be at most 1 when the descriptor's
        /// upper bound is inclusive, or below 1 otherwise. For example, [0.2, 0.5, 1.0] passes only
        /// with an inclusive bound.
        /// </summary>
        private bool ValidateDoubleGroup(SettingEditor editor)
        {
            string name = editor.GetDescriptor().Name;
            DoubleUpDown[] controls = editor.GetInputControls().Cast<DoubleUpDown>().ToArray();
            double?[] values = controls.Select((DoubleUpDown upDown) => upDown.Value).ToArray();
            int index = Array.FindIndex(values, (double? value) => !value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value));
            if (index >= 0)
            {
                MessageDialogs.ShowWarning(this, name + LocalizedStrings.GetString(1924321290) + (index + 1).ToString() + LocalizedStrings.GetString(1924321364));
                // Expands the enclosing expanders and selects the tab before focusing, so the
                // offending control is visible.
                ExpandParents(controls[index]);
                controls[index].Focus();
                return false;
            }
            bool valid = values[0] > 0.0;
            for (int i = 1; i < values.Length && valid; i++)
            {
                valid = values[i - 1] < values[i];
            }
            if (valid)
            {
                double? last = values[values.Length - 1];
                valid = editor.GetDescriptor().IsReversed() ? (last <= 1.0) : (last < 1.0);
            }
            if (valid)
            {
                return true;
            }
            MessageDialogs.ShowWarning(this, name + LocalizedStrings.GetString(1924321716) + (editor.GetDescriptor().IsReversed() ? LocalizedStrings.GetString(1924545334) : LocalizedStrings.GetString(1924321781)));
            ExpandParents(controls[0]);
            controls[0].Focus();
            return false;
        }

        /// <summary>
        /// Finds the first value of 0 or less and reports it with a 1-based position. Null values
        /// are not caught here, because null &lt;= 0 is false.
        /// </summary>
        private bool ValidateIntegerSequence(int?[] values, string label, IntegerUpDown[] controls)
        {
            int index = Array.FindIndex(values, (int? value) => value <= 0);
            if (index < 0)
            {
                return true;
            }
            MessageDialogs.ShowWarning(this, label + LocalizedStrings.GetString(1924321766) + (index + 1).ToString() + LocalizedStrings.GetString(1924321364));
            ExpandParents(controls[index]);
            controls[index].Focus();
            return false;
        }

        /// <summary>
        /// Walks up the logical tree, opening every Expander and selecting every TabItem on the
        /// way, so a control on a hidden tab or in a collapsed section can take focus.
        /// </summary>
        private static void ExpandParents(DependencyObject element)
        {
            DependencyObject parent;
            for (DependencyObject dependencyObject = LogicalTreeHelper.GetParent(element); dependencyObject != null; dependencyObject = parent)
            {
                Expander expander = dependencyObject as Expander;
                if (expander != null)
                {
                    expander.IsExpanded = true;
                }
                else if (dependencyObject is TabItem tabItem)
                {
                    tabItem.IsSelected = true;
                }
                parent = LogicalTreeHelper.GetParent(dependencyObject);
            }
        }

        /// <summary>
        /// Resets only the selected tab to defaults. The agency tab, or no selection, does nothing.
        /// </summary>
        private void OnExpandClicked(object sender, RoutedEventArgs e)
        {
            SaveTabBindings(settingsTabs.SelectedItem as TabItem);
        }

        /// <summary>
        /// Asks for confirmation with No as the default button. Only Yes resets every tab.
        /// </summary>
        private void OnResetClicked(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, LocalizedStrings.GetString(1924321755), LocalizedStrings.GetString(1924321815), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                SaveAllTabs();
            }
        }

        internal void SaveAllTabs()
        {
            foreach (TabItem item in settingsTabs.Items)
            {
                SaveTabBindings(item);
            }
        }

        /// <summary>
        /// Restores defaults for the settings and file properties bound on one tab. It scans local
        /// bindings on the tab's visual descendants, sorts their paths into user-scoped settings
        /// and file properties allowed for that tab, writes the defaults, and then pushes them into
        /// the controls. The agency tab is never reset here.
        /// </summary>
        internal void SaveTabBindings(TabItem tab)
        {
            if (tab == null || tab == agencyTab)
            {
                return;
            }
            // A fresh Settings supplies the setting defaults and a fresh VHelperFile supplies the
            // file defaults. Neither is kept afterwards.
            Settings settings = new Settings();
            VHelperFile defaultFile = new VHelperFile();
            List<DependencyObject> list = GetVisualDescendants(tab).ToList();
            List<BindingExpression> list2 = new List<BindingExpression>();
            HashSet<string> hashSet = new HashSet<string>();
            HashSet<string> hashSet2 = new HashSet<string>();
            foreach (DependencyObject item in list)
            {
                LocalValueEnumerator localValueEnumerator = item.GetLocalValueEnumerator();
                while (localValueEnumerator.MoveNext())
                {
                    BindingExpression bindingExpression = BindingOperations.GetBindingExpression(item, localValueEnumerator.Current.Property);
                    if (bindingExpression == null)
                    {
                        continue;
                    }
                    Binding parentBinding = bindingExpression.ParentBinding;
                    string text = parentBinding.Path?.Path;
                    // Bindings with an explicit Source or an ElementName point at other objects or
                    // controls, such as the unit labels, so they are skipped.
                    if (string.IsNullOrEmpty(text) || parentBinding.Source != null || !string.IsNullOrEmpty(parentBinding.ElementName))
                    {
                        continue;
                    }
                    if (text.StartsWith(LocalizedStrings.GetString(1924320393), StringComparison.Ordinal))
                    {
                        // Drops the first 12 characters, which leaves the property name then
                        // looked up on VHelperFile. Only writable properties the tab owns are
                        // reset.
                        string text2 = text.Substring(12);
                        if (IsEnabledOnTab(tab, text2) && typeof(VHelperFile).GetProperty(text2)?.CanWrite == true)
                        {
                            hashSet2.Add(text2);
                            list2.Add(bindingExpression);
                        }
                    }
                    else if (parentBinding.RelativeSource == null && ShouldSaveOnTab(tab, text) && settings.Properties[text]?.Attributes[typeof(UserScopedSettingAttribute)] != null)
                    {
                        hashSet.Add(text);
                        list2.Add(bindingExpression);
                    }
                }
            }
            // The general and colours tabs add fixed names, so those settings reset even when no
            // bound control was found for them.
            if (tab == generalTab)
            {
                foreach (string item2 in generalTabSettings)
                {
                    hashSet.Add(item2);
                }
            }
            if (tab == colorsTab)
            {
                hashSet.Add(LocalizedStrings.GetString(1924629051));
                hashSet.Add(LocalizedStrings.GetString(1924629445));
            }
            // The sets hold each name once, so a setting bound by several controls is reset once.
            foreach (string item3 in hashSet)
            {
                editedSettings[item3] = GetDefaultValue(settings, item3);
            }
            // File properties get their values from the fresh VHelperFile through reflection. This
            // is skipped when there is no file to edit.
            if (VHelperFile != null)
            {
                foreach (string item4 in hashSet2)
                {
                    PropertyInfo property = typeof(VHelperFile).GetProperty(item4);
                    property.SetValue(VHelperFile, property.GetValue(defaultFile));
                }
            }
            // UpdateTarget makes every collected control re-read its source, so the controls show
            // the restored values.
            foreach (BindingExpression item5 in list2)
            {
                item5.UpdateTarget();
            }
            if (tab == generalTab)
            {
                PopulateDataGrid();
            }
            if (tab == colorsTab)
            {
                foreach (SettingEditor editor in GetIntegerGroups())
                {
                    editor.SyncFromSettings();
                }
            }
            if (tab == periodTab)
            {
                UpdateRoutingSummary();
            }
            UpdateRoutingPreview();
            EnforceSankeyOrthogonal();
        }

        /// <summary>
        /// While the Sankey option is on with one particular node-diagram label, orthogonalize is
        /// switched on. It is called after resets and when either of those inputs changes, and it
        /// never switches orthogonalize off.
        /// </summary>
        private void EnforceSankeyOrthogonal()
        {
            if (editedSettings != null && editedSettings.UseNodeSankeyDiagram && editedSettings.NodeDiagramLabel == LocalizedStrings.GetString(1924535688) && !editedSettings.NodeOrthogonalize)
            {
                editedSettings.NodeOrthogonalize = true;
            }
        }

        private void OnSankeyChecked(object sender, RoutedEventArgs e)
        {
            EnforceSankeyOrthogonal();
        }

        private void OnLabelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnforceSankeyOrthogonal();
        }

        /// <summary>
        /// Which user-scoped settings a tab's reset may touch. The period tab resets none, the
        /// detector tab resets one, and the driver and colours tabs reset any user-scoped setting
        /// bound on them. The speed tab and any unlisted tab reset no settings.
        /// </summary>
        private bool ShouldSaveOnTab(TabItem tab, string name)
        {
            if (tab == generalTab)
            {
                return generalTabSettings.Contains(name);
            }
            if (tab == routingTab)
            {
                return routingTabSettings.Contains(name);
            }
            if (tab == periodTab)
            {
                return false;
            }
            if (tab == advancedTab)
            {
                return advancedTabSettings.Contains(name);
            }
            if (tab == detectorTab)
            {
                return name == LocalizedStrings.GetString(1924321806);
            }
            return tab == driverTab || tab == colorsTab;
        }

        /// <summary>
        /// Which file properties a tab's reset may touch. The speed tab resets every writable one
        /// bound there. On the advanced tab, the second property is reset only while
        /// UseCustomNodeDiagramLayout is not true, so a custom layout keeps its value.
        /// </summary>
        private bool IsEnabledOnTab(TabItem tab, string name)
        {
            if (tab == speedTab)
            {
                return true;
            }
            if (tab == detectorTab)
            {
                return detectorTabFileProperties.Contains(name);
            }
            if (tab == routingTab)
            {
                return routingTabFileProperties.Contains(name);
            }
            if (tab != advancedTab)
            {
                return false;
            }
            return name == LocalizedStrings.GetString(1924321897) || (name == LocalizedStrings.GetString(1924321869) && VHelperFile?.UseCustomNodeDiagramLayout != true);
        }

        /// <summary>
        /// Stored setting defaults are often text, so a default of the wrong type is converted with
        /// the property type's converter using the invariant culture. For example, a bool setting
        /// whose default text is True returns true. A null default, or one already of the right
        /// type, is returned as is. The name must be a defined setting.
        /// </summary>
        internal static object GetDefaultValue(Settings settings, string name)
        {
            SettingsProperty settingsProperty = settings.Properties[name];
            object defaultValue = settingsProperty.DefaultValue;
            if (defaultValue == null || settingsProperty.PropertyType.IsInstanceOfType(defaultValue))
            {
                return defaultValue;
            }
            return TypeDescriptor.GetConverter(settingsProperty.PropertyType).ConvertFromInvariantString(defaultValue.ToString());
        }

        /// <summary>
        /// Creates the default data folder if it is missing, checks again that it exists, and opens
        /// it through the shell. Any failure, including one while creating the folder, is shown in
        /// an error dialog instead of being thrown.
        /// </summary>
        private void OnOpenFolderClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = FileOperations.GetDefaultDataFolder();
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }
                if (Directory.Exists(text))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = text,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, LocalizedStrings.GetString(1924322235), ex);
            }
        }

        /// <summary>
        /// Mutable holder for one row of parameterSpecs, read only by BuildParameterGrid and its
        /// helpers.
        /// </summary>
        private sealed class ParameterSpec
        {
            /// <summary>
            /// Index into the three grids A, B and C, so it must be 0, 1 or 2.
            /// </summary>
            public int gridIndex;

            /// <summary>
            /// The row for the label and editors. A spec with an enable path also uses the row
            /// below it.
            /// </summary>
            public int row;

            public string label;

            public double minimum;

            public double maximum;

            /// <summary>
            /// Null keeps the editor's own default step.
            /// </summary>
            public double? increment;

            /// <summary>
            /// Passed to the unit converter as its parameter. Null means no unit labels in columns
            /// 2 and 5.
            /// </summary>
            public string unitPath;

            public string description;

            /// <summary>
            /// Non-null adds the check-box row and the disabling style on the upper editor. Its
            /// text becomes the row's caption.
            /// </summary>
            public string enableBindingPath;

            /// <summary>
            /// When false, column 3 gets no separator label.
            /// </summary>
            public bool showTrailingLabel = true;
        }

        /// <summary>
        /// A parameter can be previewed from the editors only when its section has a lower and an
        /// upper editor.
        /// </summary>
        private bool IsEditableParameter(BehaviorParameter parameter)
        {
            return parameter.GetSectionName() != null && doubleUpDownsByKey.ContainsKey(parameter.GetSectionName());
        }

        /// <summary>
        /// One agency row: the parameter, the range the given settings hold, and the agency's
        /// recommended range.
        /// </summary>
        private static DotRangePreviewRow CreatePreviewRow(Settings settings, BehaviorParameter parameter)
        {
            return new DotRangePreviewRow
            {
                Parameter = parameter.Parameter,
                Current = parameter.FormatFromSettings(settings),
                Recommended = parameter.Recommended
            };
        }

        /// <summary>
        /// The window from start to start + interval, cut at the evaluation end time and at the
        /// simulation period where those are known (above 0).
        /// </summary>
        private static TimeWindow CreateTimeWindow(int start, int interval, int endTime, int simPeriod)
        {
            int end = start + interval;
            if (endTime > 0)
            {
                end = Math.Min(end, endTime);
            }
            if (simPeriod > 0)
            {
                end = Math.Min(end, simPeriod);
            }
            return new TimeWindow(start, Math.Max(start, end));
        }

        /// <summary>
        /// The latest start time among the node's evaluation records that is not after the period
        /// start; -1, as the records' total row has, when the node has none.
        /// </summary>
        private static int GetNodeStartTime(Intersection node, int periodStart)
        {
            int result = -1;
            foreach (QueueCounterRecord record in node.GetLinks().Values)
            {
                if (record.StartTime > -1 && record.StartTime <= periodStart && record.StartTime > result)
                {
                    result = record.StartTime;
                }
            }
            return result;
        }

        private static bool IsRelevantStartTime(int time, int periodStart)
        {
            return time > -1 && time <= periodStart;
        }

        private static string DescribeLabelOption(VISSIMNetwork network, string value)
        {
            return UiHelpers.GetNetworkWarning(value, (network == null) ? new VISSIMNetwork[0] : new VISSIMNetwork[] { network });
        }

        private static string DescribeNodeLabelOption(VISSIMNetwork network, string value)
        {
            return UiHelpers.GetNetworkWarnings(value, (network == null) ? new VISSIMNetwork[0] : new VISSIMNetwork[] { network });
        }

        /// <summary>
        /// The element and every element below it in the logical tree, so the controls of tabs
        /// that were never shown are found too.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisualDescendants(DependencyObject root)
        {
            return MainWindow.GetAllChildControls(root);
        }
    }
}
