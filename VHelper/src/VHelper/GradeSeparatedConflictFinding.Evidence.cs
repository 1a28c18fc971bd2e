/*
 * Pairs a conflict area id with text describing its links and the evidence behind the finding.
 */
using System.Linq; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows;
using System.Xml.Schema;
using Microsoft.Win32;

namespace VHelper {
  internal sealed class GradeSeparatedConflictFinding {
    public long ConflictAreaID { get; set; }
    public string Links { get; set; }
    public string Evidence { get; set; }
  }
}
