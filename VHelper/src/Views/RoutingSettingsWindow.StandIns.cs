/*
 * Partial-method stand-ins for the RoutingSettingsWindow pieces moved aside into
 * RoutingSettingsWindow.Aside.cs (out of the build). The two missing-link counters feed the
 * override table's GetReferenceCount and count nothing while their pieces are aside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VHelper;

namespace Views
{
    public sealed partial class RoutingSettingsWindow
    {
        private static int CountMissingClosureLinks(RoutingGenerationSettings settings, VISSIMNetwork network)
        {
            int count = 0;
            CountMissingClosureLinksAside(settings, network, ref count);
            return count;
        }

        private static int CountMissingDestinationLinks(RoutingGenerationSettings settings, VISSIMNetwork network)
        {
            int count = 0;
            CountMissingDestinationLinksAside(settings, network, ref count);
            return count;
        }

        static partial void CountMissingClosureLinksAside(RoutingGenerationSettings settings, VISSIMNetwork network, ref int count);

        static partial void CountMissingDestinationLinksAside(RoutingGenerationSettings settings, VISSIMNetwork network, ref int count);

        partial void ApplyReplacementRulesAside();

        partial void ComputeRoutesAside();

        partial void ImportCompositionsAside(IEnumerable<SpreadsheetSource> sources);

        partial void ImportVehicleInputsAside(IEnumerable<SpreadsheetSource> sources);

        partial void ImportRoutingDecisionFilesAside(string[] files);

        partial void ImportRoutingDecisionRangesAside(List<SpreadsheetSource> sources);

        partial void ImportPathsAside(string[] files, ImportKind kind, Progress<PathDescriptor> progress, Xceed.Wpf.Toolkit.BusyIndicator busyIndicator, ref Task import);

        partial void CalculateBetweenAside();

        partial void ParseImportTextAside();

        partial void ParseExportTextAside();

        partial void ValidateDataAside();
    }
}
