// ReSharper disable All

/// <summary>
/// Represents a dynamic data container that can notify listeners when its contents change.
/// </summary>
public sealed class ObservableItemList : System.Collections.ObjectModel.ObservableCollection<RunSettings> { }
