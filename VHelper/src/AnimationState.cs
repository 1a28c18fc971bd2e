/*
 * Holds one mutable animation sample: a timestamp, a frame index, X and Y offsets and scales, a
 * sample count, an elapsed value, an optional single target, an active flag, a weight and an array
 * of optional targets. Each field is read and written only through its paired get and set method,
 * and no setter checks ranges.
 */
using System;

internal sealed class AnimationState
{
	private DateTime timestamp;

	private int frameIndex;

	private double offsetX;

	private double offsetY;

	private double scaleX;

	private double scaleY;

	private int sampleCount;

	private double elapsed;

	private double? target;

	private bool active;

	private double weight;

	/// <summary>
	/// The array is stored and returned by reference, so changing an element through GetTargets
	/// changes this state too, and nothing ties its length to sampleCount.
	/// </summary>
	private double?[] targets;

	internal DateTime GetTimestamp()
	{
		return timestamp;
	}

	internal void SetTimestamp(DateTime value)
	{
		timestamp = value;
	}

	internal int GetFrameIndex()
	{
		return frameIndex;
	}

	internal void SetFrameIndex(int value)
	{
		frameIndex = value;
	}

	internal double GetOffsetX()
	{
		return offsetX;
	}

	internal void SetOffsetX(double value)
	{
		offsetX = value;
	}

	internal double GetOffsetY()
	{
		return offsetY;
	}

	internal void SetOffsetY(double value)
	{
		offsetY = value;
	}

	internal double GetScaleX()
	{
		return scaleX;
	}

	internal void SetScaleX(double value)
	{
		scaleX = value;
	}

	internal double GetScaleY()
	{
		return scaleY;
	}

	internal void SetScaleY(double value)
	{
		scaleY = value;
	}

	internal int GetSampleCount()
	{
		return sampleCount;
	}

	internal void SetSampleCount(int value)
	{
		sampleCount = value;
	}

	internal double GetElapsed()
	{
		return elapsed;
	}

	internal void SetElapsed(double value)
	{
		elapsed = value;
	}

	internal double? GetTarget()
	{
		return target;
	}

	internal void SetTarget(double? value)
	{
		target = value;
	}

	internal bool IsActive()
	{
		return active;
	}

	internal void SetActive(bool value)
	{
		active = value;
	}

	internal double GetWeight()
	{
		return weight;
	}

	internal void SetWeight(double value)
	{
		weight = value;
	}

	internal double?[] GetTargets()
	{
		return targets;
	}

	internal void SetTargets(double?[] value)
	{
		targets = value;
	}
}
