/*
 * Reads semicolon-separated simulation result files into a network: node evaluation rows become
 * QueueCounterRecord entries, and queue counter rows become RunSummary entries. Both readers take
 * the same path. They clear the per-object result dictionaries and scan the file line by line,
 * taking column positions from a header line that starts with SIMRUN;. They parse each later
 * non-empty line into a record, may drop duplicate rows, and then file records with data into a
 * dictionary on the owning node or queue counter. Each call replaces the network's result list, so
 * results from an earlier file are discarded. Any exception is shown in a message box rather than
 * rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Management;
using System.Windows.Controls;
using NLog;
using VHelper;
using VHelper.Properties;
using CorridorEditor;
#nullable enable

internal static partial class NetworkLoader
{
    /// <summary>
    /// Builds network.NodeResultsList from the file and fills each node's evaluation dictionary,
    /// keyed by start time, from link and to link. A null network returns without touching
    /// anything. File, parse and lookup errors all end in the catch and its message box, and
    /// whatever was filled so far stays in place.
    /// </summary>
    public static void LoadNodeResults(VISSIMNetwork network, string dateiname)
    {
        try
        {
            if (network == null)
            {
                return;
            }

            // Each column index stays -1 until a header names that column; -1 means the column is
            // absent, and the fields guarded by it keep their defaults. Indices are not reset
            // between headers, so a later header that lacks a column keeps the earlier position.
            int inpdAbfluss = -1;
            int inpdZufluss = -1;
            int inpdZeitintervall = -1;
            int inpdZeitBis = -1;
            int inpdLat = -1;
            int inpdTo = -1;
            int inpdToLink = -1;
            int inpdNodeNo = -1;
            int inpdIstZeitlücke = -1;
            int inpdCbd = -1;
            int inpdQuantity = -1;
            // Lines before the first header are skipped. Once a header is seen, every later
            // non-empty line that is not a header is parsed as a data row.
            bool isRecognitionFile = false;
            string[] section = Array.Empty<string>();
            network.NodeResultsList = new List<QueueCounterRecord>();

            // Clearing first means nodes missing from the new file end up with no results instead
            // of results from an earlier load.
            foreach (NodeTurnData node in network.Nodes.Values)
            {
                node.GetEvalResults().Clear();
            }

            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info("Evaluation:ReadPQFile:" + dateiname);
            }

            using (StreamReader streamReader = File.OpenText(dateiname))
            {
                string ausgelesen = streamReader.ReadLine();
                while (ausgelesen != null)
                {
                    if (!string.IsNullOrEmpty(ausgelesen))
                    {
                        // The header test ignores case and surrounding spaces, but the column
                        // names inside it are matched exactly.
                        if (ausgelesen.Trim().StartsWith("SIMRUN;", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Each recognised column name records its position in the header;
                            // unknown names are ignored.
                            section = ausgelesen.Trim().Split([";"], StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < section.Length; i++)
                            {
                                if (section[i] == "SIMRUN")
                                {
                                    inpdAbfluss = i;
                                }
                                else if (section[i] == "NO")
                                {
                                    inpdZufluss = i;
                                }
                                else if (section[i] == "TIMEINT")
                                {
                                    inpdZeitintervall = i;
                                }
                                else if (section[i] == "ENTITYNO")
                                {
                                    inpdTo = i;
                                }
                                else if (section[i] == "TOLINKNO")
                                {
                                    inpdToLink = i;
                                }
                                else if (section[i] == "NODENO")
                                {
                                    inpdNodeNo = i;
                                }
                                else if (section[i] == "MOVEMENTNO")
                                {
                                    inpdIstZeitlücke = i;
                                }
                                else if (section[i] == "TOTALDELAY")
                                {
                                    inpdCbd = i;
                                }
                                else if (section[i] == "QUANTITY")
                                {
                                    inpdQuantity = i;
                                }
                                else if (section[i] == "QLEN")
                                {
                                    inpdLat = i;
                                }
                                else if (section[i] == "QLEN_MAX")
                                {
                                    inpdZeitBis = i;
                                }
                            }

                            // Without an NO column the combined movement text cannot be decoded.
                            // The user is warned, but reading continues with the other columns.
                            if (inpdZufluss == -1)
                            {
                                _ = MessageBox.Show("Evaluation turn from V-Helper is not compatible with PQ", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            isRecognitionFile = true;
                        }
                        else if (isRecognitionFile)
                        {
                            // Empty entries are kept so that a blank value still occupies its
                            // column and the header indices stay aligned.
                            string[] split = ausgelesen.Trim().Split([";"], StringSplitOptions.None);
                            string fromLinkLane = string.Empty;
                            string toLinkLane = string.Empty;
                            double fromPosition = 0;
                            double toPosition = 0;
                            long nodeNumber = 0;
                            bool moveIsTimeGap = false;

                            if (inpdZufluss >= 0)
                            {
                                string fromNode = split[inpdZufluss].Trim();
                                int firstHyphen = fromNode.IndexOf('-');
                                moveIsTimeGap = firstHyphen < 0;
                                nodeNumber = moveIsTimeGap ? Convert.ToInt64(fromNode) : Convert.ToInt64(fromNode.Substring(0, firstHyphen));
                                if (!moveIsTimeGap)
                                {
                                    string[] split2 = fromNode.Split(["@"], StringSplitOptions.RemoveEmptyEntries);
                                    // An arrow after the first hyphen ends the from link text, so
                                    // "12-3->7" yields "3".
                                    int secondHyphen = split2[0].IndexOf("->", firstHyphen);
                                    if (secondHyphen < 0)
                                    {
                                        fromLinkLane = split2[0].Substring(firstHyphen + 1);
                                    }
                                    else
                                    {
                                        fromLinkLane = split2[0].Substring(firstHyphen + 1, secondHyphen - firstHyphen - 1);
                                    }
                                    // Scans forward from the second @ piece to the first piece
                                    // that holds a hyphen. The text before that hyphen is the from
                                    // position, and the text after it, up to any arrow, is the to
                                    // link.
                                    int j = 0;
                                    int k;
                                    do
                                    {
                                        j++;
                                        k = split2[j].IndexOf('-');
                                    } while (k < 0);
                                    fromPosition = Convert.ToDouble(split2[j].Substring(0, k));
                                    int colon = split2[j].IndexOf("->");
                                    if (colon < 0)
                                    {
                                        toLinkLane = split2[j].Substring(k + 1);
                                    }
                                    else
                                    {
                                        toLinkLane = split2[j].Substring(k + 1, colon - k - 1);
                                    }
                                    // The to position is always taken from the last @ piece,
                                    // whatever pieces lie between.
                                    toPosition = Convert.ToDouble(split2[split2.Length - 1]);
                                    // Both positions are converted with network.ShortDistanceUnit
                                    // before they are stored.
                                    fromPosition = UnitConverter.GiveUnitConvertedValue(fromPosition, network.ShortDistanceUnit);
                                    toPosition = UnitConverter.GiveUnitConvertedValue(toPosition, network.ShortDistanceUnit);
                                }
                            }

                            // ENTITYNO, TOLINKNO and NODENO columns override the values decoded
                            // from NO, because they are applied afterwards.
                            if (inpdTo >= 0)
                            {
                                fromLinkLane = split[inpdTo].Trim();
                            }
                            if (inpdToLink >= 0)
                            {
                                toLinkLane = split[inpdToLink].Trim();
                            }
                            if (inpdNodeNo >= 0)
                            {
                                nodeNumber = Convert.ToInt64(split[inpdNodeNo].Trim());
                            }
                            // When a MOVEMENTNO column exists, only the exact text _TIMEGAP_ marks
                            // the row as a time gap, replacing the result taken from the NO field.
                            if (inpdIstZeitlücke >= 0)
                            {
                                moveIsTimeGap = split[inpdIstZeitlücke].Trim() == "_TIMEGAP_";
                            }

                            // TIMEINT is required. With its index still -1 this access throws,
                            // which sends the first data row to the catch.
                            string timeIntervall = split[inpdZeitintervall];
                            int dash = timeIntervall.IndexOf('-');

                            QueueCounterRecord nodeEvalResult = new()
                            {
                                SimRun = split[inpdAbfluss],
                                NodeID = nodeNumber
                            };
                            // Time-gap rows keep FromLink and ToLink at their defaults. Other rows
                            // get link numbers only where DiagnosticReporter.IsNumberAtStart
                            // accepts the link text.
                            if (!moveIsTimeGap)
                            {
                                // Positions are stored and ValPosHelper is called only when the NO
                                // column exists. Rows whose links come solely from ENTITYNO or
                                // TOLINKNO keep their default positions.
                                if (inpdZufluss >= 0 && DiagnosticReporter.IsNumberAtStart(fromLinkLane) && DiagnosticReporter.IsNumberAtStart(toLinkLane))
                                {
                                    nodeEvalResult.FromLink = Convert.ToInt64(fromLinkLane);
                                    nodeEvalResult.ToLink = Convert.ToInt64(toLinkLane);
                                    nodeEvalResult.FromPosition = fromPosition;
                                    nodeEvalResult.ToPosition = toPosition;
                                    ValPosHelper(network, nodeEvalResult, fromPosition, toPosition);
                                }
                                if (inpdTo >= 0 && DiagnosticReporter.IsNumberAtStart(fromLinkLane))
                                {
                                    nodeEvalResult.FromLink = Convert.ToInt64(fromLinkLane);
                                }
                                if (inpdToLink >= 0 && DiagnosticReporter.IsNumberAtStart(toLinkLane))
                                {
                                    nodeEvalResult.ToLink = Convert.ToInt64(toLinkLane);
                                }
                            }
                            // "600-900" gives StartTime 600 and EndTime 900. "total", in any case,
                            // gives -1 for both, and any other text leaves the defaults.
                            if (dash >= 0)
                            {
                                nodeEvalResult.StartTime = Convert.ToInt32(timeIntervall.Substring(0, dash));
                                nodeEvalResult.EndTime = Convert.ToInt32(timeIntervall.Substring(dash + 1));
                            }
                            else if (string.Equals(timeIntervall, "total", StringComparison.CurrentCultureIgnoreCase))
                            {
                                nodeEvalResult.StartTime = -1;
                                nodeEvalResult.EndTime = -1;
                            }

                            // Optional numeric columns are parsed only when present and non-empty,
                            // so blank cells leave the record's defaults.
                            if (inpdCbd >= 0 && !string.IsNullOrEmpty(split[inpdCbd]))
                            {
                                nodeEvalResult.Delay = Convert.ToDouble(split[inpdCbd]);
                            }

                            if (inpdQuantity >= 0 && !string.IsNullOrEmpty(split[inpdQuantity]))
                            {
                                nodeEvalResult.Volume = Convert.ToInt32(split[inpdQuantity]);
                            }
                            if (inpdLat >= 0 && !string.IsNullOrEmpty(split[inpdLat]))
                            {
                                nodeEvalResult.QueueLength = Convert.ToDouble(split[inpdLat]);
                            }
                            if (inpdZeitBis >= 0 && !string.IsNullOrEmpty(split[inpdZeitBis]))
                            {
                                nodeEvalResult.QueueLengthMax = Convert.ToDouble(split[inpdZeitBis]);
                            }

                            network.NodeResultsList.Add(nodeEvalResult);
                        }
                    }
                    ausgelesen = streamReader.ReadLine();
                }
            }

            // Duplicates are removed only when no record has a positive from position. Rows that
            // agree on node, links, positions and interval then collapse to the first one read,
            // whatever their SimRun.
            if (!network.NodeResultsList.Any(y => y.FromPosition > 0))
            {
                List<QueueCounterRecord> combineList = network.NodeResultsList
                    .GroupBy(y => new { y.NodeID, y.FromLink, y.FromPosition, y.ToLink, y.ToPosition, y.StartTime, y.EndTime })
                    .Select(y => y.First()).ToList();
                network.NodeResultsList = combineList;
            }
            // Only records that pass HasData reach the node dictionaries. The full list, including
            // records without data, stays in NodeResultsList.
            List<QueueCounterRecord> toDict = network.NodeResultsList.Where(y => y.HasData()).ToList();

            // Collect in dictonary
            foreach (QueueCounterRecord entry in toDict)
            {
                // Example: StartTime 600, FromLink 3 and ToLink 4 give "600-3-4", and a total row
                // gives "-1-3-4". SimRun and EndTime are not in the key, so a later row with the
                // same key replaces the earlier one. A NodeID missing from network.Nodes throws
                // and stops filling at that record.
                string dictKey = entry.StartTime.ToString() + "-" + entry.FromLink.ToString() + "-" + entry.ToLink.ToString();

                // Check if dictKey already exists in Dictionary and overwrite
                if (network.Nodes[entry.NodeID].GetEvalResults().ContainsKey(dictKey))
                {
                    network.Nodes[entry.NodeID].GetEvalResults()[dictKey] = entry;
                }
                else
                {
                    network.Nodes[entry.NodeID].GetEvalResults().Add(dictKey, entry);
                }
            }

            // The main window is cast to MainWindow2. The refresh runs only after all node
            // dictionaries are filled.
            if (Settings.Default.RefreshEvaluationAfterLoad)
            {
                ((MainWindow2)System.Windows.Application.Current.MainWindow).RefreshResults();
            }
        }
        catch (Exception ex)
        {
            // The message includes the stack trace. Nothing is rethrown, so callers cannot tell
            // that loading failed.
            _ = MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Read the queue counter file.
    /// </summary>
    public static void LoadQueueCounterResults(VISSIMNetwork network, string dateiname)
    {

        // Builds network.QueueCounterResultsList and files each counter's rows in its dictionary,
        // keyed by start time. A null network returns at once.
        try
        {
            if (network == null)
            {
                return;
            }

            // Unlike the node reader, these indices start at 0, so a column missing from the
            // header is read from the first column instead.
            int inpdAbfluss = 0;
            int inpdZeitintervall = 0;
            int inpdQUEUECOUNTERNR = 0;
            int inpdAverageLength = 0;
            int inpdMaxLength = 0;
            int inpdStops = 0;
            bool start = false;
            string[] section = Array.Empty<string>();
            network.QueueCounterResultsList = new List<RunSummary>();
            string ausgelesen, timeAsKey;
            string[] split;
            StreamReader streamReader;
            // Clearing the counters first drops the results of any previous file.
            foreach (QueueSummary queueCount in network.QueueCounters.Values)
            {
                queueCount.GetCounters().Clear();
            }

            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info("Evaluation:ReadQueueCounterFile:" + dateiname);
            }

            using (streamReader = File.OpenText(dateiname))
            {
                ausgelesen = streamReader.ReadLine();
                while (ausgelesen != null)
                {
                    if (!string.IsNullOrEmpty(ausgelesen))
                    {
                        // This header test is case sensitive and needs SIMRUN; at the very start
                        // of the trimmed line.
                        if (ausgelesen.Trim().StartsWith("SIMRUN;"))
                        {
                            section = ausgelesen.Trim().Split([";"], StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < section.Length; i++)
                            {
                                if (section[i] == "SIMRUN")
                                {
                                    inpdAbfluss = i;
                                }
                                else if (section[i] == "TIMEINT")
                                {
                                    inpdZeitintervall = i;
                                }
                                else if (section[i] == "QUEUECOUNTERNO")
                                {
                                    inpdQUEUECOUNTERNR = i;
                                }
                                else if (section[i] == "LENGTHAVG")
                                {
                                    inpdAverageLength = i;
                                }
                                else if (section[i] == "LENGTHMAX")
                                {
                                    inpdMaxLength = i;
                                }
                                else if (section[i] == "STOPS")
                                {
                                    inpdStops = i;
                                }
                            }
                            start = true;
                        }
                        else if (start)
                        {
                            // Empty entries are kept so that blank cells stay in their header
                            // positions.
                            split = ausgelesen.Trim().Split([";"], StringSplitOptions.None);
                            // Counter number, average length, maximum length and stops are parsed
                            // without checks. A blank or non-numeric cell throws and ends the read
                            // in the catch.
                            long queueCountID = Convert.ToInt64(split[inpdQUEUECOUNTERNR]);
                            string timeIntervall = split[inpdZeitintervall];
                            int dash = timeIntervall.IndexOf('-');

                            RunSummary queueCountRes = new()
                            {
                                SimRun = split[inpdAbfluss],
                                QCID = queueCountID
                            };
                            // Same interval rule as for nodes: "0-300" gives 0 and 300, "total"
                            // gives -1 and -1, and any other text keeps the defaults.
                            if (dash >= 0)
                            {
                                queueCountRes.StartTime = Convert.ToInt32(timeIntervall.Substring(0, dash));
                                queueCountRes.EndTime = Convert.ToInt32(timeIntervall.Substring(dash + 1));
                            }
                            else if (string.Equals(timeIntervall, "total", StringComparison.CurrentCultureIgnoreCase))
                            {
                                queueCountRes.StartTime = -1;
                                queueCountRes.EndTime = -1;
                            }
                            queueCountRes.AverageLength = Convert.ToDouble(split[inpdAverageLength]);
                            queueCountRes.MaxLength = Convert.ToDouble(split[inpdMaxLength]);
                            queueCountRes.Stops = Convert.ToInt64(split[inpdStops]);
                            network.QueueCounterResultsList.Add(queueCountRes);
                        }
                    }
                    ausgelesen = streamReader.ReadLine();
                }
            }

            // Duplicates collapse only when every row has a SimRun. Then the first row per counter
            // and interval is kept, and rows from later runs are dropped.
            if (!network.QueueCounterResultsList.Any(y => string.IsNullOrEmpty(y.SimRun)))
            {
                List<RunSummary> combineList = network.QueueCounterResultsList
                        .GroupBy(y => new { y.QCID, y.StartTime, y.EndTime })
                        .Select(y => y.First()).ToList();
                network.QueueCounterResultsList = combineList;
            }

            // Records that fail HasData stay in the list but are not filed into counters.
            List<RunSummary> toDict = network.QueueCounterResultsList.Where(y => y.HasData()).ToList();

            // Collect in dictonary
            foreach (RunSummary entry in toDict)
            {
                // Only the start time forms the key, so within one counter a later row with the
                // same start time replaces the earlier one. A QCID not found in
                // network.QueueCounters throws.
                timeAsKey = entry.StartTime.ToString();
                // Check if dictKey already exists in Dictionary and overwrite
                if (network.QueueCounters[entry.QCID].GetCounters().ContainsKey(timeAsKey))
                {
                    network.QueueCounters[entry.QCID].GetCounters()[timeAsKey] = entry;
                }
                else
                {
                    network.QueueCounters[entry.QCID].GetCounters().Add(timeAsKey, entry);
                }
            }

            // Refreshes the results view once all counters are filled, when the setting is on.
            if (Settings.Default.RefreshEvaluationAfterLoad)
            {
                ((MainWindow2)System.Windows.Application.Current.MainWindow).RefreshResults();
            }
        }
        catch (Exception ex)
        {
            // Errors are reported to the user only, and the counters may be left partly filled.
            _ = MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
