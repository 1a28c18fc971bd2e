using System;
using System.Windows;

/// <summary>
/// Names a worksheet range together with an optional callback that receives text.
/// </summary>
public sealed class WorksheetRangeBinding
{
    /// <summary>
    /// Gets or sets the worksheet name.
    /// </summary>
    public string WorksheetName { get; set; }

    /// <summary>
    /// Gets or sets the worksheet range address.
    /// </summary>
    public string RangeAddress { get; set; }

    private Action<string> callback;

    /// <summary>
    /// Returns the callback.
    /// </summary>
    public Action<string> GetCallback()
    {
        return callback;
    }

    /// <summary>
    /// Sets the callback.
    /// </summary>
    public void SetCallback(Action<string> value)
    {
        callback = value;
    }
}
