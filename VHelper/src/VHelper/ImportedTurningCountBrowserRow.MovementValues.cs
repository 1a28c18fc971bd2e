/*
 * Holds one node's imported turning counts for a period, keyed by movement.
 */
using System;
using VHelper;
using System.Collections.Generic;
using System.Linq; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows; using System.Windows.Controls; using System.Windows.Media;
using Microsoft.Win32;

namespace VHelper {
  public sealed class ImportedTurningCountBrowserRow {
    /// <summary>
    /// Keys compare ordinal and case-insensitive, so differently cased movement names share one
    /// entry.
    /// </summary>
    public IDictionary<string, int?> MovementValues { get; set; } = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);
    public long NodeID { get; set; }
    public string Name { get; set; }
    public string Period { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
  }
}
