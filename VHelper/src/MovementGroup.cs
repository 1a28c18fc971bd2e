/*
 * Holds a movement name with lists of protected phase, permitted phase and detector numbers.
 */
using System.Collections.Generic;

/// <summary>
/// The three lists are exposed by reference, so callers fill them directly.
/// </summary>
internal sealed class MovementGroup
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string movement;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<int> protectedPhases = new List<int>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<int> permittedPhases = new List<int>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<int> detectors = new List<int>();
    public MovementGroup(string a) { movement = a; }
    public string Movement { get { return movement; } }
    public List<int> Protected { get { return protectedPhases; } }
    public List<int> Permitted { get { return permittedPhases; } }
    public List<int> Detector { get { return detectors; } }
}
