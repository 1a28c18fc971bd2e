/*
 * The companion file names of RbcControllerMapper: moved unchanged out of RbcControllerMapper.cs,
 * which stays out of the build, so that SupplyFileService can build them.
 */
using System;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// "{1}" marks where the controller file's stem is inserted by ReplaceFileStem.
    /// </summary>
    internal static bool HasWildcard(string fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName) && fileName.Contains("{1}");
    }

    /// <summary>
    /// Builds a companion file name next to the controller file. The "{1}" in the template is
    /// replaced by the controller file's stem, and its extension is kept. Example:
    /// "C:\net\ctl.json" with template "{1}_seed" gives "C:\net\ctl_seed.json". A template without
    /// "{1}" throws ArgumentException.
    /// </summary>
    internal static string ReplaceFileStem(string resolvedVapPath, string reportSeedDetectorFileName)
    {
        if (!HasWildcard(reportSeedDetectorFileName))
        {
            throw new ArgumentException(LocalizationHelper.GetLocalizedString("AppTimingFileResolver.ReportSeedFileNameMissingPlaceholder"));
        }

        string text = resolvedVapPath ?? string.Empty;
        // num is the start of the file name: one past the last separator, or 0 when there is none.
        int num = text.LastIndexOfAny(new char[2] { '\\', '/' }) + 1;
        // A "#1" reference without separators treats everything up to and including the next '#'
        // as the folder part. For example "#1#ctl.json" keeps "#1#" as the prefix.
        if (num == 0 && text.StartsWith("#1", StringComparison.Ordinal))
        {
            int num2 = text.IndexOf('#', 1);
            if (num2 > 0)
            {
                num = num2 + 1;
            }
        }

        string text2 = text.Substring(num);
        // The extension begins at the last dot. With no dot, the whole name is the stem and
        // nothing is appended after the template.
        int num3 = text2.LastIndexOf('.');
        string arg = ((num3 < 0) ? text2 : text2.Substring(0, num3));
        string arg2 = ((num3 < 0) ? string.Empty : text2.Substring(num3));
        return text.Substring(0, num) + reportSeedDetectorFileName.Replace("{1}", arg) + arg2;
    }
}
