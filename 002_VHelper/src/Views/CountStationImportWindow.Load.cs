/*
 * The count-station window's two steps that read and write: loading the station placemarks and
 * the count files, and accepting the matched stations into the network and the project file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Views
{
    public sealed partial class CountStationImportWindow
    {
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
    }
}
