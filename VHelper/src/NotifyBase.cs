/*
 * Base class that lets subclasses raise PropertyChanged by property name; nothing is allocated or
 * raised when no handler is attached.
 */
using System.ComponentModel;

public class NotifyBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            PropertyChanged(this, e);
        }
    }
}
