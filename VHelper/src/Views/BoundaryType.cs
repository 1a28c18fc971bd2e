/*
 * The kind of OD boundary added in the OD matrix window, in the order of its boundary combo box.
 */
namespace Views
{
    internal enum BoundaryType
    {
        Origin,
        Destination
    }
}
