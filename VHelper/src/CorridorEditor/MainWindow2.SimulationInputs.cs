/*
 * Builds a small VISSIM calibration corridor through the VISSIMCOM interface, runs it, and records
 * a vehicle count for each tested driving behavior; the rest of the file edits links selected in
 * the editor. OnProcessFilesClick walks the CSV files in the local calibration input folder,
 * rebuilds a network file for each, and hands it to ProcessDrivingFile. ProcessDrivingFile creates
 * time distributions and one driving behavior per CSV row, calls BuildNetwork to lay out one
 * corridor per behavior, runs the simulation and writes one result row per behavior.
 * RunSimulations does the same on a separate simulator instance and returns the counts keyed by
 * caller indices. GenerateInputFiles fills the input folder through WriteRandomInput, and the
 * click handlers change attributes, lanes and windows for links taken from SelectionManager,
 * flagging the network as changed.
 */
namespace CorridorEditor;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;
using VISSIMCOM;

/// <summary>
/// Interaction logic for MainWindow2.xaml
/// </summary>
public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Both loops walk visNet.DrivingBehaviorTypes with the same NOCARFOLLOWMOD filter, so the k-th
    /// kept behavior owns the number block starting at 1 + 10*(k-1). Inside a block, n is the entry
    /// link, n+1 and n+2 follow it, n+3 connects n to n+1, and n+4 connects n+1 to n+2. For the
    /// second kept behavior, n is 11, so counts are later read from link 13. RunSimulations and
    /// ProcessDrivingFile both depend on this numbering when they start at link 3 and step by 10.
    /// </summary>
    private static void BuildNetwork(IVISSIMCOM iviss, VISSIMNetwork visNet, string evalFileOutDir, int desiredSpeed, int hgvPercent)
    {
        // Set the link behavior type for all links
        foreach (var drivBeh in visNet.DrivingBehaviorTypes)
        {
            // Behaviors with the NOCARFOLLOWMOD model get no link behavior type here and no
            // corridor in the second loop, so they use no link numbers.
            if (!string.Equals(drivBeh.Value.carFollowModType, "NOCARFOLLOWMOD", StringComparison.CurrentCultureIgnoreCase))
            {
                iviss.AddLinkBehaviorType(drivBeh.Key);
                // Set the driving behavior for links for behavior type 1 (default)
                iviss.SetLinkBehavior_DrivBehavDefault(drivBeh.Key);
            }
        }

        // shortDistVal stays fixed in every unit setting and only offsets the x coordinate of the
        // second and third links. Link and connector lengths switch to 12 and 5242 only when
        // ShortDistanceUnit is exactly 1.
        double shortDistVal = 3.6576;
        double linkLength = 3.6576;
        double connLength = 1598;
        if (visNet.ShortDistanceUnit == 1)
        {
            linkLength = 12;
            connLength = 5242;
        }

        // Configure speed distribution
        iviss.AddSpeedDistributionDataPoints(1, new object[] { desiredSpeed - 5, 0, desiredSpeed + 5, 1 });

        // Zero means "not found yet", so the first vehicle type in each category wins and later
        // matches are ignored.
        int carType = 0, hgvType = 0;
        foreach (var vehType in visNet.VehicleTypes)
        {
            if ((carType == 0) && string.Equals(vehType.Category, "PRIVATE", StringComparison.CurrentCultureIgnoreCase))
                carType = vehType.ID;

            if ((hgvType == 0) && string.Equals(vehType.Category, "HEAVY GOODS VEHICLE", StringComparison.CurrentCultureIgnoreCase))
                hgvType = vehType.ID;
        }

        // When the network has no vehicle type in a category, the fixed IDs 100 and 200 are used
        // instead.
        if (carType == 0)
        {
            carType = 100;
        }
        if (hgvType == 0)
        {
            hgvType = 200;
        }
        // When hgvPercent is zero, -1 is passed in place of a heavy vehicle type ID, whatever type
        // was found.
        if (hgvPercent == 0)
        {
            hgvType = -1;
        }

        iviss.AddVehicleComposition(1, carType, hgvType, 1);
        // The two relative flows always add up to 100; for example, hgvPercent 2 gives 98 for cars
        // and 2 for heavy vehicles.
        iviss.ChangeVehicleCompositionRelativeFlow(1, 100 - hgvPercent, hgvPercent);

        // The entry link gets four attribute values and the two downstream links get three, all
        // equal to linkLength.
        object[] link1Att = new object[] { linkLength, linkLength, linkLength };
        object[] link2Att = new object[] { linkLength, linkLength, linkLength, linkLength };

        // The link counter advances only for kept behaviors, so the blocks stay dense even when
        // some behaviors are filtered out.
        long linkNo = 1;

        foreach (var drivBeh in visNet.DrivingBehaviorTypes)
        {
            if (!string.Equals(drivBeh.Value.carFollowModType, "NOCARFOLLOWMOD", StringComparison.CurrentCultureIgnoreCase))
            {
                long nearLinkNo = linkNo;
                // The entry link is vertical at x = 20*n, from y 0 to 240; for n = 1 that is x 20,
                // and for n = 11 it is x 220, so corridors sit 200 apart.
                string nearLinkCoords = $"{(nearLinkNo * 20)},0,0 {(nearLinkNo * 20)},240,0";
                iviss.AddLink(nearLinkNo, nearLinkCoords, link2Att);
                // Set the driving behavior for above links to the calibration driving behavior
                iviss.ChangeLinkBehaviorType(nearLinkNo, drivBeh.Key);
                // set vehicle input
                iviss.AddVehicleInput(nearLinkNo, nearLinkNo);
                // The vehicle input number equals the entry link number, so each corridor has its
                // own input of 9000.
                iviss.SetVehicleInputVolume(nearLinkNo, 9000, 1);

                iviss.SetLinkAttValue(nearLinkNo, "DisplayClass", false);

                long nearLinkNo1 = nearLinkNo + 1;
                // The second and third links are shifted right by shortDistVal/2 and continue the
                // same vertical line, from y 240 to 452 and then from 452 to 692.
                string nearLinkCoords1 = $"{(nearLinkNo * 20 + shortDistVal / 2)},240,0 {(nearLinkNo * 20 + shortDistVal / 2)},452,0";
                iviss.AddLink(nearLinkNo1, nearLinkCoords1, link1Att);
                // Set the driving behavior for above links to the calibration driving behavior
                iviss.ChangeLinkBehaviorType(nearLinkNo1, drivBeh.Key);
                iviss.SetLinkAttValue(nearLinkNo1, "DisplayClass", false);

                long nearLinkNo2 = nearLinkNo1 + 1;
                string nearLinkCoords2 = $"{(nearLinkNo * 20 + shortDistVal / 2)},452,0 {(nearLinkNo * 20 + shortDistVal / 2)},692,0";
                iviss.AddLink(nearLinkNo2, nearLinkCoords2, link1Att);
                // Set the driving behavior for above links to the calibration driving behavior
                iviss.ChangeLinkBehaviorType(nearLinkNo2, drivBeh.Key);
                // Only the third link, the one whose counts are read back, gets display class
                // 99999; the other links and connectors get false.
                iviss.SetLinkAttValue(nearLinkNo2, "DisplayClass", 99999);

                long nearConLinkNo = nearLinkNo2 + 1;
                // Connector n+3 joins the entry link to the second link, and connector n+4 joins
                // the second link to the third, so vehicles flow down the whole chain.
                iviss.AddConnector(nearConLinkNo, nearLinkNo, 2, connLength, nearLinkNo1, 1, 0.1, 3, "0.0,0.0,0.0");
                iviss.SetLinkAttValue(nearConLinkNo, "DisplayClass", false);

                long nearConLinkNo1 = nearConLinkNo + 1;
                iviss.AddConnector(nearConLinkNo1, nearLinkNo1, 1, connLength, nearLinkNo2, 1, 0.1, 3, "0.0,0.0,0.0");
                iviss.SetLinkAttValue(nearConLinkNo1, "DisplayClass", false);

                // The routing decision sits on the entry link, uses its number as its ID, and
                // sends all traffic on route 1 to the third link.
                iviss.AddStaticRouting(nearLinkNo, nearLinkNo, 1.0);
                iviss.AddStaticRoute(nearLinkNo, 1, nearLinkNo2, 150);

                // A step of 10 leaves room for the five numbers each block uses, so blocks never
                // share a link or connector number.
                linkNo += 10;
            }
        }

        // Zoom to see all links
        iviss.Zoom(0, 0, 3700, 800);

        // The evaluation directory is set before the evaluation switches below, all on the same
        // instance that will run.
        iviss.EvalOutDir = evalFileOutDir;
        // Reduce evaluation output - save runtime & disk space
        iviss.SetEvaluationAttValue("File/Node", false);
        iviss.SetEvaluationAttValue("File/Junction", false);
        iviss.SetEvaluationAttValue("File/Link", false);
        iviss.SetEvaluationAttValue("File/Result", false);
        iviss.SetEvaluationAttValue("File/EmissionsResult", false);
        iviss.SetEvaluationAttValue("File/EmissionsRate", false);

        // Configure the measurements
        iviss.SetEvaluationAttValue("File/MeasurementEvaluation", true);
        // These numeric evaluation settings are passed through unchanged; 1200 matches the
        // SimPeriod that both callers set later.
        iviss.SetEvaluationAttValue("File/VehicleTrajectory", 300);
        iviss.SetEvaluationAttValue("File/VehicleRoute", 1200);
        iviss.SetEvaluationAttValue("vehicleCrossingDetector/perE", 900);
        iviss.SetEvaluationAttValue("File/SignalState", false);
    }

    /// <summary>
    /// Fails fast before any simulator starts if the network file cannot be parsed or the instance
    /// cannot be created. After that, the instance is closed in finally on both success and
    /// failure. prm.GetInterval() is passed as the desired speed and prm.GetPercent() as the heavy
    /// vehicle share. The n-th entry of indices is paired with the third link of the n-th corridor
    /// (3, 13, 23, ...), and a repeated index makes Dictionary.Add throw.
    /// </summary>
    private static Dictionary<int, int> RunSimulations(string visFileName, string evalFileOutDir, string vissimVersion, int[] indices, RunOptions prm, Action<string> act)
    {
        // VISSIM simulation
        var visNet = NetworkLoader.LoadNetwork(visFileName, null);
        // visNet is read from the file only to list its driving behaviors for BuildNetwork; the
        // simulator loads the same file on its own below.
        if (visNet == null)
        {
            throw new InvalidDataException("Error in reading VISSIM data.");
        }

        act("Starting VISSIM");

        // Run new simulator instance
        var newIviss = CreateVissimInstance(vissimVersion);
        // Null and IsSuccess == false are reported separately, and both stop the method before the
        // try, so Exit is never called on an instance that failed to start.
        if (newIviss == null)
        {
            throw new InvalidOperationException("Unable to create new VISSIM simulator instance for calibration with" + vissimVersion + ". This function stops calibration.");
        }

        if (newIviss.IsSuccess == false)
        {
            throw new InvalidOperationException($"Cannot create new VISSIM simulator instance with {vissimVersion}. This function stops calibration.");
        }

        // Everything after a successful start sits inside try, so Exit in finally releases the
        // simulator even when building, running or reading results throws.
        try
        {
            act("Setup VISSIM");
            newIviss.LoadNet(visFileName);
            BuildNetwork(newIviss, visNet, evalFileOutDir, prm.GetInterval(), prm.GetPercent());

            // Configure simulations for calibration
            newIviss.UseMaxSimSpeed = true;
            // The iteration count from prm becomes NumRuns; it is also used in the progress
            // message below.
            int runs = prm.GetIterations();
            newIviss.NumRuns = runs;
            newIviss.RandSeed = 1;
            newIviss.RandSeedIncr = 10;
            // Seed, seed increment and a 1200 period are fixed here, so results vary only with the
            // network and the prm values.
            newIviss.SimPeriod = 1200;
            newIviss.ActivateQuickMode();

            if (VHelper.Properties.Settings.Default.Logging == true)
            {
                DiagnosticReporter.AppLog.Info($"  Running simulation for {visFileName}");
                DiagnosticReporter.AppLog.Info($"  Set simual runs {newIviss.NumRuns}, random seed {newIviss.RandSeed} and increment {newIviss.RandSeedIncr}");
            }

            //---------------------------- run
            newIviss.SaveNet();
            // The plural "s" is dropped only when runs is 1, giving "1 simulation run" but "3
            // simulation runs".
            act($"Starting simulation with {runs} simulation run{(runs == 1 ? "" : "s")}");
            newIviss.RunContinuous();
            if (VHelper.Properties.Settings.Default.Logging == true)
            {
                DiagnosticReporter.AppLog.Info($"  Simulation finished for {visFileName}");
            }
            //---------------------------- run

            newIviss.DeactivateQuickMode();

            act("Save link travel time results");
            var ret = new Dictionary<int, int>();

            // Link 3 is the third link of the first corridor block laid out by BuildNetwork.
            long linkNo = 3L; // Start link
            foreach (var index in indices)
            {
                // The combined vehicle count is divided by 3 as a float, and Convert.ToInt32
                // rounds half to even; for example, 1500 gives 500 and 1501 gives 500.
                var fiveMinVolVehPerH = Convert.ToInt32(Convert.ToSingle(newIviss.GetLinkAttValue(linkNo, "VEHS(COMB)")) / 3f);
                ret.Add(index, fiveMinVolVehPerH);
                linkNo += 10;
            }

            return ret;
        }
        finally
        {
            // Clear memory
            act("Close VISSIM");
            newIviss.Exit();
        }
    }

    /// <summary>
    /// Uses the shared vissimCom instance rather than a new one, and closes it in the inner
    /// finally. Only the outer catch turns exceptions into a message box. The configuration file is
    /// deleted only when the inner block completes, so an early return after a failed NetworkLoader
    /// read leaves it in place.
    /// </summary>
    private void ProcessDrivingFile(string visFileName, string outputPath, string configPath)
    {
        try
        {
            // 1. Get VISSIM version
            string ver = networkProvider.CurrentNetwork().VissimVersion;

            // With no version recorded on the current network, nothing is started.
            if (string.IsNullOrEmpty(ver))
            {
                ShowMessage(StringTable.Lookup(114364282), false, MessageBoxImage.Asterisk);
                return;
            }

            // IsSuccess is cleared first so the check after TryConnectVissim reflects this
            // connection attempt, not an earlier one.
            if (vissimCom != null)
            {
                vissimCom.IsSuccess = false;
            }

            if (!TryConnectVissim(ver, false))
            {
                return;
            }

            // This branch is reached only when TryConnectVissim returned true; the else branch
            // covers an instance that exists but did not report success.
            if (vissimCom != null && vissimCom.IsSuccess)
            {
                try
                {
                vissimCom.LoadNet(visFileName);

                // Configure time distributions
                double end = 2.5 + 1.0e-9;
                int j = 1;
                for (double i = 0.0; i <= end; i += 0.1)
                {
                    vissimCom.AddTimeDistributionNormal(j);
                    vissimCom.SetTimeDistributionAttValue(j, "MEAN", i);
                    // STD is sent as text with at most two decimals, so accumulated drift such as
                    // 0.30000000000000004 is sent as "0.3".
                    vissimCom.SetTimeDistributionAttValue(j, "STD", i.ToString($"0.0#"));
                    j++;
                }

                // Row 0 is a header and is skipped here but copied to the result file. Each later
                // row becomes driving behavior k, where k is the row number, so blank rows leave
                // gaps in the behavior numbers. A non-empty row with fewer than 12 fields throws,
                // and the outer catch reports it.
                var defs = System.IO.File.ReadAllLines(configPath);
                int desiredSpeed = 65, hgvPercent = 2; // Default speed and heavy vehicle share

                for (int k = 1; k < defs.Length; k++)
                {
                    var definition = defs[k].Trim();
                    if (!string.IsNullOrEmpty(definition))
                    {
                        var values = definition.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        vissimCom.AddDrivingBehavior(k);
                        vissimCom.SetDrivingBehaviorAttValue(k, "Name", "Linear");
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74ax", values[0].Trim());

                        // values[1] is turned back into a time-distribution number; for example,
                        // 0.3 / 0.1 is about 2.9999999999999996, Convert rounds it to 3, and +1
                        // gives distribution 4, whose mean is 0.3.
                        int index = Convert.ToInt32(Convert.ToDouble(values[1].Trim()) / 0.1);
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74ax-adv", index + 1);

                        vissimCom.SetDrivingBehaviorAttValue(k, "W74bxAdd", values[2].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74bxMult", values[3].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "SecondaryHeadwayMean", values[4].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "SecondaryHeadwayDistr", values[5].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74cx", values[6].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74ax-adv-stdd_cs", values[7].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74ax-adv-stdd_v", values[8].Trim());
                        vissimCom.SetDrivingBehaviorAttValue(k, "W74bxAdd-con_wait", values[9].Trim());

                        // Get the speed and heavy vehicle share
                        desiredSpeed = Convert.ToInt32(values[10].Trim());
                        hgvPercent = Convert.ToInt32(values[11].Trim());
                    }
                }

                // The network is saved before NetworkLoader reads the file, so visNet includes the
                // behaviors just added and BuildNetwork lays out a corridor for each.
                vissimCom.SaveNet();

                var visNet = NetworkLoader.LoadNetwork(visFileName, null);
                if (visNet == null)
                {
                    // Returning here still runs the finally below and closes VISSIM, but skips
                    // deleting the configuration file.
                    return;
                }

                BuildNetwork(vissimCom, visNet, outputPath, desiredSpeed, hgvPercent);

                // Configure simulations for calibration
                vissimCom.UseMaxSimSpeed = true;

                // The run count comes from retryPolicy rather than from the file.
                int runs = retryPolicy.Scale();
                vissimCom.NumRuns = runs;

                vissimCom.RandSeed = 1;
                vissimCom.RandSeedIncr = 10;
                vissimCom.SimPeriod = 1200;
                vissimCom.ActivateQuickMode();

                if (VHelper.Properties.Settings.Default.Logging == true)
                {
                    DiagnosticReporter.AppLog.Info($"  Running simulation for {visFileName}");
                    DiagnosticReporter.AppLog.Info($"  Set simual runs {vissimCom.NumRuns}, random seed {vissimCom.RandSeed} and increment {vissimCom.RandSeedIncr}");
                }

                //---------------------------- run
                vissimCom.SaveNet();
                vissimCom.RunContinuous();
                if (VHelper.Properties.Settings.Default.Logging == true)
                {
                    DiagnosticReporter.AppLog.Info($"  Simulation finished for {visFileName}");
                }
                //---------------------------- run

                vissimCom.DeactivateQuickMode();

                // Results go to "<config name>_linkTT.csv" in a "_log_" folder next to the
                // configuration file, which is created if it is missing and overwritten each time.
                long linkNo = 3L;
                var File3_1 = System.IO.Path.GetFileNameWithoutExtension(configPath) + "_linkTT.csv";
                var File4_1 = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(configPath), "_log_");
                if (!System.IO.Directory.Exists(File4_1))
                {
                    System.IO.Directory.CreateDirectory(File4_1);
                }
                File3_1 = System.IO.Path.Combine(File4_1, File3_1);
                using (TextWriter w = new StreamWriter(File3_1, false, System.Text.Encoding.Default))
                {
                    // The input header is kept and one column is appended, so each result row is
                    // its input row plus the count.
                    w.WriteLine(defs[0] + ",5MinVeh");

                    // Rows are matched by position: the i-th kept behavior in visNet is written
                    // next to defs[i], and its corridor's third link is 3 + 10*(i-1).
                    int i = 1;
                    foreach (var drivBeh in visNet.DrivingBehaviorTypes)
                    {
                        if (!string.Equals(drivBeh.Value.carFollowModType, "NOCARFOLLOWMOD", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The same count-divided-by-3 rule as in RunSimulations applies here.
                            var fiveMinVehPerHr = Convert.ToInt32(Convert.ToSingle(vissimCom.GetLinkAttValue(linkNo, "VEHS(COMB)")) / 3f);
                            w.WriteLine(defs[i] + $",{fiveMinVehPerHr}");

                            linkNo += 10;
                            i++;
                        }
                    }
                }

                }
                finally
                {
                    // Clear memory
                    vissimCom.Exit();
                }
                // try to delete the configuration file
                System.IO.File.Delete(configPath);
            }
            else
            {
                // Reached when the connection attempt returned true but the instance did not
                // report success.
                ShowMessage($"Cannot create new VISSIM simulator instance with {ver}. This function stops calibration.", false, MessageBoxImage.Asterisk);
            }
        }
        catch (Exception e)
        {
            // Exceptions from file access, parsing or COM calls all end up here and are shown with
            // their stack trace instead of propagating to the caller.
            ShowMessage(e.Message + "\n" + e.StackTrace, false, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Writes 40000 files, IOParam20000.csv to IOParam59999.csv, with 100 random rows each, into
    /// the same input folder that OnProcessFilesClick reads. Existing files with those names are
    /// overwritten.
    /// </summary>
    private void GenerateInputFiles(object sender, RoutedEventArgs e)
    {
        var rootFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VHelper", "calibration");

        var inputPath = System.IO.Path.Combine(rootFolder, "input"); // for input files
        if (!System.IO.Directory.Exists(inputPath))
        {
            System.IO.Directory.CreateDirectory(inputPath);
        }
        // The loop bounds fix both the number of files and the numbers in their names.
        for (var i = 20000; i < 60000; i++)
        {
            var tempFileInput = System.IO.Path.Combine(inputPath, $"IOParam{i}.csv");
            WriteRandomInput(tempFileInput, 100);
        }
    }

    /// <summary>
    /// Writes the header and then count rows of 12 comma-separated values, each drawn at random
    /// from a fixed grid. Seeding from a new Guid's hash gives every call its own seed, even for
    /// calls that come within the same clock tick.
    /// </summary>
    private void WriteRandomInput(string tempFileInput, int count)
    {
        Random rn = new Random(Guid.NewGuid().GetHashCode());
        using (var wt = new StreamWriter(tempFileInput, false, System.Text.Encoding.Default))
        {
            // This header becomes defs[0] in ProcessDrivingFile, which skips it and copies it into
            // the result file.
            wt.WriteLine("BEH_NO,DESIRED_SPD,MAX_ACCEL_INDEX,MAX_DECEL_INDEX,SAFE_DISTANCE,STDEV_D_CSTOP,STDEV_D_SPEED,STDEV_D_CONWAIT,MSG_W_CLATERAL,DAMPING_FACTOR,TURINING_SPD");
            var line = string.Empty;
            var eps = 1.0e-9;
            var desired_speed = new List<double>();
            // The grid is 0 to 15 in steps of 0.5, 31 values, and each uses the epsilon trick so
            // drift does not drop the last value.
            for (var j = 0.0; j <= 15 + eps; j += 0.5)
            {
                desired_speed.Add(j);
            }

            var maxDecelIdx = new List<double>();
            // These 26 values, 0.0 to 2.5, match the 26 time distributions that ProcessDrivingFile
            // creates, so its values[1]/0.1+1 always lands on 1 to 26.
            for (var j = 0.0; j <= 2.5 + eps; j += 0.1)
            {
                maxDecelIdx.Add(j);
            }
            var safeDistance = new List<double>();
            // The grids here are 0 to 50 (51 values) and damping factors -11 to -5 (7 values).
            for (var j = 0.0; j <= 50 + eps; j += 1.0)
            {
                safeDistance.Add(j);
            }
            var dampingFactor = new List<int>();
            for (var j = -11; j <= -5; j++)
            {
                dampingFactor.Add(j);
            }
            var newrd_post = new List<double>();
            // newrd_post and newrd_pre each hold five values, from -0.55 to -0.15 and from 0.15 to
            // 0.55.
            for (var j = -0.55; j <= -0.15 + eps; j += 0.1)
            {
                newrd_post.Add(j);
            }
            var newrd_pre = new List<double>();
            for (var j = 0.15; j <= 0.55 + eps; j += 0.1)
            {
                newrd_pre.Add(j);
            }
            var stdd_cs = new List<double>();
            // The remaining grids have seven, five, five and five values: 8.44 to 14.44, then
            // 0.164042 to 1.476378, 4.92126 to 18.04462 and 1.64042 to 8.2021, where the epsilon
            // limits let the last step in.
            for (var j = 8.44; j <= 14.44 + eps; j += 1.0)
            {
                stdd_cs.Add(j);
            }
            var stdd_v = new List<double>();
            for (var j = 0.164042; j <= 1.477 + eps; j += 0.328084)
            {
                stdd_v.Add(j);
            }
            var stdd_convait = new List<double>();
            for (var j = 4.92126; j <= 18.045 + eps; j += 3.28084)
            {
                stdd_convait.Add(j);
            }
            var msgW = new List<double>();
            for (var j = 1.64042; j <= 8.2022 + eps; j += 1.64042)
            {
                msgW.Add(j);
            }

            // The desired speeds are 5 to 70 in steps of 5 (14 values) and the low shares are 0 to
            // 15 (16 values).
            var desSpeed = new List<int>();
            for (var j = 5; j <= 70; j += 5)
            {
                desSpeed.Add(j);
            }
            var low = new List<int>();
            for (var j = 0; j <= 15; j++)
            {
                low.Add(j);
            }
            // These two values are drawn once per file, so every row shares them;
            // ProcessDrivingFile reads them as values[10] desired speed and values[11] heavy
            // vehicle percent.
            var desSpdVal = desSpeed[rn.Next(desSpeed.Count)];
            var lowVal = low[rn.Next(low.Count)];
            for (long i = 0; i < count; i++)
            {
                var desired_speed_val = desired_speed[rn.Next(desired_speed.Count)];
                var maxDecelIdxVal = maxDecelIdx[rn.Next(maxDecelIdx.Count)];
                var safeDistanceVal = safeDistance[rn.Next(safeDistance.Count)];
                var dampingFactorVal = dampingFactor[rn.Next(dampingFactor.Count)];
                var newrd_postVal = newrd_post[rn.Next(newrd_post.Count)];
                var newrd_preVal = newrd_pre[rn.Next(newrd_pre.Count)];
                var stdd_csVal = stdd_cs[rn.Next(stdd_cs.Count)];
                var stdd_vVal = stdd_v[rn.Next(stdd_v.Count)];
                var stdd_contWaitVal = stdd_convait[rn.Next(stdd_convait.Count)];
                var msgWVal = msgW[rn.Next(msgW.Count)];
                // The column order matches the indices ProcessDrivingFile reads: 0 W74ax, 1
                // time-distribution value, 2 W74bxAdd, 3 W74bxMult, 4 and 5 secondary headway, 6
                // W74cx, 7 to 9 the three deviations, 10 speed, 11 share.
                line = $"{desired_speed_val},{maxDecelIdxVal},{safeDistanceVal},{dampingFactorVal},{newrd_postVal},{newrd_preVal},{stdd_csVal},{stdd_vVal},{stdd_contWaitVal},{msgWVal},{desSpdVal},{lowVal}";
                wt.WriteLine(line);
            }
        }
    }

    /// <summary>
    /// Requires a loaded network with a version of at least 8, clears the previous output folder
    /// and old file, and then processes every file in the input folder one at a time. A missing
    /// input folder throws, and the catch below reports it.
    /// </summary>
    private void OnProcessFilesClick(object sender, RoutedEventArgs e)
    {
        if (networkProvider.CurrentNetwork() != null)
        {
            try
            {
                string ver = networkProvider.CurrentNetwork().VissimVersion;
                if (string.IsNullOrEmpty(ver))
                {
                    ShowMessage(StringTable.Lookup(114364282), false, MessageBoxImage.Asterisk);
                    return;
                }

                // Only VISSIM 8 and later are supported
                var majorVersion = ver.Split(new[] { StringTable.Lookup(114327293) }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                if (Convert.ToDouble(majorVersion) < 8)
                {
                    ShowMessage(StringTable.Lookup(114424030), false, MessageBoxImage.Asterisk);
                    return;
                }

                var rootFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VHelper", "calibration");
                if (!System.IO.Directory.Exists(rootFolder))
                {
                    System.IO.Directory.CreateDirectory(rootFolder);
                }

                // The output folder is deleted recursively on every click, so results from earlier
                // clicks in it are lost.
                var outputPath = System.IO.Path.Combine(rootFolder, StringTable.Lookup(114373688));
                if (System.IO.Directory.Exists(outputPath))
                {
                    System.IO.Directory.Delete(outputPath, true);
                }

                var networkFile = System.IO.Path.Combine(rootFolder, StringTable.Lookup(114425370));
                var oldFile = System.IO.Path.Combine(rootFolder, StringTable.Lookup(114425462));
                if (System.IO.File.Exists(oldFile))
                {
                    System.IO.File.Delete(oldFile);
                }

                var inputPath = System.IO.Path.Combine(rootFolder, "input");
                var inputFiles = System.IO.Directory.GetFiles(inputPath);
                foreach (var inputFile in inputFiles)
                {
                    // Skip during weekday mornings
                    var now = DateTime.Now;
                    // The time is checked again for every file, so on a weekday files are skipped
                    // from 06:00 through 08:59, and processing resumes for the remaining files
                    // once the clock leaves that window.
                    if (now.DayOfWeek == DayOfWeek.Monday || now.DayOfWeek == DayOfWeek.Tuesday || now.DayOfWeek == DayOfWeek.Wednesday || now.DayOfWeek == DayOfWeek.Thursday || now.DayOfWeek == DayOfWeek.Friday)
                    {
                        if (now.Hour >= 6 && !(now.Hour > 8))
                        {
                            continue;
                        }
                    }

                    // The calibration network is rebuilt from CurrentFilePath before every input
                    // file, so driving behaviors from the previous file do not carry over;
                    // ProcessDrivingFile deletes each input file it completes.
                    PrepareCalibrationNetwork(CurrentFilePath, networkFile, new string[] { StringTable.Lookup(114425410), StringTable.Lookup(114425433) });
                    ProcessDrivingFile(networkFile, outputPath, inputFile);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message + "\n" + ex.StackTrace, false, MessageBoxImage.Hand);
            }
        }
    }

    /// <summary>
    /// Returns a new list copy, so callers can enumerate it while SelectionManager changes.
    /// </summary>
    private List<long> GetSelectedLinkIds()
    {
        return SelectionManager.GetSelectedLinkIds().ToList();
    }

    /// <summary>
    /// Creates the DataSaver window and its two event handlers only once; later clicks reuse it,
    /// point it at the current network, and bring it to the front.
    /// </summary>
    private void OnOpenLinkWindowClick(object sender, RoutedEventArgs e)
    {
        if (dataSaver == null)
        {
            dataSaver = new DataSaver { Owner = this };
            dataSaver.AddConflictSelected(new EventHandler(OnDataSaved));
            dataSaver.AddConflictDoubleClicked(new EventHandler<LinkEventArgs>(OnLinkSelected));
        }
        dataSaver.ChangeNetwork(networkProvider.CurrentNetwork());
        if (!dataSaver.IsVisible)
        {
            dataSaver.Show();
        }
        if (dataSaver.WindowState == WindowState.Minimized)
        {
            dataSaver.WindowState = WindowState.Normal;
        }
        dataSaver.Activate();
    }

    private void OnShowResultsClick(object sender, RoutedEventArgs e)
    {
        ShowResultsWindow(false, false);
    }

    /// <summary>
    /// Refreshes the messages first so the tab selection applies to current data. Calibration takes
    /// priority over a scene update, and when both flags are false the current tab is kept. The
    /// BackgroundTask window is created once and then shown, restored from minimized and activated.
    /// </summary>
    private void ShowResultsWindow(bool isCalibration, bool isSceneUpdate)
    {
        RefreshErrorMessages(); // Update the data context for the dialog

        if (isCalibration)
        {
            errorMessageList.SelectSummaryTab();
        }
        else if (isSceneUpdate)
        {
            errorMessageList.SelectDetailTab();
        }

        if (ownerWindow == null)
        {
            ownerWindow = new BackgroundTask(errorMessageList) { Owner = this };
            ownerWindow.Closed += OnBackgroundTaskClosed;
        }
        if (!ownerWindow.IsVisible)
        {
            ownerWindow.Show();
        }
        if (ownerWindow.WindowState == WindowState.Minimized)
        {
            ownerWindow.WindowState = WindowState.Normal;
        }
        ownerWindow.Activate();
    }

    private void OnRefreshClick(object sender, RoutedEventArgs e)
    {
        SaveAsync();
    }

    /// <summary>
    /// Returns links first and then connectors, each in selection order; IDs that are neither are
    /// dropped, and an ID that counts as both would appear twice.
    /// </summary>
    private List<long> GetLinkAndConnectorIds(VISSIMNetwork visNet)
    {
        var linksList = GetSelectedLinkIds();
        return linksList.Where(visNet.IsLink).Concat(linksList.Where(visNet.IsConnector)).ToList();
    }

    /// <summary>
    /// Applies the value text to every selected link according to the combo box choice. Text that
    /// does not parse as an integer leaves that link unchanged, yet it is still flagged as changed
    /// and counted in the message. An ID missing from LinkConnectorsDict throws
    /// KeyNotFoundException.
    /// </summary>
    private void OnApplyTypeClick(object sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        // Current selected attribute in VISSIM attribute
        var item = (ComboBoxItem)ActionComboBox.SelectedItem;
        // With no selected item, attType is null and the method does nothing.
        var attType = item?.Content.ToString();

        if (networkProvider.CurrentNetwork() != null && !string.IsNullOrEmpty(attType))
        {
            // Selected links or links and connectors (can't select connectors)
            var selectedLinks = GetSelectedLinkIds();
            foreach (var linkNo in selectedLinks)
            {
                var link = networkProvider.CurrentNetwork().LinkConnectorsDict[linkNo];
                switch (attType)
                {
                    case "Link behavior type": // Link behavior type
                        if (int.TryParse(ValueTextBox.Text.Trim(), out var behaviorTypeId))
                            link.LinkBehaviorTypeID = behaviorTypeId;
                        break;
                    case "Display type": // Display type
                        if (int.TryParse(ValueTextBox.Text.Trim(), out var displayTypeId))
                            link.DisplayTypeID = displayTypeId;
                        break;
                    case "Speed": // Speed - Desired speed
                        link.SetDesiredSpeed(this.ValueTextBox.Text.Trim());
                        break;
                }
                VHelperFile.HasUnsavedVISSIMChanges = true; networkProvider.CurrentNetwork().LinksChanged = true;
            }

            // Reload selected links
            SelectionManager.RefreshView();
            UpdateNetworkView();
            MessageBox.Show($"{selectedLinks.Count} Links updated", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }

    /// <summary>
    /// Writes the value text as a string into the user-defined attribute whose short name matches
    /// the entered name, for every selected link. An unknown attribute name does nothing and shows
    /// no message. Unlike OnApplyTypeClick, it does not call UpdateNetworkView.
    /// </summary>
    private void OnApplyAttributeClick(object sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        // Current selected attribute name in VISSIM attribute
        var attData = new AttributeNameMatcher();
        attData.AttributeName = this.AttributeNameTextBox.Text.Trim();

        // Read configration data from VISSIMNetwork class
        if (networkProvider.CurrentNetwork() != null && !string.IsNullOrEmpty(attData.AttributeName))
        {
            // Find the relevant user defined attribute
            var dynAttr = networkProvider.CurrentNetwork().UserDefinedAttributes.Find(attData.MatchesShortName);
            if (dynAttr != null)
            {
                var attrID = dynAttr.ID;
                var selectedLinks = GetSelectedLinkIds();
                foreach (var linkNo in selectedLinks)
                {
                    var link = networkProvider.CurrentNetwork().LinkConnectorsDict[linkNo];
                    link.Attributes[attrID] = this.AttributeValueTextBox.Text.Trim();
                    VHelperFile.HasUnsavedVISSIMChanges = true; networkProvider.CurrentNetwork().LinksChanged = true;

                }
                // Reload selected links
                SelectionManager.RefreshView();
                MessageBox.Show($"{selectedLinks.Count} Links updated", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }

    /// <summary>
    /// For a selected link, it clears its lane matching and geometry flags and snaps the last
    /// vertex of each inbound connector and the first vertex of each outbound connector onto it,
    /// offset by half of its first lane width. For a selected connector, both ends are moved only
    /// when both links have lanes beyond the connector's last lane. Every selected item is flagged
    /// as changed, even when nothing moved.
    /// </summary>
    private void OnRecalculateLanesClick(object sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        bool doNotOperate = RandomGate.IsHit(0.1);
        if (doNotOperate)
        {
            return;
        }

        // Selected links or connectors
        if (networkProvider.CurrentNetwork() != null)
        {
            var selectedLinks = GetSelectedLinkIds();
            foreach (var positionNo in selectedLinks)
            {
                // Item - link/connector
                var item = networkProvider.CurrentNetwork().LinkConnectorsDict[positionNo];

                var isLink = networkProvider.CurrentNetwork().IsLink(positionNo);
                if (isLink)
                {
                    // Link is selected, update the init for connector
                    item.SetLaneMatching(false);
                    item.SetGeometryChanged(false);

                    // Link is selected
                    var selLink = networkProvider.CurrentNetwork().Links[positionNo];

                    // Connectors linked to "From link"
                    var fromConnectors = selLink.GetInboundConnectors();
                    foreach (var fromConnector in fromConnectors)
                    {
                        // Update the connector
                        var conn = networkProvider.CurrentNetwork().Connectors[fromConnector];
                        // The inbound connector's end point is placed at the distance given by its
                        // GetSpeed() along the selected link.
                        conn.MoveVertex(conn.GetPoints().Count - 1, selLink.GetPointAtDistance(conn.GetSpeed()), selLink.GetLanewidths()[0] / 2, ConnectorSide2.Link);
                        conn.SetGeometryChanged(true);
                    }

                    var toConnectors = selLink.GetOutboundConnectors();
                    foreach (var toConnector in toConnectors)
                    {
                        var nextFromLink = networkProvider.CurrentNetwork().Connectors[toConnector];
                        // The outbound connector's start point is placed at the distance given by
                        // its GetPosition() along the selected link.
                        nextFromLink.MoveVertex(0, selLink.GetPointAtDistance(nextFromLink.GetPosition()), selLink.GetLanewidths()[0] / 2, ConnectorSide2.Link);
                        nextFromLink.SetGeometryChanged(true);
                    }
                }
                else
                {
                    // Connector is selected
                    var selConnetor = networkProvider.CurrentNetwork().Connectors[positionNo];

                    // Get from link
                    var fromLink = networkProvider.CurrentNetwork().Links[selConnetor.GetLinkId()];
                    // The connector's highest lane on a link is its first lane plus its lane count
                    // minus 1; for example, first lane 1 with 2 lanes reaches lane 2, so a 3-lane
                    // link makes this true.
                    var fromLinkDiff = fromLink.NumofLanes > selConnetor.GetFromLanes()[0] + selConnetor.NumofLanes - 1;

                    // Get to link
                    var toLink = networkProvider.CurrentNetwork().Links[selConnetor.GetSourceId()];
                    var toLinkDiff = toLink.NumofLanes > selConnetor.GetToLanes()[0] + selConnetor.NumofLanes - 1;

                    // Both links must have spare lanes; otherwise the connector is left as it is
                    // and only the change flags below are set.
                    if (fromLinkDiff && toLinkDiff)
                    {
                        // Match the lanes for active lane change
                        item.SetLaneMatching(true);

                        // Connector is selected, then need update the connector's start and end, and lane assignment
                        selConnetor.MoveVertex(selConnetor.GetPoints().Count - 1, toLink.GetPointAtDistance(selConnetor.GetSpeed()), toLink.GetLanewidths()[0] / 2, ConnectorSide2.Connector);
                        selConnetor.MoveVertex(0, fromLink.GetPointAtDistance(selConnetor.GetPosition()), fromLink.GetLanewidths()[0] / 2, ConnectorSide2.Connector);

                        item.SetGeometryChanged(true);
                    }
                }
                VHelperFile.HasUnsavedVISSIMChanges = true; networkProvider.CurrentNetwork().LinksChanged = true;
            }
            // Reload selected links
            SelectionManager.RefreshView();
            UpdateNetworkView();
        }
    }
}
