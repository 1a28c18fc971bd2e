/*
 * The two signal checks of VISSIMNetwork.Import.cs, as partial methods: the Synchro signal comparison
 * (SynchroSignalImporter, VeloPLUS.NET.cs) and the detector-port check (SignalControllerValidator).
 * This file builds once those two classes do; until then the calls in VISSIMNetwork.Import.cs do nothing.
 */
namespace VHelper
{
  public partial class VISSIMNetwork
  {
    partial void SynchronizeSignals(SynchroNetwork synoNet, string folder, int workingPeriodStart, VISSIMDiagnosticIssues issues, string symfileShort)
    {
      SynchroSignalImporter.SynchronizeNetwork(this, synoNet, folder, workingPeriodStart, issues, symfileShort);
    }

    partial void ValidateDetectorPorts(string projectDirectory, VISSIMDiagnosticIssues issues)
    {
      new SignalControllerValidator(this, projectDirectory, issues).Validate();
    }
  }
}
