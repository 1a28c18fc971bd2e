/*
 * Holds one run's VISSIM file, layout file and remove-results flag for data binding.
 * PropertyChanged is raised only when a value actually changes. BeginEdit snapshots the values,
 * EndEdit discards the snapshot and CancelEdit restores it through the setters.
 */
using System.Collections.Generic;
using System.ComponentModel;

public sealed class RunSettings : INotifyPropertyChanged, IEditableObject
{
    private string vissimFile;

    private string layoutFile;

    private RunSettings backup;

    /// <summary>
    /// Starts true, so the parameterless constructor keeps run results removal on.
    /// </summary>
    private bool removeRunResults = true;

    public RunSettings()
    {
    }

    public RunSettings(string vissimFile, string layoutFile, bool removeRunResults)
    {
        VISSIMFile = vissimFile;
        LayoutFile = layoutFile;
        RemoveRunResults = removeRunResults;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void SetField<T>(ref T field, T value, string propertyName)
    {
        // Setting an equal value changes nothing and raises no event.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void BeginEdit()
    {
        // A second BeginEdit before EndEdit or CancelEdit keeps the first snapshot.
        if (backup == null)
        {
            backup = new RunSettings(VISSIMFile, LayoutFile, RemoveRunResults);
        }
    }

    public void EndEdit()
    {
        backup = null;
    }

    public void CancelEdit()
    {
        // Without a pending snapshot, CancelEdit does nothing, so a second call after a cancel has
        // no effect.
        if (backup == null)
        {
            return;
        }

        RunSettings saved = backup;
        // The snapshot is cleared before restoring. The restore goes through the setters, so each
        // value that differs raises PropertyChanged.
        backup = null;
        VISSIMFile = saved.VISSIMFile;
        LayoutFile = saved.LayoutFile;
        RemoveRunResults = saved.RemoveRunResults;
    }

    public string VISSIMFile
    {
        get
        {
            return vissimFile;
        }
        set
        {
            SetField(ref vissimFile, value, RuntimeGuard.Lookup(1924488293));
        }
    }

    public string LayoutFile
    {
        get
        {
            return layoutFile;
        }
        set
        {
            SetField(ref layoutFile, value, RuntimeGuard.Lookup(1924140022));
        }
    }

    public bool RemoveRunResults
    {
        get
        {
            return removeRunResults;
        }
        set
        {
            SetField(ref removeRunResults, value, RuntimeGuard.Lookup(1924140001));
        }
    }

    public override string ToString()
    {
        // Concatenation turns a null file name into an empty string, so this never throws on unset
        // files.
        return RuntimeGuard.Lookup(1924139998) + VISSIMFile + RuntimeGuard.Lookup(1924139978) + LayoutFile + RuntimeGuard.Lookup(1924139809) + RemoveRunResults.ToString();
    }
}
