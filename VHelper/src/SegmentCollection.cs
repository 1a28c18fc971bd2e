/*
 * An ObservableCollection of ReplacementRule items, so bound views see every addition and removal.
 */
using System.Collections.ObjectModel;

public sealed class SegmentCollection : ObservableCollection<ReplacementRule>
{
}
