/*
 * Value types for packed binary records, plus a plain pair of coordinates. Pack = 1 removes
 * padding, so fields sit back to back in declared order.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Packed size is 1 + 1 + 4 + 4 × 4 = 22 bytes. With default packing, Weight would move to offset 4
/// and the struct would take 24 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PackedHeader
{
    public byte Kind;
    public byte Flags;
    public float Weight;
    public int StartIndex;
    public int EndIndex;
    public int Offset;
    public int Count;
}

internal struct Coordinate2D
{
    public double X;
    public double Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SignalHeadRecord
{
    public byte Type;
    public byte Direction;
    public float Position;
    public byte Lane;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LaneRecord
{
    public byte Category;
    public float Width;
}

/// <summary>
/// Packed size is 1 + 4 + 4 + 1 + 10 × 4 = 50 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TimingRecord
{
    public byte Kind;
    public int StartId;
    public int EndId;
    public byte Direction;
    public float Length;
    public float SpeedLimit;
    public float Volume;
    public float Density;
    public float Flow;
    public float Capacity;
    public float Delay;
    public float Queue;
    public float Stops;
    public float TravelTime;
}
