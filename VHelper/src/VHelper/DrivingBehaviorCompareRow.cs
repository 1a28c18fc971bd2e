/*
 * Holds one parameter of a side-by-side comparison: its group, one value per compared column, and
 * a flag that the caller sets when the values differ.
 */
using System.IO; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows; using System.Windows.Controls;
using Microsoft.Win32;

namespace VHelper {
  public sealed class DrivingBehaviorCompareRow {
    public string Group { get; set; }
    public string Parameter { get; set; }
    public string[] Values { get; set; }
    public bool Differs { get; set; }
  }
}
