/*
 * Holds a run's options behind get/set pairs whose setters store values unchecked. The defaults
 * are a time step of 15, enabled, labels shown, no start time, a threshold of 0 and an empty ID
 * list.
 */
using System;
using System.Collections.Generic;

internal sealed class RunOptions2
{
	private int _threshold;

	private DateTime? _startTime;

	/// <summary>
	/// SetSelectedIds keeps the caller's list itself, so later changes to it show up here, and null
	/// is accepted.
	/// </summary>
	private IList<int> _selectedIds = new List<int>();

	private double _timeStep = 15d;

	private bool _isEnabled = true;

	private bool _showLabels = true;

	internal IList<int> GetSelectedIds()
	{
		return _selectedIds;
	}

	internal void SetSelectedIds(IList<int> value)
	{
		_selectedIds = value;
	}

	internal int GetThreshold()
	{
		return _threshold;
	}

	internal void SetThreshold(int value)
	{
		_threshold = value;
	}

	internal DateTime? GetStartTime()
	{
		return _startTime;
	}

	internal void SetStartTime(DateTime? value)
	{
		_startTime = value;
	}

	internal double GetTimeStep()
	{
		return _timeStep;
	}

	internal void SetTimeStep(double value)
	{
		_timeStep = value;
	}

	internal bool GetIsEnabled()
	{
		return _isEnabled;
	}

	internal void SetIsEnabled(bool value)
	{
		_isEnabled = value;
	}

	internal bool GetShowLabels()
	{
		return _showLabels;
	}

	internal void SetShowLabels(bool value)
	{
		_showLabels = value;
	}
}
