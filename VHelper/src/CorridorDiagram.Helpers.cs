/*
 * The diagram's own small accessors, written from their callers: the static brushes are built
 * through CreateBrush, and CorridorPathCache loads corridor links from the network and file of the
 * render context the diagram was made with.
 */
using System.Windows.Media;

public sealed partial class CorridorDiagram
{
	/// <summary>
	/// A solid brush of the color, frozen so the shared static brushes can be used from any
	/// thread.
	/// </summary>
	private static Brush CreateBrush(Color color)
	{
		SolidColorBrush brush = new SolidColorBrush(color);
		brush.Freeze();
		return brush;
	}

	private VHelper.VISSIMNetwork GetNetwork()
	{
		return corridorSource.GetNetwork();
	}

	private VHelper.VHelperFile GetFile()
	{
		return corridorSource.VHelperFile;
	}
}
