/*
 * Builds a WPF Binding whose path is the given property path with four substrings replaced in
 * order, wrapped in delimiter strings. A null path counts as empty, and StringFormat is set only
 * when one is given.
 */
using System.Windows.Data;

/// <summary>
/// 绑定工厂 - 为属性路径创建带格式的数据绑定
/// </summary>
internal static class BindingFactory
{
	internal static Binding CreateBinding(string path, string stringFormat)
	{
		string escaped = (path ?? string.Empty)
			.Replace(RuntimeGuard.Lookup(1924400256), RuntimeGuard.Lookup(1924400264))
			.Replace(RuntimeGuard.Lookup(1924572644), RuntimeGuard.Lookup(1924400371))
			.Replace(RuntimeGuard.Lookup(1924562061), RuntimeGuard.Lookup(1924400378))
			.Replace(RuntimeGuard.Lookup(1924536965), RuntimeGuard.Lookup(1924400365));
		var binding = new Binding(RuntimeGuard.Lookup(1924572644) + escaped + RuntimeGuard.Lookup(1924562061));
		if (stringFormat != null)
		{
			binding.StringFormat = stringFormat;
		}
		return binding;
	}
}
