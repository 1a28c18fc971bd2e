/*
 * Loads spreadsheet workbooks with ClosedXML from a memory copy of the file, and reads sheet
 * names, ranges and whole-number cells. Open copies the file under shared access into a
 * MemoryStream that the reader then owns, and Dispose releases the workbook before that stream.
 * ReadSheetNames first reads names straight from the zip package with LINQ to XML and falls back
 * to a full load through Open only when that fails. The static cell helpers build on each other:
 * TryGetInt and TryReadLongCell rely on TryGetLong, and TryReadLongCell logs and records an issue
 * for non-empty cells that hold no whole number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ClosedXML.Excel;
using VHelper;

/// <summary>
/// Reads a workbook from an in-memory copy of the file so that the file stays available to other programs.
/// </summary>
internal sealed class WorkbookReader : IDisposable
{
    /// <summary>
    /// Owned by this reader from construction, and disposed in Dispose after the workbook that
    /// reads from it.
    /// </summary>
    private readonly MemoryStream stream;

    private XLWorkbook workbook;

    private WorkbookReader(MemoryStream stream)
    {
        this.stream = stream;
        SetWorkbook(new XLWorkbook(this.stream));
    }

    public XLWorkbook GetWorkbook()
    {
        return workbook;
    }

    private void SetWorkbook(XLWorkbook value)
    {
        workbook = value;
    }

    /// <summary>
    /// Opens the workbook at the given path.
    /// </summary>
    public static WorkbookReader Open(string path)
    {
        MemoryStream buffer = new MemoryStream();
        try
        {
            // ReadWrite and Delete sharing let the file open even while another program holds it
            // for writing; the handle closes as soon as the bytes are copied.
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                file.CopyTo(buffer);
            }

            // CopyTo leaves the position at the end, so the copy is rewound for the workbook to
            // read from the first byte.
            buffer.Position = 0L;
            return new WorkbookReader(buffer);
        }
        catch
        {
            // On any failure, including content ClosedXML cannot parse, no reader took ownership
            // of the buffer, so it is released here and the exception is rethrown unchanged.
            buffer.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Returns the worksheet names of the workbook at the given path.
    /// </summary>
    public static List<string> ReadSheetNames(string path)
    {
        // Any non-null result, even an empty list, is returned as is; only null triggers the full
        // workbook load below.
        List<string> names = ReadSheetNamesFromPackage(path);
        if (names != null)
        {
            return names;
        }

        using (WorkbookReader reader = Open(path))
        {
            return reader.GetWorkbook().Worksheets.Select(sheet => sheet.Name).ToList();
        }
    }

    /// <summary>
    /// Reads the worksheet names directly from the package parts; returns null when that is not possible.
    /// </summary>
    private static List<string> ReadSheetNamesFromPackage(string path)
    {
        try
        {
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (ZipArchive archive = new ZipArchive(file, ZipArchiveMode.Read))
            {
                // Both package entries must exist; if either is missing, null sends the caller to
                // the ClosedXML fallback.
                ZipArchiveEntry workbookEntry = archive.GetEntry(RuntimeGuard.Lookup(1924372788));
                ZipArchiveEntry relationshipsEntry = archive.GetEntry(RuntimeGuard.Lookup(1924372770));
                if (workbookEntry == null || relationshipsEntry == null)
                {
                    return null;
                }

                XNamespace relationshipNamespace = RuntimeGuard.Lookup(1924372749);
                Dictionary<string, string> targets = new Dictionary<string, string>();

                using (Stream relationships = relationshipsEntry.Open())
                {
                    // Maps each relationship's id attribute to its target attribute; a repeated id
                    // keeps the last target read.
                    foreach (XElement relationship in XDocument.Load(relationships).Root.Elements())
                    {
                        targets[(string)relationship.Attribute(RuntimeGuard.Lookup(1924558696)) ?? string.Empty] =
                            (string)relationship.Attribute(RuntimeGuard.Lookup(1924625640)) ?? string.Empty;
                    }
                }

                List<string> names = new List<string>();
                using (Stream content = workbookEntry.Open())
                {
                    // Sheet elements are matched by local name only, whatever namespace they
                    // carry.
                    foreach (XElement sheet in XDocument.Load(content).Root.Descendants().Where(element => element.Name.LocalName == "sheet"))
                    {
                        string id = (string)sheet.Attribute(relationshipNamespace + RuntimeGuard.Lookup(1924531681));
                        string name = (string)sheet.Attribute(RuntimeGuard.Lookup(1924553860));
                        string target;
                        // A sheet is kept, in document order, only when it has a name and a
                        // relationship id, the id resolves to a target, and that target ends with
                        // the looked-up suffix by ordinal comparison.
                        if (name != null
                            && id != null
                            && targets.TryGetValue(id, out target)
                            && target.EndsWith(RuntimeGuard.Lookup(1924373175), StringComparison.Ordinal))
                        {
                            names.Add(name);
                        }
                    }
                }

                return names;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a range of the named worksheet.
    /// </summary>
    public IXLRange GetRange(string sheetName, string address, string context)
    {
        IXLWorksheet sheet;
        if (!GetWorkbook().Worksheets.TryGetWorksheet(sheetName, out sheet))
        {
            // A missing sheet fails with a message naming it, plus the context text when context
            // is not null.
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924373158) + sheetName + RuntimeGuard.Lookup(1924373136)
                + (context == null ? RuntimeGuard.Lookup(1924545334) : RuntimeGuard.Lookup(1924373134) + context + RuntimeGuard.Lookup(1924635941)));
        }

        try
        {
            return sheet.Range(address);
        }
        catch (Exception ex)
        {
            // An address ClosedXML rejects is rethrown naming address and sheet, with the original
            // exception kept as the inner exception.
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924373234) + address + RuntimeGuard.Lookup(1924373230) + sheetName + RuntimeGuard.Lookup(1924428917)
                + (context == null ? RuntimeGuard.Lookup(1924545334) : RuntimeGuard.Lookup(1924373192) + context + RuntimeGuard.Lookup(1924635941)), ex);
        }
    }

    /// <summary>
    /// Reads a whole number from a cell; reports a non-empty cell that holds no whole number.
    /// </summary>
    public static bool TryReadLongCell(IXLCell cell, string sheetName, string fieldName, Action<string> log, VISSIMNetwork network, out long value)
    {
        value = 0L;
        // Empty cells and cells with blank displayed text return false without any report.
        if (cell.IsEmpty() || string.IsNullOrWhiteSpace(cell.GetFormattedString(null)))
        {
            return false;
        }

        if (TryGetLong(cell, out value))
        {
            return true;
        }

        string text = cell.GetFormattedString(null).Trim();
        // Text longer than 40 characters is cut to its first 40 plus a looked-up suffix before it
        // goes into the log and the issue record.
        if (text.Length > 40)
        {
            text = text.Substring(0, 40) + RuntimeGuard.Lookup(1924530588);
        }

        int row = cell.Address.RowNumber;
        log?.Invoke(string.Format(RuntimeGuard.Lookup(1924373052), sheetName, row, fieldName, cell.Address, text));

        // The log callback and the network are both optional; a null skips that report, and the
        // method still returns false with value 0.
        if (network != null)
        {
            AppUtilities.AddIssueRecord(
                network,
                string.Format(RuntimeGuard.Lookup(1924373089), sheetName, row),
                string.Format(RuntimeGuard.Lookup(1924373065), fieldName, cell.Address, text),
                RuntimeGuard.Lookup(1924373383),
                default(Point),
                null,
                null,
                null,
                null,
                null,
                false,
                null,
                default(IssueSeverity),
                null);
        }

        return false;
    }

    /// <summary>
    /// Reads a whole number from a numeric or text cell.
    /// </summary>
    public static bool TryGetLong(IXLCell cell, out long value)
    {
        value = 0L;
        double number;
        if (cell.TryGetValue<double>(out number))
        {
            // A double passes only inside the long range and within 1e-06 of its rounded value;
            // for example 3.0000004 gives 3, while 2.5 fails.
            if (number < long.MinValue || number > long.MaxValue || Math.Abs(number - Math.Round(number)) > 1e-06)
            {
                return false;
            }

            value = Convert.ToInt64(Math.Round(number));
            return true;
        }

        // Cells that yield no double fall back to parsing their trimmed displayed text as an
        // invariant integer, so "42" or "-7" pass but "4,200" fails.
        return long.TryParse(cell.GetFormattedString(null)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Reads a whole number within the range of <see cref="int"/>.
    /// </summary>
    public static bool TryGetInt(IXLCell cell, out int value)
    {
        long number;
        // A whole number outside the int range, such as 3000000000, fails and leaves value at 0.
        bool ok = TryGetLong(cell, out number) && number >= int.MinValue && number <= int.MaxValue;
        value = ok ? Convert.ToInt32(number) : 0;
        return ok;
    }

    /// <summary>
    /// Returns the displayed text of a cell.
    /// </summary>
    public static string GetCellText(IXLCell cell)
    {
        if (cell == null)
        {
            return string.Empty;
        }

        if (cell.DataType == XLDataType.Number)
        {
            double number = cell.GetDouble();
            // Finite numbers use the looked-up format string in the current culture; NaN,
            // infinities and non-number cells use ClosedXML's formatted text.
            if (!double.IsNaN(number) && !double.IsInfinity(number))
            {
                return number.ToString(RuntimeGuard.Lookup(1924537021), CultureInfo.CurrentCulture);
            }
        }

        return cell.GetFormattedString(null) ?? string.Empty;
    }

    public void Dispose()
    {
        if (GetWorkbook() != null)
        {
            GetWorkbook().Dispose();
            // Clearing the field makes GetWorkbook return null afterwards and lets a second
            // Dispose skip the workbook.
            SetWorkbook(null);
        }

        if (stream != null)
        {
            stream.Dispose();
        }
    }
}
