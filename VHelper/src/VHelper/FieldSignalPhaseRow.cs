/*
 * Holds one signal phase's observed timing statistics next to the model's values. Only
 * SplitDifference is derived; Status is set by the caller.
 */
using System.Collections.Generic;
using System.Linq; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace VHelper {
  public sealed class FieldSignalPhaseRow {
    public int Phase { get; set; }
    public int Cycles { get; set; }
    public double? GreenMean { get; set; }
    public double? GreenMin { get; set; }
    public double? GreenMax { get; set; }
    public double? YellowMean { get; set; }
    public double? AllRedMean { get; set; }
    public double? SplitMean { get; set; }
    public double? SplitMin { get; set; }
    public double? SplitMax { get; set; }
    public double? ModelSplit { get; set; }
    public double? ModelMaxSplit { get; set; }
    public double? ModelYellow { get; set; }
    public double? ModelAllRed { get; set; }
    /// <summary>
    /// Observed mean minus model split, or null if either is missing. For example, SplitMean 32 and
    /// ModelSplit 30 give 2, so a positive value means the observed split is longer.
    /// </summary>
    public double? SplitDifference { get { double? returns; returns = ModelSplit.HasValue && SplitMean.HasValue ? SplitMean.GetValueOrDefault() - ModelSplit.GetValueOrDefault() : (double?)null; return returns; } }
    public string Status { get; set; }
  }
}
