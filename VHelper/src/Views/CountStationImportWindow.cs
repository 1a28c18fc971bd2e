/*
 * Builds a dialog that matches count stations to network links and shows the matches in a grid.
 * The constructor fills the inputs from the stored import settings and the network, while flow
 * data stays null until loaded. Once flows exist, edits to the inputs, the Return key or a new
 * date call RefreshResults. That method validates every input through BuildOptions, reruns the
 * matching, rebuilds the grid columns and rows, and writes a status line. OK enables only when at
 * least one matched entry is selected.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Linq; using System.Windows; using System.Windows.Controls; using System.Windows.Data; using System.Windows.Input; using Microsoft.Win32; using VHelper;
#pragma warning disable CS0169, CS0067, CS0219, CS8618, CS8600, CS0162

namespace Views
{
    public sealed partial class CountStationImportWindow : Window
    {
        /// <summary>
        /// flowSeries stays null until counts are loaded, and every refresh handler checks it
        /// first. updatingDates stops the date combo from triggering a refresh while FillDateCombo
        /// rebuilds it.
        /// </summary>
        private readonly VHelper.VISSIMNetwork network; private readonly VHelper.VHelperFile vhelperFile; private readonly string sourcePath; private List<CountStationEntry> entries = new(); private List<DateTime> availableDates = new(); private List<LinkRecord2> links; private List<FlowSeries> flowSeries; private bool updatingDates; private RunSummary2 pendingSelection;
        /// <summary>
        /// InitializeComponent must run first, because every later statement writes to named
        /// controls. A null network or file throws, but a null path is stored as is.
        /// </summary>
        internal CountStationImportWindow(VHelper.VISSIMNetwork net, VHelper.VHelperFile file, string path) { this.InitializeComponent(); KeyboardShortcutBinder.BindKeyDown(this);
            network=net??throw new ArgumentNullException(RuntimeGuard.Lookup(1924410605)); vhelperFile=file??throw new ArgumentNullException(RuntimeGuard.Lookup(1924410582)); sourcePath=path;
            var settings=file.CountStationImport ?? new VHelper.CountStationImportSettings();
            // A stored distance of zero or less falls back to 15, so the box never starts at 0.
            locationFileBox.Text=settings.LocationFile ?? string.Empty; countsFolderBox.Text=settings.CountsFolder ?? string.Empty; maxDistanceBox.Text=(settings.MaxDistanceMeters>0?settings.MaxDistanceMeters:15d).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.CurrentCulture);
            // Distinct connector IDs are used first, and the link connector list is used only when
            // that query comes back empty.
            var ids=LinkConnectorQueries.GetDistinctConnectorIds(net); if(ids.Count==0)ids=LinkConnectorQueries.GetLinkConnectorIds(net); stationIdsBox.Text=string.Join(RuntimeGuard.Lookup(1924542309), ids.Select(id=>id.ToString(CultureInfo.InvariantCulture)));
            // availableDates is still empty here, so the combo holds only its first item and any
            // stored day falls back to index 0.
            var start=ClockTimeHelper.ResolveClockAtZero(net,file); dayBox.Text=start.HasValue?ClockTimeHelper.FormatMinutesAsClock(start.Value):string.Empty; FillDateCombo(settings.Day); statusText.Text=RuntimeGuard.Lookup(1924410587); }
        internal RunSummary2 GetPendingSelection() { return pendingSelection; }
        private void SetPendingSelection(RunSummary2 selection) { pendingSelection = selection; }
        internal TextBox GetLocationFileBox() { return locationFileBox; }
        internal TextBox GetCountsFolderBox() { return countsFolderBox; }
        internal TextBox GetStationIdsBox() { return stationIdsBox; }
        internal TextBox GetDayBox() { return dayBox; }
        internal ComboBox GetDateComboBox() { return dateComboBox; }
        internal DataGrid GetResultsGrid() { return resultsGrid; }
        internal TextBlock GetStatusText() { return statusText; }
        internal Button GetActionButton() { return okButton; }
        internal CheckBox GetSecondOptionBox() { return secondOptionBox; }
        /// <summary>
        /// Each refresh replaces this list rather than clearing it, so a reference taken earlier
        /// keeps the older results.
        /// </summary>
        internal IList<CountStationEntry> GetResults() { return entries; }
        private void BrowseLocationFile_Click(object sender, RoutedEventArgs e) {
            // The initial directory is set only when the box holds an existing file, not just a
            // folder.
            var dialog=new OpenFileDialog { Title=RuntimeGuard.Lookup(1924410376), Filter=RuntimeGuard.Lookup(1924410466) }; if(File.Exists(locationFileBox.Text))dialog.InitialDirectory=Path.GetDirectoryName(locationFileBox.Text);
            if(dialog.ShowDialog(this).GetValueOrDefault())locationFileBox.Text=dialog.FileName;
        }
        private void BrowseCountsFolder_Click(object sender, RoutedEventArgs e) {
            // This file dialog stands in for a folder picker. Turning off the file-exists and name
            // checks lets the user accept the preset file name inside the target folder.
            var dialog=new OpenFileDialog { Title=RuntimeGuard.Lookup(1924410798), CheckFileExists=false, CheckPathExists=true, ValidateNames=false, FileName=RuntimeGuard.Lookup(1924410860) }; if(Directory.Exists(countsFolderBox.Text))dialog.InitialDirectory=countsFolderBox.Text;
            // When the returned path is not a directory, its parent is used, so picking any file
            // in a folder still yields that folder.
            if(dialog.ShowDialog(this).GetValueOrDefault()){var folder=Directory.Exists(dialog.FileName)?dialog.FileName:Path.GetDirectoryName(dialog.FileName); if(!string.IsNullOrEmpty(folder))countsFolderBox.Text=folder;}
        }
        private void LoadButton_Click(object sender, RoutedEventArgs e)=>LoadCounts();
        /// <summary>
        /// Item 0 is a fixed entry and item i+1 is availableDates[i]. Text that is not found
        /// selects item 0. The finally block clears the flag even if filling fails.
        /// </summary>
        private void FillDateCombo(string selected) { updatingDates=true; try { dateComboBox.Items.Clear(); dateComboBox.Items.Add(RuntimeGuard.Lookup(1924410740)); foreach(var date in availableDates)dateComboBox.Items.Add(date.ToString(RuntimeGuard.Lookup(1924649599),CultureInfo.InvariantCulture)); int index=string.IsNullOrEmpty(selected)?0:dateComboBox.Items.IndexOf(selected); dateComboBox.SelectedIndex=index>=0?index:0; } finally{updatingDates=false;} }
        private string GetSelectedDateText()=>dateComboBox.SelectedIndex>0?dateComboBox.SelectedItem as string:string.Empty;
        /// <summary>
        /// Item 0 maps to no date, and item 3 maps to availableDates[2]. The bounds check returns
        /// null if the combo and the list disagree.
        /// </summary>
        private DateTime? GetSelectedDate()=>dateComboBox.SelectedIndex>0&&dateComboBox.SelectedIndex-1<availableDates.Count?availableDates[dateComboBox.SelectedIndex-1]:null;
        private void DateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { if(!updatingDates&&flowSeries!=null)RefreshResults(); }
        private void Input_LostFocus(object sender, RoutedEventArgs e) { if(flowSeries!=null)RefreshResults(); }
        private void Input_KeyDown(object sender, KeyEventArgs e) { if(e.Key==Key.Return&&flowSeries!=null){RefreshResults();e.Handled=true;} }
        private RunOptions2 BuildOptions() {
            // IDs may be split by commas, semicolons or spaces. One bad or negative part rejects
            // the whole list. For example, "3, 7;7" parses to 3, 7, 7 and then becomes 3, 7 after
            // the distinct sort below.
            var ids=new List<int>(); foreach(var part in stationIdsBox.Text.Split(new[]{',',';',' '},StringSplitOptions.RemoveEmptyEntries)) { if(!int.TryParse(part,NumberStyles.Integer,CultureInfo.InvariantCulture,out int id)||id<0) { statusText.Text=RuntimeGuard.Lookup(1924410710); return null; } ids.Add(id); }
            if(ids.Count==0){statusText.Text=RuntimeGuard.Lookup(1924411019);return null;}
            var start=ClockTimeHelper.ParseClockTime(dayBox.Text); if(!start.HasValue){statusText.Text=RuntimeGuard.Lookup(1924410920);return null;}
            // The distance is parsed with the current culture, matching how the constructor
            // formats it, and it must be above zero.
            if(!double.TryParse(maxDistanceBox.Text.Trim(),NumberStyles.Float,CultureInfo.CurrentCulture,out double distance)||distance<=0){statusText.Text=RuntimeGuard.Lookup(1924411300);return null;}
            var options=new RunOptions2(); options.SetSelectedIds(ids.Distinct().OrderBy(id=>id).ToList()); options.SetThreshold(start.Value); options.SetStartTime(GetSelectedDate()); options.SetTimeStep(distance); options.SetIsEnabled(firstOptionBox.IsChecked==true); options.SetShowLabels(secondOptionBox.IsChecked==true);
            return options;
        }
        internal void RefreshResults() {
            var options=BuildOptions();
            // When inputs are invalid, the status keeps the message from BuildOptions. The grid is
            // rebuilt with only the fixed columns and no rows.
            if(options==null||flowSeries==null){entries=new();PopulateResultsGrid(null);}
            else{
                entries=CountDataParser.MatchCountsToLinks(network,links,flowSeries,options); PopulateResultsGrid(options); int placed=entries.Count(entry=>entry.GetIsMatched());
                // Singular or plural pieces are picked by whether a count equals 1. A null link
                // list counts as 0. The last piece depends on whether any entry is unplaced.
                statusText.Text=flowSeries.Count.ToString(CultureInfo.CurrentCulture)+(flowSeries.Count==1?RuntimeGuard.Lookup(1924411385):RuntimeGuard.Lookup(1924411266))+(links?.Count??0).ToString(CultureInfo.CurrentCulture)+RuntimeGuard.Lookup(1924411349)+placed.ToString(CultureInfo.CurrentCulture)+(placed==1?RuntimeGuard.Lookup(1924410196):RuntimeGuard.Lookup(1924410212))+RuntimeGuard.Lookup(1924411184)+(placed<entries.Count?RuntimeGuard.Lookup(1924411144):RuntimeGuard.Lookup(1924545334));
            }
        }
        /// <summary>
        /// Columns are rebuilt on every call because the number of per-ID columns depends on the
        /// options. A NaN width means auto size.
        /// </summary>
        private void PopulateResultsGrid(RunOptions2 options) {
            resultsGrid.Columns.Clear(); Action<string,string,double> addColumn=(header,path,width)=>resultsGrid.Columns.Add(new DataGridTextColumn{Header=header,Binding=new Binding(path),Width=double.IsNaN(width)?new DataGridLength(1,DataGridLengthUnitType.Auto):new DataGridLength(width)});
            // The two-way binding with PropertyChanged writes each click to the row object at
            // once, and the row passes it on to its entry.
            resultsGrid.Columns.Add(new DataGridCheckBoxColumn{Header=RuntimeGuard.Lookup(1924411204),Binding=new Binding(RuntimeGuard.Lookup(1924411204)){Mode=BindingMode.TwoWay,UpdateSourceTrigger=UpdateSourceTrigger.PropertyChanged}});
            addColumn(RuntimeGuard.Lookup(1924411214),RuntimeGuard.Lookup(1924411214),300);addColumn(RuntimeGuard.Lookup(1924411580),RuntimeGuard.Lookup(1924411567),260);addColumn(RuntimeGuard.Lookup(1924411536),RuntimeGuard.Lookup(1924411546),double.NaN);addColumn(RuntimeGuard.Lookup(1924411530),RuntimeGuard.Lookup(1924411530),double.NaN);addColumn(RuntimeGuard.Lookup(1924411647),RuntimeGuard.Lookup(1924411629),double.NaN);
            // Each selected ID adds a column titled with the threshold plus the ID divided by 60
            // in integer math. For example, a threshold of 480 and ID 125 give 482. The binding
            // path includes the column index.
            var hours=options?.GetSelectedIds()?.ToList()??new List<int>(); for(int index=0;index<hours.Count;index++)addColumn(ClockTimeHelper.FormatMinutesAsClock(options.GetThreshold()+hours[index]/60),RuntimeGuard.Lookup(1924411602)+index.ToString(CultureInfo.InvariantCulture)+RuntimeGuard.Lookup(1924562061),double.NaN);
            // This last column is read-only and takes up the remaining width.
            resultsGrid.Columns.Add(new DataGridTextColumn{Header=RuntimeGuard.Lookup(1924625851),Binding=new Binding(RuntimeGuard.Lookup(1924625851)),IsReadOnly=true,Width=new DataGridLength(1,DataGridLengthUnitType.Star)});
            // Rows follow the preference rank, and missing numeric values show as empty strings.
            resultsGrid.ItemsSource=entries.OrderBy(entry=>entry.GetPreferenceRank()).Select(entry=>new VHelper.CountStationRow(entry,hours,()=>okButton.IsEnabled=entries.Any(item=>item.GetIsMatched()))).ToList();
            // OK reflects the selection state of entries; each row's change callback sets it again.
            okButton.IsEnabled=entries.Any(entry=>entry.GetIsMatched());
        }
        /// <summary>
        /// Reads the placemarks from the location file and every CSV file of the counts folder;
        /// a file that holds no count series is skipped. The day list is rebuilt from the loaded
        /// series, keeping the day picked before when it is still there, and the matching runs.
        /// </summary>
        private void LoadCounts()
        {
            string folder = countsFolderBox.Text.Trim();
            if (!Directory.Exists(folder))
            {
                statusText.Text = "Select a folder that holds the count CSV files.";
                return;
            }

            try
            {
                List<LinkRecord2> records = CountDataParser.LoadRecords(locationFileBox.Text.Trim());
                List<FlowSeries> series = new List<FlowSeries>();
                foreach (string path in Directory.GetFiles(folder, "*.csv").OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
                {
                    FlowSeries parsed = CountDataParser.ParseCountFile(path, File.ReadAllLines(path));
                    if (parsed != null)
                    {
                        series.Add(parsed);
                    }
                }

                string selectedDate = GetSelectedDateText();
                links = records;
                flowSeries = series;
                availableDates = CountDataParser.CollectDistinctDates(series);
                FillDateCombo(selectedDate);
                RefreshResults();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is InvalidDataException || exception is System.Xml.XmlException)
            {
                statusText.Text = exception.Message;
            }
        }

        /// <summary>
        /// Writes the counts of the matched stations onto their links and the stations into the
        /// project file (CountDataParser.BuildCountReport), keeps the report for the caller and
        /// stores the window's inputs for the next time. Nothing is written while the inputs are
        /// invalid, no counts are loaded or no station is matched.
        /// </summary>
        private bool TryAccept()
        {
            RunOptions2 options = BuildOptions();
            if (options == null || flowSeries == null || !entries.Any(entry => entry.GetIsMatched()))
            {
                return false;
            }

            SetPendingSelection(CountDataParser.BuildCountReport(network, vhelperFile, entries, options));
            double.TryParse(maxDistanceBox.Text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out double distance);
            vhelperFile.CountStationImport = new VHelper.CountStationImportSettings
            {
                LocationFile = locationFileBox.Text.Trim(),
                CountsFolder = countsFolderBox.Text.Trim(),
                Day = GetSelectedDateText(),
                MaxDistanceMeters = distance
            };
            return true;
        }
        /// <summary>
        /// Setting DialogResult to true closes a window shown with ShowDialog and reports
        /// acceptance.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e) { if(TryAccept())DialogResult=true; }
    }
}
