/*
 * Holds the settings for reading a mapping worksheet: which worksheet and range to use, which
 * column letters hold the link, zone, day, time-period and trip values, and which day types and
 * day parts are chosen. Each string setting raises PropertyChanged only when its value actually
 * changes. Day-type and day-part choices are kept twice. Case-insensitive string sets are the
 * record of what is chosen, and observable lists of SelectableItem options are what gets shown.
 * RefreshDayTypes and RefreshDayParts rebuild the option lists and subscribe to each option, so
 * ticking an option updates its set. SetSelectedDayTypes and SetSelectedDayParts push a set back
 * onto the options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

public sealed class MappingSettings : INotifyPropertyChanged
{
    private string mappingWorksheetName;

    private string mappingRangeAddress;

    private string linkIDColumn;

    private string streetLightZoneColumn;

    private string originZoneColumn;

    private string destinationZoneColumn;

    private string dayOfWeekColumn;

    private string timePeriodColumn;

    private string tripsColumn;

    /// <summary>
    /// These sets are case-insensitive (see the constructor). SyncOptions never prunes them, so a
    /// choice stays remembered even after a refresh whose values no longer list it.
    /// </summary>
    private readonly HashSet<string> selectedDayTypes;

    private readonly HashSet<string> selectedDayParts;

    /// <summary>
    /// Outside code fills these option lists, and SyncOptions fills the day lists. Their setters
    /// are private and raise no change notice, so each list instance is created once and only its
    /// contents change.
    /// </summary>
    private ObservableCollection<string> availableMappingWorksheetNames;

    private ObservableCollection<string> availableMappingColumnNames;

    private ObservableCollection<string> availableODColumnNames;

    private ObservableCollection<SelectableItem> availableDayTypes;

    private ObservableCollection<SelectableItem> availableDayParts;

    public MappingSettings()
    {
        selectedDayTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        selectedDayParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The defaults are column letters: the range at F, and the fields at G, H and J through N.
        // They are written to the fields directly, so no change notice fires during construction.
        mappingRangeAddress = "F";
        linkIDColumn = "G";
        streetLightZoneColumn = "H";
        originZoneColumn = "J";
        destinationZoneColumn = "K";
        dayOfWeekColumn = "L";
        timePeriodColumn = "M";
        tripsColumn = "N";
        AvailableMappingWorksheetNames = new ObservableCollection<string>();
        AvailableMappingColumnNames = new ObservableCollection<string>();
        AvailableODColumnNames = new ObservableCollection<string>();
        AvailableDayTypes = new ObservableCollection<SelectableItem>();
        AvailableDayParts = new ObservableCollection<SelectableItem>();
    }

    public string MappingWorksheetName
    {
        get
        {
            return mappingWorksheetName;
        }
        set
        {
            SetField(ref mappingWorksheetName, value, "MappingWorksheetName");
        }
    }

    public string MappingRangeAddress
    {
        get
        {
            return mappingRangeAddress;
        }
        set
        {
            SetField(ref mappingRangeAddress, value, "MappingRangeAddress");
        }
    }

    public string LinkIDColumn
    {
        get
        {
            return linkIDColumn;
        }
        set
        {
            SetField(ref linkIDColumn, value, "LinkIDColumn");
        }
    }

    public string StreetLightZoneColumn
    {
        get
        {
            return streetLightZoneColumn;
        }
        set
        {
            SetField(ref streetLightZoneColumn, value, "StreetLightZoneColumn");
        }
    }

    public string OriginZoneColumn
    {
        get
        {
            return originZoneColumn;
        }
        set
        {
            SetField(ref originZoneColumn, value, "OriginZoneColumn");
        }
    }

    public string DestinationZoneColumn
    {
        get
        {
            return destinationZoneColumn;
        }
        set
        {
            SetField(ref destinationZoneColumn, value, "DestinationZoneColumn");
        }
    }

    public string DayOfWeekColumn
    {
        get
        {
            return dayOfWeekColumn;
        }
        set
        {
            SetField(ref dayOfWeekColumn, value, "DayOfWeekColumn");
        }
    }

    public string TimePeriodColumn
    {
        get
        {
            return timePeriodColumn;
        }
        set
        {
            SetField(ref timePeriodColumn, value, "TimePeriodColumn");
        }
    }

    public string TripsColumn
    {
        get
        {
            return tripsColumn;
        }
        set
        {
            SetField(ref tripsColumn, value, "TripsColumn");
        }
    }

    public ObservableCollection<string> AvailableMappingWorksheetNames
    {
        get
        {
            return availableMappingWorksheetNames;
        }
        private set
        {
            availableMappingWorksheetNames = value;
        }
    }

    public ObservableCollection<string> AvailableMappingColumnNames
    {
        get
        {
            return availableMappingColumnNames;
        }
        private set
        {
            availableMappingColumnNames = value;
        }
    }

    public ObservableCollection<string> AvailableODColumnNames
    {
        get
        {
            return availableODColumnNames;
        }
        private set
        {
            availableODColumnNames = value;
        }
    }

    public ObservableCollection<SelectableItem> AvailableDayTypes
    {
        get
        {
            return availableDayTypes;
        }
        private set
        {
            availableDayTypes = value;
        }
    }

    public ObservableCollection<SelectableItem> AvailableDayParts
    {
        get
        {
            return availableDayParts;
        }
        private set
        {
            availableDayParts = value;
        }
    }

    /// <summary>
    /// Returns a snapshot list rather than the live set. A caller can therefore pass it straight
    /// back to SetSelectedDayTypes, whose FillSet clears the set before reading the values.
    /// </summary>
    public IReadOnlyCollection<string> SelectedDayTypes => selectedDayTypes.ToList();

    public IReadOnlyCollection<string> SelectedDayParts => selectedDayParts.ToList();

    /// <summary>
    /// Rebuilds or re-syncs the day-type options from values, which must not be null because
    /// SyncOptions enumerates them. Current selections are kept.
    /// </summary>
    public void RefreshDayTypes(IEnumerable<string> values)
    {
        SyncOptions(AvailableDayTypes, values, selectedDayTypes, OnDayTypeChanged);
    }

    public void RefreshDayParts(IEnumerable<string> values)
    {
        SyncOptions(AvailableDayParts, values, selectedDayParts, OnDayPartChanged);
    }

    /// <summary>
    /// Replaces the whole selection: blank values are dropped, null clears it, and then every
    /// option's tick is set to match. Values with no matching option still stay in the set.
    /// </summary>
    public void SetSelectedDayTypes(IEnumerable<string> values)
    {
        FillSet(selectedDayTypes, values);
        ApplySelection(AvailableDayTypes, selectedDayTypes);
    }

    public void SetSelectedDayParts(IEnumerable<string> values)
    {
        FillSet(selectedDayParts, values);
        ApplySelection(AvailableDayParts, selectedDayParts);
    }

    /// <summary>
    /// Copies the string settings and both selections, but not the option lists or any event
    /// subscribers. The copy's options stay empty until it is refreshed, and its selections then
    /// show because SyncOptions builds new items from the set.
    /// </summary>
    public MappingSettings Clone()
    {
        MappingSettings copy = new MappingSettings
        {
            MappingWorksheetName = MappingWorksheetName,
            MappingRangeAddress = MappingRangeAddress,
            LinkIDColumn = LinkIDColumn,
            StreetLightZoneColumn = StreetLightZoneColumn,
            OriginZoneColumn = OriginZoneColumn,
            DestinationZoneColumn = DestinationZoneColumn,
            DayOfWeekColumn = DayOfWeekColumn,
            TimePeriodColumn = TimePeriodColumn,
            TripsColumn = TripsColumn
        };
        copy.SetSelectedDayTypes(SelectedDayTypes);
        copy.SetSelectedDayParts(SelectedDayParts);
        return copy;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void SetField(ref string field, string value, string propertyName)
    {
        // The comparison is ordinal and case-sensitive, so changing "g" to "G" counts as a change
        // and notifies. Assigning the same value twice does not notify.
        if (string.Equals(field, value, StringComparison.Ordinal))
        {
            return;
        }
        field = value;
        OnPropertyChanged(propertyName);
    }

    private void OnPropertyChanged(string propertyName)
    {
        // The handler is read into a local once, so a subscriber that detaches between the null
        // check and the call cannot cause a call on null.
        PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
        if (propertyChangedEventHandler != null)
        {
            propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    private void OnDayTypeChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected notifications matter; other property changes on an option leave the set
        // alone.
        if (e.PropertyName == "IsSelected")
        {
            UpdateSelection(selectedDayTypes, sender as SelectableItem);
        }
    }

    private void OnDayPartChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsSelected")
        {
            UpdateSelection(selectedDayParts, sender as SelectableItem);
        }
    }

    private static void SyncOptions(ObservableCollection<SelectableItem> options, IEnumerable<string> values, HashSet<string> selected, PropertyChangedEventHandler handler)
    {
        // Blank entries are dropped and duplicates are removed ignoring case, keeping the first
        // spelling: ["Weekday", " ", "WEEKDAY", "Weekend"] becomes ["Weekday", "Weekend"].
        List<string> source = values.Where(delegate (string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // If the options already hold the same values in the same order (compared
        // case-sensitively), the existing items and their subscriptions are kept and only their
        // ticks are refreshed, so the bound list is not rebuilt.
        if (options.Select((SelectableItem option) => option.Value).SequenceEqual(source))
        {
            ApplySelection(options, selected);
            return;
        }
        // Otherwise the handler is detached from each old item before the list is cleared, so
        // discarded items no longer write into the set.
        foreach (SelectableItem item in options)
        {
            item.PropertyChanged -= handler;
        }
        options.Clear();
        foreach (string item2 in source)
        {
            // Each new item starts ticked if its value is in the set, matched ignoring case. It is
            // subscribed before being added.
            SelectableItem item3 = new SelectableItem(item2, selected.Contains(item2));
            item3.PropertyChanged += handler;
            options.Add(item3);
        }
    }

    private static void FillSet(HashSet<string> target, IEnumerable<string> values)
    {
        target.Clear();
        if (values == null)
        {
            return;
        }
        foreach (string item in values)
        {
            if (!string.IsNullOrWhiteSpace(item))
            {
                target.Add(item);
            }
        }
    }

    /// <summary>
    /// Setting IsSelected can call back into UpdateSelection through an option's handler. That call
    /// only adds or removes the same value, so the set stays consistent.
    /// </summary>
    private static void ApplySelection(IEnumerable<SelectableItem> options, HashSet<string> selected)
    {
        foreach (SelectableItem item in options)
        {
            item.IsSelected = selected.Contains(item.Value);
        }
    }

    private static void UpdateSelection(HashSet<string> target, SelectableItem option)
    {
        // A sender that is not a SelectableItem arrives here as null and is ignored.
        if (option != null)
        {
            if (option.IsSelected)
            {
                target.Add(option.Value);
            }
            else
            {
                target.Remove(option.Value);
            }
        }
    }
}
