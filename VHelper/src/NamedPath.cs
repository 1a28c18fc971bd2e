/*
 * Pairs an optional path ID, fixed at construction, with a name that notifies bound views when it
 * changes.
 */
using System;
using System.ComponentModel;

public sealed class NamedPath : INotifyPropertyChanged
{
    private string name;

    public NamedPath(int? pathId, string pathName)
    {
        PathId = pathId;
        Name = pathName;
    }

    public int? PathId { get; private set; }

    public string Name
    {
        get
        {
            return name;
        }
        // Only an ordinal change raises PropertyChanged, so assigning the same text stays silent.
        // The assignment in the constructor runs before any handler can have subscribed.
        set
        {
            if (!string.Equals(name, value, StringComparison.Ordinal))
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
