/*
 * Holds the three counters of a discrepancy evaluation and turns them into a one-line German
 * summary. Callers set the counts through the setter overloads and then call Describe, which reads
 * them back through the getter overloads.
 */
using System.Diagnostics;

/// <summary>
/// <para type="Wichtig">Kenngrößenstatistik einer Abweichungsmatrix.</para>
/// <para type="en">Summary statistics of a discrepancy matrix.</para>
/// </summary>
internal sealed class RunSummary2
{
    /// <summary>
    /// <para type="Wichtig">Anzahl der Fahrzeugpaare, die als Abweichung gewertet wurden.</para>
    /// <para type="en">Number of vehicle pairs, that have been judged as a discrepancy.</para>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int runCount;

    /// <summary>
    /// <para type="Wichtig">Anzahl der verwendeten Fahrzeugpaare.</para>
    /// <para type="en">Number of used vehicle pairs.</para>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int baseCount;

    /// <summary>
    /// <para type="Wichtig">Anzahl der Fälle, die ohne Prüfung als Abweichung gewertet wurden.</para>
    /// <para type="en">Number of cases that have been judged as a discrepancy without a test.</para>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int extraCount;

    /// <summary>
    /// <para type="Wichtig">Erstellt die Kenngrößenstatistik einer neuen Abweichungsmatrix.</para>
    /// <para type="en">Creates the summary statistics of a new discrepancy matrix.</para>
    /// </summary>
    public RunSummary2() { }

    /// <summary>
    /// <para type="Wichtig">Ruft die Anzahl der als Abweichung gewerteten Fahrzeugpaare ab oder legt diese fest.</para>
    /// <para type="en">Gets or sets the number of vehicle pairs that have been judged as a discrepancy.</para>
    /// </summary>
    internal int RunCount() { return this.runCount; }

    internal void RunCount(int value) { this.runCount = value; }

    /// <summary>
    /// <para type="Wichtig">Ruft die Anzahl der verwendeten Fahrzeugpaare ab oder legt diese fest.</para>
    /// <para type="en">Gets or sets the number of used vehicle pairs.</para>
    /// </summary>
    internal int BaseCount() { return this.baseCount; }

    internal void BaseCount(int value) { this.baseCount = value; }

    /// <summary>
    /// <para type="Wichtig">Ruft die Anzahl der ohne Prüfung als Abweichung gewerteten Fälle ab oder legt diese fest.</para>
    /// <para type="en">Gets or sets the number of cases that have been judged as a discrepancy without a test.</para>
    /// </summary>
    internal int ExtraCount() { return this.extraCount; }

    internal void ExtraCount(int value) { this.extraCount = value; }

    /// <summary>
    /// Builds the summary text from the counters. The noun gets the plural suffix "en" for every
    /// RunCount other than 1, including 0. The checked total is BaseCount + ExtraCount. The
    /// "Davon…" clause appears only when ExtraCount &gt; 0. For example, RunCount 1, BaseCount 10
    /// and ExtraCount 2 give "1 Abweichung bei 12 geprüften Fahrzeugpaaren. Davon in 2 Fällen
    /// Abweichung ohne Prüfung." with the looked-up text appended. RunCount 0, BaseCount 5 and
    /// ExtraCount 0 give "0 Abweichungen bei 5 geprüften Fahrzeugpaaren." plus that text.
    /// </summary>
    internal string Describe() => $"{this.RunCount()} Abweichung{(this.RunCount() == 1 ? "" : "en")} bei {this.BaseCount() + this.ExtraCount()} geprüften Fahrzeugpaaren.{(this.ExtraCount() > 0 ? $" Davon in {this.ExtraCount()} Fällen Abweichung ohne Prüfung." : string.Empty)}{RuntimeGuard.Lookup(1924545334)}";
}
