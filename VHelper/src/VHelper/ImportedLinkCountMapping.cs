/*
 * Defines browser rows for imported link counts and imported origin-destination trip records; both
 * are plain property bags filled by callers.
 */
using System;
using System.Collections.Generic;
using System.Linq; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows; using System.Windows.Controls; using System.Windows.Media;
using Microsoft.Win32;

namespace VHelper {
  public sealed class ImportedLinkCountBrowserRow {
    /// <summary>
    /// Keys use the default case-sensitive string comparison, and a null value lets a column hold
    /// no count instead of zero.
    /// </summary>
    public System.Collections.Generic.IDictionary<string, System.Nullable<int>> CountValues { get; set; } = new System.Collections.Generic.Dictionary<string, System.Nullable<int>>();
    public long ID { get; set; }
    public string Name { get; set; }
    public string LinkType { get; set; }
  }
  public sealed class ImportedStreetLightODBrowserRow {
    public string SourceFile { get; set; }
    public string SourcePath { get; set; }
    public string Worksheet { get; set; }
    public string OriginZone { get; set; }
    public string DestinationZone { get; set; }
    public string DayType { get; set; }
    public string DayPart { get; set; }
    public double Trips { get; set; }
  }
}
