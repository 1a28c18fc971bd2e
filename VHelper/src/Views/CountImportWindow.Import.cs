/*
 * The count import window's steps that work on the workbooks: checking every enabled row before an
 * import, running the import through CountDataImporter.ImportAllSheets, and filling an OD row's
 * mapping panel from its workbook (header names, day types and day parts, and the columns whose
 * header equals the default column name).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Views
{
    public sealed partial class CountImportWindow
    {
        /// <summary>
        /// Checks each row with its mapping (null for non-OD rows) through
        /// CountDataImporter.ImportCountRow, which marks the row valid or gives the reason. Every
        /// row is checked, so each one shows its own message; the result is true only when all
        /// pass.
        /// </summary>
        private bool ValidateSourcePairs(List<Tuple<ImportSettingsModel, MappingSettings>> pairs, Action<string> progress)
        {
            bool allValid = true;
            foreach (Tuple<ImportSettingsModel, MappingSettings> pair in pairs)
            {
                progress?.Invoke(Path.GetFileName(pair.Item1.FilePath ?? string.Empty));
                if (!CountDataImporter.ImportCountRow(pair.Item1, pair.Item2, networkCache))
                {
                    allValid = false;
                }
            }
            return allValid;
        }

        /// <summary>
        /// Imports the classified rows into the session's network and helper file and stores them
        /// beside the project; OD rows read their mapping from the panel's dictionary.
        /// </summary>
        private CrawlStatistics RunImport(ItemClassifier classifier, string projectPath, Action<string> progress, CancellationToken cancellationToken)
        {
            return CountDataImporter.ImportAllSheets(classifier, session.GetNetwork(), session.GetHelperFile(), projectPath,
                GetOrCreateStreetLightConfig, progress, cancellationToken, networkCache);
        }

        /// <summary>
        /// The mapping sheet's headers are the row above its range; the trip sheet's headers are the
        /// first row of the row's own range. Both go to the column lists, and the distinct values
        /// of the day-of-week and time-period columns become the day type and day part choices.
        /// </summary>
        private void LoadMappingColumns(ImportSettingsModel source, MappingSettings mapping)
        {
            if (source is null || mapping is null || string.IsNullOrWhiteSpace(source.FilePath) || !File.Exists(source.FilePath))
            {
                return;
            }

            try
            {
                List<string> mappingHeaders = null;
                List<string> tripHeaders = null;
                List<string> dayTypes = new List<string>();
                List<string> dayParts = new List<string>();
                bool loaded = LoadWithProgress(source.FilePath, "Reading columns", () =>
                {
                    mappingHeaders = CountDataImporter.ReadColumnHeaders(source.FilePath, mapping.MappingWorksheetName, mapping.MappingRangeAddress, networkCache);
                    tripHeaders = CountDataImporter.ReadRowHeaders(source.FilePath, source.WorksheetName, source.RangeAddress, networkCache);
                    if (tripHeaders != null)
                    {
                        CountDataImporter.ReadLinkTables(source.FilePath, source.WorksheetName, source.RangeAddress, mapping.DayOfWeekColumn, mapping.TimePeriodColumn, dayTypes, dayParts, networkCache);
                    }
                    return new object();
                }) != null;
                if (!loaded)
                {
                    return;
                }

                ReplaceItems(mapping.AvailableODColumnNames, tripHeaders ?? new List<string>());
                ReplaceItems(mapping.AvailableMappingColumnNames, (mappingHeaders ?? new List<string>()).Concat(tripHeaders ?? new List<string>()).Distinct(StringComparer.Ordinal));
                mapping.RefreshDayTypes(dayTypes.Where(value => !string.IsNullOrWhiteSpace(value)));
                mapping.RefreshDayParts(dayParts.Where(value => !string.IsNullOrWhiteSpace(value)));
                statusText.Text = mapping.AvailableMappingColumnNames.Count == 0 ? "No column headers were found in the mapping or trip ranges." : mapping.AvailableMappingColumnNames.Count + " columns loaded.";
            }
            catch (Exception exception)
            {
                statusText.Text = "Columns could not be read: " + exception.Message;
            }
        }

        /// <summary>
        /// Picks, among the loaded columns, the ones named like the default LinkID and Zone
        /// columns; a column with no such header keeps its current choice.
        /// </summary>
        private void DetectLinkColumns(ImportSettingsModel source, MappingSettings mapping)
        {
            if (source is null || mapping is null)
            {
                return;
            }
            if (mapping.AvailableMappingColumnNames.Count == 0)
            {
                LoadMappingColumns(source, mapping);
            }

            MappingSettings defaults = new();
            SetLinkColumns(mapping,
                FindColumnNamed(mapping.AvailableMappingColumnNames, defaults.LinkIDColumn) ?? mapping.LinkIDColumn,
                FindColumnNamed(mapping.AvailableMappingColumnNames, defaults.StreetLightZoneColumn) ?? mapping.StreetLightZoneColumn);
        }

        /// <summary>
        /// Same as DetectLinkColumns for the origin, destination, day-of-week, time-period and
        /// trips columns of the trip sheet.
        /// </summary>
        private void DetectTripColumns(ImportSettingsModel source, MappingSettings mapping)
        {
            if (source is null || mapping is null)
            {
                return;
            }
            if (mapping.AvailableODColumnNames.Count == 0)
            {
                LoadMappingColumns(source, mapping);
            }

            MappingSettings defaults = new();
            IList<string> columns = mapping.AvailableODColumnNames;
            SetTripColumns(mapping,
                FindColumnNamed(columns, defaults.OriginZoneColumn) ?? mapping.OriginZoneColumn,
                FindColumnNamed(columns, defaults.DestinationZoneColumn) ?? mapping.DestinationZoneColumn,
                FindColumnNamed(columns, defaults.DayOfWeekColumn) ?? mapping.DayOfWeekColumn,
                FindColumnNamed(columns, defaults.TimePeriodColumn) ?? mapping.TimePeriodColumn,
                FindColumnNamed(columns, defaults.TripsColumn) ?? mapping.TripsColumn);
        }

        /// <summary>
        /// The first column whose header equals the name when case, spaces and underscores are
        /// ignored, or null.
        /// </summary>
        private static string FindColumnNamed(IEnumerable<string> columns, string name)
        {
            string key = SimplifyColumnName(name);
            return key.Length == 0 ? null : columns.FirstOrDefault(column => SimplifyColumnName(column) == key);
        }

        private static string SimplifyColumnName(string name) => new string((name ?? string.Empty).Where(c => c != ' ' && c != '_').Select(char.ToUpperInvariant).ToArray());
    }
}
