/*
 * Modal editor for one link record. It shows the record's id and name, and for its road it shows
 * the lane and two distances with a live total. On confirm, CollectResult builds a new record from
 * the boxes and keeps the original untouched. The base dialog supplies the layout helpers,
 * parsing, the validate callback and failure reporting. The road lookup only chooses the section
 * heading. The same format string is used for both distances and their total, so the three values
 * display alike.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

internal sealed class RoadEditor : ValidatedDialogBase<NetworkEditor.LinkData>
{
	internal RoadEditor(VISSIMNetwork network, NetworkEditor.LinkData link, Func<NetworkEditor.LinkData, string> validate) : base(RuntimeGuard.Lookup(1924351348), 440.0, 380.0, 380.0, 340.0, network, validate)
	{
		// A null link throws at once, because every field and the later fallbacks read from it.
		this.original = (link ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924351336)));
		this.SetLabelColumnWidth(120.0);
		this.SetSectionSpacing(12.0);
		this.SetValueMinWidth(24.0);
		string unit = this.FormatShortDistance();
		LinkModel road = ((network == null) ? null : network.GetRoad(link.linkId));
		this.idBox = ValidatedDialogBase<NetworkEditor.LinkData>.CreateRightAlignedTextBox(link.id.ToString(System.Globalization.CultureInfo.CurrentCulture));
		this.nameBox = ValidatedDialogBase<NetworkEditor.LinkData>.CreateTextBox(link.name);
		// Lane choices come from the network for road linkId, and the combo preselects the current
		// laneNumber.
		this.laneCombo = ValidatedDialogBase<NetworkEditor.LinkData>.CreateComboBoxByValue(ValidatedDialogBase<NetworkEditor.LinkData>.CreateLaneOptionsCached(network, link.linkId, link.laneNumber), link.laneNumber);
		this.firstDistanceBox = ValidatedDialogBase<NetworkEditor.LinkData>.CreateRightAlignedTextBox(this.FormatDistanceValue(link.position, RuntimeGuard.Lookup(1924565114)));
		this.secondDistanceBox = ValidatedDialogBase<NetworkEditor.LinkData>.CreateRightAlignedTextBox(this.FormatDistanceValue(link.length, RuntimeGuard.Lookup(1924565114)));
		// The left margin equals the 120 label-column width, so the total lines up under the value
		// boxes.
		this.totalText = new TextBlock
		{
			Foreground = Brushes.DimGray,
			Margin = new Thickness(120.0, 2.0, 0.0, 0.0)
		};
		this.firstDistanceBox.TextChanged += this.OnFirstDistanceChanged;
		this.secondDistanceBox.TextChanged += this.OnSecondDistanceChanged;
		StackPanel stackPanel = new StackPanel();
		stackPanel.Children.Add(this.CreateSection(RuntimeGuard.Lookup(1924350479), new FrameworkElement[]
		{
			this.CreateLabeledRow(RuntimeGuard.Lookup(1924547804), this.idBox),
			this.CreateLabeledRow(RuntimeGuard.Lookup(1924535721), this.nameBox)
		}));
		// The heading text depends on whether the road found is a SegmentProfile; a missing
		// network or road takes the other text. The road number linkId is appended either way.
		stackPanel.Children.Add(this.CreateSection(((road is SegmentProfile) ? RuntimeGuard.Lookup(1924345606) : RuntimeGuard.Lookup(1924345617)) + link.linkId.ToString(CultureInfo.CurrentCulture), new FrameworkElement[]
		{
			this.CreateLabeledRow(RuntimeGuard.Lookup(1924416607), this.laneCombo),
			this.CreateLabeledRow(RuntimeGuard.Lookup(1924344230), this.CreateRightLabeledRow(this.firstDistanceBox, unit)),
			this.CreateLabeledRow(RuntimeGuard.Lookup(1924298319), this.CreateRightLabeledRow(this.secondDistanceBox, unit)),
			this.totalText
		}));
		stackPanel.Children.Add(new TextBlock
		{
			Text = RuntimeGuard.Lookup(1924351325),
			TextWrapping = TextWrapping.Wrap,
			Foreground = Brushes.DimGray
		});
		// Runs once here because the TextChanged handlers fire only on later edits, and without
		// this call the total would start blank.
		this.UpdateTotal();
		this.BuildDialogContent(stackPanel, null, null, 8.0);
		this.AttachFocusOnLoad(new Func<IInputElement>(this.GetInitialFocus));
	}

	/// <summary>
	/// Shows the sum only when both boxes parse, for example 12.5 and 7.5 give 20 with the
	/// short-distance unit; if either box fails, the line goes blank instead of showing a partial
	/// sum.
	/// </summary>
	private void UpdateTotal()
	{
		double first;
		double second;
		this.totalText.Text = (ValidatedDialogBase<NetworkEditor.LinkData>.TryParseBoxDouble(this.firstDistanceBox, out first) && ValidatedDialogBase<NetworkEditor.LinkData>.TryParseBoxDouble(this.secondDistanceBox, out second)) ? (RuntimeGuard.Lookup(1924351627) + (first + second).ToString(RuntimeGuard.Lookup(1924565114), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + this.FormatShortDistance()) : string.Empty;
	}

	/// <summary>
	/// The id is checked first and the distances second, and the first failure returns the base
	/// failure result without building a record. The distances pass through TryUpdateValue together
	/// with their original values.
	/// </summary>
	protected override NetworkEditor.LinkData CollectResult()
	{
		double secondValue;
		NetworkEditor.LinkData result;
		long id;
		if (!ValidatedDialogBase<NetworkEditor.LinkData>.TryParseBoxLong(this.idBox, out id))
		{
			result = this.FailWithMessage(RuntimeGuard.Lookup(1924330589));
		}
		else
		{
			double firstValue;
			if (!this.TryUpdateValue(this.firstDistanceBox, this.original.position, out firstValue, RuntimeGuard.Lookup(1924565114)) || !this.TryUpdateValue(this.secondDistanceBox, this.original.length, out secondValue, RuntimeGuard.Lookup(1924565114)))
			{
				result = this.FailWithMessage(RuntimeGuard.Lookup(1924351736));
			}
			else
			{
				NetworkEditor.LinkData updated = new NetworkEditor.LinkData();
				updated.id = id;
				updated.name = this.nameBox.Text.Trim();
				// The road number is not editable here, so it is always carried over from the
				// original.
				updated.linkId = this.original.linkId;
				object selectedValue = this.laneCombo.SelectedValue;
				int? selectedLane;
				// With no int selected, for example an empty combo, the original lane laneNumber is kept.
				if (!(selectedValue is int))
				{
					selectedLane = null;
				}
				else
				{
					selectedLane = new int?((int)selectedValue);
				}
				updated.laneNumber = (selectedLane ?? this.original.laneNumber);
				updated.position = firstValue;
				updated.length = secondValue;
				result = updated;
			}
		}
		return result;
	}

	private void OnFirstDistanceChanged(object sender, TextChangedEventArgs e)
	{
		this.UpdateTotal();
	}

	private void OnSecondDistanceChanged(object sender, TextChangedEventArgs e)
	{
		this.UpdateTotal();
	}

	private IInputElement GetInitialFocus()
	{
		return this.nameBox;
	}

	private readonly NetworkEditor.LinkData original;

	private readonly TextBox idBox;

	private readonly TextBox nameBox;

	private readonly TextBox firstDistanceBox;

	private readonly TextBox secondDistanceBox;

	private readonly ComboBox laneCombo;

	private readonly TextBlock totalText;
}
