/*
 * Two one-way WPF converters map true to Visible and anything else to Collapsed, one for a single
 * binding and one for a multi-binding. Both return null unless the target type is exactly
 * Visibility, and both throw on ConvertBack.
 */
namespace Views;


/// <summary>
/// bool转Visibility
/// </summary>
[global::System.Windows.Data.ValueConversion(typeof(bool), typeof(global::System.Windows.Visibility))]
public sealed class BoolToVisibilityConverter : global::System.Windows.Data.IValueConverter
{
    public object Convert(object a, global::System.Type b, object d, global::System.Globalization.CultureInfo e)
    {
        if (b != typeof(global::System.Windows.Visibility))
        {
            return null;
        }

        // Convert.ToBoolean maps null to false, so an unset source collapses. A value it cannot
        // convert, such as a non-boolean string, throws instead.
        if (global::System.Convert.ToBoolean(a))
        {
            return global::System.Windows.Visibility.Visible;
        }
        else
        {
            return global::System.Windows.Visibility.Collapsed;
        }
    }

    public object ConvertBack(object a, global::System.Type b, object d, global::System.Globalization.CultureInfo e)
    {
        throw new global::System.NotSupportedException();
    }
}

/// <summary>
/// 多个bool转一个Visibility
/// </summary>
public sealed class AllTrueToVisibilityConverter : global::System.Windows.Data.IMultiValueConverter
{
    /// <summary>
    /// 前两个值均为true时可见，否则折叠
    /// </summary>
    public object Convert(object[] a, global::System.Type b, object d, global::System.Globalization.CultureInfo e)
    {
        if (b != typeof(global::System.Windows.Visibility))
        {
            return null;
        }

        bool normalDefault = false;
        bool providingDefault = false;

        // Only the first two values are read. A null array, fewer than two values, or a value that
        // is not a bool (such as DependencyProperty.UnsetValue while bindings settle) counts as
        // false and collapses.
        if (a != null && a.Length >= 2)
        {
            if (a[0] is bool normalValue)
            {
                normalDefault = normalValue;
            }
            if (a[1] is bool providingValue)
            {
                providingDefault = providingValue;
            }
        }

        if (normalDefault && providingDefault)
        {
            return global::System.Windows.Visibility.Visible;
        }
        else
        {
            return global::System.Windows.Visibility.Collapsed;
        }
    }

    public object[] ConvertBack(object a, global::System.Type[] b, object d, global::System.Globalization.CultureInfo e)
    {
        throw new global::System.NotSupportedException();
    }
}
