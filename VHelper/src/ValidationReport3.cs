/*
 * Collects the outcome of a target check and turns it into one Status line. It holds a value grid,
 * an error code and message, targets reported missing, and targets paired with a named issue. The
 * two lists are readonly and are filled through their getters.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class ValidationReport3
{
    private double[,] values;
    private int errorCode;
    private string message;
    private readonly List<TargetCounter> items = new List<TargetCounter>();
    private readonly List<KeyValuePair<TargetCounter, string>> namedIssues = new List<KeyValuePair<TargetCounter, string>>();

    public double[,] Values
    {
        get { return values; }
        set { values = value; }
    }

    public List<TargetCounter> GetItems()
    {
        return items;
    }

    public List<KeyValuePair<TargetCounter, string>> GetNamedIssues()
    {
        return namedIssues;
    }

    public int GetErrorCode()
    {
        return errorCode;
    }

    public void SetErrorCode(int value)
    {
        errorCode = value;
    }

    public string GetMessage()
    {
        return message;
    }

    public void SetMessage(string value)
    {
        message = value;
    }

    public string Status
    {
        get
        {
            // A message overrides everything else, so missing targets and issues are hidden while
            // one is set.
            if (!string.IsNullOrEmpty(GetMessage()))
                return "Error: " + GetMessage();
            if (GetItems().Count == 0 && GetNamedIssues().Count == 0)
                return string.Empty;
            // For example, missing A and B plus the issue "no data" on C gives "Missing 2 targets
            // (A, B), Target C: no data". A single missing target drops the plural s. The comma
            // before an issue is added only once the text is non-empty.
            string text = GetItems().Count > 0
                ? "Missing " + GetItems().Count.ToString() + " target" + (GetItems().Count == 1 ? string.Empty : "s") + " (" + string.Join(", ", GetItems().Select(item => item.Name)) + ")"
                : string.Empty;
            foreach (KeyValuePair<TargetCounter, string> issue in GetNamedIssues())
            {
                text = text + (text.Length > 0 ? ", " : string.Empty) + "Target " + issue.Key.Name + ": " + issue.Value;
            }
            return text;
        }
    }
}
