/*
 * Holds one result set: two scalar values and paired primary and alternate tables of per-id
 * values, per-id flags, named weights and named labels. The constructor creates every table empty,
 * so a getter returns null only if a setter was given null. Getters hand out the live
 * dictionaries, so a caller that changes one changes this object. CopyFrom moves all ten members
 * from another instance through the same getters and setters.
 */
using System.Collections.Generic;

public sealed class ResultSet
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private double baseValue;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private double scaleValue;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<long, Dictionary<float, double>> valueTable;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<long, Dictionary<float, double>> altValueTable;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<long, bool> flagTable;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<long, bool> altFlagTable;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<string, double> weights;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<string, double> altWeights;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<string, SortedList<float, string>> labels;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private Dictionary<string, SortedList<float, string>> altLabels;

	public ResultSet()
	{
		this.valueTable = new Dictionary<long, Dictionary<float, double>>();
		this.altValueTable = new Dictionary<long, Dictionary<float, double>>();
		this.flagTable = new Dictionary<long, bool>();
		this.altFlagTable = new Dictionary<long, bool>();
		this.weights = new Dictionary<string, double>();
		this.altWeights = new Dictionary<string, double>();
		this.labels = new Dictionary<string, SortedList<float, string>>();
		this.altLabels = new Dictionary<string, SortedList<float, string>>();
	}

	public double GetBaseValue()
	{
		return this.baseValue;
	}

	public void SetBaseValue(double a)
	{
		this.baseValue = a;
	}

	public double GetScaleValue()
	{
		return this.scaleValue;
	}

	public void SetScaleValue(double a)
	{
		this.scaleValue = a;
	}

	public Dictionary<long, Dictionary<float, double>> GetValueTable()
	{
		return this.valueTable;
	}

	/// <summary>
	/// SetFlagTable and SetAltFlagTable are overloaded, and the compiler picks the overload by
	/// argument type, so this one replaces the value table, not the flag table.
	/// </summary>
	public void SetFlagTable(Dictionary<long, Dictionary<float, double>> a)
	{
		this.valueTable = a;
	}

	public Dictionary<long, Dictionary<float, double>> GetAltValueTable()
	{
		return this.altValueTable;
	}

	/// <summary>
	/// Chosen by its parameter type, this overload replaces the alternate value table.
	/// </summary>
	public void SetAltFlagTable(Dictionary<long, Dictionary<float, double>> a)
	{
		this.altValueTable = a;
	}

	public Dictionary<long, bool> GetFlagTable()
	{
		return this.flagTable;
	}

	public void SetFlagTable(Dictionary<long, bool> a)
	{
		this.flagTable = a;
	}

	public Dictionary<long, bool> GetAltFlagTable()
	{
		return this.altFlagTable;
	}

	public void SetAltFlagTable(Dictionary<long, bool> a)
	{
		this.altFlagTable = a;
	}

	public Dictionary<string, double> GetWeights()
	{
		return this.weights;
	}

	/// <summary>
	/// This overload replaces the weights dictionary.
	/// </summary>
	public void SetFlagTable(Dictionary<string, double> a)
	{
		this.weights = a;
	}

	public Dictionary<string, double> GetAltWeights()
	{
		return this.altWeights;
	}

	/// <summary>
	/// This overload replaces the alternate weights dictionary.
	/// </summary>
	public void SetAltFlagTable(Dictionary<string, double> a)
	{
		this.altWeights = a;
	}

	public Dictionary<string, SortedList<float, string>> GetLabels()
	{
		return this.labels;
	}

	/// <summary>
	/// This overload replaces the labels dictionary.
	/// </summary>
	public void SetFlagTable(Dictionary<string, SortedList<float, string>> a)
	{
		this.labels = a;
	}

	public Dictionary<string, SortedList<float, string>> GetAltLabels()
	{
		return this.altLabels;
	}

	/// <summary>
	/// This overload replaces the alternate labels dictionary.
	/// </summary>
	public void SetAltFlagTable(Dictionary<string, SortedList<float, string>> a)
	{
		this.altLabels = a;
	}

	/// <summary>
	/// Each call passes the other set's dictionary reference, so afterwards both instances share
	/// the same tables and a change through one shows in the other, while the two doubles are
	/// copied as values. Overload resolution sends each table to the member of its type; for
	/// example, GetWeights goes to the weights overload of SetFlagTable.
	/// </summary>
	internal void CopyFrom(ResultSet a)
	{
		this.SetBaseValue(a.GetBaseValue());
		this.SetScaleValue(a.GetScaleValue());
		this.SetFlagTable(a.GetValueTable());
		this.SetAltFlagTable(a.GetAltValueTable());
		this.SetFlagTable(a.GetFlagTable());
		this.SetAltFlagTable(a.GetAltFlagTable());
		this.SetFlagTable(a.GetWeights());
		this.SetAltFlagTable(a.GetAltWeights());
		this.SetFlagTable(a.GetLabels());
		this.SetAltFlagTable(a.GetAltLabels());
	}
}
