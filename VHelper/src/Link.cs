/*
 * Plain data holders. A link record carries lane counts, a speed defaulting to 15 and a speed
 * difference. An error record formats itself as a tab-separated row under a matching header. A
 * generic comparer orders values by the type's own CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal sealed class Link
{
	public int FromNode { get; set; }
	public int ToNode { get; set; }
	public int Volume { get; set; } = 0;
	public string Label { get; set; }
	private int LanesForAll { get; set; }
	private int RemainingLanes { get; set; }
	public double Speed { get; set; } = 15.0;
	private double SpeedDiff { get; set; } = 0.0;

	public int GetLanesForAll()
	{
		return LanesForAll;
	}

	public void SetLanesForAll(int lanesForAll)
	{
		LanesForAll = lanesForAll;
	}

	public int GetRemainingLanes()
	{
		return RemainingLanes;
	}

	public void SetRemainingLanes(int remainingLanes)
	{
		RemainingLanes = remainingLanes;
	}

	public double GetSpeedDiff()
	{
		return SpeedDiff;
	}

	public void SetSpeedDiff(double speedDiff)
	{
		SpeedDiff = speedDiff;
	}
}

public sealed class RunErrorMessage
{
	public string ErrorType { get; set; }
	public string File { get; set; }
	public string Location { get; set; }
	public double Number { get; set; }
	private System.Windows.Point ErrorPoint { get; set; }

	public RunErrorMessage() { }
	public RunErrorMessage(string errorType, string file, string location, double number, Point errorPoint)
	{
		ErrorType = errorType;
		File = file;
		Location = location;
		Number = number;
		SetErrorPoint(errorPoint);
	}

	public Point GetErrorPoint()
	{
		return ErrorPoint;
	}

	public void SetErrorPoint(Point errorPoint)
	{
		ErrorPoint = errorPoint;
	}

	public override string ToString()
	{
		// Columns line up with GetTitle. Number is rounded to one decimal by Math.Round's default
		// round-half-to-even rule, so 2.25 becomes 2.2.
		return ErrorType + "\t" + File + "\t" + Location + "\t" + Math.Round(Number, 1);
	}

	public string GetTitle()
	{
		return "Error type" + "\t" + "File" + "\t" + "Location" + "\t" + "Number";
	}

}

public sealed class OrderComparer<T> : IComparer<T> where T : IComparable<T>
{
	public OrderComparer() { }

	/// <summary>
	/// Delegates to x.CompareTo, so a null x of a reference type throws NullReferenceException,
	/// while a null y is handed on to CompareTo.
	/// </summary>
	public int Compare(T x, T y)
	{
		return x.CompareTo(y);
	}
}
