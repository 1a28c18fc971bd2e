/*
 * Lists the route segments whose markers carry a given number, across every signal control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using VISSIMLIB;

sealed partial class NetworkEditor
{
    /// <summary>
    /// The first enumeration is materialised with ToList before it is walked. Each segment's iyi
    /// action, once invoked, sets HasDetectorConflict on Network2 and uses marker.vte as the
    /// conflict distance.
    /// </summary>
    private IEnumerable<RouteSegment> RouteSegmentEnumerator(int number) { foreach (var signal in ConflictMarkerRules.SignalControls) foreach (var item in signal.__n7f5e2cea094e01880ce732a3(this.Network2()).ToList()) foreach (var marker in signal.__n7f5e2cea094e01880ce732a3(item)) if (marker.vtd == number) yield return new RouteSegment { iya = signal.Name, iyb = signal.tms(), iyc = item.Number, iyd = number, iye = marker.vte, iyf = signal.__n7f5e2cea094e01880ce732a3(item), iyg = marker.vtf, iyh = marker.vtg, iyi = command => { this.Network2().HasDetectorConflict = true; this.Network2().Distance2Conflict = marker.vte; }, iyj = signal }; }
}
