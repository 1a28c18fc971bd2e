/*
 * What a count fit did for one count target: the target's name, source, element and value, the
 * volume the fitted paths assign to it, the residual between the two, its lock and its path count.
 * The assigned volume is NaN until a fit has run.
 */
internal sealed class CountFitControlResult
{
    private TransferKind source;
    private double assignedVolume = double.NaN;
    private bool locked;
    private int linkCount;

    public CountFitControlResult()
    {
    }

    /// <summary>A result for a target no fit has run for yet.</summary>
    public CountFitControlResult(TargetDescriptor control)
    {
        Name = control.Name;
        source = control.GetSource();
        ElementId = control.ElementId;
        Target = control.Target;
        locked = control.IsLocked();
        linkCount = control.GetIndices().Count;
    }

    public string Name { get; set; }

    public long ElementId { get; set; }

    public double Target { get; set; }

    public TransferKind GetSource() => source;

    public void SetSource(TransferKind value) => source = value;

    public double GetAssignedVolume() => assignedVolume;

    public void SetAssignedVolume(double value) => assignedVolume = value;

    /// <summary>Assigned minus target; NaN while nothing is assigned.</summary>
    public double GetResidual() => assignedVolume - Target;

    public bool IsLocked() => locked;

    public void SetLocked(bool value) => locked = value;

    public int GetLinkCount() => linkCount;

    public void SetLinkCount(int value) => linkCount = value;
}
