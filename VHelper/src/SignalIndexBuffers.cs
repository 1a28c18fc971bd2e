/*
 * Moved unchanged out of VHelper.PolygonDrawerNames.cs, which stays out of the build, so that
 * ProjectModel can use it; VHelper.PolygonDrawerNames.cs keeps a second copy to drop when it comes in.
 */
using System;

public sealed class SignalIndexBuffers : ComponentBase
{
    private int[] starts;
    private int[] ends;
    private int[] durations;
    private int[] index;
    public SignalIndexBuffers()
    {
        starts = new int[16];
        ends = new int[16];
        durations = new int[16];
        index = new int[16];
    }
    public int[] Starts()
    {
        return starts;
    }
    internal void Starts(int[] value)
    {
        starts = value;
    }
    public int[] Ends()
    {
        return ends;
    }
    internal void Ends(int[] value)
    {
        ends = value;
    }
    public int[] Durations()
    {
        return durations;
    }
    internal void Durations(int[] value)
    {
        durations = value;
    }
    public int[] Index
    {
        get
        {
            return index;
        }
        internal set
        {
            index = value;
        }
    }
    internal override void Initialize()
    {
        System.Array.Clear(starts, 0, starts.Length);
        System.Array.Clear(ends, 0, ends.Length);
        System.Array.Clear(durations, 0, durations.Length);
        System.Array.Clear(index, 0, index.Length);
    }
}
