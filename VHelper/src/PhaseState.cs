/*
 * Holds stage and ring timing arrays and 16-column boolean matrices, all sized by a fixed capacity
 * of 10 in the constructor. The getters hand out the live arrays and lists, so callers change this
 * state in place. The internal setters swap whole references. The constructor starts stage offsets
 * at 1 and gives stage blocks a diagonal pattern. RecordPeak keeps a running maximum. ResetLists
 * empties only the matrix lists and leaves the int arrays and the peak as they are.
 */
using System.Collections.Generic;

/// <summary>
/// 相位状态数据类，包含阶段与环的时长、偏移、绿灯等数组以及冲突矩阵
/// </summary>
public sealed class PhaseState : ResettableBase
{
	private int[] _ringBuffer;
	/// <summary>
	/// A running maximum that starts at 0, so negative values passed to RecordPeak never change it.
	/// </summary>
	private int _peak;
	private int[] _stageLengths;
	private int[] _stageOffsets;
	private int[] _stageGreens;
	/// <summary>
	/// After construction, each matrix list holds one 16-element row per index below the capacity.
	/// </summary>
	private List<bool[]> _stageConflicts;
	private List<bool[]> _stageBlocks;
	private int[] _ringLengths;
	private int[] _ringOffsets;
	private int[] _ringGreens;
	private int[] _ringMinimums;
	private int[] _ringMaximums;
	private int[] _ringYellows;
	private List<bool[]> _ringConflicts;
	private List<bool[]> _ringBlocks;
	private List<bool[]> _ringCrossings;
	private List<bool[]> _ringPhases;
	/// <summary>
	/// The field initializer runs before the constructor body, so the value 10 is in place when it
	/// sizes every int array and sets the row count of every list. Row width stays 16 whatever the
	/// capacity is.
	/// </summary>
	private int _capacity = 10;

	/// <summary>
	/// 初始化 PhaseState 的新实例，设置默认数组和值
	/// </summary>
	public PhaseState()
	{
		SetStageLengths(new int[_capacity]);
		SetStageOffsets(new int[_capacity]);
		SetStageGreens(new int[_capacity]);
		SetStageConflicts(new List<bool[]>());
		SetStageBlocks(new List<bool[]>());
		SetRingLengths(new int[_capacity]);
		SetRingOffsets(new int[_capacity]);
		SetRingGreens(new int[_capacity]);
		SetRingMinimums(new int[_capacity]);
		_ringBuffer = new int[_capacity];
		SetRingMaximums(new int[_capacity]);
		SetRingYellows(new int[_capacity]);
		SetRingConflicts(new List<bool[]>());
		SetRingBlocks(new List<bool[]>());
		SetRingCrossings(new List<bool[]>());
		SetRingPhases(new List<bool[]>());

		// Each pass appends exactly one row to each list, so the row counts end equal to the array
		// lengths.
		int i = 0;
		while (i < _capacity)
		{
			// Stage offsets start at 1, while every other int array keeps its default of 0.
			GetStageOffsets()[i] = 1;
			GetStageConflicts().Add(new bool[16]);
			GetRingConflicts().Add(new bool[16]);
			GetRingBlocks().Add(new bool[16]);
			GetRingCrossings().Add(new bool[16]);
			GetRingPhases().Add(new bool[16]);

			// Row i is true only at column i. For i = 3 the row is all false except row[3].
			// Because i stays below 10, columns 10 to 15 are always false.
			bool[] row = new bool[16];
			int j = 0;
			while (j < 16)
			{
				row[j] = j == i;
				j++;
			}
			GetStageBlocks().Add(row);
			i++;
		}
		_peak = 0;
	}

	/// <summary>
	/// 获取阶段时长数组
	/// </summary>
	public int[] GetStageLengths()
	{
		// Returns the live array rather than a copy, so callers' writes change this object.
		return _stageLengths;
	}

	/// <summary>
	/// Stores the reference as given, without copying or resizing it.
	/// </summary>
	internal void SetStageLengths(int[] value)
	{
		_stageLengths = value;
	}

	/// <summary>
	/// 获取阶段偏移数组
	/// </summary>
	public int[] GetStageOffsets()
	{
		return _stageOffsets;
	}

	internal void SetStageOffsets(int[] value)
	{
		_stageOffsets = value;
	}

