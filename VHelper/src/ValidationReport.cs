/*
 * Collects the outcome of one titled, numbered validation run: error, missing, skipped and unknown
 * counts, free-text notes and review warnings. The counts can be set only inside the assembly.
 * HasIssues reduces them to a single flag, and Summary renders them as multi-line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed partial class ValidationReport
{
    internal ValidationReport(string title)
    {
        Title = title;
    }

    public string Title { get; }

    public int Number { get; internal set; }

    public int ErrorCount { get; internal set; }

    public int MissingCount { get; internal set; }

    public int SkippedCount { get; internal set; }

    public List<string> Notes { get; } = new List<string>();

    public List<ReviewIssue> Warnings { get; } = new List<ReviewIssue>();

    public int UnknownCount { get; internal set; }

    /// <summary>
    /// True when any counter is positive; notes and warnings never change it. For example,
    /// ErrorCount 0 and SkippedCount 1 give true.
    /// </summary>
    public bool HasIssues
    {
        get { return ErrorCount > 0 || MissingCount + SkippedCount + UnknownCount > 0; }
    }

    public string Summary
    {
        get
        {
            var builder = new StringBuilder();
            builder.AppendFormat(RuntimeGuard.Lookup(1924380126), Number, Title, ErrorCount);
            builder.AppendLine();
            builder.AppendFormat(RuntimeGuard.Lookup(1924379936), MissingCount, SkippedCount);
            // The notes section is added only when there are notes. The second AppendLine leaves a
            // blank line before its heading, and each note passes through FormatNote and gets its
            // own line.
            if (Notes.Count > 0)
            {
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine(RuntimeGuard.Lookup(1924380026));
                builder.Append(string.Join(Environment.NewLine, Notes.Select(FormatNote)));
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// One note as a list item: a dash before its first line, later lines of a multi-line note
    /// indented under it.
    /// </summary>
    private static string FormatNote(string note)
    {
        string[] lines = (note ?? string.Empty).Replace("\r\n", "\n").Split('\n');
        return "- " + string.Join(Environment.NewLine + "  ", lines);
    }
}
