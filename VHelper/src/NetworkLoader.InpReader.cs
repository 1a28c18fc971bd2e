/*
 * Loads a network from a line-oriented text file in two passes over the same file. The first pass
 * reads link and connector coordinates to find the drawing extent and set the network frame. The
 * second pass builds every object, converting Y values through that frame, so the order of the
 * passes matters. Parsing tracks the current section, which header lines change, and one current
 * object per kind that later detail lines in the section fill in. The thread culture is switched
 * to invariant for all number parsing and restored on both success and failure. Helpers extract
 * quoted names, build display brushes and record data collection points without stopping the load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;
using VHelper;
using VHelper.Properties;

internal static partial class NetworkLoader
{
    /// <summary>
    /// Returns the filled network, or null after showing a message box when parsing fails and
    /// errorSink is null. When errorSink is given, a failure is thrown as an InvalidDataException
    /// instead. Any exception from a conversion or an index past the end of a token array aborts
    /// the whole load through the outer catch.
    /// </summary>
    private static VISSIMNetwork LoadNetwork2(string path, Action<string> errorSink)
    {
        VISSIMNetwork result;
        CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
        try
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info(StringTable.Lookup(114517499) + path);
            }

            // The section value is shared by both passes and changes only on header lines, which
            // the two passes detect in the same way.
            ObjectType section = default(ObjectType);
            VISSIMNetwork network = new VISSIMNetwork();
            // This runs before parsing because the second pass adds entries to the network's
            // collections.
            InitializeNetworkCollections(network);
            // Each of these is a current object. A header line in its section replaces it with a
            // new instance and registers that instance, and later detail lines mutate whichever
            // one was made last. These first instances are never added to the network, so a detail
            // line that comes before any header writes into an object that is then dropped.
            VISSIMVehicleType vehicleType = new VISSIMVehicleType();
            SignalSettings vehicleClass = new SignalSettings();
            LinkBehaviorType linkBehavior = new LinkBehaviorType();
            Link3 link = new Link3();
            RoadSegment connector = new RoadSegment();
            RoutingDecision routingDecision = new RoutingDecision();
            RouteChoice route = new RouteChoice();
            VehicleInput vehicleInput = new VehicleInput();
            ItemInfo composition = new ItemInfo();
            VISSIMSignalController controller = new VISSIMSignalController();
            VISSIMSignalGroup signalGroup = new VISSIMSignalGroup();
            Detector detector = new Detector();
            BusStop busStop = new BusStop();
            BusLine busLine = new BusLine();
            DataCollectionPoint collectionPoint = new DataCollectionPoint();
            LaneSpeedRecord speedDecision = new LaneSpeedRecord();
            Intersection node = new Intersection();
            SegmentRecord speedArea = new SegmentRecord();
            VHelper.TravelTimeMeasurement travelTime = new VHelper.TravelTimeMeasurement();
            VISSIMParkingLot parkingLot = new VISSIMParkingLot();
            // Elevations from a link's start-point line are kept here. fromZ is used for that
            // line's point, and toZ waits for the matching end-point line.
            double fromZ = 0d;
            double toZ = 0d;

            // First pass: it reads coordinates only, to find the bounding box. No objects are
            // created.
            using (StreamReader reader = new StreamReader(path))
            {
                // Starting at opposite infinities lets the first coordinate set both the minimum
                // and the maximum. If no coordinate lines are found, the infinite values are
                // passed on unchanged.
                double minX = double.PositiveInfinity;
                double minY = double.PositiveInfinity;
                double maxX = double.NegativeInfinity;
                double maxY = double.NegativeInfinity;
                while (reader.Peek() >= 0)
                {
                    // Trimming lets the StartsWith keyword tests match indented lines. Blank lines
                    // are skipped before any split.
                    string line = reader.ReadLine().Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // RemoveEmptyEntries collapses runs of the separator, so with separator s, the
                    // line aSSbSc yields the three tokens a, b and c and no token is ever empty.
                    string[] tokens = line.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
                    // Header detection here matches the second pass, so the section changes at the
                    // same lines. ParseLinkType works out the next section from the header line
                    // and the current section.
                    if (line.StartsWith(StringTable.Lookup(114517463)))
                    {
                        section = ObjectType.Options;
                    }
                    else if (line.StartsWith(StringTable.Lookup(114517287)))
                    {
                        section = ParseLinkType(section, line);
                    }

                    // Lines starting with this keyword are dropped after the section check. Such a
                    // line can still change the section but is never read as data.
                    if (line.StartsWith(StringTable.Lookup(114327293)))
                    {
                        continue;
                    }

                    // Only links and connectors add to the extent. Every other section is ignored
                    // in this pass.
                    switch (section)
                    {
                        case ObjectType.Links:
                            // Single-point lines hold x at tokens[1] and y at tokens[2].
                            if (tokens[0] == StringTable.Lookup(114517293) || tokens[0] == StringTable.Lookup(114517298))
                            {
                                double x = Convert.ToDouble(tokens[1]);
                                double y = Convert.ToDouble(tokens[2]);
                                minX = Math.Min(minX, x);
                                minY = Math.Min(minY, y);
                                maxX = Math.Max(maxX, x);
                                maxY = Math.Max(maxY, y);
                            }
                            else if (tokens[0] == StringTable.Lookup(114517305))
                            {
                                // Multi-point lines hold groups of four tokens from index 1, with
                                // x and y first in each group. For example, nine tokens give
                                // points at k = 1 and k = 5.
                                for (int k = 1; k < tokens.Length; k += 4)
                                {
                                    double x = Convert.ToDouble(tokens[k]);
                                    double y = Convert.ToDouble(tokens[k + 1]);
                                    minX = Math.Min(minX, x);
                                    minY = Math.Min(minY, y);
                                    maxX = Math.Max(maxX, x);
                                    maxY = Math.Max(maxY, y);
                                }
                            }
                            break;
                        case ObjectType.Connectors:
                            if (tokens[0] == StringTable.Lookup(114517305))
                            {
                                for (int k = 1; k < tokens.Length; k += 4)
                                {
                                    double x = Convert.ToDouble(tokens[k]);
                                    double y = Convert.ToDouble(tokens[k + 1]);
                                    minX = Math.Min(minX, x);
                                    minY = Math.Min(minY, y);
                                    maxX = Math.Max(maxX, x);
                                    maxY = Math.Max(maxY, y);
                                }
                            }
                            break;
                    }
                }

                // The frame must exist before the second pass, because point and polygon Y values
                // there go through network.Frame.ToScreenY.
                SetFrameFromExtent(network, minX, minY, maxX, maxY);
            }

            // Second pass: the file is reopened from the start and every section is turned into
            // network objects.
            using (StreamReader reader = new StreamReader(path))
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine().Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    string[] tokens = line.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
                    if (line.StartsWith(StringTable.Lookup(114517463)))
                    {
                        section = ObjectType.Options;
                        // The version is taken as the third token of the options header line.
                        network.VissimVersion = tokens[2];
                    }
                    else if (line.StartsWith(StringTable.Lookup(114517287)))
                    {
                        section = ParseLinkType(section, line);
                    }

                    if (line.StartsWith(StringTable.Lookup(114327293)))
                    {
                        continue;
                    }

                    string key;
                    switch (section)
                    {
                        // Simulation options. Each key line sets one field of VISSIMSimuSetting.
                        case ObjectType.Options:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114517262))
                            {
                                network.VISSIMSimuSetting.RandSeed = Convert.ToInt32(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114517276))
                            {
                                // The period is parsed as a float and then truncated toward zero
                                // by the cast, so 3600.9 becomes 3600.
                                network.VISSIMSimuSetting.SimPeriod = (int)Convert.ToSingle(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114517362))
                            {
                                // When tokens[1] matches this marker, the maximum-speed flag is
                                // set and the speed value moves one token right, to tokens[2].
                                if (tokens[1] == StringTable.Lookup(114473055))
                                {
                                    network.VISSIMSimuSetting.UseMaxSimSpeed = true;
                                    network.VISSIMSimuSetting.SimSpeed = Convert.ToSingle(tokens[2]);
                                }
                                else
                                {
                                    network.VISSIMSimuSetting.UseMaxSimSpeed = false;
                                    network.VISSIMSimuSetting.SimSpeed = Convert.ToSingle(tokens[1]);
                                }
                            }
                            else if (key == StringTable.Lookup(114517323))
                            {
                                network.VISSIMSimuSetting.SimRes = Convert.ToInt32(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114517339))
                            {
                                // The same marker means use all cores. Any other value is read as
                                // a core count, and the all-cores flag is not touched.
                                if (tokens[1] == StringTable.Lookup(114473055))
                                {
                                    network.VISSIMSimuSetting.UseAllCores = true;
                                }
                                else
                                {
                                    network.VISSIMSimuSetting.NumCores = Convert.ToInt32(tokens[1]);
                                }
                            }
                            else if (key == StringTable.Lookup(114517685))
                            {
                                // Unit lines nest their keys. tokens[1] picks distance or speed,
                                // and for distance tokens[2] picks short or long. The integer unit
                                // code follows the last key token.
                                if (tokens[1] == StringTable.Lookup(114517690))
                                {
                                    if (tokens[2] == StringTable.Lookup(114456116))
                                    {
                                        network.ShortDistanceUnit = Convert.ToInt32(tokens[3]);
                                    }
                                    else if (tokens[2] == StringTable.Lookup(114517643))
                                    {
                                        network.LongDistanceUnit = Convert.ToInt32(tokens[3]);
                                    }
                                }
                                else if (tokens[1] == StringTable.Lookup(114481564))
                                {
                                    network.SpeedUnit = Convert.ToInt32(tokens[2]);
                                }
                            }
                            break;

                        // Multi-run settings. A seed here overwrites one read in the options
                        // section if this section comes later, because both write the same
                        // RandSeed field.
                        case ObjectType.MultiRun:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114517262))
                            {
                                network.VISSIMSimuSetting.RandSeed = Convert.ToInt32(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114517651))
                            {
                                network.VISSIMSimuSetting.RandSeedIncr = Convert.ToInt32(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114517751))
                            {
                                network.VISSIMSimuSetting.NumRuns = Convert.ToInt32(tokens[1]);
                            }
                            break;

                        case ObjectType.VehicleTypes:
                            key = tokens[0];
                            // The vehicle type is added at its header, so the name and category
                            // lines that follow change an object that is already in the list.
                            if (key == StringTable.Lookup(114517701))
                            {
                                vehicleType = new VISSIMVehicleType();
                                vehicleType.ID = Convert.ToInt32(tokens[1]);
                                network.VehicleTypes.Add(vehicleType);
                            }
                            else if (key == StringTable.Lookup(114517714))
                            {
                                // If the line holds fewer than two quotes, the name is left unset
                                // and parsing carries on.
                                if (TryReadQuotedText(line, out string name))
                                {
                                    vehicleType.Name = name;
                                }
                            }
                            else if (key == StringTable.Lookup(114517543))
                            {
                                vehicleType.Category = tokens[1];
                            }
                            break;

                        case ObjectType.VehicleClasses:
                            key = tokens[0];
                            // Vehicle classes are stored by their ID, and the object is registered
                            // before its name and allowed-ID lines are read.
                            if (key == StringTable.Lookup(114517544))
                            {
                                vehicleClass = new SignalSettings();
                                vehicleClass.ID = Convert.ToInt32(tokens[1]);
                                network.VehicleClasses.Add(vehicleClass.ID, vehicleClass);
                            }
                            else if (key == StringTable.Lookup(114517714))
                            {
                                if (TryReadQuotedText(line, out string name))
                                {
                                    vehicleClass.Name = name;
                                }
                            }
                            else if (key == StringTable.Lookup(114517512))
                            {
                                // Every token after the key is read as an allowed ID, so a
                                // non-numeric token aborts the load.
                                for (int k = 1; k < tokens.Length; k++)
                                {
                                    vehicleClass.AllowedIds.Add(Convert.ToInt32(tokens[k]));
                                }
                            }
                            break;

                        case ObjectType.LinkTypes:
                            // One link type line creates both a display style and a behavior type
                            // with the same ID and name, and both are registered under that ID.
                            if (tokens[0] == StringTable.Lookup(114517604))
                            {
                                DisplayStyle displayStyle = new DisplayStyle();
                                linkBehavior = new LinkBehaviorType();
                                linkBehavior.ID = displayStyle.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    linkBehavior.Name = displayStyle.Name = name;
                                }

                                // The brush helper's issue title joins a table string with the
                                // type ID from tokens[1]. The outline pen reuses the fill brush so
                                // the two colors match, and its width comes from settings.
                                displayStyle.SetFillBrush(ReadDisplayBrush(network, tokens, StringTable.Lookup(114315633) + tokens[1], StringTable.Lookup(114517625)));
                                displayStyle.SetOutlinePen(new Pen(displayStyle.GetFillBrush(), Settings.Default.BaseDrawingLineWidth));
                                network.DisplayTypes.Add(displayStyle.ID, displayStyle);
                                network.LinkBehaviorTypes.Add(linkBehavior.ID, linkBehavior);
                            }
                            break;

                        case ObjectType.DisplayTypes:
                            if (tokens[0] == StringTable.Lookup(114517890))
                            {
                                DisplayStyle displayStyle = new DisplayStyle();
                                displayStyle.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    displayStyle.Name = name;
                                }

                                displayStyle.SetFillBrush(ReadDisplayBrush(network, tokens, StringTable.Lookup(114517904), StringTable.Lookup(114517993)));
                                // Display types get a one-unit outline. Freezing the WPF pen makes
                                // it read-only and lets it be shared across threads.
                                Pen outline = new Pen(displayStyle.GetFillBrush(), 1d);
                                outline.Freeze();
                                displayStyle.SetOutlinePen(outline);
                                network.DisplayTypes.Add(displayStyle.ID, displayStyle);
                            }
                            break;

                        case ObjectType.LinkBehaviorTypes:
                            key = tokens[0];
                            // A standalone behavior type is registered at its header. The
                            // following position line changes it through linkBehavior.
                            if (key == StringTable.Lookup(114517959))
                            {
                                linkBehavior = new LinkBehaviorType();
                                linkBehavior.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    linkBehavior.Name = name;
                                }
                                network.LinkBehaviorTypes.Add(linkBehavior.ID, linkBehavior);
                            }
                            else if (key == StringTable.Lookup(114517972))
                            {
                                // The position value is the third token of its line.
                                linkBehavior.SetPosition(Convert.ToInt32(tokens[2]));
                            }
                            break;

                        case ObjectType.Links:
                            key = tokens[0];
                            // A link header sets the link's ID, network, optional name and label.
                            // The label values are the last three tokens: a visibility flag, then
                            // x and y. For example, an ending of f 10.5 20.0 gives a label at
                            // (10.5, 20.0), shown unless f matches the keyword. The label Y is not
                            // passed through the frame.
                            if (key == StringTable.Lookup(114517798))
                            {
                                link = new Link3();
                                link.ID = Convert.ToInt32(tokens[1]);
                                link.SetNetwork(network);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    link.Name = name;
                                }
                                link.IsShowLabel = tokens[tokens.Length - 3] != StringTable.Lookup(114517773);
                                link.SetLabelX(Convert.ToDouble(tokens[tokens.Length - 2]));
                                link.SetLabelY(Convert.ToDouble(tokens[tokens.Length - 1]));
                                network.Links.AddEntry(link);
                            }
                            else if (key == StringTable.Lookup(114517803))
                            {
                                // One ID sets both the behavior type and the display type. Length
                                // and lane count sit at fixed positions, and the lane widths start
                                // at index 7, so two lanes read tokens[7] and tokens[8].
                                link.LinkBehaviorTypeID = link.DisplayTypeID = Convert.ToInt32(tokens[1]);
                                link.Length = Convert.ToDouble(tokens[3]);
                                link.NumofLanes = Convert.ToInt32(tokens[5]);
                                for (int lane = 0; lane < link.NumofLanes; lane++)
                                {
                                    link.GetLanewidths().Add(Convert.ToSingle(tokens[7 + lane]));
                                }

                                // The scan looks forward from index 6 for the segment keyword, and
                                // the value after it is the evaluation segment length. If the
                                // keyword is missing, the scan runs past the array and aborts the
                                // load.
                                int index = 5;
                                do
                                {
                                    index++;
                                }
                                while (tokens[index] != StringTable.Lookup(114481632));
                                link.EvalSegmentLength = Convert.ToDouble(tokens[index + 1]);
                            }
                            else if (key == StringTable.Lookup(114517959))
                            {
                                link.LinkBehaviorTypeID = Convert.ToInt32(tokens[1]);
                                link.DisplayTypeID = Convert.ToInt32(tokens[3]);
                                if (tokens.Length > 4 && tokens[4] == StringTable.Lookup(114481632))
                                {
                                    string[] tail = new string[tokens.Length - 4];
                                    Array.Copy(tokens, 4, tail, 0, tokens.Length - 4);
                                    FillRoadLink(link, tail);
                                }
                                // The trailing flag is true when the last token matches this
                                // keyword.
                                link.SetTrailingFlag(tokens[tokens.Length - 1] == StringTable.Lookup(114517778));
                            }
                            else if (key == StringTable.Lookup(114481632))
                            {
                                FillRoadLink(link, tokens);
                            }
                            else if (key == StringTable.Lookup(114517293))
                            {
                                // Elevations are present only when the line has more than five
                                // tokens. Otherwise both are reset to zero, so an end-point line
                                // after this one uses zero rather than an older value.
                                if (tokens.Length > 5)
                                {
                                    fromZ = Convert.ToDouble(tokens[4]);
                                    toZ = Convert.ToDouble(tokens[5]);
                                }
                                else
                                {
                                    fromZ = 0d;
                                    toZ = 0d;
                                }
                                // X is kept as read, while Y is converted into screen space
                                // through the frame set at the end of the first pass.
                                link.GetPoints3D().Add(new Coordinate(Convert.ToDouble(tokens[1]), network.Frame.ToScreenY(Convert.ToDouble(tokens[2])), fromZ));
                            }
                            else if (key == StringTable.Lookup(114517305))
                            {
                                // Each group of four tokens gives one point: x, y converted to
                                // screen space, and z from the third token.
                                for (int k = 1; k < tokens.Length; k += 4)
                                {
                                    link.GetPoints3D().Add(new Coordinate(Convert.ToDouble(tokens[k]), network.Frame.ToScreenY(Convert.ToDouble(tokens[k + 1])), Convert.ToDouble(tokens[k + 2])));
                                }
                            }
                            else if (key == StringTable.Lookup(114517298))
                            {
                                // The end point takes its elevation from the most recent
                                // start-point line, which may belong to an earlier link if this
                                // link had none.
                                link.GetPoints3D().Add(new Coordinate(Convert.ToDouble(tokens[1]), network.Frame.ToScreenY(Convert.ToDouble(tokens[2])), toZ));
                            }
                            else if (key == StringTable.Lookup(114481171))
                            {
                                // tokens[1] is passed as the first argument, tokens[2] is skipped,
                                // and every token from index 3 is read as a closed lane number.
                                List<int> closedLanes = new List<int>();
                                for (int k = 3; k < tokens.Length; k++)
                                {
                                    closedLanes.Add(Convert.ToInt32(tokens[k]));
                                }
                                link.LaneClosuresClass.AddLaneClosures(Convert.ToInt32(tokens[1]), closedLanes);
                            }
                            else if (key == StringTable.Lookup(114517808))
                            {
                                // The whole trimmed line is kept verbatim on the link.
                                link.SetRawLine(line);
                            }
                            break;

                        case ObjectType.Connectors:
                            key = tokens[0];
                            // A connector header has the same layout as a link header. The label
                            // values pass through float before being widened, so 0.1 is stored as
                            // about 0.100000001490116.
                            if (key == StringTable.Lookup(114517784))
                            {
                                connector = new RoadSegment();
                                connector.ID = Convert.ToInt32(tokens[1]);
                                connector.SetNetwork(network);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    connector.Name = name;
                                }
                                connector.IsShowLabel = tokens[tokens.Length - 3] != StringTable.Lookup(114517773);
                                connector.SetLabelX((double)Convert.ToSingle(tokens[tokens.Length - 2]));
                                connector.SetLabelY((double)Convert.ToSingle(tokens[tokens.Length - 1]));
                                network.Connectors.AddEntry(connector);
                            }
                            else if (key == StringTable.Lookup(114517293))
                            {
                                // From-side line: the link ID is tokens[2], and lane numbers run
                                // from index 4 up to the terminator keyword. Each width is copied
                                // from the referenced link's width list using the 1-based lane
                                // number minus one. That link must already have been read, or the
                                // lookup fails.
                                connector.SetLinkId(Convert.ToInt64(tokens[2]));
                                int index = 4;
                                do
                                {
                                    connector.GetFromLanes().Add(Convert.ToInt32(tokens[index]));
                                    connector.GetLanewidths().Add(network.Links[connector.GetLinkId()].GetLanewidths()[Convert.ToInt32(tokens[index]) - 1]);
                                    index++;
                                }
                                while (tokens[index] != StringTable.Lookup(114514087));
                                // The lane count is the number of tokens consumed, so lanes 1 and
                                // 2 with the terminator at index 6 give 6 - 4 = 2. The position is
                                // the token after the terminator.
                                connector.NumofLanes = index - 4;
                                connector.SetPosition((double)Convert.ToSingle(tokens[index + 1]));
                            }
                            else if (key == StringTable.Lookup(114517305))
                            {
                                for (int k = 1; k < tokens.Length; k += 4)
                                {
                                    connector.GetPoints3D().Add(new Coordinate(Convert.ToDouble(tokens[k]), network.Frame.ToScreenY(Convert.ToDouble(tokens[k + 1])), Convert.ToDouble(tokens[k + 2])));
                                }
                            }
                            else if (key == StringTable.Lookup(114517298))
                            {
                                // To-side line: lanes are read in the same way, with widths taken
                                // from the link stored through SetSourceId. The speed follows the
                                // terminator.
                                connector.SetSourceId(Convert.ToInt64(tokens[2]));
                                int index = 4;
                                do
                                {
                                    connector.GetToLanes().Add(Convert.ToInt32(tokens[index]));
                                    connector.GetToLaneWidths().Add(network.Links[connector.GetSourceId()].GetLanewidths()[Convert.ToInt32(tokens[index]) - 1]);
                                    index++;
                                }
                                while (tokens[index] != StringTable.Lookup(114514087));
                                connector.SetSpeed((double)Convert.ToSingle(tokens[index + 1]));
                                // While this loader runs, the current culture is invariant, so
                                // this case-insensitive comparison behaves like an invariant one.
                                // When the keyword matches, the behavior ID and display ID are at
                                // +3 and +5 from it.
                                if (string.Equals(tokens[index + 2], StringTable.Lookup(114517959), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    connector.LinkBehaviorTypeID = Convert.ToInt32(tokens[index + 3]);
                                    connector.DisplayTypeID = Convert.ToInt32(tokens[index + 5]);
                                }
                                // Option text is stored only when a token exists at index + 6.
                                if (index + 6 < tokens.Length)
                                {
                                    connector.SetOptionText(tokens[index + 6]);
                                }
                                // Thickness is read when the second-to-last token matches this
                                // keyword, whatever else comes before it on the line.
                                if (tokens[tokens.Length - 2] == StringTable.Lookup(114514094))
                                {
                                    connector.Thickness = Convert.ToDouble(tokens[tokens.Length - 1]);
                                }
                            }
                            else if (key == StringTable.Lookup(114517864))
                            {
                                // When tokens[3] matches the per-lane keyword, the lane-change
                                // distance moves one token right. Otherwise tokens[3] is the
                                // distance itself.
                                connector.EmergencyStopDistance = (double)Convert.ToSingle(tokens[1]);
                                if (string.Equals(tokens[3], StringTable.Lookup(114514110), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    connector.IsLaneChangeDistancePerLane = true;
                                    connector.LaneChangeDistance = Convert.ToSingle(tokens[4]);
                                }
                                else
                                {
                                    connector.IsLaneChangeDistancePerLane = false;
                                    connector.LaneChangeDistance = Convert.ToSingle(tokens[3]);
                                }
                            }
                            else if (key == StringTable.Lookup(114517828))
                            {
                                // Gradient is kept as raw text, and the cost values sit at every
                                // other token from index 3.
                                connector.Gradient = tokens[1];
                                connector.CostPerKm = Convert.ToSingle(tokens[3]);
                                connector.Surcharge1 = Convert.ToSingle(tokens[5]);
                                connector.Surcharge2 = Convert.ToSingle(tokens[7]);
                            }
                            else if (key == StringTable.Lookup(114517845))
                            {
                                // Evaluation is switched on when tokens[3] matches the keyword.
                                // Vehicles are hidden when there are more than three tokens and
                                // the second-to-last one matches the hide keyword.
                                connector.EvalSegmentLength = Convert.ToDouble(tokens[2]);
                                connector.IsEvaluated = tokens.Length > 3 && string.Equals(tokens[3], StringTable.Lookup(114514063), StringComparison.CurrentCultureIgnoreCase);
                                connector.ShowVehicle = !(tokens.Length > 3 && string.Equals(tokens[tokens.Length - 2], StringTable.Lookup(114517773), StringComparison.CurrentCultureIgnoreCase));
                            }
                            else if (key == StringTable.Lookup(114481171))
                            {
                                List<int> closedLanes = new List<int>();
                                for (int k = 3; k < tokens.Length; k++)
                                {
                                    closedLanes.Add(Convert.ToInt32(tokens[k]));
                                }
                                connector.LaneClosuresClass.AddLaneClosures(Convert.ToInt32(tokens[1]), closedLanes);
                            }
                            else if (key == StringTable.Lookup(114517808))
                            {
                                connector.SetRawLine(line);
                            }
                            break;

                        case ObjectType.RoutingDecisions:
                            key = tokens[0];
                            // A routing decision is registered at its header. Its routes are built
                            // later from the most recent decision.
                            if (key == StringTable.Lookup(114514078))
                            {
                                routingDecision = new RoutingDecision();
                                routingDecision.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    routingDecision.Name = name;
                                }
                                network.StaticRoutingDecisions.Add(routingDecision.ID, routingDecision);
                            }
                            else if (key == StringTable.Lookup(114517798))
                            {
                                // These start values are copied into each route when the route's
                                // own line is read.
                                routingDecision.StartLinkID = Convert.ToInt32(tokens[1]);
                                routingDecision.StartDistance = Convert.ToSingle(tokens[3]);
                            }
                            else if (key == StringTable.Lookup(114514167))
                            {
                                // From index 2, every other token is read as a float and truncated
                                // to an int. Each value is appended at most once, in first-seen
                                // order, to the decision's GetRouteIds list and to the
                                // network-wide start times. For example, 0.0 and 3600.0 add 0 and
                                // 3600.
                                for (int k = 2; k < tokens.Length; k += 2)
                                {
                                    int startTime = (int)Convert.ToSingle(tokens[k]);
                                    if (!routingDecision.GetRouteIds().Contains(startTime))
                                    {
                                        routingDecision.GetRouteIds().Add(startTime);
                                    }
                                    if (!network.StaticRoutingStartTimes.Contains(startTime))
                                    {
                                        network.StaticRoutingStartTimes.Add(startTime);
                                    }
                                }
                            }
                            else if (key == StringTable.Lookup(114517293))
                            {
                                // This form reads the same kind of list from index 1 and updates
                                // only the decision's own list.
                                for (int k = 1; k < tokens.Length; k += 2)
                                {
                                    int startTime = (int)Convert.ToSingle(tokens[k]);
                                    if (!routingDecision.GetRouteIds().Contains(startTime))
                                    {
                                        routingDecision.GetRouteIds().Add(startTime);
                                    }
                                }
                            }
                            else if (key == StringTable.Lookup(114514172))
                            {
                                for (int k = 1; k < tokens.Length; k++)
                                {
                                    // Class tokens are upper-cased with the current, invariant
                                    // culture, so they can be matched regardless of case.
                                    routingDecision.VehicleClass.Add(tokens[k].ToUpper());
                                }
                            }
                            else if (key == StringTable.Lookup(114514134))
                            {
                                // The routing type set here reaches only routes read after this
                                // line, since each route copies the type when it is created.
                                routingDecision.RoutingType = Views.ZoneType.Partial;
                            }
                            else if (key == StringTable.Lookup(114513955) || key == StringTable.Lookup(114513968) || key == StringTable.Lookup(114513946))
                            {
                            }
                            else if (key == StringTable.Lookup(114513925))
                            {
                                // A route copies the decision's type, start, class string and ID
                                // at the moment it is read, so later changes to the decision do
                                // not reach it. The end link and end distance come from tokens[4]
                                // and tokens[6].
                                route = new RouteChoice();
                                route.ID = Convert.ToInt32(tokens[1]);
                                route.RoutingType = routingDecision.RoutingType;
                                route.RouteDecisionID = routingDecision.ID;
                                route.StartLinkID = routingDecision.StartLinkID;
                                route.StartDistance = routingDecision.StartDistance;
                                route.EndLinkID = Convert.ToInt32(tokens[4]);
                                route.EndDistance = Convert.ToSingle(tokens[6]);
                                route.VehicleClass = routingDecision.VehicleClassString;
                                routingDecision.Routes.Add(route.ID, route);

                                AddRouteEndMarker(network, route);
                            }
                            else if (key == StringTable.Lookup(114513929))
                            {
                                // Each value at an odd index is paired with the start time at the
                                // same position in the decision's list. With times [0, 3600] and
                                // values 0.6 and 0.4, the fractions become {0: 0.6, 3600: 0.4}.
                                // More values than times index past the list and abort the load.
                                int timeIndex = 0;
                                for (int k = 1; k < tokens.Length; k += 2)
                                {
                                    route.Fractions.Add(routingDecision.GetRouteIds()[timeIndex], (double)Convert.ToSingle(tokens[k]));
                                    timeIndex++;
                                }
                            }
                            else if (key == StringTable.Lookup(114517305))
                            {
                                // Every token after the key is a link or connector ID on the
                                // route's path.
                                for (int k = 1; k < tokens.Length; k++)
                                {
                                    route.ComponentLinkConnector.Add(Convert.ToInt64(tokens[k]));
                                }
                            }
                            else
                            {
                                // Any other line in this section is treated as a continuation of
                                // the path, with every token as an ID. A non-numeric token aborts
                                // the load.
                                foreach (string token in tokens)
                                {
                                    route.ComponentLinkConnector.Add(Convert.ToInt64(token));
                                }
                            }
                            break;

                        case ObjectType.ReducedSpeedAreas:
                            key = tokens[0];
                            // A reduced speed area is registered at its header, and the lines
                            // after it fill it in.
                            if (key == StringTable.Lookup(114514016))
                            {
                                speedArea = new SegmentRecord();
                                speedArea.ID = Convert.ToInt64(tokens[1]);
                                network.RSAs.Add(speedArea.ID, speedArea);
                            }
                            else if (key == StringTable.Lookup(114517714))
                            {
                                // The name sits between the first two double-quote characters.
                                // With fewer than two quotes, the name is left unset.
                                int start = line.IndexOf('"');
                                int end = line.IndexOf('"', start + 1);
                                if (start >= 0 && end >= 0)
                                {
                                    speedArea.Name = line.Substring(start + 1, end - start - 1);
                                }
                            }
                            else if (key == StringTable.Lookup(114513991))
                            {
                                // The link, lane, position and length values sit at every other
                                // token from index 2.
                                speedArea.LinkID = Convert.ToInt64(tokens[2]);
                                speedArea.LaneID = Convert.ToInt32(tokens[4]);
                                speedArea.Position = Convert.ToDouble(tokens[6]);
                                speedArea.Length = Convert.ToDouble(tokens[8]);
                            }
                            else if (key == StringTable.Lookup(114517544))
                            {
                                // Each class line maps the class in tokens[1] to the value in
                                // tokens[3].
                                speedArea.GetVehicleClassCounts().Add(Convert.ToInt32(tokens[1]), Convert.ToInt32(tokens[3]));
                            }
                            else if (key == StringTable.Lookup(114514167))
                            {
                                // The time window starts at tokens[2] and ends at tokens[4].
                                speedArea.StartTime = Convert.ToDouble(tokens[2]);
                                speedArea.EndTime = Convert.ToDouble(tokens[4]);
                            }
                            break;

                        case ObjectType.TravelTimes:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114513992))
                            {
                                // When tokens[1] matches this keyword, no new measurement is
                                // created. The current travel time object stays the one made
                                // before it.
                                if (tokens[1] != StringTable.Lookup(114514342))
                                {
                                    travelTime = new VHelper.TravelTimeMeasurement();
                                    travelTime.ID = Convert.ToInt64(tokens[1]);
                                    if (TryReadQuotedText(line, out string name))
                                    {
                                        travelTime.Name = name;
                                    }
                                    network.TravelTimeMeasurements.Add(travelTime.ID, travelTime);
                                }
                            }
                            else if (key == StringTable.Lookup(114517293))
                            {
                                // One line holds both ends of the measurement. The start values
                                // are at 2 and 4, and the end values at 7 and 9.
                                travelTime.StartLinkID = Convert.ToInt64(tokens[2]);
                                travelTime.StartLinkPos = Convert.ToDouble(tokens[4]);
                                travelTime.EndLinkID = Convert.ToInt64(tokens[7]);
                                travelTime.EndLinkPos = Convert.ToDouble(tokens[9]);
                            }
                            break;

                        case ObjectType.DesiredSpeedDecisions:
                            key = tokens[0];
                            // A desired speed decision is registered at its header, and the lines
                            // after it fill it in.
                            if (key == StringTable.Lookup(114514363))
                            {
                                speedDecision = new LaneSpeedRecord();
                                speedDecision.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    speedDecision.Name = name;
                                }
                                network.DesiredSpeedDecisions.Add(speedDecision.ID, speedDecision);
                            }
                            else if (key == StringTable.Lookup(114513946))
                            {
                                // The two position forms differ by one token. This form reads from
                                // index 3 and the next one from index 2.
                                speedDecision.LinkID = Convert.ToInt64(tokens[3]);
                                speedDecision.LaneID = Convert.ToInt32(tokens[5]);
                                speedDecision.Distance = Convert.ToSingle(tokens[7]);
                            }
                            else if (key == StringTable.Lookup(114513991))
                            {
                                speedDecision.LinkID = Convert.ToInt64(tokens[2]);
                                speedDecision.LaneID = Convert.ToInt32(tokens[4]);
                                speedDecision.Distance = Convert.ToSingle(tokens[6]);
                            }
                            else if (key == StringTable.Lookup(114517544))
                            {
                                // Each class line maps the class in tokens[1] to the distribution
                                // number in tokens[3].
                                speedDecision.SpeedDistributionDict.Add(Convert.ToInt32(tokens[1]), Convert.ToInt32(tokens[3]));
                            }
                            else if (key == StringTable.Lookup(114514167))
                            {
                                speedDecision.StartTime = Convert.ToDouble(tokens[2]);
                                speedDecision.EndTime = Convert.ToDouble(tokens[4]);
                            }
                            break;

                        case ObjectType.VehicleInputs:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514334))
                            {
                                vehicleInput = new VehicleInput();
                                // The key set here is temporary. The input stays out of the
                                // network until its time line builds the final key.
                                vehicleInput.Key = Position2.Closed(Convert.ToInt64(tokens[1]));
                            }
                            else if (key == StringTable.Lookup(114517714))
                            {
                                if (TryReadQuotedText(line, out string name))
                                {
                                    vehicleInput.Name = name;
                                }
                            }
                            else if (key == StringTable.Lookup(114517798))
                            {
                                vehicleInput.LinkID = Convert.ToInt64(tokens[1]);
                                // When tokens[3] matches this keyword, volume and composition move
                                // one token right, to 4 and 6.
                                if (tokens[3] == StringTable.Lookup(114319519))
                                {
                                    vehicleInput.Volume = Convert.ToSingle(tokens[4]);
                                    vehicleInput.Composition = Convert.ToInt32(tokens[6]);
                                }
                                else
                                {
                                    vehicleInput.Volume = Convert.ToSingle(tokens[3]);
                                    vehicleInput.Composition = Convert.ToInt32(tokens[5]);
                                }
                            }
                            else if (key == StringTable.Lookup(114514167))
                            {
                                // Convert.ToInt32 on a float rounds to the nearest even integer
                                // rather than truncating, so 10.5 gives 10 and 11.5 gives 12.
                                vehicleInput.StartTime = Convert.ToInt32(Convert.ToSingle(tokens[2]));
                                vehicleInput.EndTime = Convert.ToInt32(Convert.ToSingle(tokens[4]));
                                // The network keys inputs by number and start time, so the input is
                                // added once its time line is read.
                                vehicleInput.Key = new Position2(vehicleInput.ID, vehicleInput.StartTime);
                                network.VehicleInputs.Add(vehicleInput.Key, vehicleInput);
                            }
                            break;

                        case ObjectType.VehicleCompositions:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514402))
                            {
                                // A composition is registered at its header, and its vehicle type
                                // lines add entries to it.
                                composition = new ItemInfo();
                                composition.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    composition.Name = name;
                                }
                                network.VehicleCompositions.Add(composition.ID, composition);
                            }
                            else if (key == StringTable.Lookup(114517701))
                            {
                                // Each vehicle type line adds one weight and one count under the
                                // type ID in tokens[1].
                                composition.GetWeights().Add(Convert.ToInt32(tokens[1]), Convert.ToSingle(tokens[3]));
                                composition.GetCounts().Add(Convert.ToInt32(tokens[1]), Convert.ToInt32(tokens[5]));
                            }
                            break;

                        case ObjectType.QueueCounters:
                            // A queue counter is complete in one line and does not become a
                            // current object.
                            if (tokens[0] == StringTable.Lookup(114514416))
                            {
                                LinkConnector queueCounter = new LinkConnector();
                                queueCounter.ID = Convert.ToInt64(tokens[1]);
                                queueCounter.LinkConnectorID = Convert.ToInt64(tokens[3]);
                                queueCounter.Distance = Convert.ToDouble(tokens[5]);
                                network.QueueCounters.Add(queueCounter.ID, queueCounter);
                            }
                            break;

                        case ObjectType.DataCollectionMeasurements:
                            if (tokens[0] == StringTable.Lookup(114514380))
                            {
                                // TryParse skips headers whose ID is not numeric without aborting.
                                // Every token from index 3 is then read as a collection point ID.
                                if (long.TryParse(tokens[1], out long measurementId))
                                {
                                    DcmEntry measurement = new DcmEntry();
                                    measurement.ID = measurementId;
                                    for (int k = 3; k < tokens.Length; k++)
                                    {
                                        measurement.DCPIDsList.Add(Convert.ToInt64(tokens[k]));
                                    }
                                    network.DCMsDictionary.Add(measurement.ID, measurement);
                                }
                            }
                            break;

                        case ObjectType.DataCollectionPoints:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514208))
                            {
                                collectionPoint = new DataCollectionPoint();
                                collectionPoint.ID = Convert.ToInt64(tokens[1]);
                                // When tokens[2] is the name keyword, the position comes on a
                                // later line and the point is added there. Otherwise the position
                                // is inline and the point is added at once.
                                if (string.Equals(tokens[2], StringTable.Lookup(114517714), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (TryReadQuotedText(line, out string name))
                                    {
                                        collectionPoint.Name = name;
                                    }
                                }
                                else
                                {
                                    collectionPoint.LinkID = Convert.ToInt64(tokens[4]);
                                    collectionPoint.LaneID = Convert.ToInt32(tokens[6]);
                                    collectionPoint.PositionDistance = Convert.ToDouble(tokens[8]);
                                    AddCollectionPoint(network, collectionPoint, errorSink);
                                }
                            }
                            else if (key == StringTable.Lookup(114513991))
                            {
                                collectionPoint.LinkID = Convert.ToInt64(tokens[2]);
                                collectionPoint.LaneID = Convert.ToInt32(tokens[4]);
                                collectionPoint.PositionDistance = Convert.ToDouble(tokens[6]);
                                // Points whose header carried a name are added here, once their
                                // position line is read.
                                AddCollectionPoint(network, collectionPoint, errorSink);
                            }
                            break;

                        case ObjectType.SignalControllers:
                            key = tokens[0];
                            // A controller is registered at its header, and its groups and heads
                            // are attached through the current objects.
                            if (key == StringTable.Lookup(114514200))
                            {
                                controller = new VISSIMSignalController();
                                controller.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    controller.Name = name;
                                }

                                // The scan for the type keyword starts at index 1. If the keyword
                                // is absent, it runs past the array and aborts the load.
                                int typeIndex = 1;
                                while (tokens[typeIndex] != StringTable.Lookup(114517803))
                                {
                                    typeIndex++;
                                }

                                // The type is set only for the three recognised forms. The second
                                // form needs one more token. Any other value leaves SignalType at
                                // its default.
                                if (typeIndex + 1 < tokens.Length)
                                {
                                    if (tokens[typeIndex + 1] == StringTable.Lookup(114514266))
                                    {
                                        controller.SignalType = VISSIMSignalControllerType.VAP;
                                    }
                                    else if (tokens[typeIndex + 1] == StringTable.Lookup(114514592) && typeIndex + 2 < tokens.Length)
                                    {
                                        if (tokens[typeIndex + 2] == StringTable.Lookup(114514611))
                                        {
                                            controller.SignalType = VISSIMSignalControllerType.FIXEDTIME;
                                        }
                                        else if (tokens[typeIndex + 2] == StringTable.Lookup(114514566))
                                        {
                                            controller.SignalType = VISSIMSignalControllerType.RBC;
                                        }
                                    }
                                }
                                network.SignalControllers.Add(controller.ID, controller);
                            }
                            else if (key == StringTable.Lookup(114514286))
                            {
                                // The file keyword is searched from character offset 8, and the
                                // quoted text after it becomes SupplyFile1. If the keyword is
                                // absent, IndexOf gets -1 as a start index and throws, which
                                // aborts the load.
                                int fileKeyIndex = line.IndexOf(StringTable.Lookup(114514570), 8);
                                int start = line.IndexOf(StringTable.Lookup(114320374), fileKeyIndex);
                                int end = line.IndexOf(StringTable.Lookup(114320374), start + 1);
                                if (start >= 0 && end >= 0)
                                {
                                    controller.SupplyFile1 = line.Substring(start + 1, end - start - 1);
                                }
                            }
                            else if (key == StringTable.Lookup(114514303))
                            {
                                // A signal group is attached to the most recent controller and
                                // becomes the target for the signal head lines after it.
                                signalGroup = new VISSIMSignalGroup();
                                signalGroup.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    signalGroup.Name = name;
                                }
                                controller.SignalGroups.Add(signalGroup.ID, signalGroup);
                            }
                            else if (key == StringTable.Lookup(114514252))
                            {
                                VISSIMSignalHead signalHead = new VISSIMSignalHead();
                                signalHead.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    signalHead.Name = name;
                                }

                                // The scan for the controller keyword starts checking at index 5.
                                // The group reference joins the controller number and the group
                                // token with the separator.
                                int index = 4;
                                do
                                {
                                    index++;
                                }
                                while (tokens[index] != StringTable.Lookup(114514200));
                                signalHead.SignalGroup = tokens[index + 1] + StringTable.Lookup(114327192) + tokens[index + 3];
                                // An alternative group is recorded when the token four places
                                // after the keyword matches the or keyword. It uses the same
                                // controller number with the token at +5.
                                if (tokens[index + 4] == StringTable.Lookup(114514591))
                                {
                                    signalHead.OrSignalGroup = tokens[index + 1] + StringTable.Lookup(114327192) + tokens[index + 5];
                                }

                                // The scan continues from where the last one stopped to find the
                                // link keyword. The link, lane and distance values sit at +1, +3
                                // and +5 from it.
                                do
                                {
                                    index++;
                                }
                                while (tokens[index] != StringTable.Lookup(114517798));
                                signalHead.LinkConnectorID = Convert.ToInt32(tokens[index + 1]);
                                signalHead.LaneID = Convert.ToInt32(tokens[index + 3]);
                                signalHead.Distance = Convert.ToDouble(tokens[index + 5]);
                                signalGroup.SignalHeads.Add(signalHead);
                            }
                            break;

                        case ObjectType.Distributions:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514662))
                            {
                                // A speed distribution reads share and speed pairs backwards from
                                // the end of the line, stopping at the first pair that does not
                                // parse. For example, ending with 50 0.0 60 1.0 stores 60 with
                                // share 1.0 and then 50 with share 0.0. Because reading runs
                                // backwards, a repeated speed keeps its last value on the line.
                                SpeedProfile speedProfile = new SpeedProfile(network);
                                speedProfile.ID = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    speedProfile.Name = name;
                                }

                                for (int k = tokens.Length - 1; k > 0; k -= 2)
                                {
                                    double share;
                                    double speed = 0d;
                                    if (!(double.TryParse(tokens[k], out share) && double.TryParse(tokens[k - 1], out speed)))
                                    {
                                        break;
                                    }
                                    if (!speedProfile.GetSamples().ContainsKey(speed))
                                    {
                                        speedProfile.GetSamples().Add(speed, share);
                                    }
                                }
                                network.SpeedDistributions.Add(speedProfile.ID, speedProfile);
                            }
                            else if (key == StringTable.Lookup(114514674))
                            {
                                TimeDistribution timeDistribution = new TimeDistribution();
                                timeDistribution.ID = Convert.ToInt32(tokens[1]);
                                // When tokens[2] and tokens[4] match the two keywords, the
                                // distribution is a mean and a deviation. Otherwise value and
                                // share pairs are read backwards, stopping above index 1.
                                if (tokens[2] == StringTable.Lookup(114514630) && tokens[4] == StringTable.Lookup(114514635))
                                {
                                    timeDistribution.Mean = Convert.ToDouble(tokens[3]);
                                    timeDistribution.StdDev = Convert.ToDouble(tokens[5]);
                                }
                                else
                                {
                                    for (int k = tokens.Length - 1; k > 1; k -= 2)
                                    {
                                        double share;
                                        double value = 0d;
                                        if (!(double.TryParse(tokens[k], out share) && double.TryParse(tokens[k - 1], out value)))
                                        {
                                            break;
                                        }
                                        if (!timeDistribution.GetValues().ContainsKey(value))
                                        {
                                            timeDistribution.GetValues().Add(value, share);
                                        }
                                    }
                                }
                                network.TimeDistributions.Add(timeDistribution.ID, timeDistribution);
                            }
                            break;

                        case ObjectType.Nodes:
                            key = tokens[0];
                            // A node is registered at its header, and the lines after it set its
                            // active flag and polygon.
                            if (key == StringTable.Lookup(114513968))
                            {
                                node = new Intersection();
                                node.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    node.Name = name;
                                }
                                network.Nodes.Add(node.ID, node);
                            }
                            else if (key == StringTable.Lookup(114514063))
                            {
                                // The node is active only when tokens[1] matches this keyword.
                                node.SetIsActive(tokens[1] == StringTable.Lookup(114514495));
                            }
                            else if (key == StringTable.Lookup(114514466))
                            {
                                // Polygon points are read as x and y pairs from index 2, with Y
                                // converted to screen space like the link points.
                                for (int k = 2; k < tokens.Length; k += 2)
                                {
                                    node.Points.Add(new Point(Convert.ToDouble(tokens[k]), network.Frame.ToScreenY(Convert.ToDouble(tokens[k + 1]))));
                                }
                            }
                            break;

                        case ObjectType.ParkingLots:
                            key = tokens[0];
                            // A parking lot is registered at its header, and the lines after it
                            // fill it in.
                            if (key == StringTable.Lookup(114514437))
                            {
                                parkingLot = new VISSIMParkingLot();
                                parkingLot.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    parkingLot.Name = name;
                                }
                                network.ParkingLots.Add(parkingLot.ID, parkingLot);
                            }
                            else if (key == StringTable.Lookup(114514451))
                            {
                                parkingLot.LotType = ParkingLotType.REALPARKINGSPACE;
                                parkingLot.LengthPerSpace = Convert.ToDouble(tokens[2]);
                            }
                            else if (key == StringTable.Lookup(114514542))
                            {
                                parkingLot.LotType = ParkingLotType.ABSTRACTPARKINGLOT;
                            }
                            else if (key == StringTable.Lookup(114514558))
                            {
                                parkingLot.ZoneID = Convert.ToInt32(tokens[1]);
                                parkingLot.RelativeFlow = Convert.ToDouble(tokens[3]);
                            }
                            else if (key == StringTable.Lookup(114513991))
                            {
                                parkingLot.LinkID = Convert.ToInt64(tokens[2]);
                                // When tokens[3] is the lane keyword, the lane is read and the
                                // position moves to tokens[6]. Otherwise the position is tokens[4]
                                // and the lane is left unset.
                                if (tokens[3] == StringTable.Lookup(114481171))
                                {
                                    parkingLot.LaneID = Convert.ToInt32(tokens[4]);
                                    parkingLot.Position = Convert.ToDouble(tokens[6]);
                                }
                                else
                                {
                                    parkingLot.Position = Convert.ToDouble(tokens[4]);
                                }
                            }
                            else if (key == StringTable.Lookup(114481632))
                            {
                                parkingLot.Length = Convert.ToDouble(tokens[1]);
                            }
                            else if (key == StringTable.Lookup(114514498))
                            {
                                parkingLot.Capacity = Convert.ToInt32(tokens[1]);
                            }
                            break;

                        case ObjectType.Detectors:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514515))
                            {
                                detector = new Detector();
                                // The ID is not taken from the file. It is the number of stored
                                // detectors plus one, so with three already stored the next
                                // detector gets ID 4, and the file's number goes to PortNumber.
                                detector.ID = network.Detectors.Count + 1;
                                detector.PortNumber = Convert.ToInt32(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    detector.Name = name;
                                }

                                // The controller number is the token after the controller keyword.
                                // If the keyword is absent, SCID keeps its default.
                                int controllerIndex = Array.IndexOf(tokens, StringTable.Lookup(114514200));
                                if (controllerIndex >= 0)
                                {
                                    detector.SCID = Convert.ToInt32(tokens[controllerIndex + 1]);
                                }

                                // The type is found by searching the whole line for each keyword
                                // in turn. The first match in this order wins, and no match leaves
                                // the default type.
                                if (line.Contains(StringTable.Lookup(114514852)))
                                {
                                    detector.DetectorType = DetectorType.PTCALLINGPOINT;
                                }
                                else if (line.Contains(StringTable.Lookup(114514877)))
                                {
                                    detector.DetectorType = DetectorType.STANDARD;
                                }
                                else if (line.Contains(StringTable.Lookup(114514830)))
                                {
                                    detector.DetectorType = DetectorType.PRESENCE;
                                }
                                else if (line.Contains(StringTable.Lookup(114514846)))
                                {
                                    detector.DetectorType = DetectorType.PULS;
                                }
                                network.Detectors.Add(detector.ID, detector);
                            }
                            else if (key == StringTable.Lookup(114513991))
                            {
                                // The position line of the most recent detector sets its link,
                                // lane, position and length.
                                detector.LinkID = Convert.ToInt64(tokens[2]);
                                detector.LaneID = Convert.ToInt32(tokens[4]);
                                detector.Position = Convert.ToDouble(tokens[6]);
                                detector.Length = Convert.ToDouble(tokens[8]);
                            }
                            break;

                        case ObjectType.PublicTransport:
                            key = tokens[0];
                            if (key == StringTable.Lookup(114514914))
                            {
                                // A stop key followed by the name keyword defines a new stop. Any
                                // other stop line adds that stop ID to the current bus line's
                                // active stops.
                                if (tokens[2] == StringTable.Lookup(114517714))
                                {
                                    busStop = new BusStop();
                                    busStop.ID = Convert.ToInt64(tokens[1]);
                                    if (TryReadQuotedText(line, out string name))
                                    {
                                        busStop.Name = name;
                                    }
                                    network.BusStopDictionary.Add(busStop.ID, busStop);
                                }
                                else
                                {
                                    busLine.ActiveStops.Add(Convert.ToInt64(tokens[1]));
                                }
                            }
                            else if (key == StringTable.Lookup(114517803))
                            {
                                // The stop's link, lane, position and length values sit at every
                                // other token from index 3.
                                busStop.LinkID = Convert.ToInt64(tokens[3]);
                                busStop.LaneID = Convert.ToInt32(tokens[5]);
                                busStop.Position = Convert.ToDouble(tokens[7]);
                                busStop.Length = Convert.ToDouble(tokens[9]);
                            }
                            else if (key == StringTable.Lookup(114514935))
                            {
                                // A bus line is registered at its header and becomes the target
                                // for the lines after it.
                                busLine = new BusLine();
                                busLine.ID = Convert.ToInt64(tokens[1]);
                                if (TryReadQuotedText(line, out string name))
                                {
                                    busLine.Name = name;
                                }
                                network.BusLineDictionary.Add(busLine.ID, busLine);
                            }
                            else if (key == StringTable.Lookup(114514940))
                            {
                                // The start link is the third token after the closing quote, so
                                // spaces inside a quoted name do not shift the index.
                                int start = line.IndexOf(StringTable.Lookup(114320374));
                                int end = line.IndexOf(StringTable.Lookup(114320374), start + 1);
                                string[] rest = line.Substring(end + 1).Trim().Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
                                if (rest.Length > 2)
                                {
                                    busLine.StartLinkID = Convert.ToInt64(rest[2]);
                                }
                            }
                            else if (key == StringTable.Lookup(114514895))
                            {
                                busLine.EndLinkID = Convert.ToInt64(tokens[2]);
                                busLine.EndDistance = Convert.ToDouble(tokens[4]);
                            }
                            else if (key == StringTable.Lookup(114514909))
                            {
                                busLine.StartLinkID = Convert.ToInt64(tokens[2]);
                            }
                            else if (key == StringTable.Lookup(114517508) || key == StringTable.Lookup(114514720))
                            {
                            }
                            else if (key == StringTable.Lookup(114517305))
                            {
                                for (int k = 1; k < tokens.Length; k++)
                                {
                                    busLine.ComponentLinkConnector.Add(Convert.ToInt64(tokens[k]));
                                }
                            }
                            else if (tokens.Length == 1 || tokens.Length > 1 && tokens[1] != StringTable.Lookup(114514750))
                            {
                                foreach (string token in tokens)
                                {
                                    busLine.ComponentLinkConnector.Add(Convert.ToInt64(token));
                                }
                            }
                            break;
                    }
                }
            }

            // On success the culture is restored here, before the network is returned.
            Thread.CurrentThread.CurrentCulture = previousCulture;
            result = network;
        }
        catch (Exception ex)
        {
            // The culture is restored before either exit. With a sink, the error is thrown with
            // the original exception kept as its inner one. Without a sink, a message box shows
            // the message and stack trace, and null is returned.
            Thread.CurrentThread.CurrentCulture = previousCulture;
            if (errorSink != null)
            {
                throw new InvalidDataException(StringTable.Lookup(114514689) + ex.Message, ex);
            }

            MessageBox.Show(ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Returns the text between the first two occurrences of the quote string, so for a line
    /// a&lt;q&gt;bc&lt;q&gt;d the text is bc. Any text after a second quote is ignored. With no
    /// quote, or only one, it returns false and sets text to null.
    /// </summary>
    private static bool TryReadQuotedText(string line, out string text)
    {
        string quote = StringTable.Lookup(114320374);
        int start = line.IndexOf(quote);
        int end = line.IndexOf(quote, start + 1);
        if (start >= 0 && end >= 0)
        {
            text = line.Substring(start + 1, end - start - 1);
            return true;
        }

        text = null;
        return false;
    }

    /// <summary>
    /// Scans from the first token for the color keyword, which must be present or the scan runs
    /// past the array. A following token that starts with a digit begins three byte values read as
    /// RGB, and any value above 255 throws and aborts the load. Otherwise the token is a color name
    /// for BrushConverter, with one name replaced by another before conversion.
    /// </summary>
    private static Brush ReadDisplayBrush(VISSIMNetwork network, string[] tokens, string issueTitle, string issueMessagePrefix)
    {
        int colorIndex = 0;
        while (tokens[colorIndex] != StringTable.Lookup(114517508))
        {
            colorIndex++;
        }

        // Tokens are never empty after the split, so checking the first character cannot fail.
        if (char.IsDigit(tokens[colorIndex + 1], 0))
        {
            return new SolidColorBrush(Color.FromRgb(Convert.ToByte(tokens[colorIndex + 1]), Convert.ToByte(tokens[colorIndex + 2]), Convert.ToByte(tokens[colorIndex + 3])));
        }

        BrushConverter converter = new BrushConverter();
        string colorName = tokens[colorIndex + 1];
        if (string.Equals(colorName, StringTable.Lookup(114517621), StringComparison.CurrentCultureIgnoreCase))
        {
            colorName = StringTable.Lookup(114491145);
        }

        // A name that cannot be converted does not abort the load. It records an issue on the
        // network and falls back to light gray.
        try
        {
            return (SolidColorBrush)converter.ConvertFromString(colorName);
        }
        catch
        {
            AppUtilities.AddIssueRecord(network, issueTitle, issueMessagePrefix + colorName + StringTable.Lookup(114517580), StringTable.Lookup(114517926), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
            return Brushes.LightGray;
        }
    }

    /// <summary>
    /// Adds the point to the network's collection. Any exception from Add is reported through
    /// ShowMessageOnUi with the point ID, message and stack trace, then loading goes on and the
    /// point is left out of the collection.
    /// </summary>
    private static void AddCollectionPoint(VISSIMNetwork network, DataCollectionPoint point, Action<string> errorSink)
    {
        try
        {
            network.DCPsDictionary.Add(point.ID, point);
        }
        catch (Exception ex)
        {
            ShowMessageOnUi(StringTable.Lookup(114514233) + point.ID.ToString() + StringTable.Lookup(114327192) + ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, errorSink);
        }
    }
}
