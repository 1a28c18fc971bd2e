/*
 * Empty subclass of ObservableCollection<RunSettings> that notifies listeners whenever an item
 * changes.
 */
using System.Collections.ObjectModel;

public sealed class TableItemCollection : ObservableCollection<RunSettings>
{
}