	/// <summary>
	/// 获取阶段绿灯数组
	/// </summary>
	public int[] GetStageGreens()
	{
		return _stageGreens;
	}

	internal void SetStageGreens(int[] value)
	{
		_stageGreens = value;
	}

	/// <summary>
	/// 获取阶段冲突列表
	/// </summary>
	public List<bool[]> GetStageConflicts()
	{
		return _stageConflicts;
	}

	internal void SetStageConflicts(List<bool[]> value)
	{
		_stageConflicts = value;
	}

	/// <summary>
	/// 获取阶段分块列表
	/// </summary>
	public List<bool[]> GetStageBlocks()
	{
		return _stageBlocks;
	}

	internal void SetStageBlocks(List<bool[]> value)
	{
		_stageBlocks = value;
	}

	/// <summary>
	/// 获取环时长数组
	/// </summary>
	public int[] GetRingLengths()
	{
		return _ringLengths;
	}

	internal void SetRingLengths(int[] value)
	{
		_ringLengths = value;
	}

	/// <summary>
	/// 获取环偏移数组
	/// </summary>
	public int[] GetRingOffsets()
	{
		return _ringOffsets;
	}

	internal void SetRingOffsets(int[] value)
	{
		_ringOffsets = value;
	}

	/// <summary>
	/// 获取环绿灯数组
	/// </summary>
	public int[] GetRingGreens()
	{
		return _ringGreens;
	}

	internal void SetRingGreens(int[] value)
	{
		_ringGreens = value;
	}

	/// <summary>
	/// 获取环最小值数组
	/// </summary>
	public int[] GetRingMinimums()
	{
		return _ringMinimums;
	}

	internal void SetRingMinimums(int[] value)
	{
		_ringMinimums = value;
	}

	/// <summary>
	/// 获取环最大值数组
	/// </summary>
	public int[] GetRingMaximums()
	{
		return _ringMaximums;
	}

	internal void SetRingMaximums(int[] value)
	{
		_ringMaximums = value;
	}

	/// <summary>
	/// 获取环黄灯数组
	/// </summary>
	public int[] GetRingYellows()
	{
		return _ringYellows;
	}

	internal void SetRingYellows(int[] value)
	{
		_ringYellows = value;
	}

	/// <summary>
	/// 获取环冲突列表
	/// </summary>
	public List<bool[]> GetRingConflicts()
	{
		return _ringConflicts;
	}

	internal void SetRingConflicts(List<bool[]> value)
	{
		_ringConflicts = value;
	}

	/// <summary>
	/// 获取环分块列表
	/// </summary>
	public List<bool[]> GetRingBlocks()
	{
		return _ringBlocks;
	}

	internal void SetRingBlocks(List<bool[]> value)
	{
		_ringBlocks = value;
	}

	/// <summary>
	/// 获取环交叉列表
	/// </summary>
	public List<bool[]> GetRingCrossings()
	{
		return _ringCrossings;
	}

	internal void SetRingCrossings(List<bool[]> value)
	{
		_ringCrossings = value;
	}

	/// <summary>
	/// 获取环相位列表
	/// </summary>
	public List<bool[]> GetRingPhases()
	{
		return _ringPhases;
	}

	internal void SetRingPhases(List<bool[]> value)
	{
		_ringPhases = value;
	}

	/// <summary>
	/// 获取容量
	/// </summary>
	public int GetCapacity()
	{
		// Always 10, since nothing in this class assigns _capacity after its initializer.
		return _capacity;
	}

	/// <summary>
	/// 记录峰值，仅当新值更大时更新
	/// </summary>
	public void RecordPeak(int value)
	{
		// The comparison is strict. After 5, recording 3 or 5 keeps 5, and recording 7 raises the
		// peak to 7.
		if (value > _peak)
		{
			_peak = value;
		}
	}

	/// <summary>
	/// 获取峰值
	/// </summary>
	public int GetPeak()
	{
		return _peak;
	}

	/// <summary>
	/// 清空所有列表
	/// </summary>
	internal override void ResetLists()
	{
		// After this every list has zero rows, so indexing a stage or ring row throws until rows
		// are added again.
		GetStageConflicts().Clear();
		GetStageBlocks().Clear();
		GetRingConflicts().Clear();
		GetRingBlocks().Clear();
		GetRingCrossings().Clear();
		GetRingPhases().Clear();
	}
}
