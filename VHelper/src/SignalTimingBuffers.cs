/*
 * Holds per-slot signal timing data for eight slots as parallel int and double arrays plus three
 * lists of 16-entry bool masks, each exposed through a public getter and an internal setter of the
 * same name. Getters hand out the live arrays and lists, and setters replace the reference without
 * copying or checking length, so every holder shares one instance. Initialize resets the buffers,
 * leaving PhaseCounts at 2 in each slot and the mask lists empty.
 */
using System;
using System.Collections.Generic;

public sealed class SignalTimingBuffers : ComponentBase
{
  /// <summary>
  /// All arrays start with eight slots, and the constructor sizes the mask lists from PhaseCounts'
  /// length to match.
  /// </summary>
  private int[] _toolStatus = new int[8];

  /// <summary>
  /// Each list entry is one slot's mask of 16 flags.
  /// </summary>
  private List<bool[]> _toolImages = new List<bool[]>();

  private List<bool[]> _toolImagesOff = new List<bool[]>();

  private List<bool[]> _toolImagesDis = new List<bool[]>();

  private double[] _toolMargin = new double[8];

  private double[] _toolBackSpacing = new double[8];

  private double[] _toolFrontSpacing = new double[8];

  private int[] _toolAlign = new int[8];

  private int[] _toolBorder = new int[8];

  private int[] _toolType = new int[8];

  private int[] _tooSingleUse = new int[8];

  private int[] _tooSingleUseDown = new int[8];

  private int[] _toolICount = new int[8];

  /// <summary>
  /// A new instance has eight all-false masks in each list and a PhaseCounts of 2 per slot; every
  /// other value is zero.
  /// </summary>
  public SignalTimingBuffers()
  {
    int n = _toolType.Length;
    for (int i = 0; i < n; i++)
    {
      _toolImages.Add(new bool[16]);
      _toolImagesOff.Add(new bool[16]);
      _toolImagesDis.Add(new bool[16]);
      _toolType[i] = 2;
    }
  }

  internal void SignalIndices(int[] value)
  {
    // The given array becomes the buffer itself, so later writes by the caller show through the
    // getter, and a null here makes Initialize throw.
    _toolStatus = value;
  }

  public int[] SignalIndices()
  {
    return _toolStatus;
  }

  internal void BlockedMasks(List<bool[]> value)
  {
    _toolImages = value;
  }

  public List<bool[]> BlockedMasks()
  {
    return _toolImages;
  }

  internal void ConflictMasks(List<bool[]> value)
  {
    _toolImagesOff = value;
  }

  public List<bool[]> ConflictMasks()
  {
    return _toolImagesOff;
  }

  internal void PermittedMasks(List<bool[]> value)
  {
    _toolImagesDis = value;
  }

  public List<bool[]> PermittedMasks()
  {
    return _toolImagesDis;
  }

  internal void StartTimes(double[] value)
  {
    _toolMargin = value;
  }

  public double[] StartTimes()
  {
    return _toolMargin;
  }

  internal void EndTimes(double[] value)
  {
    _toolBackSpacing = value;
  }

  public double[] EndTimes()
  {
    return _toolBackSpacing;
  }

  internal void Durations(double[] value)
  {
    _toolFrontSpacing = value;
  }

  public double[] Durations()
  {
    return _toolFrontSpacing;
  }

  internal void MinGreens(int[] value)
  {
    _toolAlign = value;
  }

  public int[] MinGreens()
  {
    return _toolAlign;
  }

  internal void MaxGreens(int[] value)
  {
    _toolBorder = value;
  }

  public int[] MaxGreens()
  {
    return _toolBorder;
  }

  internal void PhaseCounts(int[] value)
  {
    _toolType = value;
  }

  public int[] PhaseCounts()
  {
    return _toolType;
  }

  internal void QueueLimits(int[] value)
  {
    _tooSingleUse = value;
  }

  public int[] QueueLimits()
  {
    return _tooSingleUse;
  }

  internal void DetectorIds(int[] value)
  {
    _tooSingleUseDown = value;
  }

  public int[] DetectorIds()
  {
    return _tooSingleUseDown;
  }

  internal void Extensions(int[] value)
  {
    _toolICount = value;
  }

  public int[] Extensions()
  {
    return _toolICount;
  }

  internal override void Initialize()
  {
    // The lists are emptied rather than refilled, so after Initialize the mask lists hold no
    // entries until a setter or caller adds them.
    _toolImages.Clear();
    _toolImagesOff.Clear();
    _toolImagesDis.Clear();
    Array.Clear(_toolStatus, 0, _toolStatus.Length);
    Array.Clear(_toolMargin, 0, _toolMargin.Length);
    Array.Clear(_toolBackSpacing, 0, _toolBackSpacing.Length);
    Array.Clear(_toolFrontSpacing, 0, _toolFrontSpacing.Length);
    Array.Clear(_toolAlign, 0, _toolAlign.Length);
    Array.Clear(_toolBorder, 0, _toolBorder.Length);
    Array.Clear(_toolType, 0, _toolType.Length);
    Array.Clear(_tooSingleUse, 0, _tooSingleUse.Length);
    Array.Clear(_tooSingleUseDown, 0, _tooSingleUseDown.Length);
    Array.Clear(_toolICount, 0, _toolICount.Length);
    // The reset to 2 runs over the current PhaseCounts array, so a replacement array of another
    // length is reset in full.
    int n = _toolType.Length;
    for (int i = 0; i < n; i++)
    {
      _toolType[i] = 2;
    }
  }
}
