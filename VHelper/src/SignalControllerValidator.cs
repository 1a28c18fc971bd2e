/*
 * Checks every detector tied to a signal controller against that controller's ring-barrier file
 * and records each problem in the issue collection. Detectors are grouped by controller ID, so
 * each controller's file is resolved and loaded once per group. A missing controller yields one
 * issue per detector, and an unreadable file yields one issue for the whole controller. For
 * readable files, a set of positive input ports is built from the PRBC data or the RBC
 * configuration, and every detector whose port is outside that set is reported at a point on its
 * link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed partial class SignalControllerValidator
{
    private readonly VISSIMNetwork network;
    private readonly string networkFolder;
    private readonly VISSIMDiagnosticIssues issues;

    internal SignalControllerValidator(VISSIMNetwork network, string networkFolder, VISSIMDiagnosticIssues issues = null)
    {
        this.network = network;
        this.networkFolder = networkFolder;
        // Without an explicit collection, issues go into the network's own ErrorMessages list.
        this.issues = issues ?? network.ErrorMessages;
    }

    internal void Validate()
    {
        issues.RemoveAll(issue => issue.Item == "Detector SC association not compatible with PRBC/RBC ring count" ||
                                  (issue.Item?.StartsWith("SuncheckDataNotProperlyConfigure: ", StringComparison.Ordinal) ?? false));

        // Detectors with a negative SCID are left out; grouping means a controller with ten
        // detectors loads its file once, not ten times.
        foreach (var byController in network.Detectors.Values
                     .Where(detector => detector.SCID >= 0)
                     .GroupBy(detector => detector.SCID))
        {
            // An ID with no loaded controller can't be checked further, so each of its detectors
            // is reported on its own and the group is skipped.
            if (!network.SignalControllers.TryGetValue(byController.Key, out VISSIMSignalController controller))
            {
                foreach (var detector in byController)
                {
                    AddSuncheckMismatchIssue(detector, $"Detector is attached to missing signal controller {byController.Key}.", "Check detector SC assignment against loaded signal controller IDs.");
                }

                continue;
            }

            // Only the three ring-barrier types have port lists to compare against; detectors of
            // any other controller type pass without an issue.
            if (controller.SignalType != VISSIMSignalControllerType.RBC &&
                controller.SignalType != VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER &&
                controller.SignalType != VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
            {
                continue;
            }

            string prbcPath = null;
            ConversionContext controllerContext;
            HashSet<int> validDetectorPorts;

            try
            {
                prbcPath = ResolvePrbcPath(controller);
                controllerContext = RbcControllerMapper.LoadControllerCached(controller, networkFolder, null);
                // The RINGBARRIERCONTROLLER type reads ports from the loaded configuration, while
                // RBC and LEGACYRINGBARRIERCONTROLLER both read them from the legacy controller
                // data.
                validDetectorPorts = controller.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER
                    ? GetPrbcCompatiblePorts(controllerContext.ControllerConfig)
                    : GetRbcCompatiblePorts(controllerContext.ControllerData);
            }
            catch (Exception ex)
            {
                // Any failure while resolving the path, loading the file or collecting ports ends
                // up here; one issue is placed at the first detector's location and no detector in
                // the group is checked.
                AppUtilities.AddIssueRecord(
                    network,
                    "SuncheckDataNotProperlyConfigure: " + $"Controller {controller.ID}",
                    "Detector SC mismatch check could not read signal controller file: " + ex.Message,
                    "Ensure the signal controller file path is valid and is accessible.",
                    GetDetectorLocation(byController.First()),
                    null,
                    null,
                    null,
                    null,
                    null,
                    false,
                    issues,
                    default(IssueSeverity),
                    null);
                continue;
            }

            foreach (var detector in byController)
            {
                // Ports are only collected when positive, so a detector with port 0 or a negative
                // port is always reported.
                if (validDetectorPorts.Contains(detector.PortNumber))
                {
                    continue;
                }

                AddSuncheckMismatchIssue(
                    detector,
                    $"Detector port {detector.PortNumber} is not a RBC/PRBC vehicle or data-collection input in controller file '{prbcPath}'.",
                    "Confirm the detector port is configured as a vehicle or data collection input in the RBC/PRBC file.");
            }
        }
    }

    /// <summary>
    /// The title packs the detector, controller, port and link IDs so each mismatch reads as its
    /// own record; severity is the enum's default value.
    /// </summary>
    private void AddSuncheckMismatchIssue(Detector detector, string issue, string recommendation)
    {
        AppUtilities.AddIssueRecord(
            network,
            "SuncheckDataNotProperlyConfigure: " + $"Detector {detector.ID} / Controller {detector.SCID} / Port {detector.PortNumber} / LinkID {detector.LinkID}",
            issue,
            recommendation,
            GetDetectorLocation(detector),
            null,
            null,
            null,
            null,
            null,
            false,
            issues,
            default(IssueSeverity),
            null);
    }

    private Point GetDetectorLocation(Detector detector)
    {
        // Projects the detector's Position along its link; when the link ID isn't found, the
        // default Point at (0,0) is used instead.
        return network.TryGetRoad(detector.LinkID, out LinkModel road)
            ? road.GetPointAtDistance(detector.Position)
            : default;
    }

    private string ResolvePrbcPath(VISSIMSignalController controller)
    {
        string controllerLabel = controller.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER ? "RBC" : "PRBC";

        string[] supplyFiles = new[] { controller.SupplyFile1, controller.SupplyFile2 }
            .Where(file => !string.IsNullOrWhiteSpace(file))
            .Select(file => file.Trim())
            .ToArray();

        // Of the non-blank, trimmed supply files, in the order SupplyFile1 then SupplyFile2, the
        // first one that IsRbcOrPrbcFile accepts wins; if none does, the throw is caught in
        // Validate and reported against the controller.
        string supplyFile = supplyFiles.FirstOrDefault(IsRbcOrPrbcFile);
        if (supplyFile is null)
        {
            throw new InvalidDataException($"Signal controller type '{controllerLabel}' does not reference an RBC or PRBC data file for controller {controller.ID}.");
        }

        string resolvedPath = supplyFile;

        if (resolvedPath.StartsWith("@", StringComparison.OrdinalIgnoreCase) &&
            !resolvedPath.StartsWith("@FOLDER\\", StringComparison.OrdinalIgnoreCase))
        {
            resolvedPath = resolvedPath.Substring(6).TrimStart('\\', '/');
        }
        else if (resolvedPath.StartsWith("@FOLDER\\", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(networkFolder))
            {
                throw new InvalidDataException("The network folder is required to resolve relative signal controller paths.");
            }

            string remainder = supplyFile.Substring(10);
            string antecedent = AppUtilities.LongestCommonSubstring(remainder, networkFolder);

            if (!string.IsNullOrEmpty(antecedent))
            {
                remainder = remainder.Replace(antecedent, string.Empty);
            }

            resolvedPath = remainder.TrimStart('\\', '/');
            if (string.IsNullOrEmpty(resolvedPath))
            {
                throw new FileNotFoundException("The @FOLDER path '" + supplyFile + "' could not be resolved to an RBC/PRBC file.");
            }
        }

        // A path that is still relative at this point is taken relative to the network folder,
        // e.g. 'ctl\a.rbc' under 'C:\net' becomes 'C:\net\ctl\a.rbc'.
        if (!Path.IsPathRooted(resolvedPath))
        {
            if (string.IsNullOrWhiteSpace(networkFolder))
            {
                throw new InvalidDataException("The network folder is required to resolve relative signal controller paths.");
            }

            resolvedPath = Path.Combine(networkFolder, resolvedPath);
        }

        // GetFullPath collapses segments such as '..', so the path shown in mismatch messages is
        // absolute.
        resolvedPath = Path.GetFullPath(resolvedPath);
        return resolvedPath;
    }

    /// <summary>
    /// Null detector or input lists count as empty. For a preempt or transit input with CheckIn 5,
    /// Presence 0 and CheckOut 7, all three ports are passed and AddPorts keeps 5 and 7.
    /// </summary>
    private static HashSet<int> GetPrbcCompatiblePorts(VisualSource prbc)
    {
        Controller controller = prbc.Controller;
        HashSet<int> ports = new HashSet<int>();

        AddPorts(ports, controller.VehicleDetectors?
            .Where(detector => detector.VehDetPort > 0)
            .Select(detector => detector.VehDetPort));

        AddPorts(ports, controller.PedestrianDetectors?
            .Where(detector => detector.PedDetPort > 0)
            .Select(detector => detector.PedDetPort));

        foreach (PRBCDetectorInput input in (controller.PreemptInputs ?? new List<PRBCDetectorInput>())
                 .Concat(controller.TransitInputs ?? new List<PRBCDetectorInput>())
                 .Where(input => input.CheckInDetectorPort > 0 || input.PresenceDetectorPort > 0 || input.CheckOutDetectorPort > 0))
        {
            AddPorts(ports, new[]
            {
                input.PresenceDetectorPort,
                input.CheckInDetectorPort,
                input.CheckOutDetectorPort
            });
        }

        return ports;
    }

    /// <summary>
    /// Merges every port list the configuration's accessors return into one set; ports that appear
    /// in several lists collapse to a single entry.
    /// </summary>
    private static HashSet<int> GetRbcCompatiblePorts(GridCellIndex rbc)
    {
        HashSet<int> ports = new HashSet<int>();

        AddPorts(ports, rbc.Demand().Genres());
        AddPorts(ports, rbc.Tolerances().Genres());
        AddPorts(ports, rbc.Speeds().Data());
        AddPorts(ports, rbc.Speeds().DataUp());
        AddPorts(ports, rbc.Speeds().DataDown());
        AddPorts(ports, rbc.Reports().Port());
        AddPorts(ports, rbc.Reports().DetPort1());
        AddPorts(ports, rbc.Reports().DetPort2());

        return ports;
    }

    /// <summary>
    /// A null list adds nothing and only values above zero are kept; because the target is a set,
    /// repeated ports are stored once.
    /// </summary>
    private static void AddPorts(HashSet<int> target, IEnumerable<int> ports)
    {
        if (ports is null)
        {
            return;
        }

        target.UnionWith(ports.Where(port => port > 0));
    }
}
