using System;

public sealed class IntArrayBuffer : ComponentBase
{
    private int[] _InnerIndices;

    #region Constructor
    public IntArrayBuffer()
    {
        this._InnerIndices = new int[16];
    }
    #endregion Constructor

    #region Methods
    internal void SetValues(int[] value)
    {
        this._InnerIndices = value;
    }

    public int[] GetValues()
    {
        return this._InnerIndices;
    }

    internal override void Initialize()
    {
        Array.Clear(this._InnerIndices, 0, this._InnerIndices.Length);
    }
    #endregion Methods
}
