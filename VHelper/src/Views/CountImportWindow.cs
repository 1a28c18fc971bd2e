/*
 * Lets the user keep a list of count spreadsheets, with an origin-destination column mapping for
 * OD rows, saves that list into the session's helper file, and runs the import into the open
 * network. Rows live in CountSources, and the mappings sit in a dictionary keyed by the row
 * object, so removing, resetting or reloading rows must also update that dictionary. Loading the
 * window rebuilds the rows from the helper file. Cancel, closing and import all write the rows
 * back through SaveSources. An import validates first, snapshots the network, then runs under a
 * progress dialog and restores the snapshot on any failure or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Views
{
    public sealed partial class CountImportWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the network, the helper file and the project path; both the import and the
        /// snapshot restore read from it.
        /// </summary>
        private readonly NetworkSession session;
        private readonly AnalysisContext context;
        /// <summary>
        /// Holds one mapping per OD row, keyed by the row instance. Entries are created lazily by
        /// GetOrCreateStreetLightConfig and must be dropped when a row is removed, reset or
        /// reloaded, or stale mappings would be saved.
        /// </summary>
        private readonly Dictionary<ImportSettingsModel, MappingSettings> streetLightConfigurations;
        private ImportSettingsModel selectedCountSource;
        private MappingSettings selectedStreetLightConfiguration;
        /// <summary>
        /// Disposed in Window_Closed, so it lives exactly as long as the window.
        /// </summary>
        private readonly NetworkCache networkCache = new();

        /// <summary>
        /// Both arguments are required, and a null throws before any UI is built. DataContext is
        /// assigned last, after CountSources exists, so the XAML bindings resolve against a ready
        /// collection.
        /// </summary>
        internal CountImportWindow(NetworkSession session, AnalysisContext context)
        {
            this.session = session ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924147075));
            this.context = context ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924147188));
            InitializeComponent();
            CountSources = [];
            streetLightConfigurations = [];
            Closed += Window_Closed;
            DataContext = this;
        }

        /// <summary>
        /// Items for the per-row count type combo box; the XAML shows Label and stores Value into
        /// the row's CountType.
        /// </summary>
        public IReadOnlyList<LabeledChoice> CountImportTypes { get; } =
        [
            new LabeledChoice(VHelper.CountImportType.TurningMovement, RuntimeGuard.Lookup(1924147127)),
            new LabeledChoice(VHelper.CountImportType.Link, RuntimeGuard.Lookup(1924349110)),
            new LabeledChoice(VHelper.CountImportType.StreetLightOD, RuntimeGuard.Lookup(1924641871)),
            new LabeledChoice(VHelper.CountImportType.FifteenMinuteDistribution, RuntimeGuard.Lookup(1924147116))
        ];

        public ObservableCollection<ImportSettingsModel> CountSources { get; private set; }

        /// <summary>
        /// Driven by the grid's selection. The reference check stops repeated notifications and a
        /// repeated mapping lookup when the same row is selected again.
        /// </summary>
        public ImportSettingsModel SelectedCountSource
        {
            get => selectedCountSource;
            set
            {
                if (ReferenceEquals(selectedCountSource, value))
                {
                    return;
                }

                selectedCountSource = value;
                OnPropertyChanged(RuntimeGuard.Lookup(1924147193));
                // Keeps the mapping panel in step with the newly selected row, for example hiding
                // it when a non-OD row is picked.
                UpdateStreetLightConfiguration();
            }
        }

        /// <summary>
        /// The OD group box uses this as its DataContext, so null empties the panel; only
        /// UpdateStreetLightConfiguration sets it.
        /// </summary>
        public MappingSettings SelectedStreetLightConfiguration
        {
            get => selectedStreetLightConfiguration;
            private set
            {
                if (ReferenceEquals(selectedStreetLightConfiguration, value))
                {
                    return;
                }

                selectedStreetLightConfiguration = value;
                OnPropertyChanged(RuntimeGuard.Lookup(1924147155));
            }
        }

        public Visibility StreetLightSetupVisibility =>
            IsStreetLightSource(SelectedCountSource)
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Sits beside the grid's 5* row, so an OD selection gives the mapping panel 3 of 8 star
        /// parts of the height, and any other row collapses it to zero.
        /// </summary>
        public GridLength StreetLightSetupRowHeight =>
            IsStreetLightSource(SelectedCountSource)
                ? new GridLength(3d, GridUnitType.Star)
                : new GridLength(0d);

        /// <summary>
        /// Filled only when an import starts: every row with a non-blank file path, whether enabled
        /// or not. The classifier is built from this list.
        /// </summary>
        public IReadOnlyList<ImportSettingsModel> ImportSources { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Window_Loaded(object sender, RoutedEventArgs e) => LoadSources();

        /// <summary>
        /// Seeds one turning-movement, one link and one OD row when the helper file has no saved
        /// sources. Each row's range matches GetDefaultRangeAddress for its type, so HasUserData
        /// treats the seeded rows as untouched.
        /// </summary>
        private void AddDefaultSources()
        {
            CountSources.Add(new ImportSettingsModel
            {
                CountType = VHelper.CountImportType.TurningMovement,
                HourLabel = RuntimeGuard.Lookup(1924147000),
                SimulationTimeRange = RuntimeGuard.Lookup(1924146967),
                RangeAddress = RuntimeGuard.Lookup(1924146951),
                IsEnabled = true,
                ValidationMessage = RuntimeGuard.Lookup(1924541052)
            });
            CountSources.Add(new ImportSettingsModel
            {
                CountType = VHelper.CountImportType.Link,
                HourLabel = string.Empty,
                SimulationTimeRange = string.Empty,
                RangeAddress = RuntimeGuard.Lookup(1924147061),
                IsEnabled = true,
                ValidationMessage = RuntimeGuard.Lookup(1924541052)
            });
            CountSources.Add(new ImportSettingsModel
            {
                CountType = VHelper.CountImportType.StreetLightOD,
                HourLabel = string.Empty,
                SimulationTimeRange = string.Empty,
                RangeAddress = RuntimeGuard.Lookup(1924147064),
                IsEnabled = true,
                ValidationMessage = RuntimeGuard.Lookup(1924541052)
            });
        }

        /// <summary>
        /// A new row keeps the model's default count type and takes the fallback range from
        /// GetDefaultRangeAddress. It is selected and scrolled into view, which also shows or hides
        /// the mapping panel through SourceGrid_SelectionChanged.
        /// </summary>
        private void AddSourceButton_Click(object sender, RoutedEventArgs e)
        {
            ImportSettingsModel source = new()
            {
                HourLabel = string.Empty,
                SimulationTimeRange = string.Empty,
                RangeAddress = RuntimeGuard.Lookup(1924146951),
                IsEnabled = true,
                ValidationMessage = RuntimeGuard.Lookup(1924541052)
            };

            CountSources.Add(source);
            sourceGrid.SelectedItem = source;
            sourceGrid.ScrollIntoView(source);
            UpdateSourceCountStatus();
        }

        /// <summary>
        /// Removing a row without a selection only shows a notice. A confirmation with No as the
        /// default appears only when HasUserData finds edits.
        /// </summary>
        private void RemoveSourceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sourceGrid.SelectedItem is not ImportSettingsModel source)
            {
                _ = MessageBox.Show(this, RuntimeGuard.Lookup(1924147049), RuntimeGuard.Lookup(1924147380), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (HasUserData(source))
            {
                MessageBoxResult answer = MessageBox.Show(this, RuntimeGuard.Lookup(1924147357), RuntimeGuard.Lookup(1924147229), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (answer != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            _ = CountSources.Remove(source);
            // Drops the row's mapping with it, so the dictionary never holds a key that is no
            // longer in CountSources.
            _ = streetLightConfigurations.Remove(source);
            UpdateSourceCountStatus();
        }

        /// <summary>
        /// The default range for each count type; any type other than link or OD, including the
        /// fifteen-minute distribution, falls back to the turning-movement range.
        /// </summary>
        private static string GetDefaultRangeAddress(VHelper.CountImportType countType) => countType switch
        {
            VHelper.CountImportType.Link => RuntimeGuard.Lookup(1924147061),
            VHelper.CountImportType.StreetLightOD => RuntimeGuard.Lookup(1924147064),
            _ => RuntimeGuard.Lookup(1924146951)
        };

        /// <summary>
        /// A row counts as edited when any text field is non-blank, or when its range differs from
        /// its type's default, ignoring case and surrounding spaces. For example, a link row whose
        /// range is the link default plus a trailing space still counts as untouched. Otherwise the
        /// row is edited only if its stored mapping differs from a fresh one.
        /// </summary>
        private bool HasUserData(ImportSettingsModel source)
        {
            if (source is null)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(source.FilePath)
                || !string.IsNullOrWhiteSpace(source.WorksheetName)
                || !string.IsNullOrWhiteSpace(source.HourLabel)
                || !string.IsNullOrWhiteSpace(source.SimulationTimeRange)
                || (!string.IsNullOrWhiteSpace(source.RangeAddress)
                    && !string.Equals(source.RangeAddress.Trim(), GetDefaultRangeAddress(source.CountType), StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return streetLightConfigurations.TryGetValue(source, out MappingSettings mapping) && HasCustomMapping(mapping);
        }

        /// <summary>
        /// Compares against a newly constructed MappingSettings, so whatever defaults that
        /// constructor sets count as untouched. Any selected day type or day part makes the mapping
        /// custom.
        /// </summary>
        private static bool HasCustomMapping(MappingSettings mapping)
        {
            if (mapping is null)
            {
                return false;
            }

            MappingSettings defaults = new();
            return !TextEquals(mapping.MappingWorksheetName, defaults.MappingWorksheetName)
                   || !TextEquals(mapping.MappingRangeAddress, defaults.MappingRangeAddress)
                   || !TextEquals(mapping.LinkIDColumn, defaults.LinkIDColumn)
                   || !TextEquals(mapping.StreetLightZoneColumn, defaults.StreetLightZoneColumn)
                   || !TextEquals(mapping.OriginZoneColumn, defaults.OriginZoneColumn)
                   || !TextEquals(mapping.DestinationZoneColumn, defaults.DestinationZoneColumn)
                   || !TextEquals(mapping.DayOfWeekColumn, defaults.DayOfWeekColumn)
                   || !TextEquals(mapping.TimePeriodColumn, defaults.TimePeriodColumn)
                   || !TextEquals(mapping.TripsColumn, defaults.TripsColumn)
                   || mapping.SelectedDayTypes.Count > 0
                   || mapping.SelectedDayParts.Count > 0;
        }

        /// <summary>
        /// Null is treated as empty and surrounding spaces and case are ignored, so null versus two
        /// spaces compares equal.
        /// </summary>
        private static bool TextEquals(string left, string right) => string.Equals((left ?? string.Empty).Trim(), (right ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// After a yes answer, every row is reset and re-enabled and gets its type's default range,
        /// and all mappings are discarded. UpdateStreetLightConfiguration then gives the selected
        /// OD row, if any, a fresh default mapping so the panel is not left bound to a discarded
        /// object.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult answer = MessageBox.Show(this, RuntimeGuard.Lookup(1924147318), RuntimeGuard.Lookup(1924147380), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (ImportSettingsModel source in CountSources)
            {
                source.ResetImport();
                source.IsEnabled = true;
                source.RangeAddress = GetDefaultRangeAddress(source.CountType);
            }

            streetLightConfigurations.Clear();
            UpdateStreetLightConfiguration();
            statusText.Text = RuntimeGuard.Lookup(1924147275);
        }

        /// <summary>
        /// The browse button carries its row in Tag, set in the XAML cell template. The dialog
        /// opens in the current file's folder when that folder still exists.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button || button.Tag is not ImportSettingsModel source)
            {
                return;
            }

            Microsoft.Win32.OpenFileDialog dialog = new()
            {
                Title = RuntimeGuard.Lookup(1924147603),
                Filter = RuntimeGuard.Lookup(1924428969),
                CheckFileExists = true,
                Multiselect = false
            };

            if (!string.IsNullOrWhiteSpace(source.FilePath))
            {
                string directory = Path.GetDirectoryName(source.FilePath);
                if (Directory.Exists(directory))
                {
                    dialog.InitialDirectory = directory;
                }
            }

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            source.FilePath = dialog.FileName;
            // Passing true lets a new workbook pick its first sheet when the previous sheet name
            // is not found in it.
            LoadWorksheetNames(source, true);
        }

        /// <summary>
        /// Reads sheet names lazily, only when the list is still empty. Passing false means opening
        /// the drop-down never overwrites a typed sheet name.
        /// </summary>
        private void WorksheetComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is not ComboBox comboBox || comboBox.Tag is not ImportSettingsModel source)
            {
                return;
            }

            if (source.AvailableWorksheetNames.Count == 0)
            {
                LoadWorksheetNames(source, false);
            }
        }

        /// <summary>
        /// The list is cleared first, so a missing or unreadable file leaves it empty and the row
        /// marked invalid with a reason. The previous sheet survives only if the workbook still has
        /// a sheet of that name; otherwise the first sheet is taken when selectFirst is set.
        /// </summary>
        private void LoadWorksheetNames(ImportSettingsModel source, bool selectFirst)
        {
            source.AvailableWorksheetNames.Clear();
            if (string.IsNullOrWhiteSpace(source.FilePath))
            {
                CountDataImporter.MarkInvalid(source, RuntimeGuard.Lookup(1924651198));
                return;
            }

            if (!File.Exists(source.FilePath))
            {
                CountDataImporter.MarkInvalid(source, RuntimeGuard.Lookup(1924651164));
                return;
            }

            try
            {
                string previousWorksheet = source.WorksheetName;
                foreach (string sheetName in WorkbookReader.ReadSheetNames(source.FilePath))
                {
                    source.AvailableWorksheetNames.Add(sheetName);
                }

                if (!string.IsNullOrWhiteSpace(previousWorksheet) && source.AvailableWorksheetNames.Contains(previousWorksheet))
                {
                    source.WorksheetName = previousWorksheet;
                }
                else if (selectFirst && source.AvailableWorksheetNames.Count > 0)
                {
                    source.WorksheetName = source.AvailableWorksheetNames[0];
                }

                // A successful read clears any earlier error or warning but leaves IsValid false,
                // so the row must pass validation again before import.
                source.IsValid = false;
                source.HasValidationError = false;
                source.HasImportWarning = false;
                source.ValidationMessage = RuntimeGuard.Lookup(1924408946);
            }
            catch (Exception exception)
            {
                CountDataImporter.MarkInvalid(source, RuntimeGuard.Lookup(1924429242) + exception.Message);
            }
        }

        /// <summary>
        /// Disabled rows are marked not valid without an error flag and skipped. Each enabled row
        /// is paired with its mapping, or with null when it is not an OD row. An OD row without a
        /// mapping gets a default one here, as a side effect of the lookup.
        /// </summary>
        private bool ValidateSources()
        {
            List<Tuple<ImportSettingsModel, MappingSettings>> tripPairs = [];
            foreach (ImportSettingsModel source in CountSources)
            {
                if (!source.IsEnabled)
                {
                    source.IsValid = false;
                    source.HasValidationError = false;
                    source.HasImportWarning = false;
                    source.ValidationMessage = RuntimeGuard.Lookup(1924495013);
                    continue;
                }

                tripPairs.Add(Tuple.Create(source, IsStreetLightSource(source) ? GetOrCreateStreetLightConfig(source) : null));
            }

            if (tripPairs.Count == 0)
            {
                _ = MessageBox.Show(this, RuntimeGuard.Lookup(1924147704), RuntimeGuard.Lookup(1924147380), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The result of ValidateSourcePairs leaves the progress delegate through this captured
            // local. The second delegate does nothing.
            bool succeeded = true;
            ProgressDialog.ShowTaskProgress<object>(this, RuntimeGuard.Lookup(1924147509), RuntimeGuard.Lookup(1924146541), RuntimeGuard.Lookup(1924147496), progress =>
            {
                succeeded = ValidateSourcePairs(tripPairs, progress);
                return new object();
            }, (result, progress) => Task.CompletedTask);

            return succeeded;
        }

        /// <summary>
        /// Cell edits are committed first so text still in an editing cell reaches the rows before
        /// they are checked and saved.
        /// </summary>
        private async void RunImportButton_Click(object sender, RoutedEventArgs e)
        {
            CommitGridEdits();

            if (session.GetNetwork() is null)
            {
                _ = MessageBox.Show(this, RuntimeGuard.Lookup(1924404506), RuntimeGuard.Lookup(1924146607), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!ValidateSources())
            {
                _ = MessageBox.Show(this, RuntimeGuard.Lookup(1924146560), RuntimeGuard.Lookup(1924146607), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Saves the settings before touching the network, so the user's choices persist even
            // if the import fails.
            SaveSources();
            ImportSources = [.. CountSources.Where(source => !string.IsNullOrWhiteSpace(source.FilePath))];

            ItemClassifier classifier = new(ImportSources);
            // Captured before any change, so every failure path below can put the network and
            // helper file back as they were.
            NetworkStateSnapshot snapshot = NetworkStateSnapshot.Capture(session.GetNetwork(), session.GetHelperFile(),
                classifier.HasLinks(), classifier.HasFirstGroup(), classifier.HasStreetLightCounts(), classifier.HasThirdGroup());

            CrawlStatistics statistics = null;

            SetBusy(true, RuntimeGuard.Lookup(1924146628));
            string projectPath = session.GetFilePath();
            // Paired with the call in finally, which runs on success, on failure and on the early
            // returns inside the catch blocks.
            context.BeginUpdate();

            bool succeeded = false;
            try
            {
                // Yields at render priority so the busy indicator and progress bar can paint
                // before the blocking progress run starts.
                await Dispatcher.Yield(DispatcherPriority.Render);

                succeeded = ProgressDialog.RunWithProgress(this, RuntimeGuard.Lookup(1924146446), RuntimeGuard.Lookup(1924146541), RuntimeGuard.Lookup(1924146869),
                    (progress, cancellationToken) => statistics = RunImport(classifier, projectPath, progress, cancellationToken));
            }
            catch (InvalidOperationException exception)
            {
                // Each catch restores the snapshot before telling the user, then returns, so the
                // dialog stays open for another try.
                snapshot.Restore(session.GetNetwork(), session.GetHelperFile());
                _ = MessageBox.Show(this, exception.Message, RuntimeGuard.Lookup(1924146860), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            catch (HelperException exception)
            {
                snapshot.Restore(session.GetNetwork(), session.GetHelperFile());
                AppUtilities.Log.Error(exception, RuntimeGuard.Lookup(1924146831) + exception);
                // The inner exception's message is appended after a blank line only when there is
                // one.
                _ = MessageBox.Show(this, exception.Message + (exception.InnerException is null ? string.Empty : Environment.NewLine + Environment.NewLine + RuntimeGuard.Lookup(1924429702) + exception.InnerException.Message), RuntimeGuard.Lookup(1924429814), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (Exception exception)
            {
                snapshot.Restore(session.GetNetwork(), session.GetHelperFile());
                statusText.Text = RuntimeGuard.Lookup(1924146898);
                ErrorDialog.ShowError(this, RuntimeGuard.Lookup(1924146724) + exception.Message, exception);
                return;
            }
            finally
            {
                SetBusy(false, null);
                context.EndUpdate();
            }

            // A false result from RunWithProgress also restores the snapshot, the same as an
            // exception does.
            if (!succeeded)
            {
                snapshot.Restore(session.GetNetwork(), session.GetHelperFile());
                statusText.Text = RuntimeGuard.Lookup(1924146784);
                return;
            }

            // OD data produced by the import is stored on the helper file; when there is none, the
            // existing value is left alone.
            if (statistics.GetSource() is not null)
            {
                session.GetHelperFile().StreetLightODData = statistics.GetSource();
            }

            _ = MessageBox.Show(this, statistics.BuildSummary(), RuntimeGuard.Lookup(1924146607), MessageBoxButton.OK, MessageBoxImage.Information);
            // Setting DialogResult closes the window, which runs OnClosing and saves the rows
            // again.
            DialogResult = true;
        }

        /// <summary>
        /// Toggles the busy overlay, the indeterminate bar and both action buttons together. A null
        /// or blank message keeps the current status text.
        /// </summary>
        private void SetBusy(bool isBusy, string message)
        {
            busyIndicator.IsBusy = isBusy;
            runImportButton.IsEnabled = !isBusy;
            cancelButton.IsEnabled = !isBusy;
            progressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
            progressBar.IsIndeterminate = isBusy;
            if (!string.IsNullOrWhiteSpace(message))
            {
                statusText.Text = message;
            }
        }

        private void SourceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => SelectedCountSource = sourceGrid.SelectedItem as ImportSettingsModel;

        /// <summary>
        /// Queued on the dispatcher so the refresh runs after this selection event has finished,
        /// rather than in the middle of it.
        /// </summary>
        private void CountTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => _ = Dispatcher.BeginInvoke(new Action(UpdateStreetLightConfiguration));

        /// <summary>
        /// Both branches raise the same two notifications, so anything bound to them refreshes
        /// whenever the selection or the count type changes.
        /// </summary>
        private void UpdateStreetLightConfiguration()
        {
            if (!IsStreetLightSource(SelectedCountSource))
            {
                SelectedStreetLightConfiguration = null;
                OnPropertyChanged(RuntimeGuard.Lookup(1924147557));
                OnPropertyChanged(RuntimeGuard.Lookup(1924147524));
                return;
            }

            MappingSettings mapping = GetOrCreateStreetLightConfig(SelectedCountSource);
            SelectedStreetLightConfiguration = mapping;
            OnPropertyChanged(RuntimeGuard.Lookup(1924147557));
            OnPropertyChanged(RuntimeGuard.Lookup(1924147524));
        }

        /// <summary>
        /// Returns the row's mapping and creates and stores a default one on first use; the only
        /// null result is for a null row. Public, and used by validation, saving and the panel.
        /// </summary>
        public MappingSettings GetOrCreateStreetLightConfig(ImportSettingsModel source)
        {
            if (source is null)
            {
                return null;
            }

            if (!streetLightConfigurations.TryGetValue(source, out MappingSettings mapping))
            {
                mapping = new MappingSettings();
                streetLightConfigurations.Add(source, mapping);
            }

            return mapping;
        }

        private static bool IsStreetLightSource(ImportSettingsModel source) => CountDataImporter.IsStreetLightCount(source);

        private void MappingWorksheetComboBox_DropDownOpened(object sender, EventArgs e) => LoadMappingWorksheetNames(SelectedCountSource, SelectedStreetLightConfiguration, false);

        /// <summary>
        /// Column names are not loaded here; an empty list only leads to a hint in the status bar.
        /// </summary>
        private void MappingColumnComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (SelectedStreetLightConfiguration is not null && SelectedStreetLightConfiguration.AvailableMappingColumnNames.Count == 0)
            {
                statusText.Text = RuntimeGuard.Lookup(1924147876);
            }
        }

        /// <summary>
        /// Sheet names are loaded before columns, and true lets an empty mapping sheet take the
        /// workbook's first sheet.
        /// </summary>
        private void LoadMappingButton_Click(object sender, RoutedEventArgs e)
        {
            LoadMappingWorksheetNames(SelectedCountSource, SelectedStreetLightConfiguration, true);
            LoadMappingColumns(SelectedCountSource, SelectedStreetLightConfiguration);
        }

        private void DetectLinkColumnsButton_Click(object sender, RoutedEventArgs e) => DetectLinkColumns(SelectedCountSource, SelectedStreetLightConfiguration);

        private void DetectTripColumnsButton_Click(object sender, RoutedEventArgs e) => DetectTripColumns(SelectedCountSource, SelectedStreetLightConfiguration);

        /// <summary>
        /// Returns silently when there is no row, no mapping, or no existing file. A non-blank
        /// previous sheet name is written back even when the workbook no longer has it, and read
        /// errors go to the status bar instead of the row.
        /// </summary>
        private void LoadMappingWorksheetNames(ImportSettingsModel source, MappingSettings mapping, bool selectFirst)
        {
            if (source is null || mapping is null)
            {
                return;
            }

            string previousWorksheet = mapping.MappingWorksheetName;
            if (string.IsNullOrWhiteSpace(source.FilePath) || !File.Exists(source.FilePath))
            {
                return;
            }

            try
            {
                List<string> sheetNames = WorkbookReader.ReadSheetNames(source.FilePath);
                ReplaceItems(mapping.AvailableMappingWorksheetNames, sheetNames);

                if (!string.IsNullOrWhiteSpace(previousWorksheet))
                {
                    mapping.MappingWorksheetName = previousWorksheet;
                }
                else if (selectFirst && sheetNames.Count > 0)
                {
                    mapping.MappingWorksheetName = sheetNames[0];
                }
            }
            catch (Exception exception)
            {
                statusText.Text = RuntimeGuard.Lookup(1924147939) + exception.Message;
            }
        }

        /// <summary>
        /// Runs the factory inside the progress dialog and passes its value out through the
        /// captured local. Returns null if the factory returned null.
        /// </summary>
        private T LoadWithProgress<T>(string filePath, string title, Func<T> factory) where T : class
        {
            T result = null;
            ProgressDialog.ShowTaskProgress<object>(this, title, Path.GetFileName(filePath), title + RuntimeGuard.Lookup(1924530588), progress =>
            {
                result = factory();
                return new object();
            }, (state, progress) => Task.CompletedTask);
            return result;
        }

        private void SetLinkColumns(MappingSettings mapping, string linkIdColumn, string zoneColumn)
        {
            mapping.LinkIDColumn = linkIdColumn;
            mapping.StreetLightZoneColumn = zoneColumn;
        }

        private void SetTripColumns(MappingSettings mapping, string originColumn, string destinationColumn, string dayOfWeekColumn, string timePeriodColumn, string tripsColumn)
        {
            mapping.OriginZoneColumn = originColumn;
            mapping.DestinationZoneColumn = destinationColumn;
            mapping.DayOfWeekColumn = dayOfWeekColumn;
            mapping.TimePeriodColumn = timePeriodColumn;
            mapping.TripsColumn = tripsColumn;
        }

        /// <summary>
        /// Skips the clear when the new items equal the current ones in order, so bound combo boxes
        /// get no change notifications. For example, [A, B] replaced by [A, B] does nothing.
        /// </summary>
        private static void ReplaceItems(ObservableCollection<string> target, IEnumerable<string> items)
        {
            List<string> newItems = [.. items];
            if (target.SequenceEqual(newItems))
            {
                return;
            }

            target.Clear();
            foreach (string item in newItems)
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Edits are committed and saved even on cancel, so the list survives; DialogResult false
        /// only tells the caller no import ran.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CommitGridEdits();
            SaveSources();
            DialogResult = false;
        }

        /// <summary>
        /// Saves on every way of closing, including the title bar, not only through the buttons.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            CommitGridEdits();
            SaveSources();
            base.OnClosing(e);
        }

        /// <summary>
        /// The cell edit is committed before the row edit, so the value still being edited is part
        /// of the row that gets committed.
        /// </summary>
        private void CommitGridEdits()
        {
            _ = sourceGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            _ = sourceGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        private void UpdateSourceCountStatus() => statusText.Text = string.Format(RuntimeGuard.Lookup(1924148444), CountSources.Count);

        /// <summary>
        /// Both the rows and the mappings are cleared first, so reloading cannot leave mappings
        /// keyed to old rows. Null strings from the file become empty. Selecting the first row at
        /// the end builds the mapping panel for it.
        /// </summary>
        private void LoadSources()
        {
            CountSources.Clear();
            streetLightConfigurations.Clear();
            if (session.GetHelperFile().CountImportSources == null || session.GetHelperFile().CountImportSources.Count == 0)
            {
                AddDefaultSources();
                SelectedCountSource = CountSources.FirstOrDefault();
                return;
            }

            foreach (VHelper.CountImportSettings settings in session.GetHelperFile().CountImportSources)
            {
                ImportSettingsModel source = new()
                {
                    IsEnabled = settings.IsEnabled,
                    CountType = settings.CountType,
                    HourLabel = settings.HourLabel ?? string.Empty,
                    SimulationTimeRange = settings.SimulationTimeRange ?? string.Empty,
                    FilePath = settings.FilePath ?? string.Empty,
                    WorksheetName = settings.WorksheetName ?? string.Empty,
                    RangeAddress = settings.RangeAddress ?? string.Empty
                };

                CountSources.Add(source);
                if (IsStreetLightSource(source))
                {
                    MappingSettings mapping = GetOrCreateStreetLightConfig(source);
                    CopyToMapping(settings, mapping);
                }
            }

            SelectedCountSource = CountSources.FirstOrDefault();
        }

        /// <summary>
        /// Replaces the whole saved list, so removed rows disappear from the helper file. Nothing
        /// is saved when there is no helper file.
        /// </summary>
        private void SaveSources()
        {
            if (session.GetHelperFile() == null)
            {
                return;
            }

            session.GetHelperFile().CountImportSources = CountSources.Select(ToSettings).ToList();
        }

        /// <summary>
        /// OD rows always save a mapping, creating a default one if none exists yet; other rows
        /// save none.
        /// </summary>
        private VHelper.CountImportSettings ToSettings(ImportSettingsModel source)
        {
            VHelper.CountImportSettings settings = new()
            {
                IsEnabled = source.IsEnabled,
                CountType = source.CountType,
                HourLabel = source.HourLabel ?? string.Empty,
                SimulationTimeRange = source.SimulationTimeRange ?? string.Empty,
                FilePath = source.FilePath ?? string.Empty,
                WorksheetName = source.WorksheetName ?? string.Empty,
                RangeAddress = source.RangeAddress ?? string.Empty
            };

            if (IsStreetLightSource(source))
            {
                MappingSettings mapping = GetOrCreateStreetLightConfig(source);
                CopyToSettings(mapping, settings);
            }

            return settings;
        }

        /// <summary>
        /// Null columns become empty strings, and null day lists become empty, before they are
        /// handed to the mapping.
        /// </summary>
        private static void CopyToMapping(VHelper.CountImportSettings settings, MappingSettings mapping)
        {
            mapping.MappingWorksheetName = settings.StreetLightMappingWorksheetName ?? string.Empty;
            mapping.MappingRangeAddress = settings.StreetLightMappingRangeAddress ?? string.Empty;
            mapping.LinkIDColumn = settings.StreetLightLinkIDColumn ?? string.Empty;
            mapping.StreetLightZoneColumn = settings.StreetLightZoneColumn ?? string.Empty;
            mapping.OriginZoneColumn = settings.StreetLightOriginZoneColumn ?? string.Empty;
            mapping.DestinationZoneColumn = settings.StreetLightDestinationZoneColumn ?? string.Empty;
            mapping.DayOfWeekColumn = settings.StreetLightDayOfWeekColumn ?? string.Empty;
            mapping.TimePeriodColumn = settings.StreetLightTimePeriodColumn ?? string.Empty;
            mapping.TripsColumn = settings.StreetLightTripsColumn ?? string.Empty;
            mapping.SetSelectedDayTypes(settings.StreetLightSelectedDayTypes ?? Enumerable.Empty<string>());
            mapping.SetSelectedDayParts(settings.StreetLightSelectedDayParts ?? Enumerable.Empty<string>());
        }

        private static void CopyToSettings(MappingSettings mapping, VHelper.CountImportSettings settings)
        {
            settings.StreetLightMappingWorksheetName = mapping.MappingWorksheetName ?? string.Empty;
            settings.StreetLightMappingRangeAddress = mapping.MappingRangeAddress ?? string.Empty;
            settings.StreetLightLinkIDColumn = mapping.LinkIDColumn ?? string.Empty;
            settings.StreetLightZoneColumn = mapping.StreetLightZoneColumn ?? string.Empty;
            settings.StreetLightOriginZoneColumn = mapping.OriginZoneColumn ?? string.Empty;
            settings.StreetLightDestinationZoneColumn = mapping.DestinationZoneColumn ?? string.Empty;
            settings.StreetLightDayOfWeekColumn = mapping.DayOfWeekColumn ?? string.Empty;
            settings.StreetLightTimePeriodColumn = mapping.TimePeriodColumn ?? string.Empty;
            settings.StreetLightTripsColumn = mapping.TripsColumn ?? string.Empty;
            // The day selections are copied into new lists, so later edits in the panel do not
            // change the saved settings.
            settings.StreetLightSelectedDayTypes = [.. mapping.SelectedDayTypes];
            settings.StreetLightSelectedDayParts = [.. mapping.SelectedDayParts];
        }

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between check
        /// and call cannot cause a null call.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_Closed(object sender, EventArgs e) => networkCache.Dispose();
    }
}
