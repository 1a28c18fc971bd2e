/*
 * Walks one object a single level deep and lazily yields its leaf values: the values of a
 * dictionary, the non-null items of any non-string sequence, or the object itself when it is
 * neither. A sequence item is replaced by the value of a public instance property when the item's
 * type has one with the name that ResourceStrings supplies. The window also declares
 * PropertyChanged for data binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Views
{
    public sealed partial class DataBindingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 查找叶子节点值：字典返回各项的值；非字符串集合返回各个非空元素（元素有指定属性时返回该属性的值）；否则返回控件本身。
        /// </summary>
        public IEnumerable<object> GetAllLeafVisibleControl(object control)
        {
            if (control == null)
            {
                yield break;
            }
            // The dictionary test must come before the IEnumerable test, because every IDictionary
            // is also IEnumerable and would otherwise yield whole entries instead of their values.
            IDictionary dict = control as IDictionary;
            if (dict != null)
            {
                IEnumerator enumerator = dict.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        // The cast relies on a non-generic dictionary enumerator handing out
                        // DictionaryEntry items.
                        DictionaryEntry item = (DictionaryEntry)enumerator.Current;
                        yield return item.Value;
                    }
                }
                finally
                {
                    // This finally runs even when the caller stops enumerating early, because
                    // disposing the outer iterator executes pending finally blocks, so the inner
                    // enumerator is always released.
                    IDisposable disposable;
                    if ((disposable = (enumerator as IDisposable)) != null)
                    {
                        disposable.Dispose();
                    }
                }
                yield break;
            }
            IEnumerable col = control as IEnumerable;
            // Strings are excluded so that "abc" is yielded once as a whole and not as 'a', 'b',
            // 'c'.
            if (col != null && !(control is string))
            {
                IEnumerator enumerator2 = col.GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        object item2 = enumerator2.Current;
                        if (item2 != null)
                        {
                            // The property is looked up per item because items can differ in type,
                            // and only null items are skipped, so a null property value is still
                            // yielded.
                            PropertyInfo headerProp = item2.GetType().GetProperty(ResourceStrings.GetString(752239062), BindingFlags.Instance | BindingFlags.Public);
                            object content = (headerProp != null) ? headerProp.GetValue(item2) : item2;
                            yield return content;
                        }
                    }
                }
                finally
                {
                    IDisposable disposable2;
                    if ((disposable2 = (enumerator2 as IDisposable)) != null)
                    {
                        disposable2.Dispose();
                    }
                }
                yield break;
            }
            // A non-collection input yields exactly one element, the input itself.
            yield return control;
            yield break;
        }

        // GetIntegerValues is moved aside unchanged into DataBindingWindow.Aside.cs (out of the
        // build): the element reader (afsd) and the per-element number (afsf) it calls stand nowhere,
        // and nothing calls it.

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
