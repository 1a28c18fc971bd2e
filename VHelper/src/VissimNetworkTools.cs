/*
 * Measures a capacity value for each driving behaviour by running the simulator over COM on a
 * throwaway copy of a model, and moves those capacities to and from text files.
 * RunScenarioInTempFolder first prunes day-old run folders and then creates a fresh time-stamped
 * folder. It writes a filtered copy of the model into that folder with FilterInputFile and hands
 * the copy to RunCalibration. RunCalibration loads the copy, lets BuildCalibrationNetwork add one
 * test corridor per behaviour, runs the simulation and reads QPRT from each corridor's last link,
 * scaled by TryConvertToScaledInt. The temporary folder is deleted whether or not the run
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VHelper;
using VISSIMCOM;

internal static partial class VissimNetworkTools
{
    internal static string GetSpeedValidationMessage(string a)
    {
        string text = null;
        bool flag = string.IsNullOrEmpty(a);
        if (flag)
        {
            return string.Format("请先创建驾驶行为（VissimModelService）/ Please create driving behavior (VissimModelService) first");
        }
        else
        {
            text = a.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
            bool flag2 = Convert.ToDouble(text) < 8.0;
            if (flag2)
            {
                return string.Format("饱和流量应大于或等于800（VISSIM限制）/ Saturation flow should be greater than or equal to 800 (VISSIM restriction)");
            }
            else
            {
                return null;
            }
        }
    }
    /// <summary>
    /// a is the source model and d lists the behaviour IDs to report. b is passed on to
    /// VissimComFactory.CreateVissimCom. e supplies the speed, heavy-vehicle share and run count, i
    /// is passed to LinkEvalIterators.SaveNetwork, and j receives progress text. The result maps
    /// behaviour ID to scaled QPRT.
    /// </summary>
    internal static Dictionary<int, int> RunScenarioInTempFolder(string a, string b, int[] d, RenderSettings e, IAnalysisCommand i, Action<string> j)
    {
        string text3;
        string text2;
        string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Auto_Calibration");
        // Removes earlier "Calib_*" run folders last written more than one day ago before creating
        // a new one, so repeated runs do not pile up under local application data.
        DeleteFoldersOlderThan(text, DateTime.Now.AddDays(-1.0));
        // The millisecond timestamp keeps runs that start in quick succession in separate folders.
        // The invariant culture keeps the digits in the folder name the same on every system.
        text3 = Path.Combine(text, "Calib_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", System.Globalization.CultureInfo.InvariantCulture));
        Directory.CreateDirectory(text3);
        try
        {
            // The "Models" subfolder becomes the evaluation output folder. Any existing copy is
            // removed so the run starts from an empty folder.
            text2 = Path.Combine(text3, "Models");
            bool flag = Directory.Exists(text2);
            if (flag)
            {
                Directory.Delete(text2, true);
            }

            // Keeps the source file name but forces the .inpx extension inside the temp folder, so
            // "net.inpx" under any directory becomes "<temp>\net.inpx".
            string text4 = Path.ChangeExtension(
                Path.Combine(text3, Path.GetFileName(a)),
                ".inpx");
            // Deletes any .inp file with the same base name, so only the filtered .inpx copy sits
            // next to the output folder.
            string text5 = Path.ChangeExtension(text4, ".inp");
            bool flag2 = File.Exists(text5);
            if (flag2)
            {
                File.Delete(text5);
            }

            // An empty extra list means only the built-in block names are stripped from the copy.
            FilterInputFile(a, text4, Array.Empty<string>());
            return RunCalibration(text4, text2, b, d, e, i, j);
        }
        finally
        {
            // Runs after success or an exception. The results are already held in a dictionary, so
            // deleting the folder loses nothing the caller needs.
            DeleteDirectory(text3);
        }
    }
    /// <summary>
    /// Looks only at direct subfolders of a whose names match "Calib_*" and compares their last
    /// write time with b. A missing root folder does nothing.
    /// </summary>
    internal static void DeleteFoldersOlderThan(string a, DateTime b)
    {
        bool flag = !Directory.Exists(a);
        if (!flag)
        {
            foreach (string path in Directory.GetDirectories(a, "Calib_*"))
            {
                bool flag2 = Directory.GetLastWriteTime(path) < b;
                if (flag2)
                {
                    DeleteDirectory(path);
                }
            }
        }
    }
    /// <summary>
    /// Accepts a string, parsed as a float with the invariant culture, or any IConvertible other
    /// than DBNull. The value is divided by 3 and converted with Convert.ToInt32, which rounds half
    /// to even. For example, "4500" gives 1500 and 7.5 gives 2.5, which becomes 2. NaN, infinity
    /// and unparsable text return false with b left at 0. A third larger than the int range throws
    /// OverflowException instead of returning false.
    /// </summary>
    internal static bool TryConvertToScaledInt(object a, out int b)
    {
        b = 0;
        bool result;
        float num;
        string text = a as string;
        bool flag = text != null;
        if (flag)
        {
            bool flag2 = !float.TryParse(text.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out num);
            if (flag2)
            {
                result = false;
                return result;
            }
        }
        else
        {
            bool flag3 = a is IConvertible && !(a is DBNull);
            if (!flag3)
            {
                result = false;
                return result;
            }

            num = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
        }

        bool flag4 = float.IsNaN(num) || float.IsInfinity(num);
        if (flag4)
        {
            result = false;
        }
        else
        {
            b = Convert.ToInt32(num / 3f);
            result = true;
        }

        return result;
    }
    /// <summary>
    /// Reads "id,capacity" lines in the shape SaveCapacitiesToFile writes. Blank lines and lines
    /// whose first character is not a digit are skipped. Capacity is applied only to IDs present in
    /// b.DrivingBehaviorTypes, and unknown IDs are silently ignored. The returned set holds the IDs
    /// that were actually applied. A line with a single field throws IndexOutOfRangeException, and
    /// a non-numeric field throws FormatException.
    /// </summary>
    internal static HashSet<int> LoadCapacitiesFromFile(string a, VISSIMNetwork b)
    {
        string line;
        HashSet<int> hashSet = new HashSet<int>();
        using (StreamReader streamReader = new StreamReader(a))
        {
            while (streamReader.Peek() >= 0)
            {
                line = streamReader.ReadLine().Trim();

                if (!string.IsNullOrEmpty(line))
                {
                    if (char.IsDigit(line, 0))
                    {
                        string[] array = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        int num2 = Convert.ToInt32(array[0].Trim());
                        int num3 = Convert.ToInt32(array[1].Trim());
                        bool flag = b.DrivingBehaviorTypes.ContainsKey(num2);
                        if (flag)
                        {
                            b.DrivingBehaviorTypes[num2].Capacity = num3;
                            hashSet.Add(num2);
                        }
                    }
                }
            }
            return hashSet;
        }
    }
    /// <summary>
    /// Overwrites a in the system default encoding with one "ID,Capacity" line per behaviour.
    /// EXTERNAL1 car-following types are excluded here, as they are when the test corridors are
    /// built.
    /// </summary>
    internal static void SaveCapacitiesToFile(string a, VISSIMNetwork b)
    {
        using (TextWriter textWriter = new StreamWriter(a, false, System.Text.Encoding.Default))
        {
            foreach (KeyValuePair<int, VISSIMDrivingBehavior> keyValuePair in b.DrivingBehaviorTypes)
            {
                bool flag = !string.Equals(keyValuePair.Value.carFollowModType, "EXTERNAL1", StringComparison.CurrentCultureIgnoreCase);
                if (flag)
                {
                    textWriter.WriteLine(keyValuePair.Value.ID.ToString() + "," + keyValuePair.Value.Capacity.ToString());
                }
            }
        }
    }
    /// <summary>
    /// Copies text file a to b line by line and drops named blocks. Each line is compared after
    /// removing quotes and trimming, but the original line is what gets written. A line that
    /// exactly matches a block name (case-sensitive, including any extra names in d) starts
    /// skipping. The end marker is that name with "\Column" inserted after its first character, so
    /// "LINKS" expects "L\ColumnINKS". Skipping stops only on the line after the marker, because
    /// the check uses the previous line, so the marker line itself is also dropped. Both files are
    /// read and written as UTF-8 without a byte-order mark.
    /// </summary>
    internal static void FilterInputFile(string a, string b, string[] d)
    {
        string[] array = new string[]
        {
            "ID", "LINKS", "NAME", "LENGTH", "ALTITUDES", "BEHAVIORTYPE", "LEVEL", "SURCHARGE\\BEELINEEFFECT", "SURCHARGE\\BEELINEEFFECTEXIT", "OUTSIDETURN",
            "CALCSPEEDDISTR", "DYNSPEEDDISTR", "CALCACCELDISTR", "DYNACCELDISTR", "DETOURFACTOR", "DYNAMICDETOUR", "QUEUECOUNTER", "QUEUEMEASUREMENTENABLED", "AREACONTROLENABLED", "AREATYPE",
            "CLOSEDTOPEDESTRIAN", "CLOSEDTOPASSENGERCAR", "CLOSEDTOHGV", "CLOSEDTOBUS", "CLOSEDTOLIGHTRAIL", "CLOSEDTOTRAM", "EVALUATIONENABLED", "DISABLEDEADLOCK", "COSTFACTOR", "COSTCAPACITY",
            "DEADLOCKTHRESHOLDTIME", "NUMINROUTEDIAGNOSTICS", "NUMOUTROUTEDIAGNOSTICS", "MAXDELAYDATAPOINTS", "WEAVINGSEGMENT", "CALCGLOSECTDISTRIBUTION", "DYNGLOSECTDISTRIBUTION", "VEHALTATTRACTFACTOR", "VEHHALTATTRMODELPARAM", "VEHHALTATTRENHANCMENT",
            "CONFLICTRECOGNITIONENABLED", "ROUNDABOUT", "VEHINPUTLAYOUT", "WIDTH", "ISCANCELLED"
        };
        HashSet<string> hashSet = new HashSet<string>(array);
        for (int i = 0; i < d.Length; i++)
        {
            hashSet.Add(d[i]);
        }
        using (TextWriter textWriter = new StreamWriter(b, false, new System.Text.UTF8Encoding(false)))
        {
            using (StreamReader streamReader = new StreamReader(a, new System.Text.UTF8Encoding(false)))
            {
                string line = streamReader.ReadLine();
                string text = string.Empty;
                string text2 = string.Empty;
                bool skipping = false;
                bool attributeSection = false;

                while (line != null)
                {
                    string text3 = line.Replace("\"", string.Empty).Trim();

                    // Runs before the start check, so the line right after an end marker can
                    // itself open a new skipped block.
                    bool flag = string.Equals(text2, text, StringComparison.CurrentCultureIgnoreCase);
                    if (flag)
                    {
                        skipping = false;
                    }

                    bool flag4 = !skipping && hashSet.Contains(text3);
                    if (flag4)
                    {
                        skipping = true;
                        text = text3.Insert(1, string.Format("\\{0}", "Column"));
                    }

                    // After INPUT, OUTPUT or Constant, and until a GENERIC line, attribute lines
                    // are filtered: any line starting with "ATT" is kept only if it starts with
                    // ATTID or ATTVALUE. This StartsWith check is case-sensitive.
                    bool flag5 = string.Equals(text3, "INPUT", StringComparison.CurrentCultureIgnoreCase) || string.Equals(text3, "OUTPUT", StringComparison.CurrentCultureIgnoreCase) || string.Equals(text3, "Constant", StringComparison.CurrentCultureIgnoreCase) || string.Equals(text3, "OUTPUT", StringComparison.CurrentCultureIgnoreCase);
                    if (flag5)
                    {
                        attributeSection = true;
                    }
                    else
                    {
                        bool flag6 = string.Equals(text3, "GENERIC", StringComparison.CurrentCultureIgnoreCase);
                        if (flag6)
                        {
                            attributeSection = false;
                        }
                    }
                    bool flag7 = !skipping;
                    if (flag7)
                    {
                        bool flag8 = text3.StartsWith("ATT") && attributeSection;
                        if (flag8)
                        {
                            bool flag9 = text3.StartsWith("ATTID") || text3.StartsWith("ATTVALUE");
                            if (flag9)
                            {
                                textWriter.WriteLine(line);
                            }
                        }
                        else
                        {
                            textWriter.WriteLine(line);
                        }
                    }
                    text2 = text3;
                    line = streamReader.ReadLine();
                }
            }
        }
    }
    /// <summary>
    /// Adds one test corridor per non-EXTERNAL1 behaviour to the loaded network and returns a map
    /// from behaviour ID to the ID of that corridor's last link, which is later read for QPRT. e
    /// centres the speed distribution and i is the heavy-vehicle percentage. Behaviours missing
    /// from the map are later logged as having no link.
    /// </summary>
    private static Dictionary<int, long> BuildCalibrationNetwork(IVISSIMCOM a, VISSIMNetwork b, string d, int e, int i)
    {
        Dictionary<int, long> dictionary = new Dictionary<int, long>();
        foreach (KeyValuePair<int, VISSIMDrivingBehavior> keyValuePair in b.DrivingBehaviorTypes)
        {
            bool flag = !string.Equals(keyValuePair.Value.carFollowModType, "EXTERNAL1", StringComparison.CurrentCultureIgnoreCase);
            if (flag)
            {
                a.AddLinkBehaviorType(keyValuePair.Key);
                a.SetLinkBehavior_DrivBehavDefault(keyValuePair.Key);
            }
        }
        // num2 is passed in every link geometry array and num3 to every connector. Both switch to
        // 12.0 and 5242.0 when ShortDistanceUnit is 1.
        double num = 3.6576;
        double num2 = 3.6576;
        double num3 = 1598.0;
        bool flag2 = b.ShortDistanceUnit == 1;
        if (flag2)
        {
            num2 = 12.0;
            num3 = 5242.0;
        }
        // Speed distribution 1 runs from e-5 at share 0 to e+5 at share 1, so e = 50 gives the
        // points (45, 0) and (55, 1).
        a.AddSpeedDistributionDataPoints(1, new object[]
        {
            e - 5, 0, e + 5, 1
        });
        int num4 = 0;
        int num5 = 0;
        foreach (VISSIMVehicleType vissimvehicleType in b.VehicleTypes)
        {
            // Takes the first vehicle type in category VA as the car type and the first in
            // category HGV as the heavy type, falling back to 100 and 200 when none is found.
            bool flag3 = num4 == 0 && string.Equals(vissimvehicleType.Category, "VA", StringComparison.CurrentCultureIgnoreCase);
            if (flag3)
            {
                num4 = vissimvehicleType.ID;
            }
            bool flag4 = num5 == 0 && string.Equals(vissimvehicleType.Category, "HGV", StringComparison.CurrentCultureIgnoreCase);
            if (flag4)
            {
                num5 = vissimvehicleType.ID;
            }
        }
        bool flag5 = num4 == 0;
        if (flag5)
        {
            num4 = 100;
        }
        bool flag6 = num5 == 0;
        if (flag6)
        {
            num5 = 200;
        }
        // With no heavy-vehicle share, the heavy type becomes -1 before the composition is built.
        bool flag7 = i == 0;
        if (flag7)
        {
            num5 = -1;
        }
        a.AddVehicleComposition(1, num4, num5, 1);
        // Relative flows split 100 between cars and heavy vehicles, so i = 10 gives 90 and 10.
        a.ChangeVehicleCompositionRelativeFlow(1, 100 - i, i);
        object[] array2 = new object[]
        {
            num2, num2, num2
        };
        object[] array3 = new object[]
        {
            num2, num2, num2, num2
        };
        // Each corridor uses five object IDs from a block of ten. The first corridor uses links 1,
        // 2 and 3 and connectors 4 and 5, and the next starts at 11.
        long num6 = 1L;
        foreach (KeyValuePair<int, VISSIMDrivingBehavior> keyValuePair2 in b.DrivingBehaviorTypes)
        {
            bool flag8 = !string.Equals(keyValuePair2.Value.carFollowModType, "EXTERNAL1", StringComparison.CurrentCultureIgnoreCase);
            if (flag8)
            {
                long num7 = num6;
                // The name uses num7 × 20, and the later links add num / 2. For link 1 this gives
                // "link_20_20" and "link_21.8288_21.8288_2", with the doubles formatted in the
                // current culture.
                string name = string.Format("link_{0}_{1}", num7 * 20L, num7 * 20L);
                a.AddLink(num7, name, array3);
                a.ChangeLinkBehaviorType(num7, keyValuePair2.Key);
                // Vehicle input and static routing reuse the first link's ID. Traffic enters on
                // the first link and is routed to the third.
                a.AddVehicleInput(num7, num7);
                a.SetVehicleInputVolume(num7, 9000.0, 1);
                a.SetLinkAttValue(num7, "ShowVertexNumbers", false);
                long num8 = num7 + 1L;
                string name2 = string.Format("link_{0}_{1}_2", num7 * 20L + num / 2.0, num7 * 20L + num / 2.0);
                a.AddLink(num8, name2, array2);
                a.ChangeLinkBehaviorType(num8, keyValuePair2.Key);
                a.SetLinkAttValue(num8, "ShowVertexNumbers", false);
                long num9 = num8 + 1L;
                string name3 = string.Format("link_{0}_{1}_3", num7 * 20L + num / 2.0, num7 * 20L + num / 2.0);
                a.AddLink(num9, name3, array2);
                a.ChangeLinkBehaviorType(num9, keyValuePair2.Key);
                a.SetLinkAttValue(num9, "ShowVertexNumbers", 99999);
                // Records the third link as the measurement link for this behaviour.
                dictionary[keyValuePair2.Key] = num9;
                long num10 = num9 + 1L;
                // The first connector joins lane 2 of the first link to lane 1 of the second, and
                // the next one joins the second link to the third, with the same lengths and "GAP"
                // setting.
                a.AddConnector(num10, num7, 2, num3, num8, 1, 0.1, 3, "GAP");
                a.SetLinkAttValue(num10, "ShowVertexNumbers", false);
                long num11 = num10 + 1L;
                a.AddConnector(num11, num8, 1, num3, num9, 1, 0.1, 3, "GAP");
                a.SetLinkAttValue(num11, "ShowVertexNumbers", false);
                a.AddStaticRouting(num7, num7, 1.0);
                a.AddStaticRoute(num7, 1, num9, 150.0);
                num6 += 10L;
            }
        }
        a.Zoom(0.0, 0.0, 3700.0, 800.0);
        // Writes evaluation output to d and enables only travel times among the listed
        // evaluations.
        a.EvalOutDir = d;
        a.SetEvaluationAttValue("Travel Time", false);
        a.SetEvaluationAttValue("DELAYS", false);
        a.SetEvaluationAttValue("QUEUECOUNTERS", false);
        a.SetEvaluationAttValue("QUEUELENGTHS", false);
        a.SetEvaluationAttValue("AVGSEC", false);
        a.SetEvaluationAttValue("DENSITIES", false);
        a.SetEvaluationAttValue("TRAVELTIMES", true);
        a.SetEvaluationAttValue("VEHRECORDING", 300);
        a.SetEvaluationAttValue("INTERVAL", 1200);
        a.SetEvaluationAttValue("FROMTIME", 900);
        a.SetEvaluationAttValue("WRITETOFILE", false);
        return dictionary;
    }
    /// <summary>
    /// The order matters. The network must be loaded before the corridors are added, settings and
    /// quick mode are applied, and SaveNet writes the changed model back to the temporary file a
    /// before RunContinuous starts. Afterwards, QPRT is read from each requested behaviour's
    /// measurement link and divided by 3. Missing links and unparsable values are logged and left
    /// out, so the result can have fewer entries than e. A duplicate ID in e makes Dictionary.Add
    /// throw ArgumentException.
    /// </summary>
    private static Dictionary<int, int> RunCalibration(string a, string b, string d, int[] e, RenderSettings i, IAnalysisCommand j, Action<string> n)
    {
        VISSIMNetwork visSSIM = VHelperFileLoader.ParseNetworkFile(a, null, j);
        bool flag = visSSIM == null;
        if (flag)
        {
            throw new InvalidDataException("读取路网失败：路网对象为空");
        }
        n("正在启动VISSIM / Starting VISSIM...");
        // Throws before the try block when the COM object is null or reports failure, so Exit is
        // not reached for a failed start.
        IVISSIMCOM ivissimcom = VissimComFactory.CreateVissimCom(d);
        bool flag2 = ivissimcom == null;
        if (flag2)
        {
            throw new InvalidOperationException("Could not load VISSIM file '" + d + "'.");
        }
        bool flag3 = !ivissimcom.IsSuccess;
        if (flag3)
        {
            throw new InvalidOperationException("Could not load VISSIM file '" + d + "'.");
        }
        Dictionary<int, int> result;
        try
        {
            n("正在进行模型初始化 / Initializing model...");
            ivissimcom.LoadNet(a, false);
            Dictionary<int, long> dictionary = BuildCalibrationNetwork(ivissimcom, visSSIM, b, i.Interval(), i.Padding());
            ivissimcom.UseMaxSimSpeed = true;
            int num = i.Scale();
            // The run count comes from Scale(). The seed starts at 1 with an increment of 10, so
            // repeated calibrations of the same input use the same seeds.
            ivissimcom.NumRuns = num;
            ivissimcom.RandSeed = 1;
            ivissimcom.RandSeedIncr = 10;
            ivissimcom.SimPeriod = 1200;
            ivissimcom.ActivateQuickMode();
            DiagnosticLog.Info(string.Format("Quick mode on file: {0}", a));
            DiagnosticLog.Info(string.Format("VISSIM quick simulator, start build-in calibrator. Environment Info: Number of runs: {0}, Random seed: {1}, Random Seed Increment: {2}", ivissimcom.NumRuns, ivissimcom.RandSeed, ivissimcom.RandSeedIncr));
            ivissimcom.SaveNet();
            n(string.Format("开始运行，共{0}次{1} / {0} runs starting...", num, (num == 1) ? "直接运行" : "多次正循环搜索"));
            ivissimcom.RunContinuous();
            DiagnosticLog.Info(string.Format("Finished calibrating file: {0}", a));
            ivissimcom.DeactivateQuickMode();
            n("正在提取结果 / Extracting results...");
            Dictionary<int, int> dictionary2 = new Dictionary<int, int>();
            foreach (int num2 in e)
            {
                long num3;
                bool flag4 = !dictionary.TryGetValue(num2, out num3);
                if (flag4)
                {
                    DiagnosticLog.Info(string.Format("Vissim: No travel-time link found for driving behaviour ID {0}", num2));
                }
                else
                {
                    int num4;
                    bool flag5 = TryConvertToScaledInt(ivissimcom.GetLinkAttValue(num3, "QPRT"), out num4);
                    if (flag5)
                    {
                        dictionary2.Add(num2, num4);
                    }
                    else
                    {
                        DiagnosticLog.Info(string.Format("Vissim: Invalid QPRT for driving behaviour ID {0}: LINK={1}", num2, num3));
                    }
                }
            }
            result = dictionary2;
        }
        finally
        {
            n("正在关闭VISSIM连接 / Closing VISSIM connection...");
            // Errors from Exit are logged and swallowed, so an exception raised during the run
            // still reaches the caller.
            try
            {
                ivissimcom.Exit();
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Error(ex, "关闭VISSIM连接出错");
            }
        }
        return result;
    }
}
