/*
 * Wraps one string, which is null until SetText (or SetLabel) is called; there are no checks.
 */
using System.Diagnostics;

public sealed partial class LabelHolder2
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string text;

  public string GetText() => this.text;

  public void SetText(string value) => this.text = value;
}
