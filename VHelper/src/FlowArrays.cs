/*
 * Moved unchanged out of DemandReportBuilder.cs, which stays out of the build, so that ProjectModel
 * can use it; DemandReportBuilder.cs keeps a second copy to drop when it comes in.
 */
using System;

public sealed class FlowArrays : ComponentBase
{
    private int[] associatedNodeORIGINAL;
    private int[] associatedNodeDESTINATION;
    private bool[] wasOriginal;

    public FlowArrays()
        : base()
    {
        this.associatedNodeORIGINAL = new int[16];
        this.associatedNodeDESTINATION = new int[16];
        this.wasOriginal = new bool[16];
    }

    internal void Counts(int[] value)
    {
        this.associatedNodeORIGINAL = value;
    }

    public int[] Counts()
    {
        return this.associatedNodeORIGINAL;
    }

    internal void Totals(int[] value)
    {
        this.associatedNodeDESTINATION = value;
    }

    public int[] Totals()
    {
        return this.associatedNodeDESTINATION;
    }

    internal void Flags(bool[] value)
    {
        this.wasOriginal = value;
    }

    public bool[] Flags()
    {
        return this.wasOriginal;
    }

    internal override void Initialize()
    {
        Array.Clear(this.associatedNodeORIGINAL, 0, this.associatedNodeORIGINAL.Length);
        Array.Clear(this.associatedNodeDESTINATION, 0, this.associatedNodeDESTINATION.Length);
        Array.Clear(this.wasOriginal, 0, this.wasOriginal.Length);
    }
}
