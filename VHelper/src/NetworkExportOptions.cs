/*
 * The network-side options of the calibration report document (ReportWriter.ExportDocument): when
 * it was made, the parameter and selection sentences, the excluded items with their volumes and the
 * settings listed by key. FromNetwork stamps the time; what the network itself contributes stands
 * nowhere, so ReadNetwork is a partial-method stand-in: until it is written the optional sentences
 * are left out, the exclusions table is skipped and the settings section shows its own fallback
 * paragraph.
 */
using System;
using System.Collections.Generic;

internal sealed partial class NetworkExportOptions
{
    internal DateTime GeneratedAt { get; set; } = DateTime.Now;
    internal string ParameterText { get; set; } = string.Empty;
    internal string SelectionText { get; set; } = string.Empty;
    internal List<Tuple<string, double>> ExcludedItems { get; set; } = new List<Tuple<string, double>>();
    internal List<Tuple<string, string>> Settings { get; set; } = new List<Tuple<string, string>>();

    internal static NetworkExportOptions FromNetwork(VHelper.VISSIMNetwork network)
    {
        NetworkExportOptions options = new NetworkExportOptions { GeneratedAt = DateTime.Now };
        if (network != null)
        {
            ReadNetwork(network, options);
        }
        return options;
    }

    static partial void ReadNetwork(VHelper.VISSIMNetwork network, NetworkExportOptions options);
}
