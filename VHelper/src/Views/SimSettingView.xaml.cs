/*
 * Lets the user view or edit one simulation settings record in a modal window and returns an
 * accepted copy. The constructor copies the source record into the controls and sets their bounds.
 * In view mode it disables everything except the run count and the start seed. Every control event
 * then funnels into UpdateView, which builds a candidate record through BuildSetting and checks it
 * with GetBlockingMessage. It enables OK only when no message comes back and renders the time
 * range, seed list and summary. OnOkClick repeats the same build and check before storing the
 * record, so GetResult holds a record only after the dialog was confirmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    /// <summary>
    /// Modal dialog that views or edits a single <see cref="VISSIMSimulationSetting"/>.
    /// In view mode most inputs are disabled.
    /// </summary>
    public sealed partial class SimulationSettingsWindow : Window
    {
        /// <summary>
        /// Never modified; BuildSetting clones it for every candidate and falls back on some of its
        /// values when a control is empty.
        /// </summary>
        private readonly VISSIMSimulationSetting source;
        private readonly bool editable;
        /// <summary>
        /// Stays false while the constructor fills the controls, so the change events raised by
        /// those assignments make UpdateView return early instead of building from half-filled
        /// input.
        /// </summary>
        private readonly bool initialized;
        /// <summary>
        /// Null until OnOkClick accepts the input, so GetResult returns null after the dialog is
        /// closed any other way.
        /// </summary>
        private VISSIMSimulationSetting result;

        internal SimulationSettingsWindow(VISSIMSimulationSetting setting, bool isEditable)
        {
            InitializeComponent();

            // A null setting is replaced by a default record, so source is never null below.
            source = setting ?? new VISSIMSimulationSetting();
            editable = isEditable;
            CultureInfo culture = CultureInfo.CurrentCulture;

            SimPeriodUpDown.Maximum = 999999;
            BreakAtUpDown.Maximum = 999999;
            SimResUpDown.Maximum = 20;
            NumRunsUpDown.Maximum = 999;
            SimSpeedUpDown.Maximum = 1000.0;
            // Caps the core count at the processor count, but at least 1 and at most 256; on an
            // 8-processor machine the maximum is 8.
            NumCoresUpDown.Maximum = Math.Min(256,
                Math.Max(Environment.ProcessorCount, 1));
            ProcessorCountText.Text = string.Format(culture, LocalizedStrings.GetString(1924374367), Environment.ProcessorCount);

            StartTimeBox.Text = source.StartTimeText;
            SimPeriodUpDown.Value = source.SimPeriod;
            // Stored counts and seeds below 1 are raised to the controls' minimum of 1, so the
            // spinners start at a legal value.
            NumRunsUpDown.Value = Math.Max(source.NumRuns, 1);
            RandSeedUpDown.Value = Math.Max(source.RandSeed, 1);
            RandSeedIncrUpDown.Value = Math.Max(source.RandSeedIncr, 1);
            VolumeIncrUpDown.Value = source.VolumeIncrDynAssign;
            SimResUpDown.Value = source.SimRes;
            MaxSpeedRadio.IsChecked = source.UseMaxSimSpeed;
            FixedSpeedRadio.IsChecked = !source.UseMaxSimSpeed;
            // A speed of zero or less is shown as 10, so switching to fixed speed offers a usable
            // value.
            SimSpeedUpDown.Value = source.SimSpeed > 0 ? source.SimSpeed : 10f;
            RetroSyncCheck.IsChecked = source.RetroSync;
            BreakAtCheck.IsChecked = source.SimBreakAt > 0;
            // With no break point stored, the spinner is preset to half the period, but at least
            // 1: a period of 3600 gives 1800, and a period of 1 gives 0, raised to 1.
            BreakAtUpDown.Value = source.SimBreakAt > 0 ? source.SimBreakAt : Math.Max(source.SimPeriod / 2, 1);
            AllCoresRadio.IsChecked = source.UseAllCores;
            FixedCoresRadio.IsChecked = !source.UseAllCores;
            NumCoresUpDown.Value = Math.Max(source.NumCores, 1);
            CommentBox.Text = source.Comment ?? string.Empty;

            // View mode disables whole groups but leaves NumRunsUpDown and RandSeedUpDown enabled;
            // in that mode BuildSetting and GetBlockingMessage read and check only those two
            // fields.
            if (!isEditable)
            {
                foreach (UIElement element in new UIElement[] { StartTimeBorder, VolumeBorder, SimResBorder, MaxSpeedBorder, CoresBorder, CommentBorder })
                {
                    element.IsEnabled = false;
                }
                RandSeedIncrUpDown.IsEnabled = false;
                ReadOnlyNotice.Text = LocalizedStrings.GetString(1924391090);
            }
            else
            {
                ReadOnlyNotice.Text = LocalizedStrings.GetString(1924390925);
            }

            // Set only after all controls hold their values; one explicit refresh then computes
            // the initial state.
            initialized = true;
            UpdateView();
        }

        /// <summary>The accepted settings once the dialog was confirmed.</summary>
        internal VISSIMSimulationSetting GetResult()
        {
            return result;
        }

        private void SetResult(VISSIMSimulationSetting value)
        {
            result = value;
        }

        /// <summary>
        /// Refreshes the dialog after any input change.
        /// </summary>
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateView();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateView();
        }

        private void OnCheckChanged(object sender, RoutedEventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// Assembles a settings record from the current input. <paramref name="error"/>
        /// carries the first blocking message; null when everything validates.
        /// </summary>
        private VISSIMSimulationSetting BuildSetting(out string error)
        {
            error = null;
            // Each call works on a fresh clone, so fields not set here keep the source's values
            // and the source itself is never changed.
            VISSIMSimulationSetting setting = source.Clone();
            // An empty spinner yields 0 rather than a default, leaving the range check to
            // GetBlockingMessage.
            setting.NumRuns = NumRunsUpDown.Value ?? 0;
            setting.RandSeed = RandSeedUpDown.Value ?? 0;

            // In view mode the disabled controls are not read at all.
            if (!editable)
            {
                return setting;
            }

            // A malformed start time aborts with null and the parse message; callers then skip
            // GetBlockingMessage.
            if (!TryParseTimeOfDay(StartTimeBox.Text, out int num2))
            {
                error = LocalizedStrings.GetString(1924391348);
                return null;
            }
            setting.StartTm = num2;
            setting.SimPeriod = SimPeriodUpDown.Value ?? 0;
            setting.RandSeedIncr = RandSeedIncrUpDown.Value ?? 0;
            setting.VolumeIncrDynAssign = VolumeIncrUpDown.Value ?? 0.0;
            setting.SimRes = SimResUpDown.Value ?? 0;
            setting.UseMaxSimSpeed = MaxSpeedRadio.IsChecked ?? false;
            // An empty speed spinner keeps the stored speed when maximum speed is selected,
            // otherwise it gives 0.
            setting.SimSpeed = SimSpeedUpDown.Value.HasValue
                ? (float)SimSpeedUpDown.Value.Value
                : (setting.UseMaxSimSpeed ? source.SimSpeed : 0f);
            setting.RetroSync = RetroSyncCheck.IsChecked ?? false;
            // An unchecked break box always gives 0, so a SimBreakAt above 0 means a break is set;
            // a checked box with an empty spinner is rejected just below.
            setting.SimBreakAt = (BreakAtCheck.IsChecked ?? false) ? (BreakAtUpDown.Value ?? 0) : 0;
            if ((BreakAtCheck.IsChecked ?? false) && setting.SimBreakAt < 1)
            {
                error = LocalizedStrings.GetString(1924391304);
                return null;
            }
            setting.UseAllCores = AllCoresRadio.IsChecked ?? false;
            // An empty core spinner keeps the stored count when all cores are selected and gives 0
            // with a fixed count.
            setting.NumCores = NumCoresUpDown.Value ?? (setting.UseAllCores ? source.NumCores : 0);
            setting.Comment = CommentBox.Text ?? string.Empty;
            return setting;
        }

        /// <summary>
        /// Recomputes the enabled state of the dependent controls, the error message,
        /// the time range, the seeds and the summary list.
        /// </summary>
        private void UpdateView()
        {
            if (!initialized)
            {
                return;
            }
            // Dependent spinners follow their radio buttons or check boxes; their values are kept
            // while disabled.
            SimSpeedUpDown.IsEnabled = FixedSpeedRadio.IsChecked == true;
            BreakAtUpDown.IsEnabled = BreakAtCheck.IsChecked == true;
            NumCoresUpDown.IsEnabled = FixedCoresRadio.IsChecked == true;

            // v holds the parse message when s is null and the validation message otherwise, so
            // one variable drives the error text and the OK button.
            VISSIMSimulationSetting s = BuildSetting(out string v);
            if (s != null)
            {
                v = GetBlockingMessage(s);
            }
            ErrorText.Text = v ?? string.Empty;
            ErrorText.Visibility = v == null ? Visibility.Collapsed : Visibility.Visible;
            OkButton.IsEnabled = v == null;

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Without a record or with a period below 1 there is nothing to summarise, so the
            // texts are cleared and a placeholder range is shown.
            if (s == null || s.SimPeriod < 1)
            {
                TimeRangeText.Text = LocalizedStrings.GetString(1924466904);
                SummaryText.Text = string.Empty;
                DurationText.Text = string.Empty;
                SeedsText.Text = string.Empty;
                return;
            }

            // End time in seconds; from one full day on it wraps and gets an extra suffix, e.g.
            // start 82800 plus period 7200 gives 90000, shown as 01:00:00 with the suffix.
            int num = s.StartTm + s.SimPeriod;
            string str3 = FormatTimeOfDay(num % 0x15180) + ((num >= 0x15180) ? LocalizedStrings.GetString(1924391374) : string.Empty);
            TimeRangeText.Text = string.Format(culture, LocalizedStrings.GetString(1924391226), FormatDuration(s.SimPeriod), FormatTimeOfDay(s.StartTm), str3);
            DurationText.Text = string.Format(culture, LocalizedStrings.GetString(1924391173), FormatDuration(s.SimPeriod), str3);

            List<int> list = GetEffectiveSeeds(s);
            // Up to four leading seeds; exactly five runs append the last seed with the normal
            // separator, while more runs append it after a different separator string.
            string arg = string.Join(LocalizedStrings.GetString(1924542309), list.Take(4).Select(seed => seed.ToString(culture)));
            if (s.NumRuns > 5)
            {
                arg = arg + LocalizedStrings.GetString(1924391266) + list.Last().ToString(culture);
            }
            else if (s.NumRuns == 5)
            {
                arg = arg + LocalizedStrings.GetString(1924542309) + list.Last().ToString(culture);
            }
            // A single run shows only the start seed instead of the list.
            SeedsText.Text = s.NumRuns <= 1
                ? string.Format(culture, LocalizedStrings.GetString(1924391606), s.RandSeed)
                : string.Format(culture, LocalizedStrings.GetString(1924391249), s.NumRuns, arg);

            // Summary parts in fixed order: runs, seeds, resolution and speed, followed by the
            // break point only when one is set.
            List<string> items = new List<string>
            {
                (s.NumRuns == 1) ? LocalizedStrings.GetString(1924391578) : string.Format(culture, LocalizedStrings.GetString(1924391573), s.NumRuns),
                (s.NumRuns <= 1) ? string.Format(culture, LocalizedStrings.GetString(1924391677), s.RandSeed) : (LocalizedStrings.GetString(1924391566) + arg),
                string.Format(culture, LocalizedStrings.GetString(1924391650), s.SimRes),
                s.UseMaxSimSpeed ? LocalizedStrings.GetString(1924391477) : (LocalizedStrings.GetString(1924391623) + s.SimSpeed.ToString(LocalizedStrings.GetString(1924557093), culture))
            };
            if (s.SimBreakAt > 0)
            {
                items.Add(string.Format(culture, LocalizedStrings.GetString(1924391471), s.SimBreakAt));
            }
            SummaryText.Text = string.Join(LocalizedStrings.GetString(1924391430), items);
        }

        /// <summary>Returns the first blocking message for <paramref name="v"/>; <c>null</c> when valid.</summary>
        private string GetBlockingMessage(VISSIMSimulationSetting v)
        {
            // Edit mode leaves all checks to the record's own Validate; view mode checks only the
            // two fields still editable, runs from 1 to 999 and a seed of at least 1.
            if (editable)
            {
                return v.Validate();
            }
            if (v.NumRuns < 1 || v.NumRuns > 999)
            {
                return LocalizedStrings.GetString(1924391434) + 999.ToString() + LocalizedStrings.GetString(1924545334);
            }
            return (v.RandSeed < 1) ? LocalizedStrings.GetString(1924391518) : null;
        }

        /// <summary>
        /// The effective seeds of the simulation runs: run <c>i</c> uses
        /// <c>RandSeed + i * RandSeedIncr</c>. Holds at most the first four seeds
        /// followed by the seed of the last run.
        /// </summary>
        private static List<int> GetEffectiveSeeds(VISSIMSimulationSetting a)
        {
            // Entry count is NumRuns clamped to 1..5; all entries but the last are seeds of runs
            // 0, 1, …, and the last entry is always the final run's seed. With seed 42 and
            // increment 2, three runs give 42, 44, 46, and ten runs give 42, 44, 46, 48, 60.
            int num = Math.Max(Math.Min(a.NumRuns, 5), 1);
            // unchecked makes overflowing seed sums wrap rather than throw, even in a checked
            // context.
            List<int> list = Enumerable.Range(0, (num - 1)).Select((i) => unchecked(a.RandSeed + i * a.RandSeedIncr)).ToList();
            list.Add(a.RandSeed + (Math.Max(a.NumRuns, 1) - 1) * a.RandSeedIncr);
            return list;
        }

        /// <summary>Renders a number of seconds as hours, minutes and seconds, dropping zero components.</summary>
        internal static string FormatDuration(int seconds)
        {
            // 0xE10 is 3600 seconds per hour; 3725 seconds gives 1 hour, 2 minutes and 5 seconds.
            int num = seconds / 0xE10;
            int num2 = (seconds % 0xE10) / 60;
            int num3 = seconds % 60;
            List<string> list = new List<string>();
            if (num > 0)
            {
                list.Add(num.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924391841));
            }
            if (num2 > 0)
            {
                list.Add(num2.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924581562));
            }
            // Zero parts are skipped, so 3600 shows hours only, but 0 still renders as 0 seconds
            // rather than an empty string.
            if (num3 > 0 || list.Count == 0)
            {
                list.Add(num3.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924544811));
            }
            return string.Join(LocalizedStrings.GetString(1924540373), list);
        }

        /// <summary>Formats seconds since midnight as a time of day.</summary>
        private static string FormatTimeOfDay(int seconds)
        {
            // Expects 0 to 86399; UpdateView reduces the end time modulo a day before calling.
            // Numbers use the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, LocalizedStrings.GetString(1924391848), seconds / 0xE10, (seconds % 0xE10) / 60, seconds % 60);
        }

        /// <summary>
        /// Parses <paramref name="text"/> into seconds since midnight. Returns
        /// <c>false</c> for malformed input; <paramref name="num"/> must not be used then.
        /// </summary>
        internal static bool TryParseTimeOfDay(string text, out int num)
        {
            num = 0;
            // Accepts H:M or H:M:S; with two parts the seconds stay 0.
            string[] source = (text ?? string.Empty).Trim().Split(new char[] { ':' });
            if (source.Length < 2 || source.Length > 3)
            {
                return false;
            }
            int[] array = new int[3];
            for (int i = 0; i < source.Length; i++)
            {
                // NumberStyles.None rejects signs, inner spaces and empty parts, so "7:" and
                // "-1:00" fail.
                if (!int.TryParse(source[i], NumberStyles.None, CultureInfo.InvariantCulture, out array[i]))
                {
                    return false;
                }
            }
            // Hours must be 0..23 (0x17) and minutes and seconds 0..59 (0x3B), so "24:00" fails.
            if (array[0] > 0x17 || array[1] > 0x3B || array[2] > 0x3B)
            {
                return false;
            }
            // For example, "07:30" gives 7*3600 + 30*60 = 27000.
            num = array[0] * 0xE10 + array[1] * 60 + array[2];
            return true;
        }

        /// <summary>
        /// Applies the dialog result: stores the settings as the result and closes
        /// with <c>true</c>; keeps the dialog open when something is blocking.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds and rechecks rather than trusting the state left by the last UpdateView;
            // any failure keeps the dialog open without a new message.
            VISSIMSimulationSetting v = BuildSetting(out _);
            if (v == null || GetBlockingMessage(v) != null)
            {
                return;
            }
            SetResult(v);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
