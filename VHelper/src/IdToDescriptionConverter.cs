/*
 * One-way WPF converter that turns an integer link-type id into its description or its summary
 * code, depending on the flag given at construction and the dictionary it was built with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

internal sealed class IdToDescriptionConverter : IValueConverter
{
    private readonly Dictionary<int, LinkTypeSummary> summaries;

    private readonly bool showDescription;

    public IdToDescriptionConverter(Dictionary<int, LinkTypeSummary> summaries, bool showDescription)
    {
        this.summaries = summaries;
        this.showDescription = showDescription;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not a boxed int, including null, converts to null.
        if (!(value is int))
        {
            return null;
        }

        LinkTypeSummary summary = LinkTypeSummary.GetSummaryOrEmpty(summaries, (int)value);
        // Both branches of the conditional convert to object, the return type.
        return showDescription ? summary.Description : summary.GetSummaryCode();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing leaves the bound source unchanged, so edits in the view never flow
        // back.
        return Binding.DoNothing;
    }
}
