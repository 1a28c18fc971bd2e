/*
 * Writes freeway segments to a tab-separated text file: one header line, then one row per segment,
 * with numbers formatted in the invariant culture. ExportLinks checks its arguments, builds each
 * row from the segment's getters and joins the fields with tabs. Only the segment type text passes
 * through EscapeField, which quotes a field when it holds a separator or a quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuickGraph;
using QuickGraph.Algorithms.ShortestPath;
using QuickGraph.Collections;
using System.IO;
using System.Windows;
using Clipper2Lib;
using System.Diagnostics.Eventing.Reader;


public static class CsvExporter
{
    public static void ExportLinks(string filePath, IList<FreewaySegment2> segments)
    {
        bool isPathMissing = string.IsNullOrWhiteSpace(filePath);
        if (isPathMissing)
        {
            throw new ArgumentException("文件路径不能为空。", "filePath");
        }
        bool isListMissing = segments == null;
        if (isListMissing)
        {
            throw new ArgumentNullException(StringTable.Lookup(114355319));
        }
        // The file is created or overwritten, since append is false, and written as UTF-8 with a
        // byte order mark. The using block flushes and closes the writer even if a segment getter
        // throws, so the rows already written stay in the file.
        using (StreamWriter streamWriter = new StreamWriter(filePath, false, new UTF8Encoding(true)))
        {
            streamWriter.WriteLine("NO	NodeNo	LinkNo	LinkID	CoordX	CoordY	Type	Lanes	LegLength3	LegLength	NumOutLinks	NumInLinks	Length");
            foreach (FreewaySegment2 current in segments)
            {
                // Each row has 13 fields, matched by position to the 13 header names.
                // InvariantCulture keeps a dot as the decimal separator whatever the machine's
                // locale.
                streamWriter.WriteLine(string.Join("\t", new string[]
                {
                    current.GetLaneNumber().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetStartLane().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetEndLane().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.LinkID.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetStartX().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetStartY().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    EscapeField(current.SegmentType.ToString()),
                    current.GetPointCount().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetEndX().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetEndY().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetControlX().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetControlY().ToString(System.Globalization.CultureInfo.InvariantCulture),
                    current.GetLength().ToString(System.Globalization.CultureInfo.InvariantCulture)
                }));
            }
        }
    }




    /// <summary>
    /// Quotes a field when it contains a tab, Environment.NewLine, a double quote or a comma, and
    /// doubles each inner quote, so a"b becomes "a""b". Null or empty input gives an empty string,
    /// and plain text is returned unchanged.
    /// </summary>
    internal static string EscapeField(string value)
    {
        bool needsQuoting;
        bool isEmpty = string.IsNullOrEmpty(value);
        string result;
        if (isEmpty)
        {
            result = string.Empty;
        }
        else
        {
            needsQuoting = (value.Contains("\t") || value.Contains(Environment.NewLine) || value.Contains("\"") || value.Contains(",") );
            bool isPlain = !needsQuoting;
            if (isPlain)
            {
                result = value;
            }
            else
            {
                result = "\"" + value.Replace("\"", "\"\"") + "\"";
            }
        }
        return result;
    }
}
