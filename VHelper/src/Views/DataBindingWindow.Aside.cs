/*
 * Moved aside unchanged from DataBindingWindow.cs (out of the build): GetIntegerValues calls an
 * element reader (afsd) and a per-element number (afsf) that stand nowhere; nothing calls it.
 */
using System.Collections.Generic;

namespace Views
{
    public sealed partial class DataBindingWindow
    {
        /// <summary>逐个取得控件元素对应的整数值，跳过没有值的元素</summary>
        private static IEnumerable<int> GetIntegerValues(object control)
        {
            foreach (var item in DataBindingWindow.afsd(control))
            {
                int? value = DataBindingWindow.afsf(item);
                if (value.HasValue)
                {
                    yield return value.Value;
                }
            }
        }
    }
}
