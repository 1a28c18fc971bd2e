/*
 * Walks the WPF logical tree recursively, yielding a control and every descendant lazily.
 */
using System.Collections.Generic;
using System.Windows;

namespace Views
{
    public sealed class MainWindow : Window
    {
        /// <summary>返回指定控件本身及其所有子控件（递归遍历逻辑树）</summary>
        public static IEnumerable<DependencyObject> GetAllChildControls(DependencyObject control)
        {
            // The node comes before its children, so order is pre-order and the first item is
            // always the argument.
            yield return control;
            foreach (object obj in LogicalTreeHelper.GetChildren(control))
            {
                // Children that are not DependencyObject are skipped, along with anything beneath
                // them.
                DependencyObject depObject = obj as DependencyObject;
                if (depObject != null)
                {
                    foreach (DependencyObject depObject2 in MainWindow.GetAllChildControls(depObject))
                    {
                        yield return depObject2;
                    }
                }
            }
        }
    }
}
