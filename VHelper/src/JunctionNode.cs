/*
 * Describes one junction row for a selectable list: plain text and flag properties, a text derived
 * from the imported-counts flag, and an inclusion flag that alone raises change notification.
 */
using System.ComponentModel;

public sealed class JunctionNode : INotifyPropertyChanged
{
    private bool isIncluded;
    private string accessPointKey;
    private string junctionType;
    private string reference;
    private string nodeName;
    private string zoneSummary;
    private bool hasImportedTurningMovementCounts;

    public string AccessPointKey
    {
        get { return this.accessPointKey; }
        set { this.accessPointKey = value; }
    }

    public string JunctionType
    {
        get { return this.junctionType; }
        set { this.junctionType = value; }
    }

    public string Reference
    {
        get { return this.reference; }
        set { this.reference = value; }
    }

    public string NodeName
    {
        get { return this.nodeName; }
        set { this.nodeName = value; }
    }

    public string ZoneSummary
    {
        get { return this.zoneSummary; }
        set { this.zoneSummary = value; }
    }

    public bool HasImportedTurningMovementCounts
    {
        get { return this.hasImportedTurningMovementCounts; }
        set { this.hasImportedTurningMovementCounts = value; }
    }

    /// <summary>
    /// Chooses one of two table strings by the imported-counts flag; since neither this nor the
    /// flag raises PropertyChanged, a bound view keeps the text from its last read.
    /// </summary>
    public string TurningCountsDisplay
    {
        get
        {
            string text;
            if (this.hasImportedTurningMovementCounts)
            {
                text = StringTable.Lookup(114315488);
            }
            else
            {
                text = StringTable.Lookup(114315417);
            }
            return text;
        }
    }

    public bool IsIncluded
    {
        get { return this.isIncluded; }
        set
        {
            // Equal values return early, so setting the same state raises no event.
            if (this.isIncluded == value)
            {
                return;
            }
            this.isIncluded = value;
            this.OnPropertyChanged(StringTable.Lookup(114315510));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copies the handler to a local first, so a handler removed between the null check and the
    /// call cannot cause a call on null.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged != null)
        {
            propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
