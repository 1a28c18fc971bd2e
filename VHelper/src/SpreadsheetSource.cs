/*
 * Describes where tabular count data comes from, either a whole CSV file or a named worksheet
 * range in a workbook, and hands that data out as text through OpenReader. A null worksheet name
 * is the one switch between the two kinds. HasWorksheet, Description, GetSourceKind and OpenReader
 * all branch on it, and only ForRange sets it. A worksheet range is flattened into tab-separated
 * lines, so both kinds can be read through the same TextReader path. The static address helpers
 * shift an A1-style cell reference by 1-based row and column offsets.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed class SpreadsheetSource
{
    private readonly string filePath;
    private readonly string sheetName;
    private readonly string range;

    private SpreadsheetSource(string path, string worksheetName, string rangeAddress)
    {
        filePath = path;
        sheetName = worksheetName;
        range = rangeAddress;
    }

    public string Path => filePath;

    public string WorksheetName => sheetName;

    public string RangeAddress => range;

    public bool HasWorksheet()
    {
        return WorksheetName != null;
    }

    public string Description
    {
        get
        {
            return HasWorksheet() ? "Sheet '" + WorksheetName + "' range " + RangeAddress : System.IO.Path.GetFileName(Path);
        }
    }

    public string GetSourceKind()
    {
        return HasWorksheet() ? "XLS" : "CSV";
    }

    public static SpreadsheetSource ForFile(string path)
    {
        return new SpreadsheetSource(path, null, null);
    }

    public static SpreadsheetSource ForRange(string path, string worksheetName, string rangeAddress)
    {
        return new SpreadsheetSource(path, worksheetName, rangeAddress);
    }

    /// <summary>
    /// The caller owns the returned reader and must dispose it. For a CSV source, a missing or
    /// unreadable file surfaces here as the StreamReader constructor's exception.
    /// </summary>
    public TextReader OpenReader()
    {
        return HasWorksheet() ? ReadWorksheet() : new StreamReader(Path);
    }

    private TextReader ReadWorksheet()
    {
        string fileName = System.IO.Path.GetFileName(Path);
        using (WorkbookReader workbookReader = WorkbookReader.Open(Path))
        {
            IXLRange cellRange = workbookReader.GetRange(WorksheetName, RangeAddress, fileName);
            int rowCount = cellRange.RowCount();
            int columnCount = cellRange.ColumnCount();
            if (rowCount == 0 || columnCount == 0)
            {
                throw new InvalidOperationException("Import definition " + Description + " in '" + fileName + "' does not contain any rows.");
            }

            // Every cell becomes one tab-separated field and every row becomes one line. Tabs and
            // line breaks inside cells are turned into spaces so they cannot split a field or a
            // row.
            List<string> rows = new List<string>(rowCount);
            bool containtsData = false;
            for (int row = 1; row <= rowCount; row++)
            {
                string[] columns = new string[columnCount];
                for (int column = 1; column <= columnCount; column++)
                {
                    string current = WorkbookReader.GetCellText(cellRange.Cell(row, column));
                    if (!string.IsNullOrWhiteSpace(current))
                    {
                        containtsData = true;
                    }

                    columns[column - 1] = current.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
                }

                rows.Add(string.Join("\t", columns));
            }

            // A range whose cells are all blank or whitespace is rejected with the same message as
            // a range with no rows or columns.
            if (!containtsData)
            {
                throw new InvalidOperationException("Import definition " + Description + " in '" + fileName + "' does not contain any rows.");
            }

            // The whole range is copied into a string before the using block disposes the
            // workbook, so the returned reader does not need the workbook to stay open.
            return new StringReader(string.Join(Environment.NewLine, rows));
        }
    }

    /// <summary>
    /// Offsets are 1-based, so an offset of 1 leaves that axis unchanged. For example, ("B3", 2, 3)
    /// gives column 2+3-1=4 and row 3+2-1=4, which is "D4". An offset below 1 or an address that
    /// cannot be parsed gives null.
    /// </summary>
    internal static string OffsetCellAddress(string address, int rowOffset, int columnOffset)
    {
        if (rowOffset <= 0 || columnOffset <= 0 || !TryParseCellAddress(address, out int row, out int column))
        {
            return null;
        }

        return ToColumnLetters(column + columnOffset - 1) + (row + rowOffset - 1);
    }

    private static bool TryParseCellAddress(string address, out int row, out int column)
    {
        row = 0;
        column = 0;
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        // Only the first cell of a range is used, with $ anchors and any sheet prefix removed, so
        // "Data!$C$5:D9" becomes "C5".
        string text = address.Split(':')[0].Trim().Replace("$", string.Empty);
        int sheetSeparator = text.LastIndexOf('!');
        if (sheetSeparator >= 0)
        {
            text = text.Substring(sheetSeparator + 1);
        }

        int i;
        for (i = 0; i < text.Length && char.IsLetter(text[i]); i++)
        {
            // Letters are read as base 26 with A as 1, so "AB" gives 1*26+2 = 28.
            column = (column * 26) + char.ToUpperInvariant(text[i]) - 65 + 1;
        }

        // Parsing fails when there are no leading letters or when nothing follows them.
        if (i == 0 || i >= text.Length)
        {
            return false;
        }

        return int.TryParse(text.Substring(i), out row) && row > 0 && column > 0;
    }

    private static string ToColumnLetters(int columnNumber)
    {
        StringBuilder stringBuilder = new StringBuilder();
        while (columnNumber > 0)
        {
            // Decrementing first gives base 26 without a zero digit. For 28: 27 gives 'B', then
            // 27/26 = 1 decrements to 0 and gives 'A', so the result is "AB". For 26 the result is
            // "Z".
            columnNumber--;
            stringBuilder.Insert(0, (char)(65 + columnNumber % 26));
            columnNumber /= 26;
        }

        return stringBuilder.ToString();
    }
}
