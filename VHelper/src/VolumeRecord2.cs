/*
 * Holds a count, a name, an enabled flag, a list of DTAMatrixBrowserCell items and a ratio; all
 * but the ratio are set once by the constructor through private setters.
 */
using System.Collections.Generic;

public sealed class VolumeRecord2
{
    private int count;
    private string name;
    private bool enabled;
    private List<VHelper.DTAMatrixBrowserCell> items;
    /// <summary>
    /// Ratio stays 0 until SetRatio is called and is the only value that can change after
    /// construction.
    /// </summary>
    private double ratio;

    public VolumeRecord2(int epoch, string timeString, bool ok)
    {
        this.SetCount(epoch);
        this.SetName(timeString);
        this.SetEnabled(ok);
        // Items start as an empty list, and GetItems returns this same list, so callers fill it in
        // place.
        this.SetItems(new List<VHelper.DTAMatrixBrowserCell>());
    }

    public int GetCount()
    {
        return this.count;
    }

    private void SetCount(int value)
    {
        this.count = value;
    }

    public string GetName()
    {
        return this.name;
    }

    private void SetName(string value)
    {
        this.name = value;
    }

    public bool IsEnabled()
    {
        return this.enabled;
    }

    private void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public List<VHelper.DTAMatrixBrowserCell> GetItems()
    {
        return this.items;
    }

    private void SetItems(List<VHelper.DTAMatrixBrowserCell> value)
    {
        this.items = value;
    }

    public double GetRatio()
    {
        return this.ratio;
    }

    public void SetRatio(double value)
    {
        this.ratio = value;
    }
}
