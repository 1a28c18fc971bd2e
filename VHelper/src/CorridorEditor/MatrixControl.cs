using System.Windows.Controls;

namespace MatrixLib.Matrix
{
    /// <summary>
    /// 矩阵表格控件。
    /// 以 ItemsControl 显示一个表格对象的各行；表格对象作为 DataContext 交给控件，
    /// 其行由 ItemsSource 绑定（例如绑定到表格的 Data）。
    /// </summary>
    public class MatrixControl : ItemsControl
    {
    }
}
