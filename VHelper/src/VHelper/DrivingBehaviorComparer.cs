/*
 * Turns driving-behaviour objects into report documents and into comparison rows, showing each
 * parameter in the network's units and marking whether it differs from its default or falls
 * outside its valid range. BuildBehaviorSections produces three documents (general, following,
 * lane change), each holding titled sections of option items. Defaults, bounds and descriptions
 * are read by reflection from sibling properties named after each attribute. BuildCompareRows
 * builds the same three documents for every behaviour with all sections included, then matches
 * items purely by position. Every builder must therefore emit the same section and item layout for
 * any behaviour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper;

internal sealed class DrivingBehaviorComparer
{
	/// <summary>
	/// May be null; every use falls back to unit code 0 or skips the name lookup.
	/// </summary>
	private readonly VISSIMNetwork network;

	/// <summary>
	/// Taken once per instance, so every number this object formats uses the same locale and
	/// compared strings stay consistent.
	/// </summary>
	private readonly CultureInfo culture = CultureInfo.CurrentCulture;

	private readonly string distanceUnit;

	private readonly string accelerationUnit;

	private readonly string speedUnit;

	/// <summary>
	/// Unit labels are resolved once here; a null network yields the labels for unit code 0.
	/// </summary>
	public DrivingBehaviorComparer(VISSIMNetwork network)
	{
		this.network = network;
		distanceUnit = UnitConverter.ShortDistanceLabel(network?.ShortDistanceUnit ?? 0);
		// The acceleration label is the distance label followed by a fixed suffix, so it changes
		// with the distance unit.
		accelerationUnit = distanceUnit + RuntimeGuard.Lookup(1924562134);
		speedUnit = UnitConverter.SpeedUnitLabel(network?.SpeedUnit ?? 0);
	}

	/// <summary>
	/// Fills a summary record. Category holds the count of vehicle-class following entries as text,
	/// and an empty string when there are none.
	/// </summary>
	public DrivingBehaviorInfo CreateBehaviorRecord(VISSIMDrivingBehavior behavior, LinkTypeSummary summary)
	{
		DrivingBehaviorInfo info = new DrivingBehaviorInfo();
		info.Behavior = behavior;
		info.Links = summary.GetSummaryCode();
		info.Usage = summary.Description;
		info.Model = MapModelAbbreviation(behavior.carFollowModType);
		info.Description = MapLaneChangeRule(behavior.lnChgRule);
		info.Category = ((behavior.VehClassFollowing.Count > 0) ? behavior.VehClassFollowing.Count.ToString(culture) : string.Empty);
		return info;
	}

	/// <summary>
	/// The order of the three documents is fixed; BuildCompareRows indexes them by position and
	/// relies on every behaviour producing them in this order.
	/// </summary>
	public List<ReportDocument> BuildBehaviorSections(VISSIMDrivingBehavior behavior, bool includeAll)
	{
		return new List<ReportDocument> { BuildGeneralReport(behavior), BuildFollowingReport(behavior, includeAll), BuildLaneChangeReport(behavior) };
	}

	/// <summary>
	/// Needs at least one behaviour, since documents[0] is indexed directly and an empty list
	/// throws. The first behaviour's layout supplies the groups and labels, and each other
	/// behaviour's item is taken at the same table, section and item index. Because
	/// BuildCompareSections passes includeAll = true, both car-following parameter sections are
	/// always present, which keeps the layouts aligned.
	/// </summary>
	public List<DrivingBehaviorCompareRow> BuildCompareRows(IList<VISSIMDrivingBehavior> behaviors)
	{
		List<List<ReportDocument>> documents = behaviors.Select(BuildCompareSections).ToList();
		List<DrivingBehaviorCompareRow> rows = new List<DrivingBehaviorCompareRow>();
		List<ReportDocument> first = documents[0];
		for (int tableIndex = 0; tableIndex < first.Count; tableIndex++)
		{
			for (int sectionIndex = 0; sectionIndex < first[tableIndex].Sections.Count; sectionIndex++)
			{
				Playlist section = first[tableIndex].Sections[sectionIndex];
				// The group label is the document title, plus a separator and the section title
				// when the section has one.
				string group = first[tableIndex].GetTitle() + (section.HasTitle ? (RuntimeGuard.Lookup(1924404773) + section.Title) : string.Empty);
				// Left and Right columns are flattened in that order, so an item's index counts
				// all Left items first and then the Right items.
				List<OptionItem> items = section.Left.Concat(section.Right).ToList();
				for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
				{
					// ElementAt re-enumerates the concatenation for every behaviour and item,
					// pulling the item at the same position from each behaviour's matching
					// section.
					List<OptionItem> values = documents.Select((List<ReportDocument> candidate) => candidate[tableIndex].Sections[sectionIndex].Left.Concat(candidate[tableIndex].Sections[sectionIndex].Right).ElementAt(itemIndex)).ToList();
					// Ordinary sections give one row per item. An active section, used only for
					// the paired deceleration values, gives two rows per item: the own value, then
					// the trailing value kept in Category. For example, three pair items yield six
					// rows.
					if (!section.IsActive)
					{
						rows.Add(CreateCompareRow(group, items[itemIndex].Label, values.Select(FormatItemValue)));
						continue;
					}
					rows.Add(CreateCompareRow(group, items[itemIndex].Label + RuntimeGuard.Lookup(1924404776), values.Select((OptionItem row) => row.Value)));
					rows.Add(CreateCompareRow(group, items[itemIndex].Label + RuntimeGuard.Lookup(1924404767), values.Select((OptionItem row) => row.Category)));
				}
			}
			// Only the following document sets IsEnabled, so exactly one extra row per comparison
			// lists each behaviour's following vehicle classes.
			if (first[tableIndex].IsEnabled)
			{
				rows.Add(CreateCompareRow(first[tableIndex].GetTitle() + RuntimeGuard.Lookup(1924404745), RuntimeGuard.Lookup(1924404812), behaviors.Select(FormatVehicleClassList)));
			}
		}
		return rows;
	}

	private static DrivingBehaviorCompareRow CreateCompareRow(string group, string parameter, IEnumerable<string> values)
	{
		// The identity Select only materialises the sequence. Differs compares the formatted
		// strings ordinally, so two numbers that format to the same text count as equal.
		string[] array = values.Select((string value) => value).ToArray();
		return new DrivingBehaviorCompareRow
		{
			Group = group,
			Parameter = parameter,
			Values = array,
			Differs = array.Distinct().Count() > 1
		};
	}

	/// <summary>
	/// Checkbox items have no plain value, so they render as one of two fixed labels. When the item
	/// also has a value, such as the standstill distance, that value is appended between two
	/// markers.
	/// </summary>
	private static string FormatItemValue(OptionItem item)
	{
		if (item.IsHidden)
		{
			string text = (item.IsChecked ? RuntimeGuard.Lookup(1924536570) : RuntimeGuard.Lookup(1924536563));
			return item.HasValue ? (text + RuntimeGuard.Lookup(1924536494) + item.Value + RuntimeGuard.Lookup(1924536465)) : text;
		}
		return item.Value;
	}

	/// <summary>
	/// Builds the general document. Its recovery entries are enabled only when recovSlow is set, so
	/// they appear inactive while their values are still shown.
	/// </summary>
	private ReportDocument BuildGeneralReport(VISSIMDrivingBehavior behavior)
	{
		ReportDocument document = new ReportDocument();
		document.SetTitle(RuntimeGuard.Lookup(1924405178));
		Playlist lookAhead = AddSection(document, RuntimeGuard.Lookup(1924405162));
		lookAhead.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405132), FormatDistance(behavior.lookAheadDistMin, 2), true));
		lookAhead.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405234), FormatDistance(behavior.lookAheadDistMax, 2), true));
		lookAhead.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405216), behavior.numInteractObj.ToString(culture), true));
		lookAhead.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405196), behavior.numInteractVeh.ToString(culture), true));
		Playlist lookBack = AddSection(document, RuntimeGuard.Lookup(1924405035));
		lookBack.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405132), FormatDistance(behavior.lookBackDistMin, 2), true));
		lookBack.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405234), FormatDistance(behavior.lookBackDistMax, 2), true));
		Playlist recovery = AddSection(document, RuntimeGuard.Lookup(1924404994));
		recovery.Left.Add(CreateCheckItem(RuntimeGuard.Lookup(1924405086), behavior.recovSlow));
		// Recovery fractions are shown as percentages through FormatPercent, while the recovery
		// distance uses zero decimals instead of two.
		recovery.Left.Add(CreateItem(RuntimeGuard.Lookup(1924535357), FormatPercent(behavior.recovSpeed), behavior.recovSlow));
		recovery.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405066), FormatPercent(behavior.recovAcc), behavior.recovSlow));
		recovery.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405415), FormatPercent(behavior.recovSafDist), behavior.recovSlow));
		recovery.Left.Add(CreateItem(RuntimeGuard.Lookup(1924411629), FormatDistance(behavior.recovDist, 0), behavior.recovSlow));
		Playlist standstill = AddSection(document, null);
		// The standstill entry is a checkbox that also carries a distance value, which
		// FormatItemValue shows after the checked state.
		OptionItem standDist = CreateCheckItem(RuntimeGuard.Lookup(1924405405), behavior.standDistIsFix);
		standDist.Value = FormatDistance(behavior.standDist, 2);
		standstill.Left.Add(standDist);
		standstill.Left.Add(CreateCheckItem(RuntimeGuard.Lookup(1924405474), behavior.jerkLimit));
		return document;
	}

	/// <summary>
	/// Builds the car-following document. When includeAll is false, only the parameter section of
	/// the model in use is added. When it is true, both sections are added under different titles,
	/// and the parameters of the model not in use show a placeholder instead of their values.
	/// </summary>
	private ReportDocument BuildFollowingReport(VISSIMDrivingBehavior behavior, bool includeAll)
	{
		ReportDocument document = new ReportDocument();
		document.SetTitle(RuntimeGuard.Lookup(1924405464));
		// Marks this document as the one whose vehicle-class list BuildCompareRows adds as an
		// extra row.
		document.IsEnabled = true;
		document.SetFooter(distanceUnit);
		bool w74Model = UsesModel(behavior, RuntimeGuard.Lookup(1924562247));
		bool w99Model = UsesModel(behavior, RuntimeGuard.Lookup(1924562609));
		Playlist general = AddSection(document, null);
		general.Left.Add(CreateItem(RuntimeGuard.Lookup(1924405464), MapModelCode(behavior.carFollowModType), true));
		// A Capacity of zero or less is shown as a fixed placeholder text rather than a number.
		general.Right.Add(CreateItem(RuntimeGuard.Lookup(1924405298), (behavior.Capacity > 0) ? behavior.Capacity.ToString(RuntimeGuard.Lookup(1924548024), culture) : RuntimeGuard.Lookup(1924405276), true));
		if (w99Model || includeAll)
		{
			Playlist w99 = AddSection(document, includeAll ? RuntimeGuard.Lookup(1924405345) : RuntimeGuard.Lookup(1924405256));
			w99.Left.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405319), RuntimeGuard.Lookup(1924561951), behavior.w99cc0, distanceUnit));
			// The displayed text is the time-distribution description, but the default and range
			// checks still run on the numeric w99cc1 value.
			w99.Left.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405671), RuntimeGuard.Lookup(1924562011), behavior.w99cc1, null, FormatTimeDistribution(behavior.w99cc1Distr, behavior.w99cc1)));
			w99.Left.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405633), RuntimeGuard.Lookup(1924562354), behavior.w99cc2, distanceUnit));
			w99.Left.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405716), RuntimeGuard.Lookup(1924562327), behavior.w99cc3, null));
			w99.Left.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405541), RuntimeGuard.Lookup(1924562316), behavior.w99cc4, null));
			w99.Right.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405507), RuntimeGuard.Lookup(1924562405), behavior.w99cc5, null));
			w99.Right.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405609), RuntimeGuard.Lookup(1924562386), behavior.w99cc6, null));
			w99.Right.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405950), RuntimeGuard.Lookup(1924562379), behavior.w99cc7, RuntimeGuard.Lookup(1924405893)));
			w99.Right.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405902), RuntimeGuard.Lookup(1924562208), behavior.w99cc8, RuntimeGuard.Lookup(1924405893)));
			w99.Right.Add(CreateParameter(behavior, w99Model, RuntimeGuard.Lookup(1924405969), RuntimeGuard.Lookup(1924562201), behavior.w99cc9, RuntimeGuard.Lookup(1924405893)));
		}
		if (w74Model || includeAll)
		{
			Playlist w74 = AddSection(document, includeAll ? RuntimeGuard.Lookup(1924405821) : RuntimeGuard.Lookup(1924405256));
			w74.Left.Add(CreateParameter(behavior, w74Model, RuntimeGuard.Lookup(1924405779), RuntimeGuard.Lookup(1924562290), behavior.w74ax, distanceUnit));
			w74.Left.Add(CreateParameter(behavior, w74Model, RuntimeGuard.Lookup(1924405885), RuntimeGuard.Lookup(1924562278), behavior.w74bxAdd, null));
			w74.Left.Add(CreateParameter(behavior, w74Model, RuntimeGuard.Lookup(1924405850), RuntimeGuard.Lookup(1924562263), behavior.w74bxMult, null));
		}
		// Reached when the behaviour uses neither of the two model codes and includeAll is false,
		// so a single placeholder item with a null value stands in for the parameters.
		if (!w74Model && !w99Model && !includeAll)
		{
			AddSection(document, RuntimeGuard.Lookup(1924405256)).Left.Add(CreateItem(RuntimeGuard.Lookup(1924406189), null, true));
		}
		// One vehicle record per following entry, formatted through CreateVehicleRecord.
		document.Items = behavior.VehClassFollowing.Select(CreateVehicleRecord).ToList();
		return document;
	}

	/// <summary>
	/// Builds the lane-change document. Each parameter is checked against the defaults and bounds
	/// exposed by the behaviour's reflected properties.
	/// </summary>
	private ReportDocument BuildLaneChangeReport(VISSIMDrivingBehavior behavior)
	{
		ReportDocument document = new ReportDocument();
		document.SetTitle(RuntimeGuard.Lookup(1924406242));
		Playlist rule = AddSection(document, null);
		rule.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406236), MapLaneChangeRule(behavior.lnChgRule), true));
		Playlist decelerations = AddSection(document, RuntimeGuard.Lookup(1924406069));
		// IsActive makes BuildCompareRows split each pair item into separate own and trailing
		// rows.
		decelerations.IsActive = true;
		decelerations.Left.Add(CreatePairParameter(behavior, RuntimeGuard.Lookup(1924406033), RuntimeGuard.Lookup(1924562840), behavior.maxDecelOwn, RuntimeGuard.Lookup(1924562927), behavior.maxDecelTrail, accelerationUnit));
		// Here the unit is built into the label and null is passed as the unit, so the values
		// carry no suffix.
		decelerations.Left.Add(CreatePairParameter(behavior, RuntimeGuard.Lookup(1924406026) + accelerationUnit + RuntimeGuard.Lookup(1924406140), RuntimeGuard.Lookup(1924562730), behavior.decelRedDistOwn, RuntimeGuard.Lookup(1924562782), behavior.decelRedDistTrail, null));
		decelerations.Left.Add(CreatePairParameter(behavior, RuntimeGuard.Lookup(1924406120), RuntimeGuard.Lookup(1924546731), behavior.accDecelOwn, RuntimeGuard.Lookup(1924546789), behavior.accDecelTrail, accelerationUnit));
		Playlist options = AddSection(document, null);
		options.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406092), RuntimeGuard.Lookup(1924546760), behavior.diffusTm, RuntimeGuard.Lookup(1924535211)));
		options.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406440), RuntimeGuard.Lookup(1924546581), behavior.minHdwy, distanceUnit));
		OptionItem freeDriving = CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406410), RuntimeGuard.Lookup(1924546658), behavior.freeDrivTm, RuntimeGuard.Lookup(1924535211));
		// Free-driving time is shown as disabled when the lane-change rule equals the code that
		// MapLaneChangeRule checks first, compared ignoring case.
		freeDriving.IsEnabled = !string.Equals(behavior.lnChgRule, RuntimeGuard.Lookup(1924552846), StringComparison.OrdinalIgnoreCase);
		options.Left.Add(freeDriving);
		options.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406490), RuntimeGuard.Lookup(1924546993), behavior.safDistFactLnChg, null));
		options.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406307), RuntimeGuard.Lookup(1924546945), behavior.coopDecel, accelerationUnit));
		options.Right.Add(CreateCheckParameter(behavior, RuntimeGuard.Lookup(1924406396), RuntimeGuard.Lookup(1924546885), behavior.ovtRedSpeedAreas));
		options.Right.Add(CreateCheckParameter(behavior, RuntimeGuard.Lookup(1924406361), RuntimeGuard.Lookup(1924547241), behavior.advMerg));
		options.Right.Add(CreateCheckParameter(behavior, RuntimeGuard.Lookup(1924406710), RuntimeGuard.Lookup(1924547314), behavior.vehRoutDecLookAhead));
		Playlist cooperative = AddSection(document, null);
		cooperative.Left.Add(CreateCheckParameter(behavior, RuntimeGuard.Lookup(1924406683), RuntimeGuard.Lookup(1924547031), behavior.coopLnChg));
		// Both the value and its explicit default go through the same speed conversion, so the
		// default comparison and the tooltip stay in the displayed unit. Both cooperative entries
		// are enabled only when coopLnChg is set.
		cooperative.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406777), RuntimeGuard.Lookup(1924546929), UnitConverter.ToMilesIfRequested(behavior.coopLnChgSpeedDiff, network?.SpeedUnit ?? 0), speedUnit, null, behavior.coopLnChg, UnitConverter.ToMilesIfRequested(behavior.coopLnChgSpeedDiff_Default, network?.SpeedUnit ?? 0)));
		cooperative.Left.Add(CreateParameter(behavior, true, RuntimeGuard.Lookup(1924406750), RuntimeGuard.Lookup(1924546853), behavior.coopLnChgCollTm, RuntimeGuard.Lookup(1924535211), null, behavior.coopLnChg));
		Playlist rearCorrection = AddSection(document, null);
		rearCorrection.Left.Add(CreateCheckItem(RuntimeGuard.Lookup(1924406589), behavior.rearCorr));
		rearCorrection.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406535), FormatSpeed(behavior.rearCorrMaxSpeed), behavior.rearCorr));
		// The range is built as start, separator, end and suffix, each number formatted with
		// FormatNumber.
		rearCorrection.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406643), FormatNumber(behavior.rearCorrStart) + RuntimeGuard.Lookup(1924554000) + FormatNumber(behavior.rearCorrEnd) + RuntimeGuard.Lookup(1924544811), behavior.rearCorr));
		Playlist zipper = AddSection(document, null);
		// With zipper unset, three placeholder items are still added, first enabled and the others
		// disabled. This keeps the zipper section at three items, which positional comparison
		// needs.
		if (!behavior.zipper.HasValue)
		{
			zipper.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406622), RuntimeGuard.Lookup(1924547126), true));
			zipper.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406965), RuntimeGuard.Lookup(1924547126), false));
			zipper.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406945), RuntimeGuard.Lookup(1924547126), false));
		}
		else
		{
			zipper.Left.Add(CreateCheckItem(RuntimeGuard.Lookup(1924406622), behavior.zipper.Value));
			// Unset optional values show the same placeholder used when zipper itself is unset.
			zipper.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406965), behavior.zipperMinSpeed.HasValue ? FormatSpeed(behavior.zipperMinSpeed.Value) : RuntimeGuard.Lookup(1924547126), behavior.zipper.Value));
			zipper.Left.Add(CreateItem(RuntimeGuard.Lookup(1924406945), behavior.zipperOvtTmDistr.HasValue ? FormatTimeDistribution(behavior.zipperOvtTmDistr.Value, null) : RuntimeGuard.Lookup(1924547126), behavior.zipper.Value));
		}
		return document;
	}

	/// <summary>
	/// Sections keep insertion order, which is the order BuildCompareRows walks them.
	/// </summary>
	private static Playlist AddSection(ReportDocument document, string title)
	{
		Playlist section = new Playlist();
		section.Title = title;
		document.Sections.Add(section);
		return section;
	}

	private static OptionItem CreateItem(string label, string value, bool isEnabled)
	{
		OptionItem item = new OptionItem();
		item.Label = label;
		item.Value = value;
		item.IsEnabled = isEnabled;
		return item;
	}

	/// <summary>
	/// Checkbox items are flagged IsHidden and carry no value; FormatItemValue relies on that flag
	/// to render the checked state.
	/// </summary>
	private static OptionItem CreateCheckItem(string label, bool isChecked)
	{
		OptionItem item = new OptionItem();
		item.Label = label;
		item.IsHidden = true;
		item.IsChecked = isChecked;
		return item;
	}

	/// <summary>
	/// When the reflected default property is missing or not a bool, the checkbox is returned
	/// without a change mark or tooltip. Otherwise IsReadOnly marks a difference from the default,
	/// and the tooltip gives the first description line and the default state.
	/// </summary>
	private static OptionItem CreateCheckParameter(VISSIMDrivingBehavior behavior, string label, string attribute, bool value)
	{
		OptionItem item = CreateCheckItem(label, value);
		if (!(GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548219)) is bool defaultValue))
		{
			return item;
		}
		item.IsReadOnly = defaultValue != value;
		item.ToolTip = GetDescription(behavior, attribute) + Environment.NewLine + RuntimeGuard.Lookup(1924406914) + (defaultValue ? RuntimeGuard.Lookup(1924407026) : RuntimeGuard.Lookup(1924648238));
		return item;
	}

	/// <summary>
	/// When not available, the item shows a placeholder, is disabled and skips evaluation, so it
	/// has no marks or tooltip. When text is given it replaces the formatted number and unit for
	/// display only.
	/// </summary>
	private OptionItem CreateParameter(VISSIMDrivingBehavior behavior, bool available, string label, string attribute, double value, string unit, string text = null, bool isEnabled = true, double? defaultValue = null)
	{
		OptionItem item = CreateItem(label, available ? (text ?? AppendUnit(FormatNumber(value), unit)) : RuntimeGuard.Lookup(1924610637), isEnabled && available);
		if (!available)
		{
			return item;
		}
		EvaluateParameter(behavior, attribute, value, unit, defaultValue, out var changed, out var outOfRange, out var toolTip);
		item.IsReadOnly = changed;
		item.IsRequired = outOfRange;
		item.ToolTip = toolTip;
		return item;
	}

	/// <summary>
	/// Evaluates own and trailing values separately. Own results go to IsReadOnly and IsRequired,
	/// trailing results to IsDefault and IsSelectable, and the tooltip joins both explanations with
	/// a blank line between them.
	/// </summary>
	private OptionItem CreatePairParameter(VISSIMDrivingBehavior behavior, string label, string ownAttribute, double ownValue, string trailAttribute, double trailValue, string unit)
	{
		OptionItem item = CreateItem(label, AppendUnit(FormatNumber(ownValue), unit), true);
		item.Category = AppendUnit(FormatNumber(trailValue), unit);
		EvaluateParameter(behavior, ownAttribute, ownValue, unit, null, out var ownChanged, out var ownOutOfRange, out var ownToolTip);
		EvaluateParameter(behavior, trailAttribute, trailValue, unit, null, out var trailChanged, out var trailOutOfRange, out var trailToolTip);
		item.IsReadOnly = ownChanged;
		item.IsRequired = ownOutOfRange;
		item.IsDefault = trailChanged;
		item.IsSelectable = trailOutOfRange;
		item.ToolTip = RuntimeGuard.Lookup(1924407013) + ownToolTip + Environment.NewLine + Environment.NewLine + RuntimeGuard.Lookup(1924407017) + trailToolTip;
		return item;
	}

	/// <summary>
	/// An explicit default takes precedence over the reflected one. Differences of 1E-06 or less
	/// are ignored, so a default of 3.0 and a value of 3.0000004 are not marked as changed.
	/// </summary>
	private void EvaluateParameter(VISSIMDrivingBehavior behavior, string attribute, double value, string unit, double? explicitDefault, out bool changed, out bool outOfRange, out string toolTip)
	{
		List<string> lines = new List<string> { GetDescription(behavior, attribute) };
		double? defaultValue = explicitDefault.HasValue ? explicitDefault : (GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548219)) as double?);
		changed = defaultValue.HasValue && Math.Abs(defaultValue.Value - value) > 1E-06;
		if (defaultValue.HasValue)
		{
			lines.Add(RuntimeGuard.Lookup(1924406914) + AppendUnit(FormatNumber(defaultValue.Value), unit));
		}
		outOfRange = false;
		// A range check runs only when both bound properties exist and hold doubles. Their order
		// does not matter for the tooltip because Min and Max sort them, and the exclusive flag
		// counts only when it is a bool set to true.
		if (GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548118)) is double bound1 && GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548102)) is double bound2)
		{
			double lower = Math.Min(bound1, bound2);
			double upper = Math.Max(bound1, bound2);
			bool exclusive = GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548159)) is bool flag && flag;
			outOfRange = DrivingBehaviorCatalog.IsOutsideBounds(value, bound1, bound2, exclusive);
			// An infinite upper bound is shown as an open-ended range from the lower bound with
			// its unit. Otherwise the text shows lower, a separator, then upper with the unit, and
			// an exclusive range gets a leading marker.
			lines.Add(RuntimeGuard.Lookup(1924406976) + (double.IsPositiveInfinity(upper) ? ((exclusive ? RuntimeGuard.Lookup(1924406840) : RuntimeGuard.Lookup(1924406819)) + AppendUnit(FormatNumber(lower), unit) + RuntimeGuard.Lookup(1924406804)) : ((exclusive ? RuntimeGuard.Lookup(1924406840) : string.Empty) + FormatNumber(lower) + RuntimeGuard.Lookup(1924554000) + AppendUnit(FormatNumber(upper), unit))));
		}
		// Blank lines are dropped, so a missing description does not leave an empty first line.
		toolTip = string.Join(Environment.NewLine, lines.Where((string line) => !string.IsNullOrWhiteSpace(line)));
	}

	private static string GetDescription(VISSIMDrivingBehavior behavior, string attribute)
	{
		// Only the first line of the reflected description is kept. A missing or non-string
		// property gives null.
		string s = GetPropertyValue(behavior, attribute + RuntimeGuard.Lookup(1924548200)) as string;
		return s?.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None)[0];
	}

	/// <summary>
	/// Looks up a public instance property by name. A missing property yields null, which the
	/// callers' type patterns treat as 'no information'.
	/// </summary>
	private static object GetPropertyValue(VISSIMDrivingBehavior behavior, string propertyName)
	{
		Type type = typeof(VISSIMDrivingBehavior);
		return type.GetProperty(propertyName)?.GetValue(behavior);
	}

	private string FormatNumber(double value)
	{
		return value.ToString(RuntimeGuard.Lookup(1924553205), culture);
	}

	private static string AppendUnit(string text, string unit)
	{
		if (!string.IsNullOrEmpty(unit))
		{
			return text + RuntimeGuard.Lookup(1924540373) + unit;
		}
		return text;
	}

	/// <summary>
	/// Distances are converted from metres to feet when the short-distance unit code is 1. The
	/// format string is a fixed prefix followed by the decimals count.
	/// </summary>
	private string FormatDistance(double value, int decimals)
	{
		double num = ((network?.ShortDistanceUnit ?? 0) == 1) ? UnitConverter.MetersToFeet(value) : value;
		return num.ToString(RuntimeGuard.Lookup(1924406796) + decimals, culture) + RuntimeGuard.Lookup(1924540373) + distanceUnit;
	}

	private string FormatSpeed(double value)
	{
		return UnitConverter.ToMilesIfRequested(value, network?.SpeedUnit ?? 0).ToString(RuntimeGuard.Lookup(1924553205), culture) + RuntimeGuard.Lookup(1924540373) + speedUnit;
	}

	/// <summary>
	/// Values are stored as fractions, so 0.6 is shown as 60 followed by the percent suffix.
	/// </summary>
	private string FormatPercent(double value)
	{
		return (value * 100.0).ToString(RuntimeGuard.Lookup(1924584663), culture) + RuntimeGuard.Lookup(1924406900);
	}

	/// <summary>
	/// A negative distribution number means no distribution. The fixed value is then shown with a
	/// suffix, or a fixed text when none is given. Otherwise the number is shown with the network's
	/// distribution name, or with a marker when the network lacks it or is null.
	/// </summary>
	private string FormatTimeDistribution(int distribution, double? fixedValue)
	{
		if (distribution < 0)
		{
			if (!fixedValue.HasValue)
			{
				return RuntimeGuard.Lookup(1924406911);
			}
			return FormatNumber(fixedValue.Value) + RuntimeGuard.Lookup(1924544811);
		}
		if (network != null && network.TimeDistributions.TryGetValue(distribution, out var value))
		{
			return distribution.ToString(culture) + RuntimeGuard.Lookup(1924562068) + value.Name;
		}
		return distribution.ToString(culture) + RuntimeGuard.Lookup(1924406893);
	}

	private string FormatVehicleClass(int vehicleClass)
	{
		// The name is appended only when the class exists in the network and its name is
		// non-empty; otherwise only the number is shown.
		if (network != null && network.VehicleClasses.TryGetValue(vehicleClass, out var value) && !string.IsNullOrEmpty(value.Name))
		{
			return vehicleClass.ToString(culture) + RuntimeGuard.Lookup(1924562068) + value.Name;
		}
		return vehicleClass.ToString(culture);
	}

	private static bool UsesModel(VISSIMDrivingBehavior behavior, string model)
	{
		return string.Equals(behavior.carFollowModType, model, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The input is upper-cased with the invariant culture before comparison, so matching is
	/// case-insensitive only if the keys are upper case. Unknown codes, including null, are
	/// returned unchanged.
	/// </summary>
	internal static string MapModelCode(string model)
	{
		string text = (model ?? string.Empty).ToUpperInvariant();
		string result;
		if (text == RuntimeGuard.Lookup(1924562247))
		{
			result = RuntimeGuard.Lookup(1924406863);
		}
		else if (text == RuntimeGuard.Lookup(1924562609))
		{
			result = RuntimeGuard.Lookup(1924407224);
		}
		else if (text == RuntimeGuard.Lookup(1924560324))
		{
			result = RuntimeGuard.Lookup(1924407189);
		}
		else
		{
			result = model;
		}
		return result;
	}

	/// <summary>
	/// Uses the same key matching as MapModelCode but returns short forms, which
	/// CreateBehaviorRecord stores as the record's model.
	/// </summary>
	private static string MapModelAbbreviation(string model)
	{
		string text = (model ?? string.Empty).ToUpperInvariant();
		string result;
		if (text == RuntimeGuard.Lookup(1924562247))
		{
			result = RuntimeGuard.Lookup(1924407168);
		}
		else if (text == RuntimeGuard.Lookup(1924562609))
		{
			result = RuntimeGuard.Lookup(1924407178);
		}
		else if (text == RuntimeGuard.Lookup(1924560324))
		{
			result = RuntimeGuard.Lookup(1924631050);
		}
		else
		{
			result = model;
		}
		return result;
	}

	/// <summary>
	/// Unmatched rules, including null, pass through unchanged, so a record or report shows the raw
	/// rule text.
	/// </summary>
	internal static string MapLaneChangeRule(string rule)
	{
		string text = (rule ?? string.Empty).ToUpperInvariant();
		string result;
		if (text == RuntimeGuard.Lookup(1924552846))
		{
			result = RuntimeGuard.Lookup(1924407278);
		}
		else if (text == RuntimeGuard.Lookup(1924407292))
		{
			result = RuntimeGuard.Lookup(1924407232);
		}
		else
		{
			result = rule;
		}
		return result;
	}

	/// <summary>
	/// Always includes all sections so every behaviour yields the same layout for positional
	/// comparison.
	/// </summary>
	private List<ReportDocument> BuildCompareSections(VISSIMDrivingBehavior behavior)
	{
		return BuildBehaviorSections(behavior, true);
	}

	/// <summary>
	/// An empty following list gives a fixed placeholder; otherwise the formatted classes are
	/// joined with a separator.
	/// </summary>
	private string FormatVehicleClassList(VISSIMDrivingBehavior behavior)
	{
		if (behavior.VehClassFollowing.Count != 0)
		{
			return string.Join(RuntimeGuard.Lookup(1924542309), behavior.VehClassFollowing.Select(FormatFollowingVehicleClass));
		}
		return RuntimeGuard.Lookup(1924631050);
	}

	private string FormatFollowingVehicleClass(VISSIMVehClassFollowingBehavior following)
	{
		return FormatVehicleClass(following.VehClass);
	}

	/// <summary>
	/// Distances are converted to the network's unit with two decimals, and the increased
	/// acceleration is shown as a percentage.
	/// </summary>
	private VehicleRecord CreateVehicleRecord(VISSIMVehClassFollowingBehavior following)
	{
		VehicleRecord record = new VehicleRecord();
		record.VehClass = FormatVehicleClass(following.VehClass);
		record.Attribute1 = FormatDistance(following.AccelerationFactor, 2);
		record.Attribute2 = FormatNumber(following.w74bxAdd);
		record.Attribute3 = FormatNumber(following.w74bxMult);
		record.Attribute4 = FormatDistance(following.StandstillDistance, 2);
		record.Attribute5 = FormatTimeDistribution(following.w99cc1Distr, null);
		record.Attribute6 = FormatPercent(following.incrsAccel);
		return record;
	}
}
