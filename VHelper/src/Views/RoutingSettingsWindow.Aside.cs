/*
 * Moved aside unchanged from RoutingSettingsWindow (out of the build): every call of a RouteBuilder3
 * method whose body stands nowhere (ApplyReplacementRules, ComputeRoutes, ImportCompositions,
 * ImportVehicleInputs, ImportRoutingDecisions twice, ImportPaths, CalculateBetween,
 * ParseImportText, ParseExportText, ValidateData), and the missing-link counts of the link-closure
 * and destination override rules, written against another version of those rule records.
 * RoutingSettingsWindow.StandIns.cs declares each as a partial method; each piece says what the
 * window does while it is out. (ImportPathsAside hands its Task out through ref instead of
 * awaiting it, so the caller still awaits the import before hiding its progress panel.)
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class RoutingSettingsWindow
    {
        // Moved aside: LinkClosureRule carries OriginLinkId and ClosedLinkIds, not LinkId (another
        // version of the rule records), and which link is meant can't be told. Until built, no
        // link-closure rule counts as naming a missing link.
        static partial void CountMissingClosureLinksAside(RoutingGenerationSettings settings, VISSIMNetwork network, ref int count)
        {
            Func<RoutingGenerationSettings, VISSIMNetwork, int> getReferenceCount = (settings, network) => settings?.LinkClosureRules.Count(rule =>
                                                         rule != null && !AutogenerateReferencesLink(network, rule.LinkId))
                                                     ?? 0;
            count = getReferenceCount(settings, network);
        }

        // Moved aside: DestinationOverrideRule carries OriginLinkId, OriginalDestinationLinkId and
        // NewDestinationLinkId, not LinkId/EntrypointLinkId (another version of the rule records),
        // and which two are meant can't be told. Until built, no destination rule counts as naming
        // a missing link.
        static partial void CountMissingDestinationLinksAside(RoutingGenerationSettings settings, VISSIMNetwork network, ref int count)
        {
            Func<RoutingGenerationSettings, VISSIMNetwork, int> getReferenceCount = (settings, network) => settings?.DestinationOverrideRules.Count(rule
                                                         => rule != null
                                                         && (!AutogenerateReferencesLink(network, rule.LinkId)
                                                         || !AutogenerateReferencesLink(network, rule.EntrypointLinkId)))
                                                     ?? 0;
            count = getReferenceCount(settings, network);
        }

        // Moved aside: RouteBuilder3 has no ApplyReplacementRules (its body stands nowhere). Until built, Apply
        // checks the rules and the network and then does nothing.
        partial void ApplyReplacementRulesAside()
        {
                string result = this.CreateRouteBuilder().ApplyReplacementRules(this._cfg);
                if (string.IsNullOrEmpty(result))
                {
                    MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924542402));
                }
                else
                {
                    this._messages.ConfirmYesNo(result);
                }
        }

        // Moved aside: RouteBuilder3 has no ComputeRoutes (its body stands nowhere). Until built, Compute checks the
        // rules and the network and then does nothing.
        partial void ComputeRoutesAside()
        {
                ValidationReport4 report = this.CreateRouteBuilder().ComputeRoutes(this._cfg);
                this._messages.ConfirmYesNo(report.GetTitle());
                if (report.IsValid() && Settings.Default.HighlightRoute)
                {
                    this.GetProjectContext().RefreshView();
                }
        }

        // Moved aside: RouteBuilder3 has no ImportCompositions (its body stands nowhere). Until built, the
        // composition imports read nothing and report nothing.
        partial void ImportCompositionsAside(IEnumerable<SpreadsheetSource> sources)
        {
            SummaryReport summary = this.CreateRouteBuilder().ImportCompositions(sources, this.ReportStatus);
            this._messages.ConfirmYesNo(summary.BuildCountSummary());
            if (summary.SumFirstValues() + summary.SumSecondValues() > 0)
            {
                this.GetProjectContext().ShowTrafficCompositions();
            }
        }

        // Moved aside: RouteBuilder3 has no ImportVehicleInputs (its body stands nowhere). Until built, the
        // vehicle-input imports read nothing; the host is still told that inputs changed.
        partial void ImportVehicleInputsAside(IEnumerable<SpreadsheetSource> sources)
        {
            SummaryReport summary = this.CreateRouteBuilder().ImportVehicleInputs(
                sources, InputThirdRadio.IsChecked.GetValueOrDefault(), this.ReportStatus);
            this._messages.ConfirmYesNo(summary.BuildTotalSummary());
        }

        // Moved aside: RouteBuilder3 has no ImportRoutingDecisions (its body stands nowhere). Until built, the
        // routing-decision import from files stops after the file choice.
        async partial void ImportRoutingDecisionFilesAside(string[] files)
        {
            await this.RunRouteBuilderAsync(CompositionBusy,
                builder => builder.ImportRoutingDecisions(files.Select(SpreadsheetSource.ForFile), default(System.Threading.CancellationToken)));
        }

        // Moved aside: RouteBuilder3 has no ImportRoutingDecisions (its body stands nowhere). Until built, the
        // routing-decision import from workbook ranges stops after the ranges are read.
        async partial void ImportRoutingDecisionRangesAside(List<SpreadsheetSource> sources)
        {
            await this.RunRouteBuilderAsync(InputsBusy,
                builder => builder.ImportRoutingDecisions(sources, default(System.Threading.CancellationToken)));
        }

        // Moved aside: RouteBuilder3 has no ImportPaths (its body stands nowhere). Until built, the decision-path
        // and path imports show and hide their progress panel and import nothing.
        partial void ImportPathsAside(string[] files, ImportKind kind, Progress<PathDescriptor> progress, Xceed.Wpf.Toolkit.BusyIndicator busyIndicator, ref Task import)
        {
            import = this.RunRouteBuilderAsync(busyIndicator,
                    builder => builder.ImportPaths(files, kind, progress, default(System.Threading.CancellationToken)));
        }

        // Moved aside: RouteBuilder3 has no CalculateBetween (its body stands nowhere). Until built, Calculate does
        // nothing once its checks pass.
        partial void CalculateBetweenAside()
        {
                ValidationReport4 report = this.CreateRouteBuilder().CalculateBetween(FromNumBox.Text, ToNumBox.Text);
                MessageBox.Show(this, report.GetTitle(), Title, MessageBoxButton.OK, MessageBoxImage.Information);
                if (!report.IsShown()) return;

                this.GetProjectContext().RefreshRouting();
                if (report.IsValid() && Settings.Default.ShowRouting)
                {
                    this.GetProjectContext().RefreshView();
                }
        }

        // Moved aside: RouteBuilder3 has no ParseImportText (its body stands nowhere). Until built, parsing the pasted text does
        // nothing.
        partial void ParseImportTextAside()
        {
                ValidationReport4 report = this.CreateRouteBuilder().ParseImportText(ImportTextBox.Text);
                this.ShowReport(report);
        }

        // Moved aside: RouteBuilder3 has no ParseExportText (its body stands nowhere). Until built, parsing the pasted text does
        // nothing.
        partial void ParseExportTextAside()
        {
                ValidationReport4 report = this.CreateRouteBuilder().ParseExportText(ExportTextBox.Text);
                this.ShowReport(report);
        }

        // Moved aside: RouteBuilder3 has no ValidateData (its body stands nowhere). Until built, Validate does
        // nothing once the network check passes.
        partial void ValidateDataAside()
        {
                ValidationReport4 report = this.CreateRouteBuilder().ValidateData();
                if (report.IsValid())
                {
                    this.GetProjectContext().RefreshRouting();
                    this._messages.ConfirmYesNo(report.GetTitle());
                }
        }
    }
}
