/*
 * Imports tab- and comma-separated input into the open document: vehicle compositions go into the
 * network's composition table, routing override rules go into the routing generation settings, and
 * route fractions go into routing decisions. ReadCompositionFile reports the first bad cell
 * through ShowImportError, which turns a row and column into a spreadsheet cell address when the
 * data came from a worksheet range. The rule loaders parse a whole file into keyed maps before
 * handing sorted rules to a Replace method, and they show any failure in a message box. The two
 * route adders share TryComputeRouteEndDistance to place a new route's end and register a
 * RouteEndMarker on its end link or connector. The nested matcher classes decide whether an
 * imported row updates an existing route or creates a new one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Text;
using VHelper;

namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class MainWindow4 : Window
    {
        #region "fills"

        /// <summary>
        /// Reads a composition table whose first physical line is a header; header columns from
        /// index 3 on hold component ids. Every later non-empty line is one composition, with its
        /// number in column 0 and its name in column 2; column index 1 is not read. Returns success
        /// plus the number of compositions newly added to the network. Existing compositions are
        /// changed in place and not counted. Reading stops at the first bad cell, and compositions
        /// handled before that point keep their changes.
        /// </summary>
        private Tuple<bool, int> ReadCompositionFile(Func<TextReader> createReader, string sourceName, InputFileSource source)
        {
            // Counts only new compositions that were added, and is returned on failure as well.
            int rowNumber = 0;
            VehicleComposition nVC;
            // The 1-based column of the cell being read, kept outside the loop so the catch block
            // can point at it.
            int vcno = 0;
            int fileLineNo = 0;
            // Counts every physical line, blank ones included, so fileLineNo matches the line
            // number a user sees in the source.
            int lineIndex = 0;
            string cellValue = null;
            string[] headerFields = new string[0];

            try
            {
                using (TextReader textReader = createReader())
                {
                    // Peek returns -1 once nothing is left, which ends the loop.
                    while (textReader.Peek() >= 0)
                    {
                        // Only spaces are trimmed, because trimming tabs would drop leading empty
                        // cells and shift every column index after them.
                        string line = textReader.ReadLine().Trim(' ');
                        fileLineNo = lineIndex + 1;

                        if (!String.IsNullOrEmpty(line))
                        {
                            string[] fileLineFields = line.Split('\t');

                            // Only the physical first line is taken as the header. If it is blank,
                            // headerFields stays empty and the first data cell at index 3 fails
                            // the header-length check.
                            if (lineIndex == 0)
                            {
                                headerFields = line.Split('\t');
                            }
                            else
                            {
                                // The id and name columns are required. The reported column is the
                                // first missing one, so a line with two fields reports column 3.
                                if (fileLineFields.Length < 3)
                                {
                                    ShowImportError(sourceName, source, fileLineNo, fileLineFields.Length + 1, null, StringTable.Lookup(114319381));
                                    return Tuple.Create(false, rowNumber);
                                }
                                // Points the column at the id cell before it is parsed, so a bad
                                // id is reported at column 1.
                                vcno = 1;
                                cellValue = fileLineFields[0];

                                if (!int.TryParse(fileLineFields[0], out int vcNumber))
                                {
                                    ShowImportError(sourceName, source, fileLineNo, vcno, cellValue, StringTable.Lookup(114319793));
                                    return Tuple.Create(false, rowNumber);
                                }

                                nVC = null;

                                // Reusing an existing composition means re-importing a number
                                // updates it instead of adding a second entry under the same key.
                                bool compositionExists = document.NetworkHost.GetNetwork2().VehicleCompositions.ContainsKey(vcNumber);

                                if (compositionExists)
                                {
                                    nVC = document.NetworkHost.GetNetwork2().VehicleCompositions[vcNumber];
                                }
                                else
                                {
                                    nVC = new VehicleComposition();
                                }

                                // Id and name are overwritten even when the composition already
                                // existed.
                                nVC.ID = vcNumber;
                                nVC.Name = fileLineFields[2];

                                for (int ig = 3; ig < fileLineFields.Length; ig++)
                                {
                                    vcno = ig + 1;
                                    cellValue = fileLineFields[ig];

                                    // A data cell past the end of the header has no component id,
                                    // so the error points at row 1 (the header), not at the data
                                    // line.
                                    if (ig >= headerFields.Length)
                                    {
                                        ShowImportError(sourceName, source, 1, vcno, null, StringTable.Lookup(114319844));
                                        return Tuple.Create(false, rowNumber);
                                    }

                                    if (fileLineFields[ig] != null && headerFields[ig] != null)
                                    {
                                        // Header cells must be integer component ids; a failure is
                                        // reported in the header row.
                                        if (!int.TryParse(headerFields[ig], out int componentId))
                                        {
                                            ShowImportError(sourceName, source, 1, vcno, headerFields[ig], StringTable.Lookup(114319648));
                                            return Tuple.Create(false, rowNumber);
                                        }

                                        // A component may head two columns. Its first column holds
                                        // the fraction and any later column with the same header
                                        // text holds a speed distribution id. With header columns
                                        // 3 and 4 both reading "100", a row with "0.6" and "5"
                                        // gives component 100 a fraction of 0.6 and speed
                                        // distribution 5. Headers are compared as text, so "100"
                                        // and "0100" count as different columns.
                                        bool isFirstOccurrence = true;

                                        // The backward scan stops at index 3 because earlier
                                        // columns are the id and name, not components.
                                        for (int mk = ig - 1; mk >= 3; mk--)
                                        {
                                            if (headerFields[mk] == headerFields[ig])
                                            {
                                                isFirstOccurrence = false;
                                                break;
                                            }
                                        }

                                        if (isFirstOccurrence)
                                        {
                                            // If the composition already has a fraction for this
                                            // component, the cell is not parsed at all and the
                                            // stored value stays.
                                            if (!nVC.FloatValues().ContainsKey(componentId))
                                            {
                                                float fractionValue;

                                                // The invariant culture is tried first, so "0.5"
                                                // reads the same on every machine. A value it
                                                // rejects is retried with the current culture's
                                                // number format.
                                                if (!Single.TryParse(fileLineFields[ig], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fractionValue) && !Single.TryParse(fileLineFields[ig], out fractionValue))
                                                {
                                                    ShowImportError(sourceName, source, fileLineNo, vcno, fileLineFields[ig], StringTable.Lookup(114319716));
                                                    return Tuple.Create(false, rowNumber);
                                                }

                                                // Fractions below 1e-05, including zero and negative
                                                // values, are not stored. Such a component gets no
                                                // entry, and a later import can still set it.
                                                if (fractionValue >= 1e-05)
                                                {
                                                    nVC.FloatValues().Add(componentId, fractionValue);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is a repeated header column, so the cell must
                                            // be an integer id of a speed distribution that
                                            // already exists in the network.
                                            Int32 speedDistributionId;

                                            if (!Int32.TryParse(fileLineFields[ig], out speedDistributionId))
                                            {
                                                ShowImportError(sourceName, source, fileLineNo, vcno, fileLineFields[ig], StringTable.Lookup(114319690));
                                                return Tuple.Create(false, rowNumber);
                                            }

                                            if (!document.NetworkHost.GetNetwork2().SpeedDistributions.ContainsKey(speedDistributionId))
                                            {
                                                string message = string.Format("The distribution name for component {0} is not in list of speed distributions.", speedDistributionId) + "Bundle Speed Distribution bundle file into VISSim Template";
                                                ShowImportError(sourceName, source, fileLineNo, vcno, fileLineFields[ig], message);
                                                return Tuple.Create(false, rowNumber);
                                            }

                                            // Only the first speed distribution given for a
                                            // component is kept; later columns for the same
                                            // component are checked but not stored.
                                            if (!nVC.IntValues().ContainsKey(componentId))
                                            {
                                                nVC.IntValues().Add(componentId, speedDistributionId);
                                            }
                                        }
                                    }
                                }

                                // A new composition has not been added to the table yet, so this
                                // is the same test as !compositionExists.
                                bool isNewComposition = !document.NetworkHost.GetNetwork2().VehicleCompositions.ContainsKey(vcNumber);

                                if (isNewComposition)
                                {
                                    // Only new compositions with at least one stored fraction are
                                    // added. Fractions of 0.7 and 0.3 sum to 1.0 and the
                                    // composition is added and counted; if every share fell below
                                    // the threshold the sum is 0 and the composition is dropped.
                                    float fractionSum = 0f;

                                    foreach (var item in nVC.FloatValues())
                                    {
                                        fractionSum += item.Value;
                                    }

                                    if (fractionSum > 0f)
                                    {
                                        document.NetworkHost.GetNetwork2().VehicleCompositions.Add(nVC.ID, nVC);
                                        rowNumber++;
                                    }
                                }
                            }
                        }
                        // Incremented outside the non-empty branch so blank lines still advance
                        // the line count.
                        lineIndex++;
                    }
                }
                return Tuple.Create(true, rowNumber);
            }
            catch (Exception exception)
            {
                // Reports the last recorded position. An exception while opening the reader leaves
                // line and column at 0, and ShowImportError then leaves out the row, column and
                // value lines.
                ShowImportError(sourceName, source, fileLineNo, vcno, cellValue, exception.Message);
                return Tuple.Create(false, rowNumber);
            }
        }

        /// <summary>
        /// Builds a multi-line error text: file, then worksheet and range plus a cell address for
        /// worksheet input, or row and column for plain files. It then adds the offending value and
        /// the message, and shows the result modally over this window.
        /// </summary>
        private void ShowImportError(string sourceName, InputFileSource source, int fileLineNo, int sectionNo, string detail, string exceptionText)
        {
            StringBuilder detailBuilder = new StringBuilder("CSV Import Error");
            detailBuilder.AppendLine();
            detailBuilder.AppendLine();

            // Worksheet input: the row and column are offsets inside the source range, so they are
            // turned into an absolute cell when the range address can be read.
            if (source != null)
            {
                detailBuilder.AppendLine("File = " + sourceName);
                detailBuilder.AppendLine("Worksheet = " + source.WorksheetName);
                detailBuilder.AppendLine("Range = " + source.RangeAddress);

                // For range "Sheet1!$B$3:$F$20", row 2 and column 4 give "E4".
                string rangeCell = BuildCellAddress(source.RangeAddress, fileLineNo, sectionNo);
                if (!String.IsNullOrEmpty(rangeCell))
                {
                    detailBuilder.AppendLine("Cell = " + rangeCell);
                }
                else if (fileLineNo > 0 && sectionNo > 0)
                {
                    // Fallback when the range address cannot be parsed; the offsets are shown as
                    // they are.
                    detailBuilder.AppendLine("Row = " + fileLineNo + ", Column = " + sectionNo);
                }
            }
            else
            {
                detailBuilder.AppendLine("File = " + sourceName);

                // Zero marks an unknown position, so non-positive values are left out.
                if (fileLineNo > 0)
                {
                    detailBuilder.AppendLine("Row = " + fileLineNo.ToString());
                }

                if (sectionNo > 0)
                {
                    detailBuilder.AppendLine("Column = " + sectionNo.ToString());
                }
            }

            // A null detail leaves out the value line. An empty string prints "(empty)" so it can
            // be told apart from a missing value.
            if (detail != null)
            {
                detailBuilder.AppendLine("Value = " + (detail.Length == 0 ? "(empty)" : "\"" + detail + "\""));
            }

            detailBuilder.AppendLine();
            detailBuilder.Append("Underlying exception = " + exceptionText);

            MessageBox.Show(this, detailBuilder.ToString(), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Turns 1-based offsets inside a range into an A1 address: column start plus offset minus
        /// 1, and row start plus offset minus 1. Range start B3 with offsets row 2 and column 4
        /// gives column 2+4-1=5 ("E") and row 3+2-1=4, so the result is "E4".
        /// </summary>
        private static string BuildCellAddress(string rangeAddress, int rowOffset, int columnOffset)
        {
            // Returns null for non-positive offsets or an unreadable range, so the caller falls
            // back to plain row and column.
            if (rowOffset <= 0 || columnOffset <= 0 || !TryParseCellAddress(rangeAddress, out int startRow, out int startColumn))
            {
                return null;
            }

            return ToColumnLetters(startColumn + columnOffset - 1) + (startRow + rowOffset - 1).ToString();
        }

        private static bool TryParseCellAddress(string rangeAddress, out int startRow, out int startColumn)
        {
            startRow = 0;
            startColumn = 0;

            if (string.IsNullOrWhiteSpace(rangeAddress))
            {
                return false;
            }

            // Keeps the first cell of the range and removes the $ absolute markers.
            // "Sheet1!$B$3:$F$20" becomes "Sheet1!B3".
            string firstCellAddress = rangeAddress.Split(new[] { ':' })[0].Trim().Replace("$", string.Empty);
            // The last '!' is used so that a sheet prefix is removed up to its final separator,
            // leaving "B3".
            int worksheetSeparatorIndex = firstCellAddress.LastIndexOf('!');
            if (worksheetSeparatorIndex >= 0)
            {
                firstCellAddress = firstCellAddress.Substring(worksheetSeparatorIndex + 1);
            }

            int letterIndex = 0;
            // Reads the column letters as bijective base 26 with A=1, case-insensitive. "AB" gives
            // 1*26+2=28.
            while (letterIndex < firstCellAddress.Length && char.IsLetter(firstCellAddress[letterIndex]))
            {
                startColumn = (startColumn * 26) + char.ToUpperInvariant(firstCellAddress[letterIndex]) - 'A' + 1;
                letterIndex++;
            }

            // At least one letter and at least one character after the letters are required, so
            // "B" and "12" are rejected.
            if (letterIndex == 0 || letterIndex >= firstCellAddress.Length)
            {
                return false;
            }

            // The rest must be a positive integer row, so "B0" and "B3x" fail.
            return int.TryParse(firstCellAddress.Substring(letterIndex), out startRow) && startRow > 0 && startColumn > 0;
        }

        /// <summary>
        /// Inverse of the letter parsing. Decrementing before each modulo handles the missing zero
        /// digit, so 26 becomes "Z" and 27 becomes "AA". For 28: 27%26=1 gives 'B', 27/26=1, then
        /// 0%26=0 gives 'A', so the result is "AB".
        /// </summary>
        private static string ToColumnLetters(int columnNumber)
        {
            StringBuilder columnName = new StringBuilder();
            while (columnNumber > 0)
            {
                columnNumber--;
                columnName.Insert(0, (char)('A' + (columnNumber % 26)));
                columnNumber /= 26;
            }

            // A non-positive number yields an empty string; BuildCellAddress only passes positive
            // columns.
            return columnName.ToString();
        }

        /// <summary>
        /// Reads per-link route end positions. Each non-blank line has the form "link id,distance"
        /// in whole meters. Returns false after showing the error.
        /// </summary>
        private bool LoadRoutePositionOverrides(string csvFilePath)
        {
            try
            {
                var overridesByLinkId = new Dictionary<long, RoutePositionOverride>();

                using (var reader = new StreamReader(csvFilePath))
                {
                    int lineNumber = 0;
                    while (reader.Peek() >= 0)
                    {
                        lineNumber++;
                        string line = reader.ReadLine().Trim();
                        if (string.IsNullOrEmpty(line))
                            continue;

                        string[] fields = line.Split(',');
                        // Exactly two fields are allowed, so extra commas or a fractional distance
                        // reject the whole file. A negative distance such as "12,-5" passes the
                        // integer parse.
                        if (fields.Length != 2 || !long.TryParse(fields[0].Trim(), out long linkId) || !int.TryParse(fields[1].Trim(), out int distanceMeters))
                        {
                            throw new FormatException(string.Format("Invalid link position override on line {0}. Expected '<link-id>,<distance-meters>'.", lineNumber));
                        }

                        // A later line for the same link replaces the earlier one, so the last
                        // value in the file wins.
                        overridesByLinkId[linkId] = new RoutePositionOverride
                        {
                            LinkId = linkId,
                            DistanceMeters = distanceMeters
                        };
                    }
                }

                // Replace is called only after every line has parsed, so a malformed file throws
                // before the stored overrides are touched. The rules are passed sorted by link id,
                // together with the source path.
                document.VHelperFile.RoutingGenerationSettings.ReplaceRouteEndPositionOverrides(overridesByLinkId.Values.OrderBy(entry => entry.LinkId), csvFilePath);
                return true;
            }
            catch (Exception exception)
            {
                // Catches everything, including a missing file and the FormatExceptions above, and
                // shows the message with its stack trace.
                MessageBox.Show(exception.Message + " Stack Trace:" + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Reads destination override rules, each of the form "first id,second id,origin ids".
        /// </summary>
        private bool LoadDestinationOverrides(string csvFilePath)
        {
            try
            {
                var rulesByOri = new Dictionary<Tuple<long, long>, DestinationOverrideRule>();

                using (var reader = new StreamReader(csvFilePath))
                {
                    int lineNumber = 0;
                    while (reader.Peek() >= 0)
                    {
                        lineNumber++;
                        string line = reader.ReadLine().Trim();
                        if (string.IsNullOrEmpty(line))
                            continue;

                        string[] fields = line.Split(',');
                        // Exactly three fields are required. The first parses into
                        // OriginalDestinationLinkId and the second into NewDestinationLinkId.
                        if (fields.Length != 3 || !long.TryParse(fields[0].Trim(), out long originalDestinationLinkId) || !long.TryParse(fields[1].Trim(), out long newDestinationLinkId))
                        {
                            throw new FormatException(string.Format("Invalid destination override rule on line {0}. Expected '<new-destination-link-id>,<original-destination-link-id>,<origin-link-id[ <origin-link-id...]>'.", lineNumber));
                        }

                        // The third field is a space-separated list of origin links, and one rule
                        // is made per origin. "200,300,10 11" yields rules for the pairs (10,200)
                        // and (11,200), each giving 300.
                        string[] originLinkIdTokens = fields[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (originLinkIdTokens.Length == 0)
                        {
                            throw new FormatException(string.Format("Missing origin link id on line {0}.", lineNumber));
                        }

                        foreach (string originLinkIdToken in originLinkIdTokens)
                        {
                            if (!long.TryParse(originLinkIdToken.Trim(), out long originLinkId))
                            {
                                throw new FormatException(string.Format("Invalid origin link id '{1}' on line {0}.", lineNumber, originLinkIdToken));
                            }

                            // Keyed by origin and original destination, so a later line for the
                            // same pair replaces the earlier rule.
                            rulesByOri[Tuple.Create(originLinkId, originalDestinationLinkId)] = new DestinationOverrideRule
                            {
                                OriginLinkId = originLinkId,
                                OriginalDestinationLinkId = originalDestinationLinkId,
                                NewDestinationLinkId = newDestinationLinkId
                            };
                        }
                    }
                }

                // Rules are stored sorted by origin and then by original destination, and the
                // whole set is replaced only after the file parses.
                document.VHelperFile.RoutingGenerationSettings.ReplaceDestinationOverrideRules(rulesByOri.Values.OrderBy(rule => rule.OriginLinkId).ThenBy(rule => rule.OriginalDestinationLinkId), csvFilePath);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + " Stack Trace:" + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Same format, duplicate handling and failure behaviour as the end-position loader, but
        /// the result goes to the route start position overrides.
        /// </summary>
        private bool LoadRouteStartPositionOverrides(string csvFilePath)
        {
            try
            {
                var overridesByLinkId = new Dictionary<long, RoutePositionOverride>();

                using (var reader = new StreamReader(csvFilePath))
                {
                    int lineNumber = 0;
                    while (reader.Peek() >= 0)
                    {
                        lineNumber++;
                        string line = reader.ReadLine().Trim();
                        if (string.IsNullOrEmpty(line))
                            continue;

                        string[] fields = line.Split(',');
                        if (fields.Length != 2 || !long.TryParse(fields[0].Trim(), out long linkId) || !int.TryParse(fields[1].Trim(), out int distanceMeters))
                        {
                            throw new FormatException(string.Format("Invalid link position override on line {0}. Expected '<link-id>,<distance-meters>'.", lineNumber));
                        }

                        overridesByLinkId[linkId] = new RoutePositionOverride
                        {
                            LinkId = linkId,
                            DistanceMeters = distanceMeters
                        };
                    }
                }

                document.VHelperFile.RoutingGenerationSettings.ReplaceRouteStartPositionOverrides(overridesByLinkId.Values.OrderBy(entry => entry.LinkId), csvFilePath);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + " Stack Trace:" + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Reads lines of the form "from-to,required", such as "10-20,15", which records link 15 as
        /// the required link for the pair 10 to 20.
        /// </summary>
        private bool LoadRequiredThroughLinks(string csvFilePath)
        {
            try
            {
                var rulesByRoute = new Dictionary<Tuple<long, long>, RequiredThroughLinkRule>();

                using (var reader = new StreamReader(csvFilePath))
                {
                    int lineNumber = 0;
                    while (reader.Peek() >= 0)
                    {
                        lineNumber++;
                        string line = reader.ReadLine().Trim();
                        if (string.IsNullOrEmpty(line))
                            continue;

                        string[] fields = line.Split(',');
                        // The fields are split behind length guards, so a short line fails the
                        // single check below with a FormatException naming its line instead of an
                        // index error.
                        string[] routeFields = fields.Length > 0 ? fields[0].Split('-') : new string[0];
                        string[] requiredThroughLinkTokens = fields.Length > 1 ? fields[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                        // Exactly one required link is allowed: "10-20,15 16" and "10-20-30,15"
                        // are both rejected.
                        if (fields.Length != 2 || routeFields.Length != 2 || requiredThroughLinkTokens.Length != 1 ||
                            !long.TryParse(routeFields[0].Trim(), out long originLinkId) ||
                            !long.TryParse(routeFields[1].Trim(), out long destinationLinkId) ||
                            !long.TryParse(requiredThroughLinkTokens[0].Trim(), out long requiredLinkId))
                        {
                            throw new FormatException(string.Format("Invalid required-through-link rule on line {0}. Expected '<from-link-id>-<to-link-id>,<required-link-id>'.", lineNumber));
                        }

                        // Keyed by origin and destination, so the last line for a pair wins.
                        rulesByRoute[Tuple.Create(originLinkId, destinationLinkId)] = new RequiredThroughLinkRule
                        {
                            OriginLinkId = originLinkId,
                            DestinationLinkId = destinationLinkId,
                            RequiredLinkId = requiredLinkId
                        };
                    }
                }

                document.VHelperFile.RoutingGenerationSettings.ReplaceRequiredThroughLinkRules(rulesByRoute.Values.OrderBy(rule => rule.OriginLinkId).ThenBy(rule => rule.DestinationLinkId), csvFilePath);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + " Stack Trace:" + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Reads link closure rules: a line is either a link id alone or a link id followed by
        /// space-separated additional link ids.
        /// </summary>
        private bool LoadLinkClosures(string csvFilePath)
        {
            try
            {
                var parsedRules = new Dictionary<long, HashSet<long>>();

                using (var reader = new StreamReader(csvFilePath))
                {
                    int lineNumber = 0;

                    while (reader.Peek() >= 0)
                    {
                        lineNumber++;
                        string line = reader.ReadLine().Trim();

                        if (string.IsNullOrEmpty(line))
                            continue;

                        string[] fields = line.Split(',');

                        // One or two comma-separated fields, and the first must be an integer link
                        // id.
                        if ((fields.Length != 1 && fields.Length != 2) || !long.TryParse(fields[0].Trim(), out long closedLinkId))
                        {
                            throw new FormatException(string.Format("Invalid link closure rule on line {0}. Expected '<link-id>' or '<link-id>,<closed-link-id[ <closed-link-id...]>>'.", lineNumber));
                        }

                        // Repeated lines for the same link merge into one set instead of replacing
                        // each other.
                        if (!parsedRules.TryGetValue(closedLinkId, out HashSet<long> closedLinkIds))
                        {
                            closedLinkIds = new HashSet<long>();
                            parsedRules.Add(closedLinkId, closedLinkIds);
                        }

                        // A line with only a link id still records that link, with no additional
                        // ids.
                        string[] closedLinkIdTokens = fields.Length == 2 ? fields[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                        foreach (string closedLinkIdToken in closedLinkIdTokens)
                        {
                            if (!long.TryParse(closedLinkIdToken.Trim(), out long additionalClosedLinkId))
                            {
                                throw new FormatException(string.Format("Invalid additional closed-link id '{1}' on line {0}.", lineNumber, closedLinkIdToken));
                            }

                            closedLinkIds.Add(additionalClosedLinkId);
                        }
                    }
                }

                // Both the rules and each rule's id list are sorted. Lines "5,7 6" and "5,7"
                // become one rule for link 5 with the additional ids 6 and 7.
                List<LinkClosureRule> parsedClosureRules = parsedRules
                   .OrderBy(entry => entry.Key)
                   .Select(entry => new LinkClosureRule
                   {
                       ClosedLinkId = entry.Key,
                       AdditionalClosedLinkIds = entry.Value.OrderBy(linkId => linkId).ToArray()
                   })
                   .ToList();

                document.VHelperFile.RoutingGenerationSettings.ReplaceLinkClosureRules(parsedClosureRules, csvFilePath);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + " Stack Trace:" + exception.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Passes a factory instead of an open reader, so the file is opened by the overload it
        /// calls.
        /// </summary>
        private Tuple<bool, int, int> ImportRoutesFromText(string filename, ParsedFileData source)
        {
            return ImportRoutesFromText(() => new StreamReader(filename), source);
        }

        /// <summary>
        /// Applies one imported route fraction to a routing decision. The route is found by end
        /// link and by the name "decision name_suffix", and it is created if it is missing and the
        /// fraction is positive. Returns true only when a new route was created; updating an
        /// existing route returns false.
        /// </summary>
        private bool AddRouteFraction(RoutingDecision routingDecision, long linkNo, string connectorIdText, string routeNameSuffix, string fractionText, int componentIndex, Dictionary<long, LanePath> intermediateAdaptations)
        {
            LinkNameContext nameContext = new LinkNameContext();
            nameContext.Link = routingDecision;
            nameContext.Suffix = routeNameSuffix;
            float fraction = 0.0f;

            // An empty fraction counts as 0, which cannot create a route.
            if (!String.IsNullOrEmpty(fractionText))
            {
                // Commas are removed before conversion, so "1,250" reads as 1250. Convert.ToSingle
                // uses the current culture and throws on text that is not a number.
                fraction = Convert.ToSingle(fractionText.Replace(",", ""));
            }

            // An empty or non-numeric connector id leaves the decision unchanged and returns
            // false.
            if (!String.IsNullOrEmpty(connectorIdText) && AppUtilities.IsNumeric(connectorIdText))
            {
                EndLinkMatcher endLinkMatcher = new EndLinkMatcher();
                endLinkMatcher.Parent = nameContext;
                endLinkMatcher.EndLinkId = Convert.ToInt64(connectorIdText);

                // A destination override for this link and end link replaces the end link before
                // matching, so both the lookup and a new route use the overridden link.
                if (document.VHelperFile.RoutingGenerationSettings.TryGetDestinationOverride(linkNo, endLinkMatcher.EndLinkId, out long overrideDestinationLinkId))
                {
                    endLinkMatcher.EndLinkId = overrideDestinationLinkId;
                }

                long endLinkId = endLinkMatcher.EndLinkId;

                // A route matches when both its end link and its full name agree, so the same end
                // link under another suffix is a different route.
                Route r3 = routingDecision.Routes.Values.Where(endLinkMatcher.MatchesLink).FirstOrDefault();

                if (r3 == null)
                {
                    // A zero or negative fraction for a route that does not exist yet creates
                    // nothing.
                    if (fraction > 0)
                    {
                        r3 = new Route();
                        r3.ID = routingDecision.NextRouteId();
                        r3.Name = routingDecision.Name + "_" + routeNameSuffix;
                        r3.RouteDecisionID = routingDecision.ID;
                        r3.StartLinkID = routingDecision.StartLinkID;
                        r3.StartDistance = routingDecision.StartDistance;
                        r3.EndLinkID = endLinkId;
                        r3.VehicleClass = routingDecision.VehicleClass;

                        // The intermediate path to this end link is copied into a new list, so
                        // later changes to the adaptation do not alter the route.
                        if (intermediateAdaptations.ContainsKey(endLinkId))
                        {
                            LanePath m = intermediateAdaptations[endLinkId];
                            r3.ComponentLinkConnector = new List<long>(m.Path);
                            r3.FullComponentList = new List<string>();

                            // An incomplete path is logged as an issue unless the route ends on
                            // the decision's own link. The route is still created.
                            if (!m.IsComplete() && !(linkNo == endLinkId))
                            {
                                AppUtilities.AddIssueRecord(document.NetworkHost.GetNetwork2(), StringTable.Lookup(114320822), m.GetLabel(), StringTable.Lookup(114320880), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                            }
                        }

                        // If the end cannot be placed, the issue is logged and the route is not
                        // added to the decision.
                        if (!TryComputeRouteEndDistance(r3, out double calcRouteLength))
                        {
                            AppUtilities.AddIssueRecord(document.NetworkHost.GetNetwork2(), StringTable.Lookup(114320822), String.Format("Route end could not be determined for route from destination link {0} with arithmetics. Please report this case to the VisVAP Developers.", endLinkId), StringTable.Lookup(114320880), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                            return false;
                        }

                        r3.EndDistance = calcRouteLength;
                        r3.Fractions.Add(componentIndex, fraction);

                        // The route is added only after its end distance is known, so each stored
                        // route has a computed end.
                        routingDecision.Routes.Add(r3.ID, r3);

                        RouteEndMarker r5 = new RouteEndMarker();
                        r5.RouteDecisionID = r3.RouteDecisionID;
                        r5.RouteID = r3.ID;
                        r5.LinkID = r3.EndLinkID;
                        r5.Distance = r3.EndDistance;

                        // The end marker is attached to the link or connector with the route's end
                        // id. If the id is neither, the route is kept without a marker.
                        if (document.NetworkHost.GetNetwork2().IsLink(r5.LinkID))
                        {
                            document.NetworkHost.GetNetwork2().Links[r5.LinkID].GetRouteEndMarkers().Add(r5);
                        }
                        else if (document.NetworkHost.GetNetwork2().IsConnector(r5.LinkID))
                        {
                            document.NetworkHost.GetNetwork2().Connectors[r5.LinkID].GetRouteEndMarkers().Add(r5);
                        }

                        return true;
                    }
                }
                else
                {
                    // For an existing route only this component's share is added; the return value
                    // stays false.
                    if (!r3.Fractions.ContainsKey(componentIndex))
                    {
                        r3.Fractions.Add(componentIndex, fraction);
                    }
                    else
                    {
                        // A repeated component for the same route is logged and then overwritten,
                        // so the last row wins.
                        AppUtilities.AddIssueRecord(document.NetworkHost.GetNetwork2(), string.Format(StringTable.Lookup(114321129), r3.Name, r3.RouteDecisionID, r3.ID), string.Format(StringTable.Lookup(114321088), componentIndex, r3.StartLinkID, r3.EndLinkID, r3.VehicleClass, r3.Name), string.Empty, default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);

                        r3.Fractions[componentIndex] = fraction;
                    }
                }
            }

            // Reached for updates of existing routes, for zero fractions without a route, and for
            // unusable connector ids.
            return false;
        }

        /// <summary>
        /// Computes where the route ends. The end distance on the end link comes from a per-link
        /// override or the file-wide default, is clamped into the link, and is then converted by
        /// the network for this route's start and component links.
        /// </summary>
        private bool TryComputeRouteEndDistance(Route route, out double endDistance)
        {
            endDistance = 0.0;
            VISSIMNetwork network = document.NetworkHost.GetNetwork2();

            // Fails when the end id is not in the network's link and connector table.
            if (!network.LinkConnectorsDict.TryGetValue(route.EndLinkID, out LinkModel routeEndLink))
            {
                return false;
            }

            // A per-link override takes precedence over the file-wide RoutingEndDistance.
            double routeEndDistanceOffset = document.VHelperFile.RoutingGenerationSettings.TryGetRouteEndDistance(route.EndLinkID, out int overrideEndDistance) ? overrideEndDistance : document.VHelperFile.RoutingEndDistance;
            // A non-negative offset is measured from the link start and capped at length minus
            // 0.1; a negative one is measured back from the link end with a floor of 0.1. On a 100
            // m link, 30 gives 30, 150 gives 99.9, -20 gives 80 and -120 gives 0.1.
            double resolvedEndDistance = routeEndDistanceOffset >= 0 ? Math.Min(routeEndDistanceOffset, routeEndLink.Length - 0.1) : Math.Max(0.1, routeEndLink.Length + routeEndDistanceOffset);

            // The result's success decides whether the caller keeps the route.
            return network.TryGetStaticRouteEndDistance(route.StartLinkID, route.StartDistance, route.ComponentLinkConnector, route.EndLinkID, resolvedEndDistance, out endDistance);
        }

        /// <summary>
        /// Adds a fraction for a route defined by its end link and its exact sequence of
        /// intermediate links. Returns true only when a new route was created.
        /// </summary>
        private bool AddRouteForDecision(RoutingDecision routingDecision, long intLinkId, long targetId, float fraction, int componentIndex, List<long> connectorLinkIds)
        {
            ComponentMatcher componentMatcher = new ComponentMatcher();
            componentMatcher.Link = routingDecision;
            componentMatcher.EndLinkId = targetId;
            componentMatcher.ComponentLinks = connectorLinkIds;

            // Matching compares the component links in order, so the same links in another order
            // make a different route.
            Route existingRoute = routingDecision.Routes.Values.Where(componentMatcher.MatchesComponents).FirstOrDefault();

            if (existingRoute == null)
            {
                // add route and path

                existingRoute = new Route();
                // Routes created here get no Name, unlike those from AddRouteFraction.
                existingRoute.ID = routingDecision.NextRouteId();
                existingRoute.RouteDecisionID = routingDecision.ID;
                existingRoute.StartLinkID = routingDecision.StartLinkID;
                existingRoute.StartDistance = routingDecision.StartDistance;
                existingRoute.EndLinkID = targetId;
                existingRoute.VehicleClass = routingDecision.VehicleClass;
                // Stores the caller's list itself, not a copy, so later changes to that list show
                // up in the route.
                existingRoute.ComponentLinkConnector = connectorLinkIds;
                existingRoute.FullComponentList = new List<string>();

                // On failure the issue is logged and nothing is added.
                if (!TryComputeRouteEndDistance(existingRoute, out double calcRouteLength))
                {
                    AppUtilities.AddIssueRecord(document.NetworkHost.GetNetwork2(), StringTable.Lookup(114320822), String.Format("Route end could not be determined for route from destination link {0} with arithmetics. Please report this case to the VisVAP Developers.", targetId), StringTable.Lookup(114320880), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                    return false;
                }

                existingRoute.EndDistance = calcRouteLength;

                existingRoute.Fractions.Add(componentIndex, fraction);

                routingDecision.Routes.Add(existingRoute.ID, existingRoute);

                RouteEndMarker r5 = new RouteEndMarker();

                r5.RouteDecisionID = existingRoute.RouteDecisionID;
                r5.RouteID = existingRoute.ID;
                r5.LinkID = existingRoute.EndLinkID;
                r5.Distance = existingRoute.EndDistance;

                // The end marker goes on the link or the connector with the end id; if the id is
                // neither, no marker is added.
                if (document.NetworkHost.GetNetwork2().IsLink(r5.LinkID))
                {
                    document.NetworkHost.GetNetwork2().Links[r5.LinkID].GetRouteEndMarkers().Add(r5);
                }
                else if (document.NetworkHost.GetNetwork2().IsConnector(r5.LinkID))
                {
                    document.NetworkHost.GetNetwork2().Connectors[r5.LinkID].GetRouteEndMarkers().Add(r5);
                }
            }
            else
            {
                if (!existingRoute.Fractions.ContainsKey(componentIndex))
                {
                    existingRoute.Fractions.Add(componentIndex, fraction);
                }
                else
                {
                    // A repeated component for the same route is logged and then overwritten with
                    // the new fraction.
                    AppUtilities.AddIssueRecord(document.NetworkHost.GetNetwork2(), string.Format(StringTable.Lookup(114321129), existingRoute.Name, existingRoute.RouteDecisionID, existingRoute.ID), string.Format(StringTable.Lookup(114320966), componentIndex, existingRoute.StartLinkID, existingRoute.EndLinkID, existingRoute.VehicleClass), string.Empty, default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);

                    existingRoute.Fractions[componentIndex] = fraction;
                }

                // Updating an existing route, even with an overwrite, reports false.
                return false;
            }

            return true;
        }

        #endregion
    }
}

namespace CorridorEditor
{
    using Route = global::RouteChoice;

    // The closures of the route imports above: which of a decision's routes an imported row updates.
    public sealed partial class MainWindow4
    {
        // AddRouteFraction: the decision and the name suffix of the route a row adds.
        private sealed class LinkNameContext
        {
            /// <summary>
            /// Decision whose Name is the prefix of the route name being looked for.
            /// </summary>
            public RoutingDecision Link;

            /// <summary>
            /// Part of the route name after "_"; it tells apart routes with the same end link.
            /// </summary>
            public string Suffix;
        }

        // The route the row stands for: the one that ends on its end link under the name the row gives it
        // (the decision's name, "_", the suffix).
        private sealed class EndLinkMatcher
        {
            /// <summary>
            /// Supplies the decision and suffix that make up the expected route name.
            /// </summary>
            public LinkNameContext Parent;

            /// <summary>
            /// End link after any destination override has been applied.
            /// </summary>
            public long EndLinkId;

            internal bool MatchesLink(Route route)
            {
                // The name is rebuilt on every call from the decision's current Name and the
                // suffix.
                return route.EndLinkID == EndLinkId && route.Name == Parent.Link.Name + "_" + Parent.Suffix;
            }
        }

        // AddRouteForDecision: the route of this decision that ends on the target link through the same links.
        private sealed class ComponentMatcher
        {
            /// <summary>
            /// Decision whose ID a route must carry.
            /// </summary>
            public RoutingDecision Link;

            public long EndLinkId;

            /// <summary>
            /// Expected intermediate links; null is compared as an empty list.
            /// </summary>
            public List<long> ComponentLinks;

            internal bool MatchesComponents(Route route)
            {
                // A route with no component list matches an empty or null ComponentLinks, and the
                // order of the links matters.
                return route.RouteDecisionID == Link.ID && route.EndLinkID == EndLinkId
                    && (route.ComponentLinkConnector ?? new List<long>()).SequenceEqual(ComponentLinks ?? new List<long>());
            }
        }
    }
}
