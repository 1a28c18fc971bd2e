/*
 * A grid over RBCPreempt rows. It maps four columns, each named by a looked-up string, to RBCID,
 * ReqDemandID, Number and Duration, in that order.
 */
using VHelper;

/// <summary>
/// RBC预设配置表格类
/// </summary>
public sealed class RbcPreemptSheet2 : GridBase<RBCPreempt>
{
	/// <summary>
	/// 构造函数
	/// </summary>
	/// <param name="singularName">对象名</param>
	public RbcPreemptSheet2(string singularName) : base(singularName)
	{
	}

	/// <summary>
	/// 填充单元格值提供程序映射
	/// </summary>
	protected override void PopulateCellValueProviderMap()
	{
		Map(RuntimeGuard.Lookup(1924354828), r => r.RBCID);
		Map(RuntimeGuard.Lookup(1924354916), r => r.ReqDemandID);
		Map(RuntimeGuard.Lookup(1924354902), r => r.Number);
		Map(RuntimeGuard.Lookup(1924354880), r => r.Duration);
	}
}
