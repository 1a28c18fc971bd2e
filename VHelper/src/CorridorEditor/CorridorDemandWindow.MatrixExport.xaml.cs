/*
 * Holds the demand-window helpers that turn matrix data into exports and diagram input. One group
 * uses reflection to pull integer id pairs out of arbitrary demand objects. Another group formats
 * labels, picks free composition and input ids, and writes vehicle-composition shares. The
 * selected tab decides which matrix is used, and that matrix becomes either CSV text with row and
 * column totals or a SegmentCollection of positive origin-destination volumes. That collection is
 * limited to active corridor origin and destination zones. The handlers at the end tie this to the
 * window: they check the corridor, build segments, update the view controller and write status
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using VHelper;
using VHelper.Properties;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Walks the public instance properties of source and sorts each by its letters-and-digits,
        /// lower-case name. Pair properties supply (key, id) entries, and target properties supply
        /// ids that are only used as a fallback. If no pair entry is found, every distinct fallback
        /// id is paired with every distinct target id, or with a null key when there are no
        /// targets. For example, fallback ids [5, 5] and targets [2, 3] give (2, 5) and (3, 5).
        /// </summary>
        private static IEnumerable<KeyValuePair<int?, int>> FlattenDemandEntries(object source)
        {
            var entries = new List<KeyValuePair<int?, int>>();
            var targetIds = new List<int>();
            var fallbackIds = new List<int>();
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var key = NormalizeKey(property.Name);
                var value = ReadPropertyValue(source, property);
                // && binds tighter than ||, so the third lookup only counts when the fourth or
                // fifth is also present. Either of the first two on its own is enough.
                var isPairProperty = key.Contains(StringTable.Lookup(114386435)) || key.Contains(StringTable.Lookup(114386459)) || key.Contains(StringTable.Lookup(114386551)) && (key.Contains(StringTable.Lookup(114386500)) || key.Contains(StringTable.Lookup(114386513)));
                // A name that contains the third lookup without meeting the pair rule is treated
                // as a target list.
                var isTargetProperty = key.Contains(StringTable.Lookup(114386551)) && !isPairProperty;
                if (isTargetProperty)
                {
                    targetIds.AddRange(EnumerateIntValues(value));
                }
                // Properties that are not pair properties only feed targetIds. Nothing they hold
                // becomes an entry directly.
                if (!isPairProperty)
                {
                    continue;
                }
                // A dictionary value is read as key to id. Other values are read item by item
                // through named properties.
                var dictionary = value as IDictionary;
                if (dictionary != null)
                {
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        var entryKey = ToNullableInt(entry.Key);
                        var entryValue = ToNullableInt(entry.Value);
                        // An entry is dropped when its value does not convert to an int, but a key
                        // that does not convert is kept as null.
                        if (entryValue.HasValue)
                        {
                            entries.Add(new KeyValuePair<int?, int>(entryKey, entryValue.Value));
                        }
                    }
                }
                else
                {
                    // EnumerateItems yields the value itself before its elements, so one object
                    // with matching properties counts as a single item.
                    foreach (var item in EnumerateItems(value))
                    {
                        // The first listed name that exists on the item's type supplies the value.
                        // If that value does not convert, the origin is null and the later names
                        // are not tried.
                        int? originId = ReadFirstIntProperty(item, StringTable.Lookup(114386850), StringTable.Lookup(114386817), StringTable.Lookup(114386912), StringTable.Lookup(114386886), StringTable.Lookup(114386908),
                                       StringTable.Lookup(114386728), StringTable.Lookup(114386691));
                        int? destinationId = ReadFirstIntProperty(item, StringTable.Lookup(114386718), StringTable.Lookup(114386793), StringTable.Lookup(114386756), StringTable.Lookup(114386769));
                        if (originId.HasValue)
                        {
                            // The destination id is the key, which may be null, and the origin id
                            // is the value.
                            entries.Add(new KeyValuePair<int?, int>(destinationId, originId.Value));
                        }
                    }
                    // The whole property value is also tried as one id. It is only used when no
                    // entries at all were collected.
                    var singleId = ToNullableInt(value);
                    if (singleId.HasValue)
                    {
                        fallbackIds.Add(singleId.Value);
                    }
                }
            }
            if (entries.Count == 0)
            {
                foreach (var fallbackId in fallbackIds.Distinct())
                {
                    if (targetIds.Count == 0)
                    {
                        entries.Add(new KeyValuePair<int?, int>(default, fallbackId));
                    }
                    else
                    {
                        foreach (var targetId in targetIds.Distinct())
                        {
                            entries.Add(new KeyValuePair<int?, int>(targetId, fallbackId));
                        }
                    }
                }
            }
            return entries;
        }
        /// <summary>
        /// Lazily yields value first and then each element when value is enumerable. A null value
        /// yields one null and stops.
        /// </summary>
        private static IEnumerable<object> EnumerateItems(object value)
        {
            yield return value;
            var items = value as IEnumerable;
            if (items != null)
            {
                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// If the value converts to an int as a whole, that single id is returned and its elements
        /// are not examined. Otherwise each convertible element is yielded, and elements that do
        /// not convert are skipped.
        /// </summary>
        private static IEnumerable<int> EnumerateIntValues(object value)
        {
            var singleValue = ToNullableInt(value);
            if (singleValue.HasValue)
            {
                yield return singleValue.Value;
                yield break;
            }
            var items = value as IEnumerable;
            if (items == null)
            {
                yield break;
            }
            foreach (var item in items)
            {
                var itemValue = ToNullableInt(item);
                if (itemValue.HasValue)
                {
                    yield return itemValue.Value;
                }
            }
        }
        private static int? ReadFirstIntProperty(object source, params string[] propertyNames)
        {
            return ToNullableInt(FindFirstPropertyValue(source, propertyNames));
        }
        /// <summary>
        /// Tries the names in order, ignoring case, and returns the value of the first property
        /// that exists, even when that value is null. It returns null when source or the name list
        /// is null, or when no name matches.
        /// </summary>
        private static object FindFirstPropertyValue(object source, params string[] propertyNames)
        {
            if (source == null || propertyNames == null)
            {
                return null;
            }
            foreach (var propertyName in propertyNames)
            {
                var property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null)
                {
                    return ReadPropertyValue(source, property);
                }
            }
            return null;
        }
        private static object ReadPropertyValue(object source, PropertyInfo property)
        {
            // Indexed properties cannot be read without arguments, so they are treated like a
            // missing property.
            var isUnreadable = source == null || property == null || property.GetIndexParameters().Length != 0;
            if (isUnreadable)
            {
                return null;
            }
            // An exception thrown by the getter is swallowed and read as null, so one failing
            // property does not stop a scan.
            try
            {
                return property.GetValue(source, null);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Converts a value to an int through its invariant string form. Objects that are not
        /// simple values are first replaced by their first matching id-like property. For example
        /// "12" gives 12, the double 3.0 gives 12's counterpart 3 because it prints as "3", 3.5
        /// gives null, and null gives null.
        /// </summary>
        private static int? ToNullableInt(object value)
        {
            if (value == null)
            {
                return null;
            }
            var isSimpleValue = value is string || value.GetType().IsPrimitive || value is decimal;
            if (!isSimpleValue)
            {
                var idValue = FindFirstPropertyValue(value, StringTable.Lookup(114319286), StringTable.Lookup(114315882), StringTable.Lookup(114315417), StringTable.Lookup(114311939));
                // ReferenceEquals stops the recursion when an id property returns the object
                // itself. If no id property is found, the object's own string form is parsed.
                if (idValue != null && !ReferenceEquals(idValue, value))
                {
                    return ToNullableInt(idValue);
                }
            }
            int parsed;
            // NumberStyles.Integer allows a sign and surrounding white space but no decimal point
            // or group separators, so a value such as "1,000" fails.
            if (!int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                return null;
            }
            return parsed;
        }
        /// <summary>
        /// Keeps only letters and digits, lower-cased with the invariant culture. For example
        /// "Origin_Zone ID" becomes "originzoneid". Null or white space gives an empty string.
        /// </summary>
        private static string NormalizeKey(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            return new string(name.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }
        /// <summary>
        /// Shares up to 1E-06, including zero and negative values, return without touching the
        /// composition, so any earlier entry for that type stays. The share is stored as a float
        /// under the vehicle type ID. The int value is written only when typeValues has that ID.
        /// </summary>
        internal static void SetVehicleCompositionShare(VehicleComposition composition, VISSIMVehicleType vehicleType, double share, IDictionary<int, int> typeValues)
        {
            var isSkipped = composition == null || vehicleType == null || share <= 1E-06;
            if (isSkipped)
            {
                return;
            }
            composition.FloatValues()[vehicleType.ID] = Convert.ToSingle(share);
            int typeValue;
            if (typeValues != null && typeValues.TryGetValue(vehicleType.ID, out typeValue))
            {
                composition.IntValues()[vehicleType.ID] = typeValue;
            }
        }
        /// <summary>
        /// Starts one past the largest existing key, or at 1 when there are none. The loop then
        /// steps past any key that is already taken. For example, keys {1, 2, 7} give 8.
        /// </summary>
        private static int NextCompositionId(VISSIMNetwork network)
        {
            var id = network.VehicleCompositions.Count == 0 ? 1 : network.VehicleCompositions.Keys.Max() + 1;
            while (network.VehicleCompositions.ContainsKey(id))
            {
                id++;
            }
            return id;
        }
        /// <summary>
        /// Uses invariant culture so the same ids always give the same key text whatever the user's
        /// locale.
        /// </summary>
        private static string FormatSegmentKey(int first, int second, long linkId)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114383010), first, second, linkId);
        }
        private static string FormatLinkLabel(VISSIMNetwork network, long linkId)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114382978), GetConnectorName(network, linkId), linkId);
        }
        private static string FormatInputLabel(VISSIMNetwork network, string label, long linkId)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114383005), label, GetConnectorName(network, linkId), linkId);
        }
        private static string FormatConnectionLabel(VISSIMNetwork network, string label, long fromLinkId, long toLinkId)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114383090), label, GetConnectorName(network, fromLinkId), fromLinkId, GetConnectorName(network, toLinkId), toLinkId);
        }
        /// <summary>
        /// Returns the trimmed connector name. A fallback table string is used when the network,
        /// its connector dictionary, the connector or its name is missing.
        /// </summary>
        private static string GetConnectorName(VISSIMNetwork network, long linkId)
        {
            LinkConnector connector = null;
            var hasName = network?.LinkConnectorsDict != null && network.LinkConnectorsDict.TryGetValue(linkId, out connector) && connector != null && !string.IsNullOrWhiteSpace(connector.Name);
            if (hasName)
            {
                return connector.Name.Trim();
            }
            return StringTable.Lookup(114333647);
        }
        /// <summary>
        /// Checks only the general name prefix, with no id in it.
        /// </summary>
        private static bool HasNamedComposition(VISSIMNetwork network, VehicleInput input)
        {
            return HasNamedCompositionOptionalId(network, input, default);
        }
        private static bool HasNamedCompositionWithId(VISSIMNetwork network, VehicleInput input, int id)
        {
            return HasNamedCompositionOptionalId(network, input, new int?(id));
        }
        /// <summary>
        /// Looks up the composition by the input's composition id. A match needs a name that starts
        /// with the prefix and contains the marker string, both compared without case. When an id
        /// is given, the prefix also includes that id and a separator, so only a composition tied
        /// to that number matches.
        /// </summary>
        private static bool HasNamedCompositionOptionalId(VISSIMNetwork network, VehicleInput input, int? id)
        {
            VehicleComposition composition = null;
            if (input == null)
            {
                return false;
            }
            var isMissing = network == null || network.VehicleCompositions == null || !network.VehicleCompositions.TryGetValue(input.GetCompositionId(), out composition) || composition == null || string.IsNullOrWhiteSpace(composition.Name);
            if (isMissing)
            {
                return false;
            }
            var prefix = id.HasValue ? StringTable.Lookup(114383071) + id.Value.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114327192) : StringTable.Lookup(114383071);
            return composition.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && composition.Name.IndexOf(StringTable.Lookup(114382882), StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Finds the smallest positive id not used as the numeric part before the first '-' of any
        /// vehicle input key. Keys without such a part are ignored. For example, keys "1-a", "2-b"
        /// and "4-c" give 3.
        /// </summary>
        private static int FindFreeInputId(VISSIMNetwork network)
        {
            HashSet<int> usedIds = new HashSet<int>();
            foreach (string key in network.VehicleInputs.Keys)
            {
                int inputId;
                if (TryParseInputId(key, out inputId))
                {
                    usedIds.Add(inputId);
                }
            }
            int freeId;
            for (freeId = 1; usedIds.Contains(freeId); freeId++) { }
            return freeId;
        }
        /// <summary>
        /// Reads the text before the first '-' as an int. "12-3" gives 12. "-5" fails because the
        /// separator is at index 0, and "abc" fails because it has no separator. inputId is 0
        /// whenever the method returns false.
        /// </summary>
        private static bool TryParseInputId(string key, out int inputId)
        {
            inputId = 0;
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            var separatorIndex = key.IndexOf('-');
            if (separatorIndex <= 0)
            {
                return false;
            }
            return int.TryParse(key.Substring(0, separatorIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out inputId);
        }
        /// <summary>
        /// Uses the same prefix parsing as FindFreeInputId, so both agree on which ids are in use.
        /// </summary>
        private static bool HasInputForId(VISSIMNetwork network, int inputId)
        {
            bool found = network.VehicleInputs.Keys.Any(key => TryParseInputId(key, out var parsedId) && parsedId == inputId);
            return found;
        }
        /// <summary>
        /// Returns the first value in enumeration order that is above the threshold, not the
        /// smallest such value. With no match it returns float.MaxValue. For example, [3, 9, 5]
        /// with threshold 4 gives 9.
        /// </summary>
        private static float FirstValueAbove(IEnumerable<int> values, int threshold)
        {
            foreach (int value in values)
            {
                if (value > threshold)
                {
                    return value;
                }
            }
            return float.MaxValue;
        }
        /// <summary>
        /// Picks the matrix shown on the current tab. The demand, flows and log tabs have none. The
        /// feasibility tab uses zoneNames and demandMatrix and has no bounds. The ODME tab uses
        /// meResultMatrixData, and any other tab, including no selection, uses demandData. Values
        /// are copied so the caller can change them without altering the window's data.
        /// </summary>
        private bool TryGetSelectedMatrix(out string title, out IList<string> names, out double[,] values, out double?[] lowerBounds, out double?[] upperBounds)
        {
            title = string.Empty;
            names = null;
            values = null;
            lowerBounds = null;
            upperBounds = null;
            var selectedTab = mainTabs?.SelectedItem;
            if (selectedTab == DemandTabItem || selectedTab == FlowsTab || selectedTab == LogTab)
            {
                return false;
            }
            if (selectedTab == FeasibilityTab)
            {
                if (zoneNames == null || demandMatrix == null)
                {
                    return false;
                }
                title = StringTable.Lookup(114382900);
                names = zoneNames.ToList();
                values = (double[,])demandMatrix.Clone();
                return true;
            }
            LabeledMatrix matrix;
            if (selectedTab == OdmeResultTab)
            {
                title = StringTable.Lookup(114382859);
                matrix = meResultMatrixData;
            }
            else
            {
                title = StringTable.Lookup(114382872);
                matrix = demandData;
            }
            if (matrix == null)
            {
                return false;
            }
            names = matrix.GetNames().ToList();
            values = matrix.CloneDistances();
            // Bound arrays are created only when the matrix reports bounds, with one slot per
            // name. Otherwise the out values stay null, which BuildMatrixCsv reads as having no
            // target column or target row.
            if (matrix.HasLowerBounds())
            {
                lowerBounds = new double?[matrix.NameCount()];
                for (var index = 0; index < matrix.NameCount(); index++)
                {
                    lowerBounds[index] = matrix.GetLowerBound(index);
                }
            }
            if (matrix.HasUpperBounds())
            {
                upperBounds = new double?[matrix.NameCount()];
                for (var index = 0; index < matrix.NameCount(); index++)
                {
                    upperBounds[index] = matrix.GetUpperBound(index);
                }
            }
            return true;
        }
        /// <summary>
        /// Writes a square matrix as CSV. The header row holds a corner label, the names, a total
        /// column and an optional target column. Each data row holds its name, its values, the row
        /// total and its optional target. Then comes a totals row and, when column targets exist, a
        /// target row. For example, names A, B with values [[1, 2], [3, 4]] give rows "A,1,2,3",
        /// "B,3,4,7" and totals "4,6,10".
        /// </summary>
        private static string BuildMatrixCsv(IList<string> names, double[,] values, double?[] rowTargets, double?[] columnTargets)
        {
            if (names == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114382966));
            }
            if (values == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114382971));
            }
            var count = names.Count;
            // A matrix that is not square, or whose size does not match the name count, is
            // rejected before any text is built.
            if (values.GetLength(0) != count || values.GetLength(1) != count)
            {
                throw new ArgumentException(StringTable.Lookup(114382912), StringTable.Lookup(114383237));
            }
            if (rowTargets != null && rowTargets.Length != count)
            {
                throw new ArgumentException(StringTable.Lookup(114383242), StringTable.Lookup(114383309));
            }
            if (columnTargets != null && columnTargets.Length != count)
            {
                throw new ArgumentException(StringTable.Lookup(114383314), StringTable.Lookup(114383122));
            }
            var builder = new StringBuilder();
            List<string> row = new List<string>() { StringTable.Lookup(114383207) };
            row.AddRange(names);
            row.Add(StringTable.Lookup(114383210));
            if (rowTargets != null)
            {
                row.Add(StringTable.Lookup(114383226));
            }
            AppendCsvRow(builder, row);
            var columnTotals = new double[count];
            double grandTotal = 0;
            for (var rowIndex = 0; rowIndex < count; rowIndex++)
            {
                row = new List<string>() { names[rowIndex] };
                var rowTotal = 0.0;
                for (var columnIndex = 0; columnIndex < count; columnIndex++)
                {
                    var value = values[rowIndex, columnIndex];
                    row.Add(FormatNumber(value));
                    rowTotal = rowTotal + value;
                    columnTotals[columnIndex] += value;
                }
                grandTotal = grandTotal + rowTotal;
                row.Add(FormatNumber(rowTotal));
                if (rowTargets != null)
                {
                    row.Add(FormatNullableNumber(rowTargets[rowIndex]));
                }
                AppendCsvRow(builder, row);
            }
            row = new List<string>() { StringTable.Lookup(114383177) };
            for (var columnIndex = 0; columnIndex < count; columnIndex++)
            {
                row.Add(FormatNumber(columnTotals[columnIndex]));
            }
            row.Add(FormatNumber(grandTotal));
            if (rowTargets != null)
            {
                // The totals row ends with the sum of the row targets, so it lines up under the
                // target column.
                row.Add(FormatNumber(SumValues(rowTargets)));
            }
            AppendCsvRow(builder, row);
            if (columnTargets != null)
            {
                row = new List<string>() { StringTable.Lookup(114383526) };
                for (var columnIndex = 0; columnIndex < count; columnIndex++)
                {
                    row.Add(FormatNullableNumber(columnTargets[columnIndex]));
                }
                row.Add(FormatNumber(SumValues(columnTargets)));
                if (rowTargets != null)
                {
                    // The blank cell pads the target row under the row-target column, so every row
                    // has the same number of fields.
                    row.Add(string.Empty);
                }
                AppendCsvRow(builder, row);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Null entries are skipped, and an empty array sums to 0.
        /// </summary>
        private static double SumValues(double?[] values)
        {
            var total = 0.0;
            foreach (var value in values)
            {
                if (value.HasValue)
                {
                    total += value.Value;
                }
            }
            return total;
        }
        /// <summary>
        /// Invariant culture keeps '.' as the decimal point, so numbers never add commas that would
        /// clash with the separators.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString(StringTable.Lookup(114383538), CultureInfo.InvariantCulture);
        }
        private static string FormatNullableNumber(double? value)
        {
            return value.HasValue ? FormatNumber(value.Value) : string.Empty;
        }
        /// <summary>
        /// Joins the fields with commas and ends the row with a line break. Null fields become
        /// empty. A field that contains a comma, quote, carriage return or line feed is passed
        /// through the replacement and then wrapped in double quotes, so it stays one field.
        /// </summary>
        private static void AppendCsvRow(StringBuilder builder, IEnumerable<string> fields)
        {
            bool isFirst = true;
            foreach (string field in fields)
            {
                if (!isFirst)
                {
                    builder.Append(',');
                }
                var text = field ?? string.Empty;
                bool needsQuotes = text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0;
                if (needsQuotes)
                {
                    builder.Append('"');
                    builder.Append(text.Replace(StringTable.Lookup(114320374), StringTable.Lookup(114302543)));
                    builder.Append('"');
                }
                else
                {
                    builder.Append(text);
                }
                isFirst = false;
            }
            builder.AppendLine();
        }
        /// <summary>
        /// Replaces each character that is not allowed in a file name with '_'. For example "a/b"
        /// becomes "a_b". A null, empty or white-space-only result becomes a default table name.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            string text = name ?? string.Empty;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                text = text.Replace(invalidChar, '_');
            }
            return string.IsNullOrWhiteSpace(text) ? StringTable.Lookup(114383498) : text;
        }
        private void OnShowZonesClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.ShouldSkip(0.1))
            {
                return;
            }
            // Both zone flags are set before ApplyOdZones so that zones are drawn for the corridor
            // and for its inner part.
            ShowCorridorODZonesOnStickDiagram = true;
            ShowInternalCorridorODZonesOnStickDiagram = true;
            ApplyOdZones(true, true, true);
        }
        /// <summary>
        /// Needs a current network, a valid corridor path and a non-empty segment collection, and
        /// each failure stops here. On success it switches the host to its second tab, draws the
        /// corridor diagram from the segments, records the selected corridor, fits the view and
        /// reports the segment count and total.
        /// </summary>
        private void OnShowStickDiagramClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.ShouldSkip(0.1))
            {
                return;
            }
            var network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(this, StringTable.Lookup(114353844), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (!ValidateCorridorPath(true))
            {
                return;
            }
            string matrixLabel;
            SegmentCollection segments;
            if (!TryGetExportMatrix(out segments, out matrixLabel))
            {
                return;
            }
            ShowCorridorODZonesOnStickDiagram = true;
            ViewController.ShowCorridorODZonesOnStickDiagram = true;
            ViewController.ShowInternalCorridorODZonesOnStickDiagram = ShowInternalCorridorODZonesOnStickDiagram;
            ViewController.SetCorridorODZones(CorridorODZones.ToList());
            networkHost.tabControlMain.SelectedIndex = 1;
            networkHost.Paths.ShowDiagram(network, DiagramType.CorridorOD, VHelperFile, null, null, null, segments, true);
            // Stores the selected corridor id and the inner-zone flag so later stick-diagram
            // actions know what is shown.
            selectedCorridorId = SelectedCorridor?.Id;
            hasCorridorSelection = true;
            isConnectorSelectionValid = ShowInternalCorridorODZonesOnStickDiagram;
            ChangeStickDiagramMode(AnalysisMode.StickDiagram);
            networkHost.Paths.FitToWindow();
            WindowStatus = string.Format(StringTable.Lookup(114383514), segments.GetSegments().Count, matrixLabel, segments.TotalLength());
        }
        /// <summary>
        /// Reads the active grid cell before the route visuals are cleared. If ApplyOdZones fails,
        /// the window is left with the visuals cleared and no new route.
        /// </summary>
        private void OnExportMatrixClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.ShouldSkip(0.1))
            {
                return;
            }
            bool hasCell = TryGetActiveGridCell(out var cell, out var isOrigin);
            ClearRouteVisuals();
            if (!ApplyOdZones(true, true, true))
            {
                return;
            }
            corridorVisual = null;
            // A route is drawn only when a grid cell was active, and the corridor name is reset
            // before it is drawn.
            if (hasCell)
            {
                corridorName = null;
                DrawCorridorRoute(cell, isOrigin);
            }
            WindowStatus = hasCell ? StringTable.Lookup(114383420) : StringTable.Lookup(114383569);
        }
        /// <summary>
        /// The ODME tab takes priority, then the feasibility tab. An arterial corridor on any other
        /// tab uses the ODME result, under the same label. Otherwise the OD matrix is used. The
        /// label chosen here also decides which status property TryBuildZonePairs updates.
        /// </summary>
        private bool TryGetExportMatrix(out SegmentCollection segments, out string matrixLabel)
        {
            segments = null;
            matrixLabel = string.Empty;
            if (mainTabs?.SelectedItem == OdmeResultTab)
            {
                matrixLabel = StringTable.Lookup(114383437);
                return TryBuildMeResultMatrix(out segments);
            }
            if (mainTabs?.SelectedItem == FeasibilityTab)
            {
                matrixLabel = StringTable.Lookup(114383451);
                return TryBuildFeasibilityMatrix(out segments);
            }
            if (IsArterialCorridorSelected())
            {
                matrixLabel = StringTable.Lookup(114383437);
                return TryBuildMeResultMatrix(out segments);
            }
            matrixLabel = StringTable.Lookup(114383785);
            return TryBuildOdMatrix(out segments);
        }
        /// <summary>
        /// Needs a valid corridor with OD zones and loaded feasibility data. On failure it sets
        /// FeasibilityMatrixStatus and shows it.
        /// </summary>
        private bool TryBuildFeasibilityMatrix(out SegmentCollection segments)
        {
            segments = null;
            var isValid = ValidateSelectedCorridor(false);
            if (!isValid || CorridorODZones.Count == 0)
            {
                FeasibilityMatrixStatus = StringTable.Lookup(114383758);
                MessageBox.Show(this, FeasibilityMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (zoneNames == null || demandMatrix == null)
            {
                FeasibilityMatrixStatus = StringTable.Lookup(114383653);
                MessageBox.Show(this, FeasibilityMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            var origins = GetZoneDictionary(true);
            var destinations = GetZoneDictionary(false);
            return TryBuildZonePairs(zoneNames, demandMatrix, origins, destinations, StringTable.Lookup(114383451), out segments);
        }
        /// <summary>
        /// Needs a valid corridor, a chosen day type and day part, demand data and at least one
        /// origin and one destination zone. Demand data is rebuilt when it is missing or not
        /// frozen.
        /// </summary>
        private bool TryBuildOdMatrix(out SegmentCollection segments)
        {
            segments = null;
            var isValid = ValidateSelectedCorridor(false);
            if (!isValid || CorridorODZones.Count == 0)
            {
                ODMatrixStatus = StringTable.Lookup(114383627);
                MessageBox.Show(this, ODMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (string.IsNullOrWhiteSpace(SelectedStreetLightODDayType) || string.IsNullOrWhiteSpace(SelectedStreetLightODDayPart))
            {
                ODMatrixStatus = StringTable.Lookup(114383685);
                MessageBox.Show(this, ODMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (demandData == null || !demandData.IsFrozen())
            {
                RebuildODMatrix();
            }
            // If demand data is still missing after the rebuild, whatever ODMatrixStatus currently
            // holds is shown.
            if (demandData == null)
            {
                MessageBox.Show(this, ODMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            var origins = GetZoneDictionary(true);
            var destinations = GetZoneDictionary(false);
            if (origins.Count == 0 || destinations.Count == 0)
            {
                ODMatrixStatus = StringTable.Lookup(114384051);
                MessageBox.Show(this, ODMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return TryBuildZonePairs(demandData.GetNames(), demandData.CloneDistances(), origins, destinations, StringTable.Lookup(114383785), out segments);
        }
        /// <summary>
        /// Uses the ODME result matrix as it stands and never rebuilds it. It fails when no result
        /// has been loaded.
        /// </summary>
        private bool TryBuildMeResultMatrix(out SegmentCollection segments)
        {
            segments = null;
            var isValid = ValidateSelectedCorridor(false);
            if (!isValid || CorridorODZones.Count == 0)
            {
                ODMEResultMatrixStatus = StringTable.Lookup(114384068);
                MessageBox.Show(this, ODMEResultMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (meResultMatrixData == null)
            {
                ODMEResultMatrixStatus = StringTable.Lookup(114383876);
                MessageBox.Show(this, ODMEResultMatrixStatus, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            var origins = GetZoneDictionary(true);
            var destinations = GetZoneDictionary(false);
            return TryBuildZonePairs(meResultMatrixData.GetNames(), meResultMatrixData.CloneDistances(), origins, destinations, StringTable.Lookup(114383437), out segments);
        }
        /// <summary>
        /// Makes a segment for each cell whose row name is an active origin, whose column name is
        /// an active destination and whose value is positive. Negative values are clamped to 0 and
        /// skipped. The out collection is never null, even on failure. For example, names [10, 20,
        /// 30] with origin 10 and destinations 20 and 30, where cell (0,1) is 5 and cell (0,2) is
        /// -2, give one segment 10→20 with volume 5.
        /// </summary>
        private bool TryBuildZonePairs(IList<string> names, double[,] values, IDictionary<string, CorridorZone> origins, IDictionary<string, CorridorZone> destinations, string matrixLabel, out SegmentCollection segments)
        {
            segments = new SegmentCollection();
            if (names == null || values == null || origins == null || destinations == null)
            {
                return false;
            }
            var count = names.Count;
            // The values array must be at least as large as names.Count in both dimensions,
            // because it is indexed by the name count.
            for (var row = 0; row < count; row++)
            {
                var originKey = NormalizeId(names[row]);
                CorridorZone origin;
                if (!origins.TryGetValue(originKey, out origin))
                {
                    continue;
                }
                for (var column = 0; column < count; column++)
                {
                    var destinationKey = NormalizeId(names[column]);
                    CorridorZone destination;
                    if (!destinations.TryGetValue(destinationKey, out destination))
                    {
                        continue;
                    }
                    var volume = Math.Max(0.0, values[row, column]);
                    if (volume <= 0)
                    {
                        continue;
                    }
                    segments.GetSegments().Add(new OdSegment(CreateZoneItem(originKey, origin), CreateZoneItem(destinationKey, destination), volume));
                }
            }
            // When no segment is found, the message goes to the status that belongs to the label,
            // and any label other than OD or feasibility counts as ODME.
            if (segments.GetSegments().Count == 0)
            {
                var message = StringTable.Lookup(114383978) + matrixLabel + StringTable.Lookup(114383943);
                if (string.Equals(matrixLabel, StringTable.Lookup(114383785), StringComparison.OrdinalIgnoreCase))
                {
                    ODMatrixStatus = message;
                }
                else if (string.Equals(matrixLabel, StringTable.Lookup(114383451), StringComparison.OrdinalIgnoreCase))
                {
                    FeasibilityMatrixStatus = message;
                    return false;
                }
                else
                {
                    ODMEResultMatrixStatus = message;
                }
                MessageBox.Show(this, message, StringTable.Lookup(114383822), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // The summary reports the label, the number of segments and the collection's total.
            var summary = string.Format(StringTable.Lookup(114384307), matrixLabel, segments.GetSegments().Count, segments.TotalLength());
            if (string.Equals(matrixLabel, StringTable.Lookup(114383785), StringComparison.OrdinalIgnoreCase))
            {
                ODMatrixStatus = summary;
            }
            else if (string.Equals(matrixLabel, StringTable.Lookup(114383451), StringComparison.OrdinalIgnoreCase))
            {
                FeasibilityMatrixStatus = summary;
            }
            else
            {
                ODMEResultMatrixStatus = summary;
            }
            return true;
        }
        /// <summary>
        /// Collects active zones with the requested role, keyed by zone id text and compared
        /// without case. Zones are sorted by ZoneId, and OrderBy keeps equal ids in their original
        /// order, so with duplicate ids the earliest zone in CorridorODZones wins.
        /// </summary>
        private Dictionary<string, CorridorZone> GetZoneDictionary(bool useOrigin)
        {
            var zones = new Dictionary<string, CorridorZone>(StringComparer.OrdinalIgnoreCase);
            var candidates = CorridorODZones.Where(zone => zone != null && zone.IsActive() && (useOrigin ? zone.IsOrigin() : zone.IsDestination())).OrderBy(zone => zone.ZoneId);
            foreach (var zone in candidates)
            {
                var key = zone.ZoneId.ToString();
                if (zones.ContainsKey(key))
                {
                    continue;
                }
                zones[key] = zone;
            }
            return zones;
        }
        /// <summary>
        /// The label is the key, or the zone id when the key is blank. A description is appended
        /// after a separator when there is one. The original key is kept alongside the label.
        /// </summary>
        private static ZoneInfo CreateZoneItem(string key, CorridorZone zone)
        {
            var label = !string.IsNullOrWhiteSpace(key) ? key : zone != null ? zone.ZoneId.ToString() : string.Empty;
            if (zone != null && !string.IsNullOrWhiteSpace(zone.Description))
            {
                label = label + StringTable.Lookup(114315807) + zone.Description;
            }
            return new ZoneInfo(key, label, zone);
        }
        private void ShowInfoMessage()
        {
            MessageBox.Show(this, StringTable.Lookup(114384366), StringTable.Lookup(114334888), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
