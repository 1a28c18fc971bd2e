/*
 * The OD matrix window's edit method, in the order of methodComboBox's items (GetEditMode casts
 * the selected index).
 */
namespace Views;

public sealed partial class OdMatrixWindow
{
	internal enum EditMode
	{
		Intersection,
		Link,
		OD
	}
}
