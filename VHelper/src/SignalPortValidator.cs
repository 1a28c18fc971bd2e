/*
 * Checks that each detector with a port number matches a port defined in its signal controller's
 * settings, and records a diagnostic issue for each mismatch. Validate first removes existing
 * issues of one topic and groups detectors with positive ports by controller ID. Each detector
 * whose controller is absent is reported. For the three ring-barrier controller types, it resolves
 * the supply file path, loads settings through PhaseBuilder.uwf and collects the ports defined
 * there. Every report goes through DiagnosticReporter into the issue collection passed to the
 * constructor, or the network's own.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed partial class SignalPortValidator
{
  private readonly VISSIMNetwork network;
  private readonly string basePath;
  /// <summary>
  /// Issue collection that Validate clears and fills; when the constructor receives null it falls
  /// back to the network's ErrorMessages.
  /// </summary>
  private readonly VISSIMDiagnosticIssues errors;

  internal SignalPortValidator(VISSIMNetwork vissimNetwork, string basePath, VISSIMDiagnosticIssues errors = null)
  {
    this.network = vissimNetwork;
    this.basePath = basePath;
    this.errors = errors ?? vissimNetwork.ErrorMessages;
  }

  internal void Validate()
  {
    // Removes existing issues whose Topic equals one looked-up string before any new issue is
    // reported.
    this.errors.RemoveAll((Predicate<ConflictIssue>) (x => x.Topic == StringTable.Lookup(114299907)));
    // Detectors with PortNumber zero or below are never checked. Grouping by SCID means each
    // controller is looked up and its settings read once per group rather than once per detector.
    foreach (IGrouping<int, Detector> source in ((IEnumerable<Detector>) this.network.Detectors.Values).Where<Detector>((Func<Detector, bool>) (d => d.PortNumber > 0)).GroupBy<Detector, int>((Func<Detector, int>) (d => d.SCID)))
    {
      VISSIMSignalController vissimSignalController;
      // The key is widened to long for the controller dictionary; a missing controller produces
      // one report for every detector in the group.
      if (!this.network.SignalControllers.TryGetValue((long) source.Key, out vissimSignalController))
      {
        foreach (Detector detector in source)
          this.ReportDetector(detector, string.Format(StringTable.Lookup(114300572), (object) source.Key), StringTable.Lookup(114300630));
      }
      else if (vissimSignalController.SignalType == VISSIMSignalControllerType.RBC || vissimSignalController.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || vissimSignalController.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
      {
        // Only the three ring-barrier types reach this branch; groups for any other controller
        // type are passed over with no checks.
        string source1 = (string) null;
        HashSet<int> set;
        try
        {
          // The path is resolved here for the mismatch message; if resolving throws, the catch
          // below handles it the same way as a load failure.
          source1 = this.GetControllerFilePath(vissimSignalController);
          ImportContext tscPhaseSettingsFromFile = PhaseBuilder.uwf(vissimSignalController, this.basePath);
          // RINGBARRIERCONTROLLER takes its ports from PrbcData, while RBC and
          // LEGACYRINGBARRIERCONTROLLER take them from Dataset.
          set = vissimSignalController.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER ? SignalPortValidator.CollectPorts(tscPhaseSettingsFromFile.PrbcData) : SignalPortValidator.CollectPorts(tscPhaseSettingsFromFile.Dataset);
        }
        catch (Exception ex)
        {
          // A failure gives a single issue for the whole controller, placed at the first
          // detector's point. The continue then skips the port checks, since set was never
          // assigned.
          VISSIMNetwork network = this.network;
          string str1 = StringTable.Lookup(114300591) + string.Format(StringTable.Lookup(114300426), (object) vissimSignalController.ID);
          string str2 = StringTable.Lookup(114300525) + ex.Message;
          string topic = StringTable.Lookup(114300488);
          Point point = this.GetDetectorPoint(source.First<Detector>());
          VISSIMDiagnosticIssues errors = this.errors;
          DiagnosticReporter.Report(network, str1, str2, topic, point, null, null, null, null, null, false, errors, default(IssueSeverity), null);
          continue;
        }
        foreach (Detector detector in source)
        {
          // Example: if the file defines ports {1, 2, 5}, a detector with PortNumber 3 is reported
          // with port 3 and the resolved file path in its message.
          if (!set.Contains(detector.PortNumber))
            this.ReportDetector(detector, string.Format(StringTable.Lookup(114300896), (object) detector.PortNumber, (object) source1), StringTable.Lookup(114300711));
        }
      }
    }
  }

  private void ReportDetector(Detector detector, string message, string topic)
  {
    VISSIMNetwork network = this.network;
    // The message text joins a shared prefix with detector ID, SCID, port number and link ID,
    // filled into a four-placeholder format.
    string str1 = StringTable.Lookup(114300591) + string.Format(StringTable.Lookup(114300742), new object[4]
    {
      (object) detector.ID,
      (object) detector.SCID,
      (object) detector.PortNumber,
      (object) detector.LinkID
    });
    string str2 = message;
    string topic1 = topic;
    Point point = this.GetDetectorPoint(detector);
    VISSIMDiagnosticIssues errors = this.errors;
    DiagnosticReporter.Report(network, str1, str2, topic1, point, null, null, null, null, null, false, errors, default(IssueSeverity), null);
  }

  private Point GetDetectorPoint(Detector det)
  {
    LinkConnector connector;
    // Returns a default Point at (0, 0) when LinkID has no connector; otherwise connector.uqn
    // converts the detector's Position.
    return !this.network.LinkConnectorsDict.TryGetValue(det.LinkID, out connector) ? new Point() : connector.uqn(det.Position);
  }

  private string GetControllerFilePath(VISSIMSignalController vsc)
  {
    ControllerContext context = new ControllerContext();
    // Kind is set before context.kig is used as the candidate filter, and it is also named in the
    // error thrown when nothing passes.
    context.Kind = vsc.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER ? StringTable.Lookup(114297086) : StringTable.Lookup(114297065);
    // Blank supply entries are dropped and the rest are trimmed, so SupplyFile1 is tried before
    // SupplyFile2.
    string[] candidates = ((IEnumerable<string>) new string[2]
    {
      vsc.SupplyFile1,
      vsc.SupplyFile2
    }).Where<string>((Func<string, bool>) (p => !string.IsNullOrWhiteSpace(p))).Select<string, string>((Func<string, string>) (p => p.Trim())).ToArray<string>();
    string tscFileName = ((IEnumerable<string>) candidates).FirstOrDefault<string>(new Func<string, bool>(context.kig));
    if (tscFileName == null)
      throw new InvalidDataException(string.Format(StringTable.Lookup(114297026), (object) context.Kind, (object) vsc.ID));
    string path = tscFileName;
    // One prefix form drops a fixed six characters and then any leading slashes.
    if (path.StartsWith(StringTable.Lookup(114296834), StringComparison.OrdinalIgnoreCase))
    {
      path = path.Substring(6).TrimStart('\\', '/');
    }
    else if (path.StartsWith(StringTable.Lookup(114296853), StringComparison.OrdinalIgnoreCase))
    {
      if (string.IsNullOrWhiteSpace(this.basePath))
        throw new InvalidDataException(StringTable.Lookup(114296932));
      // The other prefix form drops ten characters and then removes every occurrence of the string
      // that LongestCommonSubstring returns for the remainder and basePath. Example: for remainder
      // "proj\sub\a" and a returned "proj", the result is "\sub\a", which the trim turns into
      // "sub\a".
      string str1 = tscFileName.Substring(10);
      string str2 = str1;
      string str3 = AppUtilities.LongestCommonSubstring(str2, this.basePath);
      if (!string.IsNullOrEmpty(str3))
        str1 = str1.Replace(str3, string.Empty);
      path = str1.TrimStart('\\', '/');
      // If nothing is left after stripping, the file cannot be located, so a FileNotFoundException
      // is thrown that quotes the original entry.
      if (string.IsNullOrEmpty(path))
        throw new FileNotFoundException(StringTable.Lookup(114296913) + tscFileName + StringTable.Lookup(114309468));
    }
    // Relative paths are joined to basePath, which must not be blank; rooted paths are kept as
    // they are. GetFullPath then normalises the result.
    if (!Path.IsPathRooted(path))
    {
      if (string.IsNullOrWhiteSpace(this.basePath))
        throw new InvalidDataException(StringTable.Lookup(114296932));
      path = Path.Combine(this.basePath, path);
    }
    return Path.GetFullPath(path);
  }

  /// <summary>
  /// Unions the vehicle, pedestrian, preempt and transit detector ports of the PRBC controller; a
  /// null list adds nothing.
  /// </summary>
  private static HashSet<int> CollectPorts(PRBC prbc)
  {
    Controller controller = prbc.Controller;
    HashSet<int> set = new HashSet<int>();
    HashSet<int> hashSet1 = set;
    List<VehicleDetector> vehicleDetectors = controller.VehicleDetectors;
    IEnumerable<int> collection;
    if (vehicleDetectors == null)
    {
      collection = (IEnumerable<int>) null;
    }
    else
    {
      IEnumerable<VehicleDetector> source = ((IEnumerable<VehicleDetector>) vehicleDetectors).Where<VehicleDetector>((Func<VehicleDetector, bool>) (vd => vd.VehDetPort > 0));
      collection = source.Select<VehicleDetector, int>((Func<VehicleDetector, int>) (vd => vd.VehDetPort));
    }
    SignalPortValidator.AddPorts(hashSet1, collection);
    HashSet<int> hashSet2 = set;
    List<PedestrianDetector> pedestrianDetectors = controller.PedestrianDetectors;
    IEnumerable<int> collection1;
    if (pedestrianDetectors == null)
    {
      collection1 = (IEnumerable<int>) null;
    }
    else
    {
      IEnumerable<PedestrianDetector> source = ((IEnumerable<PedestrianDetector>) pedestrianDetectors).Where<PedestrianDetector>((Func<PedestrianDetector, bool>) (pd => pd.PedDetPort > 0));
      collection1 = source.Select<PedestrianDetector, int>((Func<PedestrianDetector, int>) (pd => pd.PedDetPort));
    }
    SignalPortValidator.AddPorts(hashSet2, collection1);
    // Preempt and transit inputs are combined, and an input is kept if any of its three ports is
    // positive. AddPorts then drops the non-positive ones, so Presence 4, CheckIn 0 and CheckOut 7
    // add only 4 and 7.
    foreach (PRBCDetectorInput prbcDetectorInput in ((IEnumerable<PRBCDetectorInput>) ((IEnumerable<PRBCDetectorInput>) (controller.PreemptInputs ?? new List<PRBCDetectorInput>())).Concat<PRBCDetectorInput>((IEnumerable<PRBCDetectorInput>) (controller.TransitInputs ?? new List<PRBCDetectorInput>()))).Where<PRBCDetectorInput>((Func<PRBCDetectorInput, bool>) (inp => inp.PresenceDetectorPort > 0 || inp.CheckInDetectorPort > 0 || inp.CheckOutDetectorPort > 0)))
      SignalPortValidator.AddPorts(set, (IEnumerable<int>) new int[3]
      {
        prbcDetectorInput.PresenceDetectorPort,
        prbcDetectorInput.CheckInDetectorPort,
        prbcDetectorInput.CheckOutDetectorPort
      });
    return set;
  }

  /// <summary>
  /// Unions the integer sequences returned by eight getters across the schedule, trip store,
  /// calibration and analysis settings; duplicates collapse in the set.
  /// </summary>
  private static HashSet<int> CollectPorts(ProjectModel tscSettings)
  {
    HashSet<int> set = new HashSet<int>();
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetScheduleData().hff());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetTripStore().kkb());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetCalibration().ftz());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetCalibration().fua());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetCalibration().fub());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetAnalysisSettings().hmc());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetAnalysisSettings().hmd());
    SignalPortValidator.AddPorts(set, (IEnumerable<int>) tscSettings.GetAnalysisSettings().hme());
    return set;
  }

  /// <summary>
  /// A null sequence is ignored, and only values above zero are added, so zero or a negative number
  /// never counts as a defined port.
  /// </summary>
  private static void AddPorts(HashSet<int> ports, IEnumerable<int> newPorts)
  {
    if (newPorts == null)
      return;
    HashSet<int> hashSet = ports;
    IEnumerable<int> collection = newPorts.Where<int>((Func<int, bool>) (p => p > 0));
    hashSet.UnionWith(collection);
  }

  private sealed partial class ControllerContext
  {
    /// <summary>
    /// Controller kind label, set in GetControllerFilePath according to the signal type.
    /// </summary>
    public string Kind;
  }
}
