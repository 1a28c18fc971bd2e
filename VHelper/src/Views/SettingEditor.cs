/*
 * Builds an editor for one metric's display settings as a two-column grid. The left column lists
 * the level names. The right column holds an on/off toggle or a hint, a 360-pixel preview bar with
 * value labels, and a table of threshold inputs and colour pickers. Setting Kind once creates the
 * descriptor and builds everything, binding each input and picker two-way, by property name, to
 * the DataContext. Every change to an input, picker or toggle calls RefreshPreview, which reads
 * the values back from the settings object, repaints the bar and moves the labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Views;

public sealed class SettingEditor : Grid
{
	/// <summary>
	/// Besides being exposed through Kind, RefreshPreview reads this to choose between the speed
	/// scale and the density scale.
	/// </summary>
	private LosMetric kind;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private MeasureDefinition descriptor;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Border valueBorder;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private RadioButton onButton;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private RadioButton offButton;

	/// <summary>
	/// Threshold inputs in creation order; index k always matches descriptor Labels[k], which
	/// RefreshPreview relies on when it reads values back by index.
	/// </summary>
	private readonly List<Control> inputControls = new List<Control>();

	/// <summary>
	/// Pickers in creation order; index matches Thresholds[index], the settings key each picker is
	/// bound to.
	/// </summary>
	private readonly List<ColorPicker> colorPickers = new List<ColorPicker>();

	/// <summary>
	/// Text blocks on the canvas under the bar; this stays empty in Categorical mode.
	/// </summary>
	private readonly List<TextBlock> scaleLabels = new List<TextBlock>();

	public LosMetric Kind
	{
		get
		{
			return kind;
		}
		set
		{
			// Kind can be set only once, because a second build would append more children to this
			// grid and more entries to the shared lists.
			if (GetDescriptor() != null)
			{
				throw new InvalidOperationException(LocalizedStrings.GetString(1924644690));
			}
			kind = value;
			// The descriptor must exist before BuildLayout, since every builder reads its arrays.
			SetDescriptor(MeasureDefinition.Create(value));
			BuildLayout();
		}
	}

	internal MeasureDefinition GetDescriptor()
	{
		return descriptor;
	}

	private void SetDescriptor(MeasureDefinition value)
	{
		descriptor = value;
	}

	internal IReadOnlyList<Control> GetInputControls()
	{
		return inputControls;
	}

	internal Border GetValueBorder()
	{
		return valueBorder;
	}

	private void SetValueBorder(Border value)
	{
		valueBorder = value;
	}

	internal IReadOnlyList<TextBlock> GetScaleLabels()
	{
		return scaleLabels;
	}

	internal RadioButton GetOnButton()
	{
		return onButton;
	}

	private void SetOnButton(RadioButton value)
	{
		onButton = value;
	}

	internal RadioButton GetOffButton()
	{
		return offButton;
	}

	private void SetOffButton(RadioButton value)
	{
		offButton = value;
	}

	private static readonly Brush SeparatorBrush = new SolidColorBrush(Color.FromRgb(156, 163, 175));

	public SettingEditor()
	{
		// Two equal star columns: level names in column 0 and the editor panel in column 1.
		base.Margin = new Thickness(8.0, 6.0, 0.0, 8.0);
		base.ColumnDefinitions.Add(new ColumnDefinition());
		base.ColumnDefinitions.Add(new ColumnDefinition());
	}

	private void BuildLayout()
	{
		StackPanel stackPanel = new StackPanel();
		for (int i = 0; i < GetDescriptor().Levels().Length; i++)
		{
			Label label = new Label
			{
				Content = GetDescriptor().Levels()[i]
			};
			if (GetDescriptor().Kind() == EditorMode.Absolute && i == 1)
			{
				label.FontStyle = FontStyles.Italic;
			}
			stackPanel.Children.Add(label);
		}
		// No column is set here, so the level list takes the default column 0.
		base.Children.Add(stackPanel);
		StackPanel element = (GetDescriptor().Kind() switch
		{
			EditorMode.Absolute => new StackPanel
			{
				Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
			}, 
			_ => new StackPanel(), 
		});
		SetColumn(element, 1);
		if (GetDescriptor().Kind() == EditorMode.Absolute)
		{
			element.Children.Add(CreateToggleRow());
		}
		else
		{
			element.Children.Add(CreateHintText());
		}
		// The bar is built before the table so that scaleLabels exists before any input raises a
		// change event.
		element.Children.Add(CreateScaleBar());
		element.Children.Add(GetDescriptor().Kind() switch
		{
			EditorMode.Absolute => CreateLevelTable(), 
			EditorMode.Relative => CreateRatioTable(), 
			_ => CreateCategoryTable(), 
		});
		base.Children.Add(element);
	}

	/// <summary>
	/// Only the Off button is bound to the settings (by the key in Unit); On is simply its group
	/// partner. The group name is built from the descriptor name, so each editor's pair is
	/// exclusive only within itself.
	/// </summary>
	private Grid CreateToggleRow()
	{
		Grid grid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Left
		};
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		grid.Children.Add(new TextBlock
		{
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(5.0, 0.0, 16.0, 0.0),
			FontWeight = FontWeights.SemiBold,
			Text = GetDescriptor().Name + LocalizedStrings.GetString(1924628643)
		});
		string text = GetDescriptor().Name + LocalizedStrings.GetString(1924628637);
		SetOnButton(new RadioButton
		{
			GroupName = text,
			IsChecked = true,
			Content = LocalizedStrings.GetString(1924628621)
		});
		GetOnButton().SetResourceReference(FrameworkElement.StyleProperty, LocalizedStrings.GetString(1924628734));
		GetOnButton().Checked += OnInputChanged;
		SetOffButton(new RadioButton
		{
			GroupName = text,
			Content = LocalizedStrings.GetString(1924628690)
		});
		GetOffButton().SetResourceReference(FrameworkElement.StyleProperty, LocalizedStrings.GetString(1924628734));
		GetOffButton().Checked += OnInputChanged;
		// Unchecked is handled only on Off, because checking On unchecks Off, and that alone is
		// enough to trigger a refresh.
		GetOffButton().Unchecked += OnInputChanged;
		GetOffButton().SetBinding(ToggleButton.IsCheckedProperty, new Binding(GetDescriptor().Unit())
		{
			Mode = BindingMode.TwoWay
		});
		StackPanel stackPanel = new StackPanel
		{
			Orientation = Orientation.Horizontal
		};
		stackPanel.Children.Add(GetOnButton());
		stackPanel.Children.Add(new Border
		{
			Width = 1.0,
			Background = SeparatorBrush
		});
		stackPanel.Children.Add(GetOffButton());
		Border element = new Border
		{
			BorderBrush = SeparatorBrush,
			BorderThickness = new Thickness(1.0),
			CornerRadius = new CornerRadius(3.0),
			ToolTip = GetDescriptor().Description(),
			Child = stackPanel
		};
		SetColumn(element, 1);
		grid.Children.Add(element);
		return grid;
	}

	private static TextBlock CreateHintText()
	{
		TextBlock textBlock = new TextBlock
		{
			Margin = new Thickness(5.0, 0.0, 0.0, 6.0)
		};
		textBlock.Inlines.Add(new Run
		{
			Text = LocalizedStrings.GetString(1924628532)
		});
		textBlock.Inlines.Add(new Run
		{
			Text = LocalizedStrings.GetString(1924628621),
			FontWeight = FontWeights.SemiBold
		});
		return textBlock;
	}

	private StackPanel CreateScaleBar()
	{
		// In Absolute mode the bar is spaced below the toggle row and shows the description as a
		// tooltip.
		bool num = GetDescriptor().Kind() == EditorMode.Absolute;
		StackPanel stackPanel = new StackPanel
		{
			Margin = (num ? new Thickness(5.0, 8.0, 0.0, 4.0) : new Thickness(5.0, 0.0, 0.0, 6.0)),
			HorizontalAlignment = HorizontalAlignment.Left
		};
		SetValueBorder(new Border
		{
			Width = 360.0,
			Height = 18.0,
			BorderBrush = Brushes.Gray,
			BorderThickness = new Thickness(1.0),
			CornerRadius = new CornerRadius(2.0)
		});
		if (num)
		{
			GetValueBorder().ToolTip = GetDescriptor().Description();
		}
		stackPanel.Children.Add(GetValueBorder());
		// Categorical mode replaces the numeric scale with one equal-width column of text per
		// category, and it adds no scale labels.
		if (GetDescriptor().Kind() == EditorMode.Categorical)
		{
			UniformGrid uniformGrid = new UniformGrid
			{
				Width = 360.0,
				Height = 22.0,
				Columns = GetDescriptor().Categories().Length
			};
			string[] array = GetDescriptor().Categories();
			foreach (string text in array)
			{
				uniformGrid.Children.Add(new TextBlock
				{
					Text = text,
					FontSize = 10.0,
					TextAlignment = TextAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center
				});
			}
			stackPanel.Children.Add(uniformGrid);
			return stackPanel;
		}
		Canvas canvas = new Canvas
		{
			Width = 360.0,
			Height = 16.0
		};
		// This creates Labels.Length+1 blocks in Absolute mode (a leading zero plus one per
		// threshold) and one more in other modes for the closing 1. For example, with 4 labels
		// Absolute gets 5 blocks and Relative gets 6.
		for (int j = 0; j <= GetDescriptor().Labels().Length + (num ? 0 : 1); j++)
		{
			TextBlock textBlock = new TextBlock
			{
				FontSize = 10.0
			};
			scaleLabels.Add(textBlock);
			canvas.Children.Add(textBlock);
		}
		stackPanel.Children.Add(canvas);
		return stackPanel;
	}

	/// <summary>
	/// The table has a header row and then Labels.Length+1 rows of 28 pixels. Row k+1 shows where
	/// range k starts, an IntegerUpDown for threshold k (or the footnote on the last row), and
	/// picker k, giving Labels.Length+1 pickers in total.
	/// </summary>
	private Grid CreateLevelTable()
	{
		Grid grid = new Grid();
		grid.RowDefinitions.Add(new RowDefinition
		{
			Height = GridLength.Auto
		});
		for (int i = 0; i <= GetDescriptor().Labels().Length; i++)
		{
			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(28.0)
			});
		}
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(70.0)
		});
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(110.0)
		});
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = GridLength.Auto
		});
		string[] array = new string[3]
		{
			LocalizedStrings.GetString(1924628513),
			LocalizedStrings.GetString(1924628522),
			LocalizedStrings.GetString(1924628509)
		};
		for (int j = 0; j < array.Length; j++)
		{
			AddToGrid(grid, new TextBlock
			{
				Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
				FontWeight = FontWeights.SemiBold,
				Text = array[j]
			}, 0, j);
		}
		for (int k = 0; k <= GetDescriptor().Labels().Length; k++)
		{
			int column = k + 1;
			TextBlock element = new TextBlock
			{
				Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center
			};
			if (k == 0)
			{
				element.Text = LocalizedStrings.GetString(1924554142);
			}
			else
			{
				// From the second range on, the start text is bound to a property of the previous
				// row's input. The input from iteration k-1 is already in inputControls when this
				// binding is made.
				element.SetBinding(TextBlock.TextProperty, new Binding(LocalizedStrings.GetString(1924593443))
				{
					Source = inputControls[k - 1]
				});
			}
			AddToGrid(grid, element, column, 0);
			if (k < GetDescriptor().Labels().Length)
			{
				// Each input is limited to 0 through the descriptor's MaxValue, and its tooltip is
				// the matching entry of Values.
				IntegerUpDown integerUpDown = new IntegerUpDown
				{
					Minimum = 0,
					Maximum = GetDescriptor().MaxValue(),
					MinWidth = 60.0,
					ToolTip = GetDescriptor().Values()[k]
				};
				integerUpDown.ValueChanged += OnInputChanged;
				integerUpDown.SetBinding(UpDownBase<int?>.ValueProperty, new Binding(GetDescriptor().Labels()[k])
				{
					Mode = BindingMode.TwoWay
				});
				inputControls.Add(integerUpDown);
				AddToGrid(grid, integerUpDown, column, 1);
			}
			else
			{
				AddToGrid(grid, new TextBlock
				{
					Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
					VerticalAlignment = VerticalAlignment.Center,
					Text = GetDescriptor().Footnote()
				}, column, 1);
			}
			AddToGrid(grid, CreateColorPicker(k), column, 2);
		}
		return grid;
	}

	/// <summary>
	/// The layout mirrors the level table in ratio form: six star rows, three auto columns and one
	/// star column holding the pickers. Here row k is not shifted by a header.
	/// </summary>
	private Grid CreateRatioTable()
	{
		Grid grid = new Grid();
		for (int i = 0; i < 6; i++)
		{
			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(23.0, GridUnitType.Star)
			});
		}
		for (int j = 0; j < 3; j++)
		{
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
		}
		grid.ColumnDefinitions.Add(new ColumnDefinition());
		for (int k = 0; k <= GetDescriptor().Labels().Length; k++)
		{
			if (k == 0)
			{
				// The zero row's label is added without a row or column, so it takes the default
				// row 0, column 0.
				grid.Children.Add(new Label
				{
					Height = 23.0,
					VerticalAlignment = VerticalAlignment.Top,
					Content = LocalizedStrings.GetString(1924554142)
				});
			}
			else
			{
				Label label = new Label();
				label.SetBinding(ContentControl.ContentProperty, new Binding(LocalizedStrings.GetString(1924593443))
				{
					Source = inputControls[k - 1]
				});
				AddToGrid(grid, label, k, 0);
			}
			AddToGrid(grid, new Label
			{
				Content = LocalizedStrings.GetString(1924628481)
			}, k, 1);
			if (k < GetDescriptor().Labels().Length)
			{
				// Ratios range from 0 to 1 in steps of 0.01, matching the bar's 0-to-1 offsets
				// that RefreshPreview uses in Relative mode.
				DoubleUpDown doubleUpDown = new DoubleUpDown
				{
					Minimum = 0.0,
					Maximum = 1.0,
					MinWidth = 20.0,
					Increment = 0.01,
					ToolTip = GetDescriptor().Values()[k]
				};
				doubleUpDown.ValueChanged += OnInputChanged;
				doubleUpDown.SetBinding(UpDownBase<double?>.ValueProperty, new Binding(GetDescriptor().Labels()[k])
				{
					Mode = BindingMode.TwoWay
				});
				inputControls.Add(doubleUpDown);
				AddToGrid(grid, doubleUpDown, k, 2);
			}
			else
			{
				AddToGrid(grid, new Label
				{
					Content = GetDescriptor().Footnote()
				}, k, 2);
			}
			ColorPicker colorPicker = CreateColorPicker(k);
			// Only the second picker is pinned to 23 pixels at the bottom of its row.
			if (k == 1)
			{
				colorPicker.Height = 23.0;
				colorPicker.VerticalAlignment = VerticalAlignment.Bottom;
			}
			AddToGrid(grid, colorPicker, k, 3);
		}
		return grid;
	}

	/// <summary>
	/// Seven star rows, with one label and one picker per category. Every picker after the first is
	/// pinned to 23 pixels at the bottom of its row.
	/// </summary>
	private Grid CreateCategoryTable()
	{
		Grid grid = new Grid();
		for (int i = 0; i < 7; i++)
		{
			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(23.0, GridUnitType.Star)
			});
		}
		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(1.0, GridUnitType.Star)
		});
		grid.ColumnDefinitions.Add(new ColumnDefinition());
		for (int j = 0; j < GetDescriptor().Categories().Length; j++)
		{
			Label label = new Label
			{
				Height = 23.0,
				VerticalAlignment = VerticalAlignment.Top,
				Content = GetDescriptor().Categories()[j]
			};
			if (j == 0)
			{
				grid.Children.Add(label);
			}
			else
			{
				AddToGrid(grid, label, j, 0);
			}
			ColorPicker colorPicker = CreateColorPicker(j);
			if (j > 0)
			{
				colorPicker.Height = 23.0;
				colorPicker.VerticalAlignment = VerticalAlignment.Bottom;
			}
			AddToGrid(grid, colorPicker, j, 1);
		}
		return grid;
	}

	private ColorPicker CreateColorPicker(int index)
	{
		// The change handler is attached before the binding, so the first value the binding pushes
		// may already call RefreshPreview, which returns early while the lists are incomplete.
		ColorPicker colorPicker = new ColorPicker();
		colorPicker.SelectedColorChanged += OnInputChanged;
		colorPicker.SetBinding(ColorPicker.SelectedColorProperty, new Binding(GetDescriptor().Thresholds()[index])
		{
			Mode = BindingMode.TwoWay
		});
		colorPickers.Add(colorPicker);
		return colorPicker;
	}

	private static void AddToGrid(Grid grid, UIElement element, int row, int column)
	{
		Grid.SetRow(element, row);
		Grid.SetColumn(element, column);
		grid.Children.Add(element);
	}

	private void OnInputChanged(object sender, RoutedEventArgs e)
	{
		RefreshPreview();
	}

	internal void SyncFromSettings()
	{
		// Only Absolute mode has an Off button. Setting IsChecked from the stored bool raises
		// Checked or Unchecked, and the explicit refresh afterwards also covers the other modes.
		if (GetOffButton() is { } offButton && this.DataContext is VHelper.Properties.Settings settings)
		{
			offButton.IsChecked = (bool)settings[GetDescriptor().Unit()];
		}
		RefreshPreview();
	}

	internal void RefreshPreview()
	{
		VHelper.Properties.Settings settings = this.DataContext as VHelper.Properties.Settings;
		// This returns early when there is no settings DataContext, or while construction is still
		// raising events and fewer controls exist than the descriptor needs, so the index-based
		// reads below never run past the lists.
		if (settings == null || GetValueBorder() == null || colorPickers.Count < GetDescriptor().Thresholds().Length || inputControls.Count < GetDescriptor().Labels().Length)
		{
			return;
		}
		// Colours and values are read from the settings, not from the controls; the lists supply
		// only the count and index. The invariant culture lets integer and double settings both
		// become doubles.
		Color[] array = colorPickers.Select((ColorPicker picker, int index) => (Color)settings[GetDescriptor().Thresholds()[index]]).ToArray();
		double[] array2 = inputControls.Select((Control control, int index) => Convert.ToDouble(settings[GetDescriptor().Labels()[index]], CultureInfo.InvariantCulture)).ToArray();
		switch (GetDescriptor().Kind())
		{
		default:
			// Categorical mode uses only the colours, with no labels to place.
			GetValueBorder().Background = NetworkPalette.CreateGradientBrush(array);
			break;
		case EditorMode.Relative:
		{
			// Labels are spaced evenly: the first shows 0, the last shows 1, and label j in
			// between shows threshold j-1. For example, with 6 labels num is 5, and label 2 sits
			// at offset 0.4 showing array2[1]. The suffix is added to the last label only when
			// IsReversed is set.
			int num = scaleLabels.Count - 1;
			for (int j = 0; j <= num; j++)
			{
				PlaceLabel(scaleLabels[j], (j == 0) ? 0.0 : ((j == num) ? 1.0 : array2[j - 1]), j / (double)num, (j == num && GetDescriptor().IsReversed()) ? LocalizedStrings.GetString(1924561271) : string.Empty);
			}
			GetValueBorder().Background = NetworkPalette.CreateGradientBrush(array);
			break;
		}
		case EditorMode.Absolute:
		{
			// The toggle is read from the Off button when it exists and from the stored setting
			// otherwise.
			bool num = GetOffButton()?.IsChecked ?? ((bool)settings[GetDescriptor().Unit()]);
			ColorScale scale = ((kind != LosMetric.Speed) ? ColorScale.CreateDensityScale(array2, array, num, 0.0) : ColorScale.CreateSpeedScale(array2, array, num, 0.0));
			GetValueBorder().Background = scale.CreateBrush(false);
			// Here labels are placed at the scale's own stop offsets instead of even spacing:
			// label i uses offset i and shows 0 for i = 0, otherwise threshold i-1.
			IReadOnlyList<double> readOnlyList = scale.GetStopOffsets();
			for (int i = 0; i < scaleLabels.Count; i++)
			{
				PlaceLabel(scaleLabels[i], (i == 0) ? 0.0 : array2[i - 1], readOnlyList[i], (i == scaleLabels.Count - 1 && GetDescriptor().IsReversed()) ? LocalizedStrings.GetString(1924561271) : string.Empty);
			}
			break;
		}
		}
	}

	private static void PlaceLabel(TextBlock label, double value, double offset, string suffix)
	{
		// Measuring with unlimited space is needed because DesiredSize stays zero until the block
		// has been measured.
		label.Text = value.ToString(LocalizedStrings.GetString(1924608954)) + suffix;
		label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
		double num = 360.0 * offset - label.DesiredSize.Width / 2.0;
		// The label is centred on its offset, then clamped inside the 360-pixel bar. For example,
		// offset 1 with a width of 20 gives 350, which is clamped to 340; offset 0 gives -10,
		// which is clamped to 0.
		num = Math.Max(0.0, Math.Min(360.0 - label.DesiredSize.Width, num));
		Canvas.SetLeft(label, num);
	}
}
