/*
 * Holds the display settings for one kind of network object as a WPF binding source. The owner
 * wires in getter/setter delegate pairs through the Set…Accessors methods. A missing getter hides
 * the matching controls, and a missing setter makes the value read-only. Every accepted change
 * re-raises PropertyChanged for the whole set of names and then fires the handlers added through
 * AddChangedHandler. Link and connector label settings bypass the delegates and read and write the
 * application settings directly, so every panel shares them.
 */
using Views;

public sealed partial class ObjectPanel : System.ComponentModel.INotifyPropertyChanged
{
    private System.Func<bool> _getShowObjects;
    private System.Action<bool> _setShowObjects;
    private System.Func<System.Windows.Media.Color> _getObjectColor;
    private System.Action<System.Windows.Media.Color> _setObjectColor;
    private System.Func<bool> _getShowLabels;
    private System.Action<bool> _setShowLabels;
    private System.Func<bool> _getUseAutomaticLabelColor;
    private System.Action<bool> _setUseAutomaticLabelColor;
    private System.Func<System.Windows.Media.Color> _getLabelColor;
    private System.Action<System.Windows.Media.Color> _setLabelColor;
    /// <summary>
    /// Listeners added through AddChangedHandler; invoked only after a user-facing value actually
    /// changes, never by SetCount.
    /// </summary>
    private System.EventHandler _changed;

    public ObjectPanel(NetworkObjectKind type, string displayName, int count)
    {
        Type = type;
        DisplayName = displayName;
        Count = count;
        // The icon is looked up through the network browser's editor table (ObjectPanel.Editor.cs,
        // out of the build with that control); until it builds, IconSource stays null.
        System.Windows.Media.ImageSource icon = null;
        FindEditorIcon(type, ref icon);
        IconSource = icon;
    }

    partial void FindEditorIcon(NetworkObjectKind type, ref System.Windows.Media.ImageSource icon);

    public NetworkObjectKind Type { get; }

    public string DisplayName { get; }

    public int Count { get; private set; }

    internal void SetCount(int value)
    {
        // Skips the notification when the count is unchanged, and raises only Count, so change
        // listeners are not told about count updates.
        if (Count == value)
        {
            return;
        }

        Count = value;
        RaisePropertyChanged(nameof(Count));
    }

    public string DisplayNote { get; private set; }

    public System.Windows.Media.ImageSource IconSource { get; }

    public System.Windows.Visibility ShowObjectsControlVisibility => _getShowObjects != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    public System.Windows.Visibility ObjectColorSwatchVisibility => _getObjectColor != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    public System.Windows.Visibility ObjectColorEditorVisibility => _setObjectColor != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    /// <summary>
    /// Shows the read-only colour view only when a getter exists but no setter was supplied.
    /// </summary>
    public System.Windows.Visibility ReadOnlyObjectColorVisibility => _getObjectColor != null && _setObjectColor == null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    public System.Windows.Visibility LabelControlsVisibility => _getShowLabels != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    public System.Windows.Visibility StandardDisplayControlsVisibility => Type == NetworkObjectKind.LinkConnectors ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

    public System.Windows.Visibility LinkConnectorDisplayControlsVisibility => Type == NetworkObjectKind.LinkConnectors ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    /// <summary>
    /// Visible if any of the three getter groups was supplied; with none wired in, the whole
    /// display section collapses.
    /// </summary>
    public System.Windows.Visibility DisplayControlsVisibility => _getShowObjects != null || _getObjectColor != null || _getShowLabels != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    public bool ShowObjects
    {
        // Reports false when no getter was supplied, rather than failing.
        get => _getShowObjects != null && _getShowObjects();
        set
        {
            // Ignored without a setter; the equality check prevents redundant writes and repeated
            // notifications when a binding echoes the same value back.
            if (_setShowObjects == null || ShowObjects == value)
            {
                return;
            }

            _setShowObjects(value);
            RaiseEntryPropertyChanged();
        }
    }

    public System.Windows.Media.Color? ObjectColor
    {
        get => _getObjectColor?.Invoke();
        set
        {
            // Null values are dropped, so the colour cannot be cleared through this property.
            if (_setObjectColor == null || !value.HasValue || ObjectColor == value)
            {
                return;
            }

            _setObjectColor(value.Value);
            RaiseEntryPropertyChanged();
        }
    }

    public System.Windows.Media.Brush ObjectColorBrush => ObjectColor.HasValue ? NetworkPalette.GetCachedBrush(ObjectColor.Value, 0.5) : System.Windows.Media.Brushes.Transparent;

    public bool ShowLabels
    {
        get => _getShowLabels != null && _getShowLabels();
        set
        {
            if (_setShowLabels == null || ShowLabels == value)
            {
                return;
            }

            _setShowLabels(value);
            RaiseEntryPropertyChanged();
        }
    }

