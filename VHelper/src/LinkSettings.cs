/*
 * Holds the settings of one link pair as plain mutable fields. Some are exposed as properties and
 * some as getter/setter method pairs, and no setter validates its value. The class takes part in
 * numbered-item handling through INumberedItem, whose number is the ID property. It also
 * normalises the status label for display.
 */
using System.Diagnostics;

/// <summary>
/// <para type="Wichtig">Einstellungen eines Streckenabschnitts.</para>
/// </summary>
public sealed class LinkSettings : INumberedItem
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _frontGap;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _rearGap;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _confltypDetmAuto;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _conflTypMan;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _frontGapDef;

    /// <summary>
    /// Link1 and Link2 are stored as given; nothing here checks that they exist or that they
    /// differ.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _link1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _link2;

    /// <summary>
    /// Backs both ID and INumberedItem.Number, so changing ID also changes the number under which
    /// the item is handled.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _number;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _flagEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _status;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _visibLink1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _visibLink2;

    /// <summary>
    /// These initialisers give a new instance its starting values: type detection on, scale 1,
    /// lengths 3.5 and 3, RearGapDef 0.5 and SafDistFactDef 1.5. All other fields start at zero,
    /// false or null.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _detectTypeEnabled = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _linkScale = 1f;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _lengthOne = 3.5f;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _lengthTwo = 3f;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _rearGapDef = 0.5f;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _safDistFactDef = 1.5f;

    public LinkSettings() { }

    /// <summary>
    /// Explicit implementation: the number is visible only through the interface and always equals
    /// ID.
    /// </summary>
    long INumberedItem.Number => this.ID;

    /// <summary>
    /// Always returns an empty string, so this item supplies no description text through the
    /// interface.
    /// </summary>
    string INumberedItem.Name => string.Empty;

    public float FrontGap() => this._frontGap;

    public void FrontGap(float value) { this._frontGap = value; }

    public float RearGap() => this._rearGap;

    public void RearGap(float value) { this._rearGap = value; }

    public bool IsDetectTypeEnabled() => this._detectTypeEnabled;

    public void SetDetectTypeEnabled(bool value) { this._detectTypeEnabled = value; }

    public float LinkScale() => this._linkScale;

    public void LinkScale(float value) { this._linkScale = value; }

    public bool ConflTypDetmAuto
    {
        get => this._confltypDetmAuto;

        set { this._confltypDetmAuto = value; }
    }

    public string ConflTypMan
    {
        get => this._conflTypMan;

        set { this._conflTypMan = value; }
    }

    public float FrontGapDef
    {
        get => this._frontGapDef;

        set { this._frontGapDef = value; }
    }

    public long Link1
    {
        get => this._link1;

        set { this._link1 = value; }
    }

    public long Link2
    {
        get => this._link2;

        set { this._link2 = value; }
    }

    public float LengthOne() => this._lengthOne;

    public void LengthOne(float value) { this._lengthOne = value; }

    public float LengthTwo() => this._lengthTwo;

    public void LengthTwo(float value) { this._lengthTwo = value; }

    public long ID
    {
        get => this._number;

        set { this._number = value; }
    }

    public bool IsFlagEnabled() => this._flagEnabled;

    public void SetFlagEnabled(bool value) { this._flagEnabled = value; }

    public float RearGapDef
    {
        get => this._rearGapDef;

        set { this._rearGapDef = value; }
    }

    public float SafDistFactDef
    {
        get => this._safDistFactDef;

        set { this._safDistFactDef = value; }
    }

    /// <summary>
    /// <para type="Wichtig">Ruft den Status des Eintrags ab oder legt ihn fest.</para>
    /// </summary>
    public string Status
    {
        get => this._status;

        set { this._status = value; }
    }

    /// <summary>
    /// <para type="Wichtig">Ruft den Status mit der auf Englisch übersetzten Bezeichnung ab.</para>
    /// </summary>
    public string StatusDisplayName
    {
        get
        {
            // Maps the English and the German spelling of each known status to the English label;
            // for example, "Aktiv" and "Active" both give "Active". Matching is exact and
            // case-sensitive, so "aktiv" falls to the default branch.
            switch (this.Status)
            {
                case "Active":
                case "Aktiv":
                    return "Active";

                case "Inactive":
                case "Inaktiv":
                    return "Inactive";

                case "Use as Default":
                case "Als Standard verwenden":
                    return "Use as Default";

                case "Default":
                case "Standard":
                    return "Default";

                // Unknown labels pass through unchanged and a null status becomes an empty string,
                // so the display value is never null.
                default:
                    return this.Status ?? string.Empty;
            }
        }
    }

    public float VisibLink1
    {
        get => this._visibLink1;

        set { this._visibLink1 = value; }
    }

    public float VisibLink2
    {
        get => this._visibLink2;

        set { this._visibLink2 = value; }
    }
}
