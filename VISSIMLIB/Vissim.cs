using System.Runtime.InteropServices;

namespace VISSIMLIB;

/// <summary>
/// The simulator's application class: new Vissim() starts it. The host program is not part of the
/// build, so the coclass names its stand-in in stubs/Vissim.
/// </summary>
[ComImport]
[Guid("B4773EA4-2374-4579-ACD6-125FA796B836")]
[CoClass(typeof(StandIn.StandInVissim))]
public interface Vissim : IVissim
{
}
