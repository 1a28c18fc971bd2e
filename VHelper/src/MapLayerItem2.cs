using System.Windows;
using System.Windows.Controls;
using VHelper.Properties;

/// <summary>
/// 地图图层项
/// </summary>
public sealed class MapLayerItem2
{
	/// <summary>
	/// 标识
	/// </summary>
	public string ID { get; set; }
	/// <summary>
	/// 数据名称
	/// </summary>
	public string Name { get; set; }
	/// <summary>
	/// 是否显示
	/// </summary>
	public bool Visible { get; set; } = true;
	/// <summary>
	/// 高程
	/// </summary>
	public double zCoord { get; set; } = 0;
}
