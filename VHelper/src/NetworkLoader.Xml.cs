/*
 * The XML network reader (.inpx). LoadNetworkFile reads the file into a new network: its version,
 * display units, simulation and evaluation settings, the base data (vehicle types and classes,
 * driving behaviours with their parameters, link behaviour types, display types, desired speed
 * and time distributions, vehicle compositions), the links and connectors with their lanes and
 * points, and the objects placed on them (vehicle inputs, static, partial and parking routing
 * decisions with their routes, signal controllers, groups and heads, detectors, stop signs,
 * priority rules with their conflict markers, parking lots, data collection points and
 * measurements, travel time measurements, queue counters, nodes, conflict areas, reduced speed
 * areas and desired speed decisions). Points are flipped in y as the
 * text reader does, through a frame built from the extent of all link points. Time interval keys
 * in the file end with the start time in milliseconds. The caller then joins links and connectors
 * and builds the geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using VHelper;
using VHelper.Properties;

internal static partial class NetworkLoader
{
    internal static VISSIMNetwork LoadNetworkFile(string filePath, LoadMode mode, Action<string> progress)
    {
        VISSIMNetwork result;
        try
        {
            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info("Reading network file " + filePath);
            }

            XmlDocument document = new XmlDocument();
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
            {
                document.Load(reader);
            }

            XmlElement root = document.DocumentElement;
            if (root == null || root.LocalName != "network")
            {
                throw new InvalidDataException("The file holds no network element: " + filePath);
            }

            VISSIMNetwork network = new VISSIMNetwork();
            InitializeNetworkCollections(network);
            network.IsNewXMLFormat = true;
            network.SourceFolder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            network.VissimVersion = root.GetAttribute("version");
            network.NetworkVersion = XmlValueParser.GetAttributeOrDefault(root, "vissimCompatVers", 0);
            XmlElement networkParameters = root["netPara"];
            if (networkParameters != null)
            {
                network.ShortDistanceUnit = ReadUnit(networkParameters, "unitLenShort");
                network.LongDistanceUnit = ReadUnit(networkParameters, "unitLenLong");
                network.SpeedUnit = ReadUnit(networkParameters, "unitSpeed");
            }

            int step = 0;
            CountAndLog(ref step, "Reading settings", null, progress);
            XmlElement simulationNode = root["simulation"];
            if (simulationNode != null)
            {
                network.VISSIMSimuSetting = ReadSimulationSetting(simulationNode);
            }
            // The evaluation settings are read from the element the network writer updates
            // (NetworkXmlWriter.SyncEvalSettings), so an edited value is read back.
            XmlElement evaluationNode = document.SelectSingleNode("//EvaluationConfiguration") as XmlElement;
            if (evaluationNode != null)
            {
                ReadQueueSettings(evaluationNode, network.VISSIMEval);
            }

            CountAndLog(ref step, "Reading base data", null, progress);
            ReadBaseData(root, network);

            CountAndLog(ref step, "Reading links and connectors", null, progress);
            ReadLinks(root, network);

            CountAndLog(ref step, "Reading vehicle inputs", null, progress);
            ReadVehicleInputs(root, network);

            CountAndLog(ref step, "Reading static, partial and parking routing decisions", null, progress);
            ReadRoutingDecisions(root, network, "vehicleRoutingDecisionsStatic", "vehicleRoutingDecisionStatic", "vehRoutSta", "vehicleRouteStatic", Views.ZoneType.Static, network.StaticRoutingDecisions, network.StaticRoutingStartTimes);
            ReadRoutingDecisions(root, network, "vehicleRoutingDecisionsPartial", "vehicleRoutingDecisionPartial", "vehRoutPart", "vehicleRoutePartial", Views.ZoneType.Partial, network.PartialRoutingDecisions, network.PartialRoutingStartTimes);
            ReadRoutingDecisions(root, network, "vehicleRoutingDecisionsParking", "vehicleRoutingDecisionParking", "vehRoutParking", "vehicleRouteParking", Views.ZoneType.Parking, network.ParkingRoutingDecisions, network.ParkingRoutingStartTimes);

            CountAndLog(ref step, "Reading signal controllers", null, progress);
            ReadSignalControl(root, network);

            CountAndLog(ref step, "Reading detectors, stop signs, priority rules and parking lots", null, progress);
            ReadLaneObjects(root, network);

            CountAndLog(ref step, "Reading measurements", null, progress);
            ReadMeasurements(root, network);

            CountAndLog(ref step, "Reading nodes and conflict areas", null, progress);
            ReadNodesAndConflictAreas(root, network);

            CountAndLog(ref step, "Reading speed areas and decisions", null, progress);
            ReadSpeedObjects(root, network);

            result = network;
        }
        catch (Exception ex)
        {
            // As in the text reader: a caller that follows the progress, or the Trafficframe
            // caller, gets the error; otherwise it is shown and no network is returned.
            if (progress != null || mode == LoadMode.Trafficframe)
            {
                throw new InvalidDataException("The network file could not be read: " + ex.Message, ex);
            }

            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            result = null;
        }

        return result;
    }

    /// <summary>
    /// A new network holds no collections of its own; each reader starts it with empty ones.
    /// </summary>
    private static void InitializeNetworkCollections(VISSIMNetwork network)
    {
        network.VISSIMEval = new VISSIMEval();
        network.VISSIMSimuSetting = new VISSIMSimulationSetting();
        network.BackgroundImages = new Dictionary<int, BackgroundImage>();
        network.LinkBehaviorTypes = new Dictionary<int, VehicleTypeMix>();
        network.DrivingBehaviorTypes = new Dictionary<int, VISSIMDrivingBehavior>();
        network.Nodes = new Dictionary<long, Intersection>();
        network.Sections = new Dictionary<long, MapElement>();
        network.DCMsAlongPath = new List<PathDCM>();
        network.DCMsDictionary = new Dictionary<long, DataCollectionMeasurement>();
        network.DCPsDictionary = new Dictionary<long, VISSIMDataCollectionPoint>();
        network.DesiredSpeedDecisions = new Dictionary<long, LaneSpeedRecord>();
        network.StopSigns = new Dictionary<long, VISSIMStopSign>();
        network.VehicleAttributeDecisions = new Dictionary<long, VISSIMVehicleAttributeDecision>();
        network.PriorityRules = new Dictionary<long, VISSIMPriorityRule>();
        network.UngroupedSignalHeads = new List<VISSIMSignalHead>();
        network.RSAs = new Dictionary<long, LaneSegment>();
        network.DisplayTypes = new Dictionary<int, DisplayStyle>();
        network.ErrorMessages = new VISSIMDiagnosticIssues();
        network.FreewaySegments = new List<FreewaySegment>();
        network.TravelTimeMeasurements = new Dictionary<long, TravelTimeMeasurement>();
        network.VehicleClasses = new Dictionary<int, SignalSettings>();
        network.VehicleCompositions = new Dictionary<int, ItemInfo>();
        network.VehicleInputs = new Dictionary<Position2, VehicleInput>();
        network.VehicleInputTimeIntervals = new List<int>();
        network.VehicleTypes = new List<VISSIMVehicleType>();
        network.ParkingLots = new Dictionary<long, VISSIMParkingLot>();
        network.Zones = new List<VISSIMZone>();
        network.Detectors = new Dictionary<long, Detector>();
        network.Matrices = new List<VISSIMMatrix>();
        network.BusStopDictionary = new Dictionary<long, LaneRecord>();
        network.BusLineDictionary = new Dictionary<long, VehicleRoute>();
        network.Levels = new Dictionary<string, NetworkLevel>();
        network.QueueCounters = new Dictionary<long, LinkConnector>();
        network.StaticRoutingDecisions = new Dictionary<long, VehicleInput2>();
        network.PartialRoutingDecisions = new Dictionary<long, VehicleInput2>();
    }

    private static IEnumerable<XmlElement> ChildElements(XmlElement parent, string containerName, string elementName)
    {
        XmlElement container = parent?[containerName];
        if (container == null)
        {
            return Enumerable.Empty<XmlElement>();
        }
        return container.ChildNodes.OfType<XmlElement>().Where(element => element.LocalName == elementName);
    }

    /// <summary>
    /// The keys of a list of object references, such as the vehicle types of a class.
    /// </summary>
    private static List<long> ReadReferenceKeys(XmlElement parent, string containerName)
    {
        List<long> keys = new List<long>();
        foreach (XmlElement reference in ChildElements(parent, containerName, "intObjectRef"))
        {
            if (XmlValueParser.TryParseValue(reference.GetAttribute("key"), out long key))
            {
                keys.Add(key);
            }
        }
        return keys;
    }

    /// <summary>
    /// A lane is written as "link lane", e.g. "12 2", and a signal group as "controller group";
    /// a missing reference gives 0 and 1.
    /// </summary>
    private static void ReadLaneReference(XmlElement element, string attributeName, out long linkId, out int laneId)
    {
        string[] parts = element.GetAttribute(attributeName).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        linkId = parts.Length > 0 ? XmlValueParser.ParseOrThrow<long>(parts[0]) : 0L;
        laneId = parts.Length > 1 ? XmlValueParser.ParseOrThrow<int>(parts[1]) : 1;
    }

    /// <summary>
    /// Places an object on the lane and at the position its element names.
    /// </summary>
    private static void ReadLanePosition(XmlElement element, ILaneReference item)
    {
        ReadLaneReference(element, "lane", out long linkId, out int laneId);
        item.LinkID = linkId;
        item.LaneID = laneId;
        item.Position = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
    }

    /// <summary>
    /// The data points of a distribution, each value x with its share fx; the first point of a
    /// value is kept.
    /// </summary>
    private static void ReadDataPoints(XmlElement element, string containerName, string elementName, Dictionary<double, double> points)
    {
        foreach (XmlElement point in ChildElements(element, containerName, elementName))
        {
            double value = XmlValueParser.GetAttributeOrDefault(point, "x", 0d);
            if (!points.ContainsKey(value))
            {
                points.Add(value, XmlValueParser.GetAttributeOrDefault(point, "fx", 0d));
            }
        }
    }

    /// <summary>
    /// The start time in seconds of a time interval key, whose last token is the start in
    /// milliseconds, e.g. "1 900000" gives 900.
    /// </summary>
    private static int ReadIntervalStart(string key)
    {
        string text = (key ?? string.Empty).Trim();
        return (int)(XmlValueParser.ParseOrThrow<double>(text.Substring(text.LastIndexOf(' ') + 1)) / 1000d);
    }

    /// <summary>
    /// Display units are written as METRIC or IMPERIAL; the model keeps 0 for metric and 1 for
    /// imperial, as the text reader does.
    /// </summary>
    private static int ReadUnit(XmlElement element, string attributeName)
    {
        return string.Equals(element.GetAttribute(attributeName), "IMPERIAL", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
    }

    /// <summary>
    /// The driving behaviour parameters that the coding check and the behaviour copies read, each
    /// written under the name of the member that takes it; the minimum headway and the CC1
    /// distribution are read under the names the text reader's ReadDrivingBehavior gives them.
    /// </summary>
    private static readonly string[] DrivingBehaviorParameters =
    {
        "maxDecelOwn", "maxDecelTrail", "accDecelOwn", "accDecelTrail", "decelRedDistOwn", "decelRedDistTrail",
        "safDistFactLnChg", "coopDecel", "w74ax", "w74bxAdd", "w74bxMult",
        "w99cc0", "w99cc1", "w99cc2", "w99cc3", "w99cc4", "w99cc5", "w99cc6", "w99cc7", "w99cc8", "w99cc9"
    };

    /// <summary>
    /// Colours are written as hexadecimal ARGB, e.g. "FFBEBEBE".
    /// </summary>
    private static Color ReadColor(string text)
    {
        uint argb = uint.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }

    private static void ReadBaseData(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "vehicleTypes", "vehicleType"))
        {
            VISSIMVehicleType vehicleType = new VISSIMVehicleType();
            vehicleType.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            vehicleType.Name = element.GetAttribute("name");
            vehicleType.Category = element.GetAttribute("category");
            network.VehicleTypes.Add(vehicleType);
        }

        foreach (XmlElement element in ChildElements(root, "vehicleClasses", "vehicleClass"))
        {
            SignalSettings vehicleClass = new SignalSettings();
            vehicleClass.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            vehicleClass.Name = element.GetAttribute("name");
            foreach (long vehicleTypeId in ReadReferenceKeys(element, "vehTypes"))
            {
                vehicleClass.AllowedIds.Add((int)vehicleTypeId);
            }
            AddUniqueEntry(network.VehicleClasses, vehicleClass.ID, vehicleClass, "vehicleClasses", null);
        }

        foreach (XmlElement element in ChildElements(root, "drivingBehaviors", "drivingBehavior"))
        {
            VISSIMDrivingBehavior behavior = new VISSIMDrivingBehavior();
            behavior.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            behavior.Name = element.GetAttribute("name");
            behavior.carFollowModType = element.GetAttribute("carFollowModType");
            // ReadDrivingBehavior is not called: the class-following path it selects is a hidden
            // string, which is no node-set path here, so selecting it would fail the whole load.
            ReadZipperSettings(element, behavior);
            foreach (string parameter in DrivingBehaviorParameters)
            {
                PropertyInfo property = typeof(VISSIMDrivingBehavior).GetProperty(parameter);
                property.SetValue(behavior, XmlValueParser.GetAttributeOrDefault(element, parameter, (double)property.GetValue(behavior)));
            }
            behavior.minHdwy = XmlValueParser.GetAttributeOrDefault(element, StringTable.Lookup(114504418), behavior.minHdwy);
            behavior.w99cc1Distr = XmlValueParser.GetAttributeOrDefault(element, StringTable.Lookup(114314296), behavior.w99cc1Distr);
            AddUniqueEntry(network.DrivingBehaviorTypes, behavior.ID, behavior, "drivingBehaviors", null);
        }

        foreach (XmlElement element in ChildElements(root, "linkBehaviorTypes", "linkBehaviorType"))
        {
            VehicleTypeMix linkBehavior = new VehicleTypeMix();
            linkBehavior.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            linkBehavior.Name = element.GetAttribute("name");
            linkBehavior.SetPosition(XmlValueParser.GetAttributeOrDefault(element, "drivingBehaviorDef", 0));
            AddUniqueEntry(network.LinkBehaviorTypes, linkBehavior.ID, linkBehavior, "linkBehaviorTypes", null);
        }

        // Only the colours are read; BrushFactory.InitializeBrushes makes the brushes from them.
        foreach (XmlElement element in ChildElements(root, "displayTypes", "displayType"))
        {
            DisplayStyle displayStyle = new DisplayStyle();
            displayStyle.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            displayStyle.Name = element.GetAttribute("name");
            if (element.HasAttribute("fillColor"))
            {
                displayStyle.SetFillColorName(element.GetAttribute("fillColor"));
                displayStyle.SetFillColor(ReadColor(element.GetAttribute("fillColor")));
            }
            if (element.HasAttribute("borderColor"))
            {
                displayStyle.SetOutlineColorName(element.GetAttribute("borderColor"));
                displayStyle.SetOutlineColor(ReadColor(element.GetAttribute("borderColor")));
            }
            AddUniqueEntry(network.DisplayTypes, displayStyle.ID, displayStyle, "displayTypes", null);
        }

        foreach (XmlElement element in ChildElements(root, "desSpeedDistributions", "desSpeedDistribution"))
        {
            SpeedProfile speedProfile = new SpeedProfile(network);
            speedProfile.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            speedProfile.Name = element.GetAttribute("name");
            ReadDataPoints(element, "speedDistrDatPts", "speedDistributionDataPoint", speedProfile.GetSamples());
            AddUniqueEntry(network.SpeedDistributions, speedProfile.ID, speedProfile, "desSpeedDistributions", null);
        }

        // A time distribution is either normal, with a mean and a standard deviation, or given by
        // its data points; its type is kept as written.
        foreach (XmlElement element in ChildElements(root, "timeDistributions", "timeDistribution"))
        {
            TimeDistribution timeDistribution = new TimeDistribution();
            timeDistribution.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            timeDistribution.Name = element.GetAttribute("name");
            if (element.HasAttribute("type"))
            {
                timeDistribution.Type = element.GetAttribute("type");
            }
            timeDistribution.Mean = XmlValueParser.GetAttributeOrDefault(element, "mean", 0d);
            timeDistribution.StdDev = XmlValueParser.GetAttributeOrDefault(element, "stdDev", 0d);
            ReadDataPoints(element, "timeDistrDatPts", "timeDistributionDataPoint", timeDistribution.GetValues());
            AddUniqueEntry(network.TimeDistributions, timeDistribution.ID, timeDistribution, "timeDistributions", null);
        }

        foreach (XmlElement element in ChildElements(root, "vehicleCompositions", "vehicleComposition"))
        {
            ItemInfo composition = new ItemInfo();
            composition.ID = XmlValueParser.GetAttributeOrDefault(element, "no", 0);
            composition.Name = element.GetAttribute("name");
            foreach (XmlElement flow in ChildElements(element, "vehCompRelFlows", "vehicleCompositionRelativeFlow"))
            {
                int vehicleTypeId = XmlValueParser.GetAttributeOrDefault(flow, "vehType", 0);
                composition.GetWeights()[vehicleTypeId] = XmlValueParser.GetAttributeOrDefault(flow, "relFlow", 0f);
                composition.GetCounts()[vehicleTypeId] = XmlValueParser.GetAttributeOrDefault(flow, "desSpeedDistr", 0);
            }
            AddUniqueEntry(network.VehicleCompositions, composition.ID, composition, "vehicleCompositions", null);
        }
    }

    /// <summary>
    /// The points of a link or connector: its 3D points, or its polygon points in files that
    /// have no 3D points.
    /// </summary>
    private static List<XmlElement> GetLinkPoints(XmlElement element)
    {
        List<XmlElement> points = ChildElements(element["geometry"], "points3D", "point3D").ToList();
        if (points.Count == 0)
        {
            points = ChildElements(element, "linkPolyPts", "linkPolyPoint").ToList();
        }
        return points;
    }

    /// <summary>
    /// Connectors are link elements with a from and a to end point; they are read after the links
    /// so that their lane widths can be taken from the links they join.
    /// </summary>
    private static void ReadLinks(XmlElement root, VISSIMNetwork network)
    {
        List<XmlElement> elements = ChildElements(root, "links", "link").ToList();

        double minX = double.PositiveInfinity;
        double minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity;
        double maxY = double.NegativeInfinity;
        foreach (XmlElement element in elements)
        {
            foreach (XmlElement point in GetLinkPoints(element))
            {
                double x = XmlValueParser.GetAttributeOrDefault(point, "x", 0d);
                double y = XmlValueParser.GetAttributeOrDefault(point, "y", 0d);
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);
            }
        }
        if (minX > maxX)
        {
            minX = minY = maxX = maxY = 0d;
        }

        SetFrameFromExtent(network, minX, minY, maxX, maxY);

        foreach (XmlElement element in elements.Where(item => item["fromLinkEndPt"] == null))
        {
            LinkGeometry link = new LinkGeometry();
            ReadLinkCommon(element, link, network);
            foreach (XmlElement lane in ChildElements(element, "lanes", "lane"))
            {
                link.GetLanewidths().Add(XmlValueParser.GetAttributeOrDefault(lane, "width", 3.5f));
            }
            link.NumofLanes = link.GetLanewidths().Count;
            network.Links.AddEntry(link);
        }

        foreach (XmlElement element in elements.Where(item => item["fromLinkEndPt"] != null))
        {
            SegmentProfile connector = new SegmentProfile();
            ReadLinkCommon(element, connector, network);
            connector.NumofLanes = ChildElements(element, "lanes", "lane").Count();

            XmlElement fromEnd = element["fromLinkEndPt"];
            ReadLaneReference(fromEnd, "lane", out long fromLinkId, out int fromLane);
            connector.SetLinkId(fromLinkId);
            connector.SetPosition(XmlValueParser.GetAttributeOrDefault(fromEnd, "pos", 0d));

            XmlElement toEnd = element["toLinkEndPt"];
            if (toEnd == null)
            {
                throw new InvalidDataException("Connector " + connector.ID + " has no to-link end point.");
            }
            ReadLaneReference(toEnd, "lane", out long toLinkId, out int toLane);
            connector.SetSourceId(toLinkId);
            connector.SetSpeed(XmlValueParser.GetAttributeOrDefault(toEnd, "pos", 0d));

            LinkGeometry fromLink = GetRequiredEntry(network.Links, fromLinkId, "links", null);
            LinkGeometry toLink = GetRequiredEntry(network.Links, toLinkId, "links", null);
            for (int lane = 0; lane < connector.NumofLanes; lane++)
            {
                connector.GetFromLanes().Add(fromLane + lane);
                connector.GetToLanes().Add(toLane + lane);
                connector.GetLanewidths().Add(fromLane + lane <= fromLink.GetLanewidths().Count ? fromLink.GetLanewidths()[fromLane + lane - 1] : 3.5f);
                connector.GetToLaneWidths().Add(toLane + lane <= toLink.GetLanewidths().Count ? toLink.GetLanewidths()[toLane + lane - 1] : 3.5f);
            }
            network.Connectors.AddEntry(connector);
        }
    }

    private static void ReadLinkCommon(XmlElement element, LinkModel road, VISSIMNetwork network)
    {
        road.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
        road.SetNetwork(network);
        road.Name = element.GetAttribute("name");
        road.LinkBehaviorTypeID = XmlValueParser.GetAttributeOrDefault(element, "linkBehavType", road.LinkBehaviorTypeID);
        road.DisplayTypeID = XmlValueParser.GetAttributeOrDefault(element, "displayType", road.DisplayTypeID);
        road.Gradient = element.HasAttribute("gradient") ? element.GetAttribute("gradient") : road.Gradient;
        road.Level = element.GetAttribute("level");
        road.IsPedArea = XmlValueParser.GetAttributeOrDefault(element, "isPedArea", road.IsPedArea);
        road.LaneChangeDistance = XmlValueParser.GetAttributeOrDefault(element, "lnChgDist", road.LaneChangeDistance);
        road.IsLaneChangeDistancePerLane = XmlValueParser.GetAttributeOrDefault(element, "lnChgDistIsPerLn", road.IsLaneChangeDistancePerLane);
        road.EmergencyStopDistance = XmlValueParser.GetAttributeOrDefault(element, "emergStopDist", road.EmergencyStopDistance);
        road.EvalSegmentLength = XmlValueParser.GetAttributeOrDefault(element, "linkEvalSegLen", road.EvalSegmentLength);
        road.IsEvaluated = XmlValueParser.GetAttributeOrDefault(element, "linkEvalAct", road.IsEvaluated);
        road.CostPerKm = XmlValueParser.GetAttributeOrDefault(element, "costPerKm", road.CostPerKm);
        road.Surcharge1 = XmlValueParser.GetAttributeOrDefault(element, "surch1", road.Surcharge1);
        road.Surcharge2 = XmlValueParser.GetAttributeOrDefault(element, "surch2", road.Surcharge2);
        road.Thickness = XmlValueParser.GetAttributeOrDefault(element, "thickness", road.Thickness);
        road.ShowVehicle = XmlValueParser.GetAttributeOrDefault(element, "showVeh", true);

        foreach (XmlElement point in GetLinkPoints(element))
        {
            double x = XmlValueParser.GetAttributeOrDefault(point, "x", 0d);
            double y = XmlValueParser.GetAttributeOrDefault(point, "y", 0d);
            double z = XmlValueParser.GetAttributeOrDefault(point, "zOffset", 0d);
            road.GetPoints3D().Add(new Coordinate(x, network.Frame.ToScreenY(y), z));
        }
    }

    /// <summary>
    /// One input of the model per input number and time interval; an interval ends where the
    /// input's next one starts, the last one at the end of the simulation.
    /// </summary>
    private static void ReadVehicleInputs(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "vehicleInputs", "vehicleInput"))
        {
            long number = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            List<VehicleInput> inputs = new List<VehicleInput>();
            foreach (XmlElement volume in ChildElements(element, "timeIntVehVols", "timeIntervalVehVolume"))
            {
                VehicleInput input = new VehicleInput();
                input.SetNetwork(network);
                input.Name = element.GetAttribute("name");
                input.LinkID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("link"));
                input.StartTime = ReadIntervalStart(volume.GetAttribute("timeInt"));
                input.Key = new Position2(number, input.StartTime);
                input.Volume = XmlValueParser.GetAttributeOrDefault(volume, "volume", 0d);
                input.RelativeFlow = input.Volume;
                input.Composition = XmlValueParser.GetAttributeOrDefault(volume, "vehComp", 0);
                input.Cont = XmlValueParser.GetAttributeOrDefault(volume, "cont", false);
                input.VolType = volume.GetAttribute("volType");
                inputs.Add(input);
            }

            inputs = inputs.OrderBy(input => input.StartTime).ToList();
            for (int i = 0; i < inputs.Count; i++)
            {
                VehicleInput input = inputs[i];
                int simulationEnd = network.VISSIMSimuSetting.SimPeriod > input.StartTime ? network.VISSIMSimuSetting.SimPeriod : int.MaxValue;
                input.EndTime = i + 1 < inputs.Count ? inputs[i + 1].StartTime : simulationEnd;
                if (!network.VehicleInputTimeIntervals.Contains(input.StartTime))
                {
                    network.VehicleInputTimeIntervals.Add(input.StartTime);
                }
                AddUniqueEntry(network.VehicleInputs, input.Key, input, "vehicleInputs", null);
            }
        }
        network.VehicleInputTimeIntervals.Sort();
    }

    /// <summary>
    /// Static, partial and parking routing decisions are written alike; each kind keeps its
    /// decisions and the start times of its relative flows. A parking decision also gives each
    /// start time the share of vehicles that park and the time distribution of their parking
    /// duration, and its routes end in a parking lot instead of on a link.
    /// </summary>
    private static void ReadRoutingDecisions(XmlElement root, VISSIMNetwork network, string containerName, string elementName, string routesName, string routeName, Views.ZoneType routingType, Dictionary<long, VehicleInput2> decisions, List<int> startTimes)
    {
        foreach (XmlElement element in ChildElements(root, containerName, elementName))
        {
            VehicleInput2 routingDecision = new VehicleInput2();
            routingDecision.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            routingDecision.Name = element.GetAttribute("name");
            routingDecision.RoutingType = routingType;
            routingDecision.StartLinkID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("link"));
            routingDecision.StartDistance = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
            if (XmlValueParser.GetAttributeOrDefault(element, "allVehTypes", false))
            {
                routingDecision.VehicleClass.Add(RuntimeGuard.Lookup(1924407306));
            }
            foreach (long vehicleClassId in ReadReferenceKeys(element, "vehClasses"))
            {
                routingDecision.VehicleClass.Add(vehicleClassId.ToString(CultureInfo.InvariantCulture));
            }
            AddUniqueEntry(decisions, routingDecision.ID, routingDecision, containerName, null);

            foreach (XmlElement rate in ChildElements(element, "timeIntParkRates", "timeIntervalParkRate"))
            {
                int startTime = ReadIntervalStart(rate.GetAttribute("timeInt"));
                routingDecision.GetLaneIds().Add(startTime);
                routingDecision.GetWeights()[startTime] = XmlValueParser.GetAttributeOrDefault(rate, "parkRate", 0d);
                routingDecision.GetCounts()[startTime] = XmlValueParser.GetAttributeOrDefault(rate, "parkDur", 0);
                if (!startTimes.Contains(startTime))
                {
                    startTimes.Add(startTime);
                }
            }

            foreach (XmlElement routeElement in ChildElements(element, routesName, routeName))
            {
                RouteChoice route = new RouteChoice();
                route.ID = XmlValueParser.ParseOrThrow<long>(routeElement.GetAttribute("no"));
                route.Name = routeElement.GetAttribute("name");
                route.RoutingType = routingDecision.RoutingType;
                route.RouteDecisionID = routingDecision.ID;
                route.StartLinkID = routingDecision.StartLinkID;
                route.StartDistance = routingDecision.StartDistance;
                if (routingType == Views.ZoneType.Parking)
                {
                    // The lot is read under the attribute name the network writer gives it
                    // (NetworkXmlWriter.UpdateParkingLotRefs).
                    route.EndParkingLot = XmlValueParser.GetAttributeOrDefault(routeElement, RuntimeGuard.Lookup(1924467311), 0L);
                }
                else
                {
                    route.EndLinkID = XmlValueParser.ParseOrThrow<long>(routeElement.GetAttribute("destLink"));
                    route.EndDistance = XmlValueParser.GetAttributeOrDefault(routeElement, "destPos", 0d);
                }
                route.VehicleClass = routingDecision.VehicleClassString;
                route.ComponentLinkConnector.AddRange(ReadReferenceKeys(routeElement, "linkSeq"));

                // Relative flows are written as "interval:flow" entries joined by commas.
                foreach (string entry in routeElement.GetAttribute("relFlow").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split(':');
                    if (parts.Length != 2)
                    {
                        throw new InvalidDataException("Route " + route.ID + " of routing decision " + routingDecision.ID + " has an unreadable relative flow: " + entry);
                    }
                    int startTime = ReadIntervalStart(parts[0]);
                    route.Fractions[startTime] = XmlValueParser.ParseOrThrow<double>(parts[1].Trim());
                    if (!routingDecision.GetRouteIds().Contains(startTime))
                    {
                        routingDecision.GetRouteIds().Add(startTime);
                    }
                    if (!startTimes.Contains(startTime))
                    {
                        startTimes.Add(startTime);
                    }
                }
                AddUniqueEntry(routingDecision.Routes, route.ID, route, routesName, null);

                AddRouteEndMarker(network, route);
            }
            routingDecision.GetRouteIds().Sort();
        }
        startTimes.Sort();
    }

    /// <summary>
    /// Signal heads go under the group their "controller group" reference names, or stay
    /// ungrouped when the controller or group is missing.
    /// </summary>
    private static void ReadSignalControl(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "signalControllers", "signalController"))
        {
            VISSIMSignalController controller = new VISSIMSignalController();
            controller.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            controller.Name = element.GetAttribute("name");
            if (Enum.TryParse(element.GetAttribute("type"), true, out VISSIMSignalControllerType signalType))
            {
                controller.SignalType = signalType;
            }
            controller.SupplyFile1 = element.GetAttribute("supplyFile1");
            controller.SupplyFile2 = element.GetAttribute("supplyFile2");
            controller.CycleLength = XmlValueParser.GetAttributeOrDefault(element, "cycTm", controller.CycleLength);
            controller.OffSet = XmlValueParser.GetAttributeOrDefault(element, "offset", controller.OffSet);
            foreach (XmlElement groupElement in ChildElements(element, "sgs", "signalGroup"))
            {
                VISSIMSignalGroup signalGroup = new VISSIMSignalGroup();
                signalGroup.ID = XmlValueParser.ParseOrThrow<long>(groupElement.GetAttribute("no"));
                signalGroup.Name = groupElement.GetAttribute("name");
                AddUniqueEntry(controller.SignalGroups, signalGroup.ID, signalGroup, "sgs", null);
            }
            AddUniqueEntry(network.SignalControllers, controller.ID, controller, "signalControllers", null);
        }

        foreach (XmlElement element in ChildElements(root, "signalHeads", "signalHead"))
        {
            VISSIMSignalHead signalHead = new VISSIMSignalHead();
            signalHead.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            signalHead.Name = element.GetAttribute("name");
            ReadLaneReference(element, "lane", out long linkId, out int laneId);
            signalHead.LinkConnectorID = linkId;
            signalHead.LaneID = laneId;
            signalHead.Distance = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
            signalHead.SignalGroup = element.GetAttribute("sg");
            if (element.HasAttribute("orSg"))
            {
                signalHead.OrSignalGroup = element.GetAttribute("orSg");
            }
            if (element.HasAttribute("type"))
            {
                signalHead.Type = element.GetAttribute("type");
            }

            string[] groupReference = signalHead.SignalGroup.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            VISSIMSignalController controller = null;
            VISSIMSignalGroup signalGroup = null;
            if (groupReference.Length == 2
                && XmlValueParser.TryParseValue(groupReference[0], out long controllerId)
                && XmlValueParser.TryParseValue(groupReference[1], out long groupId)
                && network.SignalControllers.TryGetValue(controllerId, out controller)
                && controller.SignalGroups.TryGetValue(groupId, out signalGroup))
            {
                signalGroup.SignalHeads.Add(signalHead);
            }
            else
            {
                network.UngroupedSignalHeads.Add(signalHead);
            }
        }
    }

    /// <summary>
    /// A detector names its controller by number ("sc"); a stop sign names the signal group of its
    /// right turn on red, and a priority rule the signal group of its condition, as "controller
    /// group" ("sg"), as a signal head does.
    /// </summary>
    private static void ReadLaneObjects(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "detectors", "detector"))
        {
            Detector detector = new Detector();
            detector.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            detector.Name = element.GetAttribute("name");
            ReadLanePosition(element, detector);
            detector.Length = XmlValueParser.GetAttributeOrDefault(element, "length", 0d);
            detector.PortNumber = XmlValueParser.GetAttributeOrDefault(element, "portNo", 0);
            detector.SCID = XmlValueParser.GetAttributeOrDefault(element, "sc", 0);
            if (Enum.TryParse(element.GetAttribute("type"), true, out DetectorType detectorType))
            {
                detector.DetectorType = detectorType;
            }
            AddUniqueEntry(network.Detectors, detector.ID, detector, "detectors", null);
        }

        foreach (XmlElement element in ChildElements(root, "stopSigns", "stopSign"))
        {
            VISSIMStopSign stopSign = new VISSIMStopSign();
            stopSign.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            stopSign.Name = element.GetAttribute("name");
            ReadLanePosition(element, stopSign);
            ReadLaneReference(element, "sg", out long controllerId, out int groupId);
            stopSign.SignalControllerID = controllerId;
            stopSign.SignalGroupID = groupId;
            AddUniqueEntry(network.StopSigns, stopSign.ID, stopSign, "stopSigns", null);
        }

        foreach (XmlElement element in ChildElements(root, "priorityRules", "priorityRule"))
        {
            VISSIMPriorityRule priorityRule = new VISSIMPriorityRule();
            priorityRule.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            priorityRule.Name = element.GetAttribute("name");
            ReadLanePosition(element, priorityRule);
            priorityRule.AllVehicleTypes = XmlValueParser.GetAttributeOrDefault(element, "allVehTypes", priorityRule.AllVehicleTypes);
            priorityRule.VehicleClasses.AddRange(ReadReferenceKeys(element, "vehClasses").Select(key => (int)key));
            ReadLaneReference(element, "sg", out long controllerId, out int groupId);
            priorityRule.SignalControllerID = controllerId;
            priorityRule.SignalGroupID = groupId;
            foreach (XmlElement markerElement in ChildElements(element, "conflMarkers", "conflictMarker"))
            {
                VISSIMConflictMarker marker = new VISSIMConflictMarker();
                marker.PriorityRuleID = priorityRule.ID;
                ReadLanePosition(markerElement, marker);
                marker.AllVehicleTypes = XmlValueParser.GetAttributeOrDefault(markerElement, "allVehTypes", marker.AllVehicleTypes);
                marker.VehicleClasses.AddRange(ReadReferenceKeys(markerElement, "vehClasses").Select(key => (int)key));
                priorityRule.ConflictMarkers.Add(marker);
            }
            AddUniqueEntry(network.PriorityRules, priorityRule.ID, priorityRule, "priorityRules", null);
        }

        foreach (XmlElement element in ChildElements(root, "parkingLots", "parkingLot"))
        {
            VISSIMParkingLot parkingLot = new VISSIMParkingLot();
            parkingLot.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            parkingLot.Name = element.GetAttribute("name");
            if (Enum.TryParse(element.GetAttribute("type"), true, out ParkingLotType lotType))
            {
                parkingLot.LotType = lotType;
            }
            ReadLanePosition(element, parkingLot);
            parkingLot.Length = XmlValueParser.GetAttributeOrDefault(element, "length", 0d);
            parkingLot.ZoneID = XmlValueParser.GetAttributeOrDefault(element, "zone", 0L);
            parkingLot.Capacity = XmlValueParser.GetAttributeOrDefault(element, "capacity", 0);
            AddUniqueEntry(network.ParkingLots, parkingLot.ID, parkingLot, "parkingLots", null);
        }
    }

    private static void ReadMeasurements(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "dataCollectionPoints", "dataCollectionPoint"))
        {
            VISSIMDataCollectionPoint collectionPoint = new VISSIMDataCollectionPoint();
            collectionPoint.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            collectionPoint.Name = element.GetAttribute("name");
            ReadLaneReference(element, "lane", out long linkId, out int laneId);
            collectionPoint.LinkID = linkId;
            collectionPoint.LaneID = laneId;
            collectionPoint.PositionDistance = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
            AddUniqueEntry(network.DCPsDictionary, collectionPoint.ID, collectionPoint, "dataCollectionPoints", null);
        }

        foreach (XmlElement element in ChildElements(root, "dataCollectionMeasurements", "dataCollectionMeasurement"))
        {
            DataCollectionMeasurement measurement = new DataCollectionMeasurement();
            measurement.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            measurement.Name = element.GetAttribute("name");
            measurement.DCPIDsList.AddRange(ReadReferenceKeys(element, "dataCollectionPoints"));
            AddUniqueEntry(network.DCMsDictionary, measurement.ID, measurement, "dataCollectionMeasurements", null);
        }

        foreach (XmlElement element in ChildElements(root, "vehicleTravelTimeMeasurements", "vehicleTravelTimeMeasurement"))
        {
            TravelTimeMeasurement travelTime = new TravelTimeMeasurement();
            travelTime.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            travelTime.Name = element.GetAttribute("name");
            XmlElement start = element["start"];
            XmlElement end = element["end"];
            if (start == null || end == null)
            {
                throw new InvalidDataException("Travel time measurement " + travelTime.ID + " has no start or end.");
            }
            travelTime.StartLinkID = XmlValueParser.ParseOrThrow<long>(start.GetAttribute("link"));
            travelTime.StartLinkPos = XmlValueParser.GetAttributeOrDefault(start, "pos", 0d);
            travelTime.EndLinkID = XmlValueParser.ParseOrThrow<long>(end.GetAttribute("link"));
            travelTime.EndLinkPos = XmlValueParser.GetAttributeOrDefault(end, "pos", 0d);
            AddUniqueEntry(network.TravelTimeMeasurements, travelTime.ID, travelTime, "vehicleTravelTimeMeasurements", null);
        }

        foreach (XmlElement element in ChildElements(root, "queueCounters", "queueCounter"))
        {
            LinkConnector queueCounter = new LinkConnector();
            queueCounter.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            queueCounter.Name = element.GetAttribute("name");
            queueCounter.LinkConnectorID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("link"));
            queueCounter.Distance = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
            AddUniqueEntry(network.QueueCounters, queueCounter.ID, queueCounter, "queueCounters", null);
        }
    }

    private static void ReadNodesAndConflictAreas(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "nodes", "node"))
        {
            Intersection node = new Intersection();
            node.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            node.Name = element.GetAttribute("name");
            node.SetIsActive(XmlValueParser.GetAttributeOrDefault(element, "useForEval", true));
            XmlElement polygon = element["polygon"];
            if (polygon != null)
            {
                foreach (XmlElement point in polygon.GetElementsByTagName("point").OfType<XmlElement>())
                {
                    double x = XmlValueParser.GetAttributeOrDefault(point, "x", 0d);
                    double y = XmlValueParser.GetAttributeOrDefault(point, "y", 0d);
                    node.Points.Add(new Point(x, network.Frame.ToScreenY(y)));
                }
            }
            AddUniqueEntry(network.Nodes, node.ID, node, "nodes", null);
        }

        foreach (XmlElement element in ChildElements(root, "conflictAreas", "conflictArea"))
        {
            LinkSettings conflictArea = new LinkSettings();
            conflictArea.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            conflictArea.Link1 = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("link1"));
            conflictArea.Link2 = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("link2"));
            conflictArea.Status = element.GetAttribute("status");
            conflictArea.ConflTypDetmAuto = XmlValueParser.GetAttributeOrDefault(element, "conflTypDetmAuto", conflictArea.ConflTypDetmAuto);
            conflictArea.ConflTypMan = XmlValueParser.GetAttributeOrDefault(element, "conflTypMan", conflictArea.ConflTypMan);
            conflictArea.VisibLink1 = XmlValueParser.GetAttributeOrDefault(element, "visibLink1", conflictArea.VisibLink1);
            conflictArea.VisibLink2 = XmlValueParser.GetAttributeOrDefault(element, "visibLink2", conflictArea.VisibLink2);
            AddUniqueEntry(network.ConflictAreas, conflictArea.ID, conflictArea, "conflictAreas", null);
        }
    }

    private static void ReadSpeedObjects(XmlElement root, VISSIMNetwork network)
    {
        foreach (XmlElement element in ChildElements(root, "reducedSpeedAreas", "reducedSpeedArea"))
        {
            LaneSegment speedArea = new LaneSegment();
            speedArea.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            speedArea.Name = element.GetAttribute("name");
            ReadLaneReference(element, "lane", out long linkId, out int laneId);
            speedArea.LinkID = linkId;
            speedArea.LaneID = laneId;
            speedArea.Position = XmlValueParser.GetAttributeOrDefault(element, "pos", 0d);
            speedArea.Length = XmlValueParser.GetAttributeOrDefault(element, "length", 0d);
            speedArea.StartTime = XmlValueParser.GetAttributeOrDefault(element, "timeFrom", 0d);
            speedArea.EndTime = XmlValueParser.GetAttributeOrDefault(element, "timeTo", 99999d);
            foreach (XmlElement speed in ChildElements(element, "vehClassSpeedRed", "reducedSpeedAreaVehClassSpeedRed"))
            {
                speedArea.GetVehicleClassCounts()[XmlValueParser.GetAttributeOrDefault(speed, "vehClass", 0)] = XmlValueParser.GetAttributeOrDefault(speed, "desSpeedDistr", 0);
            }
            AddUniqueEntry(network.RSAs, speedArea.ID, speedArea, "reducedSpeedAreas", null);
        }

        foreach (XmlElement element in ChildElements(root, "desiredSpeedDecisions", "desiredSpeedDecision"))
        {
            LaneSpeedRecord speedDecision = new LaneSpeedRecord();
            speedDecision.ID = XmlValueParser.ParseOrThrow<long>(element.GetAttribute("no"));
            speedDecision.Name = element.GetAttribute("name");
            ReadLaneReference(element, "lane", out long linkId, out int laneId);
            speedDecision.LinkID = linkId;
            speedDecision.LaneID = laneId;
            speedDecision.Distance = XmlValueParser.GetAttributeOrDefault(element, "pos", 0f);
            speedDecision.StartTime = XmlValueParser.GetAttributeOrDefault(element, "timeFrom", 0d);
            speedDecision.EndTime = XmlValueParser.GetAttributeOrDefault(element, "timeTo", 99999d);
            foreach (XmlElement speed in ChildElements(element, "desSpeedDecDistr", "desiredSpeedDecisionDistribution"))
            {
                speedDecision.SpeedDistributionDict[XmlValueParser.GetAttributeOrDefault(speed, "vehClass", 0)] = XmlValueParser.GetAttributeOrDefault(speed, "desSpeedDistr", 0);
            }
            AddUniqueEntry(network.DesiredSpeedDecisions, speedDecision.ID, speedDecision, "desiredSpeedDecisions", null);
        }
    }

    /// <summary>
    /// A static route ends at its route-end marker, kept on the link or connector it stands on.
    /// </summary>
    private static void AddRouteEndMarker(VISSIMNetwork network, RouteChoice route)
    {
        VISSIMRouteEndMarker routeEnd = new VISSIMRouteEndMarker();
        routeEnd.RouteDecisionID = route.RouteDecisionID;
        routeEnd.RouteID = route.ID;
        routeEnd.LinkID = route.EndLinkID;
        routeEnd.RoutingType = route.RoutingType;
        routeEnd.Distance = route.EndDistance;
        if (network.IsLink(routeEnd.LinkID))
        {
            network.Links[routeEnd.LinkID].GetRouteEndMarkers().Add(routeEnd);
        }
        else if (network.IsConnector(routeEnd.LinkID))
        {
            network.Connectors[routeEnd.LinkID].GetRouteEndMarkers().Add(routeEnd);
        }
    }

    /// <summary>
    /// The network's frame spans the extent of its points, so that y can be flipped within it.
    /// </summary>
    private static void SetFrameFromExtent(VISSIMNetwork network, double minX, double minY, double maxX, double maxY)
    {
        FitMetrics extent = new FitMetrics();
        extent.SetBias(minX);
        extent.SetRootMeanSquaredError(maxX);
        extent.SetMeanAbsoluteError(minY);
        extent.SetCorrelation(maxY);
        network.SetReferenceFrame(new MercatorViewport(default(Point), default(Point), extent, false));
    }
}
