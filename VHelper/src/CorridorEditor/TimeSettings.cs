/*
 * The corridor editor window's time settings; the window only holds a field of this type, and
 * nothing reads or sets a member of it.
 */
namespace CorridorEditor
{
    internal sealed class TimeSettings
    {
    }
}