    public bool UseAutomaticLabelColor
    {
        // The stored flag is inverted: stored true means this property is false. With no getter it
        // reports true, so IsLabelColorEnabled stays false.
        get => _getUseAutomaticLabelColor == null || !_getUseAutomaticLabelColor();
        set
        {
            if (_setUseAutomaticLabelColor == null || UseAutomaticLabelColor == value)
            {
                return;
            }

            // Writes the inverse back, so setting true stores false.
            _setUseAutomaticLabelColor(!value);
            RaiseEntryPropertyChanged();
        }
    }

    public System.Windows.Media.Color? LabelColor
    {
        get => _getLabelColor?.Invoke();
        set
        {
            if (_setLabelColor == null || !value.HasValue || LabelColor == value)
            {
                return;
            }

            _setLabelColor(value.Value);
            RaiseEntryPropertyChanged();
        }
    }

    /// <summary>
    /// True only when labels are shown and the stored inverted flag is true.
    /// </summary>
    public bool IsLabelColorEnabled => ShowLabels && !UseAutomaticLabelColor;

    public bool ShowLinkLabels
    {
        // Backed by shared application settings rather than delegates, so a change here is seen by
        // every panel.
        get => VHelper.Properties.Settings.Default.ShowLinkLabel;
        set
        {
            if (VHelper.Properties.Settings.Default.ShowLinkLabel == value)
            {
                return;
            }

            VHelper.Properties.Settings.Default.ShowLinkLabel = value;
            RaiseEntryPropertyChanged();
        }
    }

    public bool ShowConnectorLabels
    {
        get => VHelper.Properties.Settings.Default.ShowConnectorLabel;
        set
        {
            if (VHelper.Properties.Settings.Default.ShowConnectorLabel == value)
            {
                return;
            }

            VHelper.Properties.Settings.Default.ShowConnectorLabel = value;
            RaiseEntryPropertyChanged();
        }
    }

    public bool PlaceLinkConnectorLabelsInside
    {
        get => VHelper.Properties.Settings.Default.PlaceLinkConnectorLabelsInside;
        set
        {
            if (VHelper.Properties.Settings.Default.PlaceLinkConnectorLabelsInside == value)
            {
                return;
            }

            VHelper.Properties.Settings.Default.PlaceLinkConnectorLabelsInside = value;
            RaiseEntryPropertyChanged();
        }
    }

    public string LinkDisplayModeSummary => VHelper.Properties.Settings.Default.LinkDisplayMode;

    public string LinkColorModeSummary => VHelper.Properties.Settings.Default.LinkColorMode;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public void AddChangedHandler(System.EventHandler handler)
    {
        _changed += handler;
    }

    public void RemoveChangedHandler(System.EventHandler handler)
    {
        _changed -= handler;
    }

    /// <summary>
    /// Like the other Set…Accessors methods, this raises no notifications, so bound views pick up
    /// the new delegates only after NotifyAllProperties runs.
    /// </summary>
    public void SetShowObjectsAccessors(System.Func<bool> getShowObjects, System.Action<bool> setShowObjects)
    {
        _getShowObjects = getShowObjects;
        _setShowObjects = setShowObjects;
    }

    public void SetObjectColorAccessors(System.Func<System.Windows.Media.Color> getObjectColor, System.Action<System.Windows.Media.Color> setObjectColor, string displayNote)
    {
        _getObjectColor = getObjectColor;
        _setObjectColor = setObjectColor;
        // The note is replaced together with the colour delegates, and becomes null if null is
        // passed.
        DisplayNote = displayNote;
    }

    public void SetLabelAccessors(
        System.Func<bool> getShowLabels,
        System.Action<bool> setShowLabels,
        System.Func<bool> getUseAutomaticLabelColor,
        System.Action<bool> setUseAutomaticLabelColor,
        System.Func<System.Windows.Media.Color> getLabelColor,
        System.Action<System.Windows.Media.Color> setLabelColor)
    {
        _getShowLabels = getShowLabels;
        _setShowLabels = setShowLabels;
        _getUseAutomaticLabelColor = getUseAutomaticLabelColor;
        _setUseAutomaticLabelColor = setUseAutomaticLabelColor;
        _getLabelColor = getLabelColor;
        _setLabelColor = setLabelColor;
    }

    public void NotifyAllProperties()
    {
        // Raises PropertyChanged for each of twelve names returned by RuntimeGuard.Lookup, which
        // lets bindings re-read every value at once.
        RaisePropertyChanged(RuntimeGuard.Lookup(1924314914));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316019));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316013));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924315994));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316341));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316328));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316315));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316413));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316392));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316354));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316201));
        RaisePropertyChanged(RuntimeGuard.Lookup(1924316172));
    }

    private void RaiseEntryPropertyChanged()
    {
        // Every name is re-raised because a single change can alter derived values such as
        // IsLabelColorEnabled or ObjectColorBrush; external change handlers run afterwards.
        NotifyAllProperties();
        _changed?.Invoke(this, System.EventArgs.Empty);
    }

    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public override string ToString()
    {
        return DisplayName;
    }
}
