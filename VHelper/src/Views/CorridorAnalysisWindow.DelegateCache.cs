/*
 * Lost bodies of the window's lambda cache, written from their call sites: the three network
 * clean-up buttons count what they would delete (vehicle compositions, vehicle inputs, static
 * routing decisions: the three clearers ClearCompositions, ClearVehicleInputs and
 * ClearStaticRoutings, in the buttons' order) and name it in the confirmation prompt. Vehicle
 * inputs are counted by input number, since the network keeps one entry per input and time
 * interval. A demand path is eligible for the HOT demand class when it is an express-lane path.
 * The O-D snapshot's day lists read the rows that are not null, their unit (day type) and
 * description (day part), and a zone counts for the matrix status when it has an O-D zone id, as
 * the other version's RefreshDayOptions and RebuildODMatrix read them (src/CorridorEditor,
 * Freeways_Editor_Window.xaml.cs, CorridorDemandWindow.CorridorsAndPaths.xaml.cs); DistanceMatrix.Build filters
 * on the same unit and description.
 */
using System.Linq;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow
    {
        private sealed partial class DelegateCache
        {
            internal int TargetMatrixResiduals(VISSIMNetwork network) => network.VehicleCompositions?.Count ?? 0;

            internal string TargetMatrixResiduals(VISSIMNetwork network, int count) => count == 1 ? "vehicle composition" : "vehicle compositions";

            internal int OriginNodeResiduals(VISSIMNetwork network) => network.VehicleInputs?.Keys.Select(key => key.Number).Distinct().Count() ?? 0;

            internal string OriginNodeResiduals(VISSIMNetwork network, int count) => count == 1 ? "vehicle input" : "vehicle inputs";

            internal int DestinationNodeResiduals(VISSIMNetwork network) => network.StaticRoutingDecisions?.Count ?? 0;

            internal string DestinationNodeResiduals(VISSIMNetwork network, int count) => count == 1 ? "static routing decision" : "static routing decisions";

            internal bool IsEligiblePath(FreewayPathDefinition path) => path != null && path.PathType == FreewayPathType.ExpressLanes;

            /// <summary>
            /// A corridor is eligible when one of its paths is an express-lane path. For an arterial
            /// corridor the window asks this of every corridor (HasEligibleDemandPaths).
            /// </summary>
            internal bool IsEligibleCorridor(FreewayCorridorDefinition corridor) => corridor?.Paths != null && corridor.Paths.Any(IsEligiblePath);

            internal bool IsUsableRow(ReportRow row) => row != null;

            internal string SelectDayType(ReportRow row) => row.Unit();

            internal string SelectDayPart(ReportRow row) => row.Description();

            internal bool IsCorridorZone(NetworkElement zone) => !string.IsNullOrWhiteSpace(zone.StreetLightZoneId);
        }
    }
}
