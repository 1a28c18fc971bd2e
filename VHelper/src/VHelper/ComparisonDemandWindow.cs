/*
 * Holds a demand time window in seconds and raises change notifications for data binding. Start
 * and End have separate setters, but setting Start also resets End to one hour later and raises
 * events for both properties.
 */
using System.ComponentModel;

namespace VHelper;

/// <summary>Demand time slice in seconds; setting Start moves End to one hour later.</summary>
public sealed class ComparisonDemandWindow : INotifyPropertyChanged
{
    public ComparisonDemandWindow(int start, int end)
    {
        _start = start;
        _end = end;
    }

    private int _start;

    public int Start
    {
        get => _start;
        set
        {
            if (_start == value) return;
            _start = value;
            // A Start of 25200 sets End to 28800 and overwrites any custom length. Set End
            // afterwards to get a window of a different length.
            _end = value + 3600;
            Changed(nameof(Start));
            Changed(nameof(End));
        }
    }

    private int _end;

    public int End
    {
        get => _end;
        set
        {
            if (_end == value) return;
            _end = value;
            Changed(nameof(End));
        }
    }

    private string _routingSummary = string.Empty;

    /// <summary>Routing summary text for the demand window.</summary>
    public string RoutingSummary
    {
        get => _routingSummary;
        set { if (_routingSummary == value) return; _routingSummary = value; Changed(nameof(RoutingSummary)); }
    }

    internal void CopyFrom(ComparisonDemandWindow other)
    {
        // Start is copied first because its setter resets End. Copying End second restores the
        // other window's exact length. RoutingSummary is not copied.
        Start = other.Start;
        End = other.End;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Changed(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
