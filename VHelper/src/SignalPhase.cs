/// <summary>
/// Holds the timings and flags of one numbered signal phase; only the number is set at
/// construction, so a phase counts as used only once MaxGreen or Yellow is raised above zero.
/// </summary>
internal sealed partial class SignalPhase
{
    public SignalPhase(int number)
    {
        Number = number;
    }

    public int Number { get; set; }
    public string BRP { get; set; }
    public double MinGreen { get; set; }
    public double MaxGreen { get; set; }
    public double VehExtension { get; set; }
    public double Yellow { get; set; }
    public double RedClearance { get; set; }
    public bool HasPedPhase { get; set; }
    public double Walk { get; set; }
    public double FDW { get; set; }
    public bool? DualEntry { get; set; }
    public int Recall { get; set; }
    public bool IsUsed => MaxGreen > 0 || Yellow > 0;
}
