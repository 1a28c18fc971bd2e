/*
 * Gathers counters and free-text notes for one validated source and formats them as a plain-text
 * report or a one-line summary. Callers set each counter and add notes through the list that
 * GetNotes returns. BuildReport and HasIssues ignore blank notes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

internal sealed class ValidationReport2
{
    private readonly string _sourceName;
    private readonly string _sourcePath;
    private int _errorCount;
    private int _warningCount;
    private int _skippedCount;
    private int _missingCount;
    private int _invalidCount;
    private int _duplicateCount;
    /// <summary>
    /// Callers add notes to this list directly through GetNotes. Blank entries are kept but never
    /// shown.
    /// </summary>
    private readonly List<string> _notes = new List<string>();

    internal ValidationReport2(string sourceName, string sourcePath)
    {
        _sourceName = sourceName;
        _sourcePath = sourcePath;
    }

    internal string GetSourceName()
    {
        return _sourceName;
    }

    internal string GetSourcePath()
    {
        return _sourcePath;
    }

    internal int GetErrorCount()
    {
        return _errorCount;
    }

    internal void SetErrorCount(int value)
    {
        _errorCount = value;
    }

    internal int GetWarningCount()
    {
        return _warningCount;
    }

    internal void SetWarningCount(int value)
    {
        _warningCount = value;
    }

    internal int GetSkippedCount()
    {
        return _skippedCount;
    }

    internal void SetSkippedCount(int value)
    {
        _skippedCount = value;
    }

    internal int GetMissingCount()
    {
        return _missingCount;
    }

    internal void SetMissingCount(int value)
    {
        _missingCount = value;
    }

    internal int GetInvalidCount()
    {
        return _invalidCount;
    }

    internal void SetInvalidCount(int value)
    {
        _invalidCount = value;
    }

    internal int GetDuplicateCount()
    {
        return _duplicateCount;
    }

    internal void SetDuplicateCount(int value)
    {
        _duplicateCount = value;
    }

    internal List<string> GetNotes()
    {
        return _notes;
    }

    private List<string> GetVisibleNotes()
    {
        return GetNotes().Where(note => !string.IsNullOrWhiteSpace(note)).ToList();
    }

    /// <summary>
    /// The header holds the source name, the path and the time, followed by all six counters. The
    /// notes block, with an 80-dash rule, appears only when at least one note is not blank. The
    /// trailing line break is trimmed.
    /// </summary>
    internal string BuildReport(DateTime generatedAt)
    {
        var builder = new StringBuilder();
        builder.AppendLine(GetSourceName());
        builder.AppendLine("Source: " + GetSourcePath());
        // A custom format pattern keeps the date and time order fixed, whatever the culture.
        builder.AppendLine("Generated: " + generatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture));
        builder.AppendLine();
        builder.AppendLine(string.Format("Errors: {0}", GetErrorCount()));
        builder.AppendLine(string.Format("Warnings: {0}", GetWarningCount()));
        builder.AppendLine(string.Format("Skipped: {0}", GetSkippedCount()));
        builder.AppendLine(string.Format("Missing: {0}", GetMissingCount()));
        builder.AppendLine(string.Format("Invalid: {0}", GetInvalidCount()));
        builder.AppendLine(string.Format("Duplicates: {0}", GetDuplicateCount()));

        var notes = GetVisibleNotes();
        if (notes.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Notes:");
            builder.AppendLine(new string('-', 80));
            foreach (var note in notes)
            {
                builder.AppendLine(note);
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Shows warnings, skipped and invalid counts only. Errors, missing and duplicates are left
    /// out.
    /// </summary>
    internal string GetSummary()
    {
        return string.Format(CultureInfo.CurrentCulture, "Warnings: {0}, skipped: {1}, invalid: {2}",
            GetWarningCount(), GetSkippedCount(), GetInvalidCount());
    }

    internal bool HasIssues()
    {
        // The && binds tighter than ||, so notes count only when the error count is zero. Errors
        // and warnings on their own never count as issues. Example: 2 errors plus notes, with
        // every other count at 0, gives false.
        return GetSkippedCount() > 0 || GetMissingCount() > 0 || GetInvalidCount() > 0 || GetDuplicateCount() > 0 ||
            GetErrorCount() == 0 && GetVisibleNotes().Count > 0;
    }
}
