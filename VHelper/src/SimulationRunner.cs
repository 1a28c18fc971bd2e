/*
 * Drives batch runs of network files through the simulator's COM interface. RunAll turns each
 * batch item into a request via ToRunRequest, which reads the run count, seed and document value
 * from the file header. It then passes the request to RunOne. RunOne starts a COM instance, loads
 * the network and optional layout, and may clear earlier runs with RepeatUntilStable. It shifts
 * the random seed past any runs that remain, runs the simulation and always exits the instance.
 * Failures are collected into ErrorReport objects rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// <para type="Wichtig">Klasse mit Hilfsmethoden zur Ausführung von Simulationsaufträgen.</para>
/// </summary>
internal static class SimulationRunner
{
    /// <summary>
    /// <para type="Wichtig">Löscht in einer Simulation alle bisherigen Simulationsdurchläufe.</para>
    /// </summary>
    /// <param name="com">
    /// <para type="Wichtig">COM-Instanz.</para>
    /// </param>
    /// <param name="logger">
    /// <para type="Wichtig">Nachrichtenempfänger.</para>
    /// </param>
    internal static int RepeatUntilStable(VISSIMCOM.IVISSIMCOM com, Action<string> logger)
    {
        // Removes earlier runs one at a time, rereading NumPreviousResults after each removal. The
        // loop ends when none are left, after 100 removals, or as soon as a removal does not lower
        // the count. For example, 3→2→1→0 returns 0, while 3→3 stops at once and returns 3.
        int prevResults = com.NumPreviousResults, nIter = 0;

        while (prevResults > 0 && nIter < 100)
        {
            logger?.Invoke(prevResults == 1 ? RuntimeGuard.Lookup(1924198696) : string.Format(RuntimeGuard.Lookup(1924198869), prevResults));

            com.RemoveSimulationRun();

            int newPrevResults = com.NumPreviousResults;

            if (newPrevResults >= prevResults)
            {
                break;
            }

            prevResults = newPrevResults;
            nIter++;
        }

        // The returned value is the number of runs that could not be removed, and a nonzero
        // remainder is logged.
        if (prevResults > 0)
        {
            AppUtilities.Log.Info(string.Format(RuntimeGuard.Lookup(1924198753), prevResults));
        }

        return prevResults;
    }

    internal static List<ErrorReport> RunAll(RunSettings[] items, Func<string, VISSIMCOM.IVISSIMCOM> getCom, Action<string> logger)
    {
        List<ErrorReport> result = new List<ErrorReport>();

        for (int i = 0; i < items.Length; ++i)
        {
            RunSettings batchItem = items[i];

            // The local function captures taskDesc as a variable, so appending the file name below
            // changes the prefix of every later message, such as "2 von 5: net.inpx: …".
            string taskDesc = $"{i + 1} von {items.Length}";

            void conditionalLogger(string s) => logger?.Invoke($"{taskDesc}: {s}");

            try
            {
                taskDesc += $": {Path.GetFileName(batchItem.VISSIMFile)}";

                conditionalLogger(RuntimeGuard.Lookup(1924199041));

                result.Add(RunOne(ToRunRequest(batchItem), getCom, conditionalLogger));
            }
            catch (Exception ex)
            {
                ErrorReport subTaskResult = new ErrorReport(batchItem.VISSIMFile);
                subTaskResult.SetError(ex);
                result.Add(subTaskResult);
            }
        }

        return result;
    }

    /// <summary>
    /// <para type="Wichtig">Ermittelt die Simulationsaufgabe zu einer Netzdatei.</para>
    /// <para type="en">Determines the simulation task of a network file.</para>
    /// </summary>
    /// <param name="batches">
    /// <para type="Wichtig">Einstellungen mit der Netz- und der Layoutdatei.</para>
    /// </param>
    internal static TextStyleSpec ToRunRequest(RunSettings batches)
    {
        string netFileDocument = null;

        int? numRuns = null, randSeed = null;

        // A missing file leaves the header values null; RunOne then reports the missing file when
        // it runs.
        if (File.Exists(batches.VISSIMFile))
        {
            if (LinkEvalIterators.IsSnapshotFile(batches.VISSIMFile))
            {
                ReadDataOfVTaoSnapshotHeader(batches.VISSIMFile, out netFileDocument, out numRuns, out randSeed);
            }
            else
            {
                ReadDataOfNetFileDocument(batches.VISSIMFile, out netFileDocument, out numRuns, out randSeed);
            }
        }

        return new TextStyleSpec(batches.VISSIMFile, netFileDocument, numRuns, randSeed, batches.RemoveRunResults, batches.LayoutFile);
    }

    /// <summary>
    /// <para type="Wichtig">Liest die für einen Bulk-Simulation relevanten Daten aus der Netzdatei aus.</para>
    /// </summary>
    private static void ReadDataOfNetFileDocument(string netFile, out string netFileDocument, out int? numRuns, out int? randSeed)
    {
        netFileDocument = null;
        numRuns = null;
        randSeed = null;

        XmlReaderSettings settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            IgnoreComments = true,
            IgnoreWhitespace = true,
            IgnoreProcessingInstructions = true
        };

        try
        {
            using (XmlReader reader = XmlReader.Create(netFile, settings))
            {
                // The root must be an element named "inpx"; otherwise InvalidDataException is
                // thrown. That exception is not an XmlException, so the catch below does not
                // handle it.
                if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "inpx")
                {
                    throw new InvalidDataException("Invalid VISSIM network file");
                }

                netFileDocument = reader.GetAttribute("doc");

                // An empty root element has no children, so only the document attribute is
                // returned.
                if (reader.IsEmptyElement)
                {
                    return;
                }

                reader.Read();

                while (!reader.EOF && reader.Depth > 0)
                {
                    // Only direct children of the root are examined. Skip passes over a whole
                    // non-matching subtree, so nested elements with the same name are never read.
                    if (reader.NodeType != XmlNodeType.Element || reader.Depth != 1)
                    {
                        reader.Read();
                    }
                    else if (reader.LocalName != "macrosimulationscenario")
                    {
                        reader.Skip();
                    }
                    else
                    {
                        // Only the first matching scenario element is used. Its attribute values
                        // go through ConvertElementValue, so missing or invalid values stay null.
                        numRuns = ConvertElementValue(reader.GetAttribute("number_of_runs"));
                        randSeed = ConvertElementValue(reader.GetAttribute("seed_base"));

                        break;
                    }
                }
            }
        }
        catch (XmlException ex)
        {
            // Malformed XML after a non-blank document attribute has been read is tolerated, and
            // the values read so far are kept. Without that attribute, the parse error becomes
            // InvalidDataException.
            if (string.IsNullOrWhiteSpace(netFileDocument))
            {
                throw new InvalidDataException("Invalid VISSIM network file: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// <para type="Wichtig">Liest die für einen Bulk-Simulation relevanten Daten aus der VTao-Momentaufnahmendatei aus.</para>
    /// </summary>
    private static void ReadDataOfVTaoSnapshotHeader(string netFile, out string netFileDocument, out int? numRuns, out int? randSeed)
    {
        netFileDocument = null;
        numRuns = null;
        randSeed = null;

        // Line-based state machine over the trimmed, space-split text. A BASE_SEED line opens the
        // base section and takes its third word, if present. A "SNAPSHOT" line closes the base
        // section, and only the exact line "SNAPSHOT 1" opens the snapshot section. The next
        // SNAPSHOT line after that one ends the scan.
        bool seenBaseSeed = false, foundSeed = false;

        using (StreamReader reader = new StreamReader(netFile))
        {
            for (string line; (line = reader.ReadLine()) != null;)
            {
                line = line.Trim();

                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (line.StartsWith("BASE_SEED"))
                {
                    seenBaseSeed = true;

                    if (words.Length > 2)
                    {
                        netFileDocument = words[2];
                    }
                }
                else if (line.StartsWith("SNAPSHOT"))
                {
                    if (foundSeed)
                    {
                        return;
                    }

                    seenBaseSeed = false;
                    foundSeed = line == "SNAPSHOT 1";
                }
                else if ((seenBaseSeed || foundSeed) && words.Length > 1 && !line.StartsWith("TIME_RES"))
                {
                    if (words[0] == "NUMBER_RUNS")
                    {
                        int? parsed = ConvertElementValue(words[1]);

                        // An unparsable value leaves any earlier value in place instead of
                        // clearing it.
                        numRuns = parsed.HasValue ? parsed : numRuns;
                    }
                    else if (foundSeed && words[0] == "RANDOM_SEED_I")
                    {
                        randSeed = ConvertElementValue(words[1]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// <para type="Wichtig">Ermittelt zum String-Wert eines Zählers den Ganzzahlwert, falls er verwendet werden kann.</para>
    /// </summary>
    /// <param name="svalue">
    /// <para type="Wichtig">Text der Element- oder Attributwert-Quelle.</para>
    /// </param>
    private static int? ConvertElementValue(string svalue)
    {
        // Accepts any invariant-culture number from 1 to int.MaxValue and rounds it with
        // Convert.ToInt32, which rounds halves to even. For example, "3.7" gives 4 and "2.5" gives
        // 2. "0", "-5", "abc", null and NaN all give null.
        return !double.TryParse(svalue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) || !(value >= 1) || !(value <= int.MaxValue) ? default(int?) : Convert.ToInt32(value);
    }

    /// <summary>
    /// <para type="Wichtig">Bestimmt den Startwert des Zufallsgenerators unter Berücksichtigung bereits vorhandener Simulationsdurchläufe.</para>
    /// </summary>
    internal static int ComputeSeed(int initSeed, int incr, int numDrngs, int numRuns)
    {
        if (numDrngs <= 0)
        {
            return initSeed;
        }

        // The arithmetic is done in long so that the range check cannot overflow. Increments of
        // zero or below are treated as 1. With initSeed 42, incr 1, numDrngs 3 and numRuns 5, the
        // first seed is 45 and the last run uses 49, which passes the check.
        long multiplier = Math.Max(1, incr), result = initSeed + multiplier * numDrngs;

        if (result + multiplier * (Math.Max(1, numRuns) - 1) > int.MaxValue)
        {
            throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924199034), int.MaxValue, numDrngs) + RuntimeGuard.Lookup(1924199312));
        }

        return (int)result;
    }

    /// <summary>
    /// <para type="Wichtig">Ruft das Verarbeitungsergebnis einer geladenen Simulationsaufgabe ab.</para>
    /// <para type="en">Gets the processing result of a loaded simulation task.</para>
    /// </summary>
    /// <param name="net">
    /// <para type="Wichtig">Simulationsaufgabe.</para>
    /// </param>
    /// <param name="getCom">
    /// <para type="Wichtig">Liefert die COM-Instanz.</para>
    /// </param>
    /// <param name="logger">
    /// <para type="Wichtig">Nachrichtenempfänger.</para>
    /// </param>
    internal static ErrorReport RunOne(TextStyleSpec net, Func<string, VISSIMCOM.IVISSIMCOM> getCom, Action<string> logger)
    {
        ErrorReport result = new ErrorReport(net.GetPrimary());

        VISSIMCOM.IVISSIMCOM vissim = null;

        int numRuns, numPrevRuns;

        try
        {
            logger(RuntimeGuard.Lookup(1924199365));

            // Input is checked in this order before any COM instance exists: the network file, the
            // layout file if one is given, and then the application name. A failure here therefore
            // needs no cleanup.
            if (!File.Exists(net.GetPrimary()))
            {
                throw new FileNotFoundException("Missing VISSIM network file", net.GetPrimary());
            }

            if (!string.IsNullOrWhiteSpace(net.GetSuffix()) && !File.Exists(net.GetSuffix()))
            {
                throw new FileNotFoundException("Missing VISSIM layout file", net.GetSuffix());
            }

            if (string.IsNullOrWhiteSpace(net.GetSecondary()))
            {
                throw new InvalidOperationException("Missing VISSIM COM application name");
            }

            logger(RuntimeGuard.Lookup(1924640412));

            vissim = getCom(net.GetSecondary());

            if (vissim == null || !vissim.IsSuccess)
            {
                throw new InvalidOperationException("The attempt to start a VISSIM-COM instance of class " + net.GetSecondary() + " has failed.");
            }

            logger(RuntimeGuard.Lookup(1924199629));

            vissim.LoadNet(net.GetPrimary(), false);

            if (!string.IsNullOrWhiteSpace(net.GetSuffix()))
            {
                vissim.LoadLayout(net.GetSuffix());
            }

            result.SetMessage(vissim.EvalOutDir);

            vissim.UseMaxSimSpeed = true;

            // A null value from the request falls back to the value already stored in the loaded
            // network.
            numRuns = net.GetMinSize() ?? vissim.NumRuns;
            int randSeed = net.GetMaxSize() ?? vissim.RandSeed;

            vissim.NumRuns = numRuns;

            // When earlier runs are removed, both counts are the remainder that could not be
            // removed. The seed shift below therefore skips only runs that are still present.
            if (net.GetIsEmphasized())
            {
                result.SetErrorCount(numPrevRuns = RepeatUntilStable(vissim, logger));

                result.SetWarningCount(numPrevRuns);
            }
            else
            {
                // A failure to read the previous-run count is logged and marked fatal, but the
                // simulation still proceeds with a warning count of zero.
                try
                {
                    result.SetWarningCount(vissim.NumPreviousResults);
                }
                catch (Exception ex)
                {
                    AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924199466) + net.GetPrimary());

                    result.SetIsFatal(true);
                }
            }

            // With earlier runs present, the first seed is moved past them so that new runs use
            // seeds not used by those runs; otherwise the original seed is kept. ComputeSeed may
            // throw here, and the exception is recorded in the result.
            result.SetRetryCount(result.GetWarningCount() > 0 ? ComputeSeed(randSeed, vissim.RandSeedIncr, result.GetWarningCount(), numRuns) : randSeed);

            vissim.RandSeed = result.GetRetryCount();

            vissim.SetEvaluationAttValue("NOHEADER", "1");

            // Quick mode is switched on only for RunContinuous; if the run throws,
            // DeactivateQuickMode is not reached and exiting the instance ends it.
            vissim.ActivateQuickMode();

            logger($"Starting {numRuns} simulation {(numRuns == 1 ? "run" : "runs")}...");

            DiagnosticLog.Info($"Starting simulation of file {net.GetPrimary()}: {numRuns} runs, first random seed {result.GetRetryCount()}, {result.GetWarningCount()} previous runs removed.");

            vissim.RunContinuous();

            vissim.DeactivateQuickMode();

            DiagnosticLog.Info($"Completed simulation of file {net.GetPrimary()}");
        }
        catch (Exception ex)
        {
            result.SetError(ex);
        }
        finally
        {
            // The instance is exited whenever it started successfully, including after a failure.
            if (vissim != null && vissim.IsSuccess)
            {
                logger(RuntimeGuard.Lookup(1924641204));

                try
                {
                    vissim.Exit();
                }
                catch (Exception ex)
                {
                    // An exit error is combined with any earlier error into an AggregateException
                    // rather than replacing it.
                    result.SetError(result.GetError() == null ? ex : new AggregateException(result.GetError(), ex));
                }
            }
        }

        return result;
    }
}
