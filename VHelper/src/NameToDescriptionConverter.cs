/*
 * One-way WPF converter that turns a name into its tally's description or its total count,
 * depending on the flag given at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

internal sealed class NameToDescriptionConverter : IValueConverter
{
    private readonly Dictionary<string, ReferenceTally> tallies;

    private readonly bool showDescription;

    public NameToDescriptionConverter(Dictionary<string, ReferenceTally> tallies, bool showDescription)
    {
        this.tallies = tallies;
        this.showDescription = showDescription;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value is passed to LookupTally unchecked, so any type or null reaches that lookup.
        ReferenceTally tally = ReferenceTally.LookupTally(tallies, value);
        return showDescription ? tally.Description : tally.TotalCount();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns Binding.DoNothing so the bound source is never written.
        return Binding.DoNothing;
    }
}
