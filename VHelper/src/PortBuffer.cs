/*
 * PortBuffer wraps an int array that starts as sixteen zeros; GetBuffer hands out the array
 * itself, so callers' writes change it.
 */
#region PRBCDynamicStageRecall
public sealed class PortBuffer : ResettableBase
{
    private int[] buffer;

    public PortBuffer()
    {
        SetBuffer(new int[16]);
    }

    public int[] GetBuffer()
    {
        return buffer;
    }

    internal void SetBuffer(int[] buffer)
    {
        this.buffer = buffer;
    }
}


#endregion PRBCDynamicStageRecall
