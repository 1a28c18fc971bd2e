/*
 * Holds the display settings for one legend entry: an id and a name exposed as properties, plus
 * fill and stroke as a WPF brush and pen, matching Color values, visibility, label, description
 * and unit through get and set methods. Nothing keeps a brush or pen in step with its Color, so
 * each pair must be set together.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

public sealed class LegendStyle
{
	public int ID
	{
		get
		{
			return this.id;
		}

		set
		{
			this.id = value;
		}
	}

	public string Name
	{
		get
		{
			return this.name;
		}


		set
		{
			this.name = value;
		}
	}

	public Brush GetFill()
	{
		return this.fill;
	}

	/// <summary>
	/// Stores the brush as given; fillColor is not derived from it, so both must be updated when
	/// the fill changes.
	/// </summary>
	public void SetFill(Brush value)
	{
		this.fill = value;
	}

	public Pen GetStroke()
	{
		return this.stroke;
	}

	public void SetStroke(Pen value)
	{
		this.stroke = value;
	}

	public bool GetVisible()
	{
		return this.visible;
	}

	public void SetVisible(bool value)
	{
		this.visible = value;
	}

	public string GetDescription()
	{
		return this.description;
	}

	public void SetDescription(string value)
	{
		this.description = value;
	}

	public Color GetFillColor()
	{
		return this.fillColor;
	}

	public void SetFillColor(Color value)
	{
		this.fillColor = value;
	}

	public string GetLabel()
	{
		return this.label;
	}

	public void SetLabel(string value)
	{
		this.label = value;
	}

	public Color GetStrokeColor()
	{
		return this.strokeColor;
	}

	public void SetStrokeColor(Color value)
	{
		this.strokeColor = value;
	}

	public string GetUnit()
	{
		return this.unit;
	}

	public void SetUnit(string value)
	{
		this.unit = value;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int id;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string name;

	/// <summary>
	/// visible is the only field with an initializer, so a new legend entry is visible until
	/// SetVisible(false) is called.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool visible = true;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Brush fill;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Pen stroke;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string description;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Color fillColor;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string label;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Color strokeColor;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string unit;
}
