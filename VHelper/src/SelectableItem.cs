/*
 * Pairs a fixed string with a selection flag that raises PropertyChanged only on a real change, so
 * bound UI refreshes without redundant events.
 */
using System.ComponentModel;

public sealed class SelectableItem : INotifyPropertyChanged
{
    private bool _isSelected;

    public SelectableItem(string value, bool isSelected)
    {
        Value = value;
        _isSelected = isSelected;
    }

    public string Value { get; private set; }

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            // Assigning the current value returns early, so no event fires.
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            NotifyPropertyChanged("IsSelected");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
        // The handler is copied first so that a subscriber detaching between the null check and
        // the call cannot cause a null invocation.
        var handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
