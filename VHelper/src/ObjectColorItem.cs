/*
 * Read-only display row that pairs text fields with up to two color swatches. The constructor
 * fills every property once through private setters. It turns each optional color into a frozen
 * brush plus a matching visibility, so a bound view can show or collapse each swatch with no
 * further logic.
 */
using System.Windows;
using System.Windows.Media;

internal sealed class ObjectColorItem
{
	private string _DisplayName;

	private string _TypeName;

	private Brush _ObjectColorBrush;

	private Visibility _ObjectColorSwatchVisibility;

	private string _Description;

	private string _Units;

	private Brush _SecondaryColorBrush;

	private Visibility _SecondaryColorSwatchVisibility;

	private string _Notes;

	public string DisplayName
	{
		get
		{
			return _DisplayName;
		}
		private set
		{
			_DisplayName = value;
		}
	}

	public string TypeName
	{
		get
		{
			return _TypeName;
		}
		private set
		{
			_TypeName = value;
		}
	}

	public Brush ObjectColorBrush
	{
		get
		{
			return _ObjectColorBrush;
		}
		private set
		{
			_ObjectColorBrush = value;
		}
	}

	public Visibility ObjectColorSwatchVisibility
	{
		get
		{
			return _ObjectColorSwatchVisibility;
		}
		private set
		{
			_ObjectColorSwatchVisibility = value;
		}
	}

	public string Description
	{
		get
		{
			return _Description;
		}
		private set
		{
			_Description = value;
		}
	}

	public string Units
	{
		get
		{
			return _Units;
		}
		private set
		{
			_Units = value;
		}
	}

	public Brush SecondaryColorBrush
	{
		get
		{
			return _SecondaryColorBrush;
		}
		private set
		{
			_SecondaryColorBrush = value;
		}
	}

	public Visibility SecondaryColorSwatchVisibility
	{
		get
		{
			return _SecondaryColorSwatchVisibility;
		}
		private set
		{
			_SecondaryColorSwatchVisibility = value;
		}
	}

	public string Notes
	{
		get
		{
			return _Notes;
		}
		private set
		{
			_Notes = value;
		}
	}

	/// <summary>
	/// A missing color yields a transparent brush and a Collapsed swatch, and a present color
	/// yields a solid brush and a Visible swatch, so a hidden swatch never depends on its brush.
	/// </summary>
	public ObjectColorItem(string displayName, string typeName, Color? objectColor, string description, string units, Color? secondaryColor, string notes)
	{
		DisplayName = displayName;
		TypeName = typeName;
		Description = description;
		Units = units;
		Notes = notes;
		ObjectColorBrush = CreateColorBrush(objectColor);
		SecondaryColorBrush = CreateColorBrush(secondaryColor);
		ObjectColorSwatchVisibility = (objectColor.HasValue ? Visibility.Visible : Visibility.Collapsed);
		SecondaryColorSwatchVisibility = (secondaryColor.HasValue ? Visibility.Visible : Visibility.Collapsed);
	}

	/// <summary>
	/// Freezing makes the brush unchangeable, which lets WPF share it across threads and skip
	/// change tracking; for null, the shared Transparent brush is returned instead.
	/// </summary>
	private static Brush CreateColorBrush(Color? color)
	{
		if (!color.HasValue)
		{
			return Brushes.Transparent;
		}
		SolidColorBrush val = new SolidColorBrush(color.Value);
		val.Freeze();
		return val;
	}
}
