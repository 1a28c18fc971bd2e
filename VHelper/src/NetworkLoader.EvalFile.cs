/*
 * Reads semicolon-separated evaluation files into result lists on a VISSIMNetwork. Each loader
 * scans lines until it finds its defining header line and records the column position of each
 * field name it knows. It then turns every later non-empty line into a result object using those
 * positions. The detector and link loaders also copy results onto the network's DCM, link and
 * connector objects, so those objects are cleared first. Each loader ends by asking the main
 * window to redraw its map when the matching map setting allows it, and any exception is shown in
 * a message box rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;
using Properties = VHelper.Properties;

    internal static partial class NetworkLoader
        {
        /// <summary>
        /// Loads detector measurement rows into vissimNetwork.DCMResultsList, then writes each
        /// row's arithmetic speed and vehicle count into its DCM's dictionaries, keyed by interval
        /// start time. Rows whose start time is listed in vhFile's excluded periods are kept in the
        /// list but not written into the DCMs. A null vissimNetwork makes the method do nothing; a
        /// null vhFile means no exclusions.
        /// </summary>
        public static void LoadDcmResults(VISSIMNetwork vissimNetwork, string evalFile, VHelperFile vhFile)
            {
            // The three identifying columns default to position 0 when the header lacks them. The
            // measurement columns start at -1, meaning "absent", and each is read only if the
            // header sets a real position.
            int row_simRun = 0;
            int row_timePeriod = 0;
            int row_dcmNo = 0;
            int row_vehicles = -1;
            int row_speed = -1;
            int row_speedArithmetic = -1;
            int row_speedHarmonic = -1;
            int row_occupancyRate = -1;
            int row_queueDelay = -1;

            // Stays false until the defining header line is seen, so any lines before it are
            // skipped rather than parsed with default column positions.
            bool isHeaderRow = false;

            // Exclusions are comma-separated start times compared as exact strings against
            // StartTime.ToString(). For example "600,900" excludes rows starting at 600 and 900,
            // but " 900" with a space would not match because the parts are not trimmed.
            string rawTimePeriods = vhFile?.SpeedHeatmapExcludedTimePeriods ?? string.Empty;

            List<string> exclusions = new List<string>();
            bool hasExclusions = !string.IsNullOrEmpty(rawTimePeriods);
            if (hasExclusions)
            {
                exclusions = rawTimePeriods.Split(',').ToList();
            }
            try
                {
                if (vissimNetwork != null)
                    {
                    // Results are replaced, not appended, and each DCM's speed and vehicle
                    // dictionaries are emptied, so values from a previous load cannot survive. If
                    // parsing later fails, the network is left holding whatever rows were read up
                    // to that point.
                    vissimNetwork.DCMResultsList = new List<DCMEvalResult>();
                    foreach (var dcm in vissimNetwork.DCMsDictionary.Values)
                        {
                        dcm.GetSpeed().Clear();
                        dcm.GetVehicle().Clear();
                        }

                    if (Properties.Settings.Default.Logging)
                        {
                        DiagnosticReporter.AppLog.Info("Evaluation file " + evalFile);
                        }
                    using (StreamReader sr = new StreamReader(evalFile))
                        {
                        string line = sr.ReadLine();
                        // Starts as an empty array so it is never null; it is reassigned for the
                        // header and for every data row.
                        string[] items = new string[0];
                        while (line != null)
                            {
                            if (!String.IsNullOrEmpty(line))
                                {
                                // The header is matched by prefix, ignoring case and surrounding
                                // whitespace. Every non-empty line that does not start with this
                                // prefix is treated as a data row once the header has been seen.
                                bool isDefiningLine = line.Trim().StartsWith("SIMRUN;$DELAYNETWORKMEASUREMENTEVALUATION", StringComparison.CurrentCultureIgnoreCase);
                                if (isDefiningLine)
                                    {
                                    // Column positions found here are used unchanged as indexes
                                    // into each data row's fields. Column names are compared
                                    // exactly and case-sensitively.
                                    items = line.Substring(37).Trim().Split(';');

                                    for (int i = 0; i < items.Length; ++i)
                                        {
                                        if (items[i] == "SIMRUN")
                                            row_simRun = i;
                                        else if (items[i] == "TIMEINT")
                                            row_timePeriod = i;
                                        else if (items[i] == "DCM-NO")
                                            row_dcmNo = i;
                                        else if (items[i] == "SPEEDAVG(MPH)")
                                            row_speed = i;
                                        else if (items[i] == "VEHS(COUNT)")
                                            row_vehicles = i;
                                        else if (items[i] == "SPEEDARITH(KPH)")
                                            row_speedArithmetic = i;
                                        else if (items[i] == "SPEEDHARM(KPH)")
                                            row_speedHarmonic = i;
                                        else if (items[i] == "OCCUPRATE(-)")
                                            row_occupancyRate = i;
                                        else if (items[i] == "DELAYQUEUE(SEC)")
                                            row_queueDelay = i;
                                        }
                                    //fall back to the average speed column when the arithmetic or harmonic speed column is not found
                                    if (row_speedArithmetic < 0)
                                        {
                                        // Both speed variants fall back to the SPEEDAVG(MPH)
                                        // position. If that column is also absent they stay at -1
                                        // and the speeds are not read.
                                        row_speedArithmetic = row_speed;
                                        }
                                    if (row_speedHarmonic < 0)
                                        {
                                        row_speedHarmonic = row_speed;
                                        }
                                    // A later header line re-runs the column search, but positions
                                    // it does not find keep their earlier values rather than
                                    // returning to -1.
                                    isHeaderRow = true;
                                    }
                                else
                                    {
                                    //only parse data rows when the line defining the columns have been read
                                    if (isHeaderRow)
                                        {
                                        //the line could have extra length according to the actual content of this line. 
                                        //so here we can't save the line and use it when generating each eval result
                                        items = line.Trim().Split(';');
                                        // A non-numeric DCM number or time value throws a format
                                        // exception here. That ends the whole load through the
                                        // outer catch, not just this row.
                                        long dcmID = Convert.ToInt64(items[row_dcmNo]);
                                        string timePeriod = items[row_timePeriod];
                                        // The time interval is expected as "start-end", for
                                        // example "600-900", which gives StartTime 600 and EndTime
                                        // 900. Without a dash, neither time is set on the result.
                                        int dashInTP = timePeriod.IndexOf('-');
                                        DCMEvalResult r = new DCMEvalResult();
                                        r.ID = dcmID;
                                        r.SimRun = items[row_simRun];
                                        if (dashInTP >= 0)
                                            {
                                            r.StartTime = Convert.ToInt32(timePeriod.Substring(0, dashInTP));
                                            r.EndTime = Convert.ToInt32(timePeriod.Substring(dashInTP + 1));
                                            }
                                        if (row_vehicles >= 0)
                                            {
                                            // The count is parsed as a float and truncated toward
                                            // zero, so "12.7" becomes 12 vehicles.
                                            r.Vehicles = (long)Convert.ToSingle(items[row_vehicles]);
                                            }
                                        if (row_speedArithmetic >= 0)
                                            {
                                            r.SpeedArithmetic = Convert.ToDouble(items[row_speedArithmetic]);
                                            }
                                        if (row_speedHarmonic >= 0)
                                            {
                                            r.SpeedHarmonic = Convert.ToDouble(items[row_speedHarmonic]);
                                            }
                                        if (row_occupancyRate >= 0)
                                            {
                                            String occupyRate = items[row_occupancyRate];
                                            // Occupancy is accepted as a percentage or a fraction:
                                            // "25%" is stored as 0.25, while "0.25" is stored as
                                            // it stands.
                                            if (occupyRate.Contains("%"))
                                                {
                                                occupyRate = occupyRate.Replace("%", string.Empty);
                                                r.OccupanyRate = Convert.ToDouble(occupyRate.Trim()) / 100.0;
                                                }
                                            else
                                                {
                                                r.OccupanyRate = Convert.ToDouble(occupyRate);
                                                }
                                            }
                                        if (row_queueDelay >= 0)
                                            {
                                            r.QueueDelay = Convert.ToDouble(items[row_queueDelay]);
                                            }
                                        // Copies the detector's DCP ID text from the network's DCM
                                        // entry when one exists, and null otherwise. A missing DCM
                                        // does not stop the row from being added to the list.
                                        r.DCPIDsOutputString = vissimNetwork.DCMsDictionary.TryGetValue(dcmID, out var dcmEntry) ? dcmEntry?.DCPIDsOutputString : null;

                                        vissimNetwork.DCMResultsList.Add(r);
                                        }
                                    }
                                }
                            line = sr.ReadLine();
                            }

                        #region Combine results based on inverted time periods
                        if (vissimNetwork.DCMResultsList.Any(n => n.EndTime < n.StartTime))
                            {
                            var invertedTimePeriodResults = vissimNetwork.DCMResultsList
                                                                         .GroupBy(r => new { r.ID, r.StartTime, r.EndTime })
                                                                         .Select(group => group.First())
                                                                         .ToList();
                            vissimNetwork.DCMResultsList.AddRange(invertedTimePeriodResults);
                            }

                        // Only rows whose end time is greater than their start time are
                        // distributed to the DCMs. A row with period "600-900" passes, and rows
                        // where both times are equal are dropped.
                        var dcmResults = vissimNetwork.DCMResultsList
                                                      .Where(n => n.EndTime > n.StartTime)
                                                      .ToList();
                        foreach (var dcmResult in dcmResults)
                            {
                            // The interval start time is the key in both DCM dictionaries. When
                            // several rows share a detector and start time, such as rows from
                            // different simulation runs, the row read last overwrites the others.
                            int key = dcmResult.StartTime;
                            bool excluded = exclusions.Contains(key.ToString());
                            if (!excluded)
                                {
                                if (vissimNetwork.DCMsDictionary.ContainsKey(dcmResult.ID))
                                    {
                                    var dcm = vissimNetwork.DCMsDictionary[dcmResult.ID];
                                    dcm.SimRun = dcmResult.SimRun;
                                    // A DCM with no DCP IDs gets its SimRun set but receives no
                                    // position, link or values. One that has DCP IDs takes its
                                    // position and link from its first DCP.
                                    if (CollectionHelper.HasItems(dcm.DCPIDsList))
                                        {
                                        long dcpID = dcm.DCPIDsList[0];
                                        dcm.Position = vissimNetwork.DCPsDictionary[dcpID].PositionDistance;
                                        dcm.LinkID = vissimNetwork.DCPsDictionary[dcpID].LinkID;
                                        dcm.GetSpeed()[key] = (float)dcmResult.SpeedArithmetic;
                                        dcm.GetVehicle()[key] = dcmResult.Vehicles;
                                        }
                                    }
                                else
                                    {
                                    // Rows whose detector number has no DCM in the network are
                                    // reported as a data-inconsistency diagnostic and otherwise
                                    // skipped.
                                    DiagnosticReporter.WriteVissimDiagInfo(vissimNetwork, VissimHelper.VISSIMDIM_DataModel, string.Format("Detector {0} is not defined in .inpx file.", dcmResult.ID), VissimHelper.VISSIMDIO_DiagnosticIssueDataInconsistency);
                                    }
                                }
                            }

                        // The redraw runs only when the DCM map check passes for the current
                        // application settings. It assumes the application's main window is a
                        // MainWindow2.
                        if (EvalChecker.IsDcmMapAvailable(SettingsReader.ToClientSettings(Properties.Settings.Default)))
                            {
                            CorridorEditor.MainWindow2 window = Application.Current.MainWindow as CorridorEditor.MainWindow2;
                            window.AppleMapCanvasRedraw();
                            }
                        #endregion
                        }
                    }
                }
            catch (Exception er)
                {
                // Any failure, including a missing file, a bad number or a row shorter than the
                // header's column positions, ends up here. It is shown as an error box with the
                // stack trace, under the application title.
                MessageBox.Show(er.Message + ", Stack trace" + er.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        /// <summary>
        /// Loads link and connector segment results into vissimNetwork.LinkEvalResultsList, then
        /// stores each timed result on its link or connector under a start-time, lane and segment
        /// key. Finally it runs each object's speed-result processing with the caller's seg value.
        /// </summary>
        public static void LoadLinkResults(VISSIMNetwork vissimNetwork, string evalFile, int seg)
            {
            try
                {
                // The identifying columns default to position 0, while the volume, speed and
                // density columns start at -1, meaning "absent", until the header assigns them.
                int row_simTimeRun = 0;
                int row_timeInt = 0;
                int row_seg = 0;
                int row_Volume = -1;
                int row_Speed= -1;
                int row_Density = -1;

                bool isHeaderRow = false;

                if (vissimNetwork != null)
                    {
                    // Replaces the result list and clears every link and connector's speed results
                    // so nothing from an earlier load remains.
                    vissimNetwork.LinkEvalResultsList = new List<LinkEvalResult>();
                    foreach (var link in vissimNetwork.LinkConnectorsDict.Values)
                        link.GetSpeedResults().Clear();

                    if (Properties.Settings.Default.Logging)
                        DiagnosticReporter.AppLog.Info("Link evaluation file " + evalFile);
                    using (StreamReader sr = new StreamReader(evalFile))
                        {
                        string line = sr.ReadLine();
                        string[] items = new string[0];
                        string[] moreItems;
                        while (line != null)
                            {
                            if (!String.IsNullOrEmpty(line))
                                {
                                bool isDefiningLine = line.Trim().StartsWith("LINKEVALUATION", StringComparison.CurrentCultureIgnoreCase);

                                if (isDefiningLine)
                                    {
                                    // Header fields are split with empty entries removed, but data
                                    // rows keep empty entries. Each field name is trimmed before
                                    // comparison except TIMEINT.
                                    items = line.Trim().Substring(27).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                    for(int i=0; i<items.Length; ++i)
                                        {
                                        if (items[i].Trim() == "SIMRUN")
                                            row_simTimeRun = i;
                                        else if (items[i] == "TIMEINT")
                                            row_timeInt = i;
                                        else if (items[i].Trim() == "LINKEVALSEGMENT")
                                            row_seg = i;
                                        else if (items[i].Trim() == "VOLUME(VEH/H)")
                                            row_Volume = i;
                                        else if (items[i].Trim() == "SPEEDAVG(MPH)")
                                            row_Speed = i;
                                        else if (items[i].Trim() == "DENSITY(VEH/MILE)")
                                            row_Density = i;
                                        }
                                    isHeaderRow = true;
                                    }
                                else
                                    if(isHeaderRow)
                                    {
                                    //the line could have extra length according to the actual content of this line. 
                                    //so here we can't save the line and use it when generating each eval result
                                    var lineItems = line.Trim().Split(new string[] { ";" }, StringSplitOptions.None);
                                    // The segment field is split on dashes. For example "12-0-150"
                                    // gives link 12, start 0 and end 150, and "12-1-0-150" also
                                    // gives lane 1. Any other piece count leaves lane and both
                                    // distances at 0.
                                    moreItems = lineItems[row_seg].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    long linkID = Convert.ToInt64(moreItems[0].Trim());
                                    int lane = 0, 
                                        segStart = 0, 
                                        segEnd = 0;

                                    if(moreItems.Length == 3)
                                        {
                                        segStart = Convert.ToInt32(moreItems[1].Trim());
                                        segEnd = Convert.ToInt32(moreItems[2].Trim());
                                        }
                                    else if (moreItems.Length == 4)
                                        {
                                        lane = Convert.ToInt32(moreItems[1].Trim());
                                        segStart = Convert.ToInt32(moreItems[2].Trim());
                                        segEnd = Convert.ToInt32(moreItems[3].Trim());
                                        }
                                    string timePeriod = lineItems[row_timeInt];
                                    int dashInTP = timePeriod.IndexOf('-');
                                    LinkEvalResult r = new LinkEvalResult();
                                    r.SimRun = lineItems[row_simTimeRun];
                                    r.LinkID = linkID;
                                    r.LaneID = lane;
                                    r.SegStartDistance = segStart;
                                    // The length is the end distance minus the start distance, so
                                    // "12-0-150" gives SegLength 150.
                                    r.SegLength = segEnd - segStart;
                                    if (dashInTP >= 0)
                                        {
                                        r.StartTime = Convert.ToInt32(timePeriod.Substring(0, dashInTP));
                                        }
                                    else
                                        {
                                        // The aggregate "All" period is marked with StartTime -1
                                        // so the filter below can leave it out of the per-link
                                        // dictionaries.
                                        if (String.Equals(timePeriod, "All", StringComparison.CurrentCultureIgnoreCase))
                                            r.StartTime = -1;
                                        }

                                    // Blank numeric fields are read as 0.0 rather than failing,
                                    // and so is any column the header did not name.
                                    double density = 0.0;
                                    if (row_Density >= 0)
                                        {
                                        if(!String.IsNullOrEmpty(lineItems[row_Density]))
                                            density = Convert.ToDouble(lineItems[row_Density]);
                                        }
                                    double speed = 0.0;
                                    if (row_Speed >= 0)
                                        {
                                        if (!String.IsNullOrEmpty(lineItems[row_Speed]))
                                            speed = Convert.ToDouble(lineItems[row_Speed]);
                                        }
                                    double volume = 0.0;
                                    if (row_Volume >= 0)
                                        {
                                        if (!String.IsNullOrEmpty(lineItems[row_Volume]))
                                            volume = Convert.ToDouble(lineItems[row_Volume]);
                                        }

                                    r.Speed = speed;
                                    r.Volume = volume;
                                    r.Density = density;
                                    vissimNetwork.LinkEvalResultsList.Add(r);
                                    }
                                }
                            line = sr.ReadLine();
                            }

                        #region Combine results based on inverted time periods
                        if (vissimNetwork.LinkEvalResultsList.Any(n => n.EndTime < n.StartTime))
                            {
                            var invertedTimePeriodResults = vissimNetwork.LinkEvalResultsList
                                                                         .GroupBy(r => new { r.LinkID, r.StartTime, r.LaneID, r.SegStartDistance })
                                                                         .Select(group => group.First())
                                                                         .ToList();
                            vissimNetwork.LinkEvalResultsList.AddRange(invertedTimePeriodResults);
                            }
                        #endregion

                        // Only timed rows are stored on links and connectors; the "All" rows,
                        // marked -1, stay in the list only.
                        var linkEvalResults = vissimNetwork.LinkEvalResultsList.Where(n=>n.StartTime > -1).ToList();
                        foreach (var linkEvalResult in linkEvalResults)
                            {
                            // Keys combine start time, lane and segment start, so a result at time
                            // 600, lane 1 and distance 0 is stored as "600_1_0". A later row with
                            // the same key replaces the earlier one.
                            string key = string.Format("{0}_{1}_{2}", linkEvalResult.StartTime, linkEvalResult.LaneID, linkEvalResult.SegStartDistance);
                            // The ID is checked against links first and connectors second. A
                            // result whose ID matches neither is silently left out of both.
                            if (vissimNetwork.IsLink(linkEvalResult.LinkID))
                                {
                                Link3 oLink = vissimNetwork.Links[linkEvalResult.LinkID];
                                var dic = oLink.GetSpeedResults();
                                if (dic.ContainsKey(key))
                                    dic[key] = linkEvalResult;
                                else
                                    dic.Add(key, linkEvalResult);
                                }
                            else if (vissimNetwork.IsConnector(linkEvalResult.LinkID))
                                {
                                RoadSegment oConnector = vissimNetwork.Connectors[linkEvalResult.LinkID];
                                var dic = oConnector.GetSpeedResults();
                                if (dic.ContainsKey(key))
                                    dic[key] = linkEvalResult;
                                else
                                    dic.Add(key, linkEvalResult);
                                }
                            }
                        // Runs after every result has been stored, so each link and connector is
                        // processed with its complete set of results and the caller's seg value.
                        foreach (var link in vissimNetwork.LinkConnectorsDict.Values)
                            {
                            link.SetNumberOfSpeedResults(seg);
                            link.SetSpeedResult(seg);
                            link.LinkSpeedsFromRaw();
                            }

                        // Redraws the main window's map only when the link map check passes for
                        // the current settings.
                        if (EvalChecker.IsLinkMapAvailable(SettingsReader.ToClientSettings(Properties.Settings.Default)))
                            {
                            CorridorEditor.MainWindow2 window = Application.Current.MainWindow as CorridorEditor.MainWindow2;
                            window.AppleMapCanvasRedraw();
                            }
                        }
                    }
                }
            catch (Exception er)
                {
                // Any exception during reading or distribution is shown to the user in an error
                // box and not rethrown.
                MessageBox.Show(er.Message + ", Stack trace" + er.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        /// <summary>
        /// Loads travel time rows into vissimNetwork.TravelTimeResultsList, picking the travel
        /// time, vehicle and distance columns whose names carry timeInterval in parentheses. Unlike
        /// the other loaders, it only fills the list and does not copy values onto network objects.
        /// </summary>
        public static void LoadTravelTimeResults(VISSIMNetwork vissimNetwork, string evalFile, string timeInterval)
            {
            try
                {
                if (vissimNetwork != null)
                    {
                    vissimNetwork.TravelTimeResultsList = new List<TravelTimeEvalResult>();

                    int row_simTimeRun = 0;
                    int row_travelTimeID = 0;
                    int row_timeInt = 0;
                    int row_travelTime = -1;
                    int row_vehicles = -1;
                    int row_distance = -1;

                    if (Properties.Settings.Default.Logging)
                        DiagnosticReporter.AppLog.Info("Travel time evaluation file " + evalFile);

                    // An empty or null interval falls back to "DEFAULT", so the columns sought
                    // become for example "TRAVELTIMEMIN(DEFAULT)", "VEHS(DEFAULT)" and
                    // "DISTANCE(DEFAULT)".
                    if (string.IsNullOrEmpty(timeInterval))
                        timeInterval = "DEFAULT";

                    string travelTimeStr = "TRAVELTIMEMIN(" + timeInterval + ")";
                    string vehiclesStr = "VEHS(" + timeInterval + ")";
                    string distanceStr = "DISTANCE(" + timeInterval + ")";

                    using (StreamReader sr = new StreamReader(evalFile))
                        {
                        string line = sr.ReadLine();
                        string[] items = new string[0];
                        bool isDefiningLine = false;
                        while (line != null)
                            {
                            if (!String.IsNullOrEmpty(line))
                                {
                                // This prefix check uses the default comparison, so unlike the
                                // detector and link loaders it is case-sensitive.
                                if (line.Trim().StartsWith("SIMRUN;$TRAVELTIMEEVALUATION"))
                                    {
                                    items = line.Substring(40).Trim().Split(new string[] { ";" }, StringSplitOptions.None);
                                    // The ID column is the one headed exactly "No". Each
                                    // measurement column must match its built name exactly,
                                    // including the interval text.
                                    for (int i = 0; i < items.Length; ++i)
                                        {
                                        if (items[i] == "SIMRUN")
                                            row_simTimeRun = i;
                                        else if (items[i] == "No")
                                            row_travelTimeID = i;
                                        else if (items[i] == "TIMEINT")
                                            row_timeInt = i;
                                        else if (items[i] == travelTimeStr)
                                            row_travelTime = i;
                                        else if (items[i] == vehiclesStr)
                                            row_vehicles = i;
                                        else if (items[i] == distanceStr)
                                            row_distance = i;
                                        }
                                    isDefiningLine = true;
                                    }
                                else
                                    {
                                    // Data rows are parsed only after the header line has been
                                    // read; earlier lines are ignored.
                                    if (isDefiningLine)
                                        {
                                        //the line could have extra length according to the actual content of this line. 
                                        //so here we can't save the line and use it when generating each eval result
                                        items = line.Trim().Split(new string[] { ";" }, StringSplitOptions.None);
                                        long travelTimeID = Convert.ToInt64(items[row_travelTimeID]);
                                        string timePeriod = items[row_timeInt];
                                        int dashInTP = timePeriod.IndexOf('-');
                                        TravelTimeEvalResult r = new TravelTimeEvalResult();
                                        r.SimRun = items[row_simTimeRun];
                                        r.ID = travelTimeID;
                                        if (dashInTP >= 0)
                                            {
                                            r.StartTime = Convert.ToInt32(timePeriod.Substring(0, dashInTP));
                                            r.EndTime = Convert.ToInt32(timePeriod.Substring(dashInTP + 1));
                                            }
                                        else
                                            {
                                            // The aggregate "All" period is stored with both
                                            // StartTime and EndTime set to -1. A period that has
                                            // neither a dash nor "All" leaves both times unset.
                                            if (String.Equals(timePeriod, "All", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                r.StartTime = -1;
                                                r.EndTime = -1;
                                                }
                                            }
                                        // Each optional field is read only when its column was
                                        // found, the row is long enough to contain it and the
                                        // field is not blank. This lets short rows or missing
                                        // values leave those properties untouched instead of
                                        // throwing.
                                        if (row_travelTime >= 0 && row_travelTime < items.Length && !String.IsNullOrEmpty(items[row_travelTime]))
                                            {
                                            r.TravelTime = Convert.ToDouble(items[row_travelTime]);
                                            }
                                        if (row_vehicles >= 0 && row_vehicles < items.Length && !String.IsNullOrEmpty(items[row_vehicles]))
                                            {
                                            // Vehicles is parsed as a whole number here, so a
                                            // value such as "12.5" throws and ends the load
                                            // through the catch below.
                                            r.Vehicles = Convert.ToInt64(items[row_vehicles]);
                                            }
                                        if (row_distance >= 0 && row_distance < items.Length && !String.IsNullOrEmpty(items[row_distance]))
                                            {
                                            r.Distance = Convert.ToDouble(items[row_distance]);
                                            }
                                        vissimNetwork.TravelTimeResultsList.Add(r);
                                        }
                                    }
                                }
                            line = sr.ReadLine();
                            }

                        #region Combine results based on inverted time periods
                        if (vissimNetwork.TravelTimeResultsList.Any(n => n.EndTime < n.StartTime))
                            {
                            var invertedTimePeriodResults = vissimNetwork.TravelTimeResultsList
                                                                         .GroupBy(r => new { r.ID, r.StartTime, r.EndTime })
                                                                         .Select(group => group.First())
                                                                         .ToList();
                            vissimNetwork.TravelTimeResultsList.AddRange(invertedTimePeriodResults);
                            }
                        #endregion

                        // Redraws the main window's map only when the travel time map check passes
                        // for the current settings.
                        if (EvalChecker.IsTravelTimeMapAvailable(SettingsReader.ToClientSettings(Properties.Settings.Default)))
                            {
                            CorridorEditor.MainWindow2 window = Application.Current.MainWindow as CorridorEditor.MainWindow2;
                            window.AppleMapCanvasRedraw();
                            }
                        }
                    }
                }
            catch(Exception er)
                {
                // Reports any failure in an error box with the stack trace; the result list keeps
                // the rows read before the failure.
                MessageBox.Show(er.Message + ", Stack trace" + er.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
